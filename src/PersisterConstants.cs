using System;


namespace RS3
{
    /// <summary>
    /// Persistence constants shared by the model, geometry, display and results readers; inherits
    /// the common set from RFC.RFCPersisterConstants, so names here must not clash with the base
    /// class.
    /// </summary>
    public class PersisterConstants : RFC.RFCPersisterConstants
    {
        #region Version handling
        // Label in the tooler file that indicates the persister file version.
        public const string RS3_ASSEMBLY_VERSION_LABEL = "RS3_ASSEMBLY_VERSION";
        public const string RS3_FILE_VERSION_LABEL = "RS3_FILE_VERSION";

        /// <summary>
        /// Readers compare a file's stored version against these values, so raising this changes
        /// which older-format branches run on load.
        /// </summary>
        public const double RS3_FILE_VERSION = 4.0; // RS3 dev version 4.0 uses file version 4.0
        /// <summary>
        /// Files whose version is below 3.0 keep materials under &lt;data_list&gt;; 3.0 and later
        /// embed them in &lt;data&gt;.
        /// </summary>
        public const double NEW_MATERIAL_DATA_VERSION_TAG = 3.0; // Version 3.0 is when materials data transitioned to being embedded in the <data> node rather than the <data_list> node
        #endregion

        /// <summary>
        /// The archive and the obsolete zip constants share the same "rs3v3" value, so code still
        /// using either name reads and writes identical files.
        /// </summary>
        public const string RS3_3_ARCHIVE_EXTENSION = "rs3v3";
        [Obsolete]
        public const string RS3_3_ZIP_EXTENSION = "rs3v3"; // use RS3_3_ARCHIVE_EXTENSION instead, as support for zip files is deprecated
        /// <summary>
        /// Kept so files saved in older formats can still be recognised by extension.
        /// </summary>
        public const string RS3_2_ZIP_EXTENSION = "rs3v2"; // Obsolete with version 4
        public const string RS3_2_PROJECT_EXTENSION = "rs3dmodel"; // Obsolete with version 4
        public const string RS3_3_PROJECT_EXTENSION = "rs3v3model";
        public const string RS3_GEOM_EXTENSION = "rs3dgeom"; // Obsolete with respect to version 4, where base geom data has been moved to the model file.

        // Label in the tooler file that indicates the Geometry Node version.
        public const string RS3_GEOMETRY_NODE_VERSION_LABEL = "RS3_GEOMETRY_NODE_VERSION_LABEL";
        // Content including the Geometry Node version changes with build releases.
        public const double RS3_GEOMETRY_NODE_VERSION = 1.004; // RS3 dev version 4.0 uses geom node version 1.004
        // Version tag denoting files saved after wellbore discharge velocity node addition (RS3 build 4.0.1.207 March 27 2018)
        public const double RS3_GEOMETRY_NODE_DISCHARGEVELOCITY_VERSION_TAG = 1.001;
        // Version tag denoting files saved after embedded line quey addition (RS3 build 4.0.1.400 June 6 2018)
        public const double RS3_GEOMETRY_NODE_EMBEDDEDLINEQUEY_VERSION_TAG = 1.002;

        // Label used to determine the display options file version
        public const string RS3_DISPLAY_FILE_VERSION_LABEL = "RS3_DISPLAY_FILE_VERSION";

        /// <summary>
        /// Display, geometry node, results and boundary condition versions are tracked separately
        /// from the file version, so each can change without bumping the others.
        /// </summary>
        public const double RS3_DISPLAY_FILE_VERSION = 2.007; // RS3 dev version 4.0

        // Required for Eyeshot
        public const string RS3_DISPLAY_OPTIONS = "rs3display";

        // Mesh version doesn't set version label, but needs to be here since we are now ignoring ".rs3dmesh" files
        public const string RS3_MESH_EXTENSION = "rs3dmesh";

        /// <summary>
        /// Values are extensions without a leading dot, unlike the engine log names below, which
        /// are full file names.
        /// </summary>
        public const string RS3_COMPUTE_EXTENSION = "rs3compute"; // Test stage

		public const string RS3_COMPUTE_FREQ_EXTENSION = "rs3computefreq"; // Frequency version of computation file

        #region Version information
        // Label in the tooler file that indicates results file version.
        public const string RALTEVIO_RS3RESULT_VERSION_LABEL = "RS3_RESULT_VERSION";
        // Content including the RalteVioRS3resultVersion string changes with build releases
        public const double RALTEVIO_RS3RESULT_VERSION = 2.008; // RS3 dev version 4.0 uses results version 2.008
        #endregion
        public const string RS3_RESULTS_EXTENSION = "rs3results";
        public const string RS3_DYNAMIC_RESULTS_EXTENSION = "rs3_dynamic_results";

        /// <summary>
        /// Recovery read and write logs use separate files.
        /// </summary>
        public const string RS3_ENGINE_RECOVERY_WRITE_LOG_FILE = "r-write.log";

        public const string RS3_ENGINE_RECOVERY_READ_LOG_FILE = "r-read.log";

        public const string RS3_ENGINE_LOG_FILE = "engine.log";
        public const string RS3_ENGINE_CRC_FILE = "engine.crc";
        public const string RS3_ENGINE_ERR_FILE = "engine.err";

        // Label in the tooler file that indicates the boundary condition propagation version.
        public const string RS3_BC_PROPAGATION_VERSION_LABEL = "rs3_bc_propagation";
        // Content including the RS3_BC_PROPAGATION_VERSION string changes with build releases
        public const double RS3_BC_PROPAGATION_VERSION = 1.0;
    }
}
