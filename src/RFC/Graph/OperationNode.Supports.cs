using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RFC
{
    public abstract partial class PropertyApplicatorNode
    {
        /// <summary>
        /// The geometry the property sits on, one entry per piece made from the parents: the entity,
        /// its kind of sub-entity and the ids of the sub-entities it was made from.
        /// Pieces of one node and kind make one entry (faces joined into one mesh, edges into one
        /// multi-polyline, vertices into one point cloud); with no pieces, each parent's whole
        /// geometry is an entry with no ids.
        /// </summary>
        public IEnumerable<Tuple<Entity, EntityLevel, List<int>>> AppliedGeometry
        {
            get
            {
                var applied = new List<Tuple<Entity, EntityLevel, List<int>>>();
                if (SubEntityPieces.Count == 0)
                {
                    foreach (GeometryNode parent in Parents.OfType<GeometryNode>())
                    {
                        Entity e = parent.CleanEntity;
                        EntityLevel level = Geometer.IsVolume(e) ? EntityLevel.VOLUME
                            : e is Mesh || e is Region || e is Surface ? EntityLevel.FACE
                            : e is LinearPath || e is MultiLinearPath || e is Curve ? EntityLevel.EDGE : EntityLevel.VERTEX;
                        applied.Add(Tuple.Create(e, level, new List<int>()));
                    }
                    return applied;
                }
                foreach (var group in SubEntityPieces.GroupBy(p => (p.ViewIndependentNode, p.EntityLevel)))
                {
                    List<EntityPiece> pieces = group.ToList();
                    List<int> ids = pieces.Select(p => p.RefID).ToList();
                    Entity joined = group.Key.EntityLevel == EntityLevel.VOLUME ? group.Key.ViewIndependentNode?.CleanEntity
                        : JoinPieceEntities(group.Key.EntityLevel, pieces.Select(p => p.Entity));
                    applied.Add(Tuple.Create(joined, group.Key.EntityLevel, ids));
                }
                return applied;
            }
        }

        /// <summary>
        /// The geometry of pieces of one kind as one entity: faces joined into one mesh, edges into
        /// one multi-polyline, vertices into one point cloud.
        /// </summary>
        public static Entity JoinPieceEntities(EntityLevel level, IEnumerable<Entity> pieces)
        {
            List<Entity> entities = pieces.Where(e => e != null).ToList();
            switch (level)
            {
                case EntityLevel.FACE:
                    return JoinMeshes(entities.Select(Geometer.ConvertToMesh).Where(m => m != null));
                case EntityLevel.EDGE:
                    return new MultiLinearPath(entities.SelectMany(e => e is MultiLinearPath m ? m.Paths : e is LinearPath l ? new[] { l } : new LinearPath[0]));
                default:
                    return new FastPointCloud(entities.SelectMany(e => e is Point pt ? new[] { pt.Position } : e.Vertices));
            }
        }

        /// <summary>
        /// One mesh of the meshes' triangles, with shared vertices once.
        /// </summary>
        private static Mesh JoinMeshes(IEnumerable<Mesh> meshes)
        {
            var vertices = new List<Point3D>();
            var index = new Dictionary<(double, double, double), int>();
            var triangles = new List<IndexTriangle>();
            foreach (Mesh m in meshes)
            {
                var map = m.Vertices.Select(v =>
                {
                    if (!index.TryGetValue((v.X, v.Y, v.Z), out int i))
                    {
                        index[(v.X, v.Y, v.Z)] = i = vertices.Count;
                        vertices.Add(new Point3D(v.X, v.Y, v.Z));
                    }
                    return i;
                }).ToArray();
                triangles.AddRange(m.Triangles.Select(t => new IndexTriangle(map[t.V1], map[t.V2], map[t.V3])));
            }
            return new Mesh(vertices, triangles);
        }
    }
}
