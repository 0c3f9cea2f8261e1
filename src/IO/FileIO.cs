/*
 * Loads and saves projects kept in an archive that holds named entries and a database. load opens
 * the archive and reads the project entry through _load_project_nongeometry_data. It then extracts
 * geosynthetic files to the temporary directory, copies tunnel and DFN entries to temporary files
 * for their loaders, and reads geometry nodes, selection groups and the mesh, choosing the mesh
 * format by the mesher version in the versions table. save_overwrite runs _save_transaction inside
 * an archive transaction with backup. That transaction clears the old entries, rewrites the
 * versions table through _save_versions and _get_mesher_version, and writes the same entries in
 * the order load reads them. Both directions also use a flag file with the extension rs3compute
 * beside the project.
 */
#region Using directives

using Alphaleonis.Win32.Filesystem;
using DFN3DModel;
using RFC.IO;
using RFC.IOCore;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

using RFC;

using File = Alphaleonis.Win32.Filesystem.File;
using FileAttributes = System.IO.FileAttributes;
using FileNotFoundException = System.IO.FileNotFoundException;
using IOException = System.IO.IOException;
using Path = Alphaleonis.Win32.Filesystem.Path;
using RectangleF = System.Drawing.RectangleF;
using TunnelDesigner;
using Tooler;

#endregion

namespace RS3.IO
{
    public class FileIO
    {
        /// <summary>
        /// Entry names inside the archive; load and _save_transaction must use the same keys, or
        /// saved data can no longer be found on open.
        /// </summary>
        public const string ProjectKey = "project";
        public const string GeometryKey = "geometry";
        public const string SelectionGroupsKey = "selection_groups";
        public const string TunnelDesignKey = "tunnel_property";
        public const string TunnelEntityKey = "tunnel_entity";
        public const string DFNDataKey = "dfn_data";
        public const string DFNEntityKey = "dfn_entity";
        public const string DisplaysKey = "displays";

        /// <summary>
        /// Database table whose rows pair a label with a version number; _save_versions fills it
        /// and load queries it by its "label" column.
        /// </summary>
        public const string Versions_TableName = "versions";

        /// <summary>
        /// Row type of the versions table; its field names are the column names, so the "label"
        /// string in the load query depends on them.
        /// </summary>
        private class VersionTableEntry
        {
            public string label;
            public double number;
        }

        // Returns null if project can't be read.
        public static RS3Project load(string path, ILongActionHandler long_action_handler, out string log)
        {
            // Stays null on every early return, because it is assigned only after geometry and
            // mesh have been read.
            log = null;
            // A missing path returns null before any archive is opened.
            if (!File.Exists(path))
                return null;

            RS3Project project;

            // The using block disposes the archive on every exit, including the early null returns
            // inside it.
            using (Archiver archive = Archiver.open_at(path))
            {
                // An archive without the project entry is rejected as not being a project.
                if (!archive.file_exists(ProjectKey))
                    return null;

                project = new RS3Project(path, false, false, long_action_handler);
                project.Title = project.getDefaultTitle();

                #region local load ungeometry data function
                // Runs before the extraction loop, which reads ProjectUserDefinedGeosyntheticFiles
                // after the project data is loaded; a false result aborts the load with null.
                using (Stream project_entry_stream = archive.deserialize(ProjectKey))
                    if (!_load_project_nongeometry_data(project_entry_stream, ref project))
                        return null;
                #endregion

                #region Extract all the files
                for (int i = 0; i < project.ProjectUserDefinedGeosyntheticFiles.Count; i++)
                {
                    // The stored entry key is the full saved path, but only its file name is kept,
                    // so the copy lands directly in the temporary directory.
                    string filename = Path.GetFileName(project.ProjectUserDefinedGeosyntheticFiles[i]);
                    // location must be in a user writeable location
                    string fullname = $@"{TemporaryPersistence.getTemporaryDirectory()}\{filename}";
                    archive.extract_file(project.ProjectUserDefinedGeosyntheticFiles[i], fullname);
                }

                // The block runs when either tunnel entry exists; a missing one leaves its file
                // name as an empty string for the loader.
                if (archive.file_exists(TunnelDesignKey) || archive.file_exists(TunnelEntityKey))
                {

                    var propfilename = "";
                    if (archive.file_exists(TunnelDesignKey))
                    {
                        // GetTempFileName creates an empty uniquely named file, which then
                        // receives the entry's bytes.
                        propfilename = Path.GetTempFileName();
                        using (Stream tunnel_prop_entry_stream = archive.deserialize(TunnelDesignKey))
                        using (FileStream prop_writer = File.OpenWrite(propfilename))
                        {
                            // A null entry stream aborts the whole load with null, not just the
                            // tunnel part.
                            if (tunnel_prop_entry_stream == null)
                                return null;
                            tunnel_prop_entry_stream.CopyTo(prop_writer);
                        }
                    }

                    var entfilename = "";
                    if (archive.file_exists(TunnelEntityKey))
                    {
                        entfilename = Path.GetTempFileName();
                        using (Stream tunnel_ent_entry_stream = archive.deserialize(TunnelEntityKey))
                        using (FileStream ent_writer = File.OpenWrite(entfilename))
                        {
                            if (tunnel_ent_entry_stream == null)
                                return null;
                            tunnel_ent_entry_stream.CopyTo(ent_writer);
                        }
                    }
                    // The entity file is passed before the property file, with an empty first
                    // path.
                    TunnelIO.LoadDesignsIntoProject(project, "", entfilename, propfilename);
                }

                // Same pattern as the tunnel block, with the data entry playing the property
                // file's role.
                if (archive.file_exists(DFNDataKey) || archive.file_exists(DFNEntityKey))
                {

                    var propfilename = "";
                    if (archive.file_exists(DFNDataKey))
                    {
                        propfilename = Path.GetTempFileName();
                        using (Stream DFN_data_entry_stream = archive.deserialize(DFNDataKey))
                        using (FileStream data_writer = File.OpenWrite(propfilename))
                        {
                            if (DFN_data_entry_stream == null)
                                return null;
                            DFN_data_entry_stream.CopyTo(data_writer);
                        }
                    }

                    var entfilename = "";
                    if (archive.file_exists(DFNEntityKey))
                    {
                        entfilename = Path.GetTempFileName();
                        using (Stream DFN_ent_entry_stream = archive.deserialize(DFNEntityKey))
                        using (FileStream ent_writer = File.OpenWrite(entfilename))
                        {
                            if (DFN_ent_entry_stream == null)
                                return null;
                            DFN_ent_entry_stream.CopyTo(ent_writer);
                        }
                    }
                    DFNIO.LoadDFNIntoProject(project, "", entfilename, propfilename);
                }

                #endregion

                // Geometry is required, but it is only checked after tunnel and DFN loading, so
                // those loaders still run for a file rejected here.
                if (!archive.file_exists(GeometryKey))
                    return null;

                // Leaf node updates stay off while nodes and mesh load and are switched back on
                // once the mesh load is done.
                project.RS3ModelGraph.load_leaf_nodes_when_changed = false; // wait until load completes to generate BREP and meshes

                // The same reader is handed to the mesh load below, after it has read the geometry
                // nodes.
                var rs3_reader = new RS3NodeReader(project);
                using (Stream geometry_entry_stream = archive.deserialize(GeometryKey))
                {
                    if (geometry_entry_stream == null)
                        return null;

                    // Loading geometry
                    rs3_reader.geometry_database = archive.database;
#pragma warning disable CS0612 // Type or member is obsolete
                    // The entry is copied into memory and rewound so ReadGeometryNodes reads from
                    // the start of a seekable stream.
                    MemoryStream stream = new();
                    geometry_entry_stream.CopyTo(stream);
                    stream.Position = 0;

                    // A failed geometry read returns null; its message is kept only on success, to
                    // be merged into the log.
                    if (!rs3_reader.ReadGeometryNodes(stream, out string inputGeometryLoadingError))
                        return null;
#pragma warning restore CS0612 // Type or member is obsolete

                    #region Selection Group Load
                    // Selection groups are read after the geometry nodes they refer to, the same
                    // order the save uses.
                    project.GeomGraph.GeometryDisplayControl.load_from_archive(project, SelectionGroupsKey, archive);
                    #endregion

                    // Takes the first versions row labelled MESHER3D_FILE_VERSION, or null when no
                    // such row exists.
                    var mesher_version_table_entry =
                        archive.database.get_values_by_column<VersionTableEntry, string>(Versions_TableName, "label",
                            "MESHER3D_FILE_VERSION")
                        .FirstOrDefault();
                    // With no row the number is 3.009; a file saved with a TetMesh2017 mesh has a
                    // row of 2.013, which is passed to the mesh load instead.
                    double mesher_version = mesher_version_table_entry == null
                        ? 3.009// was missing before 3.009, when mesher version table entry was introduced.
                        : mesher_version_table_entry.number;

                    // The label is set up before DoLongAction runs the mesh load.
                    long_action_handler.SetupLongAction("Loading mesh...");

                    string meshLoadingError = "";
                    // The lambda writes meshLoadingError through the captured local, which is read
                    // after this call.
                    long_action_handler.DoLongAction((sender, args) =>
                    {
                        MeshIO.load_mesh_in_database(archive, project, rs3_reader, out meshLoadingError, sender as RFCBackgroundWorker, mesher_version);
                    }, null);

                    project.RS3ModelGraph.load_leaf_nodes_when_changed = true;

                    // load compute file flag
                    var compute_flag_path = Path.ChangeExtension(project.Location, "rs3compute");
                    // The flag sits beside the project: a location of model.rs3 gives
                    // model.rs3compute.
                    project.IsComputeFileValid = RFC.IOCore.Persister.LoadComputeFileValidFlag(compute_flag_path);

                    // The mesh's and the load's messages are handed on as the open's log.
                    if (!string.IsNullOrEmpty(meshLoadingError))
                        inputGeometryLoadingError = string.IsNullOrEmpty(inputGeometryLoadingError) ? meshLoadingError : inputGeometryLoadingError + Environment.NewLine + meshLoadingError;
                    // Passed by ref so notifyAfterLoad can change the combined text; for geometry
                    // message A and mesh message B it receives A, a newline, then B.
                    project.notifyAfterLoad(
                        ref inputGeometryLoadingError);
                    log = inputGeometryLoadingError;

                }
            }
            // A project is returned even when log holds messages; null is the only failure signal.
            return project;
        }

        // Returns false if there was an issue.
        private static bool _load_project_nongeometry_data(Stream project_entry_stream, ref RS3Project project)
        {
            // Two formats are accepted: a document with metadata, or plain XML whose root is
            // RS3Project.
            XDocumentWithMetadata doc_with_metadata = new();
            XDocument project_xml_doc = null;

            XObjectElement xoject = null;

            double fileVersion;
            try
            {
                // The read error text is not used; a null result alone triggers the plain XML
                // fallback.
                xoject = doc_with_metadata.Load(project_entry_stream, out string readError);

                if (xoject == null)
                {
                    project_xml_doc = XDocument.Load(project_entry_stream);
                }
            }
            catch (Exception)
            {
                // Any exception from either reader makes the load fail.
                return false;
            }

            // Fails when neither reader produced anything, or when no project was given.
            if ((xoject == null && project_xml_doc == null) || project == null)
                return false;

            if (xoject == null)
            {
                // A plain XML document is accepted only if its root element is named RS3Project,
                // the name the save gives its root.
                XElement rs3Project = project_xml_doc.Element("RS3Project");
                if (rs3Project != null)
                {
                    xoject = new XObjectElement(rs3Project);
                }
            }

            if (xoject == null)
                return false;


            // Files with metadata carry their version there; plain XML files have it read from the
            // element and added to the metadata, so later reads find it under the same key.
            if (project_xml_doc == null)
            {
                fileVersion = doc_with_metadata.getVersionMetadata("RS3_FILE_VERSION");
            }
            else
            {
                fileVersion = Persister.ReadOldFileVersion(xoject);
                //add metadata to document if it wasn't evidently loaded from a document with metadata
                doc_with_metadata.addVersionMetadata("RS3_FILE_VERSION", fileVersion);
            }

            //store fileVersion
            project.file_saved_version = fileVersion;

            try
            {
                // The flag is static and shared, so it is reset before each read to report only
                // this project's issues.
                XObjectElement.hadIssue = false;
                // An exception while reading the project's data fails the load.
                Persister.ReadNonGeometricData(xoject, project, doc_with_metadata);
            }
            catch (Exception)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        ///Saves a copy of the file first to a temporary location, then writes to the original file location.
        /// </summary>
        /// <param name="path">This is the path the file will be loaded from.</param>
        /// <param name="project">This is the project stored into the file.</param>
        /// <returns>The tuple with success true or false and the error message as the second item in the tuple or empty string meaning there was no error.</returns>
        public static (bool success, string error_msg) save_overwrite(string path, RS3Project project)
        {
            // A read-only target is refused before any backup or write happens.
            if (FileExtension.exists_and_is_readonly(path))
            {
                return (false, "File is readonly and cannot be written to. Please use Save As to write to this file or change the file attributes.");
            }

            try
            {
                // Only these two exception types become a failed result; any other exception
                // propagates to the caller.
                Archiver.save_transaction_with_backup(path, archive => _save_transaction(archive, project));
            }
            catch (ArchiverBackupException e)
            {
                var message = "There was an issue with creating the backup of the file: " + e.Message + " Nothing has been saved.";
                return (false, message);
            }
            catch (ArchiverWriteException e)
            {
                // AppendLine ends the message with a newline, so the returned text carries a
                // trailing line break.
                var errors = new StringBuilder();
                errors.AppendLine("There was an error saving the file: " + e.Message + ". Nothing has been saved.");
                return (false, errors.ToString());
            }

            // An empty message together with true means the save completed.
            return (true, "");
        }


        /// <summary>
        /// Writes one row per label; load reads back only the MESHER3D_FILE_VERSION row.
        /// </summary>
        private static void _save_versions(Database database, RS3Project project)
        {
            // Append returns a new sequence, so each call must be assigned back or the row is
            // lost.
            var entries = Enumerable.Empty<VersionTableEntry>();

            // The version written for the project file format itself.
            entries = entries.Append(new VersionTableEntry { label = "RS3_FILE_VERSION", number = 4.0 });

            entries = entries.Append(
                new VersionTableEntry { label = 
                    "RS3_GEOMETRY_NODE_VERSION_LABEL", number = 1.004});

            entries = entries.Append(
                new VersionTableEntry { label = "EYESHOT_VERSION_LABEL", number = RFCPersisterConstants.eyeshot_version_major_and_minor });
            entries = entries.Append(
                new VersionTableEntry { label = "RFC_CAD_MODEL_VERSION_LABEL", number = 3});

            entries = entries.Append(
                new VersionTableEntry { label = "RFC_SUBENTITY_VERSION_LABEL", number = 1.006});
            entries = entries.Append(
                new VersionTableEntry { label = "RFC_LOAD_VERSION_LABEL", number = 1.002});
            entries = entries.Append(
                new VersionTableEntry { label = "RFC_BOLT_VERSION_LABEL", number = 1.001});

            entries = entries.Append(
                new VersionTableEntry { label = "EYESHOT_FILE_WRITER_VERSION_LABEL", number = 1.005});
            entries = entries.Append(
                new VersionTableEntry { label = "RFC_GEOMETRY_NODE_VERSION_LABEL", number = 1.004});
            entries = entries.Append(
                new VersionTableEntry { label = "RFC_SEGMENT_NODE_VERSION_LABEL", number = 1});
            entries = entries.Append(
                new VersionTableEntry { label = "RFC_FID_MAPPED_OPERATION_NODE_VERSION_LABEL", number = 1});
            entries = entries.Append(
                new VersionTableEntry { label = "RFC_SENSOR_DATA_VERSION", number = 1});
            entries = entries.Append(
                new VersionTableEntry { label = "RFC_JOINT_ELEMENT_VERSION_LABEL", number = 1});

            entries = entries.Append(
                new VersionTableEntry { label = "MESH_SETTINGS_VERSION_LABEL", number = 1.001});
            entries = entries.Append(
                new VersionTableEntry { label = "MESH_REFINEMENT_VERSION_LABEL", number = 1.001});

            entries = entries.Append(
                new VersionTableEntry { label = "RFC_CORE_VERSION_LABEL", number = 3.001});


            entries = entries.Append(
                new VersionTableEntry { label = "CM2_SETTINGS_VERSION_LABEL", number = 1.002});
            // The only row whose number depends on the project: the mesh type decides it.
            entries = entries.Append(_get_mesher_version(project));


            entries = entries.Append(
                new VersionTableEntry { label = "STAGED_SOLID_JOINTER_FILE_VERSION_LABEL", number = 1.001});


            // The caller has already erased and recreated the table, so only this save's rows end
            // up in it.
            database.add_table_entries(Versions_TableName, entries);
        }

        /// <summary>
        /// Returns 2.013 for a TetMesh2017 mesh; otherwise 3.009, including when there is no mesh
        /// node, since the null-conditional makes the type test false.
        /// </summary>
        private static VersionTableEntry _get_mesher_version(RS3Project project)
        {
            if (project.RS3ModelGraph.FEMeshNode?.Msh is TetMesh2017)
            {
                return new VersionTableEntry { label = "MESHER3D_FILE_VERSION", number = 2.013 };
            }
            return new VersionTableEntry { label = "MESHER3D_FILE_VERSION", number = 3.009 };
        }

        private static void _save_transaction(Archiver archive, RS3Project project)
        {
            // The project, tunnel, DFN and geometry entries are removed at the start of every save, so
            // a project with no tunnel designs or DFN sets ends up with no stale entries.
            archive.files -= new[] { ProjectKey, TunnelDesignKey, TunnelEntityKey, DFNDataKey, DFNEntityKey, GeometryKey };

            // Erasing and recreating the table means rows from an earlier save cannot sit next to
            // the new ones.
            archive.database.erase_table(Versions_TableName);
            archive.database.create_table<VersionTableEntry>(Versions_TableName);
            _save_versions(archive.database, project);

            // Garbage is removed before any data is serialized.
            Persister.RemoveGarbage(project);

            // Creating document
            XDocumentWithMetadata doc = new();
           
            // The running assembly's product version is stored as document metadata.
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            doc.Metadata.Add("RS3_ASSEMBLY_VERSION", version);

            // The root is named RS3Project, the name the loader's plain XML fallback checks for.
            XObjectElement xproj = Persister.SaveNonGeometricData(doc, new XObjectElement("RS3Project", typeof(RS3Project)), project);

            // Each file is stored under a key equal to its own path; load extracts it by that key
            // and keeps only the file name.
            if (project.ProjectUserDefinedGeosyntheticFiles.Any())
            {
                for (int i = 0; i < project.ProjectUserDefinedGeosyntheticFiles.Count; i++)
                {
                    //this will add the file. If the key is already there, it will overwrite as opposed to create.
                    archive.create_file_from_file(project.ProjectUserDefinedGeosyntheticFiles[i], project.ProjectUserDefinedGeosyntheticFiles[i]);
                }
            }
            

            // The XML is built in memory first, so a failed build throws before the project entry
            // is opened for writing.
            using (MemoryStream stream = new())
            {
                if (!doc.Save(stream, xproj, out string report))
                {
                    throw new SaveException(report);
                }
                using (Stream project_entry_stream = archive.serialize_overwrite(ProjectKey))
                {
                    stream.Position = 0;
                    stream.CopyTo(project_entry_stream);
                }
            }

            // The library is read through the non-generic interface and cast to ToolData; an
            // element of another type makes Cast throw.
            List<ToolData> tunnelDesigns = ((System.Collections.IEnumerable)project.TunnelDesignLibrary).Cast<ToolData>().ToList();
            if (tunnelDesigns != null && tunnelDesigns.Any())
            {
                // A temporary base name from which TunnelIO derives the property and entity file
                // paths.
                string designStandardFileName = Path.GetTempFileName();
                string designPropFileName = TunnelIO.GetTunnelPropFileLocation(designStandardFileName);
                string designEntName = TunnelIO.GetTunnelEntFileLocation(designStandardFileName);
                // The entity file is created empty before SaveDesign runs.
                File.Create(designEntName).Close();
                TunnelIO.SaveDesign(tunnelDesigns, designStandardFileName);
                // The base temporary file is deleted; only the derived files are copied into the
                // archive, each deleted after its copy.
                File.Delete(designStandardFileName);
                // An entry is written only if its file exists; otherwise it stays removed from the
                // start of the transaction.
                if (File.Exists(designPropFileName))
                {
                    using (FileStream designProp = File.OpenRead(designPropFileName))
                    using (Stream tunnel_prop_stream = archive.serialize_overwrite(TunnelDesignKey))
                    {
                        designProp.CopyTo(tunnel_prop_stream);
                    }

                    File.Delete(designPropFileName);
                }

                if (File.Exists(designEntName))
                {
                    using (FileStream designEnt = File.OpenRead(designEntName))
                    using (Stream tunnel_ent_stream = archive.serialize_overwrite(TunnelEntityKey))
                    {
                        designEnt.CopyTo(tunnel_ent_stream);
                    }

                    File.Delete(designEntName);
                }
            }

            // Same flow as the tunnel designs, writing the DFN data and entity entries.
            List<ToolData> DFNLibrary = ((System.Collections.IEnumerable)project.DFNLibrary).Cast<ToolData>().ToList();
            if (DFNLibrary != null && DFNLibrary.Any())
            {
                string DFNStandardFileName = Path.GetTempFileName();
                string DFNPropFileName = DFNIO.GetDFNToolDataFileLocation(DFNStandardFileName);
                string DFNEntName = DFNIO.GetDFNEntityFileLocation(DFNStandardFileName);
                File.Create(DFNEntName).Close();
                
                DFNIO.SaveDFN(DFNLibrary, DFNStandardFileName);
                File.Delete(DFNStandardFileName);
                if (File.Exists(DFNPropFileName))
                {
                    using (FileStream designProp = File.OpenRead(DFNPropFileName))
                    using (Stream tunnel_data_stream = archive.serialize_overwrite(DFNDataKey))
                    {
                        designProp.CopyTo(tunnel_data_stream);
                    }

                    File.Delete(DFNPropFileName);
                }

                if (File.Exists(DFNEntName))
                {
                    using (FileStream designEnt = File.OpenRead(DFNEntName))
                    using (Stream DFN_ent_stream = archive.serialize_overwrite(DFNEntityKey))
                    {
                        designEnt.CopyTo(DFN_ent_stream);
                    }

                    File.Delete(DFNEntName);
                }
            }

            #region Save geom node
            // We are not using RS3GraphWriter for the geom and display, so it won't add geom nodes to recently written list.
            // We'll need to add custom code to ensure no nodes are left behind.
            var rs3_writer = new RS3NodeWriter(project);

            // Geometry nodes are written to memory, then rewound and copied into the entry.
            using (var stream = new MemoryStream())
            {
                rs3_writer.SaveGeometryNodes(stream, true);

                using (Stream geometry_entry_stream = archive.serialize_overwrite(GeometryKey))
                {
                    stream.Position = 0;
                    stream.CopyTo(geometry_entry_stream);
                }
            }

            //no need for intermediate stream with new database transactions
            rs3_writer.save_geometries_in_database(archive.database);


            #endregion

            #region Selection Group Save
            // Saved after the geometry, the order load reads them back in.
            project.GeomGraph.GeometryDisplayControl.save_in_archive(SelectionGroupsKey, archive);
            #endregion

            // Errors inside the long action are caught there: the mesh tables are removed, a flag
            // is set, and the exception thrown afterwards makes the transaction fail.
            if (project.RS3ModelGraph.FEMeshNode != null)
            {
                bool throw_error = false;

                project.LongActionHandler.SetupLongAction("Writing mesh...");

                project.LongActionHandler.DoLongAction((sender, args) =>
                {
                    try
                    {
                        MeshIO.save_mesh_in_database(archive, project.RS3ModelGraph, sender as RFCBackgroundWorker);
                    }
                    catch (Exception)
                    {
                        MeshIO.remove_mesh_related_tables(archive);
                        throw_error = true;
                    }
                }, null);
                if (throw_error)
                    throw new SaveException("Mesh was not able to be written into save file.");
            }
            else
            {
                // Without a mesh node, mesh tables left by an earlier save are removed.
                MeshIO.remove_mesh_related_tables(archive);
            }

            // write compute file valid flag
            var compute_flag_path = Path.ChangeExtension(project.Location, "rs3compute");
            // The flag is written to a separate file beside the project, not into the archive.
            RFC.IOCore.Persister.SaveComputeFileValidFlag(compute_flag_path, project.IsComputeFileValid);

            // Releases geometry kept in memory once everything has been written.
            project.RS3ModelGraph.release_nonpersistent_geometry_in_memory(); // clean up geometries (mostly for loading a project)
        }
    }
}
