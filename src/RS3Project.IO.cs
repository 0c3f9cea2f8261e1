using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DFN3DModel;
using RFC;
using Tooler;

namespace RS3
{
    /// <summary>
    /// The project's file bookkeeping: where it is saved, the file version it was read from, the
    /// libraries kept beside the property library, and the compute-file state.
    /// </summary>
    public partial class RS3Project
    {
        /// <summary>
        /// The project file's path (the same as <see cref="FileName"/>).
        /// </summary>
        public string Location
        {
            get => FileName;
            set => FileName = value;
        }

        /// <summary>
        /// The file version the project was read from (the current version for a new project).
        /// </summary>
        public double file_saved_version { get; set; } = 4.0;

        /// <summary>
        /// Whether the compute file beside the project matches the model.
        /// </summary>
        public bool IsComputeFileValid { get; set; }

        /// <summary>
        /// Whether result files of the project's compute file were found (see <see cref="CheckResultsAvailability"/>).
        /// </summary>
        public bool HasResults { get; private set; }

        /// <summary>
        /// The tunnel designs of the project.
        /// </summary>
        public ObservableCollection<ToolData> TunnelDesignLibrary { get; } = new ObservableCollection<ToolData>();

        /// <summary>
        /// The DFN designs of the project: its fracture sets.
        /// </summary>
        public ObservableCollection<DFNSetModel> DFNLibrary { get; } = new ObservableCollection<DFNSetModel>();

        /// <summary>
        /// Adds the fracture set to the DFN library; false when the library already holds it.
        /// </summary>
        public bool AddToolData(DFNSetModel data)
        {
            if (DFNLibrary.Contains(data))
                return false;
            DFNLibrary.Add(data);
            return true;
        }

        /// <summary>
        /// Removes the fracture set from the DFN library; false when the library does not hold it.
        /// </summary>
        public bool RemoveToolData(DFNSetModel data)
        {
            return DFNLibrary.Remove(data);
        }

        /// <summary>
        /// Temporary files made while the project was read, to delete when it closes.
        /// </summary>
        public IList<string> TempFiles { get; } = new List<string>();

        /// <summary>
        /// Raised after the project has been read from a file.
        /// </summary>
        public event EventHandler Loaded;

        /// <summary>
        /// Finishes reading a project: the graph's nodes refer to the read property library and stages,
        /// which is checked here, and the listeners are told. Problems are appended to <paramref name="log"/>.
        /// </summary>
        public void notifyAfterLoad(ref string log)
        {
            var missing = new List<string>();
            if (RS3ModelGraph != null)
            {
                foreach (GeometryNode node in RS3ModelGraph.getModelLeaves())
                    foreach (Stage stage in Stages)
                        if (node.AppliedProperties[stage] is PropertyData p && !PropertyLibrary.Contains(p))
                            missing.Add(node.Name);
            }
            if (missing.Count > 0)
            {
                string message = "These volumes refer to properties that are not in the property library: " + string.Join(", ", missing.Distinct());
                log = string.IsNullOrEmpty(log) ? message : log + Environment.NewLine + message;
            }
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Whether a compute file can be written: the model must be meshed and have a stage. False, with
        /// the reason in <paramref name="error"/>, if not.
        /// </summary>
        public bool IsProjectValidForCompute(out string error)
        {
            error = null;
            if (Stages.Count == 0)
            {
                error = "The project has no stage.";
                return false;
            }
            if (!HasFEMesh)
            {
                error = "The model must be meshed before the compute file can be written.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks for result files of the project's compute file (in its results folder) and sets
        /// <see cref="HasResults"/>.
        /// </summary>
        public void CheckResultsAvailability()
        {
            HasResults = false;
            if (string.IsNullOrEmpty(Location))
                return;
            string folder = Results.getResultsFolderName(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Location)), Path.GetFileNameWithoutExtension(Location)));
            HasResults = Directory.Exists(folder) && Directory.EnumerateFiles(folder, "*." + PersisterConstants.RS3_RESULTS_EXTENSION).Any();
        }
    }
}
