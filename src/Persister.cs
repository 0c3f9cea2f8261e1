/*
 * Opens and saves projects and their compute files. OpenProject hands single-file databases to
 * FileIO.load and sends everything else down the legacy path. That path may unzip an archive into
 * model, geometry, mesh and tunnel files. It parses the model XML on the GUI thread inside a long
 * action, then reads the non-geometric data, then geometry and mesh with a node reader chosen by
 * the saved file version. The save side mirrors this, writing settings, stages and properties
 * under the same element names the readers look up. The compute writers rebuild support elements
 * and clear cached results before writing the solver input file.
 */
using Alphaleonis.Win32.Filesystem;
using devDept.Geometry;
using RFC;
using RFC.IO;
using RS3.IO;
using RS3.Legacy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Xml.Linq;
using Tooler;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
namespace RS3
{
	/// <summary>
	/// Holds only static members. Calls such as LoadComputeFileValidFlag, SaveComputeFileValidFlag
	/// and SaveComputeFileCRC are made through this class but not declared in it, so they resolve
	/// to the base persister.
	/// </summary>
	public class Persister : RFC.IOCore.Persister
	{
		/// <summary>
		/// Returns the "Version" item of the project element, or 2.007 when it is missing. The
		/// legacy open calls it only for plain XML files, which carry no version metadata.
		/// </summary>
		public static double ReadOldFileVersion(XObjectElement xProject)
		{
			return xProject.Item("Version", 2.007);
		}

		/// <summary>
		/// On failure it returns null and leaves the reason in log. log starts as null so callers
		/// always receive a defined value, even when the database branch succeeds.
		/// </summary>
		public static RS3Project OpenProject(string original_file_location, ILongActionHandler long_action_handler, out string log, NodeReader.SupplementaryData supplementary = null)
		{
			log = null;
			// A valid database file goes straight to FileIO.load. Any other file, including zip
			// archives and loose XML models, goes to the legacy reader.
			if (Database.is_valid_database(original_file_location))
			{
				// from version 4.0 - there is only one file


				var project = FileIO.load(original_file_location, long_action_handler, out log);
				return project; // handles logs etc
			}
			else
			{
				// The legacy path keeps the supplementary data, so geometry readers can fill it
				// for the caller.
				return _unused_legacy_open_project(original_file_location, long_action_handler, out log, supplementary);
			}
		}
		/// <summary>
		/// Builds an empty project first and then fills it from the model, geometry and mesh files.
		/// Returns null when the file is missing, archive extraction fails or the model cannot be
		/// parsed. Read errors raised after parsing only add to the log, so a partly loaded project
		/// can still be returned.
		/// </summary>
		[Obsolete]
		public static RS3Project _unused_legacy_open_project(string orig_file_loc, ILongActionHandler longActionHandler, out string log, NodeReader.SupplementaryData supplementaryData = null)
		{
			log = null;
			RS3Project project = null;

			project = new RS3Project(orig_file_loc, false, false, longActionHandler); // reading new file - don't let geom be created in file open constructor
			// Sets a default title up front, so the project has one even if the model file never
			// sets it.
			project.Title = project.getDefaultTitle();

			if (File.Exists(orig_file_loc))
			{
				string proj_file_loc = orig_file_loc;
				// For a loose file, the sibling paths come from changing the extension. For
				// example, D:\m\a.xml gives D:\m\a.rs3dgeom and D:\m\a.rs3dmesh. The archive
				// branch replaces them with extracted paths.
				string geom_file_loc = GetGeomFileLocation(orig_file_loc, true);
				string mesh_file_loc = GetMeshFileLocation(orig_file_loc);

				// They stay empty for non-archive files and are passed as empty strings to
				// LoadDesignsIntoProject.
				string tunnel_props = "";
				string tunnel_ents = "";

				//Check for zip signature
				if (RFCPersistence.has_zip_signature(orig_file_loc))
				{
					string unzip_err = null;

					// try to extract and read based on 3D extensions
					proj_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc, "rs3v3model", ref unzip_err);
					if (proj_file_loc == null)
					{
						proj_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc, "rs3dmodel", ref unzip_err);
					}
					if (proj_file_loc != null)
					{ // success- try to read in the rest of the file
						// Geometry and mesh are extracted only once a model entry is found. Only
						// the model and geometry results are checked below.
						geom_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc, "rs3dgeom", ref unzip_err);
						mesh_file_loc = RFCPersistence.unzip_by_extension(orig_file_loc, "rs3dmesh", ref unzip_err);
					}
					if (proj_file_loc != null)
					{
						tunnel_props = RFCPersistence.unzip_by_extension(orig_file_loc, "rs3prop_tunnel", ref unzip_err);
						tunnel_ents = RFCPersistence.unzip_by_extension(orig_file_loc, "rs3_ents_tunnel", ref unzip_err);
					}

					// model and geometry extraction failed - return failure
					if (proj_file_loc == null || geom_file_loc == null)
					{
						// The message shows the archive path and the extraction error text.
						log = String.Format("Could not extract model and geometry files from this model archive:" +
							"\n\n\"{0}\"" +
							"\n\nSystem returned error: {1}",
							orig_file_loc,
							unzip_err);
						return null;
					}

					// Each extracted path is recorded in the project's TempFiles list, and the
					// tunnel entries follow.
					project.TempFiles.Add(proj_file_loc);
					project.TempFiles.Add(geom_file_loc);
					project.TempFiles.Add(mesh_file_loc);

					project.TempFiles.Add(tunnel_props);
					project.TempFiles.Add(tunnel_ents);
				}


				// Everything the worker produces comes back through the three captured log strings
				// declared below. They are read after DoLongAction returns.
				project.LongActionHandler.SetupLongAction("Reading File");

				string longActionLog = null;
				string meshLog = null;
				string notifyAfterLoadLog = null;
				project.LongActionHandler.DoLongAction((sender, e) =>
				{
					RFCBackgroundWorker bw = sender as RFCBackgroundWorker;

					// The body runs through ExecOnGUI, so parsing and building the project happen
					// on the GUI thread. The background worker only hosts the action and its
					// keep-alive calls.
					bw.LongActionHandler.ExecOnGUI(() =>
					{
						// The parse has two stages. Load returns the project element for files
						// that carry metadata. When it returns null, the file is reloaded as plain
						// XML so older files can still be read.
						XDocumentWithMetadata xDoc = new XDocumentWithMetadata();


						XDocument xmlDoc = null;
						RFC.XObjectElement xProject = null;
						try
						{
							xProject = xDoc.Load(proj_file_loc, out _);
							if (xProject == null)
							{
								xmlDoc = XDocument.Load(proj_file_loc);
							}
						}
						catch (Exception ex)
						{
							// A parse exception records the message and nulls the project. Every
							// later step is then skipped and null is returned.
							longActionLog = String.Format("Could not read \"{0}\"" +
								"\n\nSystem returned the following error:" +
							"\n{1}",
							proj_file_loc, ex.Message);
							project = null;
						}
						if (xProject != null || xmlDoc != null)
						{
							if (project != null)
							{
								if (xProject == null)
								{
									// Plain XML must have a root named RS3Project. Any other root
									// leaves xProject null and marks the file invalid.
									var element = xmlDoc.Element("RS3Project");
									if (element != null)
									{
										xProject = new RFC.XObjectElement(element);
									}
								}
								if (xProject == null)
								{
									longActionLog = String.Format("File \"{0}\" is not a valid file", proj_file_loc);
									project = null;
								}

								if (project != null)
								{
									double fileVersion;
									// For plain XML, the version comes from the "Version" item
									// (default 2.007) and is copied into the metadata with format
									// F3. Later readers of xDoc then see it the same way as in a
									// metadata file.
									if (xmlDoc != null)
									{
										fileVersion = ReadOldFileVersion(xProject);
										xDoc.addVersionMetadata("RS3_FILE_VERSION", fileVersion, "F3");
									}
									else
									{
										fileVersion = xDoc.getVersionMetadata("RS3_FILE_VERSION");
									}
									project.file_saved_version = fileVersion;

									// A newer file only produces a warning, and loading continues.
									// For example, version 4.100 gives the message with both
									// versions shown to three decimals.
									if (fileVersion > 4.0)
									{
										longActionLog = $"File \"{orig_file_loc}\" was written with a newer version of RS3." +
																$"\n\nFile Version: {fileVersion:F3}" +
																$"\nApplication Version: {4.0:F3}" +
																"\n\nProceeding with reading it might result in some properties missing or application crashing in the worst case. Please open with the newer version of the program.";
									}

									if (project != null)
									{
										try
										{
											// hadIssue is a static flag shared by all
											// XObjectElement readers. It is reset before the
											// non-geometric read and again after it.
											XObjectElement.hadIssue = false;
											// Non-geometric data must come first because it
											// creates the stages and properties. Tunnel designs
											// are then loaded from the extracted tunnel files, or
											// from empty paths for loose files.
											Persister.ReadNonGeometricData(xProject, project, xDoc);
											TunnelDesigner.TunnelIO.LoadDesignsIntoProject(project, proj_file_loc, tunnel_ents, tunnel_props);

											XObjectElement.hadIssue = false;

											// KeepAlive is called between each heavy phase so the
											// long action keeps reporting progress.
											bw.LongActionHandler.KeepAlive(1000);
											RFC.NodeReader geomNodereader = null;
											RS3LegacyNodeReader meshAndGeomNodeReader = null;
											// The saved version picks the reader. Version 2.012 or
											// later uses RS3NodeReader for geometry and mesh
											// separately. For example, 2.011 goes to
											// RS3LegacyNodeReader. A geometry failure in the newer
											// reader nulls the project; in the legacy reader it
											// only sets the log.
											if (project.file_saved_version >= 2.012)
											{
												geomNodereader = new RS3NodeReader(project);

												if (!geomNodereader.ReadGeometryNodes(geom_file_loc, out string geomLog))
												{
													project = null;
												}
												else if (supplementaryData != null)
												{
													// Supplementary data is copied out only after
													// geometry read successfully and only when the
													// caller supplied a container.
													geomNodereader.getSupplementaryData(supplementaryData);
												}
												// The geometry log is kept even when reading failed.
												// It is joined to any earlier message, such as the
												// newer-version warning, with a newline.
												if (!String.IsNullOrEmpty(geomLog))
												{
													if (String.IsNullOrEmpty(longActionLog))
													{
														longActionLog = geomLog;
													}
													else
													{
														longActionLog += Environment.NewLine + geomLog;
													}
												}
											}
											else
											{
												meshAndGeomNodeReader = new RS3LegacyNodeReader(project, project.file_saved_version);
												if (!meshAndGeomNodeReader.ReadGeometryNodes(geom_file_loc, false))
												{
													// This assignment replaces any message already in
													// longActionLog.
													longActionLog = "Error reading geometry.";
												}
											}
											bw.LongActionHandler.KeepAlive(1000);
											// The mesh and later steps run only while the project
											// survived the geometry read.
											if (project != null)
											{
												// The same version test as above, so geomNodereader
												// is the RS3NodeReader created in that branch.
												if (project.file_saved_version >= 2.012)
												{
													(geomNodereader as RS3NodeReader).ReadMeshNodes(mesh_file_loc, out meshLog);
												}
												else
												{
													meshAndGeomNodeReader.ReadMeshNodes(mesh_file_loc);
												}
												bw.LongActionHandler.KeepAlive(1000);

												// The compute-valid flag is read from a file next to
												// the original location with the rs3compute
												// extension, not next to the extracted temp files.
												project.IsComputeFileValid = Persister.LoadComputeFileValidFlag(Path.ChangeExtension(orig_file_loc, "rs3compute"));

												// Post-load notification runs last, after geometry
												// and mesh are in place, and reports through its own
												// log.
												project.notifyAfterLoad(ref notifyAfterLoadLog);
												bw.LongActionHandler.KeepAlive(1000);
											}
										}
										catch (Exception ex)
										{
											// A failure while reading does not null the project.
											// The message is appended to any earlier log and the
											// partly loaded project is still returned.
											string readLog = String.Format("Could not read \"{0}\"" +
												"\n\nSystem returned the following error:" +
												"\n{1}",
												proj_file_loc, ex.Message);
											longActionLog = String.IsNullOrEmpty(longActionLog) ? readLog : longActionLog + Environment.NewLine + readLog;
										}
									}
								}
							}
						}
					});
				}
				, null);

				// The worker log replaces log. The mesh and notification logs are appended with no
				// separator. Because C# concatenation treats null as empty, a null log plus "x"
				// gives "x".
				if (longActionLog != null) log = longActionLog;
				if (!string.IsNullOrEmpty(meshLog)) log += meshLog;
				if (!String.IsNullOrEmpty(notifyAfterLoadLog)) log += notifyAfterLoadLog;
			}
			else
			{
				// A missing file returns null at once, before any long action starts.
				log = String.Format("Could not read \"{0}\"" +
						"\n\nFile no longer exists",
							orig_file_loc);
				return null;

			}

			// This can still be null when parsing failed, or when the newer geometry reader
			// rejected the file.
			return project;
		}



		/// <summary>
		/// The first WaterSurfaceData marked as a borehole setting becomes the model graph's
		/// borehole water settings, and later matches are ignored. If none is marked, the graph
		/// value stays as it was. Every borehole property is then pointed at GeomGraph's borehole
		/// water settings.
		/// </summary>
		public static void UpdateBoreholeWaterSettings(RS3Project project, Dictionary<string, object> idToObjectMap)
		{
			foreach (PropertyData prop in project.PropertyLibrary)
			{
				if (prop is WaterSurfaceData && (prop as WaterSurfaceData).is_borehole_setting)
				{
					project.RS3ModelGraph.borehole_water_settings = prop as WaterSurfaceData;
					break;
				}
			}

			foreach (BoreholeData bdata in project.BoreholePropsLibrary)
			{
				bdata.water_settings = project.GeomGraph.borehole_water_settings;
			}
		}

		/// <summary>
		/// Only the first DischargeSectionData in library order is linked to the model graph. With
		/// no discharge section, the graph property is left unchanged.
		/// </summary>
		public static void UpdateDischargeSectionSettings(RS3Project project, Dictionary<string, object> idToObjectMap)
		{
			foreach (var prop in project.PropertyLibrary)
			{
				if (prop is DischargeSectionData)
				{
					project.RS3ModelGraph.discharge_property = prop as DischargeSectionData;
					break;
				}
			}
		}

		/// <summary>
		/// Returns the "Version" item, or 1.0 when it is missing.
		/// </summary>
		public static double ReadFileVersion(RFC.XObjectElement xProject)
		{
			return xProject.Item("Version", 1.0);
		}

		/// <summary>
		/// Works like ReadStages, but collects the stages into the caller's list instead of adding
		/// them to the project. Each element becomes a blank RS3Stage that fromXML then fills.
		/// </summary>
		public static void ReadStageData(RFC.XObjectElement xStages, RS3Project project, XDocumentWithMetadata xDoc, List<Stage> stagelist)
		{
			foreach (var xStage in xStages.ObjectElements())
			{
				Stage s = new RS3Stage("", "");
				s.fromXML(xStage, xDoc);
				stagelist.Add(s);
			}
		}

		/// <summary>
		/// Makes a new property of the same kind, bound to this project, and applies this project's
		/// unit defaults where the type supports them. It then copies the source into it. An
		/// unknown PropertyType returns null.
		/// </summary>
		public static PropertyData ImportProperty(PropertyData n_prop, RS3Project project, IReadOnlyList<Stage> n_stagelist)
		{
			PropertyData prop = null;
			switch (n_prop.PropertyType)
			{
				// Materials also take this project's dynamic-analysis switch before their data is
				// copied over.
				case "Material": prop = new MaterialData(project); (prop as MaterialData).restoreDefaults(project.AnalysisSetting.Units);
					(prop as MaterialData).UseDynamic = project.DynamicSetting.is_dynamic_on;
					break;
				case "Liner_Layer": prop = new LinerLayerData(project); (prop as LinerLayerData).restoreDefaults(project.AnalysisSetting.Units); break;
				// "Liner" and "Lining" both produce LiningData.
				case "Liner": case "Lining": prop = new LiningData(project); break;
				case "Pile": prop = new PFPData(project); break;
				case "DisplacementData": prop = new DisplacementData(project); break;
				case "Load": prop = new RS3LoadConditions(project); (prop as RS3LoadConditions).restoreDefaults(project.AnalysisSetting.Units); break;
				case "Bolt": prop = new RS3BoltData(project); (prop as RS3BoltData).restoreDefaults(project.AnalysisSetting.Units); break;
				case "Liner_Interface": prop = new InterfaceData(project, "Joint"); (prop as InterfaceData).restoreDefaults(project.AnalysisSetting.Units); break;
				case "Beam": prop = new BeamData(project); (prop as BeamData).restoreDefaults(project.AnalysisSetting.Units);
					break;
				case "Water Surface":
					// The class is chosen by the source's runtime type. If it is neither water
					// surface class, prop stays null and the method returns null.
					if (n_prop is WaterSurfaceData)
					{
						prop = new WaterSurfaceData();
					}
					else if (n_prop is WaterSurfaceByLocationData)
					{
						prop = new WaterSurfaceByLocationData();
					}
					break;
				case "PWP Interpolation": prop = new PWPInterpolationSurfaceData(); break;
				case "PWPPointSetData": prop = new PWPPointSetData(); break;
				case "Discharge Section": prop = new DischargeSectionData(); break;
				case "BoreholeData": prop = new BoreholeData(); break;
				case "GWBCData": prop = new GWBCData(project); break;
				case "DynamicBCData": prop = new DynamicBCData(project); break;
				case "DynamicLoadData": prop = new DynamicLoadData(project); break;
				case "WickDrain": prop = new WickDrainAppProperties(project); break;
				case "SectionData": prop = new SectionData(); break;
			}
			if (prop != null)
			{
				PropertyData newData;
				// Materials go through fromDifferentProject with the source stage list, so
				// stage-dependent data can be matched to this project. All other types use a plain
				// copyFrom.
				if (n_prop.PropertyType == "Material")
				{
					MaterialData new_prop = (MaterialData)prop;
					new_prop.fromDifferentProject((MaterialData)n_prop, n_stagelist);
					newData = new_prop;
				}
				else
				{
					prop.copyFrom(n_prop);
					newData = prop;
				}
				return newData;
			}
			return null;
		}
		/// <summary>
		/// The order matters. Stages load first, then the property library. The borehole and
		/// discharge links scan that library, so they come after it. RealPostProcess reads
		/// GWSetting and Stages, so it runs last.
		/// </summary>
		public static void ReadNonGeometricData(RFC.XObjectElement xProject, RS3Project project, XDocumentWithMetadata xDoc)
		{
			Dictionary<string, object> IDToObjectMap = new Dictionary<string, object>();

			ReadStages(xProject.ObjectElement("Stages"), project, xDoc);
			// project.LastFileSaveTime is set from the current time, converted to a file time and
			// back.
			var saveTime = DateTime.Now.ToFileTime();
			xProject.Item("LastSaveTime", saveTime);
			project.LastFileSaveTime = DateTime.FromFileTime(saveTime);

			ReadPropertyLibrary(xProject.ObjectElement("PropertyLibrary"), project, xDoc);

			// Both updates scan PropertyLibrary, so they must follow ReadPropertyLibrary.
			UpdateBoreholeWaterSettings(project, IDToObjectMap);

			UpdateDischargeSectionSettings(project, IDToObjectMap);


			project.AnalysisSetting.fromXML(xProject.ObjectElement("AnalysisSettings"), xDoc);

			project.GWSetting.fromXML(xProject.ObjectElement("GWSettings"), xDoc);

			project.DescriptionSetting.fromXML(xProject.ObjectElement("DescriptionSetting"), xDoc);

			project.SSRSetting.fromXML(xProject.ObjectElement("SSRSetting"), xDoc);

			project.DynamicSetting.fromXML(xProject.ObjectElement("DynamicSetting"), xDoc);
			project.MeshSetting.fromXML(xProject.ObjectElement("MeshSettings"), xDoc);

			project.FldStress.fromXML(xProject.ObjectElement("FieldStress"), xDoc);

			project.SeismicLoad.fromXML(xProject.ObjectElement("SeismicLoad"), xDoc);

			project.RS3ModelGraph.BoreholeContainer.BoreholeSettings.fromXML(xProject.ObjectElement("BoreholeSettings"), xDoc);
			project.PropertyFunctions.fromXML(
				xProject.ObjectElement("functionLibrary"), xDoc);

			RFC.IOCore.Persister.ReadGroupInformation(xProject.ObjectElement("GroupDefinitions"), project, xDoc);
			//Read user defined Geosynthetic data
			int numUserFiles = 0;
			// This count pairs with the UserDefGeoFile keys written by SaveNonGeometricData. A
			// count of 2 reads UserDefGeoFile0 and UserDefGeoFile1. A missing key adds an empty
			// string, and a missing count reads as 0, which adds none.
			numUserFiles = xProject.Item("NumUserDefinedLibraries", numUserFiles);
			for (int i = 0; i < numUserFiles; i++)
			{
				string tempFilePath = string.Empty;
				tempFilePath = xProject.Item($"UserDefGeoFile{i}", tempFilePath);
				project.ProjectUserDefinedGeosyntheticFiles.Add(tempFilePath);
			}

			RealPostProcess(project);
		}

		/// <summary>
		/// Called once to finish open sequence
		/// </summary>
		/// <param name="project"></param>
		private static void RealPostProcess(RS3Project project)
		{
			if (project.GWSetting.Method == GWMethod.PWP_SurfaceLocation)
			{
				for (int i = 1; i < project.Stages.Count; i++)
				{ // don't do this for initial stage due to osdated logic
					RS3Stage.SetGWMethod(project.Stages[i], GWMethod.PWP_SurfaceLocation);
				}
			}
			if (project.GWSetting.Method == GWMethod.WaterTableSurface &&
				!project.GWSetting.PWPMethodByStage)
			{
				for (int i = 1; i < project.Stages.Count; i++)
				{ // don't do this for initial stage due to osdated logic
					RS3Stage.SetGWMethod(project.Stages[i], GWMethod.WaterTableSurface);
				}
			}
		}

		/// <summary>
		/// Writes the natural-frequency compute file next to loc with the rs3computefreq extension.
		/// It then deletes old NaturalFrequencies result files. Any exception, including a writer
		/// failure, ends in false. A read-only target returns false without writing.
		/// </summary>
		public static bool SaveComputeFrequencyFile(RS3Project project, string loc, out string warnings)
		{
			bool success = false;
			warnings = null;

			try
			{
				string newComputeFreqLocation = Path.ChangeExtension(loc, "rs3computefreq");

				// Creating and closing an empty file first checks the target can be created. It
				// also lets the read-only attribute be checked before the writer runs.
				using (FileStream fs = File.Create(newComputeFreqLocation))
				{
					fs.Close();
					if ((File.GetAttributes(newComputeFreqLocation) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
					{
						var computeFileWriterResult = ComputeFileWriter.SaveComputeFile(newComputeFreqLocation, project);

						if (!computeFileWriterResult.Success)
						{
							// The throw is caught by the outer catch, so the caller sees only
							// false and the log text is lost.
							throw new ComputeFileWritingException(computeFileWriterResult.ErrorMessage);
						}
						else
						{
							if (!string.IsNullOrEmpty(computeFileWriterResult.WarningMessage))
							{
								warnings = computeFileWriterResult.WarningMessage;
							}
						}

						// The results folder is derived from project.Location, not loc. For
						// example, D:\p\model.rs3v3 gives D:\p\model.
						string directory = Path.GetDirectoryName(project.Location) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(project.Location);
						List<string> frequencyResultFiles = new List<string>();
						try
						{
							// Listing errors for a missing folder or file are ignored and leave
							// the list empty, so nothing is deleted.
							frequencyResultFiles = Directory.EnumerateFiles(directory, "NaturalFrequencies-*.rs3results").Where(file => Path.GetFileName(file).StartsWith("NaturalFrequencies-")).Select(path => Path.GetFileName(path)).ToList();
						}
						catch (DirectoryNotFoundException directoryNotFoundException)
						{
							_ = directoryNotFoundException.Message;
						}
						catch (FileNotFoundException fileNotFoundException)
						{
							_ = fileNotFoundException.Message;
						}

						foreach (var file in frequencyResultFiles)
						{
							// Each deletion is tried on its own, so one locked file does not stop
							// the others from being removed.
							try
							{
								var filePath = directory + Path.DirectorySeparatorChar + file;

								if (File.Exists(filePath))
									File.Delete(filePath);
							}
							catch (Exception exception)
							{
								_ = exception.Message;
							}
						}

						success = true;
					}
				}
			}
			catch (Exception)
			{
				success = false;
			}
			return success;
		}
		/// <summary>
		/// Removes primitive geometry nodes that have no children and are hidden from the
		/// visibility tree. They are collected first and removed afterwards, so the graph is not
		/// changed while it is being enumerated.
		/// </summary>
		public static void RemoveGarbage(RS3Project project)
		{
			List<PrimitiveGeomNode> garbage = new List<PrimitiveGeomNode>();
			// delete temporary leftover prim nodes without children
			foreach (GeometryNode node in project.GeomGraph.GeometryNodeEnumerator)
			{
				if (node is PrimitiveGeomNode)
				{
					var pnode = node as PrimitiveGeomNode;
					if (pnode.Children.Count == 0 && pnode.hide_from_visibility_tree)
					{
						garbage.Add(pnode);
					}
				}
			}
			foreach (PrimitiveGeomNode node in garbage)
			{
				// The node's surface imprint is removed before its subtree is taken out of the
				// graph.
				project.GeomGraph.removeSurfaceImprintWritable(node);
				project.GeomGraph.removeSubTreeFromGraph(node, null);
			}
		}
		/// <summary>
		/// Returns false with a null log for a non-RS3 project. Passing newLoc as both the temp and
		/// the final location means the compute flag is saved whenever newLoc is the project's own
		/// location.
		/// </summary>
		public static bool _SaveProject(Project project, string newLoc, out string log)
		{
			log = null;
			var rs3project = project as RS3Project;
			if (rs3project is null)
				return false;

			return _unused_legacy_save_project(rs3project, newLoc, newLoc, out log);
		}

		/// <summary>
		/// A non-RS3 project gets an explanatory log. Otherwise the result and error message come
		/// straight from FileIO.save_overwrite.
		/// </summary>
		public static bool SaveProject(Project project, string new_location, out string log)
		{
			log = null;
			if (project is not RS3Project rs3_project)
			{
				log = "The type of project is not a RS3Project";
				return false;
			}

			var ret = FileIO.save_overwrite(new_location, rs3_project);
			var success = ret.success;
			var error_msg = ret.error_msg;
			log = error_msg;
			return success;
		}

		/// <summary>
		/// Saves the project, all temp collections are saved into a temp location first, and then copied to desired location
		/// At the end, temp files are cleaned.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <returns></returns>
		[Obsolete]
		public static bool _unused_legacy_save_project(RS3Project project, string tempLoc, string newLoc, out string log)
		{
			var success = false;
			RemoveGarbage(project);

			log = null;

			//ensures that graphs are valid
			if (project.HasFEMesh)
			{
				if (project.GetFEMesh.SupportElements is not null)
				{
					if (project.GetFEMesh.SupportElements.RegenSupportElements)
					{
						project.GetFEMesh.SupportElements.SetRegenAllSupports();
						if (!project.GetFEMesh.SupportElements.ConstructSupportElements(out string consElemLog))
						{
							log = consElemLog;
							return false;
						}
					}
				}
			}
			using (FileStream fs = File.Create(tempLoc))
			{
				fs.Close();
				// A read-only target skips all writing and returns false.
				if (File.GetAttributes(tempLoc).HasFlag(FileAttributes.ReadOnly) == false)
				{
					XDocumentWithMetadata xDoc = new XDocumentWithMetadata();

					// Stores the product version of the running assembly in the document metadata.
					string assemblyVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
					xDoc.Metadata.Add(("RS3_ASSEMBLY_VERSION"), assemblyVersion);

					var xProject = SaveNonGeometricData(xDoc,
						new RFC.XObjectElement("RS3Project", typeof(RS3Project)),
						project);

					xDoc.Save(tempLoc, xProject, ref log);

					var geomNodeWriter = new RS3NodeWriter(project);
					geomNodeWriter.SaveGeometryNodes(GetGeomFileLocation(tempLoc));
					// Without an FE mesh node, the mesh file beside tempLoc is deleted instead of
					// written, so an old mesh is not paired with the new model.
					if (project.RS3ModelGraph.FEMeshNode == null)
					{
						File.Delete(GetMeshFileLocation(tempLoc));
					}
					else
					{
						string l;
						l = GetMeshFileLocation(tempLoc);
						((RS3NodeWriter)geomNodeWriter).SaveMeshNodes(l);
					}

					// Tunnel designs go to their own files and are written only when the library
					// has any.
					var toolerToolDataLibrary = project.TunnelDesignLibrary.Cast<ToolData>().ToList();
					if (toolerToolDataLibrary != null && toolerToolDataLibrary.Any())
						TunnelDesigner.TunnelIO.SaveDesign(toolerToolDataLibrary, tempLoc);

					// The in-memory version is set to 4.0, matching the RS3_FILE_VERSION metadata
					// written by SaveNonGeometricData.
					project.file_saved_version = 4.0;

					// The compute-valid flag is written only for an in-place save.
					if (project.Location == newLoc)
						Persister.SaveComputeFileValidFlag(Path.ChangeExtension(project.Location, "rs3compute"), project.IsComputeFileValid);
					success = true;
				}
			}
			return success;
		}
		/// <summary>
		/// Writes the solver input file next to loc with the rs3compute extension. The project must
		/// pass IsProjectValidForCompute, and its support elements must rebuild. Exceptions are
		/// caught and their message is returned in warnings. A read-only target returns false with
		/// warnings still null.
		/// </summary>
		public static bool SaveComputeFile(RS3Project project, string loc, out string warnings)
		{
			bool success = false;
			warnings = null;



			string errorMessage;

			try
			{
				if (!project.IsProjectValidForCompute(out errorMessage))
				{
					// warnings is null here, so += leaves just the validation message.
					warnings += errorMessage;
					return false;
				}

				// All supports are flagged for regeneration and rebuilt before writing, so the
				// compute file reflects the current mesh.
				project.GetFEMesh.SupportElements.SetRegenAllSupports();
				if (!project.GetFEMesh.SupportElements.ConstructSupportElements(out string consElemLog))
				{
					warnings = consElemLog;
					return false;
				}

				string newComputeFileLocation = Path.ChangeExtension(loc, "rs3compute");

				using (FileStream fs = File.Create(newComputeFileLocation))
				{
					fs.Close();
					if ((File.GetAttributes(newComputeFileLocation) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
					{
						// Interpret nodes and cached results are invalidated before writing, so
						// results from the old compute file are no longer shown as current.
						project.RS3ModelGraph.invalidateInterpretNodes();
						project.CachedResults.clearResults();
						project.CachedResults.invalidate_results_files();
						project.CheckResultsAvailability();
						var computeFileWriterResult = ComputeFileWriter.SaveComputeFile(newComputeFileLocation, project);

						if (!computeFileWriterResult.Success)
						{
							throw new ComputeFileWritingException(computeFileWriterResult.ErrorMessage);
						}
						else
						{
							if (!string.IsNullOrEmpty(computeFileWriterResult.WarningMessage))
							{
								warnings = computeFileWriterResult.WarningMessage;
							}
						}

						// The CRC and the valid flag are written only after a successful write.
						// The flag is set both on the project and in the file next to the compute
						// file.
						RFC.IOCore.Persister.SaveComputeFileCRC(newComputeFileLocation);
						project.IsComputeFileValid = true;
						Persister.SaveComputeFileValidFlag(newComputeFileLocation, true);
						success = true;
					}
				}
			}
			catch (Exception e)
			{
				success = false;
				warnings = e.Message;
			}
			return success;
		}
		/// <summary>
		/// Writes the version metadata and then every non-geometric section in a fixed order. It
		/// returns the same xProject element it was given. The element names used here are the ones
		/// ReadNonGeometricData looks up, so renaming one breaks reading.
		/// </summary>
		public static XObjectElement SaveNonGeometricData(
			RFC.XDocumentWithMetadata xDoc,
			RFC.XObjectElement xProject,
			RS3Project project)
		{
			// The save time is taken once. It is stored on the project and written to the file as
			// a file time.
			project.LastFileSaveTime = DateTime.Now;
			xDoc.addVersionMetadata("RS3_FILE_VERSION",
				4.0,
				"F3");

			xDoc.addVersionMetadata("RFC_CAD_MODEL_VERSION_LABEL",
				3.0,
				"F3");

			xDoc.addVersionMetadata("MESH_SETTINGS_VERSION_LABEL",
				1.001,
				"F3");

			xDoc.addVersionMetadata("MESH_REFINEMENT_VERSION_LABEL",
				1.001,
				"F3");


			xProject.Add(new RFC.XObjectElement("StageCount", typeof(int), project.Stages.Count));

			xProject.Add(new RFC.XObjectElement("LastSaveTime", typeof(long), project.LastFileSaveTime.ToFileTime()));
			xProject.Add(SaveStages(new RFC.XObjectElement("Stages", typeof(ReadOnlyObservableCollection<Stage>)),
				project.Stages, xDoc));
			xProject.Add(new RFC.XObjectElement("PropertyCount", typeof(int), project.PropertyLibrary.Count));
			xProject.Add(SavePropertyLibrary(new RFC.XObjectElement("PropertyLibrary", typeof(ReadOnlyCollection<PropertyData>)),
				project.PropertyLibrary, xDoc));

			xProject.Add(project.AnalysisSetting.toXML(
				new RFC.XObjectElement("AnalysisSettings", typeof(AnalysisSettings)), xDoc));

			xProject.Add(project.GWSetting.toXML(
				new RFC.XObjectElement("GWSettings", typeof(GroundwaterSettings)), xDoc));
			xProject.Add(project.DescriptionSetting.toXML(
				new RFC.XObjectElement("DescriptionSetting", typeof(RFC.DescriptionSettings)), xDoc));
			xProject.Add(project.SSRSetting.toXML(
				new RFC.XObjectElement("SSRSetting", typeof(SSRProperties)), xDoc));

			xProject.Add(project.DynamicSetting.toXML(
				new RFC.XObjectElement("DynamicSetting", typeof(DynamicProperties)), xDoc));

			xProject.Add(project.MeshSetting.toXML(
				new RFC.XObjectElement("MeshSettings", typeof(MeshSettings)), xDoc));

			xProject.Add(project.FldStress.toXML(
				new RFC.XObjectElement("FieldStress", typeof(FieldStress)), xDoc));

			xProject.Add(project.SeismicLoad.toXML(
				new RFC.XObjectElement("SeismicLoad", typeof(RS3SeismicLoading)), xDoc));

			xProject.Add(project.RS3ModelGraph.BoreholeContainer.BoreholeSettings.toXML(
				new RFC.XObjectElement("BoreholeSettings", typeof(BoreholeSettings)), xDoc));

			xProject.Add(project.PropertyFunctions.toXML(new RFC.XObjectElement("functionLibrary",
				typeof(FunctionLibrary)), xDoc));

			xProject.Add(RFC.IOCore.Persister.SaveGroupInformation(new RFC.XObjectElement("GroupDefinitions", typeof(ObservableCollection<GroupModel>)), project, xDoc));

			//Write user defined geosynthetic filepaths
			xProject.Add(new RFC.XObjectElement("NumUserDefinedLibraries", typeof(int), project.ProjectUserDefinedGeosyntheticFiles.Count));
			for (int i = 0; i < project.ProjectUserDefinedGeosyntheticFiles.Count; i++)
			{
				xProject.Add(new RFC.XObjectElement($"UserDefGeoFile{i}", typeof(string), project.ProjectUserDefinedGeosyntheticFiles[i]));
			}
			return xProject;
		}

		/// <summary>
		/// Stages are added to the project in file order. Each starts as a blank RS3Stage that
		/// fromXML fills.
		/// </summary>
		protected static void ReadStages(RFC.XObjectElement xStages, RS3Project project, XDocumentWithMetadata xDoc)
		{
			foreach (var xStage in xStages.ObjectElements())
			{
				Stage s = new RS3Stage("", "");
				s.fromXML(xStage, xDoc);
				project.addStage(s);
			}
		}

		/// <summary>
		/// Reads the library in two passes over the same elements. The first builds every kind
		/// except lining and pile properties. The second builds only those, so they are added after
		/// all others. ValueType may be a display label or a full type name, and both are accepted.
		/// TunnelDesign entries and unknown labels are skipped.
		/// </summary>
		protected static void ReadPropertyLibrary(RFC.XObjectElement xPropertyLibrary, RS3Project project, XDocumentWithMetadata xDoc)
		{
			foreach (var xProp in xPropertyLibrary.ObjectElements())
			{
				PropertyData prop = null;
				switch (xProp.ValueType)
				{
					case "Material Property":
					// Unit defaults are applied before fromXML, so fields missing from the file
					// keep this project's defaults.
					case "RS3.MaterialData": prop = new MaterialData(project);
						(prop as MaterialData).restoreDefaults(project.AnalysisSetting.Units);
						(prop as MaterialData).UseDynamic = project.DynamicSetting.is_dynamic_on;
						break;
					case "Liner Layer Property":
					case "RS3.LinerLayerData": prop = new LinerLayerData(project); (prop as LinerLayerData).restoreDefaults(project.AnalysisSetting.Units); break;
					case "Displacement Property":
					case "RS3.DisplacementData":
					case "RS3.DisplacementConditions":
						prop = new DisplacementData(project); break;
					case "Load Property":
					case "RS3.LoadConditions":
						prop = new RS3LoadConditions(project); (prop as RS3LoadConditions).restoreDefaults(project.AnalysisSetting.Units); break;
					case "Bolt Property":
					case "RS3.BoltData":
						prop = new RS3BoltData(project); (prop as RS3BoltData).restoreDefaults(project.AnalysisSetting.Units); break;
					case "Liner Interface Property":
					case "Interface Property":
					case "RS3.InterfaceData":
						prop = new InterfaceData(project, "Joint"); (prop as InterfaceData).restoreDefaults(project.AnalysisSetting.Units);
						break;
					case "Beam Property":
					case "RS3.BeamData":
						prop = new BeamData(project); (prop as BeamData).restoreDefaults(project.AnalysisSetting.Units); break;
					case "Water Surface":
					case "RFC.WaterSurfaceData":
						prop = new WaterSurfaceData();
						break;
					case "Water Surface By Location":
					case "RFC.WaterSurfaceByLocationData":
					case "Water Table Surface By Location":
						prop = new WaterSurfaceByLocationData();
						break;
					case "PWP Interpolation Surface":
					case "RFC.PWPInterpolationSurfaceData":
						prop = new PWPInterpolationSurfaceData();
						break;
					case "PWP Point Set":
					case "RFC.PWPPointSetData":
						prop = new PWPPointSetData();
						break;
					case "Discharge Section":
					case "RFC.DischargeSectionData":
						prop = new DischargeSectionData();
						break;
					case "Borehole Property":
					case "RFC.BoreholeData":
						prop = new BoreholeData(); break;

					case "GWBC Property":
					case "RS3.GWBCData":
						prop = new GWBCData(project); break;
					case "Dynamic BC Property":
					case "RS3.DynamicBCData":
						prop = new DynamicBCData(project); break;
					case "Dynamic Load Property":
					case "RS3.DynamicLoadData":
						prop = new DynamicLoadData(project); break;
					case "Wick Drain Property":
					case "RS3.WickDrainAppProperties":
						prop = new WickDrainAppProperties(project); break;
					case "MeshRefinementParameters":
						prop = new MeshRefinementSettings(meshSize: -1.0, meshRatio: 2.0, distributionMethod: MeshRefinementSettings.DistributionType.PERCENT, percent: -1.0, metricType: MeshRefinementSettings.MetricType.MAXIMUM); break;
					case "Anisotropic Surface":
						prop = new AnisotropicSurfaceData(project); break;
					case "Anisotropic Surface By Location":
						prop = new AnisotropicSurfaceByLocationData(project); break;
					case "Liner BC Property":
						prop = new LinerBCData(project); break;
					case "Single Section Data":
						prop = new SingleSectionData(); break;
					case "TunnelDesign":
						continue;
				}
				// Kinds not matched in this pass leave prop null and are added in the second pass
				// or not at all.
				if (prop != null)
				{
					prop.fromXML(xProp, xDoc);
					project.AddPropertyData(prop);
				}
			}

			// Every label handled in the first pass only breaks here. Those elements leave prop
			// null and are not added twice.
			foreach (var xProp in xPropertyLibrary.ObjectElements())
			{
				PropertyData prop = null;
				switch (xProp.ValueType)
				{
					case "Liner Property":
					case "Lining Property":
					case "RS3.LinerData":
					case "RS3.LiningData":
						prop = new LiningData(project);
						break;

					case "Pile and Forepole Property":
					case "RS3.PFPData":
						prop = new PFPData(project);
						break;

					case "TunnelDesign":
						continue;
					case "Material Property":
					case "RS3.MaterialData":
					case "Liner Layer Property":
					case "RS3.LinerLayerData":
					case "Displacement Property":
					case "RS3.DisplacementData":
					case "RS3.DisplacementConditions":
					case "Load Property":
					case "RS3.LoadConditions":
					case "Bolt Property":
					case "RS3.BoltData":
					case "Liner Interface Property":
					case "Interface Property":
					case "RS3.InterfaceData":
					case "Beam Property":
					case "RS3.BeamData":
					case "Water Surface":
					case "RFC.WaterSurfaceData":
					case "Water Surface By Location":
					case "Water Table Surface By Location":
					case "RFC.WaterSurfaceByLocationData":
					case "PWP Interpolation Surface":
					case "RFC.PWPInterpolationSurfaceData":
					case "Borehole Property":
					case "RFC.BoreholeData":
					case "Discharge Section":
					case "RFC.DischargeSectionData":
					case "PWP Point Set":
					case "RFC.PWPPointSetData":
					case "GWBC Property":
					case "RS3.GWBCData":
					case "Dynamic BC Property":
					case "RS3.DynamicBCData":
					case "Dynamic Load Property":
					case "RS3.DynamicLoadData":
					case "Wick Drain Property":
					case "RS3.WickDrainAppProperties":
					case "MeshRefinementParameters":
						break;
				}
				if (prop != null)
				{
					prop.fromXML(xProp, xDoc);
					project.AddPropertyData(prop);
				}
			}
		}
		/// <summary>
		/// Each stage is written as a "Stage" element tagged with its runtime type, in collection
		/// order.
		/// </summary>
		protected static RFC.XObjectElement SaveStages(
			RFC.XObjectElement xStages,
			IReadOnlyObservableCollection<Stage> stages,
			XDocumentWithMetadata xDoc)
		{
			foreach (Stage s in stages)
			{
				xStages.Add(s.toXML(
					new RFC.XObjectElement("Stage", s.GetType()), xDoc));
			}
			return xStages;
		}


		/// <summary>
		/// ValueType is the property's FileLabel, or its full type name when the label is empty.
		/// For example, an unlabelled MaterialData gives "RS3.MaterialData", which
		/// ReadPropertyLibrary also accepts. TunnelDesign entries are skipped here because tunnel
		/// designs are saved separately.
		/// </summary>
		protected static RFC.XObjectElement SavePropertyLibrary(RFC.XObjectElement xPropertyLibrary,
			ReadOnlyCollection<PropertyData> propertyLibrary,
			XDocumentWithMetadata xDoc)
		{
			foreach (var prop in propertyLibrary)
			{
				var xProp = new RFC.XObjectElement("PropertyData", prop.GetType());

				// handle legacy geometry data
				if (prop.FileLabel == "")
				{
					xProp.ValueType = prop.GetType().ToString();
				}
				else
				{
					if (prop.FileLabel == "TunnelDesign") continue;
					xProp.ValueType = prop.FileLabel;
				}


				xPropertyLibrary.Add(prop.toXML(xProp, xDoc));
			}
			return xPropertyLibrary;
		}

		/// <summary>
		/// Changes only the extension. For example, D:\p\a.xml gives D:\p\a.rs3dgeom.
		/// </summary>
		public static string GetGeomFileLocation(string projectFileLocation)
		{
			return Path.ChangeExtension(projectFileLocation, "rs3dgeom");
		}

		/// <summary>
		/// Called by the legacy open with the fallback flag set. The path returned always carries
		/// the rs3dgeom extension.
		/// </summary>
		public static string GetGeomFileLocation(string projectFileLocation, bool fallback_to_rs3)
		{
			string geom_file_loc = Path.ChangeExtension(projectFileLocation, "rs3dgeom");
			if (fallback_to_rs3 && !File.Exists(geom_file_loc))
			{// support opening of RS3 geometry for an RS3 file
				geom_file_loc = Path.ChangeExtension(projectFileLocation, "rs3dgeom");
				if (!File.Exists(geom_file_loc))
				{
					geom_file_loc = Path.ChangeExtension(projectFileLocation, "rs3dgeom");
				}
			}
			return geom_file_loc;
		}

		/// <summary>
		/// Returns the project path with its extension changed to rs3dmesh, alongside the geometry
		/// file.
		/// </summary>
		public static string GetMeshFileLocation(string projectFileLocation)
		{
			return Path.ChangeExtension(projectFileLocation, "rs3dmesh");
		}

		/// <summary>
		/// Returns the project path with its extension changed to rs3display, in the same folder.
		/// </summary>
		public static string GetDisplayOptionsFileLocation(string projectFileLocation)
		{
			return Path.ChangeExtension(projectFileLocation, "rs3display");
		}
	}
}
