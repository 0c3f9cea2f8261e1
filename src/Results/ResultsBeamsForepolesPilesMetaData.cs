using System.Collections.Generic;
using RFC;

namespace RS3
{
    /// <summary>
    /// The metadata of beam, forepole and pile results: their data types with names, units and
    /// icons, and the results file names.
    /// </summary>
    public class ResultsBeamsForepolesPilesMetaData
    {
        /// <summary>
        /// The predefined beam, forepole and pile data types; s and t are the element's two cross
        /// section axes.
        /// </summary>
        public enum BFP_DATA_TYPES
        {
            X_DISP,
            Y_DISP,
            Z_DISP,
            DISPLACEMENT_TOTAL,
            AXIAL_FORCE,
            SHEAR_FORCE_S,
            SHEAR_FORCE_T,
            TORQUE,
            MOMENT_S,
            MOMENT_T,
            AXIAL_STRESS,
            BENDING_STRESS_S,
            BENDING_STRESS_T,
            MAX_STRESS,
            MIN_STRESS,
            SLIP,
            SKIN_FRICTION,
            TOTAL_DATA_TYPES,
        }

        public ResultsBeamsForepolesPilesMetaData(ResultsCache cache)
        {
            CachedResults = cache;
        }

        /// <summary>
        /// The results cache the metadata belongs to.
        /// </summary>
        public ResultsCache CachedResults { get; private set; }

        /// <summary>
        /// The display name of a predefined data type; null for TOTAL_DATA_TYPES or any other value.
        /// </summary>
        public static string predefinedBFPDataTypeToName(BFP_DATA_TYPES dataType)
        {
            switch (dataType)
            {
                case BFP_DATA_TYPES.X_DISP: return "X Displacement";
                case BFP_DATA_TYPES.Y_DISP: return "Y Displacement";
                case BFP_DATA_TYPES.Z_DISP: return "Z Displacement";
                case BFP_DATA_TYPES.DISPLACEMENT_TOTAL: return "Total Displacement";
                case BFP_DATA_TYPES.AXIAL_FORCE: return "Axial Force";
                case BFP_DATA_TYPES.SHEAR_FORCE_S: return "Shear Force s";
                case BFP_DATA_TYPES.SHEAR_FORCE_T: return "Shear Force t";
                case BFP_DATA_TYPES.TORQUE: return "Torque";
                case BFP_DATA_TYPES.MOMENT_S: return "Moment s";
                case BFP_DATA_TYPES.MOMENT_T: return "Moment t";
                case BFP_DATA_TYPES.AXIAL_STRESS: return "Axial Stress";
                case BFP_DATA_TYPES.BENDING_STRESS_S: return "Bending Stress s";
                case BFP_DATA_TYPES.BENDING_STRESS_T: return "Bending Stress t";
                case BFP_DATA_TYPES.MAX_STRESS: return "Maximum Stress";
                case BFP_DATA_TYPES.MIN_STRESS: return "Minimum Stress";
                case BFP_DATA_TYPES.SLIP: return "Slip";
                case BFP_DATA_TYPES.SKIN_FRICTION: return "Skin Friction";
                default: return null;
            }
        }

        /// <summary>
        /// The units of a data type in the project's unit system; "" for any other value. A non-empty
        /// label is put in brackets when asked.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.MIN)
        {
            string unitsText = "";
            switch ((BFP_DATA_TYPES)dataType)
            {
                case BFP_DATA_TYPES.X_DISP:
                case BFP_DATA_TYPES.Y_DISP:
                case BFP_DATA_TYPES.Z_DISP:
                case BFP_DATA_TYPES.DISPLACEMENT_TOTAL:
                case BFP_DATA_TYPES.SLIP:
                    unitsText = units.length(label_length);
                    break;
                case BFP_DATA_TYPES.AXIAL_FORCE:
                case BFP_DATA_TYPES.SHEAR_FORCE_S:
                case BFP_DATA_TYPES.SHEAR_FORCE_T:
                case BFP_DATA_TYPES.SKIN_FRICTION:
                    unitsText = units.force(label_length);
                    break;
                case BFP_DATA_TYPES.TORQUE:
                case BFP_DATA_TYPES.MOMENT_S:
                case BFP_DATA_TYPES.MOMENT_T:
                    unitsText = units.moment(label_length);
                    break;
                case BFP_DATA_TYPES.AXIAL_STRESS:
                case BFP_DATA_TYPES.BENDING_STRESS_S:
                case BFP_DATA_TYPES.BENDING_STRESS_T:
                case BFP_DATA_TYPES.MAX_STRESS:
                case BFP_DATA_TYPES.MIN_STRESS:
                    unitsText = units.stress(label_length);
                    break;
            }
            if (include_brackets && unitsText != "")
                unitsText = "[" + unitsText + "]";
            return unitsText;
        }

        /// <summary>
        /// The icon of a data type: displacements use the solids' displacement icons, the others the
        /// beam and pile material icon.
        /// </summary>
        public static string predefinedDataTypeToIcon(ulong dataType)
        {
            string icon = "/RS3/Icons/results/";
            switch ((BFP_DATA_TYPES)dataType)
            {
                case BFP_DATA_TYPES.X_DISP: icon += "dt_ux.ico"; break;
                case BFP_DATA_TYPES.Y_DISP: icon += "dt_uy.ico"; break;
                case BFP_DATA_TYPES.Z_DISP: icon += "dt_uz.ico"; break;
                case BFP_DATA_TYPES.DISPLACEMENT_TOTAL:
                case BFP_DATA_TYPES.SLIP:
                    icon += "dt_ut.ico";
                    break;
                default: icon += "results_material_beams_forepoles_piles.ico"; break;
            }
            return icon;
        }

        /// <summary>
        /// The beam, forepole and pile results file of a stage or strength reduction factor: "beams-"
        /// and the stage text in the results folder.
        /// </summary>
        public static string getResultsBeamsFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.BEAMS] + "-" +
                   Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }
    }
}
