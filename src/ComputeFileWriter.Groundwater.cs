using System.Collections.Generic;
using System.Linq;
using RFC;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// The groundwater boundaries of the model (its GWBC geometry leaves), in order of the kind
        /// of sub-entity they are applied on.
        /// </summary>
        private List<GWBCGeometryNode> gwBC = null;

        /// <summary>
        /// Finds the nodes of a seepage boundary on the side of the elements it applies to. A face
        /// lists its corners facing out of the elements behind it; a seepage face keeps the
        /// elements behind it, or those in front of it when it is flipped (and all of them when
        /// there are none on that side). Edges and vertices have no side and keep every element.
        /// </summary>
        protected class BoundaryOnSeepage : BoundaryOnSide
        {
            private readonly IMesher3D _Mesh;
            private readonly HashSet<string> _UIDs;
            private readonly StagedJointTracker _Tracker;

            public BoundaryOnSeepage(IMesher3D femsh, IEnumerable<string> baseGeometryNodesUID, StagedJointTracker sjt)
                : base(femsh, baseGeometryNodesUID, sjt)
            {
                _Mesh = femsh;
                _UIDs = new HashSet<string>(baseGeometryNodesUID);
                _Tracker = sjt;
            }

            /// <summary>
            /// The face's nodes as each chosen element sees them (joint nodes swapped in), one list
            /// per distinct set of nodes.
            /// </summary>
            public IList<List<int>> GetNodesOnSideOfElementByFace(List<int> face_nids, bool isFlipped)
            {
                var eids = _Mesh.GetElementsConnectedToFace(face_nids);
                if (eids == null || !eids.Any())
                    return new List<List<int>>();
                var base_eids = eids.Where(e => _UIDs.Contains(_Mesh.GetGeometryNodeUID(e))).ToList();
                var p0 = _Mesh.Nodes[face_nids[0]];
                var p1 = _Mesh.Nodes[face_nids[1]];
                var p2 = _Mesh.Nodes[face_nids[2]];
                double ax = p1.X - p0.X, ay = p1.Y - p0.Y, az = p1.Z - p0.Z;
                double bx = p2.X - p0.X, by = p2.Y - p0.Y, bz = p2.Z - p0.Z;
                double nx = ay * bz - az * by, ny = az * bx - ax * bz, nz = ax * by - ay * bx;
                // Positive: the element's centre is in front of the face.
                var side = base_eids.Where(e =>
                {
                    var nodes = _Mesh.Elements[e];
                    double cx = 0, cy = 0, cz = 0;
                    int corners = System.Math.Min(4, nodes.Count);
                    for (int i = 0; i < corners; i++)
                    {
                        cx += _Mesh.Nodes[nodes[i]].X;
                        cy += _Mesh.Nodes[nodes[i]].Y;
                        cz += _Mesh.Nodes[nodes[i]].Z;
                    }
                    double d = (cx / corners - p0.X) * nx + (cy / corners - p0.Y) * ny + (cz / corners - p0.Z) * nz;
                    return isFlipped ? d > 0 : d < 0;
                }).ToList();
                if (!side.Any())
                    side = base_eids;
                var result = new List<List<int>>();
                foreach (int eid in side)
                {
                    var ns = face_nids.Select(nid => _Tracker != null && _Tracker.GetActiveSolidJointNode((nid, eid), out int n) ? n : nid).ToList();
                    if (!result.Any(r => r.SequenceEqual(ns)))
                        result.Add(ns);
                }
                return result;
            }

            /// <summary>
            /// The edge's nodes as the elements on boundary faces next to it see them.
            /// </summary>
            public IList<List<int>> GetNodesOnSideOfElementByEdge(List<int> edge_nids, bool isFlipped)
            {
                return GetNodesOnSideOfElementByEdge(edge_nids);
            }

            /// <summary>
            /// The vertex's node as each element next to it sees it.
            /// </summary>
            public IList<int> GetNodesOnSideOfElementByVertex(int nid, bool isFlipped)
            {
                return GetNodesOnSideOfElementByVertex(nid);
            }
        }
    }
}
