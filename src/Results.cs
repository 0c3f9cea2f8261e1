/*
 * Holds the results metadata and helper routines for a staged analysis. Each result material kind
 * (solids, liners, joints, bolts, springs, beams, dynamic) gets a name, an icon and per-data-type
 * names, units and icons, mostly by passing the call to a per-material metadata class. A fixed
 * table of short user-data labels is indexed by the UserDataSolidVars enum, and the static
 * constructor inverts that table into a lookup dictionary. Each variable is then sorted into
 * display categories, readable names, units, and the strength or stiffness models it belongs to.
 * Engine log files are scanned to tell whether stages finished or converged, and result file paths
 * are built under one results folder per base filename.
 */
using Alphaleonis.Win32.Security;
using Alphaleonis.Win32.Filesystem;
using RFC;
using System;
using System.Collections.Generic;
using System.ComponentModel;   // Have to reference System.ComponentModel.dll
using System.IO;
using System.Linq;

namespace RS3
{
    public static partial class Results
    {
        /// <summary>
        /// Seven display names in the same positional order as the Material enum, so (int)material
        /// indexes its own name; NUM_MATERIALS is 7 and has no entry, so indexing with it throws
        /// IndexOutOfRangeException. For JOINTS and DYNAMIC these texts are not the ones
        /// MaterialTypeToMaterialName returns or MaterialNameToMaterialType accepts ("Interfaces
        /// &amp; Joints", "Dynamics"), so a name taken from this array does not map back through
        /// that pair for those two materials.
        /// </summary>
        public static readonly string[] MATERIAL_NAMES = { "Solids", "Liners", "Joints", "Bolts", "Springs", "Beams & Piles", "Dynamic" };

        public static readonly int MAX_NUM_SOLID_USER_DATA_TYPES = 20;
        public static readonly int MAX_NUM_BOLT_USER_DATA_TYPES = 20;

        // MARK: User data

        public static readonly string[] USER_DATA_VAR_LABELS = { "s1", "s2", "s3", "mean", "dev", "sxx", "syy",
                "szz", "sxy", "syz", "sxz", "ts1", "ts2", "ts3", "tmean", "tsxx",
                "tsyy", "tszz", "yp", "dx", "dy", "dz", "dt", "sf", "uw", "x", "y",
                "z", "ppe", "ppt", "ph", "th", "disx", "disy", "disz", "dist", "ix",
                "iy", "iz", "it", "gmw", "permx", "permy", "permz", "por", "voidr",
                "k", "k1", "k2k1", "k3k1", "mv" ,"wcs" ,"wcr" ,"psi" ,"bpres",
                "fxa" ,"fxb" ,"fxc" ,"aep" ,"ga" ,"gn" ,"vga", "vgn" ,"vgm"  ,"pfa" ,"rfa" ,"pcoh" ,"rcoh",
                "tens" ,"rtens" ,"dila", "ussa" ,"aev" ,"comp" ,"pmb"  ,"rmb" ,"ps"  ,"rs" ,"dilp" ,"pq"   ,
                "rq"   ,"pk"   ,"rk"   ,"pa" ,"ra" ,"mi" ,"tensc"  ,"cssm"  ,"n" ,"gam",
                "kappa",  "ocr",   "pcs",  "lambda"  ,"ims",  "lk",  "sv",   "alfaf",  "minbm",  "kts",   "kaps" ,"r",
                "beta",    "rms",  "apres",    "mtc" ,"mcsl",  "h0p",  "chitc",  "nvol",   "hy", "psi0"   ,
                "alt",  "fbm",   "cfa", "hard", "pmr", "pt", "csm", "c",    "lc",   "e0p",    "xi" ,   "ysm"  ,
                "h0",   "ch",   "nb",   "a0p" ,"nd", "zmax",    "cz",  "a1",   "a2",    "b1" ,   "b2"    ,  "nax",
                "nay",  "naz",  "pcoh1",    "pcoh2", "rcoh1" ,   "rcoh2", "pfa1", "pfa2",   "rfa1", "rfa2",    "dila1" ,
                "dila2" ,"phir" ,   "jrc", "jcs", "dilr", "pb",    "rb",   "pc",   "rc",   "pd",   "rd" ,
                "wav",  "rwav", "pm",   "rm"  ,   "maxss", "rmaxss", "vsr" ,   "rvsr", "minss" ,"rminss",  "faf",  "fr"   ,  "fanc", "cvfa",
                "alfa" ,   "nccp", "e0",   "demax",  "k0" ,   "ocrs"  , "mu",   "a0",   "aplast",  "aelast" ,  "mpvs" ,
                "kswn" ,  "kswt",    "mssn",  "msst", "mss",  "sigma",    "yml",  "ymu" ,  "ryml", "rymu", "prl", "pru" , "pr" ,  "gl" ,  "gu" , "g" ,
                "ym13l",  "ym13u" ,"ym1l" , "ym1u" , "ym2l" , "ym2u" , "ym3l" , "ym3u" , "pr12l" ,"pr12u" ,"pr13l" , "pr13u", "pr23l" , "pr23u", "g12l"  ,"g12u" ,
                "g13l" ,   "g13u" , "g23l" , "g23u", "ed1xl", "ed1xu", "ed1yl", "ed1yu", "ed1zl" ,"ed1zu" ,"ed2xl"  ,"ed2xu" ,
                "ed2yl" ,  "ed2yu", "ed2zl", "ed2zu", "ed3xl", "ed3xu", "ed3yl", "ed3yu", "ed3zl", "ed3zu", "modu" ,"bulk" , "expn"  ,"expm" ,"atmp" , "fail" , "umod",
                "initel" , "initeu" ,"alphal" ,"alphau" ,"prefl" ,"prefu" ,"apl" ,"apu" ,"bpl" ,"bpu" ,"mpl", "mpu" , "gmaxl" ,"gmaxu" ,"gyl" ,"gyu" , "rpl" ,"rpu" , "grp" ,"presg" ,
                "mode" , "ming",  "g0" , "v" , "patm", "ivr" , "gref" , "ng" , "kref", "mk", "rpres", "kri" , "cyrk" , "eref50" , "eroed", "erefur" , "m" , "plim", "g0ref" , "g07",
                "bdx" , "bdy" , "bdz" , "emt" , "emn" , "prob" , "prib" , "evol" , "emax" , "e1" , "e2" , "e3" , "exx" , "eyy" , "ezz" , "exy" , "eyz"  ,"exz", "mq"
        };

        /// <summary>
        /// Both the static constructor and userDataVarTypeToLabel read USER_DATA_VAR_LABELS at
        /// position (int)value, so the label list and this enum must grow together at the same
        /// position. Worked check: SIGMA_1 is 0 and gives "s1", ELEMENT_YIELDS is 18 and gives
        /// "yp", DISP_X is 19 and gives "dx". A member inserted here without its label at the same
        /// index shifts every later label by one and gives the variables the wrong labels.
        /// </summary>
        public enum UserDataSolidVars
        {   // should match indices in 'USER_DATA_VAR_LABELS'
            SIGMA_1, SIGMA_2, SIGMA_3, STRESS_MEAN, STRESS_DEV, SIGMA_XX, SIGMA_YY,
            SIGMA_ZZ, SIGMA_XY, SIGMA_YZ, SIGMA_XZ, SIGMA_1_TOT, SIGMA_2_TOT, SIGMA_3_TOT, STRESS_MEAN_TOT,
            SIGMA_XX_TOT, SIGMA_YY_TOT, SIGMA_ZZ_TOT, ELEMENT_YIELDS, DISP_X, DISP_Y,
            DISP_Z, DISP_TOTAL, STRENGTH_FACTOR, MAT_UNIT_WEIGHT, LOC_X, LOC_Y, LOC_Z,
            PWP_EXCESS, PWP_TOTAL, PRESSURE_HEAD, TOTAL_HEAD, FLUX_X, FLUX_Y, FLUX_Z, FLUX_TOTAL,
            GRAD_X, GRAD_Y, GRAD_Z, GRAD_TOTAL, WATER_UNIT_WEIGHT, PERM_X, PERM_Y, PERM_Z, POROSITY,
            VOID_RATIO, K, K1, K2_K1, K3_K1, MV, WC_SAT, WC_RES, PORE_SIZE_IND, BUBBLING_PRESSURE,
            FRED_XING_A, FRED_XING_B, FRED_XING_C, AIR_ENTRY_PRESSURE, GARDNER_A, GARDNER_N, VAN_GENUCHTEN_ALPHA,
            VAN_GENUCHTEN_N, VAN_GENUCHTEN_M, PEAK_FRIC_ANGLE, RES_FRIC_ANGLE, PEAK_COHESION, RES_COHESION,
            TENSILE_STRENGTH, RES_TENSILE_STRENGTH, DILATION_ANGLE, UNSATURATED_SHEAR_STRENGTH_ANGLE, AIR_ENTRY_VALUE,
            COMPRESSIVE_STRENGTH, PEAK_MB, RES_MB, PEAK_S, RES_S, DILATION_PARAMETER, PEAK_DRUCKER_PRAGER_Q, RES_DRUCKER_PRAGER_Q,
            PEAK_DRUCKER_PRAGER_K, RES_DRUCKER_PRAGER_K, PEAK_A, RES_A, MI, TENSILE_CUTOFF, CRITICAL_STATE_SLOPE, N_PARAMETER,
            GAMMA, KAPPA, OVERCONSOLIDATION_RATIO, PRECONSOLIDATION_STRESS, LAMBDA, INITIAL_MEAN_STRESS, LAMBDA_KAPPA,
            SPECIFIC_VOL, ALFA_FACTOR, MIN_BULK_MODULUS, K_TENSION_SUCTION, KAPPA_SUCTION, R_PARAMETER, BETA, REF_MEAN_STRESS,
            ATM_PRESSURE, CRITICAL_FRIC_RATIO, SLOPE_CSL, PLASTIC_HARDENING_MOD, DILATION_COEF, VOL_COUPLING_COEF, CHANGE_HARDENING_MOD,
            INIT_STATE, ALTITUDE_CSL, FLUID_BULK_MOD, CRITICAL_FRIC_ANGLE, HARDENING_PROPERTY, PLASTIC_MOD_RATIO, POWER_TERM,
            CRITICAL_STATE_M, C_PARAMETER, LAMBDA_C, E0_PARAMETER, XI_PARAMETER, YIELD_SURFACE_M, H0_PARAMETER, CH_PARAMETER, NB_PARAMETER,
            A0_PARAMETER, ND_PARAMETER, Z_MAX, CZ_PARAMETER, A1_PARAMETER, A2_PARAMETER, B1_PARAMETER, B2_PARAMETER, NORMAL_ANISOTROPIC_X,
            NORMAL_ANISOTROPIC_Y, NORMAL_ANISOTROPIC_Z, PEAK_COHESION_1, PEAK_COHESION_2, RES_COHESION_1, RES_COHESION_2, PEAK_FRIC_ANGLE_1,
            PEAK_FRIC_ANGLE_2, RES_FRIC_ANGLE_1, RES_FRIC_ANGLE_2, DILATION_ANGLE_1, DILATION_ANGLE_2, PHI_R, JRC, JCS, DILATION_RATIO, PEAK_B,
            RES_B, PEAK_C, RES_C, PEAK_D, RES_D, WAVINESS, RES_WAVINESS, PEAK_M, RES_M, MAX_SHEAR_STRENGTH, RES_SHEAR_STRENGTH,
            VERTICAL_STRESS_RATIO, RES_VERTICAL_STRESS_RATIO, MIN_SHEAR_STRENGTH, RES_MIN_SHEAR_STRENGTH, FRIC_ANGLE_FAILURE, FAIL_RATIO,
            FRIC_ANGLE_NORM_CONS, CONST_VOL_FRIC_ANGLE, ALFA_CAP, NORM_CONS_CAP_PRESSURE, E_0, E_MAX, K0_NORM_CONSOLIDATION, OCR_STRESS, MU,
            A0, A_PLASTIC, A_ELASTIC, MAX_PLASTIC_VOL_STRAIN, K_SWELL_NORMAL, K_SWELL_TANGENTIAL, MAX_SWELL_STRESS_NORMAL, MAX_SWELL_STRESS_TANGENTIAL,
            MIN_SWELL_STRESS, SIGMA_COUPLING, YOUNGS_MODULUS_L, YOUNGS_MODULUS_U, RES_YOUNGS_MODULUS_L, RES_YOUNGS_MODULUS_U,
            POISSONS_RATIO_L, POISSONS_RATIO_U, POISSONS_RATIO, SHEAR_MODULUS_L, SHEAR_MODULUS_U, SHEAR_MODULUS, YOUNGS_MODULUS_13_L, YOUNGS_MODULUS_13_U,
            YOUNGS_MODULUS_1_L, YOUNGS_MODULUS_1_U, YOUNGS_MODULUS_2_L, YOUNGS_MODULUS_2_U, YOUNGS_MODULUS_3_L, YOUNGS_MODULUS_3_U, POISSONS_RATIO_12_L, POISSONS_RATIO_12_U,
            POISSONS_RATIO_13_L, POISSONS_RATIO_13_U, POISSONS_RATIO_23_L, POISSONS_RATIO_23_U, SHEAR_MODULUS_12_L, SHEAR_MODULUS_12_U, SHEAR_MODULUS_13_L, SHEAR_MODULUS_13_U,
            SHEAR_MODULUS_23_L, SHEAR_MODULUS_23_U, EVEC_1_X_L, EVEC_1_X_U, EVEC_1_Y_L, EVEC_1_Y_U, EVEC_1_Z_L, EVEC_1_Z_U, EVEC_2_X_L, EVEC_2_X_U, EVEC_2_Y_L, EVEC_2_Y_U, EVEC_2_Z_L, EVEC_2_Z_U,
            EVEC_3_X_L, EVEC_3_X_U, EVEC_3_Y_L, EVEC_3_Y_U, EVEC_3_Z_L, EVEC_3_Z_U, MODULUS_NUMBER, BULK_MODULUS, MODULUS_EXP_N, BULK_MODULUS_EXP_M, ATMOSPHERIC_PRESSURE,
            FAILURE_RATIO, UNLOADING_MODULUS_NUMBER, INITIAL_E_L, INITIAL_E_U, ALPHA_L, ALPHA_U, PREF_L, PREF_U, A_PARAMETER_L, A_PARAMETER_U, B_PARAMETER_L, B_PARAMETER_U,
            M_PARAMETER_L, M_PARAMETER_U, GAMMA_MAX_L, GAMMA_MAX_U, GAMMA_Y_L, GAMMA_Y_U, R_PARAMETER_L, R_PARAMETER_U, SHEAR_MODULUS_REF_PRESSURE, REF_PRESSURE_FOR_G,
            MODULUS_EXPONENT, MIN_SHEAR_MODULUS, G0_PARAMETER, V_PARAMETER, PATM_PARAMETER, INITIAL_VOID_RATIO, G_REF, N_G, K_REF, M_K, REF_PRESSURE, K_REF_ISO,
            R_K, E_REF_50, E_REF_OED, E_REF_UR, M, P_LIMIT, G0_REF, GAMMA_07, NORMAL_BEDDING_X, NORMAL_BEDDING_Y, NORMAL_BEDDING_Z,
            ELASTIC_MOD_TANGENTIAL, ELASTIC_MOD_NORMAL, POISSONS_RATIO_OUT_BEDDING, POISSONS_RATIO_IN_BEDDING, STRAIN_VOLUMETRIC, STRAIN_SHEAR_MAX, STRAIN_P_MAJOR, STRAIN_P_MEAN,
            /// <summary>
            /// NUM_VARS must stay last: it equals the number of variables, every loop in this class
            /// runs i &lt; NUM_VARS, and it also serves as the "no variable" value that
            /// getIsValidUserDataVarLabel rejects.
            /// </summary>
            STRAIN_P_MINOR, STRAIN_XX, STRAIN_YY, STRAIN_ZZ, STRAIN_XY, STRAIN_YZ, STRAIN_XZ, MESH_QUALITY, NUM_VARS
        };

        // for use in USER_DATA_VAR_LABEL_TO_TYPE dictionary
        public static readonly Dictionary<string, Tuple<UserDataSolidVars, DataStageType>> USER_DATA_VAR_LABEL_TO_TYPE = new Dictionary<string, Tuple<UserDataSolidVars, DataStageType>>();

        public static readonly UserDataDetails userDataInfo = new UserDataDetails();

        /// <summary>
        /// The stage kind picks a label prefix in userDataVarTypeToLabel: REF adds "r", DIFF adds
        /// "d", THIS adds nothing. The lookup dictionary filled by the static constructor holds
        /// only THIS entries, so getUserDataVarType never returns REF or DIFF as Item2.
        /// </summary>
        public enum DataStageType
        {
            THIS, // current stage
            REF, // reference stage
            DIFF, // difference between reference stage and current stage
        };

        /// <summary>
        /// Runs once, before any static member of Results is first used, and after the static field
        /// initializers, so USER_DATA_VAR_LABEL_TO_TYPE already exists when it is filled here.
        /// Dictionary.Add throws ArgumentException on a repeated key, and a label array shorter
        /// than NUM_VARS throws IndexOutOfRangeException; either one makes the type initializer
        /// fail, and every later use of Results then throws TypeInitializationException. Labels
        /// must therefore stay distinct and complete.
        /// </summary>
        static Results()
        {
            // The bound stops before NUM_VARS, so the sentinel never gets a dictionary entry.
            // Example step: i = 19 adds "dx" mapped to (DISP_X, THIS).
            for (int i = 0; i < (uint)UserDataSolidVars.NUM_VARS; i++)
            {
                UserDataSolidVars type = (UserDataSolidVars)i;
                USER_DATA_VAR_LABEL_TO_TYPE.Add(USER_DATA_VAR_LABELS[i], Tuple.Create(type, DataStageType.THIS));
            }
        }

        // MARK: Engine Result File Information


        // These are used to construct the filenames, so don't change without changing the engine
        public static readonly string[] RESULTS_FILE_PREFIXES = { "srf", "misc", "solids-all", "gw-all", "solids", "gw", "interface", "plates", "joints", "bolts", "interfacebolts", "beams", "embeddedinterface", "dynamic" };

        public static double RESULTS_FILE_VERSION_WITH_ENGINE_VERSION = 1.1;

        /// <summary>
        /// Each member indexes RESULTS_FILE_PREFIXES by position: SRF_ALL gives "srf", MISC gives
        /// "misc", BOLTINTERFACES gives "interfacebolts", DYNAMIC gives "dynamic". There are
        /// fourteen members before NUM_TYPES and fourteen prefixes, and the file-name builders
        /// below rely on that one-to-one order.
        /// </summary>
        public enum FileTypes
        {
            SRF_ALL,
            MISC,
            SOLIDS_ALL,
            GW_ALL,
            SOLIDS,
            GW,
            INTERFACE,
            PLATES,
            JOINTS,
            BOLTS,
            BOLTINTERFACES,
            BEAMS,
            EMBEDDEDINTERFACE,
            DYNAMIC,
            NUM_TYPES,
        };

        /// <summary>
        /// The order matches MATERIAL_NAMES by position. NUM_MATERIALS is both the count and the
        /// "unknown" result of MaterialNameToMaterialType.
        /// </summary>
        public enum Material
        {
            SOLIDS,
            LINERS,
            JOINTS,
            BOLTS,
            SPRINGS,
            BEAMS,
            DYNAMIC,
            NUM_MATERIALS,
        };

        /// <summary>
        /// Returns null for NUM_MATERIALS or any value outside the named cases, because ret starts
        /// as null and no case assigns it. The strings produced here are exactly those
        /// MaterialNameToMaterialType accepts, so the two methods round-trip for all seven
        /// materials.
        /// </summary>
        public static string MaterialTypeToMaterialName(Material material)
        {
            string ret = null;
            switch (material)
            {
                case Results.Material.SOLIDS: ret = "Solids"; break;
                case Results.Material.BOLTS: ret = "Bolts";  break;
                case Results.Material.SPRINGS: ret = "Springs"; break;
                case Results.Material.BEAMS: ret = "Beams & Piles"; break;
                case Results.Material.LINERS: ret = "Liners"; break;
                case Results.Material.JOINTS:    ret = "Interfaces & Joints"; break;
                case Results.Material.DYNAMIC:    ret = "Dynamics"; break;
            }

            return ret;
        }

        /// <summary>
        /// Exact, case-sensitive match against the names produced by MaterialTypeToMaterialName.
        /// Any other text, including "Joints" or "Dynamic" from MATERIAL_NAMES, and null (which a
        /// string switch matches to no case) gives NUM_MATERIALS.
        /// </summary>
        public static Material MaterialNameToMaterialType(string name)
        {
            Material ret = Material.NUM_MATERIALS;

            switch (name)
            {
                case "Solids": ret = Material.SOLIDS; break;
                case "Bolts": ret = Material.BOLTS; break;
                case "Springs": ret = Material.SPRINGS; break;
                case "Beams & Piles": ret = Material.BEAMS; break;
                case "Liners": ret = Material.LINERS; break;
                case "Interfaces & Joints": ret = Material.JOINTS; break;
                case "Dynamics": ret = Material.DYNAMIC; break;
            }

            return ret;
        }

        /// <summary>
        /// Builds an icon path by appending a file name to the shared results icon folder.
        /// </summary>
        public static string MaterialTypeToIcon(Material material)
        {
            string ret = "/RS3/Icons/results/";

            switch (material)
            {
                case Material.SOLIDS: ret += "results_material_solids.ico"; break;
                case Material.LINERS: ret += "results_material_liners.ico"; break;
                case Material.JOINTS: ret += "results_material_interfaces.ico"; break;
                case Material.BOLTS: ret += "results_material_bolts.ico"; break;
                // Springs use "=" rather than "+=", so the result is a path in the loads icon
                // folder and not in the results folder.
                case Material.SPRINGS: ret =  "/RS3/Icons/loads/spring.ico"; break;
                case Material.BEAMS: ret += "results_material_beams_forepoles_piles.ico"; break;
                // DYNAMIC has no case and falls here with NUM_MATERIALS and any other value, so
                // the caller gets an empty path rather than the bare folder prefix.
                default:
                    ret = "";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Turns a raw numeric data type into its display name by casting it to the material's own
        /// data-type enum and asking that material's metadata class. With include_units the unit
        /// text from DataTypeUnits is appended after a space, using that method's defaults
        /// (brackets on, SHORT label length).
        /// </summary>
        public static string DataTypeToName(Material material, ulong datatype, Units units, bool include_units)
        {
            string ret = "";
            switch (material)
            {
                // DYNAMIC results share the solids data-type table, so the same number names the
                // same quantity for both materials.
                case Material.SOLIDS:
                case Material.DYNAMIC:
                    ret = ResultsSolidsMetaData.predefinedSolidDataTypeToName((ResultsSolidsMetaData.SOLID_DATA_TYPES)datatype);
                    break;

                case Material.BOLTS:
                    ret = ResultsBoltsMetaData.predefinedBoltDataTypeToName((ResultsBoltsMetaData.BOLT_DATA_TYPES)datatype);
                    break;

                case Material.SPRINGS:
                    ret = ResultsSolidsMetaData.predefinedSpringDataTypeToName((ResultsSolidsMetaData.SPRING_DATA_TYPES)datatype);
                    break;

                case Material.BEAMS:
                    ret = ResultsBeamsForepolesPilesMetaData.predefinedBFPDataTypeToName((ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES)datatype);
                    break;

                case Material.LINERS:
                    ret = ResultsLinersMetaData.predefinedLinerDataTypeToName((ResultsLinersMetaData.LINER_DATA_TYPES)datatype);
                    break;

                case Material.JOINTS:
                    ret = ResultsJointsMetaData.predefinedJointDataTypeToName((ResultsJointsMetaData.JOINT_DATA_TYPES)datatype);
                    break;
                
                // NUM_MATERIALS and unlisted values leave the name empty.
                default: break;
            }
            // The suffix is appended even when no name was found, so an unknown material still
            // yields a leading space followed by whatever unit text DataTypeUnits returns for it
            // (empty for an unknown material).
            if (include_units)
                ret += " " + DataTypeUnits(material, datatype, units);

            return ret;
        }

        /// <summary>
        /// Dispatches to the per-material unit formatter, passing through the bracket flag and the
        /// label length. Unknown materials give an empty string.
        /// </summary>
        public static string DataTypeUnits(Material material, ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.SHORT)
        {
            string ret = "";
            switch (material)
            {
                case Material.SOLIDS:
                    ret = ResultsSolidsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;

                case Material.DYNAMIC:
                    ret = ResultsSolidsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;

                case Material.BOLTS:
                    ret = ResultsBoltsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;

                // Springs use the separate spring units routine of the solids metadata, while
                // DYNAMIC uses the ordinary solids routine like SOLIDS.
                case Material.SPRINGS:
                    ret = ResultsSolidsMetaData.SpringDataTypeUnits(dataType, units, include_brackets, label_length);
                    break;

                case Material.BEAMS:
                    ret = ResultsBeamsForepolesPilesMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;

                case Material.LINERS:
                    ret = ResultsLinersMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;

                case Material.JOINTS:
                    ret = ResultsJointsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
                    break;

                default: break;
            }
            return ret;
        }

        /// <summary>
        /// Icon lookup per data type. SPRINGS reuse the solids predefined icon routine, unlike
        /// DataTypeUnits, which gives springs their own unit routine. Unknown materials return an
        /// empty string.
        /// </summary>
        public static string predefinedDataTypeToIcon(Material material, ulong dataType)
        {
            string ret = "";
            switch (material)
            {
                case Material.SOLIDS:
                    ret = ResultsSolidsMetaData.predefinedDataTypeToIcon(dataType);
                    break;

                case Material.DYNAMIC:
                    ret = ResultsSolidsMetaData.predefinedDataTypeToIcon(dataType);
                    break;

                case Material.BOLTS:
                    ret = ResultsBoltsMetaData.predefinedDataTypeToIcon(dataType);
                    break;

                case Material.SPRINGS:
                    ret = ResultsSolidsMetaData.predefinedDataTypeToIcon(dataType);
                    break;

                case Material.BEAMS:
                    ret = ResultsBeamsForepolesPilesMetaData.predefinedDataTypeToIcon(dataType);
                    break;

                case Material.LINERS:
                    ret = ResultsLinersMetaData.predefinedDataTypeToIcon(dataType);
                    break;

                case Material.JOINTS:
                    ret = ResultsJointsMetaData.predefinedDataTypeToIcon(dataType);
                    break;

                default: break;
            }
            return ret;
        }

        //SRF Data we don't have a really good predefined type list, so we'll just build one dynamically too.
        public static List<ulong> getAllSRFDataTypes()
        {
            // Casts each SRFDataType member returned by EnumUtil to its underlying number, for
            // example CONVERGENCE becomes 2, so SRF types can travel through the same ulong
            // data-type channels as the predefined types.
            return (from et in EnumUtil<SRFDataType>.GetEnumMembers() select (ulong)et).ToList();
        }

        public static string SRFDataTypeToName(SRFDataType dt)
        {
            // SRFDataType members carry Description attributes, and this calls the GetDescription
            // extension on the member; with those attributes, MAX_DISPLACEMENT would read "Maximum
            // Displacement".
            return dt.GetDescription();
        }

        /// <summary>
        /// Display groupings for user-data variables. One variable can belong to more than one
        /// group (see getUserDataVarCategory).
        /// </summary>
        public enum UserDataSolidVarCategories
        {
            STRESS,
            GW,
            STRENGTH,
            ELASTIC,
            STRAIN,
            MISC,
        }

        /// <summary>
        /// Scans every variable from 0 up to NUM_VARS and keeps those whose category list holds
        /// dataCat, so the result is in enum order. Example: MISC yields MAT_UNIT_WEIGHT, LOC_X,
        /// LOC_Y, LOC_Z and then MESH_QUALITY.
        /// </summary>
        public static List<UserDataSolidVars> getAllUserDataVarTypesForCategory(UserDataSolidVarCategories dataCat)
        {
            List<UserDataSolidVars> variables = new List<UserDataSolidVars>();

            int num_vars = (int)UserDataSolidVars.NUM_VARS;

            for ( int i = 0; i < num_vars; i++)
            {
                UserDataSolidVars var_type = (UserDataSolidVars)i;
                // A fresh category list is built for each variable on every call, so each call
                // costs one getUserDataVarCategory call per variable.
                if ( getUserDataVarCategory(var_type).Contains(dataCat))
                {
                    variables.Add(var_type);
                }
            }

            return variables;
        }

        /// <summary>
        /// Returns a new list on each call. A value with no case, such as NUM_VARS, gets an empty
        /// list and so appears in no category.
        /// </summary>
        public static List<UserDataSolidVarCategories> getUserDataVarCategory(UserDataSolidVars dataType)
        {
            List<UserDataSolidVarCategories> categories = new List<UserDataSolidVarCategories>();

            switch (dataType)
            {
                case UserDataSolidVars.SIGMA_1:
                case UserDataSolidVars.SIGMA_2:
                case UserDataSolidVars.SIGMA_3:
                case UserDataSolidVars.STRESS_MEAN:
                case UserDataSolidVars.STRESS_DEV:
                case UserDataSolidVars.SIGMA_XX:
                case UserDataSolidVars.SIGMA_YY:
                case UserDataSolidVars.SIGMA_ZZ:
                case UserDataSolidVars.SIGMA_XY:
                case UserDataSolidVars.SIGMA_YZ:
                case UserDataSolidVars.SIGMA_XZ:
                case UserDataSolidVars.SIGMA_1_TOT:
                case UserDataSolidVars.SIGMA_2_TOT:
                case UserDataSolidVars.SIGMA_3_TOT:
                case UserDataSolidVars.STRESS_MEAN_TOT:
                case UserDataSolidVars.SIGMA_XX_TOT:
                case UserDataSolidVars.SIGMA_YY_TOT:
                case UserDataSolidVars.SIGMA_ZZ_TOT:
                case UserDataSolidVars.ELEMENT_YIELDS:
                case UserDataSolidVars.DISP_X:
                case UserDataSolidVars.DISP_Y:
                case UserDataSolidVars.DISP_Z:
                case UserDataSolidVars.DISP_TOTAL:
                case UserDataSolidVars.STRENGTH_FACTOR:
                    categories.Add(UserDataSolidVarCategories.STRESS);
                    break;

                // Unit weight and location appear under both STRESS and MISC, which is why the
                // result is a list rather than a single category.
                case UserDataSolidVars.MAT_UNIT_WEIGHT:
                case UserDataSolidVars.LOC_X:
                case UserDataSolidVars.LOC_Y:
                case UserDataSolidVars.LOC_Z:
                    categories.Add(UserDataSolidVarCategories.STRESS);
                    categories.Add(UserDataSolidVarCategories.MISC);
                    break;
                
                // Mesh quality sits only under MISC, not STRESS.
                case UserDataSolidVars.MESH_QUALITY:
                    categories.Add(UserDataSolidVarCategories.MISC);
                    break;

                // Pore pressure, head, flux, gradient and the hydraulic and water-retention
                // properties form the groundwater group.
                case UserDataSolidVars.PWP_EXCESS:
                case UserDataSolidVars.PWP_TOTAL:
                case UserDataSolidVars.PRESSURE_HEAD:
                case UserDataSolidVars.TOTAL_HEAD:
                case UserDataSolidVars.FLUX_X:
                case UserDataSolidVars.FLUX_Y:
                case UserDataSolidVars.FLUX_Z:
                case UserDataSolidVars.FLUX_TOTAL:
                case UserDataSolidVars.GRAD_X:
                case UserDataSolidVars.GRAD_Y:
                case UserDataSolidVars.GRAD_Z:
                case UserDataSolidVars.GRAD_TOTAL:
                case UserDataSolidVars.WATER_UNIT_WEIGHT:
                case UserDataSolidVars.PERM_X:
                case UserDataSolidVars.PERM_Y:
                case UserDataSolidVars.PERM_Z:
                case UserDataSolidVars.POROSITY:
                case UserDataSolidVars.VOID_RATIO:
                case UserDataSolidVars.K:
                case UserDataSolidVars.K1:
                case UserDataSolidVars.K2_K1:
                case UserDataSolidVars.K3_K1:
                case UserDataSolidVars.MV:
                case UserDataSolidVars.WC_SAT:
                case UserDataSolidVars.WC_RES:
                case UserDataSolidVars.PORE_SIZE_IND:
                case UserDataSolidVars.BUBBLING_PRESSURE:
                case UserDataSolidVars.FRED_XING_A:
                case UserDataSolidVars.FRED_XING_B:
                case UserDataSolidVars.FRED_XING_C:
                case UserDataSolidVars.AIR_ENTRY_PRESSURE:
                case UserDataSolidVars.GARDNER_A:
                case UserDataSolidVars.GARDNER_N:
                case UserDataSolidVars.VAN_GENUCHTEN_ALPHA:
                case UserDataSolidVars.VAN_GENUCHTEN_N:
                case UserDataSolidVars.VAN_GENUCHTEN_M:
                    categories.Add(UserDataSolidVarCategories.GW);
                    break;

                // The strength group covers the parameters of every strength model that
                // getAllUserDataVarsForStrengthType can select.
                case UserDataSolidVars.PEAK_FRIC_ANGLE:
                case UserDataSolidVars.RES_FRIC_ANGLE:
                case UserDataSolidVars.PEAK_COHESION:
                case UserDataSolidVars.RES_COHESION:
                case UserDataSolidVars.TENSILE_STRENGTH:
                case UserDataSolidVars.RES_TENSILE_STRENGTH:
                case UserDataSolidVars.DILATION_ANGLE:
                case UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE:
                case UserDataSolidVars.AIR_ENTRY_VALUE:
                case UserDataSolidVars.COMPRESSIVE_STRENGTH:
                case UserDataSolidVars.PEAK_MB:
                case UserDataSolidVars.RES_MB:
                case UserDataSolidVars.PEAK_S:
                case UserDataSolidVars.RES_S:
                case UserDataSolidVars.DILATION_PARAMETER:
                case UserDataSolidVars.PEAK_DRUCKER_PRAGER_Q:
                case UserDataSolidVars.RES_DRUCKER_PRAGER_Q:
                case UserDataSolidVars.PEAK_DRUCKER_PRAGER_K:
                case UserDataSolidVars.RES_DRUCKER_PRAGER_K:
                case UserDataSolidVars.PEAK_A:
                case UserDataSolidVars.RES_A:
                case UserDataSolidVars.MI:
                case UserDataSolidVars.TENSILE_CUTOFF:
                case UserDataSolidVars.CRITICAL_STATE_SLOPE:
                case UserDataSolidVars.N_PARAMETER:
                case UserDataSolidVars.GAMMA:
                case UserDataSolidVars.KAPPA:
                case UserDataSolidVars.OVERCONSOLIDATION_RATIO:
                case UserDataSolidVars.PRECONSOLIDATION_STRESS:
                case UserDataSolidVars.LAMBDA:
                case UserDataSolidVars.INITIAL_MEAN_STRESS:
                case UserDataSolidVars.LAMBDA_KAPPA:
                case UserDataSolidVars.SPECIFIC_VOL:
                case UserDataSolidVars.ALFA_FACTOR:
                case UserDataSolidVars.MIN_BULK_MODULUS:
                case UserDataSolidVars.K_TENSION_SUCTION:
                case UserDataSolidVars.KAPPA_SUCTION:
                case UserDataSolidVars.R_PARAMETER:
                case UserDataSolidVars.BETA:
                case UserDataSolidVars.REF_MEAN_STRESS:
                case UserDataSolidVars.ATM_PRESSURE:
                case UserDataSolidVars.CRITICAL_FRIC_RATIO:
                case UserDataSolidVars.SLOPE_CSL:
            case UserDataSolidVars.PLASTIC_HARDENING_MOD:
                case UserDataSolidVars.DILATION_COEF:
                case UserDataSolidVars.VOL_COUPLING_COEF:
                case UserDataSolidVars.CHANGE_HARDENING_MOD:
                case UserDataSolidVars.INIT_STATE:
                case UserDataSolidVars.ALTITUDE_CSL:
                case UserDataSolidVars.FLUID_BULK_MOD:
                case UserDataSolidVars.CRITICAL_FRIC_ANGLE:
                case UserDataSolidVars.HARDENING_PROPERTY:
                case UserDataSolidVars.PLASTIC_MOD_RATIO:
                case UserDataSolidVars.POWER_TERM:
                case UserDataSolidVars.CRITICAL_STATE_M:
                case UserDataSolidVars.C_PARAMETER:
                case UserDataSolidVars.LAMBDA_C:
                case UserDataSolidVars.E0_PARAMETER:
                case UserDataSolidVars.XI_PARAMETER:
                case UserDataSolidVars.YIELD_SURFACE_M:
                case UserDataSolidVars.H0_PARAMETER:
                case UserDataSolidVars.CH_PARAMETER:
                case UserDataSolidVars.NB_PARAMETER:
                case UserDataSolidVars.A0_PARAMETER:
                case UserDataSolidVars.ND_PARAMETER:
                case UserDataSolidVars.Z_MAX:
                case UserDataSolidVars.CZ_PARAMETER:
                case UserDataSolidVars.A1_PARAMETER:
                case UserDataSolidVars.A2_PARAMETER:
                case UserDataSolidVars.B1_PARAMETER:
                case UserDataSolidVars.B2_PARAMETER:
                case UserDataSolidVars.NORMAL_ANISOTROPIC_X:
                case UserDataSolidVars.NORMAL_ANISOTROPIC_Y:
                case UserDataSolidVars.NORMAL_ANISOTROPIC_Z:
                case UserDataSolidVars.PEAK_COHESION_1:
                case UserDataSolidVars.PEAK_COHESION_2:
                case UserDataSolidVars.RES_COHESION_1:
                case UserDataSolidVars.RES_COHESION_2:
                case UserDataSolidVars.PEAK_FRIC_ANGLE_1:
                case UserDataSolidVars.PEAK_FRIC_ANGLE_2:
                case UserDataSolidVars.RES_FRIC_ANGLE_1:
                case UserDataSolidVars.RES_FRIC_ANGLE_2:
                case UserDataSolidVars.DILATION_ANGLE_1:
                case UserDataSolidVars.DILATION_ANGLE_2:
                case UserDataSolidVars.PHI_R:
                case UserDataSolidVars.JRC:
                case UserDataSolidVars.JCS:
                case UserDataSolidVars.DILATION_RATIO:
                case UserDataSolidVars.PEAK_B:
                case UserDataSolidVars.RES_B:
                case UserDataSolidVars.PEAK_C:
                case UserDataSolidVars.RES_C:
                case UserDataSolidVars.PEAK_D:
                case UserDataSolidVars.RES_D:
                case UserDataSolidVars.WAVINESS:
                case UserDataSolidVars.RES_WAVINESS:
                case UserDataSolidVars.PEAK_M:
                case UserDataSolidVars.RES_M:
                case UserDataSolidVars.MAX_SHEAR_STRENGTH:
                case UserDataSolidVars.RES_SHEAR_STRENGTH:
                case UserDataSolidVars.VERTICAL_STRESS_RATIO:
                case UserDataSolidVars.RES_VERTICAL_STRESS_RATIO:
                case UserDataSolidVars.MIN_SHEAR_STRENGTH:
                case UserDataSolidVars.RES_MIN_SHEAR_STRENGTH:
                case UserDataSolidVars.FRIC_ANGLE_FAILURE:
                case UserDataSolidVars.FAIL_RATIO:
                case UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
                case UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
                case UserDataSolidVars.ALFA_CAP:
                case UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
                case UserDataSolidVars.E_0:
                case UserDataSolidVars.E_MAX:
                case UserDataSolidVars.K0_NORM_CONSOLIDATION:
                case UserDataSolidVars.OCR_STRESS:
                case UserDataSolidVars.MU:
                case UserDataSolidVars.A0:
                case UserDataSolidVars.A_PLASTIC:
                case UserDataSolidVars.A_ELASTIC:
                case UserDataSolidVars.MAX_PLASTIC_VOL_STRAIN:
                case UserDataSolidVars.K_SWELL_NORMAL:
                case UserDataSolidVars.K_SWELL_TANGENTIAL:
                case UserDataSolidVars.MAX_SWELL_STRESS_NORMAL:
                case UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL:
                case UserDataSolidVars.MIN_SWELL_STRESS:
                case UserDataSolidVars.SIGMA_COUPLING:
                    categories.Add(UserDataSolidVarCategories.STRENGTH);
                    break;

                // The elastic group covers the stiffness parameters used by
                // getAllUserDataVarsForStiffnessType, including the loading (_L) and unloading
                // (_U) pairs and the direction components.
                case UserDataSolidVars.YOUNGS_MODULUS_L:
                case UserDataSolidVars.YOUNGS_MODULUS_U:
                case UserDataSolidVars.RES_YOUNGS_MODULUS_L:
                case UserDataSolidVars.RES_YOUNGS_MODULUS_U:
                case UserDataSolidVars.POISSONS_RATIO_L:
                case UserDataSolidVars.POISSONS_RATIO_U:
                case UserDataSolidVars.POISSONS_RATIO:
                case UserDataSolidVars.SHEAR_MODULUS_L:
                case UserDataSolidVars.SHEAR_MODULUS_U:
                case UserDataSolidVars.SHEAR_MODULUS:
                case UserDataSolidVars.YOUNGS_MODULUS_13_L:
                case UserDataSolidVars.YOUNGS_MODULUS_13_U:
                case UserDataSolidVars.YOUNGS_MODULUS_1_L:
                case UserDataSolidVars.YOUNGS_MODULUS_1_U:
                case UserDataSolidVars.YOUNGS_MODULUS_2_L:
                case UserDataSolidVars.YOUNGS_MODULUS_2_U:
                case UserDataSolidVars.YOUNGS_MODULUS_3_L:
                case UserDataSolidVars.YOUNGS_MODULUS_3_U:
                case UserDataSolidVars.POISSONS_RATIO_12_L:
                case UserDataSolidVars.POISSONS_RATIO_12_U:
                case UserDataSolidVars.POISSONS_RATIO_13_L:
                case UserDataSolidVars.POISSONS_RATIO_13_U:
                case UserDataSolidVars.POISSONS_RATIO_23_L:
                case UserDataSolidVars.POISSONS_RATIO_23_U:
                case UserDataSolidVars.SHEAR_MODULUS_12_L:
                case UserDataSolidVars.SHEAR_MODULUS_12_U:
                case UserDataSolidVars.SHEAR_MODULUS_13_L:
                case UserDataSolidVars.SHEAR_MODULUS_13_U:
                case UserDataSolidVars.SHEAR_MODULUS_23_L:
                case UserDataSolidVars.SHEAR_MODULUS_23_U:
                case UserDataSolidVars.EVEC_1_X_L:
                case UserDataSolidVars.EVEC_1_X_U:
                case UserDataSolidVars.EVEC_1_Y_L:
                case UserDataSolidVars.EVEC_1_Y_U:
                case UserDataSolidVars.EVEC_1_Z_L:
                case UserDataSolidVars.EVEC_1_Z_U:
                case UserDataSolidVars.EVEC_2_X_L:
                case UserDataSolidVars.EVEC_2_X_U:
                case UserDataSolidVars.EVEC_2_Y_L:
                case UserDataSolidVars.EVEC_2_Y_U:
                case UserDataSolidVars.EVEC_2_Z_L:
                case UserDataSolidVars.EVEC_2_Z_U:
                case UserDataSolidVars.EVEC_3_X_L:
                case UserDataSolidVars.EVEC_3_X_U:
                case UserDataSolidVars.EVEC_3_Y_L:
                case UserDataSolidVars.EVEC_3_Y_U:
                case UserDataSolidVars.EVEC_3_Z_L:
                case UserDataSolidVars.EVEC_3_Z_U:
                case UserDataSolidVars.MODULUS_NUMBER:
                case UserDataSolidVars.BULK_MODULUS:
                case UserDataSolidVars.MODULUS_EXP_N:
                case UserDataSolidVars.BULK_MODULUS_EXP_M:
                case UserDataSolidVars.ATMOSPHERIC_PRESSURE:
                case UserDataSolidVars.FAILURE_RATIO:
                case UserDataSolidVars.UNLOADING_MODULUS_NUMBER:
                case UserDataSolidVars.INITIAL_E_L:
                case UserDataSolidVars.INITIAL_E_U:
                case UserDataSolidVars.ALPHA_L:
                case UserDataSolidVars.ALPHA_U:
                case UserDataSolidVars.PREF_L:
                case UserDataSolidVars.PREF_U:
                case UserDataSolidVars.A_PARAMETER_L:
                case UserDataSolidVars.A_PARAMETER_U:
                case UserDataSolidVars.B_PARAMETER_L:
                case UserDataSolidVars.B_PARAMETER_U:
                case UserDataSolidVars.M_PARAMETER_L:
                case UserDataSolidVars.M_PARAMETER_U:
                case UserDataSolidVars.GAMMA_MAX_L:
                case UserDataSolidVars.GAMMA_MAX_U:
                case UserDataSolidVars.GAMMA_Y_L:
                case UserDataSolidVars.GAMMA_Y_U:
                case UserDataSolidVars.R_PARAMETER_L:
                case UserDataSolidVars.R_PARAMETER_U:
                case UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE:
                case UserDataSolidVars.REF_PRESSURE_FOR_G:
                case UserDataSolidVars.MODULUS_EXPONENT:
                case UserDataSolidVars.MIN_SHEAR_MODULUS:
                case UserDataSolidVars.G0_PARAMETER:
                case UserDataSolidVars.V_PARAMETER:
                case UserDataSolidVars.PATM_PARAMETER:
                case UserDataSolidVars.INITIAL_VOID_RATIO:
                case UserDataSolidVars.G_REF:
                case UserDataSolidVars.N_G:
                case UserDataSolidVars.K_REF:
                case UserDataSolidVars.M_K:
                case UserDataSolidVars.REF_PRESSURE:
                case UserDataSolidVars.K_REF_ISO:
                case UserDataSolidVars.R_K:
                case UserDataSolidVars.E_REF_50:
                case UserDataSolidVars.E_REF_OED:
                case UserDataSolidVars.E_REF_UR:
                case UserDataSolidVars.M:
                case UserDataSolidVars.P_LIMIT:
                case UserDataSolidVars.G0_REF:
                case UserDataSolidVars.GAMMA_07:
                case UserDataSolidVars.NORMAL_BEDDING_X:
                case UserDataSolidVars.NORMAL_BEDDING_Y:
                case UserDataSolidVars.NORMAL_BEDDING_Z:
                case UserDataSolidVars.ELASTIC_MOD_TANGENTIAL:
                case UserDataSolidVars.ELASTIC_MOD_NORMAL:
                case UserDataSolidVars.POISSONS_RATIO_OUT_BEDDING:
                case UserDataSolidVars.POISSONS_RATIO_IN_BEDDING:
                    categories.Add(UserDataSolidVarCategories.ELASTIC);
                    break;

                // Strain components are their own group, separate from the stress group.
                case UserDataSolidVars.STRAIN_VOLUMETRIC:
                case UserDataSolidVars.STRAIN_SHEAR_MAX:
                case UserDataSolidVars.STRAIN_P_MAJOR:
                case UserDataSolidVars.STRAIN_P_MEAN:
                case UserDataSolidVars.STRAIN_P_MINOR:
                case UserDataSolidVars.STRAIN_XX:
                case UserDataSolidVars.STRAIN_YY:
                case UserDataSolidVars.STRAIN_ZZ:
                case UserDataSolidVars.STRAIN_XY:
                case UserDataSolidVars.STRAIN_YZ:
                case UserDataSolidVars.STRAIN_XZ:
                    categories.Add(UserDataSolidVarCategories.STRAIN);
                    break;

            }
            return categories;
        }

        /// <summary>
        /// Maps a user-data variable to the built-in solids data type holding the same quantity.
        /// Variables with no such counterpart keep TOTAL_DATA_TYPES, and userDataVarTypeToUnits
        /// treats that value as "no built-in type" and chooses units itself.
        /// </summary>
        public static ResultsSolidsMetaData.SOLID_DATA_TYPES userDataVarToNonUserDataType(UserDataSolidVars dataType)
        {
            // TOTAL_DATA_TYPES is the "no match" value; every variable not named in the switch,
            // including all strength and elastic parameters, returns it.
            ResultsSolidsMetaData.SOLID_DATA_TYPES ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES;

            switch (dataType)
            {
                // Principal stresses map by order: SIGMA_1 goes to the major, SIGMA_2 to the mean
                // (intermediate) and SIGMA_3 to the minor principal stress type.
                case UserDataSolidVars.SIGMA_1: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR; break;
                case UserDataSolidVars.SIGMA_2: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN; break;
                case UserDataSolidVars.SIGMA_3: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR; break;
                case UserDataSolidVars.STRESS_MEAN: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN; break;
                case UserDataSolidVars.STRESS_DEV: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC; break;
                case UserDataSolidVars.SIGMA_XX: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX; break;
                case UserDataSolidVars.SIGMA_YY: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY; break;
                case UserDataSolidVars.SIGMA_ZZ: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ; break;
                case UserDataSolidVars.SIGMA_XY: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY; break;
                case UserDataSolidVars.SIGMA_YZ: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ; break;
                case UserDataSolidVars.SIGMA_XZ: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ; break;
                // The _TOT variables map to the TOTAL stress types, the others to effective-stress
                // types of the same component.
                case UserDataSolidVars.SIGMA_1_TOT: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL; break;
                case UserDataSolidVars.SIGMA_2_TOT: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL; break;
                case UserDataSolidVars.SIGMA_3_TOT: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL; break;
                case UserDataSolidVars.STRESS_MEAN_TOT: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN_TOTAL; break;
                case UserDataSolidVars.SIGMA_XX_TOT: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX_TOTAL; break;
                case UserDataSolidVars.SIGMA_YY_TOT: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY_TOTAL; break;
                case UserDataSolidVars.SIGMA_ZZ_TOT: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL; break;
                case UserDataSolidVars.ELEMENT_YIELDS: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS; break;
                case UserDataSolidVars.DISP_X: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP; break;
                case UserDataSolidVars.DISP_Y: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP; break;
                case UserDataSolidVars.DISP_Z: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP; break;
                case UserDataSolidVars.DISP_TOTAL: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL; break;
                case UserDataSolidVars.STRENGTH_FACTOR: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR; break;
                case UserDataSolidVars.PWP_EXCESS: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS; break;
                case UserDataSolidVars.PWP_TOTAL: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL; break;
                case UserDataSolidVars.PRESSURE_HEAD: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES; break;
                case UserDataSolidVars.TOTAL_HEAD: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_HEAD; break;
                case UserDataSolidVars.FLUX_X: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES; break;
                case UserDataSolidVars.FLUX_Y: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX; break;
                case UserDataSolidVars.FLUX_Z: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX; break;
                case UserDataSolidVars.FLUX_TOTAL: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL; break;
                case UserDataSolidVars.GRAD_X: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD; break;
                case UserDataSolidVars.GRAD_Y: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD; break;
                case UserDataSolidVars.GRAD_Z: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD; break;
                case UserDataSolidVars.GRAD_TOTAL: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.GRAD_TOTAL; break;
                case UserDataSolidVars.STRAIN_VOLUMETRIC: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_VOLUMETRIC; break;
                case UserDataSolidVars.STRAIN_SHEAR_MAX: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_SHEAR_MAX; break;
                case UserDataSolidVars.STRAIN_P_MAJOR: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MAJOR; break;
                case UserDataSolidVars.STRAIN_P_MEAN: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MEAN; break;
                case UserDataSolidVars.STRAIN_P_MINOR: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MINOR; break;
                case UserDataSolidVars.STRAIN_XX: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX; break;
                case UserDataSolidVars.STRAIN_YY: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY; break;
                case UserDataSolidVars.STRAIN_ZZ: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ; break;
                case UserDataSolidVars.STRAIN_XY: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY; break;
                case UserDataSolidVars.STRAIN_YZ: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ; break;
                case UserDataSolidVars.STRAIN_XZ: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ; break;
                // These four have no built-in solids type, so they keep the "no match" value and
                // get their names and units from the explicit cases in userDataVarTypeToName and
                // userDataVarTypeToUnits.
                case UserDataSolidVars.MAT_UNIT_WEIGHT: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES; break; //error
                case UserDataSolidVars.LOC_X: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES; break; //error
                case UserDataSolidVars.LOC_Y: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES; break; //error
                case UserDataSolidVars.LOC_Z: ret = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES; break; //error
            }
            return ret;
        }

        /// <summary>
        /// Builds the short label for a variable at a given stage kind. Example: SIGMA_1 gives "s1"
        /// for THIS, "rs1" for REF and "ds1" for DIFF.
        /// </summary>
        public static string userDataVarTypeToLabel(UserDataSolidVars dataType, DataStageType stageType)
        {
            // Indexing by enum value throws IndexOutOfRangeException for NUM_VARS, since the label
            // array has one entry per variable and none for the sentinel.
            string ret = USER_DATA_VAR_LABELS[(int)dataType];
            switch (stageType)
            {
                // The prefixed labels are not stored in USER_DATA_VAR_LABEL_TO_TYPE, so looking
                // one up with getUserDataVarType finds an entry only if the prefixed text equals
                // some plain label. For example, "r" + "s" gives "rs", which is the label of
                // RES_S.
                case DataStageType.REF: ret = "r" + ret; break;
                case DataStageType.DIFF: ret = "d" + ret; break;
                case DataStageType.THIS: break;
            }
            return ret;
        }

        /// <summary>
        /// Returns the (variable, THIS) pair stored by the static constructor, or null when the
        /// label is unknown. Lookup is exact and case-sensitive because the dictionary uses the
        /// default string comparer; a null varName makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static Tuple<UserDataSolidVars, DataStageType> getUserDataVarType(string varName)
        {
            Tuple<UserDataSolidVars, DataStageType> ret;
            // TryGetValue already sets ret to null on a miss; the explicit assignment makes the
            // null result plain to the reader.
            if ( !USER_DATA_VAR_LABEL_TO_TYPE.TryGetValue(varName, out ret) )
                ret = null;
            return ret;
        }

        /// <summary>
        /// True only for a label present in the lookup table whose variable is not the NUM_VARS
        /// sentinel. Example: "sxx" is valid, "SXX" is not, because matching is case-sensitive.
        /// </summary>
        public static bool getIsValidUserDataVarLabel(string varName)
        {
            Tuple<UserDataSolidVars, DataStageType> userType = getUserDataVarType(varName);

            return userType != null && userType.Item1 != Results.UserDataSolidVars.NUM_VARS;
        }

        /// <summary>
        /// Gives a readable name for a variable. Stress, displacement, groundwater-state and strain
        /// variables reuse the solids metadata names through userDataVarToNonUserDataType, so they
        /// read the same as the built-in results. The rest use the literal texts below. A value
        /// with no case, such as NUM_VARS, returns null.
        /// </summary>
        public static string userDataVarTypeToName(UserDataSolidVars dataType)
        {
            string ret = null;

            switch (dataType)
            {
                case UserDataSolidVars.SIGMA_1:
                case UserDataSolidVars.SIGMA_2:
                case UserDataSolidVars.SIGMA_3:
                case UserDataSolidVars.STRESS_MEAN:
                case UserDataSolidVars.STRESS_DEV:
                case UserDataSolidVars.SIGMA_XX:
                case UserDataSolidVars.SIGMA_YY:
                case UserDataSolidVars.SIGMA_ZZ:
                case UserDataSolidVars.SIGMA_XY:
                case UserDataSolidVars.SIGMA_YZ:
                case UserDataSolidVars.SIGMA_XZ:
                case UserDataSolidVars.SIGMA_1_TOT:
                case UserDataSolidVars.SIGMA_2_TOT:
                case UserDataSolidVars.SIGMA_3_TOT:
                case UserDataSolidVars.STRESS_MEAN_TOT:
                case UserDataSolidVars.SIGMA_XX_TOT:
                case UserDataSolidVars.SIGMA_YY_TOT:
                case UserDataSolidVars.SIGMA_ZZ_TOT:
                case UserDataSolidVars.ELEMENT_YIELDS:
                case UserDataSolidVars.DISP_X:
                case UserDataSolidVars.DISP_Y:
                case UserDataSolidVars.DISP_Z:
                case UserDataSolidVars.DISP_TOTAL:
                case UserDataSolidVars.STRENGTH_FACTOR:
                case UserDataSolidVars.PWP_EXCESS:
                case UserDataSolidVars.PWP_TOTAL:
                case UserDataSolidVars.PRESSURE_HEAD:
                case UserDataSolidVars.TOTAL_HEAD:
                case UserDataSolidVars.FLUX_X:
                case UserDataSolidVars.FLUX_Y:
                case UserDataSolidVars.FLUX_Z:
                case UserDataSolidVars.FLUX_TOTAL:
                case UserDataSolidVars.GRAD_X:
                case UserDataSolidVars.GRAD_Y:
                case UserDataSolidVars.GRAD_Z:
                case UserDataSolidVars.GRAD_TOTAL:
                case UserDataSolidVars.STRAIN_VOLUMETRIC:
                case UserDataSolidVars.STRAIN_SHEAR_MAX:
                case UserDataSolidVars.STRAIN_P_MAJOR:
                case UserDataSolidVars.STRAIN_P_MEAN:
                case UserDataSolidVars.STRAIN_P_MINOR:
                case UserDataSolidVars.STRAIN_XX:
                case UserDataSolidVars.STRAIN_YY:
                case UserDataSolidVars.STRAIN_ZZ:
                case UserDataSolidVars.STRAIN_XY:
                case UserDataSolidVars.STRAIN_YZ:
                case UserDataSolidVars.STRAIN_XZ:
                    // Relies on each variable in this group having a built-in counterpart in
                    // userDataVarToNonUserDataType; a group member that maps to TOTAL_DATA_TYPES
                    // would be named by whatever the solids metadata returns for that value.
                    ret = ResultsSolidsMetaData.predefinedSolidDataTypeToName(userDataVarToNonUserDataType(dataType));
                    break;

                // From here on the variables have no built-in solids type, so their display names
                // are fixed strings.
                case UserDataSolidVars.MAT_UNIT_WEIGHT: ret = "Material Unit Weight"; break;
                case UserDataSolidVars.LOC_X: ret = "X Location"; break;
                case UserDataSolidVars.LOC_Y: ret = "Y Location"; break;
                case UserDataSolidVars.LOC_Z: ret = "Z Location"; break;
                case UserDataSolidVars.WATER_UNIT_WEIGHT: ret = "Water Unit Weight"; break;
                case UserDataSolidVars.PERM_X: ret = "X Permeability"; break;
                case UserDataSolidVars.PERM_Y: ret = "Y Permeability"; break;
                case UserDataSolidVars.PERM_Z: ret = "Z Permeability"; break;
                case UserDataSolidVars.POROSITY: ret = "Porosity"; break;
                case UserDataSolidVars.VOID_RATIO: ret = "Void Ratio"; break;
                case UserDataSolidVars.K: ret = "K"; break;
                case UserDataSolidVars.K1: ret = "K1"; break;
                case UserDataSolidVars.K2_K1: ret = "K2/K1"; break;
                case UserDataSolidVars.K3_K1: ret = "K3/K1"; break;
                case UserDataSolidVars.MV: ret = "mv"; break;
                case UserDataSolidVars.WC_SAT: ret = "WC sat"; break;
                case UserDataSolidVars.WC_RES: ret = "WC res"; break;
                case UserDataSolidVars.PORE_SIZE_IND: ret = "Pore Size Index"; break;
                case UserDataSolidVars.BUBBLING_PRESSURE: ret = "Bubbling Pressure"; break;
                case UserDataSolidVars.FRED_XING_A: ret = "Fredlung and Xing A"; break;
                case UserDataSolidVars.FRED_XING_B: ret = "Fredlung and Xing B"; break;
                case UserDataSolidVars.FRED_XING_C: ret = "Fredlung and Xing C"; break;
                case UserDataSolidVars.AIR_ENTRY_PRESSURE: ret = "Air Entry Pressure"; break;
                case UserDataSolidVars.GARDNER_A: ret = "Gardner a"; break;
                case UserDataSolidVars.GARDNER_N: ret = "Gardner n"; break;
                case UserDataSolidVars.VAN_GENUCHTEN_ALPHA: ret = "van Genuchten Alpha"; break;
                case UserDataSolidVars.VAN_GENUCHTEN_N: ret = "van Genuchten n"; break;
                case UserDataSolidVars.VAN_GENUCHTEN_M: ret = "van Genuchten m"; break;
                case UserDataSolidVars.PEAK_FRIC_ANGLE: ret = "Peak Friction Angle"; break;
                case UserDataSolidVars.RES_FRIC_ANGLE: ret = "Residual Friction Angle"; break;
                case UserDataSolidVars.PEAK_COHESION: ret = "Peak Cohesion"; break;
                case UserDataSolidVars.RES_COHESION: ret = "Residual Cohesion"; break;
                case UserDataSolidVars.TENSILE_STRENGTH: ret = "Peak Tensile Strength"; break;
                case UserDataSolidVars.RES_TENSILE_STRENGTH: ret = "Residual Tensile Strength"; break;
                case UserDataSolidVars.DILATION_ANGLE: ret = "Dilation Angle"; break;
                case UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE: ret = "Mohr Coulomb Unsaturated Shear Strength Angle"; break;
                case UserDataSolidVars.AIR_ENTRY_VALUE: ret = "Mohr Coulomb Air Entry Value"; break;
                case UserDataSolidVars.COMPRESSIVE_STRENGTH: ret = "Compressive Strength"; break;
                case UserDataSolidVars.PEAK_MB: ret = "Peak mb Parameter"; break;
                case UserDataSolidVars.RES_MB: ret = "Residual mb Parameter"; break;
                case UserDataSolidVars.PEAK_S: ret = "Peak s Parameter"; break;
                case UserDataSolidVars.RES_S: ret = "Residual s Parameter"; break;
                case UserDataSolidVars.DILATION_PARAMETER: ret = "Dilation Parameter"; break;
                case UserDataSolidVars.PEAK_DRUCKER_PRAGER_Q: ret = "Drucker-Prager Peak q Parameter"; break;
                case UserDataSolidVars.RES_DRUCKER_PRAGER_Q: ret = "Drucker-Prager Residual q Parameter"; break;
                case UserDataSolidVars.PEAK_DRUCKER_PRAGER_K: ret = "Drucker-Prager Peak k Parameter"; break;
                case UserDataSolidVars.RES_DRUCKER_PRAGER_K: ret = "Drucker-Prager Residual k Parameter"; break;
                case UserDataSolidVars.PEAK_A: ret = "Peak a Parameter"; break;
                case UserDataSolidVars.RES_A: ret = "Residual a Parameter"; break;
                case UserDataSolidVars.MI: ret = "Generalized Hoek-Brown Hoek-Martin mi"; break;
                case UserDataSolidVars.TENSILE_CUTOFF: ret = "Generalized Hoek-Brown Tensile Cutoff"; break;
                case UserDataSolidVars.CRITICAL_STATE_SLOPE: ret = "Critical State Slope"; break;
                case UserDataSolidVars.N_PARAMETER: ret = "Cam-Clay N Parameter"; break;
                case UserDataSolidVars.GAMMA: ret = "Cam-Clay Gamma"; break;
                case UserDataSolidVars.KAPPA: ret = "Kappa"; break;
                case UserDataSolidVars.OVERCONSOLIDATION_RATIO: ret = "Overconsolidation Ratio"; break;
                case UserDataSolidVars.PRECONSOLIDATION_STRESS: ret = "Preconsolidation Stress"; break;
                case UserDataSolidVars.LAMBDA: ret = "Lambda"; break;
                case UserDataSolidVars.INITIAL_MEAN_STRESS: ret = "Initial Mean Stress"; break;
                case UserDataSolidVars.LAMBDA_KAPPA: ret = "Lambda Kappa"; break;
                case UserDataSolidVars.SPECIFIC_VOL: ret = "Barcelona Basic Specific Volume at Unit Pressure"; break;
                case UserDataSolidVars.ALFA_FACTOR: ret = "Barcelona Basic Alfa Factor"; break;
                case UserDataSolidVars.MIN_BULK_MODULUS: ret = "Barcelona Basic Minimum Bulk Modulus"; break;
                case UserDataSolidVars.K_TENSION_SUCTION: ret = "Barcelona Basic K Tension Suction"; break;
                case UserDataSolidVars.KAPPA_SUCTION: ret = "Barcelona Basic Kappa Suction"; break;
                case UserDataSolidVars.R_PARAMETER: ret = "Barcelona Basic r Parameter"; break;
                case UserDataSolidVars.BETA: ret = "Beta"; break;
                case UserDataSolidVars.REF_MEAN_STRESS: ret = "Barcelona Basic Reference Mean Stress"; break;
                case UserDataSolidVars.ATM_PRESSURE: ret = "Barcelona Basic Atmospheric Pressure"; break;
                case UserDataSolidVars.CRITICAL_FRIC_RATIO: ret = "Norsand M_TC - Critical Friction Ratio"; break;
                case UserDataSolidVars.SLOPE_CSL: ret = "Norsand Lambda - Slope of CSL (natural log)"; break;
                case UserDataSolidVars.PLASTIC_HARDENING_MOD: ret = "Norsand H0 - Plastic Hardening Modulus"; break;
                case UserDataSolidVars.DILATION_COEF: ret = "Norsand Chi_TC - Dilation Coefficient"; break;
                case UserDataSolidVars.VOL_COUPLING_COEF: ret = "Norsand N - Volumetric Coupling Coefficient"; break;
                case UserDataSolidVars.CHANGE_HARDENING_MOD: ret = "Norsand Hy - Change in Hardening Modulus"; break;
                case UserDataSolidVars.INIT_STATE: ret = "Norsand Psi0 - Initial State Parameter"; break;
                case UserDataSolidVars.ALTITUDE_CSL: ret = "Norsand Gamma - Altitude of CSL at 1 kPa"; break;
                case UserDataSolidVars.FLUID_BULK_MOD: ret = "Norsand Fluid Bulk Modulus"; break;
                case UserDataSolidVars.CRITICAL_FRIC_ANGLE: ret = "Bounding Surface Plasticity Critical Friction Angle (zero dilation)"; break;
                case UserDataSolidVars.HARDENING_PROPERTY: ret = "Hardening Property"; break;
                case UserDataSolidVars.PLASTIC_MOD_RATIO: ret = "Bounding Surface Plasticity Unloading to Loading Plastic Modulus Ratio"; break;
                case UserDataSolidVars.POWER_TERM: ret = "Bounding Surface Plasticity Power Term"; break;
                case UserDataSolidVars.CRITICAL_STATE_M: ret = "Manzari and Dafalias Critical State M"; break;
                case UserDataSolidVars.C_PARAMETER: ret = "Manzari and Dafalias c Parameter"; break;
                case UserDataSolidVars.LAMBDA_C: ret = "Manzari and Dafalias LambdaC"; break;
                case UserDataSolidVars.E0_PARAMETER: ret = "Manzari and Dafalias e0 Parameter"; break;
                case UserDataSolidVars.XI_PARAMETER: ret = "Manzari and Dafalias Xi Parameter"; break;
                case UserDataSolidVars.YIELD_SURFACE_M: ret = "Manzari and Dafalias Yield Surface m"; break;
                case UserDataSolidVars.H0_PARAMETER: ret = "Manzari and Dafalias h0 Parameter"; break;
                case UserDataSolidVars.CH_PARAMETER: ret = "Manzari and Dafalias ch Parameter"; break;
                case UserDataSolidVars.NB_PARAMETER: ret = "Manzari and Dafalias nb Parameter"; break;
                case UserDataSolidVars.A0_PARAMETER: ret = "Manzari and Dafalias a0 Parameter"; break;
                case UserDataSolidVars.ND_PARAMETER: ret = "Manzari and Dafalias nd Parameter"; break;
                case UserDataSolidVars.Z_MAX: ret = "Manzari and Dafalias Zmax"; break;
                case UserDataSolidVars.CZ_PARAMETER: ret = "Manzari and Dafalias Cz Parameter"; break;
                case UserDataSolidVars.A1_PARAMETER: ret = "Anisotropic A1 Parameter"; break;
                case UserDataSolidVars.A2_PARAMETER: ret = "Anisotropic A2 Parameter"; break;
                case UserDataSolidVars.B1_PARAMETER: ret = "Anisotropic B1 Parameter"; break;
                case UserDataSolidVars.B2_PARAMETER: ret = "Anisotropic B2 Parameter"; break;
                case UserDataSolidVars.NORMAL_ANISOTROPIC_X: ret = "Anisotropy Definition Normal Vector X"; break;
                case UserDataSolidVars.NORMAL_ANISOTROPIC_Y: ret = "Anisotropy Definition Nomral Vector Y"; break;
                case UserDataSolidVars.NORMAL_ANISOTROPIC_Z: ret = "Anisotropy Definition Normal Vector Z"; break;
                case UserDataSolidVars.PEAK_COHESION_1: ret = "Peak Cohesion 1"; break;
                case UserDataSolidVars.PEAK_COHESION_2: ret = "Peak Cohesion 2"; break;
                case UserDataSolidVars.RES_COHESION_1: ret = "Residual Cohesion 1"; break;
                case UserDataSolidVars.RES_COHESION_2: ret = "Residual Cohesion 2"; break;
                case UserDataSolidVars.PEAK_FRIC_ANGLE_1: ret = "Peak Friction Angle 1"; break;
                case UserDataSolidVars.PEAK_FRIC_ANGLE_2: ret = "Peak Friction Angle 2"; break;
                case UserDataSolidVars.RES_FRIC_ANGLE_1: ret = "Residual Friction Angle 1"; break;
                case UserDataSolidVars.RES_FRIC_ANGLE_2: ret = "Residual Friction Angle 2"; break;
                case UserDataSolidVars.DILATION_ANGLE_1: ret = "Dilation Angle 1"; break;
                case UserDataSolidVars.DILATION_ANGLE_2: ret = "Dilation Angle 2"; break;
                case UserDataSolidVars.PHI_R: ret = "Barton-Bandis Phi r"; break;
                case UserDataSolidVars.JRC: ret = "Barton-Bandis JRC"; break;
                case UserDataSolidVars.JCS: ret = "Barton-Bandis JCS"; break;
                case UserDataSolidVars.DILATION_RATIO: ret = "Dilation Ratio"; break;
                case UserDataSolidVars.PEAK_B: ret = "Power Curve Peak b Parameter"; break;
                case UserDataSolidVars.RES_B: ret = "Power Curve Residual b Parameter"; break;
                case UserDataSolidVars.PEAK_C: ret = "Power Curve Peak c Parameter"; break;
                case UserDataSolidVars.RES_C: ret = "Power Curve Residual c Parameter"; break;
                case UserDataSolidVars.PEAK_D: ret = "Power Curve Peak d Parameter"; break;
                case UserDataSolidVars.RES_D: ret = "Power Curve Residual d Parameter"; break;
                case UserDataSolidVars.WAVINESS: ret = "Power Curve Peak Waviness"; break;
                case UserDataSolidVars.RES_WAVINESS: ret = "Power Curve Residual Waviness"; break;
                case UserDataSolidVars.PEAK_M: ret = "SHANSEP m Parameter"; break;
                case UserDataSolidVars.RES_M: ret = "SHANSEP Residual m Parameter"; break;
                case UserDataSolidVars.MAX_SHEAR_STRENGTH: ret = "Maximum Shear Strength"; break;
                case UserDataSolidVars.RES_SHEAR_STRENGTH: ret = "Residual Shear Strength"; break;
                case UserDataSolidVars.VERTICAL_STRESS_RATIO: ret = "Vertical Stress Ratio"; break;
                case UserDataSolidVars.RES_VERTICAL_STRESS_RATIO: ret = "Residual Vertical Stress Ratio"; break;
                case UserDataSolidVars.MIN_SHEAR_STRENGTH: ret = "Vertical Stress Ratio Minimum Shear Strength"; break;
                case UserDataSolidVars.RES_MIN_SHEAR_STRENGTH: ret = "Vertical Stress Ratio Residual Minimum Shear Strength"; break;
                case UserDataSolidVars.FRIC_ANGLE_FAILURE: ret = "Friction Angle - Failure"; break;
                case UserDataSolidVars.FAIL_RATIO: ret = "Failure Ratio"; break;
                case UserDataSolidVars.FRIC_ANGLE_NORM_CONS: ret = "Friction Angle - Normally Consolidated"; break;
                case UserDataSolidVars.CONST_VOL_FRIC_ANGLE: ret = "Constant Volume Friction Angle"; break;
                case UserDataSolidVars.ALFA_CAP: ret = "Alfa Cap"; break;
                case UserDataSolidVars.NORM_CONS_CAP_PRESSURE: ret = "Normally Consolidated Cap Pressure"; break;
                case UserDataSolidVars.E_0: ret = "Hardening Soil e_0"; break;
                case UserDataSolidVars.E_MAX: ret = "Hardening Soil e_max"; break;
                case UserDataSolidVars.K0_NORM_CONSOLIDATION: ret = "K0 Normal Consolidation"; break;
                case UserDataSolidVars.OCR_STRESS: ret = "OCR Stress"; break;
                case UserDataSolidVars.MU: ret = "Mu"; break;
                case UserDataSolidVars.A0: ret = "Swelling Rock A0"; break;
                case UserDataSolidVars.A_PLASTIC: ret = "Swelling Rock A_Plastic"; break;
                case UserDataSolidVars.A_ELASTIC: ret = "Swelling Rock A_Elastic"; break;
                case UserDataSolidVars.MAX_PLASTIC_VOL_STRAIN: ret = "Swelling Rock Maximum Plastic Volumetric Strain for A_Plastic"; break;
                case UserDataSolidVars.K_SWELL_NORMAL: ret = "K_Swell Normal"; break;
                case UserDataSolidVars.K_SWELL_TANGENTIAL: ret = "K_Swell Tangential"; break;
                case UserDataSolidVars.MAX_SWELL_STRESS_NORMAL: ret = "Maximum Swelling Stress - Normal"; break;
                case UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL: ret = "Maximum Swelling Stress - Tangential"; break;
                case UserDataSolidVars.MIN_SWELL_STRESS: ret = "Minimum Swelling Stress"; break;
                case UserDataSolidVars.SIGMA_COUPLING: ret = "Swelling Rock Sigma Coupling"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_L: ret = "Young's Modulus (Loading)"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_U: ret = "Young's Modulus (Unloading)"; break;
                case UserDataSolidVars.RES_YOUNGS_MODULUS_L: ret = "Residual Young's Modulus (Loading)"; break;
                case UserDataSolidVars.RES_YOUNGS_MODULUS_U: ret = "Residual Young's Modulus (Unloading)"; break;
                case UserDataSolidVars.POISSONS_RATIO_L: ret = "Poisson's Ratio (Loading)"; break;
                case UserDataSolidVars.POISSONS_RATIO_U: ret = "Poisson's Ratio (Unloading)"; break;
                case UserDataSolidVars.POISSONS_RATIO: ret = "Poisson's Ratio"; break;
                case UserDataSolidVars.SHEAR_MODULUS_L: ret = "Shear Modulus (Loading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS_U: ret = "Shear Modulus (Unloading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS: ret = "Shear Modulus"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_13_L: ret = "Young's Modulus (E1 and Ez) (Loading)"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_13_U: ret = "Young's Modulus (E1 and Ez) (Unloading)"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_1_L: ret = "Young's Modulus (E1) (Loading)"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_1_U: ret = "Young's Modulus (E1) (Unloading)"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_2_L: ret = "Young's Modulus (E2) (Loading)"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_2_U: ret = "Young's Modulus (E2) (Unloading)"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_3_L: ret = "Young's Modulus (E3) (Loading)"; break;
                case UserDataSolidVars.YOUNGS_MODULUS_3_U: ret = "Young's Modulus (E3) (Unloading)"; break;
                case UserDataSolidVars.POISSONS_RATIO_12_L: ret = "Poisson's Ratio (v12) (Loading)"; break;
                case UserDataSolidVars.POISSONS_RATIO_12_U: ret = "Poisson's Ratio (v12) (Unloading)"; break;
                case UserDataSolidVars.POISSONS_RATIO_13_L: ret = "Poisson's Ratio (v13) (Loading)"; break;
                case UserDataSolidVars.POISSONS_RATIO_13_U: ret = "Poisson's Ratio (v13) (Unloading)"; break;
                case UserDataSolidVars.POISSONS_RATIO_23_L: ret = "Poisson's Ratio (v23) (Loading)"; break;
                case UserDataSolidVars.POISSONS_RATIO_23_U: ret = "Poisson's Ratio (v23) (Unloading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS_12_L: ret = "Shear Modulus G12 (Loading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS_12_U: ret = "Shear Modulus G12 (Unloading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS_13_L: ret = "Shear Modulus G13 (Loading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS_13_U: ret = "Shear Modulus G13 (Unloading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS_23_L: ret = "Shear Modulus G23 (Loading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS_23_U: ret = "Shear Modulus G23 (Unloading)"; break;
                case UserDataSolidVars.EVEC_1_X_L: ret = "Direction 1 X (Loading)"; break;
                case UserDataSolidVars.EVEC_1_X_U: ret = "Direction 1 X (Unloading)"; break;
                case UserDataSolidVars.EVEC_1_Y_L: ret = "Direction 1 Y (Loading)"; break;
                case UserDataSolidVars.EVEC_1_Y_U: ret = "Direction 1 Y (Unloading)"; break;
                case UserDataSolidVars.EVEC_1_Z_L: ret = "Direction 1 Z (Loading)"; break;
                case UserDataSolidVars.EVEC_1_Z_U: ret = "Direction 1 Z (Unloading)"; break;
                case UserDataSolidVars.EVEC_2_X_L: ret = "Direction 2 X (Loading)"; break;
                case UserDataSolidVars.EVEC_2_X_U: ret = "Direction 2 X (Unloading)"; break;
                case UserDataSolidVars.EVEC_2_Y_L: ret = "Direction 2 Y (Loading)"; break;
                case UserDataSolidVars.EVEC_2_Y_U: ret = "Direction 2 Y (Unloading)"; break;
                case UserDataSolidVars.EVEC_2_Z_L: ret = "Direction 2 Z (Loading)"; break;
                case UserDataSolidVars.EVEC_2_Z_U: ret = "Direction 2 Z (Unloading)"; break;
                case UserDataSolidVars.EVEC_3_X_L: ret = "Direction 3 X (Loading)"; break;
                case UserDataSolidVars.EVEC_3_X_U: ret = "Direction 3 X (Unloading)"; break;
                case UserDataSolidVars.EVEC_3_Y_L: ret = "Direction 3 Y (Loading)"; break;
                case UserDataSolidVars.EVEC_3_Y_U: ret = "Direction 3 Y (Unloading)"; break;
                case UserDataSolidVars.EVEC_3_Z_L: ret = "Direction 3 Z (Loading)"; break;
                case UserDataSolidVars.EVEC_3_Z_U: ret = "Direction 3 Z (Unloading)"; break;
                case UserDataSolidVars.MODULUS_NUMBER: ret = "Duncan-Chang Hyperbolic Modulus Number"; break;
                case UserDataSolidVars.BULK_MODULUS: ret = "Duncan-Chang Hyperbolic Bulk Modulus"; break;
                case UserDataSolidVars.MODULUS_EXP_N: ret = "Duncan-Chang Hyperbolic Modulus exp (n)"; break;
                case UserDataSolidVars.BULK_MODULUS_EXP_M: ret = "Duncan-Chang Hyperbolic Bulk Modulus exp (m)"; break;
                case UserDataSolidVars.ATMOSPHERIC_PRESSURE: ret = "Duncan-Chang Hyperbolic Atmospheric Pressure"; break;
                case UserDataSolidVars.FAILURE_RATIO: ret = "Duncan-Chang Hyperbolic Failure Ratio (Rf)"; break;
                case UserDataSolidVars.UNLOADING_MODULUS_NUMBER: ret = "Duncan-Chang Hyperbolic Unloading Modulus Number"; break;
                case UserDataSolidVars.INITIAL_E_L: ret = "Non-linear Isotropic Initial E (Loading)"; break;
                case UserDataSolidVars.INITIAL_E_U: ret = "Non-linear Isotropic Initial E (Unloading)"; break;
                case UserDataSolidVars.ALPHA_L: ret = "Non-linear Isotropic Alpha (Loading)"; break;
                case UserDataSolidVars.ALPHA_U: ret = "Non-linear Isotropic Alpha (Unloading)"; break;
                case UserDataSolidVars.PREF_L: ret = "Non-linear Isotropic Pref (Loading)"; break;
                case UserDataSolidVars.PREF_U: ret = "Non-linear Isotropic Pref (Unloading)"; break;
                case UserDataSolidVars.A_PARAMETER_L: ret = "Non-linear Isotropic a Parameter (Loading)"; break;
                case UserDataSolidVars.A_PARAMETER_U: ret = "Non-linear Isotropic a Parameter (Unloading)"; break;
                case UserDataSolidVars.B_PARAMETER_L: ret = "Non-linear Isotropic b Parameter (Loading)"; break;
                case UserDataSolidVars.B_PARAMETER_U: ret = "Non-linear Isotropic b Parameter (Unloading)"; break;
                case UserDataSolidVars.M_PARAMETER_L: ret = "Non-linear Isotropic m Parameter (Loading)"; break;
                case UserDataSolidVars.M_PARAMETER_U: ret = "Non-linear Isotropic m Parameter (Unloading)"; break;
                case UserDataSolidVars.GAMMA_MAX_L: ret = "Non-linear Isotropic Gamma Max (Loading)"; break;
                case UserDataSolidVars.GAMMA_MAX_U: ret = "Non-linear Isotropic Gamma Max (Unloading)"; break;
                case UserDataSolidVars.GAMMA_Y_L: ret = "Non-linear Isotropic Gamma Y (Loading)"; break;
                case UserDataSolidVars.GAMMA_Y_U: ret = "Non-linear Isotropic Gamma Y (Unloading)"; break;
                case UserDataSolidVars.R_PARAMETER_L: ret = "Non-linear Isotropic r Parameter (Loading)"; break;
                case UserDataSolidVars.R_PARAMETER_U: ret = "Non-linear Isotropic r Parameter (Unloading)"; break;
                case UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE: ret = "Shear Modulus at Reference Pressure"; break;
                case UserDataSolidVars.REF_PRESSURE_FOR_G: ret = "Reference Pressure for Shear Modulus"; break;
                case UserDataSolidVars.MODULUS_EXPONENT: ret = "Modulus Exponent"; break;
                case UserDataSolidVars.MIN_SHEAR_MODULUS: ret = "Minimum Shear Modulus"; break;
                case UserDataSolidVars.G0_PARAMETER: ret = "Manzari and Dafalias G0 Parameter"; break;
                case UserDataSolidVars.V_PARAMETER: ret = "Manzari and Dafalias v Parameter"; break;
                case UserDataSolidVars.PATM_PARAMETER: ret = "Manzari and Dafalias Patm Parameter"; break;
                case UserDataSolidVars.INITIAL_VOID_RATIO: ret = "Manzari and Dafalias Initial Void Ratio"; break;
                case UserDataSolidVars.G_REF: ret = "ChSoil G Ref"; break;
                case UserDataSolidVars.N_G: ret = "ChSoil n G"; break;
                case UserDataSolidVars.K_REF: ret = "ChSoil K Ref"; break;
                case UserDataSolidVars.M_K: ret = "m K"; break;
                case UserDataSolidVars.REF_PRESSURE: ret = "Reference Pressure"; break;
                case UserDataSolidVars.K_REF_ISO: ret = "CySoil/Double Yield K Ref iso"; break;
                case UserDataSolidVars.R_K: ret = "CySoil/Double Yield R K"; break;
                case UserDataSolidVars.E_REF_50: ret = "Hardening Soil E_Ref_50"; break;
                case UserDataSolidVars.E_REF_OED: ret = "Hardening Soil E_Ref_oed"; break;
                case UserDataSolidVars.E_REF_UR: ret = "Hardening Soil E_Ref_ur"; break;
                case UserDataSolidVars.M: ret = "Hardening Soil m"; break;
                case UserDataSolidVars.P_LIMIT: ret = "P Limit"; break;
                case UserDataSolidVars.G0_REF: ret = "Hardening Soil with Small Strain Stiffness G0_ref"; break;
                case UserDataSolidVars.GAMMA_07: ret = "Hardening Soil with Small Strain Stiffness Gamma_07"; break;
                case UserDataSolidVars.NORMAL_BEDDING_X: ret = "Swelling Rock Bedding Definition Normal Vector X"; break;
                case UserDataSolidVars.NORMAL_BEDDING_Y: ret = "Swelling Rock Bedding Definition Normal Vector Y"; break;
                case UserDataSolidVars.NORMAL_BEDDING_Z: ret = "Swelling Rock Bedding Definition Normal Vector Z"; break;
                case UserDataSolidVars.ELASTIC_MOD_TANGENTIAL: ret = "Swelling Rock Elastic Modulus Tangential to Bedding Plane"; break;
                case UserDataSolidVars.ELASTIC_MOD_NORMAL: ret = "Swelling Rock Elastic Modulus Normal to Bedding Plane"; break;
                case UserDataSolidVars.POISSONS_RATIO_OUT_BEDDING: ret = "Swelling Rock Poissons's Ratio out of Bedding Planes"; break;
                case UserDataSolidVars.POISSONS_RATIO_IN_BEDDING: ret = "Swelling Rock Poisson's Ratio within Bedding Planes"; break;
                // Mesh quality is the last variable before NUM_VARS and is named here like the
                // material parameters rather than through the solids metadata.
                case UserDataSolidVars.MESH_QUALITY: ret = "Mesh Quality"; break;

            }
            // null rather than "" marks an unnamed variable, unlike the unit methods, which fall
            // back to an empty string.
            return ret;
        }

        /// <summary>
        /// Finds the unit text for a variable in two steps. A variable with a built-in solids
        /// counterpart takes that type's units without brackets; otherwise the switch picks angle,
        /// pressure, permeability, inverse pressure or unit weight. Anything left over is treated
        /// as unitless and returns "".
        /// </summary>
        public static string userDataVarTypeToUnits(UserDataSolidVars dataType, Units units)
        {
            string ret = "";

            ResultsSolidsMetaData.SOLID_DATA_TYPES nonUserType = userDataVarToNonUserDataType(dataType);

            // TOTAL_DATA_TYPES is the "no counterpart" value returned by
            // userDataVarToNonUserDataType, so this branch covers stress, strain, displacement and
            // most groundwater-state variables.
            if (nonUserType != ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
            {
                // include_brackets is false here, while DataTypeToName gets bracketed units by
                // default, so user-data units come back bare.
                ret = ResultsSolidsMetaData.DataTypeUnits((ulong)nonUserType, units, false);
            }
            else
            {
                switch (dataType)
                {
                    // Friction, dilation and related angles, and also the anisotropic A1, A2, B1,
                    // B2 and the power-curve waviness values, are all given angle units.
                    case UserDataSolidVars.PEAK_FRIC_ANGLE:
                    case UserDataSolidVars.RES_FRIC_ANGLE:
                    case UserDataSolidVars.DILATION_ANGLE:
                    case UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE:
                    case UserDataSolidVars.CRITICAL_FRIC_ANGLE:
                    case UserDataSolidVars.A1_PARAMETER:
                    case UserDataSolidVars.A2_PARAMETER:
                    case UserDataSolidVars.B1_PARAMETER:
                    case UserDataSolidVars.B2_PARAMETER:
                    case UserDataSolidVars.PEAK_FRIC_ANGLE_1:
                    case UserDataSolidVars.PEAK_FRIC_ANGLE_2:
                    case UserDataSolidVars.RES_FRIC_ANGLE_1:
                    case UserDataSolidVars.RES_FRIC_ANGLE_2:
                    case UserDataSolidVars.DILATION_ANGLE_1:
                    case UserDataSolidVars.DILATION_ANGLE_2:
                    case UserDataSolidVars.PHI_R:
                    case UserDataSolidVars.WAVINESS:
                    case UserDataSolidVars.RES_WAVINESS:
                    case UserDataSolidVars.FRIC_ANGLE_FAILURE:
                    case UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
                    case UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
                        ret = units.angle();
                        break;

                    // Strengths, stresses, moduli and reference pressures share the pressure unit.
                    // A few of these are groundwater values, such as bubbling pressure, air entry
                    // pressure and Fredlund and Xing a.
                    case UserDataSolidVars.BUBBLING_PRESSURE:
                    case UserDataSolidVars.FRED_XING_A:
                    case UserDataSolidVars.AIR_ENTRY_PRESSURE:
                    case UserDataSolidVars.PEAK_COHESION:
                    case UserDataSolidVars.RES_COHESION:
                    case UserDataSolidVars.TENSILE_STRENGTH:
                    case UserDataSolidVars.RES_TENSILE_STRENGTH:
                    case UserDataSolidVars.COMPRESSIVE_STRENGTH:
                    case UserDataSolidVars.PEAK_DRUCKER_PRAGER_K:
                    case UserDataSolidVars.RES_DRUCKER_PRAGER_K:
                    case UserDataSolidVars.TENSILE_CUTOFF:
                    case UserDataSolidVars.PRECONSOLIDATION_STRESS:
                    case UserDataSolidVars.INITIAL_MEAN_STRESS:
                    case UserDataSolidVars.MIN_BULK_MODULUS:
                    case UserDataSolidVars.REF_MEAN_STRESS:
                    case UserDataSolidVars.ATM_PRESSURE:
                    case UserDataSolidVars.FLUID_BULK_MOD:
                    case UserDataSolidVars.HARDENING_PROPERTY:
                    case UserDataSolidVars.PEAK_COHESION_1:
                    case UserDataSolidVars.PEAK_COHESION_2:
                    case UserDataSolidVars.RES_COHESION_1:
                    case UserDataSolidVars.RES_COHESION_2:
                    case UserDataSolidVars.JCS:
                    case UserDataSolidVars.PEAK_C:
                    case UserDataSolidVars.RES_C:
                    case UserDataSolidVars.PEAK_D:
                    case UserDataSolidVars.RES_D:
                    case UserDataSolidVars.MAX_SHEAR_STRENGTH:
                    case UserDataSolidVars.RES_SHEAR_STRENGTH:
                    case UserDataSolidVars.MIN_SHEAR_STRENGTH:
                    case UserDataSolidVars.RES_MIN_SHEAR_STRENGTH:
                    case UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
                    case UserDataSolidVars.MAX_SWELL_STRESS_NORMAL:
                    case UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL:
                    case UserDataSolidVars.MIN_SWELL_STRESS:
                    case UserDataSolidVars.SIGMA_COUPLING:
                    case UserDataSolidVars.YOUNGS_MODULUS_L:
                    case UserDataSolidVars.YOUNGS_MODULUS_U:
                    case UserDataSolidVars.RES_YOUNGS_MODULUS_L:
                    case UserDataSolidVars.RES_YOUNGS_MODULUS_U:
                    case UserDataSolidVars.SHEAR_MODULUS_L:
                    case UserDataSolidVars.SHEAR_MODULUS_U:
                    case UserDataSolidVars.SHEAR_MODULUS:
                    case UserDataSolidVars.YOUNGS_MODULUS_13_L:
                    case UserDataSolidVars.YOUNGS_MODULUS_13_U:
                    case UserDataSolidVars.YOUNGS_MODULUS_1_L:
                    case UserDataSolidVars.YOUNGS_MODULUS_1_U:
                    case UserDataSolidVars.YOUNGS_MODULUS_2_L:
                    case UserDataSolidVars.YOUNGS_MODULUS_2_U:
                    case UserDataSolidVars.YOUNGS_MODULUS_3_L:
                    case UserDataSolidVars.YOUNGS_MODULUS_3_U:
                    case UserDataSolidVars.SHEAR_MODULUS_12_L:
                    case UserDataSolidVars.SHEAR_MODULUS_12_U:
                    case UserDataSolidVars.SHEAR_MODULUS_13_L:
                    case UserDataSolidVars.SHEAR_MODULUS_13_U:
                    case UserDataSolidVars.SHEAR_MODULUS_23_L:
                    case UserDataSolidVars.SHEAR_MODULUS_23_U:
                    case UserDataSolidVars.ATMOSPHERIC_PRESSURE:
                    case UserDataSolidVars.INITIAL_E_L:
                    case UserDataSolidVars.INITIAL_E_U:
                    case UserDataSolidVars.PREF_L:
                    case UserDataSolidVars.PREF_U:
                    case UserDataSolidVars.GAMMA_MAX_L:
                    case UserDataSolidVars.GAMMA_MAX_U:
                    case UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE:
                    case UserDataSolidVars.REF_PRESSURE_FOR_G:
                    case UserDataSolidVars.MIN_SHEAR_MODULUS:
                    case UserDataSolidVars.PATM_PARAMETER:
                    case UserDataSolidVars.REF_PRESSURE:
                    case UserDataSolidVars.E_REF_50:
                    case UserDataSolidVars.E_REF_OED:
                    case UserDataSolidVars.E_REF_UR:
                    case UserDataSolidVars.P_LIMIT:
                    case UserDataSolidVars.G0_REF:
                    case UserDataSolidVars.ELASTIC_MOD_TANGENTIAL:
                    case UserDataSolidVars.ELASTIC_MOD_NORMAL:
                        ret = units.pressure();
                        break;

                    // Hydraulic conductivities share the permeability unit; K2_K1, K3_K1 and the
                    // porosity and void ratio values are ratios and fall through to "".
                    case UserDataSolidVars.PERM_X:
                    case UserDataSolidVars.PERM_Y:
                    case UserDataSolidVars.PERM_Z:
                    case UserDataSolidVars.K:
                    case UserDataSolidVars.K1:
                        ret = units.permeability();
                        break;

                    // Coefficient of volume compressibility is an inverse pressure. For example,
                    // if pressure() gives "kPa", the result is "1/kPa".
                    case UserDataSolidVars.MV:
                        ret = "1/" + units.pressure();
                        break;

                    // Unit weights have no built-in solids type (MAT_UNIT_WEIGHT maps to
                    // TOTAL_DATA_TYPES), so they are handled here explicitly.
                    case UserDataSolidVars.MAT_UNIT_WEIGHT: ret = units.unit_weight(); break;
                    case UserDataSolidVars.WATER_UNIT_WEIGHT: ret = units.unit_weight(); break;
                }
            }

            // Unlisted parameters such as Poisson's ratios, Cam-Clay indices or ratio-like values
            // return the empty string.
            return ret;
        }

        /// <summary>
        /// Collects, in enum order, the user-data variables that describe the chosen strength
        /// model. The loop walks every variable and the switch chooses the membership test for the
        /// model. A MaterialStrengthType with no case adds nothing and returns an empty list.
        /// Example: MOHR_COULOMB yields nine variables, from PEAK_FRIC_ANGLE through
        /// AIR_ENTRY_VALUE.
        /// </summary>
        public static List<UserDataSolidVars> getAllUserDataVarsForStrengthType( MaterialStrengthType type )
        {
            List<UserDataSolidVars> vars = new List<UserDataSolidVars>();

            for(int i = 0; i < (int)UserDataSolidVars.NUM_VARS; i++ )
            {
                UserDataSolidVars dataType = (UserDataSolidVars)i;
                // The model switch is re-evaluated for every variable because each case both tests
                // and adds. Moving the switch outside the loop would need one loop per case.
                switch (type)
                {
                    case MaterialStrengthType.MOHR_COULOMB:
                        // continue skips to the next variable of the for loop; it does not apply
                        // to the switch, so no code after the switch runs for a rejected variable.
                        if (!isMohrCoulombProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;
                    case MaterialStrengthType.JOINTED_MOHR_COULOMB:
                        if (!isJointedMohrCoulombProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;
                    case MaterialStrengthType.HOEK_BROWN:
                        if (!isHoekBrownProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.DRUCKER_PRAGER:
                        if (!isDruckerPragerProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    // The jointed and plain generalized Hoek-Brown models share one parameter set.
                    case MaterialStrengthType.GENERALIZED_HOEK_BROWN:
                    case MaterialStrengthType.JOINTED_GENERALIZED_HOEK_BROWN:
                        if (!isGeneralizedHoekBrownProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    // Cam-Clay and modified Cam-Clay share one parameter set.
                    case MaterialStrengthType.CAM_CLAY:
                    case MaterialStrengthType.MODIFIED_CAM_CLAY:
                        if (!isCamClayProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.MOHR_COULOMB_WITH_CAP:
                        if (!isMohrCoulombWithCapProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.SOFTENING_HARDENING_MODEL:
                        if (!isSofteningHardeningModelProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.BARCELONA_BASIC:
                        if ( !isBarcelonBasicProperty(dataType) )
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.NORSAND:
                        if (!isNorsandProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.BOUNDING_SURFACE_PLASTICITY:
                        if (!isBoundingSurfacePlasticityProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.MANZARI_AND_DAFALIAS:
                        if (!isManzariAndDafaliasProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.SNOWDEN_MODIFIED_ANISOTROPIC_LINEAR:
                        if (!isSnowdenModAnisotropicLinearProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.ANISOTROPIC_LINEAR:
                        if (!isAnisotropicLinearProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.BARTON_BANDIS:
                        if (!isBartonBandisProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.HYPERBOLIC:
                        if (!isHyperbolicProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.POWER_CURVE:
                        if (!isPowerCurveProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.SHANSEP:
                        if (!isShansepProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.VERTICAL_STRESS_RATIO:
                        if (!isVerticalStressRatioProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.CH_SOIL:
                        if (!isChSoilProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.CY_SOIL:
                        if (!isCySoilProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.DOUBLE_YIELD:
                        if (!isDoubleYieldProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;
                    
                    // Hardening soil with and without small-strain stiffness report the same
                    // strength parameters; the extra small-strain values live in the stiffness
                    // lists.
                    case MaterialStrengthType.HARDENING_SOIL:
                    case MaterialStrengthType.HARDENING_SOIL_SMALL_STRAIN_STIFFNESS:
                        if (!isHardeningSoilProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.SOFT_SOIL:
                        if (!isSoftSoilProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.SOFT_SOIL_CREEP:
                        if (!isSoftSoilCreepProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStrengthType.SWELLING_ROCK:
                        if (!isSwellingRockProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;
                }

            }
            // The list is new on each call, so callers may change it without affecting later
            // calls.
            return vars;
        }

        /// <summary>
        /// Mohr-Coulomb uses peak and residual friction, cohesion and tensile strength, dilation,
        /// and the two unsaturated parameters: nine variables in all.
        /// </summary>
        private static bool isMohrCoulombProperty( UserDataSolidVars dataType )
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.RES_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.RES_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.RES_TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.UNSATURATED_SHEAR_STRENGTH_ANGLE:
                case Results.UserDataSolidVars.AIR_ENTRY_VALUE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the Mohr-Coulomb set without the two unsaturated parameters, seven variables in
        /// all.
        /// </summary>
        private static bool isJointedMohrCoulombProperty( UserDataSolidVars dataType )
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.RES_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.RES_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.RES_TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Hoek-Brown uses compressive strength, peak and residual mb, s and a, and the dilation
        /// parameter: eight variables.
        /// </summary>
        private static bool isHoekBrownProperty( UserDataSolidVars dataType )
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.COMPRESSIVE_STRENGTH:
                case Results.UserDataSolidVars.PEAK_MB:
                case Results.UserDataSolidVars.RES_MB:
                case Results.UserDataSolidVars.PEAK_S:
                case Results.UserDataSolidVars.RES_S:
                case Results.UserDataSolidVars.DILATION_PARAMETER:
                case Results.UserDataSolidVars.PEAK_A:
                case Results.UserDataSolidVars.RES_A:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Drucker-Prager shares tensile strength and the dilation parameter with other models and
        /// adds its own peak and residual q and k.
        /// </summary>
        private static bool isDruckerPragerProperty( UserDataSolidVars dataType )
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.RES_TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_PARAMETER:
                case Results.UserDataSolidVars.PEAK_DRUCKER_PRAGER_Q:
                case Results.UserDataSolidVars.RES_DRUCKER_PRAGER_Q:
                case Results.UserDataSolidVars.PEAK_DRUCKER_PRAGER_K:
                case Results.UserDataSolidVars.RES_DRUCKER_PRAGER_K:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The Hoek-Brown eight plus mi and the tensile cutoff, ten variables in all.
        /// </summary>
        private static bool isGeneralizedHoekBrownProperty( UserDataSolidVars dataType )
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.COMPRESSIVE_STRENGTH:
                case Results.UserDataSolidVars.PEAK_MB:
                case Results.UserDataSolidVars.RES_MB:
                case Results.UserDataSolidVars.PEAK_S:
                case Results.UserDataSolidVars.RES_S:
                case Results.UserDataSolidVars.DILATION_PARAMETER:
                case Results.UserDataSolidVars.PEAK_A:
                case Results.UserDataSolidVars.RES_A:
                case Results.UserDataSolidVars.MI:
                case Results.UserDataSolidVars.TENSILE_CUTOFF:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The Cam-Clay set includes N and Gamma, which the Barcelona Basic set leaves out even
        /// though the two share the other five.
        /// </summary>
        private static bool isCamClayProperty( UserDataSolidVars dataType )
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.CRITICAL_STATE_SLOPE:
                case Results.UserDataSolidVars.N_PARAMETER:
                case Results.UserDataSolidVars.GAMMA:
                case Results.UserDataSolidVars.KAPPA:
                case Results.UserDataSolidVars.OVERCONSOLIDATION_RATIO:
                case Results.UserDataSolidVars.PRECONSOLIDATION_STRESS:
                case Results.UserDataSolidVars.LAMBDA:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Peak-only Mohr-Coulomb values plus initial mean stress and the lambda-kappa value;
        /// residual values are not part of this set.
        /// </summary>
        private static bool isMohrCoulombWithCapProperty( UserDataSolidVars dataType )
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.INITIAL_MEAN_STRESS:
                case Results.UserDataSolidVars.LAMBDA_KAPPA:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The Mohr-Coulomb-with-cap set plus the hardening property.
        /// </summary>
        private static bool isSofteningHardeningModelProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.INITIAL_MEAN_STRESS:
                case Results.UserDataSolidVars.LAMBDA_KAPPA:
                case Results.UserDataSolidVars.HARDENING_PROPERTY:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Five Cam-Clay values (not N or Gamma) plus the suction, bulk modulus and
        /// reference-pressure parameters of the Barcelona Basic model: fourteen variables.
        /// </summary>
        private static bool isBarcelonBasicProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.CRITICAL_STATE_SLOPE:
                case Results.UserDataSolidVars.KAPPA:
                case Results.UserDataSolidVars.OVERCONSOLIDATION_RATIO:
                case Results.UserDataSolidVars.PRECONSOLIDATION_STRESS:
                case Results.UserDataSolidVars.LAMBDA:
                case Results.UserDataSolidVars.SPECIFIC_VOL:
                case Results.UserDataSolidVars.ALFA_FACTOR:
                case Results.UserDataSolidVars.MIN_BULK_MODULUS:
                case Results.UserDataSolidVars.K_TENSION_SUCTION:
                case Results.UserDataSolidVars.KAPPA_SUCTION:
                case Results.UserDataSolidVars.R_PARAMETER:
                case Results.UserDataSolidVars.BETA:
                case Results.UserDataSolidVars.REF_MEAN_STRESS:
                case Results.UserDataSolidVars.ATM_PRESSURE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The nine Norsand-specific parameters plus the shared initial mean stress and
        /// overconsolidation ratio.
        /// </summary>
        private static bool isNorsandProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.CRITICAL_FRIC_RATIO:
                case Results.UserDataSolidVars.SLOPE_CSL:
                case Results.UserDataSolidVars.PLASTIC_HARDENING_MOD:
                case Results.UserDataSolidVars.DILATION_COEF:
                case Results.UserDataSolidVars.VOL_COUPLING_COEF:
                case Results.UserDataSolidVars.CHANGE_HARDENING_MOD:
                case Results.UserDataSolidVars.INIT_STATE:
                case Results.UserDataSolidVars.ALTITUDE_CSL:
                case Results.UserDataSolidVars.FLUID_BULK_MOD:
                case Results.UserDataSolidVars.INITIAL_MEAN_STRESS:
                case Results.UserDataSolidVars.OVERCONSOLIDATION_RATIO:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Peak Mohr-Coulomb values without dilation, plus the critical friction angle, modulus
        /// ratio, power term and hardening property.
        /// </summary>
        private static bool isBoundingSurfacePlasticityProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.CRITICAL_FRIC_ANGLE:
                case Results.UserDataSolidVars.PLASTIC_MOD_RATIO:
                case Results.UserDataSolidVars.POWER_TERM:
                case Results.UserDataSolidVars.HARDENING_PROPERTY:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Thirteen Manzari and Dafalias strength parameters, none of them shared with another
        /// model's strength list.
        /// </summary>
        private static bool isManzariAndDafaliasProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.CRITICAL_STATE_M:
                case Results.UserDataSolidVars.C_PARAMETER:
                case Results.UserDataSolidVars.LAMBDA_C:
                case Results.UserDataSolidVars.E0_PARAMETER:
                case Results.UserDataSolidVars.XI_PARAMETER:
                case Results.UserDataSolidVars.YIELD_SURFACE_M:
                case Results.UserDataSolidVars.H0_PARAMETER:
                case Results.UserDataSolidVars.CH_PARAMETER:
                case Results.UserDataSolidVars.NB_PARAMETER:
                case Results.UserDataSolidVars.A0_PARAMETER:
                case Results.UserDataSolidVars.ND_PARAMETER:
                case Results.UserDataSolidVars.Z_MAX:
                case Results.UserDataSolidVars.CZ_PARAMETER:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// All four anisotropic A and B parameters plus the three components of the anisotropy
        /// normal: seven variables.
        /// </summary>
        private static bool isSnowdenModAnisotropicLinearProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.A1_PARAMETER:
                case Results.UserDataSolidVars.A2_PARAMETER:
                case Results.UserDataSolidVars.B1_PARAMETER:
                case Results.UserDataSolidVars.B2_PARAMETER:
                case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_X:
                case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_Y:
                case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_Z:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the Snowden set, only A1 and B1 are included, together with the two-plane
        /// cohesion, friction and dilation values and the shared tensile strengths.
        /// </summary>
        private static bool isAnisotropicLinearProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.RES_TENSILE_STRENGTH:
                case Results.UserDataSolidVars.A1_PARAMETER:
                case Results.UserDataSolidVars.B1_PARAMETER:
                case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_X:
                case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_Y:
                case Results.UserDataSolidVars.NORMAL_ANISOTROPIC_Z:
                case Results.UserDataSolidVars.PEAK_COHESION_1:
                case Results.UserDataSolidVars.PEAK_COHESION_2:
                case Results.UserDataSolidVars.RES_COHESION_1:
                case Results.UserDataSolidVars.RES_COHESION_2:
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE_1:
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE_2:
                case Results.UserDataSolidVars.RES_FRIC_ANGLE_1:
                case Results.UserDataSolidVars.RES_FRIC_ANGLE_2:
                case Results.UserDataSolidVars.DILATION_ANGLE_1:
                case Results.UserDataSolidVars.DILATION_ANGLE_2:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Barton-Bandis uses phi r, JRC and JCS, and shares the dilation angle with the
        /// Mohr-Coulomb sets.
        /// </summary>
        private static bool isBartonBandisProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PHI_R:
                case Results.UserDataSolidVars.JRC:
                case Results.UserDataSolidVars.JCS:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The hyperbolic model reports peak and residual friction and cohesion plus the dilation
        /// ratio.
        /// </summary>
        private static bool isHyperbolicProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.RES_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.RES_COHESION:
                case Results.UserDataSolidVars.DILATION_RATIO:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The power-curve set reuses PEAK_A and RES_A from Hoek-Brown and DILATION_RATIO from the
        /// hyperbolic set, and adds the b, c, d and waviness pairs.
        /// </summary>
        private static bool isPowerCurveProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_A:
                case Results.UserDataSolidVars.RES_A:
                case Results.UserDataSolidVars.DILATION_RATIO:
                case Results.UserDataSolidVars.PEAK_B:
                case Results.UserDataSolidVars.RES_B:
                case Results.UserDataSolidVars.PEAK_C:
                case Results.UserDataSolidVars.RES_C:
                case Results.UserDataSolidVars.PEAK_D:
                case Results.UserDataSolidVars.RES_D:
                case Results.UserDataSolidVars.WAVINESS:
                case Results.UserDataSolidVars.RES_WAVINESS:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// SHANSEP reuses the Hoek-Brown s and a pairs and the maximum and residual shear
        /// strengths, and adds its own m pair.
        /// </summary>
        private static bool isShansepProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.RES_TENSILE_STRENGTH:
                case Results.UserDataSolidVars.PEAK_S:
                case Results.UserDataSolidVars.RES_S:
                case Results.UserDataSolidVars.PEAK_A:
                case Results.UserDataSolidVars.RES_A:
                case Results.UserDataSolidVars.PEAK_M:
                case Results.UserDataSolidVars.RES_M:
                case Results.UserDataSolidVars.MAX_SHEAR_STRENGTH:
                case Results.UserDataSolidVars.RES_SHEAR_STRENGTH:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The vertical stress ratio model has tensile, maximum, ratio and minimum values, each as
        /// a peak and residual pair.
        /// </summary>
        private static bool isVerticalStressRatioProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.RES_TENSILE_STRENGTH:
                case Results.UserDataSolidVars.MAX_SHEAR_STRENGTH:
                case Results.UserDataSolidVars.RES_SHEAR_STRENGTH:
                case Results.UserDataSolidVars.VERTICAL_STRESS_RATIO:
                case Results.UserDataSolidVars.RES_VERTICAL_STRESS_RATIO:
                case Results.UserDataSolidVars.MIN_SHEAR_STRENGTH:
                case Results.UserDataSolidVars.RES_MIN_SHEAR_STRENGTH:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// CHSoil strength: cohesion, tensile strength and dilation plus the failure and normally
        /// consolidated friction angles, the failure ratio and the constant-volume angle.
        /// </summary>
        private static bool isChSoilProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.FRIC_ANGLE_FAILURE:
                case Results.UserDataSolidVars.FAIL_RATIO:
                case Results.UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
                case Results.UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// CHSoil's set plus Beta and the two cap values, ten variables.
        /// </summary>
        private static bool isCySoilProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.BETA:
                case Results.UserDataSolidVars.FRIC_ANGLE_FAILURE:
                case Results.UserDataSolidVars.FAIL_RATIO:
                case Results.UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
                case Results.UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
                case Results.UserDataSolidVars.ALFA_CAP:
                case Results.UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the CySoil set without ALFA_CAP.
        /// </summary>
        private static bool isDoubleYieldProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.BETA:
                case Results.UserDataSolidVars.FRIC_ANGLE_FAILURE:
                case Results.UserDataSolidVars.FAIL_RATIO:
                case Results.UserDataSolidVars.FRIC_ANGLE_NORM_CONS:
                case Results.UserDataSolidVars.CONST_VOL_FRIC_ANGLE:
                case Results.UserDataSolidVars.NORM_CONS_CAP_PRESSURE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Peak Mohr-Coulomb values plus initial mean stress, failure ratio, the two void-ratio
        /// values, K0 and OCR stress.
        /// </summary>
        private static bool isHardeningSoilProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.INITIAL_MEAN_STRESS:
                case Results.UserDataSolidVars.FAIL_RATIO:
                case Results.UserDataSolidVars.E_0:
                case Results.UserDataSolidVars.E_MAX:
                case Results.UserDataSolidVars.K0_NORM_CONSOLIDATION:
                case Results.UserDataSolidVars.OCR_STRESS:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Peak Mohr-Coulomb values plus kappa, lambda, initial mean stress, K0 and OCR stress.
        /// </summary>
        private static bool isSoftSoilProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.KAPPA:
                case Results.UserDataSolidVars.LAMBDA:
                case Results.UserDataSolidVars.INITIAL_MEAN_STRESS:
                case Results.UserDataSolidVars.K0_NORM_CONSOLIDATION:
                case Results.UserDataSolidVars.OCR_STRESS:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The soft soil set plus MU, which is the only difference between the two.
        /// </summary>
        private static bool isSoftSoilCreepProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.KAPPA:
                case Results.UserDataSolidVars.LAMBDA:
                case Results.UserDataSolidVars.INITIAL_MEAN_STRESS:
                case Results.UserDataSolidVars.K0_NORM_CONSOLIDATION:
                case Results.UserDataSolidVars.OCR_STRESS:
                case Results.UserDataSolidVars.MU:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Peak Mohr-Coulomb values plus the ten swelling-specific parameters.
        /// </summary>
        private static bool isSwellingRockProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.PEAK_FRIC_ANGLE:
                case Results.UserDataSolidVars.PEAK_COHESION:
                case Results.UserDataSolidVars.TENSILE_STRENGTH:
                case Results.UserDataSolidVars.DILATION_ANGLE:
                case Results.UserDataSolidVars.A0:
                case Results.UserDataSolidVars.A_PLASTIC:
                case Results.UserDataSolidVars.A_ELASTIC:
                case Results.UserDataSolidVars.MAX_PLASTIC_VOL_STRAIN:
                case Results.UserDataSolidVars.K_SWELL_NORMAL:
                case Results.UserDataSolidVars.K_SWELL_TANGENTIAL:
                case Results.UserDataSolidVars.MAX_SWELL_STRESS_NORMAL:
                case Results.UserDataSolidVars.MAX_SWELL_STRESS_TANGENTIAL:
                case Results.UserDataSolidVars.MIN_SWELL_STRESS:
                case Results.UserDataSolidVars.SIGMA_COUPLING:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Works like getAllUserDataVarsForStrengthType but for stiffness models: every variable is
        /// tested against the model's predicate and kept in enum order. Types with no case return
        /// an empty list. Example: ISOTROPIC yields the six loading and unloading Young's modulus
        /// and Poisson's ratio variables.
        /// </summary>
        public static List<UserDataSolidVars > getAllUserDataVarsForStiffnessType( MaterialStiffnessType type )
        {
            List<UserDataSolidVars> vars = new List<UserDataSolidVars>();

            for (int i = 0; i < (int)UserDataSolidVars.NUM_VARS; i++)
            {
                UserDataSolidVars dataType = (UserDataSolidVars)i;
                switch (type)
                {
                    case MaterialStiffnessType.ISOTROPIC:
                        if (!isIsotropicProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.TRANSVERSELY_ISOTROPIC:
                        if (!isTransverselyIsotropicProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.ORTHOTROPIC:
                        if (!isOrthotropicProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.DUNCAN_CHANG_HYPERBOLIC:
                        if (!isDuncanChangHyperbolicProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.NON_LINEAR_ISOTROPIC:
                        if (!isNonLinearIsotropicProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    // The isotropic stiffness used with Cam-Clay strength and the Barcelona Basic
                    // stiffness both report only Poisson's ratio and shear modulus.
                    case MaterialStiffnessType.ISOTROPIC_FOR_CAMCLAY_STRENGTH:
                    case MaterialStiffnessType.BARCELONA_BASIC:
                        if (!isIsotropicCamClayProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.NORSAND_STIFFNESS:
                        if (!isNorsandStiffnessProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.MANZARI_AND_DAFALIAS_STIFFNESS:
                        if (!isManzariAndDafaliasStiffnessProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.CH_SOIL_STIFFNESS:
                        if (!isChSoilStiffnessProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    // CySoil and double yield share one stiffness set.
                    case MaterialStiffnessType.CY_SOIL_STIFFNESS:
                    case MaterialStiffnessType.DOUBLE_YIELD_STIFFNESS:
                        if (!isCySoilStiffnessProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS:
                        if (!isHardeningSoilStiffnessProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.HARDENING_SOIL_STIFFNESS_SMALL_STRAIN:
                        if (!isHardeningSoilWithSmallStrainStiffnessProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    // Soft soil and soft soil creep share one stiffness set.
                    case MaterialStiffnessType.SOFT_SOIL:
                    case MaterialStiffnessType.SOFT_SOIL_CREEP:
                        if (!isSoftSoilStiffnessProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;

                    case MaterialStiffnessType.SWELLING_ROCK:
                        if (!isSwellingRockStiffnessProperty(dataType))
                            continue;
                        vars.Add(dataType);
                        break;
                }

            }

            return vars;
        }

        /// <summary>
        /// Loading and unloading values of Young's modulus, residual Young's modulus and Poisson's
        /// ratio.
        /// </summary>
        private static bool isIsotropicProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.YOUNGS_MODULUS_L:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_U:
                case Results.UserDataSolidVars.RES_YOUNGS_MODULUS_L:
                case Results.UserDataSolidVars.RES_YOUNGS_MODULUS_U:
                case Results.UserDataSolidVars.POISSONS_RATIO_L:
                case Results.UserDataSolidVars.POISSONS_RATIO_U:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Uses only the second direction vector (EVEC_2), the combined E1/Ez modulus, E2, v12, v13
        /// and the plain shear modulus pair: sixteen variables.
        /// </summary>
        private static bool isTransverselyIsotropicProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.SHEAR_MODULUS_L:
                case Results.UserDataSolidVars.SHEAR_MODULUS_U:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_13_L:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_13_U:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_2_L:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_2_U:
                case Results.UserDataSolidVars.POISSONS_RATIO_12_L:
                case Results.UserDataSolidVars.POISSONS_RATIO_12_U:
                case Results.UserDataSolidVars.POISSONS_RATIO_13_L:
                case Results.UserDataSolidVars.POISSONS_RATIO_13_U:
                case Results.UserDataSolidVars.EVEC_2_X_L:
                case Results.UserDataSolidVars.EVEC_2_X_U:
                case Results.UserDataSolidVars.EVEC_2_Y_L:
                case Results.UserDataSolidVars.EVEC_2_Y_U:
                case Results.UserDataSolidVars.EVEC_2_Z_L:
                case Results.UserDataSolidVars.EVEC_2_Z_U:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Three moduli, three Poisson's ratios and three shear moduli, each as a loading and
        /// unloading pair, plus the first two direction vectors; EVEC_3 components are not part of
        /// this set.
        /// </summary>
        private static bool isOrthotropicProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.YOUNGS_MODULUS_1_L:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_1_U:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_2_L:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_2_U:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_3_L:
                case Results.UserDataSolidVars.YOUNGS_MODULUS_3_U:
                case Results.UserDataSolidVars.POISSONS_RATIO_12_L:
                case Results.UserDataSolidVars.POISSONS_RATIO_12_U:
                case Results.UserDataSolidVars.POISSONS_RATIO_13_L:
                case Results.UserDataSolidVars.POISSONS_RATIO_13_U:
                case Results.UserDataSolidVars.POISSONS_RATIO_23_L:
                case Results.UserDataSolidVars.POISSONS_RATIO_23_U:
                case Results.UserDataSolidVars.SHEAR_MODULUS_12_L:
                case Results.UserDataSolidVars.SHEAR_MODULUS_12_U:
                case Results.UserDataSolidVars.SHEAR_MODULUS_13_L:
                case Results.UserDataSolidVars.SHEAR_MODULUS_13_U:
                case Results.UserDataSolidVars.SHEAR_MODULUS_23_L:
                case Results.UserDataSolidVars.SHEAR_MODULUS_23_U:
                case Results.UserDataSolidVars.EVEC_1_X_L:
                case Results.UserDataSolidVars.EVEC_1_X_U:
                case Results.UserDataSolidVars.EVEC_1_Y_L:
                case Results.UserDataSolidVars.EVEC_1_Y_U:
                case Results.UserDataSolidVars.EVEC_1_Z_L:
                case Results.UserDataSolidVars.EVEC_1_Z_U:
                case Results.UserDataSolidVars.EVEC_2_X_L:
                case Results.UserDataSolidVars.EVEC_2_X_U:
                case Results.UserDataSolidVars.EVEC_2_Y_L:
                case Results.UserDataSolidVars.EVEC_2_Y_U:
                case Results.UserDataSolidVars.EVEC_2_Z_L:
                case Results.UserDataSolidVars.EVEC_2_Z_U:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Seven Duncan-Chang parameters plus the single Poisson's ratio.
        /// </summary>
        private static bool isDuncanChangHyperbolicProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.MODULUS_NUMBER:
                case Results.UserDataSolidVars.BULK_MODULUS:
                case Results.UserDataSolidVars.MODULUS_EXP_N:
                case Results.UserDataSolidVars.BULK_MODULUS_EXP_M:
                case Results.UserDataSolidVars.ATMOSPHERIC_PRESSURE:
                case Results.UserDataSolidVars.FAILURE_RATIO:
                case Results.UserDataSolidVars.UNLOADING_MODULUS_NUMBER:
                case Results.UserDataSolidVars.POISSONS_RATIO:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Includes the residual Young's modulus pair but not YOUNGS_MODULUS_L or _U, and adds the
        /// non-linear parameters as loading and unloading pairs: twenty-two variables.
        /// </summary>
        private static bool isNonLinearIsotropicProperty(UserDataSolidVars dataType)
        {
            switch(dataType)
            {
                case Results.UserDataSolidVars.RES_YOUNGS_MODULUS_L:
                case Results.UserDataSolidVars.RES_YOUNGS_MODULUS_U:
                case Results.UserDataSolidVars.POISSONS_RATIO_L:
                case Results.UserDataSolidVars.POISSONS_RATIO_U:
                case Results.UserDataSolidVars.INITIAL_E_L:
                case Results.UserDataSolidVars.INITIAL_E_U:
                case Results.UserDataSolidVars.ALPHA_L:
                case Results.UserDataSolidVars.ALPHA_U:
                case Results.UserDataSolidVars.PREF_L:
                case Results.UserDataSolidVars.PREF_U:
                case Results.UserDataSolidVars.A_PARAMETER_L:
                case Results.UserDataSolidVars.A_PARAMETER_U:
                case Results.UserDataSolidVars.B_PARAMETER_L:
                case Results.UserDataSolidVars.B_PARAMETER_U:
                case Results.UserDataSolidVars.M_PARAMETER_L:
                case Results.UserDataSolidVars.M_PARAMETER_U:
                case Results.UserDataSolidVars.GAMMA_MAX_L:
                case Results.UserDataSolidVars.GAMMA_MAX_U:
                case Results.UserDataSolidVars.GAMMA_Y_L:
                case Results.UserDataSolidVars.GAMMA_Y_U:
                case Results.UserDataSolidVars.R_PARAMETER_L:
                case Results.UserDataSolidVars.R_PARAMETER_U:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only the plain Poisson's ratio and shear modulus, with no loading and unloading split.
        /// </summary>
        private static bool isIsotropicCamClayProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.POISSONS_RATIO:
                case Results.UserDataSolidVars.SHEAR_MODULUS:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Poisson's ratio plus the pressure-dependent shear modulus values.
        /// </summary>
        private static bool isNorsandStiffnessProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.POISSONS_RATIO:
                case Results.UserDataSolidVars.SHEAR_MODULUS_REF_PRESSURE:
                case Results.UserDataSolidVars.REF_PRESSURE_FOR_G:
                case Results.UserDataSolidVars.MODULUS_EXPONENT:
                case Results.UserDataSolidVars.MIN_SHEAR_MODULUS:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Four stiffness parameters, none shared with other stiffness sets.
        /// </summary>
        private static bool isManzariAndDafaliasStiffnessProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.G0_PARAMETER:
                case Results.UserDataSolidVars.V_PARAMETER:
                case Results.UserDataSolidVars.PATM_PARAMETER:
                case Results.UserDataSolidVars.INITIAL_VOID_RATIO:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// CHSoil stiffness: reference shear and bulk moduli, their exponents and the reference
        /// pressure; Poisson's ratio is not included.
        /// </summary>
        private static bool isChSoilStiffnessProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.G_REF:
                case Results.UserDataSolidVars.N_G:
                case Results.UserDataSolidVars.K_REF:
                case Results.UserDataSolidVars.M_K:
                case Results.UserDataSolidVars.REF_PRESSURE:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shares M_K and REF_PRESSURE with CHSoil and adds Poisson's ratio, the isotropic
        /// reference bulk modulus and R K.
        /// </summary>
        private static bool isCySoilStiffnessProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.POISSONS_RATIO:
                case Results.UserDataSolidVars.M_K:
                case Results.UserDataSolidVars.REF_PRESSURE:
                case Results.UserDataSolidVars.K_REF_ISO:
                case Results.UserDataSolidVars.R_K:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Seven values: Poisson's ratio, reference pressure, the three hardening-soil reference
        /// moduli, m and the pressure limit.
        /// </summary>
        private static bool isHardeningSoilStiffnessProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.POISSONS_RATIO:
                case Results.UserDataSolidVars.REF_PRESSURE:
                case Results.UserDataSolidVars.E_REF_50:
                case Results.UserDataSolidVars.E_REF_OED:
                case Results.UserDataSolidVars.E_REF_UR:
                case Results.UserDataSolidVars.M:
                case Results.UserDataSolidVars.P_LIMIT:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The hardening-soil stiffness set plus G0_REF and GAMMA_07.
        /// </summary>
        private static bool isHardeningSoilWithSmallStrainStiffnessProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.POISSONS_RATIO:
                case Results.UserDataSolidVars.REF_PRESSURE:
                case Results.UserDataSolidVars.E_REF_50:
                case Results.UserDataSolidVars.E_REF_OED:
                case Results.UserDataSolidVars.E_REF_UR:
                case Results.UserDataSolidVars.M:
                case Results.UserDataSolidVars.P_LIMIT:
                case Results.UserDataSolidVars.G0_REF:
                case Results.UserDataSolidVars.GAMMA_07:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only Poisson's ratio and the pressure limit.
        /// </summary>
        private static bool isSoftSoilStiffnessProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.POISSONS_RATIO:
                case Results.UserDataSolidVars.P_LIMIT:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shear modulus plus the bedding-plane normal and the bedding-relative moduli and
        /// Poisson's ratios: eight variables.
        /// </summary>
        private static bool isSwellingRockStiffnessProperty(UserDataSolidVars dataType)
        {
            switch (dataType)
            {
                case Results.UserDataSolidVars.SHEAR_MODULUS:
                case Results.UserDataSolidVars.NORMAL_BEDDING_X:
                case Results.UserDataSolidVars.NORMAL_BEDDING_Y:
                case Results.UserDataSolidVars.NORMAL_BEDDING_Z:
                case Results.UserDataSolidVars.ELASTIC_MOD_TANGENTIAL:
                case Results.UserDataSolidVars.ELASTIC_MOD_NORMAL:
                case Results.UserDataSolidVars.POISSONS_RATIO_OUT_BEDDING:
                case Results.UserDataSolidVars.POISSONS_RATIO_IN_BEDDING:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// NUM_ERRORS is the count sentinel, following the same pattern as the other enums here.
        /// </summary>
        public enum EngineError
        {
            NONE,
            NORESULTS,
            NONCONVERGENCE,

            NUM_ERRORS
        };

        public enum RangeReadiness
        {
            NOT_APPLICABLE,
            NOT_YET_COMPUTED, // better throw yellow 'not yet computed' icon
            RANGE_READY
        };

        /// <summary>
        /// The Description texts on these members are what SRFDataTypeToName returns for display.
        /// </summary>
        public enum SRFDataType
        {
            [Description("Value")] VALUE,
            [Description("Maximum Displacement")] MAX_DISPLACEMENT,
            [Description("Convergence")] CONVERGENCE,
        }

        /// <summary>
        /// Gives one user-facing message for the engine log of baseFilename, or null when the log
        /// shows neither problem. An unfinished compute takes priority, so the convergence check
        /// runs only when getDidNotCompute returns false.
        /// </summary>
        public static string getComputeProblemString(string baseFilename, RS3Project stageSource)
        {
            string ret = null;
            int failureStage;
            // failureStage from this call is not used; only the boolean matters for the error
            // text.
            if (getDidNotCompute(baseFilename, stageSource, out failureStage))
            {
                ret = "Error: The engine did not finish computing.";
            }
            else if (getDidNotConverge(baseFilename, stageSource, out failureStage))
            {
                // failureStage is 0-based, so +1 shows the stage number as users count it.
                // Example: a log whose last "STAGE: 4" line comes before the iteration-limit line
                // gives failureStage 3 and the text "stage 4".
                ret = "Warning: The number of iterations exceeded the maximum number allowable in stage " + (failureStage + 1) + "." + Environment.NewLine +
                                 "Convergence may not have been established or the problem is unstable.";
            }
            return ret;
        }

        /// <summary>
        /// Scans the engine log line by line and remembers the stage from the last "STAGE: " line
        /// as a 0-based index. At the first line mentioning the iteration limit it stops and
        /// reports non-convergence. The result is true only if that stage index is at most
        /// NumStages - 1. A missing log, an unreadable log or no limit line gives false with the
        /// stage set to -1.
        /// </summary>
        public static bool getDidNotConverge(string baseFilename, RS3Project stageSource, out int nonConvergenceStage)
        {
            bool ret = false;
            // -1 means "no stage seen". It stays -1 if the limit line appears before any STAGE
            // line, and -1 <= NumStages - 1 then still reports true.
            nonConvergenceStage = -1;

            bool didNotConverge = false;

            // The log sits in the results folder derived from baseFilename (see
            // getResultsFolderName).
            string logFilename = getEngineLogFilename(baseFilename);

            // nonconvergence:
            //Iteration count = Maximum number of iterations = 1000

            if (Alphaleonis.Win32.Filesystem.File.Exists(logFilename))
            {

                try
                {
                    // The file is opened read-only with FileMode.Open, and the using block
                    // disposes the reader, and with it the stream, on every path out, including
                    // the break below.
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(Alphaleonis.Win32.Filesystem.File.Open(logFilename, FileMode.Open, System.IO.FileAccess.Read)))
                    {
                        string line = reader.ReadLine();
                        while (line != null)
                        {
                            // Compares the first seven characters with "STAGE: " using
                            // String.Compare, which is culture-sensitive and case-sensitive here.
                            // A line shorter than the prefix cannot match because the compared
                            // lengths differ.
                            if (String.Compare(line, 0, "STAGE: ", 0, "STAGE: ".Length) == 0)
                            {
                                var split = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                // Splitting on spaces with empty entries removed turns "STAGE: 3"
                                // into ["STAGE:", "3"], so split[1] is the stage number. Only
                                // IOException is caught below, so a line with no number after the
                                // prefix makes the indexing or Convert.ToInt32 throw to the
                                // caller.
                                nonConvergenceStage = Convert.ToInt32(split[1]);
                                // The log counts stages from 1; the decrement makes the value
                                // 0-based to match stage indices elsewhere (for example "STAGE: 3"
                                // becomes 2).
                                nonConvergenceStage--;
                            }
                            else if (line.IndexOf("Iteration count = Maximum number of iterations") != -1)
                            {
                                // Stopping at the first limit line keeps the stage of the last
                                // STAGE line read before it, so an earlier non-convergence is
                                // reported rather than a later one.
                                didNotConverge = true;
                                break;
                            }
                            line = reader.ReadLine();
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                    // A log that cannot be read, for example while another process holds it, is
                    // treated as "no non-convergence" instead of raising an error.
                    didNotConverge = false;
                }
            }

            if (didNotConverge)
            {
                // Example: 5 stages and a limit reached in 0-based stage 3 gives 3 <= 4, so true.
                // A log describing more stages than the project now has, say stage 6 of an older
                // run, gives 5 <= 4, so false.
                ret = (nonConvergenceStage <= stageSource.NumStages - 1);
            }
            else
            {
                // Resetting keeps the out value at -1 whenever false is returned for lack of
                // non-convergence, even if STAGE lines were read.
                nonConvergenceStage = -1;
            }
            return ret;
        }

        /// <summary>
        /// Asks the main getDidNotCompute with stage0Based set to NumStages, so any stage within
        /// the project counts, and then turns its 1-based "first stage in question" into a 0-based
        /// failure stage. Example: 5 stages and stage 3 started but not finished gives
        /// goodUntilStage1Based 3 and engineFailureStage 2. The -1 "nothing to report" value passes
        /// through unchanged.
        /// </summary>
        public static bool getDidNotCompute(string baseFilename, IStagedProject stageSource, out int engineFailureStage)
        {
            int goodUntilStage1Based;
            // The inner call returns 0 only when the log could not be read, or when its last STAGE
            // line reads 0 with no completion marker after it; a log with no STAGE lines gives 1
            // because of the increment there.
            bool ret = getDidNotCompute(baseFilename, stageSource.NumStages, stageSource, out goodUntilStage1Based);
            if (goodUntilStage1Based == 0) { // if compute error at initial stage, engine log has no stage info...
                engineFailureStage = 0;
                return ret;
            }
            if (goodUntilStage1Based == -1)
            { // not yet computed
                engineFailureStage = -1;
                return ret;
            }
            // Any other value is 1-based, so subtract one. Example: goodUntilStage1Based 4 gives
            // engineFailureStage 3.
            engineFailureStage = goodUntilStage1Based - 1;
            return ret;
        }

        /// <summary>
        /// Same log scan as the project version, but compares against the caller's 0-based stage.
        /// True means non-convergence happened at or before that stage. Example: a limit reached in
        /// 0-based stage 2 gives true for stage0Based 4 and false for stage0Based 1.
        /// </summary>
        public static bool getDidNotConverge(string baseFilename, int stage0Based, IStagedProject stageSource)
        {
            bool ret = false;
            int nonConvergenceStage = -1;

            bool didNotConverge = false;

            string logFilename = getEngineLogFilename(baseFilename);

            // nonconvergence:
            //Iteration count = Maximum number of iterations = 1000

            if (Alphaleonis.Win32.Filesystem.File.Exists(logFilename))
            {
                try
                {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(Alphaleonis.Win32.Filesystem.File.Open(logFilename, FileMode.Open, System.IO.FileAccess.Read)))
                    {
                        string line = reader.ReadLine();
                        while (line != null)
                        {
                            if (String.Compare(line, 0, "STAGE: ", 0, "STAGE: ".Length) == 0)
                            {
                                var split = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                nonConvergenceStage = Convert.ToInt32(split[1]);
                                nonConvergenceStage--;
                            }
                            else if (line.IndexOf("Iteration count = Maximum number of iterations") != -1)
                            {
                                didNotConverge = true;
                                break;
                            }
                            line = reader.ReadLine();
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                    didNotConverge = false;
                }
            }

            // nonConvergenceStage is local here, so resetting it to -1 has no effect outside the
            // method; only ret reaches the caller.
            if (didNotConverge)
                ret = (nonConvergenceStage <= stage0Based);
            else
                nonConvergenceStage = -1;

            // Returns false when the log is missing or unreadable, as in the other overload.
            return ret;
        }

        // MARK: "Results Ready" functions
        // if number of stages in log file is less than number of stages in project file, then the analysis (possibly) hasn't been re-computed for the project after changing its stages
        public static bool getDidNotCompute(string baseFilename, int stage0Based, IStagedProject stageSource, out int goodUntilStage1Based)
        {
            // The log is read to the end. Each "STAGE: " line records its stage number and marks
            // the stage as unfinished; a later "Time to write results:", "Old groundwater results
            // were used" or "Time to recover results:" line marks it finished. After the loop the
            // flag therefore shows whether the last stage started also finished.
            bool ret = false;
            // 0 is the starting value, kept when no STAGE line is found; the method sets -1 itself
            // when there is nothing to report.
            goodUntilStage1Based = 0;

            string engineLogFilename = getEngineLogFilename(baseFilename);
            if (Alphaleonis.Win32.Filesystem.File.Exists(engineLogFilename))
            {
                // Despite its name, the flag is true while a started stage has not yet shown any
                // of the three completion lines.
                bool logFileHasNoValidData = false;
                try
                {
                using (System.IO.StreamReader file = new System.IO.StreamReader(Alphaleonis.Win32.Filesystem.File.Open(engineLogFilename, FileMode.Open, System.IO.FileAccess.Read)))
                {
                    string line = file.ReadLine();
                    while (line != null)
                    {
                        // Stage lines are matched by prefix as in getDidNotConverge. Here the
                        // number is kept 1-based, so "STAGE: 3" sets goodUntilStage1Based to 3.
                        if (String.Compare(line, 0, "STAGE: ", 0, "STAGE: ".Length) == 0)
                        {
                            // Each new stage resets the flag to "unfinished" until a completion
                            // line follows it.
                            logFileHasNoValidData = true;
                            var split = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            // Only IOException is caught, so a STAGE line with no number after the
                            // prefix throws to the caller.
                            goodUntilStage1Based = Convert.ToInt32(split[1]);
                        }
                        else if ( String.Compare(line, 0, "Time to write results:", 0, "Time to write results:".Length) == 0)
                        {
                            // Any one of the three completion lines clears the flag; the matching
                            // is by prefix, as for STAGE lines.
                            logFileHasNoValidData = false;
                        }
                        else if ( String.Compare(line, 0, "Old groundwater results were used", 0, "Old groundwater results were used".Length) == 0)
                        {
                            logFileHasNoValidData = false;
                        }
                        else if ( String.Compare(line, 0, "Time to recover results:", 0, "Time to recover results:".Length) == 0)
                        {
                            logFileHasNoValidData = false;
                        }

                        line = file.ReadLine();
                    }
                }
                }
                catch (System.IO.IOException)
                {
                    // An unreadable log is handled as incomplete from the first stage: with the
                    // flag set and the count 0, no increment follows, and any stage0Based of -1 or
                    // more gives 0 <= stage0Based + 1, so true.
                    logFileHasNoValidData = true;
                    goodUntilStage1Based = 0;
                }

                // The log also counts as incomplete when it reaches fewer stages than the project
                // now has, for example after stages were added. In that case the stage is in
                // question when it lies at or after the first stage with no results.
                if (logFileHasNoValidData || goodUntilStage1Based < stageSource.NumStages)
                {
                    // A last stage that finished has its results: the first missing one follows it.
                    if (!logFileHasNoValidData) goodUntilStage1Based++;
                    // Example with 5 stages and stage 3 started but not finished: stage0Based 2
                    // gives 3 <= 3, so true. stage0Based 1 gives 3 <= 2, so false.
                    ret = goodUntilStage1Based <= stage0Based+1; // +1 because missing stage data truncates the array + 1 for one-based)
                }
                else
                    goodUntilStage1Based = -1;
            }
            else
                goodUntilStage1Based = -1;

            // Example with 5 stages, all five finished: 5 < 5 fails, so goodUntilStage1Based
            // becomes -1 and the result is false. If instead three stages finished and the project
            // now has five, the count becomes 4, and stage0Based 3 gives 4 <= 4, so true.
            return ret;
        }


        // Reads the CRC stored in the header of the misc results file
        public static ulong getComputeFileCRCFromResults(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            // 0 is returned when the misc results file for this stage or SRF value cannot be
            // opened. A stored CRC of 0 therefore cannot be told apart from a missing file.
            ulong ret = 0;
            string misc_filename = getResultsMiscFilename(baseFilename, stage, srf, stageSource, srfSource);
            TokenFileReader reader = new TokenFileReader();

            // The misc file name comes from getResultsMiscFilename, so stage and SRF value pick
            // the same numbered file the engine wrote.
            if (reader.Open(misc_filename)) // open file on disk
            {
                // The header fields are read one after another from this token onward, so the
                // reads below must keep their order and types: a double version, a UInt64 size,
                // then the UInt64 CRC.
                reader.SeekToToken("HEADER");
                reader.Reader.ReadDouble(); //version 1

                reader.Reader.ReadUInt64(); // size
                // The version and size values are read only to move past them; only the CRC is
                // kept.
                ret = reader.Reader.ReadUInt64(); // CRC passed at the time of writing

                reader.Close();
            }
            return ret;
        }

        //Computes the CRC of the data in the results files and returns it
        public static ulong getResultsDataCRC(string filename)
        {
            // The whole computation is delegated to RFCPersistence for the given file path; no
            // results-folder name is built here.
            return RFCPersistence.GetCRCFromFile(filename);
        }
        //// MARK: Filename Utilities

        // Equivalent to RS2Compute::getEngineRecoveryWriteLogFilename
        public static string getEngineRecoveryWriteLogFilename(string baseFilename)
        {
            // Each engine file sits directly inside the results folder; for example, a base of
            // "model" gives "model" + separator + "r-write.log".
            return getResultsFolderName(baseFilename) + "r-write.log";
        }
        // Equivalent to RS2Compute::getEngineRecoveryReadLogFilename
        public static string getEngineRecoveryReadLogFilename(string baseFilename)
        {
            // Read-side counterpart of the recovery write log, in the same folder.
            return getResultsFolderName(baseFilename) + "r-read.log";
        }

        public static string getEngineLogFilename(string baseFilename)
        {
            // The log that getDidNotCompute and both getDidNotConverge overloads scan.
            return getResultsFolderName(baseFilename) + "engine.log";
        }
        public static string getEngineErrorFilename(string baseFilename)
        {
            // Same folder as engine.log, with the .err extension.
            return getResultsFolderName(baseFilename) + "engine.err";
        }
        public static string getEngineCRCFilename(string baseFilename)
        {
            // Same folder, engine.crc.
            return getResultsFolderName(baseFilename) + "engine.crc";
        }

        public static string getInterstageSrfFilename(string baseFilename)
        {
            // Uses the SRF_ALL prefix, so the file is "srf.log" in the results folder, with no
            // stage number in its name.
            return getResultsFolderName(baseFilename) + RESULTS_FILE_PREFIXES[(int)FileTypes.SRF_ALL] + ".log";
        }
        //example for project misc: scratch.fez-results/misc-001.rs3results

        public static string getResultsMiscFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            // The file name joins the "misc" prefix, a dash, the zero-padded stage text and the
            // .rs3results extension.
            return getResultsFolderName(baseFilename) + RESULTS_FILE_PREFIXES[(int)FileTypes.MISC] + "-" +
                   getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }

        /// <summary>
        /// Chooses the per-material file name builder. SPRINGS share the solids file, and any
        /// material without a case, including DYNAMIC, gives "".
        /// </summary>
        public static string getResultsFilename(RS3.Results.Material mat, string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            string ret = "";
            switch (mat)
            {
                // Putting default first has no effect on matching; C# picks a case by value, not
                // by position.
                default: break;
                case Material.SOLIDS: ret = ResultsSolidsMetaData.getResultsSolidsFilename(baseFilename, stage, srf, stageSource, srfSource); break;
                // Spring results are read from the solids results file, so both materials resolve
                // to the same path.
                case Material.SPRINGS: ret = ResultsSolidsMetaData.getResultsSolidsFilename(baseFilename, stage, srf, stageSource, srfSource); break;
                case Material.LINERS: ret = ResultsLinersMetaData.getResultsLinersFilename(baseFilename, stage, srf, stageSource, srfSource); break;
                case Material.JOINTS: ret = ResultsJointsMetaData.getResultsJointsFilename(baseFilename, stage, srf, stageSource, srfSource); break;
                case Material.BOLTS: ret = ResultsBoltsMetaData.getResultsBoltsFilename(baseFilename, stage, srf, stageSource, srfSource); break;
                case Material.BEAMS: ret = ResultsBeamsForepolesPilesMetaData.getResultsBeamsFilename(baseFilename, stage, srf, stageSource, srfSource); break;
            }

            return ret;
        }

        // Equivalent to RS2Compute::getResultsStageFilenameText
        public static string getResultsFilenameStageText(Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            // The digit count is 1 + floor(log10(NumStages)): 5 stages give 1 digit, 12 give 2 and
            // 100 give 3, so all ordinary stage numbers share one width.
            int numDigitsNeeded = 1 + (int)Math.Log10((double)stageSource.NumStages);

            // D is a minimum width, so a number longer than it is not cut. For example, with 9
            // stages and an SRF index of 2, the index 11 is written as "11" even though the format
            // is D1.
            string format = "{0:D" + numDigitsNeeded + "}";
            int stageIndex = -1;
            if (srf == SRFValue.SRFNONE)
            {
                // Regular stages are numbered from 1 by their position in the project. If getIndex
                // gives 2, the index is 3, shown as "03" when there are 12 stages.
                stageIndex = 1 + stageSource.getIndex(stage);
            }
            else
            {
                // SRF results are numbered after all regular stages. Example: 12 stages and
                // srfSource[srf] of 1 give 13. An SRF value missing from srfSource makes the
                // indexer throw KeyNotFoundException.
                stageIndex = stageSource.NumStages + srfSource[srf];
            }
            // The format from numDigitsNeeded is applied here, so every file for the same project
            // uses the same stage-number width.
            return string.Format(format, stageIndex);
        }

        // Equivalent to RS2Compute::getResultsFolderName
        public static string getResultsFolderName(string baseFilename)
        {
            // Trailing spaces in the base name are changed by the
            // ReplaceTrailingSpaceWithUnderscore extension before it becomes a folder path.
            string added_name = baseFilename.ReplaceTrailingSpaceWithUnderscore();
            char dirSeparator = Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar;
            // The trailing separator lets every file-name builder above append a bare file name
            // without adding its own separator.
            return added_name + dirSeparator;
        }
    }
}
