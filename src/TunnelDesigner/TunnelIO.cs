using System.Collections.Generic;
using System.IO;
using RS3;
using Tooler;

namespace TunnelDesigner
{
    /// <summary>
    /// Reads and writes a project's tunnel designs: a property file (the designs) and an entity file
    /// beside a base file name.
    /// </summary>
    public static class TunnelIO
    {
        /// <summary>
        /// The extension of the tunnel design property file.
        /// </summary>
        public const string PROP_EXTENSION = "rs3prop_tunnel";

        /// <summary>
        /// The extension of the tunnel entity file.
        /// </summary>
        public const string ENT_EXTENSION = "rs3_ents_tunnel";

        /// <summary>
        /// The property file of the base file.
        /// </summary>
        public static string GetTunnelPropFileLocation(string baseFile)
        {
            return Path.ChangeExtension(baseFile, PROP_EXTENSION);
        }

        /// <summary>
        /// The entity file of the base file.
        /// </summary>
        public static string GetTunnelEntFileLocation(string baseFile)
        {
            return Path.ChangeExtension(baseFile, ENT_EXTENSION);
        }

        /// <summary>
        /// Writes the designs into the property file of <paramref name="baseFile"/>.
        /// </summary>
        public static void SaveDesign(List<ToolData> designs, string baseFile)
        {
            ToolDataFile.Save(designs, GetTunnelPropFileLocation(baseFile));
        }

        /// <summary>
        /// Replaces the project's tunnel designs with those of the property file (none when it is
        /// empty or missing; an empty name with <paramref name="projectFile"/> set means the property
        /// file beside the project file).
        /// </summary>
        public static void LoadDesignsIntoProject(RS3Project project, string projectFile, string entityFile, string propertyFile)
        {
            if (string.IsNullOrEmpty(propertyFile) && !string.IsNullOrEmpty(projectFile))
                propertyFile = GetTunnelPropFileLocation(projectFile);
            project.TunnelDesignLibrary.Clear();
            foreach (ToolData design in ToolDataFile.Load(propertyFile))
                project.TunnelDesignLibrary.Add(design);
        }
    }
}
