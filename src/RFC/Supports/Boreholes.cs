using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace RFC
{
    /// <summary>
    /// A borehole log of the property library: the layers and the water level a borehole found.
    /// </summary>
    public class BoreholeData : PropertyData
    {
        /// <summary>
        /// The water surface the boreholes share (the graph's borehole water settings); it is
        /// saved with the water surface, not with each borehole.
        /// </summary>
        public WaterSurfaceData water_settings { get; set; }

        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Borehole Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "BoreholeData";

    }

    /// <summary>
    /// The line of a borehole in the model; its applied property is its <see cref="BoreholeData"/>.
    /// </summary>
    public class BoreholeNode : GeometryNode
    {
        public BoreholeNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, entity, graph)
        {
        }
    }

    /// <summary>
    /// A surface interpolated between boreholes (a layer boundary or a water table).
    /// </summary>
    public class BoreholeSurfaceNode : GeometryNode
    {
        public BoreholeSurfaceNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, entity, graph)
        {
        }
    }

    /// <summary>
    /// The operation that applies the boreholes to the volume bounding them (the external volume):
    /// its children are the surfaces the boreholes give.
    /// </summary>
    public class BoreholeApplicationNode : OperationNode
    {
        public BoreholeApplicationNode(string uid, string name, BoreholeContainer container, CAD3DGraph graph) : base(uid, name, graph)
        {
            BoreholeContainer = container;
        }

        /// <summary>
        /// The boreholes applied.
        /// </summary>
        public BoreholeContainer BoreholeContainer { get; private set; }

        /// <summary>
        /// Creates the surfaces the boreholes give inside the bounding volume.
        /// </summary>
        public override bool perform()
        {
            throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
        }
    }

    /// <summary>
    /// The boreholes of a model and the volume they are applied to. The boreholes are the graph's
    /// <see cref="BoreholeNode"/>s; while there is a bounding volume and boreholes, one
    /// <see cref="BoreholeApplicationNode"/> hangs on the volume.
    /// </summary>
    public class BoreholeContainer
    {
        private BoreholeApplicationNode _application;

        public BoreholeContainer(CAD3DGraph graph)
        {
            Graph = graph;
        }

        /// <summary>
        /// The model graph the boreholes are in.
        /// </summary>
        public CAD3DGraph Graph { get; private set; }

        /// <summary>
        /// The project's settings of boreholes.
        /// </summary>
        public BoreholeSettings BoreholeSettings { get; } = new BoreholeSettings();

        /// <summary>
        /// The volume the boreholes are applied to, or null.
        /// </summary>
        public GeometryNode BoundingVolume { get; private set; }

        /// <summary>
        /// The boreholes of the model.
        /// </summary>
        public IEnumerable<BoreholeNode> getBoreholeNodes()
        {
            return Graph.Nodes.OfType<BoreholeNode>().ToList();
        }

        /// <summary>
        /// Applies the boreholes to a new bounding volume (null for none). The application on the old
        /// volume is taken out of the graph and given back as <paramref name="oldApplication"/>; when
        /// <paramref name="recompute"/> is set and there are boreholes, a new application is made on
        /// the volume and given back as <paramref name="newApplication"/>. Either is null when there
        /// is none.
        /// </summary>
        public void setBoundingVolume(GeometryNode volume, out BoreholeApplicationNode oldApplication, out BoreholeApplicationNode newApplication, bool recompute)
        {
            oldApplication = _application;
            newApplication = null;
            if (_application != null)
            {
                Graph.removeSubTreeFromGraph(_application);
                _application = null;
            }
            BoundingVolume = volume;
            if (volume == null || !recompute || !getBoreholeNodes().Any())
                return;

            var application = new BoreholeApplicationNode(Guid.NewGuid().ToString(), "<boreholes>", this, Graph);
            volume.attachOperation(application);
            if (!application.perform())
            {
                volume.detachOperation(application);
                return;
            }
            Graph.addNode(application);
            foreach (CAD3DNode child in application.Children.Where(c => c != null))
                Graph.addNode(child);
            _application = newApplication = application;
        }
    }
}
