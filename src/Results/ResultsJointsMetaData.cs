using System.Collections.Generic;
using RFC;

namespace RS3
{
    /// <summary>
    /// The metadata of joint (interface) results: their data types with names, units and icons,
    /// and the results file names.
    /// </summary>
    public class ResultsJointsMetaData
    {
        /// <summary>
        /// The joint data types. The displacements are per mesh node; from SHEAR_DISPLACEMENT on they
        /// are per node of a joint layer: three read from the joints file, then the normal and shear
        /// separations computed from the two sides' displacements.
        /// </summary>
        public enum JOINT_DATA_TYPES
        {
            DISPLACEMENT_X,
            DISPLACEMENT_Y,
            DISPLACEMENT_Z,
            SHEAR_DISPLACEMENT,
            NORMAL_STRESS,
            SHEAR_STRESS,
            NORMAL_SEPARATION,
            SHEAR_SEPARATION,
        }

        public ResultsJointsMetaData(ResultsCache cache)
        {
            CachedResults = cache;
        }

        /// <summary>
        /// The results cache the metadata belongs to.
        /// </summary>
        public ResultsCache CachedResults { get; private set; }

        /// <summary>
        /// The display name of a joint data type; null for any other value.
        /// </summary>
        public static string predefinedJointDataTypeToName(JOINT_DATA_TYPES dataType)
        {
            switch (dataType)
            {
                case JOINT_DATA_TYPES.DISPLACEMENT_X: return "X Displacement";
                case JOINT_DATA_TYPES.DISPLACEMENT_Y: return "Y Displacement";
                case JOINT_DATA_TYPES.DISPLACEMENT_Z: return "Z Displacement";
                case JOINT_DATA_TYPES.SHEAR_DISPLACEMENT: return "Shear Displacement";
                case JOINT_DATA_TYPES.NORMAL_STRESS: return "Normal Stress";
                case JOINT_DATA_TYPES.SHEAR_STRESS: return "Shear Stress";
                case JOINT_DATA_TYPES.NORMAL_SEPARATION: return "Normal Separation";
                case JOINT_DATA_TYPES.SHEAR_SEPARATION: return "Shear Separation";
                default: return null;
            }
        }

        /// <summary>
        /// The units of a joint data type in the project's unit system; "" for any other value. A
        /// non-empty label is put in brackets when asked.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.MIN)
        {
            string unitsText = "";
            switch ((JOINT_DATA_TYPES)dataType)
            {
                case JOINT_DATA_TYPES.DISPLACEMENT_X:
                case JOINT_DATA_TYPES.DISPLACEMENT_Y:
                case JOINT_DATA_TYPES.DISPLACEMENT_Z:
                case JOINT_DATA_TYPES.SHEAR_DISPLACEMENT:
                case JOINT_DATA_TYPES.NORMAL_SEPARATION:
                case JOINT_DATA_TYPES.SHEAR_SEPARATION:
                    unitsText = units.length(label_length);
                    break;
                case JOINT_DATA_TYPES.NORMAL_STRESS:
                case JOINT_DATA_TYPES.SHEAR_STRESS:
                    unitsText = units.stress(label_length);
                    break;
            }
            if (include_brackets && unitsText != "")
                unitsText = "[" + unitsText + "]";
            return unitsText;
        }

        /// <summary>
        /// The icon of a joint data type: displacements use the solids' displacement icons, the
        /// others the interface material icon.
        /// </summary>
        public static string predefinedDataTypeToIcon(ulong dataType)
        {
            string icon = "/RS3/Icons/results/";
            switch ((JOINT_DATA_TYPES)dataType)
            {
                case JOINT_DATA_TYPES.DISPLACEMENT_X: icon += "dt_ux.ico"; break;
                case JOINT_DATA_TYPES.DISPLACEMENT_Y: icon += "dt_uy.ico"; break;
                case JOINT_DATA_TYPES.DISPLACEMENT_Z: icon += "dt_uz.ico"; break;
                case JOINT_DATA_TYPES.SHEAR_DISPLACEMENT:
                case JOINT_DATA_TYPES.NORMAL_SEPARATION:
                case JOINT_DATA_TYPES.SHEAR_SEPARATION:
                    icon += "dt_ut.ico";
                    break;
                default: icon += "results_material_interfaces.ico"; break;
            }
            return icon;
        }

        /// <summary>
        /// The joint results file of a stage or strength reduction factor: "joints-" and the stage
        /// text in the results folder.
        /// </summary>
        public static string getResultsJointsFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.JOINTS] + "-" +
                   Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }
    }
}
