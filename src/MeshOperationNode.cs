using System.Linq;
using EntityOperators;
using System.Collections.Generic;
using RFC;
using System;

namespace RS3
{
    //this is the only type of Node that will even have direct children
    public class MeshOperationNode : OperationNode, IValidChildNodeOfModelLeaf, ITaggable
    {
        //the node will typically store a log of what went wrong during generation to facilitate unprompted questions as to problems during execution
        public string Log;

        //mesh options
        protected MeshSettings _meshSettings;

        // store relevant project information for use
        protected RS3Project _proj;

        //the volume(s) that make up the node
        protected IList<GeometryNode> _volumes;

        protected GeomProcArgs _gpa;

        protected RFCBackgroundWorker _bw;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="name"></param>
        /// <param name="volumes"></param>
        /// <param name="options"></param>
        /// <param name="proj"></param>        
        /// <param name="bw">Delegate work to GUI thread if possible.</param>
        public MeshOperationNode(string uid, string name, IList<GeometryNode> volumes, MeshSettings options, RS3Project proj, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
            : base(uid, name, proj.RS3ModelGraph)
        {
            // Appends to the base NodeType rather than replacing it.
            this.NodeType += "Mesh";
            this.FileLabel = "MeshOperationNode";
            // Copies the options, so later changes to the caller's settings do not affect this
            // node.
            _meshSettings = new MeshSettings(options);
            _proj = proj;
            _nameTag = "";

            _volumes = volumes;

            _gpa = gpa;
            _bw = bw;
        }

        //mesh operation nodes have a very specific perform behavior, so this has been overridden
        //when he node gets perform() invoked, it clears children nodes, 
        //creates a MeshGeometryNode and associates it with itself, 
        //then attempts to be newly mesh itself with the new node
        public override bool perform()
        {
            Mesher3D msh = null;
            // Mesher setup runs on the GUI thread when a worker is given, since it reads graph
            // state.
            RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                msh = setup_mesh();
            }, _bw);
            if (msh == null)//whatever we need to do to generate the mesh has failed
            {
                return false;
            }

            // actually generate the mesh
            if (!msh.Mesh(ref Log, this._gpa, _bw) || msh.IsEmpty())//the generated mesh is invalid
            {
                return false;
            }

            // Graph edits go back onto the GUI thread; children are cleared only after a non-empty
            // mesh exists.
            return RFCBackgroundWorker.RunOnGUIIfPossible(() =>
            {
                clearChildren();
                //used to indicate hybrid or normal Mesh
                string _mesh_Tag;
                if (_proj.MeshSetting != null)
                {
                    // The hybrid flag from the project overrides the per-node element type in the
                    // tag.
                    if (_proj.MeshSetting.IsHybrid == true)
                    {
                        _mesh_Tag = "Hybrid Mesh";
                    }
                    else
                    {
                        _mesh_Tag = _meshSettings.ElementType.ToString() + " FE Mesh" + _nameTag;
                    }
                }
                else
                { _mesh_Tag = _meshSettings.ElementType.ToString() + " FE Mesh" + _nameTag; }
                _bw?.ReportCooperativeRunningStatus(0.94, "Creating Mesh Geometry Node", null);
                MeshGeomNode = new MeshGeometryNode(Guid.NewGuid().ToString(),                            
                                                    _mesh_Tag,
                                                    msh,  
                                                    this,                                                        
                                                    _proj);
                // Batch begin/end calls are used only when the volume count warrants them, and
                // must always be paired.
                bool should_call_begin_end_operations = GeomGraph.getShouldBeginLongNodeListOperation(_volumes.Count);
                if (should_call_begin_end_operations)
                    GeomGraph.beginLongNodeListOperation();
                _bw?.ReportCooperativeRunningStatus(0.95, "Adding Mesh to Parents", null);


                // Null volumes are skipped; each non-null volume becomes a parent of this node.
                foreach (GeometryNode gn in _volumes)//add the current node and its source CAD3D geometry to the graph as children of the meshsource
                {
                    if (gn != null)
                    {
                        gn.addChild(this);
                        this.addParent(gn);
                    }
                }
                if (should_call_begin_end_operations)
                    GeomGraph.endLongNodeListOperation();

                _bw?.ReportCooperativeRunningStatus(0.96, "Building Mesh", null);
                // Succeeds only with at least one parent and exactly the one mesh child.
                return Parents != null && Parents.Count > 0 && Children != null && Children.Count == 1;
            }, _bw);

        }



      /// <summary>
        /// Creates a Mesher3D with which this node will perform, and if not possible, subclass to return null to indicate failure of perform()
        /// </summary>
        /// <returns></returns>
        protected virtual Mesher3D setup_mesh()
        {
            Log = "";
            if (_volumes == null)
                return null;
            
            // Construction-role volumes are dropped and the rest mapped through the graph; a
            // volume with no mapping is dropped silently.
            List<GeometryNode> source_volumes = _volumes.Where(gn => gn != null && !string.Equals(gn.Role, CAD3DGraph.CONSTRUCTION_ROLE)).Select(gn => GeomGraph.GetMapped(gn)).Where(gn => gn != null).ToList();
            // Refinements are passed only when the graph is an RS3ModelGraph; otherwise null.
            List<IMeshRefinement> refinements = GeomGraph is RS3ModelGraph ? (GeomGraph as RS3ModelGraph).MeshRefinementNodes.OfType<IMeshRefinement>().ToList() : null;
            return new TetMesh2019(_proj, _proj, _proj.GeomGraph, source_volumes, _meshSettings, _proj.MeshPreProcessing, refinements);
        }

        //the geomNode that encapuslates the mesh/discrete geometry that results from a MeshOperationNode
        //simple validation, and if its not already the child at 0, clears children and make it a child at 0
        public MeshGeometryNode MeshGeomNode
        {
            get
            {
                if (Children == null || Children.Count != 1)
                    return null;
                return Children[0] as MeshGeometryNode;
            }
            protected set
            {
                CAD3DNode currCh = null;
                // Any child count other than one is reset to a single placeholder slot so that
                // setChild(0) has a position to fill.
                if (Children.Count != 1)
                {
                    this.clearChildren();
                    if (value != null)
                        this.addChild(null);

                }
                else
                    currCh = Children[0];

                // A null value clears the children but never sets slot 0.
                if (currCh != value && value != null)
                    this.setChild(0, value);
            }
        }



        protected virtual string _nameTag { get; set; }

        public GeomProcArgs GetGPA()
        {
            return _gpa;
        }
    }
}
