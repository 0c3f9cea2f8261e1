using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// Thrown when the user cancels the saving of a compute file.
    /// </summary>
    public class ComputeFileWritingCancelledException : ComputeFileWritingException
    {
        public ComputeFileWritingCancelledException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The compute file's element lines written from an element index.
    /// </summary>
    public static class ComputeFileWriterElementExtension
    {
        /// <summary>
        /// The "change element nodes" line of the element: its number and its nodes' numbers, both
        /// 1-based as everywhere in the compute file.
        /// </summary>
        public static string ChangeElement(this int eidx, IList<int> nids)
        {
            return ComputeFileWriterExtension.ChangeElement(eidx, nids, 1);
        }
    }
}

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// For each element (by 0-based index), whether the compute file gives it the extra elastic
        /// material in place of its own, as the element lines write it: an element in a strength
        /// reduction area or in the elastic part of a plastic study region.
        /// </summary>
        public static bool[] GetExtraElasticElements(RS3Project p)
        {
            ComputeFileWriter c = new ComputeFileWriter(null, p);
            c.initialize_anisotropic_function_dictionary();
            c.initialize_node_lists();
            c.initialize_used_properties(false);
            IMesh3D mesh = p.RS3ModelGraph.FEMeshNode.Msh;
            var extra = new bool[mesh.Elements.Count];
            for (int i = 0; i < extra.Length; i++)
            {
                string uid = mesh.GetGeometryNodeUID(i);
                if (uid == null || !(p.RS3ModelGraph.getNodeFromID(uid) is RFC.GeometryNode geometry))
                    continue;
                MaterialData applied = geometry.AppliedProperties[p.Stages[0]] as MaterialData;
                MaterialData mat = c.usedSolidMaterials.Find(x => x.ID == applied?.ID);
                extra[i] = c.use_SSR_Elastic_Material(mat, mesh, i) || c._PlasticStudyRegion.UseElasticMaterial(mat, i, out _);
            }
            return extra;
        }
    }
}
