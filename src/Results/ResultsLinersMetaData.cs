using System.Collections.Generic;
using RFC;

namespace RS3
{
    /// <summary>
    /// The metadata of liner results: their data types with names, units and icons, the results
    /// file names, and the global coordinate frame liner forces can be shown in.
    /// </summary>
    public class ResultsLinersMetaData
    {
        /// <summary>
        /// The predefined liner data types. Forces and moments are per the liner's local axes 1 and
        /// 2; stresses are at the liner's top and bottom faces.
        /// </summary>
        public enum LINER_DATA_TYPES
        {
            X_DISP,
            Y_DISP,
            Z_DISP,
            DISPLACEMENT_TOTAL,
            AXIAL_FORCE_1,
            AXIAL_FORCE_2,
            IN_PLANE_SHEAR_FORCE,
            SHEAR_FORCE_1,
            SHEAR_FORCE_2,
            BENDING_MOMENT_1,
            BENDING_MOMENT_2,
            TWISTING_MOMENT,
            STRESS_1_TOP,
            STRESS_3_TOP,
            STRESS_1_BOTTOM,
            STRESS_3_BOTTOM,
            VON_MISES_STRESS,
            TOTAL_DATA_TYPES,
        }

        /// <summary>
        /// The global X, Y, Z frame, the frame offered besides the user frames in the model.
        /// </summary>
        public class GlobalCoordinateFrameSource : ICoordinateFrameSource
        {
            public override string ToString() => "Global";
        }

        /// <summary>
        /// The one global coordinate frame.
        /// </summary>
        public static readonly ICoordinateFrameSource GLOBAL_COORDINATE_FRAME_SOURCE = new GlobalCoordinateFrameSource();

        public ResultsLinersMetaData(ResultsCache cache)
        {
            CachedResults = cache;
        }

        /// <summary>
        /// The results cache the metadata belongs to.
        /// </summary>
        public ResultsCache CachedResults { get; private set; }

        /// <summary>
        /// The display name of a predefined liner data type; null for TOTAL_DATA_TYPES or any other
        /// value.
        /// </summary>
        public static string predefinedLinerDataTypeToName(LINER_DATA_TYPES dataType)
        {
            switch (dataType)
            {
                case LINER_DATA_TYPES.X_DISP: return "X Displacement";
                case LINER_DATA_TYPES.Y_DISP: return "Y Displacement";
                case LINER_DATA_TYPES.Z_DISP: return "Z Displacement";
                case LINER_DATA_TYPES.DISPLACEMENT_TOTAL: return "Total Displacement";
                case LINER_DATA_TYPES.AXIAL_FORCE_1: return "Axial Force 1";
                case LINER_DATA_TYPES.AXIAL_FORCE_2: return "Axial Force 2";
                case LINER_DATA_TYPES.IN_PLANE_SHEAR_FORCE: return "In-Plane Shear Force";
                case LINER_DATA_TYPES.SHEAR_FORCE_1: return "Shear Force 1";
                case LINER_DATA_TYPES.SHEAR_FORCE_2: return "Shear Force 2";
                case LINER_DATA_TYPES.BENDING_MOMENT_1: return "Bending Moment 1";
                case LINER_DATA_TYPES.BENDING_MOMENT_2: return "Bending Moment 2";
                case LINER_DATA_TYPES.TWISTING_MOMENT: return "Twisting Moment";
                case LINER_DATA_TYPES.STRESS_1_TOP: return "Sigma 1 Top";
                case LINER_DATA_TYPES.STRESS_3_TOP: return "Sigma 3 Top";
                case LINER_DATA_TYPES.STRESS_1_BOTTOM: return "Sigma 1 Bottom";
                case LINER_DATA_TYPES.STRESS_3_BOTTOM: return "Sigma 3 Bottom";
                case LINER_DATA_TYPES.VON_MISES_STRESS: return "Von Mises Stress";
                default: return null;
            }
        }

        /// <summary>
        /// The units of a liner data type in the project's unit system; "" for any other value. A
        /// non-empty label is put in brackets when asked.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.MIN)
        {
            string unitsText = "";
            switch ((LINER_DATA_TYPES)dataType)
            {
                case LINER_DATA_TYPES.X_DISP:
                case LINER_DATA_TYPES.Y_DISP:
                case LINER_DATA_TYPES.Z_DISP:
                case LINER_DATA_TYPES.DISPLACEMENT_TOTAL:
                    unitsText = units.length(label_length);
                    break;
                case LINER_DATA_TYPES.AXIAL_FORCE_1:
                case LINER_DATA_TYPES.AXIAL_FORCE_2:
                case LINER_DATA_TYPES.IN_PLANE_SHEAR_FORCE:
                case LINER_DATA_TYPES.SHEAR_FORCE_1:
                case LINER_DATA_TYPES.SHEAR_FORCE_2:
                    unitsText = units.force(label_length);
                    break;
                case LINER_DATA_TYPES.BENDING_MOMENT_1:
                case LINER_DATA_TYPES.BENDING_MOMENT_2:
                case LINER_DATA_TYPES.TWISTING_MOMENT:
                    unitsText = units.moment(label_length);
                    break;
                case LINER_DATA_TYPES.STRESS_1_TOP:
                case LINER_DATA_TYPES.STRESS_3_TOP:
                case LINER_DATA_TYPES.STRESS_1_BOTTOM:
                case LINER_DATA_TYPES.STRESS_3_BOTTOM:
                case LINER_DATA_TYPES.VON_MISES_STRESS:
                    unitsText = units.stress(label_length);
                    break;
            }
            if (include_brackets && unitsText != "")
                unitsText = "[" + unitsText + "]";
            return unitsText;
        }

        /// <summary>
        /// The icon of a liner data type: displacements and stresses use the solids' icons, forces
        /// and moments the liner material icon.
        /// </summary>
        public static string predefinedDataTypeToIcon(ulong dataType)
        {
            string icon = "/RS3/Icons/results/";
            switch ((LINER_DATA_TYPES)dataType)
            {
                case LINER_DATA_TYPES.X_DISP: icon += "dt_ux.ico"; break;
                case LINER_DATA_TYPES.Y_DISP: icon += "dt_uy.ico"; break;
                case LINER_DATA_TYPES.Z_DISP: icon += "dt_uz.ico"; break;
                case LINER_DATA_TYPES.DISPLACEMENT_TOTAL: icon += "dt_ut.ico"; break;
                case LINER_DATA_TYPES.STRESS_1_TOP:
                case LINER_DATA_TYPES.STRESS_1_BOTTOM:
                    icon += "dt_sig1.ico";
                    break;
                case LINER_DATA_TYPES.STRESS_3_TOP:
                case LINER_DATA_TYPES.STRESS_3_BOTTOM:
                    icon += "dt_sig3.ico";
                    break;
                case LINER_DATA_TYPES.VON_MISES_STRESS: icon += "dt_vonmises.ico"; break;
                default: icon += "results_material_liners.ico"; break;
            }
            return icon;
        }

        /// <summary>
        /// The liner results file of a stage or strength reduction factor: "plates-" and the stage
        /// text in the results folder (liners are plate elements).
        /// </summary>
        public static string getResultsLinersFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.PLATES] + "-" +
                   Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }
    }
}
