/*
 * Tests the "section" command, which writes a "-section.txt" text file for a plane given by a
 * point and a normal. The helpers add materials or bolts to a project from TestProject.New, run
 * the command with its two arguments queued, and cut the file into blocks. A block is the lines
 * after a header up to an empty line; inside it, name lines alternate with lines of
 * space-separated numbers. The tests then check single fields of those records by index, the
 * messages written to the runner's output, and the rejection of bad arguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using devDept.Geometry;
using RFC;
using Xunit;

namespace RS3.Tests
{
    public class SectionExportTests
    {
        /// <summary>
        /// Gives the property a fresh GUID ID before appending it, so several added properties
        /// never share an ID; it returns the same instance, so callers can keep setting it.
        /// </summary>
        private static T Add<T>(RS3Project project, T property) where T : PropertyData
        {
            property.ID = Guid.NewGuid().ToString();
            project.PropertyLibrary.Add(property);
            return property;
        }

        /// <summary>
        /// restoreDefaults runs after construction with the project's units, so the material starts
        /// from the same defaults as any other material in that project.
        /// </summary>
        private static MaterialData AddMaterial(RS3Project project, string name)
        {
            var m = Add(project, new MaterialData(project) { Name = name });
            m.restoreDefaults(project.Units);
            return m;
        }

        /// <summary>
        /// Runs "section point normal" through the start; the section file's lines.
        /// </summary>
        private static List<string> Section(CommandRunner runner, string point, string normal)
        {
            // The queued strings stand for the command's arguments in order: the point, then the
            // normal, each written as "x,y,z".
            runner.Run("section", new Queue<string>(new[] { point, normal }));
            // The export lands beside the project file, named after the project with
            // "-section.txt" added, e.g. "model.rs3v3" gives "model-section.txt".
            string path = Path.Combine(Path.GetDirectoryName(runner.FileName), Path.GetFileNameWithoutExtension(runner.FileName) + "-section.txt");
            return File.ReadAllLines(path).ToList();
        }

        /// <summary>
        /// The lines after the header, up to the next empty line.
        /// </summary>
        private static List<string> Block(List<string> lines, string header)
        {
            // The header must match a whole line exactly; if it is absent, SkipWhile consumes
            // everything and the result is empty.
            return lines.SkipWhile(l => l != header).Skip(1).TakeWhile(l => l.Length > 0).ToList();
        }

        /// <summary>
        /// The named record's fields (the line after its name in the block).
        /// </summary>
        private static double[] Record(List<string> block, string name)
        {
            // Fields are parsed with the invariant culture, so the decimal point is read the same
            // on any machine; the name must appear as a whole line in the block.
            return block[block.IndexOf(name) + 1].Split(' ').Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void SectionCommandWritesTheMaterialRecords()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            var mc = (MohrCoulombStrength)((MaterialData)project.PropertyLibrary[0]).Strength;
            MaterialData rock = AddMaterial(project, "Rock");
            rock.StrengthType = MaterialStrengthType.HOEK_BROWN;
            var hb = (HoekBrownStrength)rock.Strength;
            hb.IsPlastic = true;
            hb.IntactCompressiveStrength = 80;
            hb.MbParameter = 2.5;
            hb.SParameterResidual = 0.002;
            rock.InitialConditions.UnitWeight = 0.026;
            MaterialData layered = AddMaterial(project, "Layered");
            layered.StiffnessType = MaterialStiffnessType.TRANSVERSELY_ISOTROPIC;
            var ti = ((TransverselyIsotropicStiffness)layered.Stiffness).LoadingData;
            ti.E1E3 = 30000;
            ti.E2 = 10000;
            ti.V13 = 0.2;

            // The normal 0,1,0 makes this a vertical section across y through the point 50,50,-50.
            List<string> block = Block(Section(runner, "50,50,-50", "0,1,0"), "material properties:");

            // Even positions hold material names in library order and odd positions their records,
            // and each record has 94 fields.
            Assert.Equal(new[] { "Material 1", "Rock", "Layered" }, block.Where((l, i) => i % 2 == 0));
            Assert.All(block.Where((l, i) => i % 2 == 1), l => Assert.Equal(94, l.Split(' ').Length));
            double[] m1 = Record(block, "Material 1"), r = Record(block, "Rock"), t = Record(block, "Layered");
            // Field 14 holds the strength type, encoded with the exporter's own RS2 strength enum
            // rather than the project's.
            Assert.Equal((int)PlanarSectionRS2Exporter.RS2StrengthType.MOHR_COULOMB, m1[14]);
            Assert.Equal(new[] { mc.FrictionAngle, mc.Cohesion, 0 }, new[] { m1[17], m1[19], m1[86] }); // 0: no discrete function
            // The plastic Hoek-Brown material is expected to have 1 at field 13, next to its
            // strength type at 14.
            Assert.Equal(new double[] { 1, (int)PlanarSectionRS2Exporter.RS2StrengthType.HOEK_BROWN }, new[] { r[13], r[14] });
            // Fields 1, 21, 23 and 26 carry unit weight, intact compressive strength, mb and
            // residual s, in that order.
            Assert.Equal(new[] { 0.026, 80, 2.5, 0.002 }, new[] { r[1], r[21], r[23], r[26] });
            Assert.Equal((int)MaterialStiffnessType.TRANSVERSELY_ISOTROPIC, t[2]);
            // Fields 7 to 9 are E1, E2, E3; E1E3 fills both the first and third, so 30000 appears
            // twice around E2's 10000.
            Assert.Equal(new double[] { 30000, 10000, 30000 }, t.Skip(7).Take(3));
            Assert.Equal(new[] { ti.V12, 0.2, ti.V12 * 10000 / 30000 }, t.Skip(10).Take(3)); // v12, v13, v23 = v21
        }

        /// <summary>
        /// The apparent dip comes from atan(tan 30° · cos 45°) ≈ 22.2076°, while a normal of 0,1,0
        /// shows the full 30°.
        /// </summary>
        [Theory]
        [InlineData("0,1,0", 30.0)]   // across the strike: the true dip
        [InlineData("1,1,0", 22.2076)] // at 45° to it: the apparent dip, atan(tan 30° cos 45°)
        public void TransverselyIsotropicPlaneGetsItsAngleInTheSection(string normal, double dipDegrees)
        {
            CommandRunner runner = TestProject.New();
            MaterialData layered = AddMaterial(runner.Project, "Layered");
            layered.StiffnessType = MaterialStiffnessType.TRANSVERSELY_ISOTROPIC;
            // The plane of isotropy dips 30° to the east (+x); seen looking along the section's
            // normal (x to the right) it falls to the right, so its angle from the horizontal is 180° - dip.
            ((TransverselyIsotropicStiffness)layered.Stiffness).LoadingData.E2Direction = new Vector3D(Math.Sin(Math.PI / 6), 0, Math.Cos(Math.PI / 6));

            double[] t = Record(Block(Section(runner, "0,0,0", normal), "material properties:"), "Layered");

            // Field 6 is in radians and compared to four decimals: 30° gives π − π/6 ≈ 2.6180, and
            // 22.2076° gives about 2.7540.
            Assert.Equal(Math.PI - dipDegrees * Math.PI / 180, t[6], 4);
        }

        [Fact]
        public void K1AlongTheSectionNormalIsAnIssue()
        {
            var output = new StringWriter();
            CommandRunner runner = TestProject.New(output: output);
            RS3Project project = runner.Project;
            // A saturated steady-state groundwater method is set so the groundwater block and its
            // K1 checks appear in the export.
            project.GWSetting.Method = GWMethod.FULLY_SATURATED_STEADY_STATE;
            MaterialData vertical = AddMaterial(project, "Vertical K1");
            vertical.Hydraulic.K1Orientation.DirectionType = LinearDirectionType.Vector;
            vertical.Hydraulic.K1Orientation.Vector = new Vector3D(0, 0, 2);

            // The normal 1,0,0 means a K1 along x points straight out of the section.
            List<string> gw = Block(Section(runner, "0,0,0", "1,0,0"), "groundwater_material_properties");

            // Material 1 keeps the default K1 along x, which is the section's normal.
            Assert.Contains("Issue: Material 1: Hydraulic parameters plane K1 has orientation nearly parallel to section plane, using default value", output.ToString());
            // The vertical K1 lies in this section plane, so it gets no message of its own.
            Assert.DoesNotContain("Vertical K1:", output.ToString());
            // Groundwater lines follow library order; the default material falls back to kangle 0,
            // while the vertical K1 is written as π/2.
            Assert.Contains(" kangle: 0 ", gw[0]);
            Assert.Contains(" kangle: " + (Math.PI / 2) + " ", gw[1]);
        }

        [Fact]
        public void BoltsOfEachTypeAreWrittenFromTheirOwnValues()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            // The local function adds a named bolt of one type to the library; GetBoltByType then
            // gives that type's own data object for setting values.
            RS3BoltData Bolt(string name, BoltType type) => Add(project, new RS3BoltData(project) { Name = name, BoltType = type });
            var end = (EndAnchoredBolt)Bolt("End", BoltType.END_ANCHORED).GetBoltByType(BoltType.END_ANCHORED);
            end.BoltDiameter = 0.025;
            end.TensileCapacity = 0.15;
            var bonded = (FullyBondedBolt)Bolt("Bonded", BoltType.FULLY_BONDED).GetBoltByType(BoltType.FULLY_BONDED);
            bonded.TensileCapacity = 0.2;
            bonded.IsJointShear = true;
            RS3BoltData cableBolt = Bolt("Cable", BoltType.PlainStrandCable);
            var cable = (PlainStrandCableBolt)cableBolt.GetBoltByType(BoltType.PlainStrandCable);
            cable.CablePeak = 0.3;
            cable.HasBulge = true;
            cable.BulgeTypeIndex = BulgeType.DOUBLE;
            cable.BulgePercentages = new List<double> { 25, 75 };
            var swellex = (SwellexBolt)Bolt("Swellex", BoltType.SWELLex).GetBoltByType(BoltType.SWELLex);
            swellex.TributaryArea = 2;
            RS3BoltData tieBackBolt = Bolt("TieBack", BoltType.TieBack);
            var tieBack = (TieBackBolt)tieBackBolt.GetBoltByType(BoltType.TieBack);
            tieBack.BondStrength = 0.4;
            tieBack.SecondaryBondType = 2;
            tieBack.TributaryArea = 3;
            // Values of another type of the tie-back bolt, which is not selected, must not reach its record.
            ((SwellexBolt)tieBackBolt.GetBoltByType(BoltType.SWELLex)).TributaryArea = 9;

            List<string> lines = Section(runner, "0,0,0", "0,1,0");
            List<string> bolts = Block(lines, "bolt properties:");

            Assert.Equal(new[] { "End", "Bonded", "Cable", "Swellex", "TieBack" }, bolts.Where((l, i) => i % 2 == 0));
            // Every bolt record has 32 fields, whatever its type.
            Assert.All(bolts.Where((l, i) => i % 2 == 1), l => Assert.Equal(32, l.Split(' ').Length));
            double[] e = Record(bolts, "End"), b = Record(bolts, "Bonded"), c = Record(bolts, "Cable"), s = Record(bolts, "Swellex"), t = Record(bolts, "TieBack");
            Assert.Equal(new[] { (double)BoltType.END_ANCHORED, 0.025, 0.15 }, new[] { e[0], e[1], e[3] });
            // Field 29 is 1 for the bonded bolt, whose IsJointShear was set.
            Assert.Equal(new[] { (double)BoltType.FULLY_BONDED, 0.2, 1 }, new[] { b[0], b[3], b[29] });
            // The cable's peak of 0.3 is expected in both field 3 and field 10.
            Assert.Equal(new[] { (double)BoltType.PlainStrandCable, 0.3, 0.3 }, new[] { c[0], c[3], c[10] });
            Assert.Equal(new[] { (double)BoltType.SWELLex, 2 }, new[] { s[0], s[11] });
            // Field 11 reads 3 from the tie-back's own data, not the 9 put in its unselected
            // Swellex data.
            Assert.Equal(new[] { (double)BoltType.TieBack, 3, 0.4, 1 }, new[] { t[0], t[11], t[20], t[25] });
            // Only the cable has bulges, so the bulge block lists one bolt; Cable is the third
            // bolt in the library, and its two percentages follow in order.
            Assert.Equal(new[] { " num_bolts: 1", "  num_bulges: 2 bolt_property: 3 bulge_type: 2", "  bulge: 25", "  bulge: 75" }, Block(lines, "bolt bulges:"));
        }

        [Fact]
        public void WaterSurfacesAreNumberedByFirstUse()
        {
            CommandRunner runner = TestProject.New();
            RS3Project project = runner.Project;
            project.addStage(new RS3Stage("Stage 2"));
            // A and D share "ws-2", B uses "ws-1", and C has its water surface disabled.
            foreach (var (name, uid) in new[] { ("A", "ws-2"), ("B", "ws-1"), ("C", null), ("D", "ws-2") })
            {
                PhreaticCondition phreatic = AddMaterial(project, name).Hydraulic.Phreatic;
                phreatic.Type = uid == null ? PhreaticCondition.WaterType.DISABLED : PhreaticCondition.WaterType.WATER_SURFACE;
                phreatic.UID = uid;
            }

            List<string> lines = Section(runner, "0,0,0", "0,1,0");

            // Numbers follow the order of first use, not the UIDs: "ws-2" first appears on A and
            // gets 1, "ws-1" on B gets 2, and the default Material 1 and the disabled C get 0. D
            // reuses A's 1, and each line holds two equal numbers with the project at two stages.
            Assert.Equal(new[] { " 0 0", " 1 1", " 2 2", " 0 0", " 1 1" }, lines.SkipWhile(l => l != "material piezos:").Skip(1).Take(5));
        }

        /// <summary>
        /// Each case is rejected: the normal is missing, the point has two components, the normal
        /// is not numeric, or the normal is the zero vector.
        /// </summary>
        [Theory]
        [InlineData("0,0,0")]
        [InlineData("1,2", "0,1,0")]
        [InlineData("0,0,0", "a,b,c")]
        [InlineData("0,0,0", "0,0,0")]
        public void SectionWithoutAGoodPointAndNormalIsAnError(params string[] arguments)
        {
            CommandRunner runner = TestProject.New();
            Assert.Throws<ArgumentException>(() => runner.Run("section", new Queue<string>(arguments)));
        }
    }
}
