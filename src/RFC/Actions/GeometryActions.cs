// Stand-ins for the CAD editing actions of the user interface (importing, adding, extruding,
// boolean operations, transforming, editing primitives…). No job of this program runs them, and only a
// CAD kernel could carry them out. Each class holds its name and the fields that the model graph reads
// when it sets an action's Affects flags (RS3ModelGraph.SetAffectsFlagsForCommonActions); Do and Undo
// are those of UndoableAction (the pre-actions only).
using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// The base of the actions that import geometry from files.
    /// </summary>
    public abstract class ImportGeometryActionBase : UndoableAction
    {
        protected ImportGeometryActionBase(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Adds a primitive (box, cylinder, surface…) to the graph in a role.
    /// </summary>
    public class AddPrimitiveGeomAction : UndoableAction
    {
        /// <summary>
        /// The role the primitive is added in.
        /// </summary>
        public readonly string _role;

        public AddPrimitiveGeomAction(string name, string role) : base(name)
        {
            _role = role;
        }
    }

    /// <summary>
    /// Deletes nodes from the graph.
    /// </summary>
    public class DeleteNodeAction : UndoableAction
    {
        /// <summary>
        /// The roles of the nodes deleted.
        /// </summary>
        public readonly IEnumerable<string> _roles;

        public DeleteNodeAction(string name, IEnumerable<string> roles) : base(name)
        {
            _roles = roles;
        }
    }

    /// <summary>
    /// Adds geometry to the external volume.
    /// </summary>
    public class AddToExternalAction : UndoableAction
    {
        public AddToExternalAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Processes (divides) the external volume by the geometry inside it.
    /// </summary>
    public class ExternalProcessingAction : UndoableAction
    {
        public ExternalProcessingAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Undoes the division of the external volume.
    /// </summary>
    public class UnPartitionExternalAction : UndoableAction
    {
        public UnPartitionExternalAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Extrudes geometry.
    /// </summary>
    public class ExtrudeGeomAction : UndoableAction
    {
        public ExtrudeGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Adds a copy of geometry.
    /// </summary>
    public class AddGeomCopyAction : UndoableAction
    {
        public AddGeomCopyAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Lofts a surface or volume through curves.
    /// </summary>
    public class LoftGeomAction : UndoableAction
    {
        public LoftGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Cuts geometry by planes into section curves.
    /// </summary>
    public class SectionGeomByPlanesAction : UndoableAction
    {
        public SectionGeomByPlanesAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Reverses the direction of a curve.
    /// </summary>
    public class ReverseCurveGeomAction : UndoableAction
    {
        public ReverseCurveGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Extracts the bounding curves of a surface.
    /// </summary>
    public class ExtractBoundingCurveGeomAction : UndoableAction
    {
        public ExtractBoundingCurveGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Unites geometry (boolean union).
    /// </summary>
    public class UnionGeomAction : UndoableAction
    {
        public UnionGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Subtracts geometry from geometry (boolean difference).
    /// </summary>
    public class DifferenceGeomAction : UndoableAction
    {
        public DifferenceGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Intersects geometry (boolean intersection).
    /// </summary>
    public class IntersectGeomAction : UndoableAction
    {
        public IntersectGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Splits geometry by other geometry.
    /// </summary>
    public class SplitGeomAction : UndoableAction
    {
        public SplitGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Moves, rotates or scales geometry.
    /// </summary>
    public class TransformGeomAction : UndoableAction
    {
        public TransformGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Makes planar polygons from closed polylines.
    /// </summary>
    public class CreatePolygonsFromPolylinesAction : UndoableAction
    {
        public CreatePolygonsFromPolylinesAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Makes several copies of geometry in a pattern.
    /// </summary>
    public class CopyMultipleGeomAction : UndoableAction
    {
        public CopyMultipleGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Divides geometry into its connected components.
    /// </summary>
    public class CreateComponentsAction : UndoableAction
    {
        public CreateComponentsAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Revolves geometry about an axis.
    /// </summary>
    public class RevolveGeomAction : UndoableAction
    {
        public RevolveGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Edits the parameters of a primitive.
    /// </summary>
    public class EditPrimitiveGeomAction : UndoableAction
    {
        public EditPrimitiveGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Edits an extrusion (not an extrusion itself: it is told apart from ExtrudeGeomAction).
    /// </summary>
    public class ExtrudeEditGeomAction : UndoableAction
    {
        public ExtrudeEditGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Edits a sweep (not a sweep itself: it is told apart from SweepGeomAction).
    /// </summary>
    public class SweepEditGeomAction : UndoableAction
    {
        public SweepEditGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Edits a segmentation (not a segmentation itself: it is told apart from SegmentGeomAction).
    /// </summary>
    public class SegmentEditGeomAction : UndoableAction
    {
        public SegmentEditGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Edits a transformation (not a transformation itself: it is told apart from TransformGeomAction).
    /// </summary>
    public class EditTransformGeomAction : UndoableAction
    {
        public EditTransformGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Sweeps a profile along a path.
    /// </summary>
    public class SweepGeomAction : UndoableAction
    {
        public SweepGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Adds an annotation.
    /// </summary>
    public class AddAnnotationAction : UndoableAction
    {
        public AddAnnotationAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Divides geometry into segments.
    /// </summary>
    public class SegmentGeomAction : UndoableAction
    {
        public SegmentGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Remeshes the triangles of a surface.
    /// </summary>
    public class RemeshGeomAction : UndoableAction
    {
        public RemeshGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Merges surfaces into one.
    /// </summary>
    public class MergeGeomAction : UndoableAction
    {
        public MergeGeomAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Makes a closed volume from surfaces.
    /// </summary>
    public class CreateVolumeAction : UndoableAction
    {
        public CreateVolumeAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Splits a surface.
    /// </summary>
    public class SplitSurfaceAction : UndoableAction
    {
        public SplitSurfaceAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Collapses small features of a volume.
    /// </summary>
    public class FastCollapseVolumeAction : UndoableAction
    {
        public FastCollapseVolumeAction(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Simplifies the operations under the external volume.
    /// </summary>
    public class ExternalGraphSimplificationAction : UndoableAction
    {
        public ExternalGraphSimplificationAction(string name) : base(name)
        {
        }
    }
}
