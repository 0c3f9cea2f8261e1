using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using RFC;

namespace RS3
{
    public class MeshGeometryNode : DerivedGeometryNode, IUnusableGeometryNode, ITaggable
    {
        #region properties

        public IMesh3D Msh { get; private set; }
        public Mesh Skin { get; private set; }
        #endregion properties

        #region methods

        public MeshGeometryNode(string uid, string name, Mesher3D mesh, MeshOperationNode parent, RS3Project proj)
            : base(uid, name, null, null, parent, proj.RS3ModelGraph, false, true, null, null)
        {
            this.SetOnlyApplicableRole();
            this.FileLabel = "MeshGeometryNode"; // I want TetMesh to inherit from this class, this best describes them
            this.NodeType += "Mesh";

            this.Msh = mesh as IMesh3D;
            // A mesher that does not implement IMesh3D leaves Msh and Skin null, and the node
            // shows no entity.
            this.Skin = constructSkin(this.Msh?.FaceNodeIDs_To_AdjElementIDs.Keys.ToList().AsReadOnly(), this.Msh?.Nodes);

            this.setCleanEntity(this.Skin, false, true);
        }

        public override void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        public void Clear()
        {
            this.Msh = null;
            this.Skin = null;
            this.setCleanEntity(null, false, true);
        }

        public void Reset(Mesher3D m)
        {
            this.Msh = m as IMesh3D;
            // Unlike the constructor, this dereferences Msh without a null check, so m must
            // implement IMesh3D.
            this.Skin = constructSkin(this.Msh.FaceNodeIDs_To_AdjElementIDs.Keys.ToList().AsReadOnly(), this.Msh.Nodes);

            this.setCleanEntity(this.Skin, false, true);
        }

        //a little messy/rudimentary way to update material based on our theme...
        public override void ThemeChange()
        {
            base.ThemeChange();
            (Entity as EdgyMesh)?.UpdateEdgeColor();
            this.setCleanEntity(this.Skin, false, true);
        }


        /// <summary>
        /// Generates the geometry object for a mesh (its surface elements).
        /// </summary>
        /// <returns></returns>
        public static EdgyMesh constructSkin(IReadOnlyList<List<int>> faces, IReadOnlyList<Point3D> vertices)
        {
            if (faces == null || vertices == null)
                return null;

            int numFaces = faces.Count();
            // Capacity is only an estimate; the lists grow past it if needed.
            List<Point3D> nodes = new List<Point3D>(Convert.ToInt32(numFaces * 1.2));
            //estimated vertex count from Euler's Polyhedron Formula: V-E+F = 2
            //removing the outer azimuthal polar ring of triangles gives:
            //(V) - (2.5 * (F-N))+(F-N) = 2
            //nodes = 2+((2*numFaces)-(2*numElems))+(numElems)
            List<IndexTriangle> triangles = new List<IndexTriangle>(numFaces);
            //triangles = numElems
            Dictionary<int, int> kp = new Dictionary<int, int>(Convert.ToInt32(numFaces * 1.2));
            //vertex keypoints are 1/3 of the faces

            foreach (List<int> face in faces)
            {
                for (int j = 0; j < face.Count; j++)
                {
                    int origpt_num = face[j];
                    Point3D origpt = vertices[origpt_num].Clone() as Point3D;
                    // Each mesh node is copied once and renumbered in first-seen order, so the
                    // skin holds only surface vertices; for example faces {7,9,4},{9,4,12} give
                    // nodes 7,9,4,12 as indices 0 to 3.
                    if (!kp.ContainsKey(origpt_num))//we hadn't seen this node in the surface elements yet
                    {
                        kp.Add(origpt_num, nodes.Count());
                        nodes.Add(origpt);
                    }
                }
                //get the index of the points for the surface elements
                int p1_ind = kp[face[0]];
                // Only the first three node ids of a face form the triangle; a face with fewer
                // than three ids throws.
                int p2_ind = kp[face[1]];
                int p3_ind = kp[face[2]];
                triangles.Add(new IndexTriangle(p1_ind, p2_ind, p3_ind));
            }

            Mesh m = new Mesh(nodes, triangles);

            m.UpdateBoundingBox();
            EdgyMesh em = new EdgyMesh(m);
            em.UpdateBoundingBox();
            return em;
        }


        #endregion methods


    }
}
