using System.Collections.Generic;
using System.Linq;
using RFC;

namespace RS3
{
    /// <summary>
    /// The mesh operation for volumes that do not conform to one another, meshed with TetGen
    /// (TetMesh2017) instead of CM2.
    /// </summary>
    public class MeshOperationNode2017 : MeshOperationNode
    {
        public MeshOperationNode2017(string uid, string name, IList<GeometryNode> volumes, MeshSettings options, RS3Project proj, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, volumes, options, proj, gpa, bw)
        {
        }

        /// <summary>
        /// A TetGen mesher (TetMesh2017) of the volumes.
        /// </summary>
        protected override Mesher3D setup_mesh()
        {
            Log = "";
            if (_volumes == null)
                return null;
            List<GeometryNode> source_volumes = _volumes.Where(gn => gn != null && !string.Equals(gn.Role, CAD3DGraph.CONSTRUCTION_ROLE)).Select(gn => GeomGraph.GetMapped(gn)).Where(gn => gn != null).ToList();
            List<MeshRefinementNode> refinements = (GeomGraph as RS3ModelGraph)?.MeshRefinementNodes.OfType<MeshRefinementNode>().ToList();
            return new TetMesh2017(_proj, _proj, _proj.GeomGraph, source_volumes, _meshSettings, _proj.MeshPreProcessing, refinements);
        }
    }
}
