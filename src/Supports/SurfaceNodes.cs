using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using RFC;

namespace RS3
{
    #region Joint surfaces

    /// <summary>
    /// The operation that turns surfaces into joints with an interface property, from the
    /// installation stage until the removal stage (to the end when that is null).
    /// </summary>
    public class JointSurfaceOperationNode : OperationNode
    {
        /// <summary>
        /// Joints on the surfaces; the operation hangs on each of them.
        /// </summary>
        public JointSurfaceOperationNode(string uid, string name, GeometryNode[] surfaces, InterfaceData interfaceProperty, Stage installationStage,
            Stage removalStage, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            _interfaceProperty = interfaceProperty;
            InstallationStage = installationStage;
            RemovalStage = removalStage;
            foreach (GeometryNode surface in surfaces)
                surface.attachOperation(this);
        }

        private readonly InterfaceData _interfaceProperty;

        /// <summary>
        /// The joints' interface property (in a project read from a file, the property its joint
        /// surfaces carry).
        /// </summary>
        public InterfaceData InterfaceProperty => _interfaceProperty ?? Children.OfType<JointSurfaceGeometryNode>().Select(j => j.AppliedMaterial).OfType<InterfaceData>().FirstOrDefault();

        /// <summary>
        /// When the joints apply: from the installation stage until the removal stage.
        /// </summary>
        public override BoundaryApplicationDuration Duration
        {
            get { return new BoundaryApplicationDuration(InstallationStage, RemovalStage); }
            set { }
        }

        /// <summary>
        /// The stage the joints are installed in.
        /// </summary>
        public Stage InstallationStage { get; private set; }

        /// <summary>
        /// The stage the joints are removed in, or null for none.
        /// </summary>
        public Stage RemovalStage { get; private set; }

        /// <summary>
        /// Creates the joint surfaces: a joint surface node for each surface the operation hangs
        /// on, a piece of the model's external geometry in the joint surface role; false when none
        /// of them is a surface.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            foreach (GeometryNode surface in Parents.OfType<GeometryNode>())
            {
                Entity entity = surface.CleanEntity;
                if (!(entity is Mesh || entity is Region || entity is devDept.Eyeshot.Entities.Surface))
                    continue;
                var joint = new JointSurfaceGeometryNode(Guid.NewGuid().ToString(), surface.Name + " joint", (Entity)entity.Clone(), this) { Role = CAD3DGraph.JOINTSURFACE_ROLE };
                CAD3DGraph.SetIsExternalPiece(joint, true);
                addChild(joint);
            }
            return Children.Count > 0;
        }
    }

    /// <summary>
    /// A surface that is a joint.
    /// </summary>
    public class JointSurfaceGeometryNode : DerivedGeometryNode
    {
        public JointSurfaceGeometryNode(string uid, string name, Entity entity, JointSurfaceOperationNode op)
            : base(uid, name, entity, entity, op, op.GeomGraph, false, false, op.InterfaceProperty, null)
        {
        }

        /// <summary>
        /// The joint's interface property, from the operation that made the joint.
        /// </summary>
        public InterfaceData InterfaceProperty => (ParentOperation as JointSurfaceOperationNode)?.InterfaceProperty;

        /// <summary>
        /// Whether the joint is installed at a stage of the project.
        /// </summary>
        public bool IsInstalled()
        {
            Stage installation = (ParentOperation as JointSurfaceOperationNode)?.InstallationStage;
            return installation != null && GeomGraph?.StagedProject != null && GeomGraph.StagedProject.Stages.Contains(installation);
        }
    }

    #endregion

    #region Anisotropic surfaces

    /// <summary>
    /// The operation that makes a surface an anisotropic surface: the strength of the material near
    /// it depends on the direction of the surface.
    /// </summary>
    public class AnisotropicSurfaceOperationNode : OperationNode
    {
        public AnisotropicSurfaceOperationNode(string uid, string name, GeometryNode surface, PropertyData options, RS3ModelGraph graph, bool isParentDeletable)
            : base(uid, name, graph)
        {
            Surface = surface;
            Options = options;
            IsParentDeletable = isParentDeletable;
        }

        /// <summary>
        /// The surface the operation hangs on.
        /// </summary>
        public GeometryNode Surface { get; private set; }

        /// <summary>
        /// The anisotropic surface's settings.
        /// </summary>
        public PropertyData Options { get; private set; }

        /// <summary>
        /// Whether the surface the operation hangs on may be deleted with it.
        /// </summary>
        public bool IsParentDeletable { get; private set; }

        /// <summary>
        /// What the last perform reported (why it failed).
        /// </summary>
        public string Log { get; protected set; } = "";

        /// <summary>
        /// Creates the anisotropic surface: a child with the surface's geometry in the anisotropic
        /// surface role, a leaf of the model that materials name by its unique ID; false (with the
        /// reason in the log) when the surface is not a surface.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            Entity entity = Surface?.CleanEntity;
            if (!(entity is Mesh || entity is Region || entity is devDept.Eyeshot.Entities.Surface) || Geometer.IsVolume(entity))
            {
                Log = "An anisotropic surface must be a surface.";
                return false;
            }
            string uid = Guid.NewGuid().ToString();
            string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, Surface.Name + " anisotropic surface");
            addChild(new AnisotropicSurfaceGeometryNode(uid, name, (Entity)entity.Clone(), this) { Role = CAD3DGraph.ANISOTROPICSURFACE_ROLE });
            Log = "";
            return true;
        }
    }

    /// <summary>
    /// A surface made anisotropic by an operation.
    /// </summary>
    public class AnisotropicSurfaceGeometryNode : DerivedGeometryNode
    {
        public AnisotropicSurfaceGeometryNode(string uid, string name, Entity entity, AnisotropicSurfaceOperationNode op)
            : base(uid, name, entity, entity, op, op.GeomGraph, false, false, op.Options, null)
        {
        }
    }

    /// <summary>
    /// An anisotropic surface given by its location and orientation.
    /// </summary>
    public class AnisotropicSurfaceByLocationNode : GeometryNode
    {
        public AnisotropicSurfaceByLocationNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, entity, graph)
        {
        }
    }

    #endregion

    #region Water

    /// <summary>
    /// The operation that makes faces a pore-pressure interpolation surface.
    /// </summary>
    public class PWPInterpolationSurfaceOperationNode : PropertyApplicatorNode
    {
        public PWPInterpolationSurfaceOperationNode(string uid, string name, IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PWPInterpolationSurfaceData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "PWPInterpolationSurfaceOperationNode";
        }

        /// <summary>
        /// Creates the interpolation surface, one node per piece of applied geometry, then
        /// validates the duration.
        /// </summary>
        public override bool perform()
        {
            return BoundaryGeometry.Make(this, (uid, name, geo) => new PWPInterpolationSurfaceGeometryNode(uid, name, this, geo, false));
        }
    }

    /// <summary>
    /// A surface the pore pressures are interpolated from: the boundary faces it was applied on.
    /// </summary>
    public class PWPInterpolationSurfaceGeometryNode : BoundaryApplicationGeometryNode
    {
        /// <summary>
        /// Geometry made by the operation from one piece of what it applies to: the entity, its kind
        /// of sub-entity and the sub-entities' ids.
        /// </summary>
        public PWPInterpolationSurfaceGeometryNode(string uid, string name, PropertyApplicatorNode op, Tuple<Entity, EntityLevel, List<int>> geo, bool initializeLater)
            : base(uid, name, geo.Item1, geo.Item1, op, op.GeomGraph, false, initializeLater, op.AppliedProperty, null)
        {
            Role = CAD3DGraph.PWPINTERPOLATION_ROLE;
        }
    }

    /// <summary>
    /// The operation that makes a surface a discharge section, across which the flow is measured.
    /// </summary>
    public class DischargeSectionOperationNode : OperationNode
    {
        public DischargeSectionOperationNode(string uid, string name, GeometryNode surface, PropertyData options, RS3ModelGraph graph)
            : base(uid, name, graph)
        {
            Surface = surface;
            Options = options;
        }

        /// <summary>
        /// The surface the operation hangs on.
        /// </summary>
        public GeometryNode Surface { get; private set; }

        /// <summary>
        /// The discharge section's settings.
        /// </summary>
        public PropertyData Options { get; private set; }

        /// <summary>
        /// What the last perform reported (why it failed).
        /// </summary>
        public string Log { get; protected set; } = "";

        /// <summary>
        /// Creates the discharge section: a child with the surface's geometry; false (with the
        /// reason in the log) when the surface is not a surface.
        /// </summary>
        public override bool perform()
        {
            clearChildren();
            Entity entity = Surface?.CleanEntity;
            if (!(entity is Mesh || entity is Region || entity is devDept.Eyeshot.Entities.Surface))
            {
                Log = "A discharge section must be a surface.";
                return false;
            }
            string uid = Guid.NewGuid().ToString();
            string name = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, Surface.Name + " discharge section");
            addChild(new DischargeSectionGeometryNode(uid, name, (Entity)entity.Clone(), this));
            Log = "";
            return true;
        }
    }

    /// <summary>
    /// A surface across which the flow is measured.
    /// </summary>
    public class DischargeSectionGeometryNode : DerivedGeometryNode
    {
        public DischargeSectionGeometryNode(string uid, string name, Entity entity, DischargeSectionOperationNode op)
            : base(uid, name, entity, entity, op, op.GeomGraph, false, false, op.Options, null)
        {
        }
    }

    /// <summary>
    /// A water table surface.
    /// </summary>
    public class WaterSurfaceGeometryNode : GeometryNode
    {
        public WaterSurfaceGeometryNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, entity, graph)
        {
        }
    }

    /// <summary>
    /// A water table surface given by location; when it extends to the model, its plan extent
    /// follows the external volume's box.
    /// </summary>
    public class WaterSurfaceByLocationNode : GeometryNode
    {
        public WaterSurfaceByLocationNode(string uid, string name, Entity entity, bool isExtendOn, CAD3DGraph graph) : base(uid, name, entity, entity, graph)
        {
            IsExtendOn = isExtendOn;
        }

        /// <summary>
        /// Whether the surface extends to the model's box.
        /// </summary>
        public bool IsExtendOn { get; set; }

        /// <summary>
        /// When the surface extends to the model, stretches it in plan so that its X and Y extent is
        /// the box's (its elevations are kept); nothing for a null box or a surface that does not
        /// extend.
        /// </summary>
        public void UpdateIfExtendOn(Point3D boxMin, Point3D boxMax)
        {
            if (!IsExtendOn || boxMin == null || boxMax == null || CleanEntity == null)
                return;
            var refit = (Entity)CleanEntity.Clone();
            Point3D min = CleanEntity.BoxMin, max = CleanEntity.BoxMax;
            foreach (Point3D v in refit.Vertices.Distinct(ReferenceEqualityComparer.Instance).Cast<Point3D>())
            {
                if (max.X > min.X)
                    v.X = boxMin.X + (v.X - min.X) * (boxMax.X - boxMin.X) / (max.X - min.X);
                if (max.Y > min.Y)
                    v.Y = boxMin.Y + (v.Y - min.Y) * (boxMax.Y - boxMin.Y) / (max.Y - min.Y);
            }
            setCleanEntity(refit, false, true);
        }
    }

    #endregion

    #region Strength reduction areas

    /// <summary>
    /// A region where the strength reduction of a shear strength reduction analysis applies.
    /// </summary>
    public class SSRGeomNode : GeometryNode
    {
        public SSRGeomNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, entity, graph)
        {
        }
    }

    /// <summary>
    /// A region left out of the strength reduction of a shear strength reduction analysis.
    /// </summary>
    public class SSRExcludeGeomNode : GeometryNode
    {
        public SSRExcludeGeomNode(string uid, string name, Entity entity, CAD3DGraph graph) : base(uid, name, entity, entity, graph)
        {
        }
    }

    #endregion
}
