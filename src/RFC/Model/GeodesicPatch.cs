using System;
using devDept.Eyeshot.Entities;
using EntityOperators.Map;

namespace RFC
{
    /// <summary>
    /// A triangulated surface with its faces (face number to triangle numbers), on which a polyline
    /// is projected along geodesic paths (a surface query line).
    /// </summary>
    public class GeodesicPatch
    {
        public GeodesicPatch(Mesh mesh, KeyedHashset<int, int> faceTree)
        {
            Mesh = mesh;
            FaceTree = faceTree;
        }

        /// <summary>
        /// The surface's triangles.
        /// </summary>
        public Mesh Mesh { get; private set; }

        /// <summary>
        /// The surface's faces: each face number with its triangle numbers (null when the surface
        /// is not divided into faces).
        /// </summary>
        public KeyedHashset<int, int> FaceTree { get; private set; }

        /// <summary>
        /// Whether triangles of no area are dropped before the paths are traced.
        /// </summary>
        public bool RemoveDegenerateTriangles { get; set; }

        /// <summary>
        /// Whether vertices no triangle uses are dropped before the paths are traced.
        /// </summary>
        public bool RemoveUnusedVertices { get; set; }

        /// <summary>
        /// Projects the polyline onto the surface along geodesic paths: the path's triangles, its
        /// marked vertices, and the projected polyline (null when the projection fails).
        /// </summary>
        public void GeodesicPath(LinearPath polyline, out Mesh lineData, out KeyedHashset<int, int> markedVertices, out LinearPath projected)
        {
            throw new NotImplementedException("Result interpretation");
        }
    }
}
