using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    #region Queries on a model geometry

    /// <summary>
    /// Makes a result node (its one child) on a model geometry from one result material.
    /// </summary>
    public abstract class ModelGeometryResultOperationNode : OperationNode
    {
        protected ModelGeometryResultOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            Geometry = geometry;
            ResultMaterial = resultMaterial;
        }

        /// <summary>
        /// The geometry the result node is made on.
        /// </summary>
        public GeometryNode Geometry { get; private set; }

        /// <summary>
        /// The result material sampled (a <see cref="Results.Material"/> value).
        /// </summary>
        public int ResultMaterial { get; private set; }

        /// <summary>
        /// Makes the result node of the geometry.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Result interpretation");
        }
    }

    /// <summary>
    /// Makes a query on the facets of a model geometry (its one child, a <see cref="ModelFacetQueryNode"/>).
    /// </summary>
    public class ModelFacetQueryOperationNode : ModelGeometryResultOperationNode
    {
        public ModelFacetQueryOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, geometry, resultMaterial, graph)
        {
        }
    }

    /// <summary>
    /// A query on the facets of a model geometry.
    /// </summary>
    public class ModelFacetQueryNode : QueryNode
    {
        public ModelFacetQueryNode(string uid, string name, Entity facets, ModelFacetQueryOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, facets, parent, label, graph, parent.ResultMaterial, initializeLater)
        {
        }
    }

    /// <summary>
    /// Makes the displacement vectors at the nodes of a model geometry (its one child, a <see cref="DisplacementVectorsNode"/>).
    /// </summary>
    public class DisplacementVectorsOperationNode : ModelGeometryResultOperationNode
    {
        public DisplacementVectorsOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, geometry, resultMaterial, graph)
        {
        }
    }

    /// <summary>
    /// Displacement vectors at the nodes of a model geometry.
    /// </summary>
    public class DisplacementVectorsNode : QueryNode
    {
        public DisplacementVectorsNode(string uid, string name, Entity entity, DisplacementVectorsOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, entity, parent, label, graph, parent.ResultMaterial, initializeLater)
        {
        }
    }

    /// <summary>
    /// Makes the deformed shape of a model geometry (its one child, a <see cref="DeformationNode"/>).
    /// </summary>
    public class DeformationOperationNode : ModelGeometryResultOperationNode
    {
        public DeformationOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, geometry, resultMaterial, graph)
        {
        }
    }

    /// <summary>
    /// A model geometry deformed by the computed displacements.
    /// </summary>
    public class DeformationNode : QueryNode
    {
        public DeformationNode(string uid, string name, Entity entity, DeformationOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, entity, parent, label, graph, parent.ResultMaterial, initializeLater)
        {
        }
    }

    /// <summary>
    /// Makes the discharge velocity vectors at the nodes of a model geometry (its one child, a <see cref="DischargeVelocityNode"/>).
    /// </summary>
    public class DischargeVelocityOperationNode : ModelGeometryResultOperationNode
    {
        public DischargeVelocityOperationNode(string uid, string name, GeometryNode geometry, int resultMaterial, RS3ModelGraph graph)
            : base(uid, name, geometry, resultMaterial, graph)
        {
        }
    }

    /// <summary>
    /// Discharge velocity vectors at the nodes of a model geometry.
    /// </summary>
    public class DischargeVelocityNode : QueryNode
    {
        public DischargeVelocityNode(string uid, string name, Entity entity, DischargeVelocityOperationNode parent, LabelModel label, CAD3DGraph graph,
            bool initializeLater)
            : base(uid, name, entity, parent, label, graph, parent.ResultMaterial, initializeLater)
        {
        }
    }

    #endregion

    #region Embedded line queries

    /// <summary>
    /// Makes line queries embedded in a liner (its children, <see cref="EmbeddedLineQueryGeometryNode"/>s):
    /// the polyline projected onto the liner.
    /// </summary>
    public class EmbeddedLineQueryOperationNode : OperationNode
    {
        public EmbeddedLineQueryOperationNode(string uid, string name, LinerGeometryNode linerGeometry, ResultsLinersMetaData linersResultsMetaData,
            List<Point3D> vertices, PolylineQueryNode.SampleType sampleGenerationLocation, int numSamples, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            LinerGeometry = linerGeometry;
            LinersResultsMetaData = linersResultsMetaData;
            Vertices = vertices;
            SampleGenerationLocation = sampleGenerationLocation;
            NumSamples = numSamples;
        }

        public LinerGeometryNode LinerGeometry { get; private set; }

        public ResultsLinersMetaData LinersResultsMetaData { get; private set; }

        /// <summary>
        /// The polyline the user drew.
        /// </summary>
        public List<Point3D> Vertices { get; private set; }

        public PolylineQueryNode.SampleType SampleGenerationLocation { get; private set; }

        public int NumSamples { get; private set; }

        /// <summary>
        /// Projects the polyline onto the liner and makes the line queries.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Result interpretation");
        }
    }

    /// <summary>
    /// A line query embedded in a liner.
    /// </summary>
    public class EmbeddedLineQueryGeometryNode : QueryNode
    {
        public EmbeddedLineQueryGeometryNode(string uid, string name, LinearPath path, EmbeddedLineQueryOperationNode parent, LabelModel label,
            CAD3DGraph graph, bool initializeLater)
            : base(uid, name, path, parent, label, graph, (int)Results.Material.LINERS, initializeLater)
        {
        }
    }

    #endregion

    #region Discharge sections

    /// <summary>
    /// Makes the results query of a discharge section (its child, a
    /// <see cref="DischargeSectionQueryGeometryNode"/>).
    /// </summary>
    public class DischargeSectionQueryOperationNode : OperationNode
    {
        public DischargeSectionQueryOperationNode(string uid, string name, DischargeSectionGeometryNode dischargeSection,
            ResultsSolidsMetaData solidsResultsMetaData, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            DischargeSection = dischargeSection;
            SolidsResultsMetaData = solidsResultsMetaData;
        }

        public DischargeSectionGeometryNode DischargeSection { get; private set; }

        public ResultsSolidsMetaData SolidsResultsMetaData { get; private set; }

        /// <summary>
        /// The UID of the query operation of a discharge section, the same each time for the same
        /// section: "DischargeSectionQuery-" and the section's UID.
        /// </summary>
        public static string getDischargeSectionQueryOperationNodeID(DischargeSectionGeometryNode dischargeSection)
        {
            return "DischargeSectionQuery-" + dischargeSection.UID;
        }

        /// <summary>
        /// Makes the query of the section's flow results.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Result interpretation");
        }
    }

    /// <summary>
    /// The results query of a discharge section.
    /// </summary>
    public class DischargeSectionQueryGeometryNode : QueryNode
    {
        public DischargeSectionQueryGeometryNode(string uid, string name, Entity section, DischargeSectionQueryOperationNode parent, LabelModel label,
            CAD3DGraph graph, bool initializeLater)
            : base(uid, name, section, parent, label, graph, (int)Results.Material.SOLIDS, initializeLater)
        {
        }
    }

    #endregion
}
