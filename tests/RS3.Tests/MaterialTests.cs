/*
 * Checks each strength model's defaults, stage factors, unit conversion, XML save and read, and
 * cloning, plus datum dependency duplicates. StagedMaterial and RoundTrip are internal helpers
 * that GroundwaterTests also uses. StagedMaterial builds a project with one stage and a material
 * bound to that project. RoundTrip writes an object to XML text and reads the text back into a
 * fresh target.
 */
using System.Linq;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class MaterialTests
    {
        private static readonly Units KPa = new Units(Units.UnitSystem.METRIC_KPA);
        private static readonly Units MPa = new Units(Units.UnitSystem.METRIC_MPA);

        /// <summary>
        /// The stage is added before the material is made, so material.StageFactors can be indexed
        /// by that stage.
        /// </summary>
        internal static (StagedProject project, RS3Stage stage, MaterialData material) StagedMaterial()
        {
            var project = new StagedProject();
            var stage = new RS3Stage("Stage 1");
            project.addStage(stage);
            return (project, stage, new MaterialData(project));
        }

        /// <summary>
        /// The same XDocumentWithMetadata goes to both toXML and fromXML. The filled target is
        /// returned so tests can assert on it directly.
        /// </summary>
        internal static T RoundTrip<T>(IXMLConvertible source, T target) where T : IXMLConvertible
        {
            var doc = new XDocumentWithMetadata();
            var saved = source.toXML(new XObjectElement("saved", source.GetType()), doc);
            // Saving to a string and parsing it again means the target reads only what was
            // actually written as XML.
            var read = new XObjectElement(System.Xml.Linq.XElement.Parse(saved.Element.ToString()));
            target.fromXML(read, doc);
            return target;
        }

        [Fact]
        public void MohrCoulombDefaultsStagesConvertsSavesAndCopies()
        {
            var (_, stage, material) = StagedMaterial();
            var mc = new MohrCoulombStrength(material);
            mc.restoreDefaults(KPa);
            Assert.Equal(10.5, mc.Cohesion);
            Assert.Equal(35, mc.FrictionAngle);

            material.StageFactors[stage].MohrCoulomb_Cohesion = 0.5;
            Assert.Equal(10.5, mc.CohesionAtStage(stage));
            material.ApplyStageFactors = true;
            // The factor of 0.5 applies only after ApplyStageFactors is on: 10.5 × 0.5 = 5.25. The
            // friction angle has no factor set and stays at 35.
            Assert.Equal(5.25, mc.CohesionAtStage(stage));
            Assert.Equal(35, mc.FrictionAngleAtStage(stage));
            // A stage outside the project gets the base cohesion.
            Assert.Equal(10.5, mc.CohesionAtStage(new RS3Stage("not in the project")));

            mc.ConvertToUnit(KPa, MPa);
            // kPa to MPa: 10.5 / 1000 = 0.0105. The friction angle is an angle and does not
            // change.
            Assert.Equal(0.0105, mc.Cohesion);
            Assert.Equal(35, mc.FrictionAngle);

            // Residual values of a non-plastic material read as zero but are saved and copied.
            mc.CohesionResidual = 0.004;
            // The value set above reads as 0 because the material is not plastic.
            Assert.Equal(0, mc.CohesionResidual);
            mc.UseSSR = false;
            var read = RoundTrip(mc, new MohrCoulombStrength(material));
            read.IsPlastic = true;
            // Once read back and made plastic, the residual shows the 0.004 that was stored, so
            // saving kept it even though it read as 0.
            Assert.Equal(0.004, read.CohesionResidual);
            Assert.Equal(0.0105, read.Cohesion);
            Assert.False(read.UseSSR);

            var copy = (MohrCoulombStrength)read.clone(material);
            // clone carries over the plastic flag and the residual value.
            Assert.True(copy.IsPlastic);
            Assert.Equal(0.004, copy.CohesionResidual);
        }

        [Fact]
        public void HoekBrownDefaultsStagesConvertsSavesAndCopies()
        {
            var (_, stage, material) = StagedMaterial();
            var hb = new HoekBrownStrength(material);
            hb.restoreDefaults(MPa);
            Assert.Equal(100, hb.IntactCompressiveStrength);
            Assert.Equal(1, hb.MbParameter);

            material.ApplyStageFactors = true;
            material.StageFactors[stage].HoekBrown_IntactCompressiveStrength = 0.8;
            // Here the factor is set after ApplyStageFactors; the order makes no difference, and
            // 100 × 0.8 = 80.
            Assert.Equal(80, hb.IntactCompressiveStrengthAtStage(stage));

            hb.ConvertToUnit(MPa, KPa);
            // MPa to kPa multiplies by 1000.
            Assert.Equal(100000, hb.IntactCompressiveStrength);

            hb.IsJointed = true;
            hb.SParameter = 0.004;
            var read = RoundTrip(hb, new HoekBrownStrength(material));
            Assert.True(read.IsJointed);
            Assert.Equal(0.004, read.SParameter);
            Assert.Equal(100000, ((HoekBrownStrength)read.clone(material)).IntactCompressiveStrength);
        }

        [Fact]
        public void GeneralizedAnisotropicFunctionDefaultsCopiesSavesAndOffersColumns()
        {
            var f = new GeneralizedAnisotropicStrengthFunction();
            // A new function starts with one data point and the dip/dip-direction definition,
            // which offers all four columns.
            Assert.Single(f.DataPoints);
            Assert.Equal(eAnisotropyDefinition.DIP_DIPDIR, f.anisotropyDefinition);
            Assert.Equal(new[] { "Dip", "Dip Direction", "A1", "B1" }, f.AllowedEntries);

            f.Name = "joints";
            f.DataPoints.Add(new GeneralizedAnisotropicPoint { Dip = 30, DipDir = 120, A1 = 5, B1 = 10 });
            f.anisotropyDefinition = eAnisotropyDefinition.SURFACE;
            // The SURFACE definition drops the Dip and Dip Direction columns.
            Assert.Equal(new[] { "A1", "B1" }, f.AllowedEntries);

            var copy = (GeneralizedAnisotropicStrengthFunction)f.clone();
            // clone keeps the UUID but copies each data point, so editing the copy leaves the
            // original's A1 at 5.
            Assert.Equal(f.UUID, copy.UUID);
            Assert.Equal(2, copy.DataPoints.Count);
            copy.DataPoints[1].A1 = 7;
            Assert.Equal(5, f.DataPoints[1].A1);

            var read = RoundTrip(f, new GeneralizedAnisotropicStrengthFunction());
            Assert.Equal(f.UUID, read.UUID);
            Assert.Equal("joints", read.Name);
            Assert.Equal(eAnisotropyDefinition.SURFACE, read.anisotropyDefinition);
            // The default first point, with Dip 0, is saved and read along with the added one.
            Assert.Equal(new[] { 0.0, 30 }, read.DataPoints.Select(p => p.Dip));
            Assert.Equal(10, read.DataPoints[1].B1);

            read.ConvertToUnit(KPa, MPa);
            // Dip directions are angles, so unit conversion leaves 120 unchanged.
            Assert.Equal(120, read.DataPoints[1].DipDir);
        }

        [Fact]
        public void DatumDependencyDuplicateKeepsIndexAndSettings()
        {
            var d = new UpsilonPeakDatumDependency(RadialDatumPanel.DatumType.Radial) { inuse = true, peak_change = 2.5, Center = new devDept.Geometry.Point3D(1, 2, 3) };
            // Duplicate keeps the dependency index. It maps the panel's Radial type to
            // DepthRadial.Radial and copies the settings.
            var copy = d.Duplicate();
            Assert.Equal(DatumDependencyIndex.UPSILON_PEAK, copy.index);
            Assert.Equal(DepthRadial.Radial, copy.datum_type);
            Assert.True(copy.inuse);
            Assert.Equal(2.5, copy.peak_change);
            Assert.Equal(new devDept.Geometry.Point3D(1, 2, 3), copy.Center);
            // The centre point is copied into a new object, not shared.
            Assert.NotSame(d.Center, copy.Center);
            // Duplicate on the pore pressure dependency keeps the index it was built with.
            Assert.Equal(DatumDependencyIndex.PORE_PRESSURE, new PorePressureCoefficientDatumDependency(DatumDependencyIndex.PORE_PRESSURE).Duplicate().index);
        }
    }
}
