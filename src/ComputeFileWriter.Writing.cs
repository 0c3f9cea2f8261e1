using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Specialized study region for handling higher order region elements.
        /// </summary>
        public partial class ComputeFileHigherOrderRegion : ComputeFileStudyRegion
        {
            private IReadOnlyList<GeometryNode> _HigherOrderNodes { get; set; }

            /// <summary>
            /// Determines if the element at the given index is a higher order element.
            /// </summary>
            /// <param name="eIdx">The index of the element.</param>
            /// <returns>True, False or Null</returns>
            public bool? IsHigherOrderElement(int eIdx)
            {
                if (!IsApplicable()) return default(bool?);
                if (eIdx < 0 || eIdx >= Msh.Elements.Count) return default(bool?);
                // A clone that is not a Point3D becomes null here, so the null check below rejects
                // it rather than passing it on.
                var eCorners = Msh.GetElementCorners(eIdx).ToList().Select(i => (Msh.Nodes[i] as Point2D).Clone() as Point3D).ToList();
                // Null means "unknown". This covers a region that does not apply, an index out of
                // range, too few corners, or an unusable corner.
                if (eCorners.Count < Msh.NumCornersPerElement || eCorners.Any(p => p == null)) return default(bool?);
                return IsInHigherOrderRegion(eCorners);
            }

            /// <summary>
            /// Determines if the given points are within a higher order region.
            /// </summary>
            /// <param name="pts">List of 3D points.</param>
            /// <returns>True if points are within a higher order region, False or null otherwise.</returns>
            public bool? IsInHigherOrderRegion(List<Point3D> pts)
            {
                // Check if any higher order node strictly contains the points.
                if (_HigherOrderNodes.Any(n => IsStrictlyInsideRegionOpen(n, pts)))
                    return true;
                // Search only within nodes whose bounding box intersects that of the given points.
                // First (cheap) check on bounding boxes.
                if (pts.Count != 4) return default(bool?);
                // Only four-corner elements reach this point. They are tested as a tetrahedron
                // against each region's solid.
                Point3D bmin, bmax;
                Utility.ComputeBoundingBox(pts, out bmin, out bmax);
                tetrahedron eTet = new tetrahedron(pts[0], pts[1], pts[2], pts[3]);
                Mesh tmsh = eTet.getMesh() as Mesh;
                // Any stops at the first region that intersects. Regions are tried in list order.
                return _HigherOrderNodes.Any(n =>
                {
                    // If there's not bounding box for the given node (n) return false.
                    if (!_BoxMinMax.ContainsKey(n.UID)) return false;
                    // The boxes were cached by Initialize, keyed by UID.
                    Tuple<Point3D, Point3D> box = _BoxMinMax[n.UID];
                    // If the bounding boxes (i.e. regions) don't overlap return false.
                    if (!Utility.DoOverlap(box.Item1, box.Item2, bmin, bmax))
                        return false;

                    // The regions overlap:
                    // Create *intersection* solid between n and *e*, i.e. 
                    // The part of node *n* that intersects element *e* as entity *hsol*
                    return DoIntersect(n, tmsh);
                });
            }

            /// <summary>
            /// Checks if a node intersects an element mesh.
            /// </summary>
            /// <param name="n">Node n.</param>
            /// <param name="e">Element mesh e.</param>
            /// <returns>A Boolean indicating whether they intersect or not.</returns>
            private bool DoIntersect(GeometryNode n, Mesh e)
            {
                var nmesh = n.Entity as Mesh;
                if (nmesh == null || !Geometer.IsVolume(nmesh)) return false;
                // The skin is built with Good partition quality and no progress reporting.
                var skinArgs = new GeomProcArgs(VolumeSkin.PartitionSettings.Quality.Good, null, null, null, false);
                var intRes = CM2Util.Boolean.Intersect(nmesh, e, skinArgs, GeomProcArgs.ProgressUpdateCallBack(null));
                // A null or empty intersection result counts as no overlap. Only a non-empty
                // result marks the element as higher order.
                return intRes != null && intRes.Any();
            }

            private void Initialize()
            {
                // When there are no higher order nodes, no boxes are cached.
                if (_HigherOrderNodes == null) // None of the operation nodes applies a compute as higher order property?
                    return;
                foreach (GeometryNode hn in _HigherOrderNodes)
                {
                    var bmin = hn.BoxMin;
                    var bmax = hn.BoxMax;
                    // The indexer overwrites an existing entry. For a repeated UID, the last
                    // node's box is kept.
                    _BoxMinMax[hn.UID] = Tuple.Create(bmin, bmax);
                }
            }
        }

        /// <summary>
        /// Sort material by anisotropic strength type.
        /// </summary>
        private class OrderAnisotropicStrength : IComparer<MaterialData>
        {
            private List<MaterialData> _baseMaterials;
            private IReadOnlyDictionary<string, GeneralizedAnisotropicStrengthFunction> _anisotropic_functions;

            public OrderAnisotropicStrength(IReadOnlyDictionary<string, GeneralizedAnisotropicStrengthFunction> anisotropic_functions, List<MaterialData> baseMaterials)
            {
                _anisotropic_functions = anisotropic_functions;
                _baseMaterials = baseMaterials;
            }

            public int Compare(MaterialData a, MaterialData b)
            {
                // A pair that is not both generalized anisotropic compares equal. Their relative
                // order is then left to the sort.
                if (a.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC || b.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                    return 0;
                var x = a.Strength as GeneralizedAnisotropicStrength;
                var y = b.Strength as GeneralizedAnisotropicStrength;
                // Both are anisotropic
                bool hasX = _anisotropic_functions.ContainsKey(x.SelectedFunctionID);
                bool hasY = _anisotropic_functions.ContainsKey(y.SelectedFunctionID);
                if (!hasX || !hasY) // this covers missing or null
                    return hasY.CompareTo(hasX);
                // Find returns null when no material has the base ID.
                var baseMatA = _baseMaterials.Find(m_ => m_.ID == _anisotropic_functions[x.SelectedFunctionID].BaseMaterialID);
                var baseMatB = _baseMaterials.Find(m_ => m_.ID == _anisotropic_functions[y.SelectedFunctionID].BaseMaterialID);

                // a is before b if a's base is NOT anisotropic and b's base IS anisotropic
                if (baseMatA?.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC
                    && baseMatB?.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                    return -1;

                // a is after b if a's base is anisotropic and b's base IS NOT anisotropic
                if (baseMatA?.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC && baseMatB?.StrengthType != MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                    return 1;
                // Both bases are anisotropic, or neither is. The pair is treated as equal.
                return 0;
            }

        }


        public struct SolidMaterialEntry
        {
            public SolidMaterialEntry(int id, string name, MaterialData data)
            {
                ID = id;
                Name = name;
                ExplicitData = data;
                // With a single material, Data and ExplicitData are the same instance, and the
                // entry is not marked extra elastic.
                Data = data;
                IsExtraElasticMaterial = false;
            }
            public SolidMaterialEntry(int id, string name, MaterialData explicitData, MaterialData extraElasticData)
            {
                ID = id;
                Name = name;
                ExplicitData = explicitData;
                // ExplicitData keeps the material as given. Data holds the extra elastic material
                // that replaces it.
                Data = extraElasticData;
                IsExtraElasticMaterial = true;
            }
            public int ID { get; private set; }
            public string Name { get; private set; }
            public MaterialData ExplicitData { get; private set; }
            public MaterialData Data { get; private set; }
            public bool IsExtraElasticMaterial { get; private set; }
        }

        #region Writing Sequence

        /// <summary>
        /// The Description text is the section label, read through StringOf. The members take
        /// values 0, 1, 2 and so on in declaration order, so reordering them changes their integer
        /// values.
        /// </summary>
        public enum Sections : int
        {
            [System.ComponentModel.Description("material types")]
            MATERIAL_TYPES,
            [System.ComponentModel.Description("joint material types")]
            JOINT_MATERIAL_TYPES,
            [System.ComponentModel.Description("elements")]
            ELEMENTS,
            [System.ComponentModel.Description("nodes")]
            NODES,
            [System.ComponentModel.Description("add elements")]
            ADD_ELEMENTS,
            [System.ComponentModel.Description("delete elements")]
            DELETE_ELEMENTS,
            [System.ComponentModel.Description("slave")]
            SLAVE,
            [System.ComponentModel.Description("add nodes")]
            ADD_NODES,
            [System.ComponentModel.Description("change element nodes")]
            CHANGE_ELEMENT_NODES,
            [System.ComponentModel.Description("change element nodes full")]
            CHANGE_ELEMENT_NODES_FULL,
            [System.ComponentModel.Description("solid restraints")]
            SOLID_RESTRAINTS,
            [System.ComponentModel.Description("stresses")]
            STRESSES,
            [System.ComponentModel.Description("fluid flux")]
            FLUID_FLUX,
        }

        #endregion
    }

    /// <summary>
    /// Returned result of file writing.
    /// </summary>
    public class ComputeFileWriterResult
    {
        /// <summary>
        /// Stays false until a writer sets it. A new or reset result reports failure.
        /// </summary>
        public bool Success;
        /// <summary>
        /// Message about warnings, analysis will continue though
        /// </summary>
        public string WarningMessage;
        /// <summary>
        /// Message about error, analysis will not proceed
        /// </summary>
        public string ErrorMessage;

        public ComputeFileWriterResult()
        {
            // A new result starts in the failed state with empty messages, never null ones.
            Reset();
        }

        public void Reset()
        {
            Success = false;
            WarningMessage = "";
            ErrorMessage = "";
        }
    }

    public static class ComputeFileWriterExtension
    {
        /// <summary>
        /// Returns the debug description of a ComputeFileWriter.Sections enum.
        /// </summary>
        /// <param name="e">Enum value</param>
        /// <returns>The description attribute of the enum value.</returns>
        public static string StringOf(this ComputeFileWriter.Sections e)
        {
            string enumDesc = e.GetDescription();
            // A colon is appended only when the text has none. For example, "nodes" becomes
            // "nodes:", and text already holding a colon is returned as is.
            if (!enumDesc.Contains(":")) return enumDesc + ":";
            return enumDesc;
        }

        /// <summary>
        /// Maps a plate element's node count to its type code: 3 gives T3, 4 gives Q4, 6 gives T6
        /// and 8 gives Q8. Any other count returns false with txt null.
        /// </summary>
        public static bool PlateType(this int n, out string txt)
        {
            txt = null;
            switch (n)
            {
                case 4:
                    txt = "Q4";
                    break;
                case 8:
                    txt = "Q8";
                    break;
                case 3:
                    txt = "T3";
                    break;
                case 6:
                    txt = "T6";
                    break;
            }
            return !string.IsNullOrEmpty(txt);
        }
        /// <summary>
        /// Maps a line element's node count to its code: 2 gives L2 and 3 gives L3. Any other count
        /// returns false with txt null.
        /// </summary>
        public static bool LineType(this int n, out string txt)
        {
            txt = null;
            switch (n)
            {
                case 2:
                    txt = "L2";
                    break;
                case 3:
                    txt = "L3";
                    break;
            }
            return !string.IsNullOrEmpty(txt);
        }

        public static string ChangeElement(int eidx, IList<int> nids, int idx_begin)
        {
            // A null list writes nothing. An empty list still writes the element with "[]".
            if (nids == null) return "";
            // idx_begin shifts the element index and every node index by the same offset. For
            // example, eidx 4, nids {0,2,5} and idx_begin 1 give "5 nodes: [1,3,6]" followed by a
            // newline.
            string txt = (eidx + idx_begin).ToString() + @" nodes: [";
            for (int i = 0; i < nids.Count; ++i)
            {
                int nid = nids[i];
                txt += (nid + idx_begin).ToString();
                // There is no comma after the last node.
                txt += i == nids.Count - 1 ? "" : ",";
            }
            txt += @"]" + Environment.NewLine;
            return txt;
        }
    }

    /// <summary>
    /// Simple exception derived class.
    /// </summary>
    public class ComputeFileWritingException : Exception
    {
        public ComputeFileWritingException() { }

        public ComputeFileWritingException(string message) : base(message)
        { }

        public ComputeFileWritingException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
