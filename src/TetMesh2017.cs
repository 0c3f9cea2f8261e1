/*
 * Extends TetGenMesher so that a finished 3D mesh also carries a staged solid jointer, a
 * support-element generator and a discharge-element generator. PostMesh builds these after
 * meshing. toSerialObject writes each part after a tag string saying whether it exists, and the
 * readers (from_query_settings and both fromSerialObject overloads) read the tags and payloads
 * back in the same order, so the write and read sequences must stay aligned. For legacy data,
 * version checks load a SolidElementJointer and convert it into the staged jointer.
 * GetElementAtStage answers element queries through the jointer when joints exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RFC;
using RFC.IO;
using RFC.Meshers;

namespace RS3
{
    internal class TetMesh2017 : TetGenMesher, IMesh3D, IJointedMesher3D, ISupportElementGenerator
    {
        /// <summary>
        /// The full constructor clears the three generators explicitly; PostMesh or one of the load
        /// paths fills them later.
        /// </summary>
        public TetMesh2017(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, List<GeometryNode> geometry_nodes, MeshSettings mesh_settings, MeshPreProcessingOptions preprocessing, List<MeshRefinementNode> mesh_refinement = null) : base(proj, staged_proj, cad_geometry_graph, geometry_nodes, mesh_settings, preprocessing, mesh_refinement)
        {
            this.SolidJointer = null;
            this.SupportElements = null;
            this.DischargeElements = null;
        }
        /// <summary>
        /// Adds no setup of its own beyond the base constructor.
        /// </summary>
        public TetMesh2017(Project proj, IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, MeshSettings mesh_settings) : base(proj, staged_proj, cad_geometry_graph, mesh_settings)
        {
        }

        public StagedSolidJointer SolidJointer { get; private set; }
        public SupportElementGenerator SupportElements { get; private set; }
        public DischargeElementGenerator DischargeElements { get; private set; }
        /// <summary>
        /// JointElements is set only by InitializeJointElementGenerator, and toSerialObject does
        /// not write it.
        /// </summary>
        public JointElementGenerator JointElements { get; private set; }

        /// <summary>
        /// Declared with new, this hides the base method: a call made through a base-class
        /// reference runs the base detach, not this one. The same holds for attach.
        /// </summary>
        public new void detach()
        {
            if (this.SupportElements != null)
                this.SupportElements.detach();
        }
        /// <summary>
        /// Only the support-element generator is attached; when there is none, this does nothing.
        /// </summary>
        public new void attach()
        {
            if (this.SupportElements != null)
            {
                this.SupportElements.attach();
            }
        }

        /// <summary>
        /// After the base data, the layout is a tag string for the jointer and its payload if
        /// present, then the same for the support and discharge generators. Readers compare each
        /// tag only against its positive label, so the negative strings just need to differ from
        /// it.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            shObject.Write((this.SolidJointer == null) ? "NotJointable" : "IsJointable");
            if (this.SolidJointer != null)
                this.SolidJointer.toSerialObject(shObject, shDoc);

            shObject.Write((this.SupportElements == null) ? "DoesNotGenerateSupportElements" : "CanGenerateSupportElements");
            if (this.SupportElements != null)
                this.SupportElements.toSerialObject(shObject, shDoc);

            shObject.Write((this.DischargeElements == null) ? "DoesNotGenerateElements" : "CanGenerateDischargeElements");
            if (this.DischargeElements != null)
                this.DischargeElements.toSerialObject(shObject, shDoc);

            // No tag is written when there are no preprocessing options, so the options block is
            // the last item and may be absent.
            if (this.preprocessing_options != null)
            {
                shObject.Write("HasMeshPrepOptions");
                this.preprocessing_options.toSerialObject(shObject, shDoc);
            }

            return shObject;
        }
        /// <summary>
        /// Reads the jointer, support and discharge data from the separate raw_support_data bytes,
        /// opened as a mesh_support document, in the same tag order toSerialObject uses. Each part
        /// present is created fresh here rather than reused.
        /// </summary>
        public override void from_query_settings(MeshDataStoreForLoading settings)
        {
            base.from_query_settings(settings);

            SerialHierarchicalDocumentWithMetadata shDoc = new SerialHierarchicalDocumentWithMetadata();
            System.IO.MemoryStream ms = new System.IO.MemoryStream(settings.raw_support_data);
            string header;
            SerialHierarchicalObjectElement shObject = shDoc.beginLoad(ms, "mesh_support", out header);

            // A tag other than IsJointable leaves SolidJointer untouched and moves on to the next
            // tag.
            if (shObject.ReadString() == "IsJointable")
            {
                this.SolidJointer = StagedSolidJointer.Create(this, _cad_graph);
                this.SolidJointer.fromSerialObject(shObject, shDoc);
            }

            if (shObject.ReadString() == "CanGenerateSupportElements")
            {
                // The support generator receives the jointer read just above, which is null when
                // the data was not jointable, so the jointer must be read first.
                this.SupportElements = new SupportElementGenerator(this._staged_project, _cad_graph, this, this.SolidJointer);
                this.SupportElements.fromSerialObject(shObject, shDoc);
            }

            if (shObject.ReadString() == "CanGenerateDischargeElements")
            {
                this.DischargeElements = new DischargeElementGenerator(_staged_project, _cad_graph, this);
                this.DischargeElements.fromSerialObject(shObject, shDoc);
            }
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

            // Example: jointer version 1 reads staged data directly; jointer version -1 with
            // mesher version 3.004 also reads directly; jointer version -1 with mesher version
            // 3.003 or lower goes through the SolidElementJointer conversion.
            if (shObject.ReadString() == "IsJointable")
            {
                // An existing jointer is kept and refilled; a new one is created only when none
                // exists.
                if (this.SolidJointer == null)
                    this.SolidJointer = StagedSolidJointer.Create(this, _cad_graph);

                if (this.SolidJointer != null)
                {
                    if (solidJointer_version >= 1)  // Post jointer settings instead of joint conversions
                    {
                        this.SolidJointer.fromSerialObject(shObject, shDoc);
                    }
                    else
                    {
                        if (mesher3D_version > 3.003) // New format with stages has StagedSolidJointer in Mesher3D
                        {
                            this.SolidJointer.fromSerialObject(shObject, shDoc);
                        }
                        else // old StagedSolidJointer in Mesher3D - need to create temporary SolidElement Jointer, load old format, and create StagedSolidJointer from it
                        {
                            // calling the version that uses these parameters as no reads before possibly old content and therefore we need the total nodes to do this
                            SolidElementJointer solidElementJointer = new SolidElementJointer(this._staged_project, this._cad_graph, this, this._nodes.Count);
                            solidElementJointer.fromSerialObject(shObject, shDoc);

                            // The legacy jointer is only a carrier: its data is converted into the
                            // staged jointer and the object is not kept.
                            StagedSolidJointerExtension.ConvertFromSolidElementJointer(this.SolidJointer, _staged_project, solidElementJointer);
                        }
                    }
                }
            }

            // An existing generator is refilled from the stream; a new support generator is built
            // with whatever jointer the previous step left, which can be null.
            if (shObject.ReadString() == "CanGenerateSupportElements")
            {
                if (this.SupportElements == null)
                    this.SupportElements = new SupportElementGenerator(this._staged_project, _cad_graph, this, this.SolidJointer);
                if (this.SupportElements != null)
                    this.SupportElements.fromSerialObject(shObject, shDoc);
            }

            if (shObject.ReadString() == "CanGenerateDischargeElements")
            {
                if (this.DischargeElements == null)
                    this.DischargeElements = new DischargeElementGenerator(this._staged_project, _cad_graph, this);
                if (this.DischargeElements != null)
                    this.DischargeElements.fromSerialObject(shObject, shDoc);
            }

            // The preprocessing block is optional. Options are created if absent, one more string
            // is read, and only HasMeshPrepOptions leads to reading them. An RS3Project then
            // receives its own copy of the options. An exception anywhere in this block is caught
            // and ends the method, leaving the options as far as they were read.
            try
            {
                string readnext = "";
                if (this.preprocessing_options == null)
                    this.preprocessing_options = new RFC.MeshPreProcessingOptions();
                if (this.preprocessing_options != null)
                    readnext = shObject.ReadString();
                if (readnext == "HasMeshPrepOptions")
                {
                    this.preprocessing_options.fromSerialObject(shObject, shDoc);
                }
                if (_project is RS3Project)
                {
                    (_project as RS3Project).MeshPreProcessing = new MeshPreProcessingOptions(this.preprocessing_options);
                }

            }
            catch (Exception e)
            {
                var x = e.Message;
            }
        }

        /// <summary>
        /// Binary overload: no presence tags are read here, so each part is created if missing and
        /// then read.
        /// </summary>
        public override void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<String, Object> idToObjectMap)
        {
            base.fromSerialObject(reader, version, idToObjectMap);

            if (this.SolidJointer == null)
                this.SolidJointer = StagedSolidJointer.Create(this, _cad_graph);

            // Jointer data is read only from version 2.009. For example, a 2.008 file goes
            // straight to the support data, while 2.009 and later read the legacy jointer and
            // convert it.
            if (2.009 <= version && this.SolidJointer != null)
            {
                SolidElementJointer solidElementJointer = new SolidElementJointer(this._staged_project, this._cad_graph, this, this._nodes.Count);
                solidElementJointer.fromSerialObject(reader, version, idToObjectMap);

                StagedSolidJointerExtension.ConvertFromSolidElementJointer(this.SolidJointer, _staged_project, solidElementJointer);
            }

            if (this.SupportElements == null)
                this.SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, this.SolidJointer);
            if (this.SupportElements != null)
                this.SupportElements.fromSerialObject(reader, version, idToObjectMap);

            if (this.DischargeElements == null)
                this.DischargeElements = new DischargeElementGenerator(_staged_project, _cad_graph, this);
            if (this.DischargeElements != null)
                this.DischargeElements.fromSerialObject(reader, version, idToObjectMap);

            // Versions before 2.005 stop here, with no preprocessing block.
            if (version >= 2.005)
            {
                try
                {
                    if (this.preprocessing_options == null)
                        this.preprocessing_options = new RFC.MeshPreProcessingOptions();

                    // The position is saved so that, if the next string is not the marker, the
                    // read is undone and the stream stays where it was for whatever reads next.
                    long curPos = reader.BaseStream.Position;
                    string readnext = reader.ReadString();
                    if (readnext != "HasMeshPrepOptions")
                    {
                        reader.BaseStream.Position = curPos;
                        return;
                    }

                    this.preprocessing_options.fromSerialObject(reader, version, idToObjectMap);
                    if (_project is RS3Project)
                    {
                        (_project as RS3Project).MeshPreProcessing = new MeshPreProcessingOptions(this.preprocessing_options);
                    }
                }
                catch (Exception e)
                {
                    var x = e.Message;
                }

            }


        }



        /// <summary>
        /// A failed base.PostMesh is returned with its message; otherwise success depends on
        /// jointing, and errmsg is overwritten on both paths.
        /// </summary>
        protected override bool PostMesh(out string errmsg, RFCBackgroundWorker bw = null)
        {
            if (!base.PostMesh(out errmsg, bw))
                return false;
            // Every successful mesh gets a new jointer, replacing any loaded one, and jointing
            // must succeed before any generator is rebuilt.
            this.SolidJointer = StagedSolidJointer.Create(this, _cad_graph, bw);
            if (this.SolidJointer == null || !this.SolidJointer.JointMesh())
            {
                errmsg = "Error jointing the mesh";
                return false;
            }

            // The old support generator is detached before it is replaced.
            if (this.SupportElements != null)
                this.SupportElements.detach();
            this.SupportElements = new SupportElementGenerator(_staged_project, _cad_graph, this, this.SolidJointer);

            // When any CAD node has a support role, all supports are flagged for regeneration
            // against the new mesh.
            if (_cad_graph.Nodes.Any(n => CAD3DGraph.IsSupportRole(n.Role)))
                this.SupportElements.SetRegenAllSupports();

            this.DischargeElements = new DischargeElementGenerator(_staged_project, _cad_graph, this);

            errmsg = "";
            return true;
        }
        /// <summary>
        /// Out-of-range IDs and IDs missing from _eID_to_uID give an empty list. Otherwise the
        /// plain element is returned, unless a jointer with joints exists and a stage is given;
        /// then the stage's jointed element is used, falling back to the plain one when the jointer
        /// returns null.
        /// </summary>
        public IReadOnlyList<int> GetElementAtStage(int eID, Stage s)
        {
            if (eID < 0 || Elements.Count <= eID || !_eID_to_uID.ContainsKey(eID))
                return new List<int>();

            if (this.SolidJointer == null || !this.SolidJointer.HasJoints() || s == null)
                return Elements[eID];
            else
            {
                List<int> jointed = this.SolidJointer.GetJointedElement(eID, s);
                if (jointed == null)
                    return Elements[eID];
                else
                    return jointed;
            }
        }
        public void postComputefile()
        {
        }

        /// <summary>
        /// The generator is created only when the staged project, CAD graph and jointer all exist;
        /// otherwise JointElements keeps its previous value.
        /// </summary>
        public void InitializeJointElementGenerator()
        {
            if (_staged_project != null && _cad_graph != null && this.SolidJointer != null)
                this.JointElements = new JointElementGenerator(_staged_project, _cad_graph, this, this.SolidJointer);
        }
    }
}
