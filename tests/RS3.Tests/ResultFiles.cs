using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using devDept.Geometry;
using RFC;

namespace RS3.Tests
{
    /// <summary>
    /// Writes a stage's result files in the layout the readers imply: token files made of sections
    /// (32-bit name length, ASCII name, 64-bit data length, data), and the engine log.
    /// </summary>
    public static class ResultFiles
    {
        public const double VERSION = 2.008;

        public static string BaseName(RS3Project p) => p.CachedResults.BaseFileName;

        public static void WriteTokenFile(string path, params (string name, Action<BinaryWriter> data)[] sections)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var w = new BinaryWriter(File.Create(path));
            foreach (var (name, data) in sections)
            {
                var payload = new MemoryStream();
                using (var pw = new BinaryWriter(payload, Encoding.ASCII, true))
                    data(pw);
                w.Write(name.Length);
                w.Write(Encoding.ASCII.GetBytes(name));
                w.Write(payload.Length);
                w.Write(payload.ToArray());
            }
        }

        /// <summary>
        /// The (node, compute-file material number) pairs in misc-file order: each node's materials
        /// in the order of the elements around it.
        /// </summary>
        public static List<(int node, int material)> NodeMaterials(RS3Project p)
        {
            ResultsCache cache = p.CachedResults;
            var numbers = cache.getSolidMaterials().Values.ToDictionary(m => m.ExplicitData.ID, m => m.ID);
            IMesh3D mesh = p.RS3ModelGraph.FEMeshNode.Msh;
            var perNode = Enumerable.Range(0, mesh.Nodes.Count).Select(_ => new List<int>()).ToList();
            for (int e = 0; e < mesh.Elements.Count; e++)
            {
                cache.getElementMaterialAtStage(p.Stages[0], e + 1, out PropertyData mat);
                foreach (int n in mesh.Elements[e])
                    if (!perNode[n].Contains(numbers[mat.ID]))
                        perNode[n].Add(numbers[mat.ID]);
            }
            return perNode.SelectMany((ms, n) => ms.Select(m => (n, m))).ToList();
        }

        /// <summary>
        /// Writes misc, solids and gw files of the stage: each node's displacement and pore
        /// pressure and each node-material pair's stress record (s1, s2, s3, sxx, syy, szz, syz,
        /// sxz, sxy, mean, deviatoric) as functions of the node's position, zero strains, flux and
        /// gradients, the failures given and the compute file's CRC in the misc header. The nodes the
        /// compute file adds after the mesh's get the displacements given (no material, no pressure).
        /// </summary>
        public static void WriteStage(RS3Project p, int stage, Func<Point3D, double[]> displacement, Func<Point3D, double[]> stress,
            Func<Point3D, double> porePressure, ulong crc = 0, IReadOnlyList<double[]> added = null, params (ulong element, Point3D point, ulong flags)[] failures)
        {
            ResultsCache cache = p.CachedResults;
            Stage s = p.Stages[stage];
            IReadOnlyList<Point3D> nodes = p.RS3ModelGraph.FEMeshNode.Msh.Nodes;
            var nm = NodeMaterials(p);
            added ??= new double[0][];
            void Doubles(BinaryWriter w, IEnumerable<double> values) { foreach (double v in values) w.Write(v); }
            WriteTokenFile(Results.getResultsMiscFilename(cache.BaseFileName, s, SRFValue.SRFNONE, p, cache.SRFValueToIndex),
                ("HEADER", w => { w.Write(VERSION); w.Write(0UL); w.Write(crc); w.Write((ulong)(nodes.Count + added.Count)); }),
                ("NODE_MATERIALS", w =>
                {
                    foreach (var g in nm.GroupBy(x => x.node))
                    {
                        w.Write((ulong)g.Count());
                        foreach (var x in g) w.Write((ulong)x.material);
                    }
                    foreach (double[] a in added) w.Write(0UL);
                }));
            WriteTokenFile(ResultsSolidsMetaData.getResultsSolidsFilename(cache.BaseFileName, s, SRFValue.SRFNONE, p, cache.SRFValueToIndex),
                ("HEADER", w => { w.Write(VERSION); w.Write(0UL); w.Write(0UL); w.Write(1.0); }),
                ("GAUSS_POINT_DATA", w =>
                {
                    foreach (var f in failures) { w.Write(f.element); Doubles(w, new[] { f.point.X, f.point.Y, f.point.Z }); w.Write(f.flags); }
                }),
                ("GAUSS_POINT_DATA_Anisotropic_Failure_Condensed", w => { }),
                ("DISPLACEMENT", w => { foreach (Point3D n in nodes) Doubles(w, displacement(n)); foreach (double[] a in added) Doubles(w, a); }),
                ("STRESS", w => { foreach (var x in nm) Doubles(w, stress(nodes[x.node])); }),
                ("STRAIN", w => { foreach (var x in nm) Doubles(w, new double[11]); }));
            WriteTokenFile(ResultsSolidsMetaData.getResultsGroundwaterFilename(cache.BaseFileName, s, SRFValue.SRFNONE, p, cache.SRFValueToIndex),
                ("HEADER", w => { w.Write(VERSION); w.Write(0UL); w.Write(0UL); w.Write(0UL); w.Write(1.0); }),
                ("DISCHARGE_SECTION_DATA", w => { }),
                ("PORE_WATER_PRESSURE", w => { foreach (Point3D n in nodes) w.Write(porePressure(n)); foreach (double[] a in added) w.Write(0.0); }),
                ("DISCHARGE_VELOCITY", w => { foreach (var x in nm) Doubles(w, new double[3]); }),
                ("HYDRAULIC_GRADIENT", w => { foreach (var x in nm) Doubles(w, new double[3]); }));
        }

        /// <summary>
        /// Writes the engine log: each stage's "STAGE: n" line, then the given line after it (the
        /// default marks it written; null leaves the stage unfinished).
        /// </summary>
        public static void WriteEngineLog(RS3Project p, int stages, Func<int, string> after = null)
        {
            var lines = new List<string>();
            for (int n = 1; n <= stages; n++)
            {
                lines.Add("STAGE: " + n);
                string line = after == null ? "Time to write results: 1.0" : after(n);
                if (line != null)
                    lines.Add(line);
            }
            string path = Results.getEngineLogFilename(p.CachedResults.BaseFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}
