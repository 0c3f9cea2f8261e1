using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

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

        /// <summary>
        /// The elevations of the boundaries between the layers the borehole found, from the top down.
        /// </summary>
        public List<double> layer_boundaries { get; set; } = new List<double>();

        /// <summary>
        /// The elevation of the water the borehole found.
        /// </summary>
        public double water_level { get; set; }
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
        /// Creates the surfaces the boreholes give inside the bounding volume: one per layer
        /// boundary that every borehole found (the first stage's logs), each interpolated between
        /// the boreholes over the volume's plan. False without a volume or boreholes.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            GeometryNode volume = BoreholeContainer.BoundingVolume;
            Stage first = GeomGraph.StagedProject?.Stages.FirstOrDefault();
            var holes = BoreholeContainer.getBoreholeNodes().Select(b => (node: b, data: first == null ? null : b.AppliedProperties[first] as BoreholeData))
                .Where(h => h.data != null).ToList();
            if (volume == null || holes.Count == 0)
                return false;
            int count = holes.Min(h => h.data.layer_boundaries.Count);
            for (int k = 0; k < count; k++)
            {
                Mesh surface = BoreholeContainer.InterpolatedSurface(volume, holes.Select(h => (h.node, h.data.layer_boundaries[k])));
                string uid = Guid.NewGuid().ToString();
                var node = new BoreholeSurfaceNode(uid, GeomGraph.NodeNames.AddOrMakeUniqueName(uid, "Borehole boundary " + (k + 1)), surface, GeomGraph);
                node.Role = CAD3DGraph.BOREHOLE_SURFACE_ROLE;
                addChild(node);
            }
            return true;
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
        /// <summary>
        /// The surface through the boreholes' elevations over the plan of the volume's box: a grid
        /// of 10 by 10 squares, each of two triangles, whose points take the elevation interpolated
        /// by inverse distance in plan from the boreholes (at a borehole, its own).
        /// </summary>
        public static Mesh InterpolatedSurface(GeometryNode volume, IEnumerable<(BoreholeNode hole, double elevation)> values)
        {
            Point3D min = volume.CleanEntity.BoxMin, max = volume.CleanEntity.BoxMax;
            var interpolator = new RFCInterpolation.Interpolator(false, RFCInterpolation.Plane2DType.XY, RFCInterpolation.InterpolationMethod.InverseDistance, min, max);
            interpolator.InitializeInterpolation(values.Select(v => new InterpolationPoint3DData(v.hole.CleanEntity.Vertices[0].X, v.hole.CleanEntity.Vertices[0].Y, 0, v.elevation)).ToList());
            const int n = 10;
            var vertices = new List<Point3D>();
            var triangles = new List<IndexTriangle>();
            for (int j = 0; j <= n; j++)
            {
                for (int i = 0; i <= n; i++)
                {
                    var p = new Point3D(min.X + (max.X - min.X) * i / n, min.Y + (max.Y - min.Y) * j / n, 0);
                    p.Z = interpolator.InterpolateAtPoint(p);
                    vertices.Add(p);
                    if (i > 0 && j > 0)
                    {
                        int a = (j - 1) * (n + 1) + i - 1, b = a + 1, c = b + n + 1, d = a + n + 1;
                        triangles.Add(new IndexTriangle(a, b, c));
                        triangles.Add(new IndexTriangle(a, c, d));
                    }
                }
            }
            return new Mesh(vertices, triangles);
        }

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
