/*
 * Checks the groundwater settings and a material's hydraulic data: defaults, XML save and read,
 * kPa to MPa conversion, the method and permeability seen at a stage, and the permeability tensor.
 * The StagedMaterial and RoundTrip helpers from MaterialTests build the project and do the save
 * and read. Two local helpers test the tensor. Tensor reads the tensor and fills a symmetric 3×3
 * matrix. AssertTimes then checks that a chosen direction is an eigenvector with the expected
 * scale.
 */
using System;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class GroundwaterTests
    {
        private static readonly Units KPa = new Units(Units.UnitSystem.METRIC_KPA);
        private static readonly Units MPa = new Units(Units.UnitSystem.METRIC_MPA);

        [Fact]
        public void SettingsDefaultSaveConvertAndGiveTheMethodAtAStage()
        {
            var (project, stage, _) = MaterialTests.StagedMaterial();
            // The flag starts false so that the assertion below proves restoreDefaults turns it
            // back on.
            var settings = new RS3GroundwaterSettings(project) { is_scale_tolerance = false };
            settings.restoreDefaults(KPa);
            Assert.True(settings.is_scale_tolerance);
            Assert.Equal(9.81, settings.PoreFluidWeight);
            Assert.Equal(2.2e6, settings.fluid_bulk_modulus);
            Assert.Equal(0.001, settings.Tolerance);

            settings.Method = GWMethod.Transient;
            settings.IsNegativePorePressureCutoff = true;
            settings.NegativePorePressureCutoff = 50;
            var read = MaterialTests.RoundTrip(settings, new RS3GroundwaterSettings());
            Assert.True(settings.Equals(read));
            Assert.Equal(GWMethod.Transient, read.Method);

            // Going from kPa to MPa divides pressures by 1000: 9.81 becomes 0.00981 and the cutoff
            // of 50 becomes 0.05.
            read.ConvertToUnit(KPa, MPa);
            Assert.Equal(0.00981, read.PoreFluidWeight);
            Assert.Equal(0.05, read.NegativePorePressureCutoff);

            RS3Stage.SetGWMethod(stage, GWMethod.SteadyState);
            // PWPMethodByStage is still off here, so the stage's SteadyState is ignored and the
            // settings' own Transient comes back.
            Assert.Equal(GWMethod.Transient, settings.getMethod(stage));
            settings.PWPMethodByStage = true;
            // With PWPMethodByStage on, the static lookup takes the method from the stage instead.
            Assert.Equal(GWMethod.SteadyState, RS3GroundwaterSettings.GetGWMethod(settings, stage));
            settings.Method = GWMethod.Total;
            Assert.Equal(GWMethod.Total, settings.getMethod(stage));
            // A plain GroundwaterSettings, not the RS3 kind, gives Disabled for any stage.
            Assert.Equal(GWMethod.Disabled, RS3GroundwaterSettings.GetGWMethod(new GroundwaterSettings(), stage));
        }

        [Fact]
        public void HydraulicDataSavesAndStagesItsValues()
        {
            var (_, stage, material) = MaterialTests.StagedMaterial();
            var data = material.Hydraulic;
            data.restoreDefaults(KPa);
            Assert.Equal(2e-7, data.MV);
            // Lines below cast Model to VanGenuchtenModel, so they rely on this ModelType.
            data.ModelType = 4;
            data.MethodType = HydraulicData.HydraulicMethodType.ORTHOTROPIC;
            data.K2K1Ratio = 0.5;
            data.Phreatic.Type = PhreaticCondition.WaterType.USER_DEFINED_VALUE;
            data.Phreatic.UserDefinedValue = 12;
            ((VanGenuchtenModel)data.Model).VanGnuN = 3;

            var read = MaterialTests.RoundTrip(data, new HydraulicData(material));
            Assert.Equal(HydraulicData.HydraulicMethodType.ORTHOTROPIC, read.MethodType);
            Assert.Equal(0.5, read.K2K1Ratio);
            Assert.Equal(12, read.Phreatic.UserDefinedValue);
            Assert.Equal(3, ((VanGenuchtenModel)read.Model).VanGnuN);
            // Permeability is never set in this test, so the 1e-7 comes from restoreDefaults and
            // survives the round trip.
            Assert.Equal(1e-7, read.Permeability);

            material.StageFactors[stage].GW_Permeability = 2;
            // The factor of 2 has no effect until UseGWStageFactors is on; after that 1e-7 × 2 =
            // 2e-7.
            Assert.Equal(1e-7, read.PermeabilityAtStage(stage));
            material.UseGWStageFactors = true;
            Assert.Equal(2e-7, read.PermeabilityAtStage(stage));
            // The material's own hydraulic models take its stage factors too.
            material.StageFactors[stage]["VanGnuN"] = 2;
            // The VanGnuN of 3 was set on data, which belongs to material, and its stage factor of
            // 2 gives 3 × 2 = 6.
            Assert.Equal(6, ((VanGenuchtenModel)data.Model).VanGnuNAtStage(stage));
        }

        private static double[,] Tensor(HydraulicData data)
        {
            // A null stage is passed, and the call must return true before the six components are
            // used.
            Assert.True(data.getPermeabilityTensorAtStage(null, KPa, out double kxx, out double kyy, out double kzz, out double kyz, out double kxz, out double kxy));
            return new[,] { { kxx, kxy, kxz }, { kxy, kyy, kyz }, { kxz, kyz, kzz } };
        }

        private static void AssertTimes(double[,] k, double[] v, double factor)
        {
            // Compares each row of k·v with factor·v[i] to 12 decimal places, so v must be an
            // eigenvector with eigenvalue factor × Permeability.
            for (int i = 0; i < 3; i++)
                Assert.Equal(factor * v[i], k[i, 0] * v[0] + k[i, 1] * v[1] + k[i, 2] * v[2], 12);
        }

        [Fact]
        public void PermeabilityTensorHasK1AlongK1AndTheRatiosAcrossIt()
        {
            var (_, _, material) = MaterialTests.StagedMaterial();
            var data = material.Hydraulic;
            data.restoreDefaults(KPa);
            // With Permeability at 1, each expected eigenvalue equals its ratio exactly.
            data.Permeability = 1;

            // With the defaults, this arbitrary direction comes back unchanged at scale 1.
            AssertTimes(Tensor(data), new[] { 0.3, 0.5, 0.8 }, 1);

            data.MethodType = HydraulicData.HydraulicMethodType.TRANSVERSELY_ISOTROPIC;
            data.K2K1Ratio = 0.25;
            data.K1Orientation.DirectionType = LinearDirectionType.Vector;
            // v1 has unit length: 1/9 + 4/9 + 4/9 = 1.
            var v1 = new[] { 1 / 3.0, 2 / 3.0, 2 / 3.0 };
            data.K1Orientation.Vector = new devDept.Geometry.Vector3D(v1[0], v1[1], v1[2]);
            AssertTimes(Tensor(data), v1, 1);
            // This direction is perpendicular to v1 (0·1/3 + (2/3)/√2 − (2/3)/√2 = 0), so it takes
            // K2K1Ratio = 0.25.
            AssertTimes(Tensor(data), new[] { 0, 1 / Math.Sqrt(2), -1 / Math.Sqrt(2) }, 0.25);

            data.K1Orientation.Vector = new devDept.Geometry.Vector3D(0, 0, -1);
            var down = Tensor(data);
            // K1 pointing straight down must still give finite components.
            Assert.False(double.IsNaN(down[0, 0]));
            AssertTimes(down, new[] { 0.0, 0, 1 }, 1);
            AssertTimes(down, new[] { 1.0, 0, 0 }, 0.25);

            // In the orthotropic case, K1 follows (0,1,1) after normalisation and K2 follows the x
            // axis. The remaining perpendicular direction, (0,1,−1)/√2, takes K3K1Ratio = 0.1.
            data.MethodType = HydraulicData.HydraulicMethodType.ORTHOTROPIC;
            data.K3K1Ratio = 0.1;
            data.K1Orientation.Vector = new devDept.Geometry.Vector3D(0, 1, 1);
            data.K2Orientation.DirectionType = LinearDirectionType.X;
            var k = Tensor(data);
            AssertTimes(k, new[] { 0, 1 / Math.Sqrt(2), 1 / Math.Sqrt(2) }, 1);
            AssertTimes(k, new[] { 1.0, 0, 0 }, 0.25);
            AssertTimes(k, new[] { 0, 1 / Math.Sqrt(2), -1 / Math.Sqrt(2) }, 0.1);
        }
    }
}
