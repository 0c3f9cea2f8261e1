using System;
using System.Collections.Generic;
using RFC;

namespace RS3
{
    public class MeshQualityOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        #region properties

        public List<MeshQualityMetric> MeshMetrics { get; set; }

        #endregion properties

        #region methods

        /// <summary>
        /// Makes the orphan MeshQualityGeometryNode and puts them under this node.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="graph"></param>
        public MeshQualityOperationNode(MeshGeometryNode parent, CAD3DGraph graph) : base(Guid.NewGuid().ToString(), MeshQualityNames.MeshQuality, graph)
        {
            FileLabel = "MeshQualityOperationNode";
            // The mesh node is linked as parent at construction; children are built only on
            // perform().
            addParent(parent);
        }

        /// <summary>
        /// MeshQualityOperationNode should have only one child that is MeshGeometryNode.
        /// This child has all the mesh information AND the metric computations.
        /// </summary>
        /// <returns></returns>
        public override bool perform()
        {
            try
            {
                // Old metrics are discarded before a new quality child is built; any exception
                // returns false and may leave no child.
                clearChildren();
                MeshQualityGeometryNode mqgn = new MeshQualityGeometryNode("Mesh Quality", this, GeomGraph);

                addChild(mqgn);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion methods
    }
}
