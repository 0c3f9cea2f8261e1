// Stand-in for the native meshers behind the framework's CM2IGLMesher (the CM2 mesher) and
// TetGenMesher (the TetGen library), which no registry serves. Both hand on to Debian's `tetgen`
// program: the volumes' boundary triangles go to a .poly file in a temporary folder, one region
// attribute a volume, and the .node and .ele files that tetgen writes are read back; refinement passes
// (tetgen -r -a) make the mesh finer in the refinement regions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC.Meshers
{
    /// <summary>
    /// The mesher of conforming volumes (CM2), with optional refinement regions.
    /// </summary>
    public partial class CM2IGLMesher : TetrahedralMesher
    {
        /// <summary>
        /// The regions where the mesh is made finer; null for none.
        /// </summary>
        protected List<IMeshRefinement> _mesh_refinement;

        public CM2IGLMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes,
            MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing, List<IMeshRefinement> mesh_refinement = null)
            : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing)
        {
            _mesh_refinement = mesh_refinement;
        }

        public CM2IGLMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings)
            : base(proj, staged_proj, cad_geometry_graph, mesh_settings)
        {
        }

        protected override bool tetrahedralize(IReadOnlyList<Mesh> volumes, out List<int> element_volumes, out string error)
        {
            return TetGenProgram.Run(volumes, _settings, _nodes, _elements, out element_volumes, out error, _constraint_surfaces, _mesh_refinement?.OfType<MeshRefinementNode>());
        }
    }

    /// <summary>
    /// The TetGen mesher, for volumes that do not conform to one another.
    /// </summary>
    public partial class TetGenMesher : TetrahedralMesher
    {
        /// <summary>
        /// The regions where the mesh is made finer; null for none.
        /// </summary>
        protected List<MeshRefinementNode> _mesh_refinement;

        public TetGenMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes,
            MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing, List<MeshRefinementNode> mesh_refinement = null)
            : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing)
        {
            _mesh_refinement = mesh_refinement;
        }

        public TetGenMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings)
            : base(proj, staged_proj, cad_geometry_graph, mesh_settings)
        {
        }

        protected override bool tetrahedralize(IReadOnlyList<Mesh> volumes, out List<int> element_volumes, out string error)
        {
            return TetGenProgram.Run(volumes, _settings, _nodes, _elements, out element_volumes, out error, _constraint_surfaces, _mesh_refinement);
        }
    }

    /// <summary>
    /// Runs Debian's tetgen program on closed triangulated volumes.
    /// </summary>
    internal static class TetGenProgram
    {
        /// <summary>
        /// The mid-side nodes' edges, in the order the framework's elements list them.
        /// </summary>
        private static readonly int[][] Edges = { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 2, 0 }, new[] { 0, 3 }, new[] { 1, 3 }, new[] { 2, 3 } };

        /// <summary>
        /// Meshes the volumes with quality tetrahedra (10-node ones when the settings ask for
        /// quadratic elements) into the nodes and elements; each element's volume index is given.
        /// Refinement passes then split the elements that reach into a refinement region's box
        /// until none of them has an edge longer than the region's mesh size.
        /// </summary>
        public static bool Run(IReadOnlyList<Mesh> volumes, MeshSettings settings, List<Point3D> nodes, List<List<int>> elements,
            out List<int> element_volumes, out string error, IReadOnlyList<Mesh> surfaces = null, IEnumerable<MeshRefinementNode> refinements = null)
        {
            element_volumes = new List<int>();
            string folder = Path.Combine(Path.GetTempPath(), "rs3-tetgen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "model.poly"), Poly(volumes, surfaces));
                bool quadratic = settings?.ElementType == MeshSettings.ElementShape.QuadraticTetrahedron;
                string mesh = "model.1";
                int exit_code = Tetgen(folder, "-pqAzQ" + (quadratic ? "o2" : "") + " model.poly");
                for (int pass = 2; exit_code == 0 && Refine(Path.Combine(folder, mesh), refinements); pass++)
                {
                    exit_code = Tetgen(folder, "-rqaAzQ" + (quadratic ? "o2" : "") + " " + mesh);
                    mesh = "model." + pass;
                }
                string ele_file = Path.Combine(folder, mesh + ".ele");
                if (exit_code != 0 || !File.Exists(ele_file))
                {
                    error = "The mesher failed: tetgen stopped with exit code " + exit_code + " (are the volumes closed, and apart or sharing whole faces?).";
                    return false;
                }
                Read(Path.Combine(folder, mesh + ".node"), ele_file, volumes.Count, nodes, elements, element_volumes);
                error = "";
                return true;
            }
            catch (Exception e)
            {
                error = "The mesher could not be run: " + e.Message;
                return false;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Runs tetgen in the folder and gives its exit code.
        /// </summary>
        private static int Tetgen(string folder, string arguments)
        {
            var info = new ProcessStartInfo("tetgen", arguments)
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            using (Process tetgen = Process.Start(info))
            {
                var stderr = tetgen.StandardError.ReadToEndAsync();
                tetgen.StandardOutput.ReadToEnd();
                stderr.Wait();
                tetgen.WaitForExit();
                return tetgen.ExitCode;
            }
        }

        /// <summary>
        /// Writes the mesh's .vol file for a refinement pass (tetgen -r -a): an element whose box
        /// reaches into a region's box and that has an edge longer than the region's mesh size gets
        /// half its volume as its bound, the others none (-1). False when no element needs one.
        /// </summary>
        private static bool Refine(string mesh, IEnumerable<MeshRefinementNode> refinements)
        {
            if (refinements == null || !refinements.Any())
                return false;
            List<Point3D> points = Rows(mesh + ".node").Select(Point).ToList();
            var bounds = new List<string>();
            foreach (string[] r in Rows(mesh + ".ele"))
            {
                Point3D[] p = r.Skip(1).Take(4).Select(n => points[int.Parse(n)]).ToArray();
                Point3D min = new Point3D(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z)), max = new Point3D(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z));
                double longest = Math.Sqrt(Edges.Max(e => Distance2(p[e[0]], p[e[1]])));
                bool refine = refinements.Any(g => longest > g.Settings.MeshSize && min.X < g.CleanEntity.BoxMax.X && max.X > g.CleanEntity.BoxMin.X
                    && min.Y < g.CleanEntity.BoxMax.Y && max.Y > g.CleanEntity.BoxMin.Y && min.Z < g.CleanEntity.BoxMax.Z && max.Z > g.CleanEntity.BoxMin.Z);
                double volume = Math.Abs(Vector3D.Dot(Vector3D.Cross(new Vector3D(p[0], p[1]), new Vector3D(p[0], p[2])), new Vector3D(p[0], p[3]))) / 6;
                bounds.Add(r[0] + " " + (refine ? Number(volume / 2) : "-1"));
            }
            File.WriteAllText(mesh + ".vol", bounds.Count + "\n" + string.Join("\n", bounds) + "\n");
            return bounds.Any(b => !b.EndsWith(" -1"));
        }

        /// <summary>
        /// The .poly text: the volumes' distinct vertices and triangles (with those of the inner
        /// surfaces the mesh must follow), and a region a volume (attribute 1 for the first volume)
        /// seeded at a point inside it.
        /// </summary>
        private static string Poly(IReadOnlyList<Mesh> volumes, IReadOnlyList<Mesh> surfaces)
        {
            var vertices = new Dictionary<Point3D, int>();
            var triangles = new Dictionary<string, int[]>();
            foreach (Mesh volume in volumes.Concat(surfaces ?? new List<Mesh>()))
            {
                foreach (IndexTriangle t in volume.Triangles)
                {
                    int[] ids = new[] { t.V1, t.V2, t.V3 }.Select(v => Index(vertices, volume.Vertices[v])).ToArray();
                    triangles[string.Join(" ", ids.OrderBy(i => i))] = ids;
                }
            }
            var poly = new System.Text.StringBuilder();
            poly.AppendLine(vertices.Count + " 3 0 0");
            foreach (var v in vertices)
                poly.AppendLine(v.Value + " " + Number(v.Key.X) + " " + Number(v.Key.Y) + " " + Number(v.Key.Z));
            poly.AppendLine(triangles.Count + " 0");
            foreach (int[] t in triangles.Values)
                poly.AppendLine("1\n3 " + string.Join(" ", t));
            poly.AppendLine("0");
            poly.AppendLine(volumes.Count.ToString());
            for (int i = 0; i < volumes.Count; i++)
            {
                Point3D p = InteriorPoint(volumes[i]) ?? throw new InvalidOperationException("a volume has no inside");
                poly.AppendLine(i + " " + Number(p.X) + " " + Number(p.Y) + " " + Number(p.Z) + " " + (i + 1) + " -1");
            }
            return poly.ToString();
        }

        private static int Index(Dictionary<Point3D, int> vertices, Point3D p)
        {
            if (!vertices.TryGetValue(p, out int index))
                vertices.Add(p, index = vertices.Count);
            return index;
        }

        private static string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// A point just inside the volume, beside one of its triangles.
        /// </summary>
        private static Point3D InteriorPoint(Mesh volume)
        {
            Point3D min = volume.BoxMin, max = volume.BoxMax;
            double size = Math.Sqrt(Math.Pow(max.X - min.X, 2) + Math.Pow(max.Y - min.Y, 2) + Math.Pow(max.Z - min.Z, 2));
            foreach (IndexTriangle t in volume.Triangles)
            {
                Point3D a = volume.Vertices[t.V1], b = volume.Vertices[t.V2], c = volume.Vertices[t.V3];
                var normal = Vector3D.Cross(new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z), new Vector3D(c.X - a.X, c.Y - a.Y, c.Z - a.Z));
                if (normal.Length == 0)
                    continue;
                normal.Normalize();
                foreach (double step in new[] { 1e-3, -1e-3, 1e-6, -1e-6 })
                {
                    var p = new Point3D((a.X + b.X + c.X) / 3 + step * size * normal.X, (a.Y + b.Y + c.Y) / 3 + step * size * normal.Y,
                        (a.Z + b.Z + c.Z) / 3 + step * size * normal.Z);
                    if (volume.IsPointInside(p))
                        return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads tetgen's nodes and elements; elements outside every volume (attribute 0) are
        /// dropped with the nodes only they used, and mid-side nodes are put in the framework's order.
        /// </summary>
        private static void Read(string node_file, string ele_file, int volume_count, List<Point3D> nodes, List<List<int>> elements, List<int> element_volumes)
        {
            var points = Rows(node_file).Select(Point).ToList();
            var renumber = new Dictionary<int, int>();
            foreach (string[] r in Rows(ele_file))
            {
                int volume = (int)Math.Round(double.Parse(r[r.Length - 1], CultureInfo.InvariantCulture)) - 1;
                if (volume < 0 || volume >= volume_count)
                    continue;
                List<int> tet = r.Skip(1).Take(r.Length - 2).Select(int.Parse).ToList();
                if (tet.Count == 10)
                {
                    List<int> mid = tet.Skip(4).ToList();
                    tet = tet.Take(4).Concat(Edges.Select(edge => mid.OrderBy(m => Distance2(points[m],
                        0.5 * (points[tet[edge[0]]] + points[tet[edge[1]]]))).First())).ToList();
                }
                foreach (int n in tet.Where(n => !renumber.ContainsKey(n)))
                {
                    renumber.Add(n, nodes.Count);
                    nodes.Add(points[n]);
                }
                elements.Add(tet.Select(n => renumber[n]).ToList());
                element_volumes.Add(volume);
            }
        }

        private static Point3D Point(string[] r) => new Point3D(double.Parse(r[1], CultureInfo.InvariantCulture),
            double.Parse(r[2], CultureInfo.InvariantCulture), double.Parse(r[3], CultureInfo.InvariantCulture));

        private static double Distance2(Point3D a, Point3D b) => Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2) + Math.Pow(a.Z - b.Z, 2);

        /// <summary>
        /// The rows of a tetgen file after its header line, split into fields; comments are skipped.
        /// </summary>
        private static IEnumerable<string[]> Rows(string file)
        {
            return File.ReadLines(file).Select(l => l.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(r => r.Length > 0).Skip(1);
        }
    }
}
