using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>
    /// What a conformity check found.
    /// </summary>
    public class Stats
    {
        /// <summary>
        /// The geometry that is not a closed volume.
        /// </summary>
        public List<GeometryNode> OpenGeometry { get; } = new List<GeometryNode>();
    }

    /// <summary>
    /// Geometric tests on entities.
    /// </summary>
    public static partial class Geometer
    {
        /// <summary>
        /// Whether the entity is a closed triangulated volume: every edge is shared by exactly two
        /// triangles.
        /// </summary>
        public static bool IsVolume(Entity entity)
        {
            if (!(entity is Mesh mesh) || mesh.Triangles.Length < 4)
                return false;
            var edges = new Dictionary<(int, int), int>();
            foreach (var t in mesh.Triangles)
            {
                foreach (var (a, b) in new[] { (t.V1, t.V2), (t.V2, t.V3), (t.V3, t.V1) })
                {
                    var key = a < b ? (a, b) : (b, a);
                    edges[key] = edges.TryGetValue(key, out int n) ? n + 1 : 1;
                }
            }
            return edges.Values.All(n => n == 2);
        }

        /// <summary>
        /// Whether the geometry can be meshed as one conforming model: every piece is a closed volume.
        /// No geometry conforms.
        /// </summary>
        public static bool CheckConformity(IEnumerable<GeometryNode> nodes, out Stats stats)
        {
            stats = new Stats();
            if (nodes == null)
                return false;
            stats.OpenGeometry.AddRange(nodes.Where(n => !IsVolume(n.CleanEntity)));
            return stats.OpenGeometry.Count == 0;
        }

        /// <summary>
        /// The entity as a triangulated mesh, or null when it is not one.
        /// </summary>
        public static Mesh ConvertToMesh(Entity entity)
        {
            return entity as Mesh;
        }
    }
}
