/*
 * Writes the material-related blocks of the RS2 section file, plus the strength-model code mapping
 * they rely on. Each block opens a named section, walks the project's material library in its
 * enumeration order and writes one subsection per material, named by that material's position.
 * Per-stage values are nested one level deeper and named by the stage's position in the project's
 * stage list, so blocks line up with each other by index rather than by name. Geometry is
 * expressed in the section's 2D frame through _sectionData, and anything that cannot be carried
 * over as it is gets recorded in IssuesSet.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

using RFC;

namespace RS3
{
    /// <summary>
    /// Writes a project's materials, groundwater properties, bolts and shear-normal functions to the
    /// text file of the 2D program RS2, for a planar section through the model.
    /// </summary>
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        /// <summary>
        /// The strength models of the 2D program, by their codes in the material records.
        /// </summary>
        public enum RS2StrengthType
        {
            /// <summary>
            /// Members take the default enum values 0, 1, 2… in declaration order, so MOHR_COULOMB
            /// is 0 and SHEAR_NORMAL_FUNCTION is 27; inserting or reordering a member shifts the
            /// code of every member after it.
            /// </summary>
            MOHR_COULOMB,
            HOEK_BROWN,
            DRUCKER_PRAGER,
            GENERALIZED_HOEK_BROWN,
            DISCRETE_FUNCTION,
            CAM_CLAY,
            MODIFIED_CAM_CLAY,
            MOHR_COULOMB_WITH_CAP,
            SOFTENING_HARDENING,
            BOUNDING_SURFACE_PLASTICITY,
            JOINTED_MOHR_COULOMB,
            JOINTED_GENERALIZED_HOEK_BROWN,
            SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR,
            ANISOTROPIC_LINEAR,
            GENERALIZED_ANISOTROPIC,
            BARTON_BANDIS,
            HYPERBOLIC,
            POWER_CURVE,
            SHANSEP,
            VERTICAL_STRESS_RATIO,
            CY_SOIL,
            DOUBLE_YIELD,
            HARDENING_SOIL,
            HARDENING_SOIL_SMALL_STRAIN_STIFFNESS,
            SOFT_SOIL,
            SOFT_SOIL_CREEP,
            SWELLING_ROCK,
            SHEAR_NORMAL_FUNCTION,
        }

        /// <summary>
        /// The water surfaces' numbers in the file (1 on), by their key, in order of first use.
        /// </summary>
        private Hashtable _piezoIndexDict = new Hashtable();

        public PlanarSectionRS2Exporter(RS3Project project, PlanarSectionData sectionData) : base(project, sectionData)
        {
        }

        /// <summary>
        /// The material properties with their optional sections, the groundwater properties, the
        /// bolt properties and the shear-normal functions.
        /// </summary>
        protected override void WriteSections()
        {
            // Starting a fresh table here makes water-surface numbering begin again at 1 for each
            // Export call, instead of continuing from the numbers given out for an earlier file by
            // the same exporter.
            _piezoIndexDict = new Hashtable();
            WriteMaterialProps();
            WriteGroundWaterProps();
            WriteBoltProps();
            WriteShearNormalFunctions();
        }

        /// <summary>
        /// The 2D program's code of a strength model; models it does not have are written as
        /// Mohr-Coulomb (WriteMaterialPropsNew records their issue).
        /// </summary>
        private RS2StrengthType RS3StrengthTypeToRS2(MaterialStrengthType type)
        {
            // Most cases map by matching name, and MOHR_COULOMB itself has no case because the
            // default returns it. Types with no RS2 counterpart also land on the default; for
            // example, NORSAND becomes code 0 just like a real Mohr-Coulomb material.
            switch (type)
            {
                case MaterialStrengthType.HOEK_BROWN: return RS2StrengthType.HOEK_BROWN;
                case MaterialStrengthType.DRUCKER_PRAGER: return RS2StrengthType.DRUCKER_PRAGER;
                case MaterialStrengthType.GENERALIZED_HOEK_BROWN: return RS2StrengthType.GENERALIZED_HOEK_BROWN;
                case MaterialStrengthType.DISCRETE_FUNCTION: return RS2StrengthType.DISCRETE_FUNCTION;
                case MaterialStrengthType.CAM_CLAY: return RS2StrengthType.CAM_CLAY;
                case MaterialStrengthType.MODIFIED_CAM_CLAY: return RS2StrengthType.MODIFIED_CAM_CLAY;
                case MaterialStrengthType.MOHR_COULOMB_WITH_CAP: return RS2StrengthType.MOHR_COULOMB_WITH_CAP;
                // The only case whose names differ: the source enum's SOFTENING_HARDENING_MODEL
                // maps to SOFTENING_HARDENING.
                case MaterialStrengthType.SOFTENING_HARDENING_MODEL: return RS2StrengthType.SOFTENING_HARDENING;
                case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY: return RS2StrengthType.BOUNDING_SURFACE_PLASTICITY;
                case MaterialStrengthType.JOINTED_MOHR_COULOMB: return RS2StrengthType.JOINTED_MOHR_COULOMB;
                case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN: return RS2StrengthType.JOINTED_GENERALIZED_HOEK_BROWN;
                case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR: return RS2StrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR;
                case MaterialStrengthType.ANISOTROPIC_LINEAR: return RS2StrengthType.ANISOTROPIC_LINEAR;
                case MaterialStrengthType.GENERALIZED_ANISOTROPIC: return RS2StrengthType.GENERALIZED_ANISOTROPIC;
                case MaterialStrengthType.BARTON_BANDIS: return RS2StrengthType.BARTON_BANDIS;
                case MaterialStrengthType.HYPERBOLIC: return RS2StrengthType.HYPERBOLIC;
                case MaterialStrengthType.POWER_CURVE: return RS2StrengthType.POWER_CURVE;
                case MaterialStrengthType.SHANSEP: return RS2StrengthType.SHANSEP;
                case MaterialStrengthType.VERTICAL_STRESS_RATIO: return RS2StrengthType.VERTICAL_STRESS_RATIO;
                case MaterialStrengthType.CY_SOIL: return RS2StrengthType.CY_SOIL;
                case MaterialStrengthType.DOUBLE_YIELD: return RS2StrengthType.DOUBLE_YIELD;
                case MaterialStrengthType.HARDENING_SOIL: return RS2StrengthType.HARDENING_SOIL;
                case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS: return RS2StrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS;
                case MaterialStrengthType.SOFT_SOIL: return RS2StrengthType.SOFT_SOIL;
                case MaterialStrengthType.SOFT_SOIL_CREEP: return RS2StrengthType.SOFT_SOIL_CREEP;
                case MaterialStrengthType.SWELLING_ROCK: return RS2StrengthType.SWELLING_ROCK;
                case MaterialStrengthType.SHEAR_NORMAL_FUNCTION: return RS2StrengthType.SHEAR_NORMAL_FUNCTION;
                default: return RS2StrengthType.MOHR_COULOMB;
            }
        }

        /// <summary>
        /// Each material's own field stress: whether it is used and, if so, its values.
        /// </summary>
        private void WriteMaterialPropsCustomFieldStress()
        {
            _fw.StartSection("material custom field stress");
            // The library is copied to a list so each material has a fixed position i; every block
            // enumerates it the same way, so subsection "i" means the same material in every
            // block.
            List<MaterialData> materials = _project.MaterialsLibrary.ToList();
            for (int i = 0; i < materials.Count; ++i)
            {
                MaterialData mat = materials[i];
                _fw.StartSection(i.ToString());
                // The flag is written for every material, but the values only follow when it is
                // true, so an unused custom stress leaves a subsection holding just this item.
                _fw.Item("bUseCustomFieldStress", mat.UseCustomFieldStress);
                if (mat.UseCustomFieldStress)
                {
                    FieldStress fs = mat.CustomFieldStress;
                    // Only the constant type is coded 0; every other stress type is coded 1 and
                    // written with the gravity values.
                    bool constant = fs.StressType == FieldStress.FieldStressType.FIELD_STRESS_CONSTANT;
                    _fw.Item("iFieldStressType", constant ? 0 : 1);
                    if (constant)
                    {
                        _fw.Item("dSigma1", fs.ConstantStress.Sigma1);
                        _fw.Item("dSigma2", fs.ConstantStress.Sigma2);
                        _fw.Item("dSigma3", fs.ConstantStress.Sigma3);
                        _fw.Item("dSigma1Trend", fs.ConstantStress.Sigma1Orientation.Trend);
                        _fw.Item("dSigma1Plunge", fs.ConstantStress.Sigma1Orientation.Plunge);
                        _fw.Item("dSigma3Trend", fs.ConstantStress.Sigma3Orientation.Trend);
                        _fw.Item("dSigma3Plunge", fs.ConstantStress.Sigma3Orientation.Plunge);
                    }
                    else
                    {
                        GravityFieldStress g = fs.GravityStress;
                        _fw.Item("bUseActualGroundSurface", g.UseActualGroundSurface);
                        _fw.Item("dGroundSurfaceElevation", g.GroundSurfaceElevation);
                        _fw.Item("dUnitWeightOfOverburden", g.UnitWeightOfOverburden);
                        _fw.Item("dStressRatioH1", g.StressRatioH1);
                        _fw.Item("dStressRatioH2", g.StressRatioH2);
                        _fw.Item("dLockedInStressH1", g.LockedInStressH1);
                        _fw.Item("dLockedInStressH2", g.LockedInStressH2);
                        _fw.Item("dHorizontalStress1Trend", g.HorizontalStress1Trend);
                        _fw.Item("bUseEffectiveStressRatio", g.UseEffectiveStressRatio);
                    }
                }
                // Every StartSection must be matched by an EndSection, or the nesting of the rest
                // of the file goes out of step.
                _fw.EndSection();
            }
            _fw.EndSection();
        }

        /// <summary>
        /// Each material's strength stage factors at each stage (sections named by the stage's
        /// position), and whether they apply.
        /// </summary>
        private void WriteMaterialPropsStageFactors()
        {
            _fw.StartSection("material stage factors");
            List<MaterialData> materials = _project.MaterialsLibrary.ToList();
            for (int i = 0; i < materials.Count; ++i)
            {
                MaterialData mat = materials[i];
                _fw.StartSection(i.ToString());
                _fw.Item("bApplyStageFactors", mat.ApplyStageFactors);
                // The stage subsections are numbered 0… in the project's stage order, and each
                // stage object is used as the key to look up this material's factors.
                for (int j = 0; j < _project.Stages.Count; ++j)
                {
                    MaterialStageFactors f = mat.StageFactors[_project.Stages[j]];
                    _fw.StartSection(j.ToString());
                    // The Mohr-Coulomb and Hoek-Brown factors are written together for every
                    // material, whatever its strength type.
                    _fw.Item("dTensileStrength", f.MohrCoulomb_TensileStrength);
                    _fw.Item("dFrictionAngle", f.MohrCoulomb_FrictionAngle);
                    _fw.Item("dCohesion", f.MohrCoulomb_Cohesion);
                    _fw.Item("dDilationAngle", f.MohrCoulomb_DilationAngle);
                    _fw.Item("dFrictionAngleResidual", f.MohrCoulomb_FrictionAngleResidual);
                    _fw.Item("dCohesionResidual", f.MohrCoulomb_CohesionResidual);
                    _fw.Item("dTensileStrengthResidual", f.MohrCoulomb_TensileStrengthResidual);
                    _fw.Item("dUnsaturatedPhiB", f.MohrCoulomb_UnsaturatedPhiB);
                    _fw.Item("dUnsaturatedAirEntry", f.MohrCoulomb_UnsaturatedAirEntry);
                    _fw.Item("dIntactCompressiveStrength", f.HoekBrown_IntactCompressiveStrength);
                    _fw.Item("dMbPeak", f.HoekBrown_mbParameterPeak);
                    _fw.Item("dSPeak", f.HoekBrown_sParameterPeak);
                    _fw.Item("dHBDilation", f.HoekBrown_DilationParameter);
                    _fw.Item("dMbResidual", f.HoekBrown_mbParameterResidual);
                    _fw.Item("dSResidual", f.HoekBrown_sParameterResidual);
                    _fw.EndSection();
                }
                _fw.EndSection();
            }
            _fw.EndSection();
        }

        /// <summary>
        /// Each material's hydraulic stage factors at each stage, and whether they apply.
        /// </summary>
        private void WriteMaterialPropsWaterStageFactors()
        {
            _fw.StartSection("material water stage factors");
            List<MaterialData> materials = _project.MaterialsLibrary.ToList();
            for (int i = 0; i < materials.Count; ++i)
            {
                MaterialData mat = materials[i];
                _fw.StartSection(i.ToString());
                // Written like the strength factors above: one subsection per stage holding the
                // groundwater factors, whether or not the flag is set.
                _fw.Item("bUseGWStageFactors", mat.UseGWStageFactors);
                for (int j = 0; j < _project.Stages.Count; ++j)
                {
                    MaterialStageFactors f = mat.StageFactors[_project.Stages[j]];
                    _fw.StartSection(j.ToString());
                    _fw.Item("dPermeability", f.GW_Permeability);
                    _fw.Item("dWCSat", f.GW_WCSat);
                    _fw.Item("dWCRes", f.GW_WCRes);
                    _fw.Item("dMV", f.GW_MV);
                    _fw.Item("dK2K1Ratio", f.GW_K2K1Ratio);
                    _fw.Item("dK3K1Ratio", f.GW_K3K1Ratio);
                    _fw.EndSection();
                }
                _fw.EndSection();
            }
            _fw.EndSection();
        }

        /// <summary>
        /// Each material's datum dependencies in use: the value changed, depth or radial, the datum,
        /// the centre in the section (along its horizontal axis from the section's point, and its
        /// height along the upward axis), the changes and the cutoffs.
        /// </summary>
        private void WriteMaterialPropsDatumFactors()
        {
            _fw.StartSection("material datum factors");
            List<MaterialData> materials = _project.MaterialsLibrary.ToList();
            for (int i = 0; i < materials.Count; ++i)
            {
                MaterialData mat = materials[i];
                // The named dependencies are followed by the Young's-modulus and unloading
                // Young's-modulus ones, and only those in use are kept. For example, three listed
                // dependencies with one in use, plus Young's modulus in use, give numDatums 2 with
                // subsections "0" and "1".
                List<DatumDependencyAbstract> used = mat.DatumDependencyList.Values
                    .Concat(new DatumDependencyAbstract[] { mat.DatumDependencyYoungModulus, mat.DatumDependencyUnloadingYoungsModulus })
                    .Where(d => d.inuse).ToList();
                _fw.StartSection(i.ToString());
                _fw.Item("numDatums", used.Count);
                for (int j = 0; j < used.Count; ++j)
                {
                    DatumDependencyAbstract d = used[j];
                    Point3D c = d.Center;
                    Point3D o = _sectionData.Origin;
                    Vector3D h = _sectionData.Horizontal;
                    Vector3D up = _sectionData.Up;
                    _fw.StartSection(j.ToString());
                    // The dependency's index enum is written as its integer value.
                    _fw.Item("iProperty", (int)d.index);
                    _fw.Item("iDatumType", RS2DepthRadial(d.datum_type));
                    _fw.Item("dDatum", d.datum);
                    // The centre's offset from the section's point, projected on the horizontal
                    // axis. For a section through (10,0,0) with normal (0,1,0), the horizontal
                    // axis is (1,0,0), so a centre at (15,3,7) gives 5.
                    _fw.Item("dCenterX", (c.X - o.X) * h.X + (c.Y - o.Y) * h.Y + (c.Z - o.Z) * h.Z);
                    // This projection uses the centre itself, not its offset from the section's
                    // point. For any vertical section the upward axis works out to (0,0,1), so the
                    // value is the centre's Z; in the example above it is 7.
                    _fw.Item("dCenterY", c.X * up.X + c.Y * up.Y + c.Z * up.Z);
                    _fw.Item("dPeakChange", d.peak_change);
                    _fw.Item("dResidualChange", d.residual_change);
                    _fw.Item("bPeakCutoff", d.peak_cutoff);
                    _fw.Item("dPeakCutoff", d.peak_cutoff_value);
                    _fw.Item("bResidualCutoff", d.residual_cutoff);
                    _fw.Item("dResidualCutoff", d.residual_cutoff_value);
                    _fw.EndSection();
                }
                _fw.EndSection();
            }
            _fw.EndSection();
        }

        /// <summary>
        /// The joints of each jointed material (a section named by the material's position): the
        /// angle of each joint's trace in the section. A joint parallel to the section is an issue
        /// and gets the angle 0.
        /// </summary>
        private void WriteMaterialPropsJointed()
        {
            // Only jointed materials get a subsection, and each keeps its position in the full
            // library as its name. The numbers can therefore skip, for example "2" and "5" with
            // nothing in between.
            _fw.StartSection("material jointed");
            List<MaterialData> materials = _project.MaterialsLibrary.ToList();
            for (int i = 0; i < materials.Count; ++i)
            {
                MaterialData mat = materials[i];
                MaterialJoint[] joints;
                if (mat.StrengthType == MaterialStrengthType.JOINTED_MOHR_COULOMB)
                    joints = (mat.Strengths[MaterialStrengthType.JOINTED_MOHR_COULOMB] as JointedMohrCoulombStrength).Joints;
                else if (mat.StrengthType == MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN)
                    joints = (mat.Strengths[MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN] as JointedGeneralizedHoekBrownStrength).Joints;
                else
                    continue;

                // Only the first JointsCount entries of the joint array are written; Take stops at
                // the array's end if the count is larger.
                List<MaterialJoint> used = joints.Take(mat.JointsCount).ToList();
                _fw.StartSection(i.ToString());
                _fw.Item("numJoints", used.Count);
                for (int j = 0; j < used.Count; ++j)
                {
                    // The angle of the joint's trace in the section, folded into [0, π). A
                    // horizontal joint (normal (0,0,1)) in a section with normal (0,1,0) gives a
                    // trace direction of (-1,0,0), whose angle π folds to 0. A joint whose normal
                    // matches the section's normal yields a zero cross product, so the call
                    // returns false and the angle is 0. The issue numbers joints from 1, while
                    // their subsections are numbered from 0.
                    if (!PlaneNormalToAngleCCWFromHorizon(used[j].slipCriterion.GetSelectedJointOrientation().getNormal(), _sectionData, out double angle))
                        IssuesSet.AddIssue(mat.Name, "Joint " + (j + 1) + " is parallel (or very close to parallel) to section cut plane, joint angle will be given a default value");
                    _fw.StartSection(j.ToString());
                    _fw.Item("dAngle", angle);
                    _fw.EndSection();
                }
                _fw.EndSection();
            }
            _fw.EndSection();
        }

        /// <summary>
        /// The values of the models the fixed record has no fields for, one section per material
        /// (named by its position) holding the items of its strength model.
        /// </summary>
        private void WriteMaterialPropsNew()
        {
            // Types without a case here, such as Mohr-Coulomb or Hoek-Brown, still get a
            // subsection, just an empty one, which keeps the material positions aligned.
            _fw.StartSection("material new");
            List<MaterialData> materials = _project.MaterialsLibrary.ToList();
            for (int i = 0; i < materials.Count; ++i)
            {
                MaterialData mat = materials[i];
                _fw.StartSection(i.ToString());
                switch (mat.StrengthType)
                {
                    case MaterialStrengthType.CY_SOIL:
                    case MaterialStrengthType.DOUBLE_YIELD:
                        WriteCySoilDoubleYield(mat);
                        break;
                    case MaterialStrengthType.HARDENING_SOIL:
                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                        WriteHardeningSoil(mat);
                        break;
                    case MaterialStrengthType.SOFT_SOIL:
                        WriteSoftSoil(mat);
                        break;
                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                        WriteSoftSoilCreep(mat);
                        break;
                    case MaterialStrengthType.SWELLING_ROCK:
                        WriteSwellingRock(mat);
                        break;
                    case MaterialStrengthType.SHANSEP:
                        WriteShansep(mat);
                        break;
                    // The vertical-stress-ratio model writes the SHANSEP items first and then its
                    // own.
                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                        WriteShansep(mat);
                        WriteVerticalStressRatio(mat);
                        break;
                    case MaterialStrengthType.SHEAR_NORMAL_FUNCTION:
                        WriteShearNormalStrength(mat);
                        break;
                    // These types have no RS2 counterpart: the mapping writes them as Mohr-Coulomb
                    // (code 0), and here their subsection stays empty with the issue recorded.
                    case MaterialStrengthType.BARCELONA_BASIC:
                    case MaterialStrengthType.CH_SOIL:
                    case MaterialStrengthType.MANZARI_AND_DAFALIAS:
                    case MaterialStrengthType.NORSAND:
                    case MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_BASE:
                    case MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_JOINT:
                        IssuesSet.AddIssue(mat.Name, "Strength type " + mat.StrengthType + " is not supported for export, it is written as Mohr-Coulomb");
                        break;
                }
                // Closes the material's subsection whichever case ran, including the ones that
                // wrote nothing.
                _fw.EndSection();
            }
            _fw.EndSection();
        }
    }
}
