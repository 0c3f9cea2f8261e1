namespace RS3
{
    using devDept.Eyeshot.Entities;
    using devDept.Geometry;
    using DFN3DModel;
    using System;
    using System.Collections.Generic;

    public partial class DFNUtil
    {
        /// <summary>
        /// Extends the DFN set over the box: the set's box, with its fractures, is repeated side by
        /// side from the box's minimum corner until the box is covered (once along an axis where the
        /// set's box is flat), and with <paramref name="doClipToBox"/> each copy is clipped to the box
        /// (copies left with nothing are dropped).
        /// </summary>
        /// <param name="dfn_to_adapt">The DFN set to extend.</param>
        /// <param name="boxmin">The minimum corner of the box.</param>
        /// <param name="boxmax">The maximum corner of the box.</param>
        /// <param name="dfnData">The fracture copies, one datum each.</param>
        /// <param name="doClipToBox">Whether to clip the copies to the box.</param>
        /// <returns>False, with no data, when the box has no extent along an axis or nothing of the set is left.</returns>
        public static bool GetExtendedDFNData(
            DFNSetModel dfn_to_adapt,
            Point3D boxmin,
            Point3D boxmax,
            out IReadOnlyList<DFNData> dfnData,
            bool doClipToBox)
        {
            var dfn_data = new List<DFNData>();
            dfnData = dfn_data.AsReadOnly();
            double[] lo = { boxmin.X, boxmin.Y, boxmin.Z }, hi = { boxmax.X, boxmax.Y, boxmax.Z };
            double[] origin = { dfn_to_adapt.BoxMin.X, dfn_to_adapt.BoxMin.Y, dfn_to_adapt.BoxMin.Z };
            double[] size = { dfn_to_adapt.BoxMax.X - origin[0], dfn_to_adapt.BoxMax.Y - origin[1], dfn_to_adapt.BoxMax.Z - origin[2] };
            var counts = new int[3];
            for (int a = 0; a < 3; a++)
            {
                if (hi[a] - lo[a] <= 0)
                    return false;
                counts[a] = size[a] > 0 ? Math.Max(1, (int)Math.Ceiling((hi[a] - lo[a]) / size[a])) : 1;
            }

            var parts = new List<DFNModel.DFNPartType> { DFNModel.DFNPartType.Fractures };
            for (int i = 0; i < counts[0]; i++)
                for (int j = 0; j < counts[1]; j++)
                    for (int k = 0; k < counts[2]; k++)
                    {
                        var shift = new Vector3D(lo[0] - origin[0] + i * size[0], lo[1] - origin[1] + j * size[1], lo[2] - origin[2] + k * size[2]);
                        foreach (DFNItem item in dfn_to_adapt.DFNItems)
                        {
                            var fracture = item.Fracture.Clone() as Mesh;
                            fracture.Translate(shift);
                            if (doClipToBox)
                                fracture = DFNSetModel.ClipToBox(fracture, boxmin, boxmax);
                            if (fracture == null)
                                continue;
                            var id = new DFNToolModelID(dfn_to_adapt.UID, item.ID + "/" + i + "," + j + "," + k, parts);
                            dfn_data.Add(new DFNData(id, item.Name, dfn_to_adapt.PropertyID, fracture, fracture.Clone() as Mesh));
                        }
                    }
            return dfn_data.Count > 0;
        }
    }
}
