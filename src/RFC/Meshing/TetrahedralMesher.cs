using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace RFC
{
    /// <summary>
    /// A mesher whose elements are tetrahedra (4 or 10 nodes): the face queries that need the
    /// element shape.
    /// </summary>
    public abstract class TetrahedralMesher : Mesher3D
    {
        protected TetrahedralMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes,
            MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing)
            : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing)
        {
        }

        protected TetrahedralMesher(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings)
            : base(proj, staged_proj, cad_geometry_graph, mesh_settings)
        {
        }

        /// <summary>
        /// The elements that hold every node of the face; false when there are none.
        /// </summary>
        public bool TryGetElementsConnectedToFace(IList<int> face, ref IReadOnlyList<int> elements)
        {
            elements = GetElementsConnectedToFace(face);
            return elements.Count > 0;
        }

        /// <summary>
        /// The face's nodes ordered so that its corners turn right-handed about the normal (the
        /// corners first, then the mid-side nodes of the edges between them in the same order);
        /// false for a face of fewer than three nodes.
        /// </summary>
        public bool OrderFaceNodesAlignedWithNormal(IList<int> face, Vector3D normal, ref List<int> aligned)
        {
            if (face == null || face.Count < 3)
                return false;
            Point3D a = Nodes[face[0]], b = Nodes[face[1]], c = Nodes[face[2]];
            Vector3D n = Vector3D.Cross(new Vector3D(b.X - a.X, b.Y - a.Y, b.Z - a.Z), new Vector3D(c.X - a.X, c.Y - a.Y, c.Z - a.Z));
            bool same = n.X * normal.X + n.Y * normal.Y + n.Z * normal.Z >= 0;
            if (same)
                aligned = face.ToList();
            else if (face.Count == 6)
                // corners 0, 2, 1; the mid-side nodes of the edges 0-2, 2-1 and 1-0
                aligned = new List<int> { face[0], face[2], face[1], face[5], face[4], face[3] };
            else
                aligned = new List<int> { face[0], face[2], face[1] }.Concat(face.Skip(3)).ToList();
            return true;
        }

        /// <summary>
        /// Moves a liner element's face onto the jointed solid's nodes where a joint passes it.
        /// </summary>
        public bool CorrectFaceBasedOnJointedSolid(IList<int> nIDs_unjointed, IList<int> nIDs_internal, StagedJointTracker sjt,
            out List<int> new_nID_internal, out List<(int, int)> add_spaces)
        {
            // The solid element the face belongs to, and the nodes it uses there now.
            IReadOnlyList<int> elements = GetElementsConnectedToFace(nIDs_unjointed);
            new_nID_internal = nIDs_internal.ToList();
            add_spaces = new List<(int, int)>();
            if (sjt == null || elements.Count == 0)
                return false;
            for (int i = 0; i < nIDs_unjointed.Count && i < new_nID_internal.Count; i++)
            {
                if (sjt.GetActiveSolidJointNode((nIDs_unjointed[i], elements[0]), out int jid) && jid != new_nID_internal[i])
                {
                    add_spaces.Add((new_nID_internal[i], jid));
                    new_nID_internal[i] = jid;
                }
            }
            return add_spaces.Count > 0;
        }
    }
}
