using System.Collections.Generic;
using System.IO;
using System.Linq;
using RS3;
using Tooler;

namespace DFN3DModel
{
    /// <summary>
    /// Reads and writes a project's DFN designs: a tool-data file (the designs) and an entity file
    /// beside a base file name.
    /// </summary>
    public static class DFNIO
    {
        /// <summary>
        /// The extension of the DFN tool-data file.
        /// </summary>
        public const string DATA_EXTENSION = "rs3dfn_data";

        /// <summary>
        /// The extension of the DFN entity file.
        /// </summary>
        public const string ENT_EXTENSION = "rs3dfn_ents";

        /// <summary>
        /// The tool-data file of the base file.
        /// </summary>
        public static string GetDFNToolDataFileLocation(string baseFile)
        {
            return Path.ChangeExtension(baseFile, DATA_EXTENSION);
        }

        /// <summary>
        /// The entity file of the base file.
        /// </summary>
        public static string GetDFNEntityFileLocation(string baseFile)
        {
            return Path.ChangeExtension(baseFile, ENT_EXTENSION);
        }

        /// <summary>
        /// Writes the designs into the tool-data file of <paramref name="baseFile"/>.
        /// </summary>
        public static void SaveDFN(List<ToolData> designs, string baseFile)
        {
            foreach (DFNSetModel set in designs.OfType<DFNSetModel>())
                set.UpdateData();
            ToolDataFile.Save(designs, GetDFNToolDataFileLocation(baseFile));
        }

        /// <summary>
        /// Replaces the project's DFN designs with the fracture sets of the tool-data file (none when
        /// it is empty or missing).
        /// </summary>
        public static void LoadDFNIntoProject(RS3Project project, string projectFile, string entityFile, string dataFile)
        {
            if (string.IsNullOrEmpty(dataFile) && !string.IsNullOrEmpty(projectFile))
                dataFile = GetDFNToolDataFileLocation(projectFile);
            project.DFNLibrary.Clear();
            foreach (ToolData design in ToolDataFile.Load(dataFile))
                project.DFNLibrary.Add(new DFNSetModel(design));
        }
    }
}
