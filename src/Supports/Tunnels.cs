using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;
using TunnelDesigner;

namespace RS3
{
    /// <summary>
    /// The reference point of a tunnel sequence in the model; the tunnel's operation hangs on it.
    /// </summary>
    public class TunnelSequenceNode : GeometryNode
    {
        public TunnelSequenceNode(string uid, string name, Entity origEnt, Entity cleanEnt, RS3ModelGraph graph) : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// The operation that excavates a tunnel design from the model geometry, in its installation stage.
    /// </summary>
    public class TunnelSequenceOperationNode : OperationNode
    {
        private readonly Dictionary<CAD3DNode, GeometryNode> _operationToModel = new Dictionary<CAD3DNode, GeometryNode>();

        /// <summary>
        /// How and when the design is put in the model.
        /// </summary>
        public readonly TunnelApplicationSettings _application_data;

        public TunnelSequenceOperationNode(string uid, string name, TunnelDesignModel design, TunnelSequenceNode sequence, RS3Project project,
            TunnelApplicationSettings applicationData)
            : base(uid, name, project.RS3ModelGraph)
        {
            Design = design;
            Sequence = sequence;
            Project = project;
            _application_data = applicationData;
        }

        /// <summary>
        /// The tunnel design excavated.
        /// </summary>
        public TunnelDesignModel Design { get; private set; }

        /// <summary>
        /// The tunnel's reference point node, which the operation hangs on.
        /// </summary>
        public TunnelSequenceNode Sequence { get; private set; }

        /// <summary>
        /// The project the tunnel is put in.
        /// </summary>
        public RS3Project Project { get; private set; }

        /// <summary>
        /// What the last perform reported (why it failed).
        /// </summary>
        public string Log { get; protected set; } = "";

        /// <summary>
        /// The operations the tunnel put on the model geometry, each with the geometry it acts on.
        /// </summary>
        public IReadOnlyDictionary<CAD3DNode, GeometryNode> getOperationToModel()
        {
            return _operationToModel;
        }

        /// <summary>
        /// Builds the tunnel's geometry along its path and excavates it from the selected geometry.
        /// The profile is swept along the path (placed at each point of the path with the path's
        /// tangent as its normal) into a closed volume with its ends capped, which is then moved,
        /// turned and offset by the application settings. The volume (a child, in the excavation
        /// role) holds the material of the geometry it lies in (the design's selected geometry, else
        /// the model's volume around it) until the installation stage and is excavated from then on.
        /// Cutting the volume out of that geometry is the mesher's work: the tunnel is meshed as a
        /// volume inside it. False, with the reason in the log, when the design or stage is unusable.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            _operationToModel.Clear();
            Stage install = _application_data?.install_stage;
            int installIndex = install == null ? -1 : Project.Stages.IndexOf(install);
            if (installIndex < 0)
            {
                Log = "The tunnel's installation stage is not a stage of the project.";
                return false;
            }
            Entity tunnel = Sweep(Design, out string problem);
            if (tunnel == null)
            {
                Log = problem;
                return false;
            }
            BCPropagation.OrientWithGlobalTransformationsAny(GeomGraph.GlobalOffset, ref tunnel, _application_data, 1e-6);

            Point3D centre = (tunnel.BoxMin + tunnel.BoxMax) / 2;
            GeometryNode host = Design.SelectedGeometryNodes?.Values.FirstOrDefault()
                ?? GeomGraph.getModelLeaves().FirstOrDefault(g => g != Sequence && Geometer.IsVolume(g.CleanEntity) && ((Mesh)g.CleanEntity).IsPointInside(centre));
            string uid = Guid.NewGuid().ToString();
            string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, Design.Name ?? "Tunnel");
            var node = new TunnelGeometryNode(uid, name, tunnel, tunnel, this, GeomGraph, true, false, null, null);
            node.Role = CAD3DGraph.EXCAVATION_ROLE;
            node.Sub = new SubEntityList(node, false, null);
            var excavation = new ExcavationMaterial { Name = "Excavation" };
            for (int i = 0; i < Project.Stages.Count; i++)
                node.AppliedProperties[Project.Stages[i]] = i < installIndex ? host?.AppliedProperties[Project.Stages[i]] : excavation;
            addChild(node);
            Log = "";
            return true;
        }

        /// <summary>
        /// The closed triangulated volume of the design's profile swept along its path; null (with
        /// the reason) when the profile or the path is too short.
        /// </summary>
        private static Mesh Sweep(TunnelDesignModel design, out string problem)
        {
            problem = null;
            List<Point3D> profile = ((Entity)design.Profile.OuterCurve2D).Vertices.ToList();
            if (profile.Count > 1 && profile[0].Equals(profile[profile.Count - 1]))
                profile.RemoveAt(profile.Count - 1);
            List<Point3D> path = ((Entity)design.Path.Path).Vertices.ToList();
            if (profile.Count < 3 || path.Count < 2)
            {
                problem = "A tunnel needs a profile of three points or more and a path of two points or more.";
                return null;
            }

            int m = profile.Count;
            var vertices = new List<Point3D>();
            var triangles = new List<IndexTriangle>();
            bool leftHand = design.Path.PathType == TunnelPathType.LEFT_HAND;
            for (int i = 0; i < path.Count; i++)
            {
                // At a bend the profile stands across the mean of the two segments' directions.
                Vector3D tangent = new Vector3D(0, 0, 0);
                if (i > 0)
                    tangent = tangent + Unit(new Vector3D(path[i - 1], path[i]));
                if (i + 1 < path.Count)
                    tangent = tangent + Unit(new Vector3D(path[i], path[i + 1]));
                Transformation place = Aux.From2DTo3D(design.Profile.ReferencePt, path[i], tangent, leftHand) * design.Profile.GetProfileTransformation();
                foreach (Point3D p in profile)
                {
                    var q = new Point3D(p.X, p.Y, p.Z);
                    q.TransformBy(place);
                    vertices.Add(q);
                }
                if (i > 0)
                {
                    for (int j = 0; j < m; j++)
                    {
                        int a = (i - 1) * m + j, b = (i - 1) * m + (j + 1) % m, c = i * m + (j + 1) % m, d = i * m + j;
                        triangles.Add(new IndexTriangle(a, b, c));
                        triangles.Add(new IndexTriangle(a, c, d));
                    }
                }
            }
            foreach (int ring in new[] { 0, path.Count - 1 })
            {
                int centre = vertices.Count;
                vertices.Add(new Point3D(Enumerable.Range(0, m).Average(j => vertices[ring * m + j].X), Enumerable.Range(0, m).Average(j => vertices[ring * m + j].Y),
                    Enumerable.Range(0, m).Average(j => vertices[ring * m + j].Z)));
                for (int j = 0; j < m; j++)
                    triangles.Add(ring == 0 ? new IndexTriangle(centre, ring * m + (j + 1) % m, ring * m + j) : new IndexTriangle(centre, ring * m + j, ring * m + (j + 1) % m));
            }

            // Outward normals: a positive enclosed volume.
            double volume = triangles.Sum(t => Vector3D.Dot(Vector3D.Cross(new Vector3D(Point3D.Origin, vertices[t.V2]), new Vector3D(Point3D.Origin, vertices[t.V3])),
                new Vector3D(Point3D.Origin, vertices[t.V1])));
            if (volume < 0)
                triangles = triangles.Select(t => new IndexTriangle(t.V1, t.V3, t.V2)).ToList();
            return new Mesh(vertices, triangles);
        }

        private static Vector3D Unit(Vector3D v)
        {
            if (v.Length > 0)
                v.Normalize();
            return v;
        }
    }

    /// <summary>
    /// The boreholes of an RS3 model.
    /// </summary>
    public class BoreholeContainer : RFC.BoreholeContainer
    {
        public BoreholeContainer(RS3ModelGraph graph) : base(graph)
        {
        }
    }

    public partial class BCPropagation
    {
        /// <summary>
        /// Re-applies the boundary conditions on the geometry a tunnel sequence excavated to the
        /// geometry that replaced it.
        /// </summary>
        public void PropagateBCOperationSingleTunnel(RS3Project project, TunnelSequenceOperationNode tunnelOperation)
        {
            RS3ModelGraph graph = project.RS3ModelGraph;
            // Only the tunnel's geometry that is no longer a leaf has been replaced; the geometry
            // at the bottom of what replaced it gets the conditions applied to its faces.
            foreach (GeometryNode tunnel in tunnelOperation.Children.OfType<GeometryNode>().Where(g => !CAD3DGraph.IsLeaf(g)).ToList())
            {
                seen.Clear();
                bottom.Clear();
                GoToBottom(graph, tunnel);
                foreach (PropertyApplicatorNode operation in tunnel.Children.OfType<PropertyApplicatorNode>().ToList())
                {
                    List<EntityPiece> subs = GetSuentitiesOnGeom(operation.SubEntityPieces.ToList(), tunnel);
                    List<EntityPiece> ancestors = GetAncestorSubs(bottom, subs, tunnel, graph);
                    foreach (GeometryNode parent in GetParentsFromSubs(ancestors, bottom))
                        ReapplyProp(graph, operation, new List<GeometryNode> { parent }, GetSuentitiesOnGeom(ancestors, parent));
                }
            }
        }
    }
}
