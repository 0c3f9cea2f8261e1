/*
 * Builds the plasticity text for one material at one stage and returns it as a single string.
 * Strength objects that implement IMultiYieldGeneralSurfaceStrength take their own path first.
 * Every other material is dispatched on m.StrengthType, and each case appends a keyword and a line
 * of labelled values to the " Plasticity Specifications: " prefix. Material, base-material and
 * surface references are written as 1-based positions in the writer's usedSolidMaterials,
 * usedSolidBaseMaterials and usedAnisotropicSurfaceID collections, so these must already be filled
 * for the current write. A non-plastic material gets "Non", a few types return an empty string,
 * and unlisted types return only the prefix.
 */
using System;
using RFC;
using System.Windows;
using System.Linq;
using devDept.Geometry;

namespace RS3
{
    public partial class ComputeFileWriter
    {
		/// <summary>
		/// Returns the plasticity block for material m, with stage-dependent values read through
		/// the strength's *AtStage accessors for the given stage. Along the way it can build the
		/// joint list on a multi-yield strength object and append to Result.WarningMessage. It
		/// never adds a trailing newline, so the caller decides what follows the block.
		/// </summary>
		private string get_material_strength(MaterialData m, Stage stage)
		{
			// Each case appends to this prefix. The Duncan-Chang, Cam-Clay and Barcelona branches
			// replace it with an empty string, so those materials write nothing at all.
			string material = " Plasticity Specifications: ";
			MaterialStrength strength = m.Strength;
			// This type test runs before the switch, so any strength implementing the multi-yield
			// interface takes this path whatever m.StrengthType says, and it returns before the
			// switch is reached.
			if (strength is IMultiYieldGeneralSurfaceStrength imygss)
			{
				// A strength that is not plastic, or one flagged as an implicit SSR material,
				// writes only "Non" with no joint data.
				if (!m.Strength.IsPlastic || imygss.IsImplicitSSRMaterial)
				{
					material = material + "Non";
				}
				else
				{
					// The joint list is built on demand from the project when it is still null. It
					// must exist before its Count is written below. The list stays on the strength
					// object, so later calls reuse it instead of rebuilding it.
					if (null == imygss.multiYieldGeneralSurfaceJoints)
					{
						imygss.ConstructJoints(project);
					}
					// Selects the second material of each pair in usedSolidBaseMaterials, so base
					// materials can be searched together with the plain used materials.
					Func<Tuple<MaterialData, MaterialData>, MaterialData> selector = (Tuple<MaterialData, MaterialData> x) => x.Item2;
					// Searches usedSolidMaterials first and then the base materials, in that
					// order. For example, with used materials [A, B] and base pairs whose second
					// items are [C], a BaseMaterialID matching C is found at index 2 and written
					// as Base_Material 3.
					MaterialData baseOfBaseMtl = usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(selector)).ToList().Find((MaterialData m_) => m_.ID == imygss.BaseMaterialID);
					// When no material with that ID is found, the index falls back to 0, so the
					// file refers to the first material (written as 1) instead of failing.
					int baseMaterialIndex = ((baseOfBaseMtl == null) ? 0 : usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(selector)).ToList().IndexOf(baseOfBaseMtl));
					material = material + "MultiYieldGeneralSurface" + System.Environment.NewLine;
					material = material + " Base_Material: " + (baseMaterialIndex + 1) + System.Environment.NewLine;
					material = material + " Number_of_Joints: " + imygss.multiYieldGeneralSurfaceJoints.Count + System.Environment.NewLine;
					// Each joint gives one line: a surface reference, four A/B coefficients, the
					// joint material, the plane normal and the SSR flag.
					foreach (GeneralizedAnisotropicPoint p in imygss.multiYieldGeneralSurfaceJoints)
					{
						// For a surface definition, the point's SurfaceID is mapped through
						// usedAnisotropicSurfaceID and shifted to 1-based. A geometric definition
						// writes surface 0.
						if (imygss.anisotropyDefinition == eAnisotropyDefinition.SURFACE)
						{
							material = material + "  SurfaceID: " + (usedAnisotropicSurfaceID[p.SurfaceID] + 1) + " ";
						}
						else if (imygss.anisotropyDefinition == eAnisotropyDefinition.GEOMETRIC)
						{
							material += "  SurfaceID: 0 ";
						}
						else
						{
							// With any other anisotropy definition this point writes nothing,
							// although it is still counted in Number_of_Joints above.
							continue;
						}
						// The joint material is resolved in the same combined list and order as
						// the base material, and also falls back to position 0 (written 1) when
						// the ID is absent.
						MaterialData jointMtl = usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(selector)).ToList().Find((MaterialData m_) => m_.ID == p.MaterialID);
						int jointMtlIndex = ((jointMtl == null) ? 0 : usedSolidMaterials.Concat(usedSolidBaseMaterials.Select(selector)).ToList().IndexOf(jointMtl));
						// The point's dip and dip direction become a plane whose normal vector is
						// read back through NormalDirection and written as Nx, Ny and Nz.
						PlanarDirection planarDirection = new PlanarDirection
						{
							DirectionType = PlanarDirectionType.Normal,
							Dip = p.GetDip(),
							DipDirection = p.GetDipDirection()
						};
						// A newline follows every joint except the last, so the block ends without
						// a line break. The SSR flag is taken from the material, not from the
						// joint.
						material = material + "A1: " + p.A1 + " B1: " + p.B1 + " A2: " + p.A2 + " B2: " + p.B2 + " Joint_Material: " + (jointMtlIndex + 1) + " Nx: " + planarDirection.NormalDirection.X + " Ny: " + planarDirection.NormalDirection.Y + " Nz: " + planarDirection.NormalDirection.Z + " SSR: " + (m.UseSSR ? 1 : 0) + ((p == imygss.multiYieldGeneralSurfaceJoints.Last()) ? "" : System.Environment.NewLine);
					}
				}
				// Returning here keeps the switch below from also writing a block for the same
				// material.
				return material;
			}
			MaterialStrengthType strengthType = m.StrengthType;
			switch (strengthType)
			{
			case MaterialStrengthType.MOHR_COULOMB:
				// A Mohr-Coulomb strength paired with Duncan-Chang hyperbolic stiffness writes
				// nothing, not even the prefix.
				if (m.StiffnessType == MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC)
				{
					material = "";
				}
				else
				{
					MohrCoulombStrength mohrCoulombStrength = m.Strength as MohrCoulombStrength;
					// When the strength type read here is JOINTED_MOHR_COULOMB, the keyword
					// becomes MC_Jointed and the "Non" shortcut is skipped even for a non-plastic
					// strength.
					bool isJointed = m.StrengthType == MaterialStrengthType.JOINTED_MOHR_COULOMB;
					if (!mohrCoulombStrength.IsPlastic && !isJointed)
					{
						material = material + "Non";
					}
					else
					{
						string keyword = (isJointed ? "MC_Jointed" : "MohrCoulomb");
						// A tensile strength of double.MaxValue stands for no limit and is written
						// as veryLargeDouble instead. The residual tensile strength below gets the
						// same substitution.
						double tensileStrength = mohrCoulombStrength.TensileStrengthAtStage(stage);
						if (tensileStrength == double.MaxValue)
						{
							tensileStrength = veryLargeDouble;
						}
						double residualTensileStrength = mohrCoulombStrength.TensileStrengthResidualAtStage(stage);
						if (residualTensileStrength == double.MaxValue)
						{
							residualTensileStrength = veryLargeDouble;
						}
						// Peak values (C, phi, dil, T) come first, then residuals (Cr, phir, Tr),
						// all for the given stage, then the SSR flag as 1 or 0.
						material = material + keyword + System.Environment.NewLine + "  C: " + mohrCoulombStrength.CohesionAtStage(stage) + " phi: " + mohrCoulombStrength.FrictionAngleAtStage(stage) + " dil: " + mohrCoulombStrength.DilationAngleAtStage(stage) + " T: " + tensileStrength + " Cr: " + mohrCoulombStrength.CohesionResidualAtStage(stage) + " phir: " + mohrCoulombStrength.FrictionAngleResidualAtStage(stage) + " Tr: " + residualTensileStrength + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
						// The suction terms Phi_b and Air_Entry are appended only when the
						// strength uses unsaturated parameters. Otherwise the line ends at
						// Apply_SSR.
						if (mohrCoulombStrength.UseUnsaturatedParameters)
						{
							material = material + " Phi_b: " + mohrCoulombStrength.UnsaturatedShearStrengthPhiBAtStage(stage) + " Air_Entry: " + mohrCoulombStrength.UnsaturatedShearStrengthAirEntryAtStage(stage);
						}
					}
				}
				break;
			case MaterialStrengthType.JOINTED_MOHR_COULOMB:
			{
				JointedMohrCoulombStrength jointedMohrCoulombStrength = m.Strength as JointedMohrCoulombStrength;
				if (!jointedMohrCoulombStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// Jointed Mohr-Coulomb is written in the multi-yield layout. Base_Material is
				// BaseMatID + 1, and the joint count is taken from m.JointsCount.
				material = material + "MultiYieldGeneralSurface" + System.Environment.NewLine + " Base_Material: " + (jointedMohrCoulombStrength.BaseMatID + 1) + "\n Number_of_Joints: " + m.JointsCount;
				int jointIndex = 0;
				// The loop stops at whichever comes first, m.JointsCount or the length of the
				// Joints array.
				for (int i = 0; i < m.JointsCount; i++)
				{
					if (i >= jointedMohrCoulombStrength.Joints.Length)
					{
						break;
					}
					Vector3D normal = jointedMohrCoulombStrength.Joints[i].slipCriterion.GetSelectedJointOrientation().getNormal();
					// The joint material is BaseMatID + 2 plus the running joint index. With
					// BaseMatID 3, the first joint writes 5 and the second writes 6. The A/B
					// coefficients and surface ID are fixed at 0, and the normal comes from the
					// joint's selected orientation.
					material = material + "\n  SurfaceID: 0 A1: 0 B1: 0 A2: 0 B2: 0 Joint_Material: " + (jointedMohrCoulombStrength.BaseMatID + 1 + jointIndex++ + 1) + " Nx: " + normal.X + " Ny: " + normal.Y + " Nz: " + normal.Z + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
				}
				break;
			}
			case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
			{
				JointedGeneralizedHoekBrownStrength jointedGeneralizedHoekBrownStrength = m.Strength as JointedGeneralizedHoekBrownStrength;
				if (!jointedGeneralizedHoekBrownStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// Same layout and numbering as the jointed Mohr-Coulomb case, with each joint
				// normal taken from the Hoek-Brown joint's slip criterion.
				material = material + "MultiYieldGeneralSurface" + System.Environment.NewLine + " Base_Material: " + (jointedGeneralizedHoekBrownStrength.BaseMatID + 1) + "\n Number_of_Joints: " + m.JointsCount;
				int jointIndex = 0;
				for (int j = 0; j < m.JointsCount; j++)
				{
					if (j >= jointedGeneralizedHoekBrownStrength.Joints.Length)
					{
						break;
					}
					Vector3D normal2 = jointedGeneralizedHoekBrownStrength.Joints[j].slipCriterion.GetSelectedJointOrientation().getNormal();
					material = material + "\n  SurfaceID: 0 A1: 0 B1: 0 A2: 0 B2: 0 Joint_Material: " + (jointedGeneralizedHoekBrownStrength.BaseMatID + 1 + jointIndex++ + 1) + " Nx: " + normal2.X + " Ny: " + normal2.Y + " Nz: " + normal2.Z + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
				}
				break;
			}
			case MaterialStrengthType.DRUCKER_PRAGER:
			{
				DruckerPragerStrength druckerPragerStrength = m.Strength as DruckerPragerStrength;
				if (!druckerPragerStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// All Drucker-Prager parameters, peak and residual, are read for the given stage.
				// Tensile values are written as returned, with no double.MaxValue substitution.
				material = material + "DruckerPrager" + System.Environment.NewLine + "  KC: " + druckerPragerStrength.KParameterAtStage(stage) + " phi: " + druckerPragerStrength.QParameterAtStage(stage) + " dil: " + druckerPragerStrength.DilationParameterAtStage(stage) + " T: " + druckerPragerStrength.TensileStrengthAtStage(stage) + " KCr: " + druckerPragerStrength.KParameterResidualAtStage(stage) + " phir: " + druckerPragerStrength.QParameterResidualAtStage(stage) + " Tr: " + druckerPragerStrength.TensileStrengthResidualAtStage(stage) + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
				break;
			}
			case MaterialStrengthType.HOEK_BROWN:
			{
				HoekBrownStrength hoekBrownStrength = m.Strength as HoekBrownStrength;
				// Writes "Non" only when the strength is neither plastic nor jointed, so a jointed
				// Hoek-Brown strength is written in full even when it is not plastic.
				if (!hoekBrownStrength.IsPlastic && !hoekBrownStrength.IsJointed)
				{
					material = material + "Non";
					break;
				}
				// The plain Hoek-Brown form writes a and ar as the fixed value 0.5, and both
				// tension cutoff fields as 0. TensileFlag comes from the project-wide Hoek-Brown
				// tensile failure setting, not from the material.
				material = material + "GeneralizedHoekBrown" + System.Environment.NewLine + "  ucs: " + hoekBrownStrength.IntactCompressiveStrengthAtStage(stage) + " mb: " + hoekBrownStrength.MbParameterAtStage(stage) + " s: " + hoekBrownStrength.SParameterAtStage(stage) + " a: " + 0.5 + " mbr: " + hoekBrownStrength.MbParameterResidualAtStage(stage) + " sr: " + hoekBrownStrength.SParameterResidualAtStage(stage) + " ar: " + 0.5 + " dil: " + hoekBrownStrength.DilationParameterAtStage(stage) + " TensileFlag: " + (project.AnalysisSetting.is_tensile_failure_HoekBrown ? 1 : 0) + " TensionCutoffOptions: " + 0 + " TensionCutoff: " + 0 + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " SSR_Option: " + 0;
				break;
			}
			case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
			{
				GeneralizedHoekBrownStrength generalizedHoekBrownStrength = m.Strength as GeneralizedHoekBrownStrength;
				if (!generalizedHoekBrownStrength.IsPlastic && m.StrengthType == MaterialStrengthType.GENERALIZED_HOEK_BROWN)
				{
					material = material + "Non";
					break;
				}
				// Unlike plain Hoek-Brown, a and ar are read from the strength for this stage.
				// TensionCutoffOptions is 0 when the cutoff is OFF and 1 otherwise, and the cutoff
				// value is written either way.
				material = material + "GeneralizedHoekBrown" + System.Environment.NewLine + "  ucs: " + generalizedHoekBrownStrength.IntactCompressiveStrengthAtStage(stage) + " mb: " + generalizedHoekBrownStrength.MbParameterAtStage(stage) + " s: " + generalizedHoekBrownStrength.SParameterAtStage(stage) + " a: " + generalizedHoekBrownStrength.AParameterAtStage(stage) + " mbr: " + generalizedHoekBrownStrength.MbParameterResidualAtStage(stage) + " sr: " + generalizedHoekBrownStrength.SParameterResidualAtStage(stage) + " ar: " + generalizedHoekBrownStrength.AParameterResidualAtStage(stage) + " dil: " + generalizedHoekBrownStrength.DilationParameterAtStage(stage) + " TensileFlag: " + (project.AnalysisSetting.is_tensile_failure_HoekBrown ? 1 : 0) + " TensionCutoffOptions: " + ((generalizedHoekBrownStrength.TensionCutoff == eTensionCutoff.OFF) ? 0 : 1) + " TensionCutoff: " + generalizedHoekBrownStrength.TensionCutoffValue + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " SSR_Option: " + 0;
				break;
			}
			// Both Cam-Clay variants produce an empty string, so no plasticity block is written
			// for them.
			case MaterialStrengthType.CAM_CLAY:
			case MaterialStrengthType.MODIFIED_CAM_CLAY:
				material = "";
				break;
			case MaterialStrengthType.DISCRETE_FUNCTION:
			{
				DiscreteFunctionStrength discreteFunctionStrength = m.Strength as DiscreteFunctionStrength;
				int functionIndex = 0;
				// With a function selected, its position in the project's function list is looked
				// up. Otherwise functionIndex stays 0.
				if (!string.IsNullOrEmpty(discreteFunctionStrength.SelectedFunctionID))
				{
					functionIndex = project.PropertyFunctions.get_index_of_function(discreteFunctionStrength.SelectedFunctionID, false);
				}
				else
				{
					// A missing selection is logged and added to the result warnings, but writing
					// goes on with the function at index 0.
					Serilog.Log.Error("ComputeFileWriter: material property {MaterialName} doesn't have a discrete function selection.", m.Name);
					Result.WarningMessage += "Error in compute file: material property " + m.Name + " doesn't have a discrete function selection." + System.Environment.NewLine;
				}
				// If the function at this index is not an RS3DiscreteFunctionStrengthFunction,
				// discreteFunction is null and the field reads below throw.
				RS3DiscreteFunctionStrengthFunction discreteFunction = project.PropertyFunctions.DiscreteFunctions[functionIndex] as RS3DiscreteFunctionStrengthFunction;
				// Only tensile values and the residual factor come from the function. C, phi and
				// phir are written as 1, and dil, Phi_b and Air_Entry as 0.
				material = material + "discrete_function" + System.Environment.NewLine + "  C: 1 phi: 1 dil: 0 T: " + discreteFunction.TensileStrength + " Cr: " + discreteFunction.ResidualStrengthFactor + " phir: 1 Tr: " + discreteFunction.TensileStrengthResidual + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " Phi_b: 0 Air_Entry: 0";
				break;
			}
			case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
			{
				MohrCoulombWithCapStrength mohrCoulombWithCapStrength = m.Strength as MohrCoulombWithCapStrength;
				// ConeType is 0 for an elliptical cap and -1 for every other cap type.
				int coneType = ((mohrCoulombWithCapStrength.Cap == CapType.ELLIPTICAL) ? 0 : (-1));
				int capExist = 0;
				// CapExist maps plastic potential to -1, vertical to 0 and elliptical to 1. Any
				// other cap value keeps the starting 0.
				if (mohrCoulombWithCapStrength.Cap == CapType.PLASTIC_POTENTIAL)
				{
					capExist = -1;
				}
				else if (mohrCoulombWithCapStrength.Cap == CapType.VERTICAL)
				{
					capExist = 0;
				}
				else if (mohrCoulombWithCapStrength.Cap == CapType.ELLIPTICAL)
				{
					capExist = 1;
				}
				// CapHardening is -1 for exponential cap hardening and 1 for tabular hardening.
				int capHardening = (mohrCoulombWithCapStrength.CapIsExponential ? (-1) : 1);
				double e0 = 1.0;
				double inputP0;
				double lambdaKappa;
				// The initial mean stress is written in both modes. Lambda_Kappa is written only
				// for the exponential cap and is 0 for the tabular cap.
				if (mohrCoulombWithCapStrength.CapIsExponential)
				{
					inputP0 = mohrCoulombWithCapStrength.InitialMeanStress;
					lambdaKappa = mohrCoulombWithCapStrength.LambdaKappa;
				}
				else
				{
					inputP0 = mohrCoulombWithCapStrength.InitialMeanStress;
					lambdaKappa = 0.0;
				}
				// The fixed values are e0 = 1, p0 = 100, cone plastic potential and hardening -1,
				// Beta 0, and n15 to n20 all 0. n_Tabular_P0 is the number of mean-stress points
				// in tabular mode and 0 in exponential mode.
				material = material + "ConeCap" + System.Environment.NewLine + "  Cohesion: " + mohrCoulombWithCapStrength.CohesionAtStage(stage) + " phiF: " + mohrCoulombWithCapStrength.FrictionAngleAtStage(stage) + " dilation: " + mohrCoulombWithCapStrength.DilationAngleAtStage(stage) + " T: " + mohrCoulombWithCapStrength.TensileStrengthAtStage(stage) + " ConeType: " + coneType + " ConePlasticPotential: " + (-1) + " ConeHardening: " + (-1) + " Beta: " + 0 + " CapExist: " + capExist + " CapHardening: " + capHardening + " Lambda_Kappa: " + lambdaKappa + " e0: " + e0 + " p0: " + 100 + " input_p0: " + inputP0 + " n15: " + 0 + " n16: " + 0 + " n17: " + 0 + " n18: " + 0 + " n19: " + 0 + " n20: " + 0 + " n_Tabular_fi: " + 0 + " n_Tabular_c: " + 0 + " n_Tabular_P0: " + (mohrCoulombWithCapStrength.CapIsExponential ? 0 : mohrCoulombWithCapStrength.MeanStressPoints.Count);
				if (!mohrCoulombWithCapStrength.CapIsExponential)
				{
					// In tabular mode a TabularValues_P0 table follows, with one "plasticStrain
					// meanStress" row per point and no newline after the last row.
					material = material + System.Environment.NewLine + " TabularValues_P0" + System.Environment.NewLine;
					foreach (MeanStressPoint item in mohrCoulombWithCapStrength.MeanStressPoints)
					{
						material = material + item.PlasticStrain + " " + item.MeanStress + ((item == mohrCoulombWithCapStrength.MeanStressPoints.Last()) ? "" : System.Environment.NewLine);
					}
				}
				break;
			}
			case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
			{
				SofteningHardeningStrength softeningHardeningStrength = m.Strength as SofteningHardeningStrength;
				int coneType = ((softeningHardeningStrength.Cap == CapType.ELLIPTICAL) ? 0 : (-1));
				int capExist = 0;
				if (softeningHardeningStrength.Cap == CapType.PLASTIC_POTENTIAL)
				{
					capExist = -1;
				}
				else if (softeningHardeningStrength.Cap == CapType.VERTICAL)
				{
					capExist = 0;
				}
				else if (softeningHardeningStrength.Cap == CapType.ELLIPTICAL)
				{
					capExist = 1;
				}
				int capHardening = (softeningHardeningStrength.CapIsExponential ? (-1) : 1);
				double e0 = 0.9;
				// Here p0 is not fixed at 100 as in the cap model above. It is 1.0 converted
				// through the project's pressure unit, and e0 is 0.9.
				double p0 = project.Units.convert_pressure(1.0, project.Units.pressure);
				double inputP0;
				double lambdaKappa;
				if (softeningHardeningStrength.CapIsExponential)
				{
					inputP0 = softeningHardeningStrength.InitialMeanStress;
					lambdaKappa = softeningHardeningStrength.LambdaKappa;
				}
				else
				{
					inputP0 = softeningHardeningStrength.InitialMeanStress;
					lambdaKappa = 0.0;
				}
				// Unlike the cap model, cone plastic potential, cone hardening and Beta come from
				// the strength. The friction and cohesion table counts are 0 when the cone hardens
				// and equal the point counts when it softens.
				material = material + "ConeCap" + System.Environment.NewLine + "  Cohesion: " + softeningHardeningStrength.CohesionAtStage(stage) + " phiF: " + softeningHardeningStrength.FrictionAngleAtStage(stage) + " dilation: " + softeningHardeningStrength.DilationAngleAtStage(stage) + " T: " + softeningHardeningStrength.TensileStrengthAtStage(stage) + " ConeType: " + coneType + " ConePlasticPotential: " + (softeningHardeningStrength.ConeIsCompactDilation ? 0 : (-1)) + " ConeHardening: " + (softeningHardeningStrength.ConeIsHardening ? 0 : 1) + " Beta: " + softeningHardeningStrength.HardeningPropertyAtStage(stage) + " CapExist: " + capExist + " CapHardening: " + capHardening + " Lambda_Kappa: " + lambdaKappa + " e0: " + e0 + " p0: " + p0 + " input_p0: " + inputP0 + " n15: " + 0 + " n16: " + 0 + " n17: " + 0 + " n18: " + 0 + " n19: " + 0 + " n20: " + 0 + " n_Tabular_fi: " + (softeningHardeningStrength.ConeIsHardening ? 0 : softeningHardeningStrength.FrictionAnglePoints.Count) + " n_Tabular_c: " + (softeningHardeningStrength.ConeIsHardening ? 0 : softeningHardeningStrength.CohesionPoints.Count) + " n_Tabular_P0: " + (softeningHardeningStrength.CapIsExponential ? 0 : softeningHardeningStrength.MeanStressPoints.Count);
				// A softening cone writes the friction-angle table and then the cohesion table,
				// each as "plasticStrain value" rows. A tabular cap adds the P0 table after them.
				if (!softeningHardeningStrength.ConeIsHardening)
				{
					material = material + System.Environment.NewLine + " TabularValues_Fi" + System.Environment.NewLine;
					foreach (FrictionAnglePoint point in softeningHardeningStrength.FrictionAnglePoints)
					{
						material = material + point.PlasticStrain + " " + point.FrictionAngle + ((point == softeningHardeningStrength.FrictionAnglePoints.Last()) ? "" : System.Environment.NewLine);
					}
					material = material + System.Environment.NewLine + " TabularValues_C" + System.Environment.NewLine;
					foreach (CohesionPoint point in softeningHardeningStrength.CohesionPoints)
					{
						material = material + point.PlasticStrain + " " + point.Cohesion + ((point == softeningHardeningStrength.CohesionPoints.Last()) ? "" : System.Environment.NewLine);
					}
				}
				if (!softeningHardeningStrength.CapIsExponential)
				{
					material = material + System.Environment.NewLine + " TabularValues_P0" + System.Environment.NewLine;
					foreach (MeanStressPoint point in softeningHardeningStrength.MeanStressPoints)
					{
						material = material + point.PlasticStrain + " " + point.MeanStress + ((point == softeningHardeningStrength.MeanStressPoints.Last()) ? "" : System.Environment.NewLine);
					}
				}
				break;
			}
			case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
			{
				BoundingSurfacePlasticityStrength boundingSurfacePlasticityStrength = m.Strength as BoundingSurfacePlasticityStrength;
				// The bounding surface values are read directly, not per stage, and the block has
				// no "Non" shortcut and no SSR flag.
				material = material + "BoundingSurfacePlasticity" + System.Environment.NewLine + "  C: " + boundingSurfacePlasticityStrength.Cohesion + " phi: " + boundingSurfacePlasticityStrength.FrictionAngle + " T: " + boundingSurfacePlasticityStrength.TensileStrength + " CriticalPhi " + boundingSurfacePlasticityStrength.CriticalFrictionAngle + " Hardening: " + boundingSurfacePlasticityStrength.HardeningProperty + " Ratio: " + boundingSurfacePlasticityStrength.UnloadLoadPlasticModRatio + " PowerTerm: " + boundingSurfacePlasticityStrength.PowerTerm;
				break;
			}
			case MaterialStrengthType.MANZARI_AND_DAFALIAS:
			{
				ManzariAndDafaliasStrength manzariAndDafaliasStrength = m.Strength as ManzariAndDafaliasStrength;
				ManzariAndDafaliasStiffness manzariAndDafaliasStiffness = m.Stiffness as ManzariAndDafaliasStiffness;
				// The Manzari-Dafalias line combines stiffness values (G0, V, Patm, initial void
				// ratio) with strength values, so m.Stiffness must also be the matching
				// Manzari-Dafalias type.
				material = material + "Manzari_and_Dafalias" + System.Environment.NewLine + "  G0: " + manzariAndDafaliasStiffness.G0 + " V: " + manzariAndDafaliasStiffness.V + " Patm: " + manzariAndDafaliasStiffness.Patm + " InitialVoidRatio: " + manzariAndDafaliasStiffness.InitialVoidRatio + " CriticalStateM: " + manzariAndDafaliasStrength.CriticalStateM + " c: " + manzariAndDafaliasStrength.c + " LambdaC: " + manzariAndDafaliasStrength.LambdaC + " E0: " + manzariAndDafaliasStrength.E0 + " Xi: " + manzariAndDafaliasStrength.Xi + " YieldSurfaceM: " + manzariAndDafaliasStrength.YieldSurfaceM + " H0: " + manzariAndDafaliasStrength.H0 + " Ch: " + manzariAndDafaliasStrength.Ch + " Nb: " + manzariAndDafaliasStrength.Nb + " A0: " + manzariAndDafaliasStrength.A0 + " Nd: " + manzariAndDafaliasStrength.Nd + " ZMax: " + manzariAndDafaliasStrength.Zmax + " Cz: " + manzariAndDafaliasStrength.Cz;
				break;
			}
			case MaterialStrengthType.BARTON_BANDIS:
			{
				BartonBandisStrength bartonBandisStrength = m.Strength as BartonBandisStrength;
				if (!bartonBandisStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// JRC_r is 0 when residual strength is enabled and the peak JRC otherwise.
				// Apply_SSR here comes from the strength's own UseSSR, not from m.UseSSR.
				material = material + "BartonBandis" + System.Environment.NewLine + "  Phi_r: " + bartonBandisStrength.PhiRAtStage(stage) + " JRC: " + bartonBandisStrength.JRCAtStage(stage) + " JCS: " + bartonBandisStrength.JCSAtStage(stage) + " dil: " + bartonBandisStrength.DilationRatioAtStage(stage) + " JRC_r: " + (bartonBandisStrength.ResidualStrength ? 0.0 : bartonBandisStrength.JRC) + " Apply_SSR: " + (bartonBandisStrength.UseSSR ? 1 : 0);
				break;
			}
			case MaterialStrengthType.HYPERBOLIC:
			{
				HyperbolicStrength hyperbolicStrength = m.Strength as HyperbolicStrength;
				if (!hyperbolicStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// Apply_SSR is taken from the hyperbolic strength's own UseSSR flag rather than
				// from the material.
				material = material + "Hyperbolic" + System.Environment.NewLine + "  C: " + hyperbolicStrength.CohesionAtStage(stage) + " Phi: " + hyperbolicStrength.FrictionAngleAtStage(stage) + " DilationRatio: " + hyperbolicStrength.DilationRatioAtStage(stage) + " C_r: " + hyperbolicStrength.CohesionAtStage(stage) + " Phi_r: " + hyperbolicStrength.FrictionAngleResidualAtStage(stage) + " Apply_SSR: " + (hyperbolicStrength.UseSSR ? 1 : 0);
				break;
			}
			case MaterialStrengthType.POWER_CURVE:
			{
				PowerCurveStrength powerCurveStrength = m.Strength as PowerCurveStrength;
				if (!powerCurveStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// The power-curve parameters are read directly, not per stage, and Apply_SSR comes
				// from the strength object.
				material = material + "PowerCurve" + System.Environment.NewLine + "  a: " + powerCurveStrength.AParameter + " b: " + powerCurveStrength.BParameter + " c: " + powerCurveStrength.CParameter + " d: " + powerCurveStrength.DParameter + " Waviness: " + powerCurveStrength.Waviness + " DilationRatio: " + powerCurveStrength.DilationRatio + " a_r: " + powerCurveStrength.AParameterResidual + " b_r: " + powerCurveStrength.BParameterResidual + " c_r: " + powerCurveStrength.CParameterResidual + " d_r: " + powerCurveStrength.DParameterResidual + " Waviness_r: " + powerCurveStrength.WavinessResidual + " Apply_SSR: " + (powerCurveStrength.UseSSR ? 1 : 0);
				break;
			}
			case MaterialStrengthType.SHANSEP:
			{
				ShansepStrength shansepStrength = m.Strength as ShansepStrength;
				if (!shansepStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// A disabled maximum shear strength is written as -1.0 and a disabled tensile
				// strength as veryLargeDouble, for both the peak and residual sets.
				material = material + "SHANSEP" + System.Environment.NewLine + "  Amin: " + shansepStrength.AParameter + " S: " + shansepStrength.SParameter + " M: " + shansepStrength.MParameter + " MaxStrength: " + (shansepStrength.UseMaxShearStrength ? shansepStrength.ShearStrength : (-1.0)) + " TensileStrength: " + (shansepStrength.UseTensileStrength ? shansepStrength.TensileStrength : veryLargeDouble) + " Amin_r: " + shansepStrength.AParameterRes + " S_r: " + shansepStrength.SParameterRes + " M_r: " + shansepStrength.MParameterRes + " MaxStrength_r: " + (shansepStrength.UseMaxShearStrength ? shansepStrength.ShearStrengthRes : (-1.0)) + " TensileStrength_r: " + (shansepStrength.UseTensileStrength ? shansepStrength.TensileStrengthRes : veryLargeDouble) + " Apply_SSR: " + (shansepStrength.UseSSR ? 1 : 0);
				break;
			}
			case MaterialStrengthType.CH_SOIL:
			{
				CHSoilStrength cHSoilStrength = m.Strength as CHSoilStrength;
				CHSoilStiffness cHSoilStiffness = m.Stiffness as CHSoilStiffness;
				// The CH soil line mixes stiffness (G_Ref, n_G, K_Ref, m_K, p_Ref) with strength
				// values. Dilation_Option is 0 for the dilation-angle option and 1 otherwise.
				material = material + "ChSoil" + System.Environment.NewLine + "  G_Ref: " + cHSoilStiffness.GRef + " n_G: " + cHSoilStiffness.NG + " K_Ref: " + cHSoilStiffness.KRef + " m_K: " + cHSoilStiffness.MK + " p_Ref: " + cHSoilStiffness.ReferencePressure + " Friction_Angle_f: " + cHSoilStrength.FrictionAngleFailure + " Cohesion: " + cHSoilStrength.Cohesion + " Failure_Ratio: " + cHSoilStrength.FailureRatio + " Friction_Angle_NC: " + cHSoilStrength.FrictionAngleNormallyConsolidated + " Dilation_Angle_f: " + cHSoilStrength.DilationAngle + " Dilation_Option: " + ((cHSoilStrength.DilationOption == ePlaxisDilationOption.PLAXIS_DILATION_ANGLE) ? 0 : 1) + " Friction_Angle_CV: " + cHSoilStrength.ConstantVolumeFrictionAngle + " Tensile_Strength: " + cHSoilStrength.TensileStrength;
				break;
			}
			case MaterialStrengthType.CY_SOIL:
			{
				CYSoilStrength cYSoilStrength = m.Strength as CYSoilStrength;
				CYSoilDoubleYieldStiffness cYSoilDoubleYieldStiffness = m.Stiffness as CYSoilDoubleYieldStiffness;
				// Alpha_Cap and P_Cap_NC are both written as -1.0 when the cap is a plastic
				// potential. Otherwise the strength's values are used.
				material = material + "CySoil" + System.Environment.NewLine + "  K_Ref_iso: " + cYSoilDoubleYieldStiffness.KRefIso + " m_K: " + cYSoilDoubleYieldStiffness.MK + " R_K: " + cYSoilDoubleYieldStiffness.RK + " p_Ref: " + cYSoilDoubleYieldStiffness.ReferencePressure + " Nu: " + cYSoilDoubleYieldStiffness.PoissonsRatio + " Alpha_Cap: " + ((cYSoilStrength.Cap == CapType.PLASTIC_POTENTIAL) ? (-1.0) : cYSoilStrength.AlfaCap) + " P_Cap_NC: " + ((cYSoilStrength.Cap == CapType.PLASTIC_POTENTIAL) ? (-1.0) : cYSoilStrength.CapPressureNormallyConsolidated) + " Friction_Angle_f: " + cYSoilStrength.FrictionAngleFailure + " Cohesion: " + cYSoilStrength.Cohesion + " Failure_Ratio: " + cYSoilStrength.FailureRatio + " Friction_Angle_NC: " + cYSoilStrength.FrictionAngleNormallyConsolidated + " Dilation_Angle_f: " + cYSoilStrength.DilationAngle + " Dilation_Option: " + ((cYSoilStrength.DilationOption == ePlaxisDilationOption.PLAXIS_DILATION_ANGLE) ? 0 : 1) + " Friction_Angle_CV: " + cYSoilStrength.ConstantVolumeFrictionAngle + " Beta_Shear: " + cYSoilStrength.Beta + " Tensile_Strength: " + cYSoilStrength.TensileStrength;
				break;
			}
			case MaterialStrengthType.DOUBLE_YIELD:
			{
				DoubleYieldStrength doubleYieldStrength = m.Strength as DoubleYieldStrength;
				CYSoilDoubleYieldStiffness cYSoilDoubleYieldStiffness2 = m.Stiffness as CYSoilDoubleYieldStiffness;
				// Double Yield uses the same CySoil keyword and field order as CY soil. Alpha_Cap
				// is always -1.0, and only P_Cap_NC depends on the cap type.
				material = material + "CySoil" + System.Environment.NewLine + "  K_Ref_iso: " + cYSoilDoubleYieldStiffness2.KRefIso + " m_K: " + cYSoilDoubleYieldStiffness2.MK + " R_K: " + cYSoilDoubleYieldStiffness2.RK + " p_Ref: " + cYSoilDoubleYieldStiffness2.ReferencePressure + " Nu: " + cYSoilDoubleYieldStiffness2.PoissonsRatio + " Alpha_Cap: " + -1.0 + " P_Cap_NC: " + ((doubleYieldStrength.Cap == CapType.PLASTIC_POTENTIAL) ? (-1.0) : doubleYieldStrength.CapPressureNormallyConsolidated) + " Friction_Angle_f: " + doubleYieldStrength.FrictionAngleFailure + " Cohesion: " + doubleYieldStrength.Cohesion + " Failure_Ratio: " + doubleYieldStrength.FailureRatio + " Friction_Angle_NC: " + doubleYieldStrength.FrictionAngleNormallyConsolidated + " Dilation_Angle_f: " + doubleYieldStrength.DilationAngle + " Dilation_Option: " + ((doubleYieldStrength.DilationOption == ePlaxisDilationOption.PLAXIS_DILATION_ANGLE) ? 0 : 1) + " Friction_Angle_CV: " + doubleYieldStrength.ConstantVolumeFrictionAngle + " Beta_Shear: " + doubleYieldStrength.Beta + " Tensile_Strength: " + doubleYieldStrength.TensileStrength;
				break;
			}
			case MaterialStrengthType.HARDENING_SOIL:
			{
				HardeningSoilStrength hardeningSoilStrength = m.Strength as HardeningSoilStrength;
				HardeningSoilStiffness hardeningSoilStiffness = m.Stiffness as HardeningSoilStiffness;
				// e_0 and e_max are written only when the dilatancy cutoff is activated, and are 0
				// otherwise. In OCR mode the OCR is written with Initial_Mean_Stress 0. In the
				// other mode OCR is -1 and the mean stress is written. G0_ref -1 and Gama_07 0
				// mark the absence of small-strain stiffness.
				material = material + "HardeningSoil" + System.Environment.NewLine + "  E_Ref_50: " + hardeningSoilStiffness.ERef50 + " E_Ref_oed: " + hardeningSoilStiffness.ERefOed + " E_Ref_ur: " + hardeningSoilStiffness.ERefUr + " m: " + hardeningSoilStiffness.M + " p_Ref: " + hardeningSoilStiffness.ReferencePressure + " Nu: " + hardeningSoilStiffness.PoissonsRatio + " K0: " + hardeningSoilStrength.K0NormalConsolidation + " Friction_Angle: " + hardeningSoilStrength.FrictionAngle + " Cohesion: " + hardeningSoilStrength.Cohesion + " Failure_Ratio: " + hardeningSoilStrength.FailureRatio + " Dilation_Angle: " + hardeningSoilStrength.DilationAngle + " Dilation_Options: " + ((hardeningSoilStrength.DilationOption == ePlaxisDilationOption.PLAXIS_DILATION_ANGLE) ? 0 : 1) + " Tensile_Strength: " + hardeningSoilStrength.TensileStrength + " p_limit: " + hardeningSoilStiffness.PLimit + " Dilatancy: " + ((hardeningSoilStrength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED) ? 1 : 0) + " e_0: " + ((hardeningSoilStrength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED) ? hardeningSoilStrength.E0 : 0.0) + " e_max: " + ((hardeningSoilStrength.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED) ? hardeningSoilStrength.EMax : 0.0) + " OCR: " + ((hardeningSoilStrength.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? hardeningSoilStrength.OcrStress : (-1.0)) + " Initial_Mean_Stress: " + ((hardeningSoilStrength.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? 0.0 : hardeningSoilStrength.InitialMeanStress) + " G0_ref: " + (-1.0) + " Gama_07: " + 0.0;
				break;
			}
			case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
			{
				HardeningSoilStrength hardeningSoilStrength2 = m.Strength as HardeningSoilStrength;
				HardeningSoilWithSmallStrainStiffness hardeningSoilWithSmallStrainStiffness = m.Stiffness as HardeningSoilWithSmallStrainStiffness;
				// Identical to the hardening soil line except that G0_ref and Gama_07 come from
				// the small-strain stiffness object instead of the fixed -1 and 0.
				material = material + "HardeningSoil" + System.Environment.NewLine + "  E_Ref_50: " + hardeningSoilWithSmallStrainStiffness.ERef50 + " E_Ref_oed: " + hardeningSoilWithSmallStrainStiffness.ERefOed + " E_Ref_ur: " + hardeningSoilWithSmallStrainStiffness.ERefUr + " m: " + hardeningSoilWithSmallStrainStiffness.M + " p_Ref: " + hardeningSoilWithSmallStrainStiffness.ReferencePressure + " Nu: " + hardeningSoilWithSmallStrainStiffness.PoissonsRatio + " K0: " + hardeningSoilStrength2.K0NormalConsolidation + " Friction_Angle: " + hardeningSoilStrength2.FrictionAngle + " Cohesion: " + hardeningSoilStrength2.Cohesion + " Failure_Ratio: " + hardeningSoilStrength2.FailureRatio + " Dilation_Angle: " + hardeningSoilStrength2.DilationAngle + " Dilation_Options: " + ((hardeningSoilStrength2.DilationOption == ePlaxisDilationOption.PLAXIS_DILATION_ANGLE) ? 0 : 1) + " Tensile_Strength: " + hardeningSoilStrength2.TensileStrength + " p_limit: " + hardeningSoilWithSmallStrainStiffness.PLimit + " Dilatancy: " + ((hardeningSoilStrength2.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED) ? 1 : 0) + " e_0: " + ((hardeningSoilStrength2.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED) ? hardeningSoilStrength2.E0 : 0.0) + " e_max: " + ((hardeningSoilStrength2.DilatancyCutoff == PlaxisBaseStrength.ePlaxisDilatancyCutoff.ACTIVATED) ? hardeningSoilStrength2.EMax : 0.0) + " OCR: " + ((hardeningSoilStrength2.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? hardeningSoilStrength2.OcrStress : (-1.0)) + " Initial_Mean_Stress: " + ((hardeningSoilStrength2.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? 0.0 : hardeningSoilStrength2.InitialMeanStress) + " G0_ref: " + hardeningSoilWithSmallStrainStiffness.G0Ref + " Gama_07: " + hardeningSoilWithSmallStrainStiffness.Gamma07;
				break;
			}
			case MaterialStrengthType.SOFT_SOIL:
			{
				SoftSoilStrength softSoilStrength = m.Strength as SoftSoilStrength;
				SoftSoilStiffness softSoilStiffness = m.Stiffness as SoftSoilStiffness;
				// The soft soil line uses the same exclusive choice between OCR and initial mean
				// stress as the hardening soil cases: OCR mode writes mean stress 0, and the other
				// mode writes OCR -1.
				material = material + "SoftSoil" + System.Environment.NewLine + "  Lambda: " + softSoilStrength.Lambda + " Kappa: " + softSoilStrength.Kappa + " Nu: " + softSoilStiffness.PoissonsRatio + " K0: " + softSoilStrength.K0NormalConsolidation + " Cohesion: " + softSoilStrength.Cohesion + " Friction_Angle: " + softSoilStrength.FrictionAngle + " Dilation_Angle: " + softSoilStrength.DilationAngle + " Tensile_Strength: " + softSoilStrength.TensileStrength + " p_limit: " + softSoilStiffness.PLimit + " OCR: " + ((softSoilStrength.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? softSoilStrength.OcrStress : (-1.0)) + " Initial_Mean_Stress: " + ((softSoilStrength.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? 0.0 : softSoilStrength.InitialMeanStress);
				break;
			}
			case MaterialStrengthType.SOFT_SOIL_CREEP:
			{
				SoftSoilCreepStrength softSoilCreepStrength = m.Strength as SoftSoilCreepStrength;
				SoftSoilStiffness softSoilStiffness2 = m.Stiffness as SoftSoilStiffness;
				// Creep adds Mu from the strength and a fixed Tau to the soft soil field set.
				material = material + "SoftSoilCreep" + System.Environment.NewLine + "  Lambda: " + softSoilCreepStrength.Lambda + " Kappa: " + softSoilCreepStrength.Kappa + " Nu: " + softSoilStiffness2.PoissonsRatio + " K0: " + softSoilCreepStrength.K0NormalConsolidation + " Cohesion: " + softSoilCreepStrength.Cohesion + " Friction_Angle: " + softSoilCreepStrength.FrictionAngle + " Dilation_Angle: " + softSoilCreepStrength.DilationAngle + " Tensile_Strength: " + softSoilCreepStrength.TensileStrength + " p_limit: " + softSoilStiffness2.PLimit + " OCR: " + ((softSoilCreepStrength.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? softSoilCreepStrength.OcrStress : (-1.0)) + " Initial_Mean_Stress: " + ((softSoilCreepStrength.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? 0.0 : softSoilCreepStrength.InitialMeanStress) + " Mu: " + softSoilCreepStrength.Mu + " Tau: " + 86400.0;
				break;
			}
			case MaterialStrengthType.SWELLING_ROCK:
			{
				SwellingRockStrength swellingRockStrength = m.Strength as SwellingRockStrength;
				SwellingRockStiffness swellingRockStiffness = m.Stiffness as SwellingRockStiffness;
				// The bedding-plane normal is copied into a new vector and normalized, so a unit
				// normal is written whatever length the stiffness stores.
				Vector3D vector3D = new Vector3D(swellingRockStiffness.BeddingPlaneDef.NormalDirection.X, swellingRockStiffness.BeddingPlaneDef.NormalDirection.Y, swellingRockStiffness.BeddingPlaneDef.NormalDirection.Z);
				vector3D.Normalize();
				// The third component is labelled "Vx" again.
				material = material + "SwellingRock" + System.Environment.NewLine + "  Vx: " + vector3D.X + " Vy: " + vector3D.Y + " Vx: " + vector3D.Z + " Elastic_Modulus_Tangent: " + swellingRockStiffness.ElasticModTangential + " Elastic_Modulus_Normal: " + swellingRockStiffness.ElasticModNormal + " Poissons_out: " + swellingRockStiffness.PoissonsRatioOutBedding + " Poissons_within: " + swellingRockStiffness.PoissonsRatioInBedding + " Shear_Modulus: " + swellingRockStiffness.ShearModulus + " Friction_Angle: " + swellingRockStrength.FrictionAngle + " Cohesion: " + swellingRockStrength.Cohesion + " Tensile_Strength: " + swellingRockStrength.TensileStrength + " Dilation_Angle: " + swellingRockStrength.DilationAngle + " A0: " + swellingRockStrength.A0 + " A_Elastic: " + swellingRockStrength.AElastic + " A_Plastic: " + swellingRockStrength.APlastic + " Maximum_Plastic_Strain: " + swellingRockStrength.MaxVolumetricStrainAPlastic + " K_Swell_Normal: " + swellingRockStrength.KSwellNormal + " K_Swell_Tangential: " + swellingRockStrength.KSwellTangential + " Max_Swelling_Stress_Normal: " + swellingRockStrength.MaxSwellStressNormal + " Max_Swelling_Stress_Tangential: " + swellingRockStrength.MaxSwellStressTangential + " Min_Swelling_Stress: " + swellingRockStrength.MinSwellStress + " Swelling_Formulation: " + ((swellingRockStrength.SwellingFormation == Strength.eSwellingFormulation.EXPONENTIAL_FORMULATION) ? 1 : 2) + " Water_Condition: " + ((swellingRockStrength.WaterCondition == SweeplingRockBaseStrength.eWaterCondition.DRY) ? 0 : 1) + " Sigma_Coupling: " + swellingRockStrength.SigmaCoupling;
				break;
			}
			case MaterialStrengthType.GENERALIZED_ANISOTROPIC:
			{
				AnisotropicBaseMaterialFinder baseMaterialFinder = new AnisotropicBaseMaterialFinder();
				GeneralizedAnisotropicStrength generalizedAnisotropicStrength = m.Strength as GeneralizedAnisotropicStrength;
				// The selected function is taken from _anisotropic_functions by its ID. That ID
				// must be present, since the dictionary indexer is used directly.
				baseMaterialFinder.anisotropic_function = _anisotropic_functions[generalizedAnisotropicStrength.SelectedFunctionID];
				// Only usedSolidMaterials is searched here, not the base materials. The finder's
				// FindByID decides which material counts as the base, and a miss falls back to
				// index 0.
				MaterialData materialData = usedSolidMaterials.Find(baseMaterialFinder.FindByID);
				int baseMaterialIndex = ((materialData == null) ? 0 : usedSolidMaterials.IndexOf(materialData));
				material = material + "MultiYieldGeneralSurface" + System.Environment.NewLine + " Base_Material: " + (baseMaterialIndex + 1) + System.Environment.NewLine + " Number_of_Joints: " + baseMaterialFinder.anisotropic_function.DataPoints.Count + System.Environment.NewLine;
				foreach (GeneralizedAnisotropicPoint dataPoint in baseMaterialFinder.anisotropic_function.DataPoints)
				{
					if (baseMaterialFinder.anisotropic_function.anisotropyDefinition == eAnisotropyDefinition.SURFACE)
					{
						material = material + "  SurfaceID: " + (usedAnisotropicSurfaceID[dataPoint.SurfaceID] + 1) + " ";
					}
					else if (baseMaterialFinder.anisotropic_function.anisotropyDefinition == eAnisotropyDefinition.GEOMETRIC)
					{
						material += "  SurfaceID: 0 ";
					}
					else
					{
						continue;
					}
					// As with the base material, joint materials are resolved only in
					// usedSolidMaterials, and an unknown MaterialID is written as 1.
					MaterialData materialData2 = usedSolidMaterials.Find((MaterialData m_) => m_.ID == dataPoint.MaterialID);
					int jointMaterialIndex = ((materialData2 == null) ? 0 : usedSolidMaterials.IndexOf(materialData2));
					PlanarDirection planarDirection2 = new PlanarDirection();
					planarDirection2.DirectionType = PlanarDirectionType.Normal;
					planarDirection2.Dip = dataPoint.GetDip();
					planarDirection2.DipDirection = dataPoint.GetDipDirection();
					material = material + "A1: " + dataPoint.A1 + " B1: " + dataPoint.B1 + " A2: " + dataPoint.A2 + " B2: " + dataPoint.B2 + " Joint_Material: " + (jointMaterialIndex + 1) + " Nx: " + planarDirection2.NormalDirection.X + " Ny: " + planarDirection2.NormalDirection.Y + " Nz: " + planarDirection2.NormalDirection.Z + " SSR: " + (m.UseSSR ? 1 : 0) + ((dataPoint == baseMaterialFinder.anisotropic_function.DataPoints.Last()) ? "" : System.Environment.NewLine);
				}
				break;
			}
			case MaterialStrengthType.NORSAND:
			{
				NorsandStrength norsandStrength = m.Strength as NorsandStrength;
				NorsandStiffness norsandStiffness = m.Stiffness as NorsandStiffness;
				// The OCR/P0 field holds the OCR when UseOCR is 1 and the initial mean stress when
				// UseOCR is 0.
				material = material + "NorSand" + System.Environment.NewLine + "  ShearModulusRefPressure: " + norsandStiffness.ShearModulusAtRefPressure + " RefPressure: " + norsandStiffness.RefPressureForShearModulus + " ModulusExp: " + norsandStiffness.ModulusExponent + " PoissonsRatio: " + norsandStiffness.PoissonsRatio + " MinShearModulus: " + norsandStiffness.MinimumShearModulus + " Mtc: " + norsandStrength.CriticalFrictionRatio + " Lambda: " + norsandStrength.SlopeOfCSL + " H0: " + norsandStrength.PlasticHardeningModulus + " ChiTC: " + norsandStrength.DilationCoefficient + " N: " + norsandStrength.VolumetricCouplingCoefficient + " Hy: " + norsandStrength.ChangeInHardeningModulus + " psi0: " + norsandStrength.InitialStateParameter + " Gama: " + norsandStrength.AltitudeOfCSLAt1kpa + " UseOCR: " + ((norsandStrength.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? 1 : 0) + " OCR/P0: " + ((norsandStrength.InitialConsolidationCondition == Strength.eInitialConsolidationCondition.OVERCONSOLIDATION_RATIO) ? norsandStrength.OverConsolidationRatio : norsandStrength.InitialMeanStress) + " CapSoftening: " + (norsandStrength.CapSoftening ? 1 : 0) + " FluidBulk: " + norsandStrength.FluidBulkModulus;
				break;
			}
			case MaterialStrengthType.SHEAR_NORMAL_FUNCTION:
			{
				ShearNormalStrength shearNormalStrength = m.Strength as ShearNormalStrength;
				int functionIndex = 0;
				if (!string.IsNullOrEmpty(shearNormalStrength.SelectedFunctionID))
				{
					functionIndex = project.PropertyFunctions.get_index_of_function(shearNormalStrength.SelectedFunctionID, false);
				}
				else
				{
					Serilog.Log.Error("ComputeFileWriter: material property {MaterialName} doesn't have a Shear/Normal function selection.", m.Name);
					Result.WarningMessage += "Error in compute file: material property " + m.Name + " doesn't have a Shear/Normal function selection." + System.Environment.NewLine;
				}
				// This reads the function at functionIndex, which is 0 when nothing is selected,
				// and that function's own IsPlastic flag decides whether "Non" is written.
				RS3ShearNormalStrengthFunction rS3ShearNormalStrengthFunction = project.PropertyFunctions.ShearNormalFunctions[functionIndex];
				if (!rS3ShearNormalStrengthFunction.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// With automatic tensile calculation, T and Tr are written as veryLargeDouble.
				// Otherwise the peak and residual tensile values are used. Number_SN gives how
				// many table rows follow.
				material = material + "ShearNormal" + System.Environment.NewLine + "  T: " + ((!rS3ShearNormalStrengthFunction.AutoCalcTensile) ? rS3ShearNormalStrengthFunction.PeakTensile : veryLargeDouble) + " Tr: " + ((!rS3ShearNormalStrengthFunction.AutoCalcTensile) ? rS3ShearNormalStrengthFunction.ResidualTensile : veryLargeDouble) + " dil: " + rS3ShearNormalStrengthFunction.DilationRatiio + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " Number_SN: " + rS3ShearNormalStrengthFunction.DataPoints.Count + "\n  Tabular Shear Normal Strength function: SigmaN-Ta-TaResidual";
				foreach (RS3ShearNormalPoints dataPoint2 in rS3ShearNormalStrengthFunction.DataPoints)
				{
					// Each data point adds one row of normal stress, peak shear and residual
					// shear, each row preceded by a newline.
					material = material + System.Environment.NewLine + dataPoint2.Normal + " " + dataPoint2.Shear + " " + dataPoint2.ResidualShear;
				}
				break;
			}
			case MaterialStrengthType.BARCELONA_BASIC:
				// Barcelona Basic writes an empty string, as the Cam-Clay types do.
				material = string.Empty;
				break;
			case MaterialStrengthType.VERTICAL_STRESS_RATIO:
			{
				VerticalStressRatioStrength verticalStressRatioStrength = m.Strength as VerticalStressRatioStrength;
				if (!verticalStressRatioStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// A disabled maximum strength is written as -1.0, and a disabled tensile strength
				// as the fixed large constant, for both the peak and residual sets.
				material = material + "VerticalStressRatio" + System.Environment.NewLine + "  _Vfactor: " + verticalStressRatioStrength.VerticalStressRatio + " _MinStrength: " + verticalStressRatioStrength.MinShearStrength + " _MaxStrength: " + (verticalStressRatioStrength.UseMaxShearStrength ? verticalStressRatioStrength.MaxShearStrength : (-1.0)) + " TensileStrength: " + (verticalStressRatioStrength.UseTensileStrength ? verticalStressRatioStrength.PeakTensileStrength : 1.798E+307) + " _Vfactor_r: " + verticalStressRatioStrength.VerticalStressResidual + " _MinStrength_r: " + verticalStressRatioStrength.MinShearStrengthResidual + " _MaxStrength_r: " + (verticalStressRatioStrength.UseMaxShearStrength ? verticalStressRatioStrength.MaxShearStrengthResidual : (-1.0)) + " TensileStrength_r: " + (verticalStressRatioStrength.UseTensileStrength ? verticalStressRatioStrength.PeakTensileStrengthResidual : 1.798E+307) + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
				break;
			}
			case MaterialStrengthType.ANISOTROPIC_LINEAR:
			{
				AnisotropicLinearStrength anisotropicLinearStrength = m.Strength as AnisotropicLinearStrength;
				if (!anisotropicLinearStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// Written as a multi-yield block with exactly one joint. SurfaceID is the 1-based
				// mapped surface for a surface definition and 0 otherwise. The joint material is
				// BaseMatID + 2, and the normal comes from the plane definition.
				material = material + "MultiYieldGeneralSurface" + System.Environment.NewLine + " Base_Material: " + (anisotropicLinearStrength.BaseMatID + 1) + "\n Number_of_Joints: 1\n  SurfaceID: " + ((anisotropicLinearStrength.AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE) ? (usedAnisotropicSurfaceID[anisotropicLinearStrength.SelectedSurfID] + 1) : 0) + " A1: " + anisotropicLinearStrength.A1Parameter + " B1: " + anisotropicLinearStrength.B1Parameter + " A2: " + anisotropicLinearStrength.A1Parameter + " B2: " + anisotropicLinearStrength.B1Parameter + " Joint_Material: " + (anisotropicLinearStrength.BaseMatID + 1 + 1) + " Nx: " + anisotropicLinearStrength.PlaneDefinition.NormalDirection.X + " Ny: " + anisotropicLinearStrength.PlaneDefinition.NormalDirection.Y + " Nz: " + anisotropicLinearStrength.PlaneDefinition.NormalDirection.Z + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
				break;
			}
			case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
			{
				SnowdenAnisotropicLinearStrength snowdenAnisotropicLinearStrength = m.Strength as SnowdenAnisotropicLinearStrength;
				if (!snowdenAnisotropicLinearStrength.IsPlastic)
				{
					material = material + "Non";
					break;
				}
				// Same one-joint layout as the linear anisotropic case, with A2 and B2 read from
				// their own parameters.
				material = material + "MultiYieldGeneralSurface" + System.Environment.NewLine + " Base_Material: " + (snowdenAnisotropicLinearStrength.BaseMatID + 1) + "\n Number_of_Joints: 1\n  SurfaceID: " + ((snowdenAnisotropicLinearStrength.AnisotropyDefinition == AnisotropicLinearBase.eSurfaceDefinition.SURFACE) ? (usedAnisotropicSurfaceID[snowdenAnisotropicLinearStrength.SelectedSurfID] + 1) : 0) + " A1: " + snowdenAnisotropicLinearStrength.A1Parameter + " B1: " + snowdenAnisotropicLinearStrength.B1Parameter + " A2: " + snowdenAnisotropicLinearStrength.A2Parameter + " B2: " + snowdenAnisotropicLinearStrength.B2Parameter + " Joint_Material: " + (snowdenAnisotropicLinearStrength.BaseMatID + 1 + 1) + " Nx: " + snowdenAnisotropicLinearStrength.PlaneDefinition.NormalDirection.X + " Ny: " + snowdenAnisotropicLinearStrength.PlaneDefinition.NormalDirection.Y + " Nz: " + snowdenAnisotropicLinearStrength.PlaneDefinition.NormalDirection.Z + " Apply_SSR: " + (m.UseSSR ? 1 : 0);
				break;
			}
			case MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_BASE:
			case MaterialStrengthType.SNOWDEN_ANISOTROPIC_FUNCTION_JOINT:
			{
				BeddingStrengthFunction beddingStrengthFunction = m.Strength as BeddingStrengthFunction;
				// A shear-normal bedding function writes the ShearNormal keyword with a
				// normal/shear/residual table. Any other function type writes a Tabular_C_Phi
				// table instead.
				if (beddingStrengthFunction.BeddingFunctionType == BeddingFunctionType.SN_FUNCTION)
				{
					material = material + "ShearNormal" + System.Environment.NewLine + "  T: " + beddingStrengthFunction.PeakTensileStrength + " Tr: " + beddingStrengthFunction.ResidualTensileStrength + " dilationRatio: " + beddingStrengthFunction.DilationRatio + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " Number_SN: " + beddingStrengthFunction.DataPointsShearNormal.Count + "\n  Tabular Shear Normal Strength function: SigmaN-Ta-TaResidual";
					foreach (RS3ShearNormalPoints dataPointsShearNormal in beddingStrengthFunction.DataPointsShearNormal)
					{
						// When the function is not plastic, the residual column repeats the peak
						// shear, so residual strength equals peak strength.
						material = material + System.Environment.NewLine + dataPointsShearNormal.Normal + " " + dataPointsShearNormal.Shear + " " + ((!beddingStrengthFunction.IsPlastic) ? dataPointsShearNormal.Shear : dataPointsShearNormal.ResidualShear);
					}
					break;
				}
				material = material + "Tabular_C_Phi" + System.Environment.NewLine + "  T: " + beddingStrengthFunction.PeakTensileStrength + " Tr: " + beddingStrengthFunction.ResidualTensileStrength + " dilationRatio: " + beddingStrengthFunction.DilationRatio + " Apply_SSR: " + (m.UseSSR ? 1 : 0) + " Number_SN: " + beddingStrengthFunction.DataPointsCohesionFriction.Count + "\n  Tabular Shear Normal Strength function: SigmaN-C-Phi-Cr_Phir";
				foreach (RS3CohsesionFrictionPoints dataPointsCohesionFriction in beddingStrengthFunction.DataPointsCohesionFriction)
				{
					// Each row holds normal stress, cohesion and friction angle, then the residual
					// cohesion and friction angle. These residuals repeat the peak values when the
					// function is not plastic.
					material = material + System.Environment.NewLine + dataPointsCohesionFriction.Normal + " " + dataPointsCohesionFriction.Cohesion + " " + dataPointsCohesionFriction.FrictionAngle + " " + ((!beddingStrengthFunction.IsPlastic) ? dataPointsCohesionFriction.Cohesion : dataPointsCohesionFriction.ResidualCohesion) + " " + ((!beddingStrengthFunction.IsPlastic) ? dataPointsCohesionFriction.FrictionAngle : dataPointsCohesionFriction.ResidualFrictionAngle);
				}
				break;
			}
			}
			// Strength types that no case handles reach this point unchanged and return just the "
			// Plasticity Specifications: " prefix.
			return material;
		}
    }
}
