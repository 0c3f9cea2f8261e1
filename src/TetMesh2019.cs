/*
 * Extends CM2IGLMesher so that a finished 3D mesh carries a staged solid jointer and generators
 * for support, discharge and joint elements. PostMesh creates all four after meshing, with the
 * joint element generator last because it needs the new jointer. toSerialObject writes three
 * tagged parts followed by a boolean for joint element data. from_query_settings and
 * fromSerialObject read them back in that order, with version checks that convert legacy jointer
 * data and gate the joint element flag. GetElementAtStage answers element queries through the
 * jointer when joints exist.
 */
using RFC;
using RFC.IO;
using RFC.Meshers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    internal class TetMesh2019 : CM2IGLMesher, IMesh3D, IJointedMesher3D, ISupportElementGenerator
    {
        /// <summary>
        /// All four generators start null; PostMesh or a load path creates them.
        /// </summary>
        public TetMesh2019(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes, MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing, List<IMeshRefinement> mesh_refinement = null) : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing, mesh_refinement)
        {
            SolidJointer = null;
            SupportElements = null;
            DischargeElements = null;
            JointElements = null;
        }

        public TetMesh2019(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings) : base(proj, staged_proj, cad_geometry_graph, mesh_settings)
        {
        }

        public StagedSolidJointer SolidJointer { get; private set; }
        public SupportElementGenerator SupportElements { get; private set; }
        public DischargeElementGenerator DischargeElements { get; private set; }
        public JointElementGenerator JointElements { get; private set; }

        /// <summary>
        /// Declared with new, so a call through a base-class reference runs the base method; only
        /// the support generator is detached here, and attach below works the same way.
        /// </summary>
        public new void detach()
        {
            if (SupportElements != null)
                SupportElements.detach();
        }

        public new void attach()
        {
            if (SupportElements != null)
            {
                SupportElements.attach();
            }
        }

        /// <summary>
        /// Reads from raw_support_data, opened as a mesh_support document, in the order
        /// toSerialObject writes: three tagged parts, then a boolean for joint elements.
        /// </summary>
        public override void from_query_settings(MeshDataStoreForLoading settings)
        {
            base.from_query_settings(settings);

            // support and joint data is part of the mesher3d file
            var shDoc = new SerialHierarchicalDocumentWithMetadata();
            System.IO.MemoryStream ms = new System.IO.MemoryStream(settings.raw_support_data);
            string header;
            var shObject = shDoc.beginLoad(ms, "mesh_support", out header);

            if (shObject.ReadString() == "IsJointable")
            {
                SolidJointer = StagedSolidJointer.Create(this, _cad_graph);
                SolidJointer.fromSerialObject(shObject, shDoc);
            }

            if (shObject.ReadString() == "CanGenerateSupportElements")
            {
                SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
                SupportElements.fromSerialObject(shObject, shDoc);
            }

            if (shObject.ReadString() == "CanGenerateDischargeElements")
            {
                DischargeElements = new DischargeElementGenerator(_staged_project, _cad_graph, this);
                DischargeElements.fromSerialObject(shObject, shDoc);
            }

            //Joint Element Generator
            if (shObject.ReadBoolean())
            {
                // InitializeJointElementGenerator creates JointElements only when the staged
                // project, CAD graph and jointer all exist, so a true flag relies on the jointer
                // having been loaded above.
                this.InitializeJointElementGenerator();

                JointElements.fromSerialObject(shObject, shDoc);
            }
        }

        /// <summary>
        /// The first three parts use the same tag layout as TetMesh2017, followed by a boolean that
        /// says whether joint element data follows, in place of a preprocessing-options block.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            shObject.Write((SolidJointer == null) ? "NotJointable" : "IsJointable");
            if (SolidJointer != null)
                SolidJointer.toSerialObject(shObject, shDoc);

            shObject.Write((SupportElements == null) ? "DoesNotGenerateSupportElements" : "CanGenerateSupportElements");
            if (SupportElements != null)
                SupportElements.toSerialObject(shObject, shDoc);

            shObject.Write((DischargeElements == null) ? "DoesNotGenerateElements" : "CanGenerateDischargeElements");
            if (DischargeElements != null)
                DischargeElements.toSerialObject(shObject, shDoc);

            // The flag is written even when it is false, so a reader always finds a boolean at
            // this point.
            shObject.Write(JointElements != null);

            JointElements?.toSerialObject(shObject, shDoc);

            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // A null document or a NaN version becomes -1, which falls below every threshold
            // checked below.
            double mesher3D_version = (shDoc == null) ? -1 : shDoc.getVersionMetadata("MESHER3D_FILE_VERSION");
            mesher3D_version = double.IsNaN(mesher3D_version) ? -1 : mesher3D_version;

            double solidJointer_version = (shDoc == null) ? -1 : shDoc.getVersionMetadata("STAGED_SOLID_JOINTER_FILE_VERSION_LABEL");
            solidJointer_version = double.IsNaN(solidJointer_version) ? -1 : solidJointer_version;


            base.fromSerialObject(shObject, shDoc);

            // Example: jointer version 1, or mesher version 3.004, reads staged jointer data
            // directly; when both are older, such as -1 and 3.003, the legacy data is read into a
            // SolidElementJointer and converted.
            if (shObject.ReadString() == "IsJointable")
            {
                if (SolidJointer == null)
                    SolidJointer = StagedSolidJointer.Create(this, _cad_graph);

                if (SolidJointer != null)
                {
                    if (solidJointer_version >= 1)  // Post jointer settings instead of joint conversions
                    {
                        SolidJointer.fromSerialObject(shObject, shDoc);
                    }
                    else
                    {
                        if (mesher3D_version > 3.003) // New format with stages has StagedSolidJointer in Mesher3D
                        {
                            SolidJointer.fromSerialObject(shObject, shDoc);
                        }
                        else // old StagedSolidJointer in Mesher3D - need to create temporary SolidElement Jointer, load old format, and create StagedSolidJointer from it
                        {
                            var solidElementJointer = new SolidElementJointer(_staged_project, _cad_graph, this, _nodes.Count); // calling the version that uses these parameters as no reads before possibly old content and therefore we need the total nodes to do this
                            solidElementJointer.fromSerialObject(shObject, shDoc);
                            StagedSolidJointerExtension.ConvertFromSolidElementJointer(SolidJointer, _staged_project, solidElementJointer);
                        }
                    }

                }
            }

            // An existing generator is reused and refilled; a new support generator gets the
            // jointer from the step above, which can be null.
            if (shObject.ReadString() == "CanGenerateSupportElements")
            {
                if (SupportElements == null)
                    SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);
                if (SupportElements != null)
                    SupportElements.fromSerialObject(shObject, shDoc);
            }

            if (shObject.ReadString() == "CanGenerateDischargeElements")
            {
                if (DischargeElements == null)
                    DischargeElements = new DischargeElementGenerator(_staged_project, _cad_graph, this);
                if (DischargeElements != null)
                    DischargeElements.fromSerialObject(shObject, shDoc);
            }

            // The boolean is read only when the mesher version is at least 3.003; because of the
            // short circuit, older files never consume it. This threshold includes 3.003, whereas
            // the direct jointer branch above needs a version greater than 3.003.
            if (mesher3D_version >= 3.003 && shObject.ReadBoolean())
            {
                InitializeJointElementGenerator();
                this.JointElements.fromSerialObject(shObject, shDoc);
            }
        }

        /// <summary>
        /// Returns the support generator's log, or an empty string when there is no generator or
        /// its log is null.
        /// </summary>
        public string Log { get => SupportElements?.Log ?? ""; }

        protected override bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            base.PostMesh(out errmsg, bw);
            // Every mesh gets a new jointer. If creating it or jointing fails, false is returned
            // before any generator is rebuilt, so the previous generators remain.
            SolidJointer = StagedSolidJointer.Create(this, _cad_graph, bw);
            if (SolidJointer == null || !SolidJointer.JointMesh())
            {
                errmsg = "Error jointing the mesh";
                return false;
            }

            // The previous support generator is detached before replacement, and supports are
            // flagged for regeneration if any CAD node has a support role.
            if (SupportElements != null)
                SupportElements.detach();
            SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, SolidJointer);

            if (_cad_graph.Nodes.Any(n => CAD3DGraph.IsSupportRole(n.Role)))
                SupportElements.SetRegenAllSupports();

            DischargeElements = new DischargeElementGenerator(_staged_project, _cad_graph, this);

            this.InitializeJointElementGenerator();

            errmsg = "";
            return true;
        }

        /// <summary>
        /// Without the staged project, CAD graph or jointer, JointElements keeps its previous
        /// value.
        /// </summary>
        public void InitializeJointElementGenerator()
        {
            if (_staged_project == null || _cad_graph == null || SolidJointer == null)
                return;

            JointElements = new JointElementGenerator(_staged_project, _cad_graph, this, SolidJointer);

        }

        /// <summary>
        /// Out-of-range IDs and IDs missing from _eID_to_uID give an empty list. Otherwise the
        /// plain element is returned, unless a jointer with joints and a stage are both present;
        /// then the stage's jointed element is used, falling back to the plain one when it is null.
        /// </summary>
        public IReadOnlyList<int> GetElementAtStage(int eID, Stage s)
        {
            if (eID < 0 || Elements.Count <= eID || !_eID_to_uID.ContainsKey(eID))
                return new List<int>();

            if (SolidJointer == null || !SolidJointer.HasJoints() || s == null)
                return Elements[eID];
            else
            {
                var jointed = SolidJointer.GetJointedElement(eID, s);
                if (jointed == null)
                    return Elements[eID];
                else
                    return jointed;
            }
        }

        public void postComputefile()
        {
        }
    }
}
