/*
 * Catalogues the result data types for solids, springs and discharge sections: numeric type IDs,
 * display and range orders, names, unit labels, icon paths and result file names. An instance adds
 * per-model state on top: the discharge-section parts of the mesh and cached min/max ranges per
 * type ID. It also reads user-defined types from the shared ResultsCache, whose IDs are any
 * non-dynamic value at or above SOLID_DATA_TYPES.TOTAL_DATA_TYPES. getSolidTypeRequiredDataTypes
 * expands a derived or user type into the base types it needs, and the groundwater checks build on
 * that expansion. Solid ranges are pushed in from outside, while spring ranges are built on demand
 * from per-stage and SRF summaries once every stage has one.
 */
using RFC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using static RS3.Results;

namespace RS3
{
    /// <summary>
    /// The only instance field that ties an object to a model is CachedResults, which the
    /// constructor sets and nothing in the class reassigns; all the tables, enums and
    /// classification helpers are static and need no instance.
    /// </summary>
    public class ResultsSolidsMetaData
    {
        /// <summary>
        /// Keyed store of discharge-section parts so that getDischargeSectionPartFromSectionID can
        /// find a part by section ID instead of scanning a list.
        /// </summary>
        public class DischargeSectionElementCollectionBySectionID : KeyedCollection<int, DischargeSectionInElement>
        {
            /// <summary>
            /// KeyedCollection calls this on every Add, so two parts with the same sectionID cannot
            /// coexist: the second Add throws ArgumentException.
            /// </summary>
            protected override int GetKeyForItem(DischargeSectionInElement item)
            {
                return item.sectionID;
            }
        }

        /// <summary>
        /// Same keyed lookup for per-section result values; because DischargeSectionResults is a
        /// struct, an item read through the indexer is a copy, and changing it leaves the stored
        /// entry as it was.
        /// </summary>
        public class DischargeSectionResultsCollectionBySectionID : KeyedCollection<int, DischargeSectionResults>
        {
            protected override int GetKeyForItem(DischargeSectionResults item)
            {
                return item.sectionID;
            }
        }

        /// <summary>
        /// Added to the node-type span in the next constant: PWP_EXCESS (3) minus X_DISP (0) plus 1
        /// gives 4, and 4 + 8 gives 12.
        /// </summary>
        public const int TOTAL_GROUNDWATER_RESULT_NONCOMPUTED_TYPES = 8;
        /// <summary>
        /// Evaluates to 12, the same count as the entries of GROUNDWATER_DATA_RANGE_ORDER and the
        /// cases accepted by IsSolidTypeAGroundwaterDataType; editing one of these without the
        /// others breaks that match.
        /// </summary>
        public const int TOTAL_GROUNDWATER_RESULT_DATA_TYPES = (int)SOLID_DATA_TYPES.PWP_EXCESS - (int)SOLID_DATA_TYPES.X_DISP + 1 + TOTAL_GROUNDWATER_RESULT_NONCOMPUTED_TYPES;
        /// <summary>
        /// Counts the dynamic types: Z_ACC (5005) minus X_VELO (5000) plus 1 gives 6 velocity and
        /// acceleration types, and Z_DISP (2) minus X_DISP (0) plus 1 gives 3 displacements, so 9
        /// in total, matching the list built by getAllDynamicDataTypes.
        /// </summary>
        public static readonly int TOTAL_DYNAMIC_DATA_TYPES = (int)SOLID_DATA_TYPES.Z_ACC - (int)SOLID_DATA_TYPES.X_VELO + 1 + (int)SOLID_DATA_TYPES.Z_DISP - (int)SOLID_DATA_TYPES.X_DISP + 1;

        /// <summary>
        /// Groups under which solid data types are shown; the enum values double as indices, with
        /// TOTAL_CATEGORIES as the count.
        /// </summary>
        public enum SOLID_DATA_CATEGORIES
        {
            STRAINS,
            STRESSES,
            STRESSES_TOTAL,
            FAILURES,
            DISPLACEMENTS,
            STRENGTH_FACTOR,
            SEEPAGES,
            USERS,
            /// <summary>
            /// Equals 8, the number of real categories above it, so it must stay last.
            /// </summary>
            TOTAL_CATEGORIES
        };

        /// <summary>
        /// Holds each of the 8 real categories exactly once, in display order, which differs from
        /// the enum order only in that STRAINS moves from first place to sixth.
        /// </summary>
        public static readonly SOLID_DATA_CATEGORIES[] SOLID_CATEGORY_DISPLAY_ORDER = { SOLID_DATA_CATEGORIES.STRESSES, 
                                                                                     SOLID_DATA_CATEGORIES.STRESSES_TOTAL,
                                                                                     SOLID_DATA_CATEGORIES.FAILURES, 
                                                                                     SOLID_DATA_CATEGORIES.DISPLACEMENTS, 
                                                                                     SOLID_DATA_CATEGORIES.STRENGTH_FACTOR, 
                                                                                     SOLID_DATA_CATEGORIES.STRAINS, 
                                                                                     SOLID_DATA_CATEGORIES.SEEPAGES,
                                                                                     SOLID_DATA_CATEGORIES.USERS};

        /// <summary>
        /// The enum values are the UInt64 data type IDs used throughout the class: 0 to 46 are
        /// predefined static types, 47 is the count, 5000 to 5005 are velocities and accelerations,
        /// and user-defined types use other IDs at or above 47.
        /// </summary>
        public enum SOLID_DATA_TYPES
        {
            /// <summary>
            /// Values 0 to 4 are node data; IsSolidTypeANodeDataType tests for them with a single
            /// comparison against TOTAL_NODE_TYPES.
            /// </summary>
            X_DISP = 0,
            Y_DISP,
            Z_DISP,
            PWP_EXCESS,
            PWP_TOTAL,
            /// <summary>
            /// Evaluates to 5, the number of node types before it.
            /// </summary>
            TOTAL_NODE_TYPES,
            /// <summary>
            /// Shares the value 5 with TOTAL_NODE_TYPES, so code that names TOTAL_NODE_TYPES as a
            /// data type, as the groundwater tables and the name and unit switches do, means X
            /// discharge velocity.
            /// </summary>
            X_FLUX = TOTAL_NODE_TYPES,
            Y_FLUX,
            Z_FLUX,
            X_GRAD,
            Y_GRAD,
            Z_GRAD,
            SIGMA_XX,
            SIGMA_XY,
            SIGMA_XZ,
            SIGMA_YY,
            SIGMA_YZ,
            SIGMA_ZZ,
            STRAIN_XX,
            STRAIN_XY,
            STRAIN_XZ,
            STRAIN_YY,
            STRAIN_YZ,
            STRAIN_ZZ,
            STRAIN_VOLUMETRIC,
            STRAIN_SHEAR_MAX,
            STRAIN_P_MAJOR,
            STRAIN_P_MEAN,
            STRAIN_P_MINOR,
            STRESS_P_MAJOR,
            STRESS_P_MEAN,
            STRESS_P_MINOR,
            STRESS_MEAN,
            STRESS_DEVIATORIC,
            /// <summary>
            /// Evaluates to 33. Every type from here to STRENGTH_FACTOR except ELEMENT_YIELDS has a
            /// case in getSolidTypeRequiredDataTypes that lists base types; no type below 33 does.
            /// </summary>
            TOTAL_NONCOMPUTED_TYPES,
            /// <summary>
            /// PRESSURE_HEAD and HYDRAULIC_HEAD below both equal 33, which is why switches here
            /// test TOTAL_NONCOMPUTED_TYPES when they mean pressure head.
            /// </summary>
            PRESSURE_HEAD = TOTAL_NONCOMPUTED_TYPES,
            /// <summary>
            /// The other name of PRESSURE_HEAD that the solids reader uses.
            /// </summary>
            HYDRAULIC_HEAD = PRESSURE_HEAD,
            TOTAL_HEAD,
            DISPLACEMENT_TOTAL,
            FLUX_TOTAL,
            GRAD_TOTAL,
            STRESS_P_MAJOR_TOTAL,
            STRESS_P_MEAN_TOTAL,
            STRESS_P_MINOR_TOTAL,
            SIGMA_XX_TOTAL,
            SIGMA_YY_TOTAL,
            SIGMA_ZZ_TOTAL,
            STRESS_MEAN_TOTAL,
            ELEMENT_YIELDS,
            STRENGTH_FACTOR,
            TOTAL_DATA_TYPES,   // This must stay the largest, except for the dynamic types
            /// <summary>
            /// Placed far above TOTAL_DATA_TYPES so that the many "less than TOTAL_DATA_TYPES"
            /// checks exclude these types; solidDataTypeToName and getSolidTypeRequiredDataTypes
            /// recognise them separately through IsSolidTypeADynamicDataType.
            /// </summary>
            X_VELO = 5000,
            Y_VELO,
            Z_VELO,
            X_ACC,
            Y_ACC,
            Z_ACC,
        };

        /// <summary>
        /// The slots of each node-material block of the solids reader: one per predefined type from
        /// TOTAL_NODE_TYPES up to TOTAL_DATA_TYPES (47 - 5 = 42), since derived types up to
        /// STRENGTH_FACTOR are stored there too.
        /// </summary>
        public const int NumNodeMaterialDataTypes = (int)SOLID_DATA_TYPES.TOTAL_DATA_TYPES - (int)SOLID_DATA_TYPES.TOTAL_NODE_TYPES;

        /// <summary>
        /// Holds all 47 predefined static types (0 to 46) once each, and getAllSolidDataTypes reads
        /// exactly TOTAL_DATA_TYPES entries from it, so a new enum value below TOTAL_DATA_TYPES
        /// needs an entry here or that loop indexes past the end.
        /// </summary>
        public static readonly SOLID_DATA_TYPES[] SOLID_DISPLAY_ORDER = { SOLID_DATA_TYPES.STRESS_P_MAJOR,
                                                                          SOLID_DATA_TYPES.STRESS_P_MEAN,
                                                                          SOLID_DATA_TYPES.STRESS_P_MINOR,
                                                                          SOLID_DATA_TYPES.STRESS_MEAN,
                                                                          SOLID_DATA_TYPES.STRESS_DEVIATORIC,
                                                                          SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL,
                                                                          SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL,
                                                                          SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL,
                                                                          SOLID_DATA_TYPES.STRESS_MEAN_TOTAL,
                                                                          SOLID_DATA_TYPES.X_DISP,
                                                                          SOLID_DATA_TYPES.Y_DISP,
                                                                          SOLID_DATA_TYPES.Z_DISP,
                                                                          SOLID_DATA_TYPES.DISPLACEMENT_TOTAL,
                                                                          SOLID_DATA_TYPES.STRAIN_VOLUMETRIC,
                                                                          SOLID_DATA_TYPES.STRAIN_SHEAR_MAX,
                                                                          SOLID_DATA_TYPES.SIGMA_XX,
                                                                          SOLID_DATA_TYPES.SIGMA_YY,
                                                                          SOLID_DATA_TYPES.SIGMA_ZZ,
                                                                          SOLID_DATA_TYPES.SIGMA_XY,
                                                                          SOLID_DATA_TYPES.SIGMA_XZ,
                                                                          SOLID_DATA_TYPES.SIGMA_YZ,
                                                                          SOLID_DATA_TYPES.SIGMA_XX_TOTAL,
                                                                          SOLID_DATA_TYPES.SIGMA_YY_TOTAL,
                                                                          SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL,
                                                                          SOLID_DATA_TYPES.STRAIN_P_MAJOR,
                                                                          SOLID_DATA_TYPES.STRAIN_P_MEAN,
                                                                          SOLID_DATA_TYPES.STRAIN_P_MINOR,
                                                                          SOLID_DATA_TYPES.STRAIN_XX,
                                                                          SOLID_DATA_TYPES.STRAIN_YY,
                                                                          SOLID_DATA_TYPES.STRAIN_ZZ,
                                                                          SOLID_DATA_TYPES.STRAIN_XY,
                                                                          SOLID_DATA_TYPES.STRAIN_XZ,
                                                                          SOLID_DATA_TYPES.STRAIN_YZ,
                                                                          SOLID_DATA_TYPES.PWP_EXCESS,
                                                                          SOLID_DATA_TYPES.PWP_TOTAL,
                                                                          SOLID_DATA_TYPES.PRESSURE_HEAD,
                                                                          SOLID_DATA_TYPES.TOTAL_HEAD,
                                                                          SOLID_DATA_TYPES.X_FLUX,
                                                                          SOLID_DATA_TYPES.Y_FLUX,
                                                                          SOLID_DATA_TYPES.Z_FLUX,
                                                                          SOLID_DATA_TYPES.FLUX_TOTAL,
                                                                          SOLID_DATA_TYPES.X_GRAD,
                                                                          SOLID_DATA_TYPES.Y_GRAD,
                                                                          SOLID_DATA_TYPES.Z_GRAD,
                                                                          SOLID_DATA_TYPES.GRAD_TOTAL,
                                                                          SOLID_DATA_TYPES.ELEMENT_YIELDS,
                                                                          SOLID_DATA_TYPES.STRENGTH_FACTOR
                                                                        };

        /// <summary>
        /// Discharge-section result kinds; TOTAL_DATA_TYPES counts the three real values and must
        /// stay the largest.
        /// </summary>
        public enum DISCHARGE_SECTION_DATA_TYPES : int
        {
            SEEPAGE = 0,
            STORAGE_N = 1,
            STORAGE_N1 = 2,
            TOTAL_DATA_TYPES = 3        // Keep this as largest
        }

        /// <summary>
        /// One section's values, with sectionID as the key used by
        /// DischargeSectionResultsCollectionBySectionID.
        /// </summary>
        public struct DischargeSectionResults
        {
            public int sectionID;
            public double seepage;
            public double storageN;
            public double storageN1;
        }

        /// <summary>
        /// Returns 1 because ELEMENT_YIELDS is the only predefined element type;
        /// GetElementDataTypeIndexForSolidType hands out indices in the range 0 to this count minus
        /// 1.
        /// </summary>
        public static int GetNumPredefinedElementDataTypes()
        {
            return 1;
        }

        /// <summary>
        /// Every discharge-section data type is labelled with the short flow-rate unit, so dataType
        /// does not affect the result.
        /// </summary>
        public static string DischargeSectionDataTypeUnits(DISCHARGE_SECTION_DATA_TYPES dataType, Units units)
        {
            return units.flow_rate(Units.LabelLength.MIN);
        }

        /// <summary>
        /// The 35 non-groundwater predefined types in the order their ranges are handled; together
        /// with the 12 types in GROUNDWATER_DATA_RANGE_ORDER it covers each of the 47 predefined
        /// types once, with no type in both lists.
        /// </summary>
        public static readonly SOLID_DATA_TYPES[] SOLID_DATA_RANGE_ORDER = {SOLID_DATA_TYPES.X_DISP,
                                                                            SOLID_DATA_TYPES.Y_DISP,
                                                                            SOLID_DATA_TYPES.Z_DISP,
                                                                            SOLID_DATA_TYPES.STRESS_P_MAJOR, 
                                                                            SOLID_DATA_TYPES.STRESS_P_MEAN, 
                                                                            SOLID_DATA_TYPES.STRESS_P_MINOR, 
                                                                            SOLID_DATA_TYPES.SIGMA_XX, 
                                                                            SOLID_DATA_TYPES.SIGMA_YY,
                                                                            SOLID_DATA_TYPES.SIGMA_ZZ,
                                                                            SOLID_DATA_TYPES.SIGMA_YZ,
                                                                            SOLID_DATA_TYPES.SIGMA_XZ,
                                                                            SOLID_DATA_TYPES.SIGMA_XY,
                                                                            SOLID_DATA_TYPES.STRESS_MEAN,
                                                                            SOLID_DATA_TYPES.STRESS_DEVIATORIC,
                                                                            SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL, 
                                                                            SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL, 
                                                                            SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL, 
                                                                            SOLID_DATA_TYPES.SIGMA_XX_TOTAL, 
                                                                            SOLID_DATA_TYPES.SIGMA_YY_TOTAL,
                                                                            SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL,
                                                                            SOLID_DATA_TYPES.STRESS_MEAN_TOTAL,
                                                                            SOLID_DATA_TYPES.STRAIN_P_MAJOR, 
                                                                            SOLID_DATA_TYPES.STRAIN_P_MEAN, 
                                                                            SOLID_DATA_TYPES.STRAIN_P_MINOR, 
                                                                            SOLID_DATA_TYPES.STRAIN_XX, 
                                                                            SOLID_DATA_TYPES.STRAIN_YY,
                                                                            SOLID_DATA_TYPES.STRAIN_ZZ,
                                                                            SOLID_DATA_TYPES.STRAIN_YZ,
                                                                            SOLID_DATA_TYPES.STRAIN_XZ,
                                                                            SOLID_DATA_TYPES.STRAIN_XY,
                                                                            SOLID_DATA_TYPES.STRAIN_VOLUMETRIC,
                                                                            SOLID_DATA_TYPES.STRAIN_SHEAR_MAX,
                                                                            SOLID_DATA_TYPES.DISPLACEMENT_TOTAL,
                                                                            SOLID_DATA_TYPES.ELEMENT_YIELDS,
                                                                            SOLID_DATA_TYPES.STRENGTH_FACTOR
                                                                           };
        /// <summary>
        /// The 12 groundwater types in range order; TOTAL_NODE_TYPES stands for X_FLUX (both 5) and
        /// TOTAL_NONCOMPUTED_TYPES for PRESSURE_HEAD (both 33).
        /// </summary>
        public static readonly SOLID_DATA_TYPES[] GROUNDWATER_DATA_RANGE_ORDER = {

                                                                                    SOLID_DATA_TYPES.PWP_EXCESS, 
                                                                                    SOLID_DATA_TYPES.PWP_TOTAL, 
                                                                                    SOLID_DATA_TYPES.TOTAL_NODE_TYPES,
                                                                                    SOLID_DATA_TYPES.Y_FLUX,
                                                                                    SOLID_DATA_TYPES.Z_FLUX,
                                                                                    SOLID_DATA_TYPES.X_GRAD, 
                                                                                    SOLID_DATA_TYPES.Y_GRAD,
                                                                                    SOLID_DATA_TYPES.Z_GRAD,
                                                                                    SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES,
                                                                                    SOLID_DATA_TYPES.TOTAL_HEAD,
                                                                                    SOLID_DATA_TYPES.FLUX_TOTAL,
                                                                                    SOLID_DATA_TYPES.GRAD_TOTAL
                                                                                 };

        /// <summary>
        /// Failure mask layout indexed by LegacySolidGaussPointFailureType: entry n is the bit for
        /// value n, nine single-bit masks in all.
        /// </summary>
        public static readonly UInt64[] LEGACY_SOLID_GAUSS_POINT_FAILURE_BITS = { 0b000000001,              // SHEAR 
                                                                                 0b000000010,              // JOINT1_SHEAR
                                                                                 0b000000100,              // JOINT2_SHEAR
                                                                                 0b000001000,              // JOINT3_SHEAR
                                                                                 0b000010000,              // TENSION
                                                                                 0b000100000,              // JOINT1_TENSION
                                                                                 0b001000000,              // JOINT2_TENSION
                                                                                 0b010000000,              // JOINT3_TENSION
                                                                                 0b100000000,              // CRITICAL
                                                                               };

        /// <summary>
        /// Tests whether the failure mask has the bit for the given legacy failure type set;
        /// jointType must be a LegacySolidGaussPointFailureType value from 0 to 8, otherwise the
        /// array index throws.
        /// </summary>
        public static bool IsFailureElement(UInt64 failBits, int jointType)
        {
            UInt64 bit = LEGACY_SOLID_GAUSS_POINT_FAILURE_BITS[jointType];
            // Comparing the masked value with the bit, rather than with zero, has the same result
            // here because each table entry is a single bit. Example: failBits 0b000010001 with
            // jointType 4 (TENSION) masks to 0b000010000, which equals the bit, so the result is
            // true.
            return (failBits & bit) == bit;
        }

        /// <summary>
        /// Its value order must match LEGACY_SOLID_GAUSS_POINT_FAILURE_BITS because
        /// IsFailureElement uses the value as the index into that table; NUM_TYPES is 9, the table
        /// length.
        /// </summary>
        public enum LegacySolidGaussPointFailureType
        {
            SHEAR,              // 0 must be shear, must match ElementSolidStresses::Gauss_Shear_Flag
            JOINT1_SHEAR,
            JOINT2_SHEAR,
            JOINT3_SHEAR,
            TENSION,
            JOINT1_TENSION,
            JOINT2_TENSION,
            JOINT3_TENSION,
            CRITICAL,
            NUM_TYPES
        };

        /// <summary>
        /// The Description attributes carry the display text for each failure kind; NUM_TYPES
        /// equals 3, the length of SOLID_GAUSS_POINT_FAILURE_BITS.
        /// </summary>
        public enum SolidGaussPointFailureType
        {
            [Description("Shear")]
            SHEAR,              // 0 must be shear, must match ElementSolidStresses::Gauss_Shear_Flag
            [Description("Tension")]
            TENSION,
            [Description("Critical State")]
            CRITICAL,
            NUM_TYPES
        };

        /// <summary>
        /// Three masks in SolidGaussPointFailureType order; they reuse the legacy bit values of
        /// SHEAR, TENSION and CRITICAL (bits 0, 4 and 8).
        /// </summary>
        public static readonly UInt64[] SOLID_GAUSS_POINT_FAILURE_BITS = { 0b000000001,              // SHEAR
                                                                           0b000010000,              // TENSION
                                                                           0b100000000,              // CRITICAL
                                                                         };

        /// <summary>
        /// Joint failure states with display text in Description attributes; NUM_TYPES counts the
        /// four real states.
        /// </summary>
        public enum SolidJointGaussPointFailureType
        {
            [Description("None")]
            NONE,           // 0 must be none , this or'd with the joint failure text to remove the offending character
            [Description("Shear")]
            SHEAR,          // These correlate to the joint failure codes, don't mess up the ordering of those with these
            [Description("Tension")]
            TENSION,
            [Description("Shear and Tension")]
            SHEAR_TENSION,
            NUM_TYPES
        };

        /// <summary>
        /// Spring result types, whose values are also the spring data type IDs; user-defined spring
        /// types use IDs at or above TOTAL_DATA_TYPES (4).
        /// </summary>
        public enum SPRING_DATA_TYPES
        {
            FORCE_X = 0,
            FORCE_Y,
            FORCE_Z,
            FORCE_TOTAL,
            TOTAL_DATA_TYPES
        };


        /// <summary>
        /// Holds all 4 predefined spring types; getAllSpringDataTypes reads
        /// SPRING_DATA_TYPES.TOTAL_DATA_TYPES entries from it, so the two must stay the same
        /// length.
        /// </summary>
        public static readonly SPRING_DATA_TYPES[] SPRING_DISPLAY_ORDER = { SPRING_DATA_TYPES.FORCE_X,
                                                                            SPRING_DATA_TYPES.FORCE_Y,
                                                                            SPRING_DATA_TYPES.FORCE_Z,
                                                                            SPRING_DATA_TYPES.FORCE_TOTAL
        };

        /// <summary>
        /// Null until storeDischargeSections runs and again after clearDischargeSections; the read
        /// methods treat null as "no parts".
        /// </summary>
        private DischargeSectionElementCollectionBySectionID _dischargeSectionElements = null;
        /// <summary>
        /// Solid ranges by data type ID as (min, max, readiness); entries come only from
        /// addModelSolidRange.
        /// </summary>
        private Dictionary<UInt64, Tuple<double, double, Results.RangeReadiness>> _modelSolidRanges = null;       // data type is the key
        /// <summary>
        /// Spring ranges by data type ID; filled lazily by getInterstageSpringRange once all stage
        /// summaries exist.
        /// </summary>
        private Dictionary<UInt64, (double Min, double Max, Results.RangeReadiness Ready)> _modelSpringRanges = null;       // data type is the key
        public ResultsSolidsMetaData(ResultsCache cache)
        {
            CachedResults = cache;
            _modelSolidRanges = new Dictionary<UInt64, Tuple<double, double, Results.RangeReadiness>>();
            // The capacity of 4 covers the predefined spring types; the dictionary still grows if
            // user types add ranges.
            _modelSpringRanges = new Dictionary<UInt64, (double Min, double Max, Results.RangeReadiness Ready)>((int)SPRING_DATA_TYPES.TOTAL_DATA_TYPES);
        }


        /// <summary>
        /// Supplies the user data tables and the stage and SRF spring summaries that the instance
        /// methods read.
        /// </summary>
        public ResultsCache CachedResults
        {
            get;
            private set;
        }

        /// <summary>
        /// Discharge sections are the only mesh-derived state held here, so this resets just those.
        /// </summary>
        public void clearMeshEntities()
        {
            clearDischargeSections();
        }

        // Discharge sections
        public void clearDischargeSections()
        {
            // Dropping the collection, rather than emptying it, makes getNumDischargeSectionParts
            // return 0 and getDischargeSectionPartFromSectionID return null until the next store.
            _dischargeSectionElements = null;
        }
        /// <summary>
        /// Replaces all stored parts with the parts from every entry of the dictionary; only the
        /// lists in Item2 are used, while the string keys and the Item1 integers are ignored.
        /// </summary>
        public void storeDischargeSections(IReadOnlyDictionary<string, Tuple<int, IList<DischargeSectionInElement>>> dsUIDToDSElements)
        {
            clearDischargeSections();

            // A fresh collection is made before the null check, so passing null leaves an empty
            // but non-null store rather than none.
            _dischargeSectionElements = new DischargeSectionElementCollectionBySectionID();

            if (dsUIDToDSElements != null)
            {
                foreach (KeyValuePair<string, Tuple<int, IList<DischargeSectionInElement>>> pair in dsUIDToDSElements)
                {
                    // Parts from different entries end up in one collection keyed by sectionID, so
                    // a sectionID repeated anywhere in the input makes Add throw and leaves only
                    // the parts added before it.
                    foreach (DischargeSectionInElement part in pair.Value.Item2)
                    {
                        _dischargeSectionElements.Add(part);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the number of stored parts, or 0 when none have been stored or they were
        /// cleared.
        /// </summary>
        public int getNumDischargeSectionParts()
        {
            int n = 0;

            // check if ds in elements structure is valid
            if (_dischargeSectionElements != null)
            {
                n = _dischargeSectionElements.Count;
            }

            return n;
        }
        /// <summary>
        /// Returns null when no parts are stored or none has the given sectionID.
        /// </summary>
        public DischargeSectionInElement getDischargeSectionPartFromSectionID(int sectionID)
        {
            DischargeSectionInElement section = null;
            // Checking Contains first avoids the KeyNotFoundException that the KeyedCollection
            // indexer throws for an absent key.
            if (_dischargeSectionElements != null && _dischargeSectionElements.Contains(sectionID))
            {
                section = _dischargeSectionElements[sectionID];
            }
            return section;
        }

        // Range handling
        public void ClearModelSpringRanges()
        {
            // Discards every cached spring range, so the next getInterstageSpringRange call
            // rebuilds it from the summaries.
            _modelSpringRanges.Clear();
        }

        /// <summary>
        /// Discards every stored solid range; after this, getInterstageRange reports
        /// NOT_YET_COMPUTED for every type until ranges are added again.
        /// </summary>
        public void clearModelSolidRanges()
        {
            _modelSolidRanges.Clear();
        }
        /// <summary>
        /// Stores a range for the type unless a RANGE_READY range is already stored, so a ready
        /// range cannot be overwritten here; call discardModelSolidRange or clearModelSolidRanges
        /// first to replace it.
        /// </summary>
        public void addModelSolidRange(UInt64 dataType, Tuple<double, double, Results.RangeReadiness> range)
        {
            if (_modelSolidRanges.ContainsKey(dataType))
            {
                // Only a stored range that is not yet ready gets replaced, and it is replaced
                // whatever the readiness of the new range. Example: stored readiness
                // NOT_YET_COMPUTED with new range (0, 10, RANGE_READY) is replaced; once that is
                // stored, a later (0, 12, RANGE_READY) is ignored.
                if (_modelSolidRanges[dataType].Item3 != RangeReadiness.RANGE_READY)
                {
                    _modelSolidRanges[dataType] = range;
                }
            }
            else
            {
                _modelSolidRanges.Add(dataType, range);
            }
        }
        /// <summary>
        /// Removing an absent type does nothing, as Dictionary.Remove returns false without
        /// throwing.
        /// </summary>
        public void discardModelSolidRange(UInt64 dataType)
        {
            _modelSolidRanges.Remove(dataType);
        }
        /// <summary>
        /// Reads a solid range stored through addModelSolidRange; it never computes one.
        /// </summary>
        public Results.RangeReadiness getInterstageRange(UInt64 dataType, out double min, out double max)
        {
            Results.RangeReadiness status = RangeReadiness.NOT_YET_COMPUTED;
            // When no range is stored, min is left at Double.MaxValue and max at Double.MinValue
            // (the most negative double), so min is greater than max, and the status is
            // NOT_YET_COMPUTED.
            min = Double.MaxValue;
            max = Double.MinValue;

            Tuple<double, double, Results.RangeReadiness> range;
            if (_modelSolidRanges.TryGetValue(dataType, out range))
            {
                min = range.Item1;
                max = range.Item2;
                status = range.Item3;
            }

            return status;
        }
        /// <summary>
        /// Returns the cached spring range for the type, or builds it when the stage and SRF spring
        /// summaries together number total_stages. Otherwise it returns NOT_YET_COMPUTED with the
        /// min and max sentinels and caches nothing, so a later call tries again.
        /// </summary>
        public Results.RangeReadiness getInterstageSpringRange(UInt64 dataType, Int64 total_stages, out double min, out double max)
        {
            Results.RangeReadiness status = RangeReadiness.NOT_YET_COMPUTED;
            min = Double.MaxValue;
            max = Double.MinValue;

            // A cached spring range is returned with whatever readiness it was stored with; the
            // code below stores only RANGE_READY.
            if (_modelSpringRanges.TryGetValue(dataType, out var range))
            {
                min = range.Min;
                max = range.Max;
                status = range.Ready;
                return status;
            }

            // We haven't buid the ranges yest, so check for completion of stages and range files
            IDictionary<Stage, SummaryStatistics[]> stageSummaries = CachedResults.AllStageSpringSummary();
            // Each summary array is indexed by the data type ID, one SummaryStatistics per spring
            // type.
            IDictionary<SRFValue, SummaryStatistics[]> srfSummaries = CachedResults.AllSRFSpringSummary();
            // Stage and SRF results count towards the same total. Example: total_stages 3 with 2
            // stage summaries and 1 SRF summary builds the range, while 2 and 0 returns
            // NOT_YET_COMPUTED.
            if (srfSummaries.Count + stageSummaries.Count == total_stages)
            {
                // The range is the smallest min and largest max over every stage and every SRF
                // value, starting from the MaxValue and MinValue sentinels. Example: stage mins of
                // -2 and 1 with an SRF min of -5 give a min of -5.
                foreach (SummaryStatistics[] summaryList in stageSummaries.Values)
                {
                    min = Math.Min(min, summaryList[dataType].min);
                    max = Math.Max(max, summaryList[dataType].max);
                }

                foreach (SummaryStatistics[] summaryList in srfSummaries.Values)
                {
                    min = Math.Min(min, summaryList[dataType].min);
                    max = Math.Max(max, summaryList[dataType].max);
                }

                // The range is marked ready only after all summaries have been folded in.
                status = RangeReadiness.RANGE_READY;
                // Add cannot meet an existing key here because the TryGetValue above found none
                // for this type.
                _modelSpringRanges.Add(dataType, (min, max, status));
            }

            // Reaching this return means either a freshly built range or no range at all; the
            // cached case returns earlier.
            return status;
        }

        /// <summary>
        /// Lists every solid type ID: first the 47 predefined types in SOLID_DISPLAY_ORDER order,
        /// then, when asked, each user data ID in the order CachedResults.UserData enumerates them.
        /// The velocity and acceleration IDs are not included.
        /// </summary>
        public List<UInt64> getAllSolidDataTypes(bool includeUserDataTypes = true)
        {
            // The capacity is sized for the predefined types plus every user data name, so adding
            // the user IDs does not reallocate.
            List<UInt64> list = new List<UInt64>((int)SOLID_DATA_TYPES.TOTAL_DATA_TYPES + CachedResults.UserDataIDToName.Count());

            int nPredefined = (int)SOLID_DATA_TYPES.TOTAL_DATA_TYPES;
            for (int i = 0; i < nPredefined; ++i)
            {
                // Entries come from the display order, not from counting 0 to 46, so callers see
                // the types grouped as they are shown.
                list.Add((UInt64)SOLID_DISPLAY_ORDER[i]);
            }

            if (includeUserDataTypes)
            {
                int i = nPredefined;
                foreach (UserDataEntry entry in CachedResults.UserData)
                {
                    list.Add(entry.ID);
                    ++i;
                }
            }

            return list;
        }

        /// <summary>
        /// Same as getAllSolidDataTypes for springs: the 4 predefined spring types in
        /// SPRING_DISPLAY_ORDER order, then the same user data IDs when asked.
        /// </summary>
        public List<UInt64> getAllSpringDataTypes(bool includeUserDataTypes = true)
        {
            List<UInt64> list = new List<UInt64>((int)SPRING_DATA_TYPES.TOTAL_DATA_TYPES + CachedResults.UserDataIDToName.Count());

            int nPredefined = (int)SPRING_DATA_TYPES.TOTAL_DATA_TYPES;
            for (int i = 0; i < nPredefined; ++i)
            {
                list.Add((UInt64)SPRING_DISPLAY_ORDER[i]);
            }

            if (includeUserDataTypes)
            {
                int i = nPredefined;
                foreach (UserDataEntry entry in CachedResults.UserData)
                {
                    list.Add(entry.ID);
                    ++i;
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the 9 types that have dynamic results: the three displacements (0 to 2) followed
        /// by the six velocities and accelerations (5000 to 5005).
        /// </summary>
        public List<ulong> getAllDynamicDataTypes()
        {
            // TOTAL_DYNAMIC_DATA_TYPES is 9, exactly the number of initialiser entries, so the
            // list does not grow while it is filled.
            List<ulong> list = new List<ulong>(TOTAL_DYNAMIC_DATA_TYPES)
            {
                (ulong)SOLID_DATA_TYPES.X_DISP,
                (ulong)SOLID_DATA_TYPES.Y_DISP,
                (ulong)SOLID_DATA_TYPES.Z_DISP,
                (ulong)SOLID_DATA_TYPES.X_VELO,
                (ulong)SOLID_DATA_TYPES.Y_VELO,
                (ulong)SOLID_DATA_TYPES.Z_VELO,
                (ulong)SOLID_DATA_TYPES.X_ACC,
                (ulong)SOLID_DATA_TYPES.Y_ACC,
                (ulong)SOLID_DATA_TYPES.Z_ACC,
            };

            return list;
        }

        /// <summary>
        /// Returns the base types a type is computed from, plus the type itself when includeThisOne
        /// is set and the ID is a predefined static type (below 47). Types below 33 have no case
        /// and give an empty set before that addition. Example: SIGMA_XX_TOTAL with includeThisOne
        /// gives {PWP_TOTAL, SIGMA_XX, SIGMA_XX_TOTAL}.
        /// </summary>
        public HashSet<SOLID_DATA_TYPES> getSolidTypeRequiredDataTypes(UInt64 dataType, bool includeThisOne)
        {
            HashSet<SOLID_DATA_TYPES> set = new HashSet<SOLID_DATA_TYPES>();

            switch (dataType)
            {
                // Both head types list only the total pore water pressure as a base type.
                case (UInt64)SOLID_DATA_TYPES.PRESSURE_HEAD:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    break;
                case (UInt64)SOLID_DATA_TYPES.TOTAL_HEAD:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    break;
                case (UInt64)SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:
                    set.Add(SOLID_DATA_TYPES.X_DISP);
                    set.Add(SOLID_DATA_TYPES.Y_DISP);
                    set.Add(SOLID_DATA_TYPES.Z_DISP);
                    break;
                case (UInt64)SOLID_DATA_TYPES.FLUX_TOTAL:
                    // TOTAL_NODE_TYPES here is X_FLUX (value 5).
                    set.Add(SOLID_DATA_TYPES.TOTAL_NODE_TYPES);
                    set.Add(SOLID_DATA_TYPES.Y_FLUX);
                    set.Add(SOLID_DATA_TYPES.Z_FLUX);
                    break;
                case (UInt64)SOLID_DATA_TYPES.GRAD_TOTAL:
                    set.Add(SOLID_DATA_TYPES.X_GRAD);
                    set.Add(SOLID_DATA_TYPES.Y_GRAD);
                    set.Add(SOLID_DATA_TYPES.Z_GRAD);
                    break;
                // Yielded elements list no base type, so the set stays empty unless includeThisOne
                // adds the type itself.
                case (UInt64)SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    break;
                // Each total stress needs the matching effective stress together with PWP_TOTAL;
                // getSolidTypeRequiresGroundwaterData lists these same types as exceptions.
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    set.Add(SOLID_DATA_TYPES.STRESS_P_MAJOR);
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    set.Add(SOLID_DATA_TYPES.STRESS_P_MEAN);
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    set.Add(SOLID_DATA_TYPES.STRESS_P_MINOR);
                    break;
                case (UInt64)SOLID_DATA_TYPES.SIGMA_XX_TOTAL:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    set.Add(SOLID_DATA_TYPES.SIGMA_XX);
                    break;
                case (UInt64)SOLID_DATA_TYPES.SIGMA_YY_TOTAL:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    set.Add(SOLID_DATA_TYPES.SIGMA_YY);
                    break;
                case (UInt64)SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    set.Add(SOLID_DATA_TYPES.SIGMA_ZZ);
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_MEAN_TOTAL:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    set.Add(SOLID_DATA_TYPES.STRESS_MEAN);
                    break;
                // The strength factor needs PWP_TOTAL and all six stress and six strain
                // components, 13 base types in all.
                case (UInt64)SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                    set.Add(SOLID_DATA_TYPES.SIGMA_XX);
                    set.Add(SOLID_DATA_TYPES.SIGMA_YY);
                    set.Add(SOLID_DATA_TYPES.SIGMA_ZZ);
                    set.Add(SOLID_DATA_TYPES.SIGMA_YZ);
                    set.Add(SOLID_DATA_TYPES.SIGMA_XZ);
                    set.Add(SOLID_DATA_TYPES.SIGMA_XY);
                    set.Add(SOLID_DATA_TYPES.STRAIN_XX);
                    set.Add(SOLID_DATA_TYPES.STRAIN_YY);
                    set.Add(SOLID_DATA_TYPES.STRAIN_ZZ);
                    set.Add(SOLID_DATA_TYPES.STRAIN_YZ);
                    set.Add(SOLID_DATA_TYPES.STRAIN_XZ);
                    set.Add(SOLID_DATA_TYPES.STRAIN_XY);
                    break;
                default:
                    // Any other ID at or above 47 that is not a velocity or acceleration counts as
                    // user data, and the set is replaced by the base types found in its
                    // expression; a dynamic ID gives an empty set.
                    if (dataType >= (UInt64)SOLID_DATA_TYPES.TOTAL_DATA_TYPES && !IsSolidTypeADynamicDataType(dataType))    // then it's a userdata type
                    {
                        set = getUserDataRequiredDataTypes(dataType);
                    }
                    break;
            }

            // User data IDs and dynamic IDs are at or above 47, so they are never added to their
            // own result set.
            if (includeThisOne && dataType < (UInt64)SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
            {
                set.Add((SOLID_DATA_TYPES)dataType);
            }
            return set;
        }

        /// <summary>
        /// Collects the predefined types named by the variables of a user data type's expression:
        /// the ID is turned into a name, the name into its entry, and that entry's parser supplies
        /// the variable names.
        /// </summary>
        public HashSet<SOLID_DATA_TYPES> getUserDataRequiredDataTypes(UInt64 dataType)
        {
            HashSet<SOLID_DATA_TYPES> set = new HashSet<SOLID_DATA_TYPES>();

            string userDataName;
            CachedResults.UserDataIDToName.TryGetValue(dataType, out userDataName);
            CachedResults.UserData.ReadOnlyTryGetValue(userDataName, out var entry);
            // The variable names come from the entry's parser, so the set reflects whatever that
            // parser reports for the expression.
            string[] varNames = entry.parser.getVarNames();
            foreach (string varName in varNames)
            {
                // Variables not recognised as predefined result variables come back as null and
                // add nothing; only Item1 of the result is used here.
                Tuple<UserDataSolidVars, DataStageType> predefType = Results.getUserDataVarType(varName);
                if (predefType != null)
                {
                    switch (predefType.Item1)
                    {
                        // Unit weight and the location coordinates need no result data, so they
                        // add nothing to the set.
                        case UserDataSolidVars.MAT_UNIT_WEIGHT:
                        case UserDataSolidVars.LOC_X:
                        case UserDataSolidVars.LOC_Y:
                        case UserDataSolidVars.LOC_Z:
                            break;
                        case UserDataSolidVars.SIGMA_1:
                            set.Add(SOLID_DATA_TYPES.STRESS_P_MAJOR);
                            break;
                        case UserDataSolidVars.SIGMA_2:
                            set.Add(SOLID_DATA_TYPES.STRESS_P_MEAN);
                            break;
                        case UserDataSolidVars.SIGMA_3:
                            set.Add(SOLID_DATA_TYPES.STRESS_P_MINOR);
                            break;
                        case UserDataSolidVars.STRESS_MEAN:
                            set.Add(SOLID_DATA_TYPES.STRESS_MEAN);
                            break;
                        case UserDataSolidVars.STRESS_DEV:
                            set.Add(SOLID_DATA_TYPES.STRESS_DEVIATORIC);
                            break;
                        case UserDataSolidVars.SIGMA_XX:
                            set.Add(SOLID_DATA_TYPES.SIGMA_XX);
                            break;
                        case UserDataSolidVars.SIGMA_YY:
                            set.Add(SOLID_DATA_TYPES.SIGMA_YY);
                            break;
                        case UserDataSolidVars.SIGMA_ZZ:
                            set.Add(SOLID_DATA_TYPES.SIGMA_ZZ);
                            break;
                        case UserDataSolidVars.SIGMA_XY:
                            set.Add(SOLID_DATA_TYPES.SIGMA_XY);
                            break;
                        case UserDataSolidVars.SIGMA_YZ:
                            set.Add(SOLID_DATA_TYPES.SIGMA_YZ);
                            break;
                        case UserDataSolidVars.SIGMA_XZ:
                            set.Add(SOLID_DATA_TYPES.SIGMA_XZ);
                            break;
                        // Total and other derived quantities are added as the derived type itself,
                        // not expanded into their own base types; callers that need base types
                        // must expand them further.
                        case UserDataSolidVars.SIGMA_1_TOT:
                            set.Add(SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL);
                            break;
                        case UserDataSolidVars.SIGMA_2_TOT:
                            set.Add(SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL);
                            break;
                        case UserDataSolidVars.SIGMA_3_TOT:
                            set.Add(SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL);
                            break;
                        case UserDataSolidVars.STRESS_MEAN_TOT:
                            set.Add(SOLID_DATA_TYPES.STRESS_MEAN_TOTAL);
                            break;
                        case UserDataSolidVars.SIGMA_XX_TOT:
                            set.Add(SOLID_DATA_TYPES.SIGMA_XX_TOTAL);
                            break;
                        case UserDataSolidVars.SIGMA_YY_TOT:
                            set.Add(SOLID_DATA_TYPES.SIGMA_YY_TOTAL);
                            break;
                        case UserDataSolidVars.SIGMA_ZZ_TOT:
                            set.Add(SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL);
                            break;
                        case UserDataSolidVars.ELEMENT_YIELDS:
                            set.Add(SOLID_DATA_TYPES.ELEMENT_YIELDS);
                            break;
                        case UserDataSolidVars.DISP_X:
                            set.Add(SOLID_DATA_TYPES.X_DISP);
                            break;
                        case UserDataSolidVars.DISP_Y:
                            set.Add(SOLID_DATA_TYPES.Y_DISP);
                            break;
                        case UserDataSolidVars.DISP_Z:
                            set.Add(SOLID_DATA_TYPES.Z_DISP);
                            break;
                        case UserDataSolidVars.DISP_TOTAL:
                            set.Add(SOLID_DATA_TYPES.DISPLACEMENT_TOTAL);
                            break;
                        case UserDataSolidVars.STRENGTH_FACTOR:
                            set.Add(SOLID_DATA_TYPES.STRENGTH_FACTOR);
                            break;
                        case UserDataSolidVars.PWP_EXCESS:
                            set.Add(SOLID_DATA_TYPES.PWP_EXCESS);
                            break;
                        case UserDataSolidVars.PWP_TOTAL:
                            set.Add(SOLID_DATA_TYPES.PWP_TOTAL);
                            break;
                        // TOTAL_NONCOMPUTED_TYPES is PRESSURE_HEAD (both 33).
                        case UserDataSolidVars.PRESSURE_HEAD:
                            set.Add(SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES);
                            break;
                        case UserDataSolidVars.TOTAL_HEAD:
                            set.Add(SOLID_DATA_TYPES.TOTAL_HEAD);
                            break;
                        // TOTAL_NODE_TYPES is X_FLUX (both 5).
                        case UserDataSolidVars.FLUX_X:
                            set.Add(SOLID_DATA_TYPES.TOTAL_NODE_TYPES);
                            break;
                        case UserDataSolidVars.FLUX_Y:
                            set.Add(SOLID_DATA_TYPES.Y_FLUX);
                            break;
                        case UserDataSolidVars.FLUX_Z:
                            set.Add(SOLID_DATA_TYPES.Z_FLUX);
                            break;
                        case UserDataSolidVars.FLUX_TOTAL:
                            set.Add(SOLID_DATA_TYPES.FLUX_TOTAL);
                            break;
                        case UserDataSolidVars.GRAD_X:
                            set.Add(SOLID_DATA_TYPES.X_GRAD);
                            break;
                        case UserDataSolidVars.GRAD_Y:
                            set.Add(SOLID_DATA_TYPES.Y_GRAD);
                            break;
                        case UserDataSolidVars.GRAD_Z:
                            set.Add(SOLID_DATA_TYPES.Z_GRAD);
                            break;
                        case UserDataSolidVars.GRAD_TOTAL:
                            set.Add(SOLID_DATA_TYPES.GRAD_TOTAL);
                            break;
                        case UserDataSolidVars.STRAIN_VOLUMETRIC:
                            set.Add(SOLID_DATA_TYPES.STRAIN_VOLUMETRIC);
                            break;
                        case UserDataSolidVars.STRAIN_SHEAR_MAX:
                            set.Add(SOLID_DATA_TYPES.STRAIN_SHEAR_MAX);
                            break;
                        case UserDataSolidVars.STRAIN_P_MAJOR:
                            set.Add(SOLID_DATA_TYPES.STRAIN_P_MAJOR);
                            break;
                        case UserDataSolidVars.STRAIN_P_MEAN:
                            set.Add(SOLID_DATA_TYPES.STRAIN_P_MEAN);
                            break;
                        case UserDataSolidVars.STRAIN_P_MINOR:
                            set.Add(SOLID_DATA_TYPES.STRAIN_P_MINOR);
                            break;
                        case UserDataSolidVars.STRAIN_XX:
                            set.Add(SOLID_DATA_TYPES.STRAIN_XX);
                            break;
                        case UserDataSolidVars.STRAIN_YY:
                            set.Add(SOLID_DATA_TYPES.STRAIN_YY);
                            break;
                        case UserDataSolidVars.STRAIN_ZZ:
                            set.Add(SOLID_DATA_TYPES.STRAIN_ZZ);
                            break;
                        case UserDataSolidVars.STRAIN_XY:
                            set.Add(SOLID_DATA_TYPES.STRAIN_XY);
                            break;
                        case UserDataSolidVars.STRAIN_YZ:
                            set.Add(SOLID_DATA_TYPES.STRAIN_YZ);
                            break;
                        case UserDataSolidVars.STRAIN_XZ:
                            set.Add(SOLID_DATA_TYPES.STRAIN_XZ);
                            break;
                        default:
                            break;
                    }
                }
            }
            return set;
        }

        /// <summary>
        /// Unlike getCanSolidTypeUseGroundwaterData, this returns false for the total stress types
        /// and STRENGTH_FACTOR even though their base types include PWP_TOTAL, so those types can
        /// use groundwater results without requiring them.
        /// </summary>
        public bool getSolidTypeRequiresGroundwaterData(UInt64 data_type)
        {
            bool needsGroundwater = false;
            switch (data_type)
            {
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.SIGMA_XX_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.SIGMA_YY_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.STRESS_MEAN_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    break;
                default:
                    {
                        // Every other type requires groundwater data exactly when it can use it.
                        // Example: TOTAL_HEAD is itself a groundwater type and gives true, while
                        // DISPLACEMENT_TOTAL, whose base types are the three displacements, gives
                        // false.
                        needsGroundwater = getCanSolidTypeUseGroundwaterData(data_type);
                    }
                    break;
            }
            return needsGroundwater;
        }

        /// <summary>
        /// True when the type is a groundwater type or any of its base types is; for a user type
        /// that means any groundwater result named in its expression.
        /// </summary>
        public bool getCanSolidTypeUseGroundwaterData(UInt64 data_type)
        {
            bool needsGroundwater = IsSolidTypeAGroundwaterDataType(data_type);
            if (!needsGroundwater)
            {
                // check all required base data types
                var reqTypes = getSolidTypeRequiredDataTypes(data_type, false);
                // The search stops at the first groundwater base type. Example: SIGMA_XX_TOTAL has
                // base types PWP_TOTAL and SIGMA_XX, and PWP_TOTAL is a groundwater type, so the
                // result is true.
                foreach (SOLID_DATA_TYPES req in reqTypes)
                {
                    if (IsSolidTypeAGroundwaterDataType((UInt64)req))
                    {
                        needsGroundwater = true;
                        break;
                    }
                }
            }
            return needsGroundwater;
        }

        /// <summary>
        /// True for exactly the 9 types built by getAllDynamicDataTypes. The three displacements (0
        /// to 2) count as dynamic as well as static, so range checks against TOTAL_DATA_TYPES alone
        /// cannot tell dynamic types apart.
        /// </summary>
        public static bool IsSolidTypeADynamicDataType(UInt64 data_type)
        {
            bool dynamic = false;
            switch (data_type)
            {
                // The displacements are listed along with the 5000-range types because they are
                // also produced as dynamic results.
                case (UInt64)SOLID_DATA_TYPES.X_DISP:
                case (UInt64)SOLID_DATA_TYPES.Y_DISP:
                case (UInt64)SOLID_DATA_TYPES.Z_DISP:
                case (UInt64)SOLID_DATA_TYPES.X_VELO:
                case (UInt64)SOLID_DATA_TYPES.Y_VELO:
                case (UInt64)SOLID_DATA_TYPES.Z_VELO:
                case (UInt64)SOLID_DATA_TYPES.X_ACC:
                case (UInt64)SOLID_DATA_TYPES.Y_ACC:
                case (UInt64)SOLID_DATA_TYPES.Z_ACC:
                    dynamic = true;
                    break;
                default:
                    break;
            }
            return dynamic;
        }

        /// <summary>
        /// True for IDs 0 to 4 (the three displacements and the two pore water pressures); user and
        /// dynamic IDs are never node types.
        /// </summary>
        public static bool IsSolidTypeANodeDataType(UInt64 data_type)
        {
            return data_type < (int)(SOLID_DATA_TYPES.TOTAL_NODE_TYPES);
        }

        /// <summary>
        /// True for ELEMENT_YIELDS, and for a user type whose name equals the name that
        /// userDataVarTypeToName gives for MESH_QUALITY.
        /// </summary>
        public bool IsSolidTypeAnElementDataType(UInt64 data_type)
        {
            bool isElem = false;
            switch (data_type)
            {
                case (UInt64)SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    isElem = true;
                    break;
                default:
                    break;
            }
            // The mesh-quality check compares names rather than IDs, so it follows the ID-to-name
            // table held by CachedResults.
            if (CachedResults.UserDataIDToName.TryGetValue(data_type, out var userTypeName) && userTypeName == userDataVarTypeToName(UserDataSolidVars.MESH_QUALITY))
            {
                isElem = true;
            }
            return isElem;
        }

        /// <summary>
        /// ELEMENT_YIELDS maps to slot 0, the only slot counted by
        /// GetNumPredefinedElementDataTypes; every other type, the mesh-quality user type included,
        /// gets -1.
        /// </summary>
        public static int GetElementDataTypeIndexForSolidType(UInt64 dataType)
        {
            int index = -1;
            switch (dataType)
            {
                case (UInt64)SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    index = 0;
                    break;
                default:
                    break;
            }
            return index;
        }

        /// <summary>
        /// Accepts the same 12 IDs as GROUNDWATER_DATA_RANGE_ORDER, so the two must change
        /// together.
        /// </summary>
        public static bool IsSolidTypeAGroundwaterDataType(UInt64 data_type)
        {
            bool isGW = false;
            switch (data_type)
            {
                case (UInt64)SOLID_DATA_TYPES.PWP_EXCESS:
                case (UInt64)SOLID_DATA_TYPES.PWP_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.TOTAL_NODE_TYPES:
                case (UInt64)SOLID_DATA_TYPES.Y_FLUX:
                case (UInt64)SOLID_DATA_TYPES.Z_FLUX:
                case (UInt64)SOLID_DATA_TYPES.X_GRAD:
                case (UInt64)SOLID_DATA_TYPES.Y_GRAD:
                case (UInt64)SOLID_DATA_TYPES.Z_GRAD:
                case (UInt64)SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                case (UInt64)SOLID_DATA_TYPES.TOTAL_HEAD:
                case (UInt64)SOLID_DATA_TYPES.FLUX_TOTAL:
                case (UInt64)SOLID_DATA_TYPES.GRAD_TOTAL:
                    isGW = true;
                    break;
                default:
                    break;
            }
            return isGW;
        }

        /// <summary>
        /// Returns UInt64.MaxValue when no type has the name; names are compared exactly and
        /// without units.
        /// </summary>
        public UInt64 nameToSolidDataType(string name)
        {
            // this is called rarely, so the iteration over all names to find the one requested is probably ok
            UInt64 type = UInt64.MaxValue;
            // Velocity and acceleration IDs are not in getAllSolidDataTypes, so their names are
            // not matched here.
            foreach (UInt64 curType in getAllSolidDataTypes())
            {
                // Predefined types are listed before user types, so if a user type has the same
                // name as a predefined one, the predefined ID is returned.
                if (solidDataTypeToName(curType) == name)
                {
                    type = curType;
                    break;
                }
            }

            return type;
        }
        /// <summary>
        /// The spring version of nameToSolidDataType, searching the 4 predefined spring types and
        /// then the user data IDs, with the same UInt64.MaxValue result when nothing matches.
        /// </summary>
        public UInt64 nameToSpringDataType(string name)
        {
            // this is called rarely, so the iteration over all names to find the one requested is probably ok
            UInt64 type = UInt64.MaxValue;
            foreach (UInt64 curType in getAllSpringDataTypes())
            {
                if (springDataTypeToName(curType) == name)
                {
                    type = curType;
                    break;
                }
            }

            return type;
        }

        /// <summary>
        /// Returns the display name for a solid type ID, or null when the ID is neither predefined
        /// nor a known user data ID; units are added only to predefined names.
        /// </summary>
        public string solidDataTypeToName(UInt64 dataType, bool include_units = false, Units units = null)
        {
            string name = null;

            // Dynamic IDs in the 5000 range take the predefined branch because they have fixed
            // names even though they lie above TOTAL_DATA_TYPES.
            if ((dataType < (UInt64)SOLID_DATA_TYPES.TOTAL_DATA_TYPES) || IsSolidTypeADynamicDataType(dataType))
            {   // one of the predefined data types
                name = predefinedSolidDataTypeToName((SOLID_DATA_TYPES)dataType, include_units, units);
            }
            else
            {   // user defined data types
                // TryGetValue leaves name null for an unknown ID, and user data names never get a
                // unit suffix.
                CachedResults.UserDataIDToName.TryGetValue(dataType, out name);
            }

            return name;
        }

        /// <summary>
        /// Every ID from 0 to 46 has a name, so all predefined static types report true; any ID at
        /// or above 47 is looked up among the user data IDs.
        /// </summary>
        public bool doesSolidDataTypeExist(UInt64 dataType)
        {
            bool isValid;
            // Unlike solidDataTypeToName, this check does not single out the dynamic IDs, so IDs
            // 5000 to 5005 also go to the user data lookup.
            if (dataType < (UInt64)SOLID_DATA_TYPES.TOTAL_DATA_TYPES)
            {   // one of the predefined data types
                isValid = predefinedSolidDataTypeToName((SOLID_DATA_TYPES)dataType) != null;
            }
            else
            {   // user defined data types
                isValid = CachedResults.UserDataIDToName.ContainsKey(dataType);
            }

            return isValid;
        }

        /// <summary>
        /// Spring IDs below 4 are predefined and anything else is looked up among the user data
        /// names, giving null when unknown.
        /// </summary>
        public string springDataTypeToName(UInt64 dataType, bool include_units = false, Units units = null)
        {
            string name = null;

            if (dataType < (UInt64)SPRING_DATA_TYPES.TOTAL_DATA_TYPES)
            {   // one of the predefined data types
                name = predefinedSpringDataTypeToName((SPRING_DATA_TYPES)dataType, include_units, units);
            }
            else
            {   // user defined data types
                CachedResults.UserDataIDToName.TryGetValue(dataType, out name);
            }

            return name;
        }

        /// <summary>
        /// Maps a predefined type, dynamic ones included, to its display name, or null for any
        /// other value. With include_units and a non-null units, the bracketed unit from
        /// DataTypeUnits is appended after a space, for example "Pressure Head [L]" when
        /// units.length returns L.
        /// </summary>
        public static string predefinedSolidDataTypeToName(SOLID_DATA_TYPES dataType, bool include_units = false, Units units = null)
        {
            string name = null;

            switch (dataType)
            {
                // The case labels cover the values 0 to 46 and 5000 to 5005; a value with no case
                // leaves name null.
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP: name = "X Displacement"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP: name = "Y Displacement"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP: name = "Z Displacement"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_VELO: name = "X Velocity"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_VELO: name = "Y Velocity"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_VELO: name = "Z Velocity"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_ACC: name = "X Acceleration"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_ACC: name = "Y Acceleration"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_ACC: name = "Z Acceleration"; break;
                // TOTAL_NODE_TYPES is the X discharge velocity (value 5), which is why it gets
                // that name.
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES: name = "X Discharge Velocity"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX: name = "Y Discharge Velocity"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX: name = "Z Discharge Velocity"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD: name = "X Hydraulic Gradient"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD: name = "Y Hydraulic Gradient"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD: name = "Z Hydraulic Gradient"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX: name = "SigmaXX Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY: name = "SigmaXY Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ: name = "SigmaXZ Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY: name = "SigmaYY Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ: name = "SigmaYZ Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ: name = "SigmaZZ Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX: name = "StrainXX"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY: name = "StrainXY"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ: name = "StrainXZ"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY: name = "StrainYY"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ: name = "StrainYZ"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ: name = "StrainZZ"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_VOLUMETRIC: name = "Volumetric Strain"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_SHEAR_MAX: name = "Max Shear Strain"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MAJOR: name = "Major Principal Strain"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MEAN: name = "Mean Principal Strain"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MINOR: name = "Minor Principal Strain"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR: name = "Sigma 1 Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN: name = "Sigma 2 Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR: name = "Sigma 3 Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN: name = "Mean Stress Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC: name = "Von Mises Stress Effective"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX_TOTAL: name = "SigmaXX Total"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY_TOTAL: name = "SigmaYY Total"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL: name = "SigmaZZ Total"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL: name = "Sigma 1 Total"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL: name = "Sigma 2 Total"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL: name = "Sigma 3 Total"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN_TOTAL: name = "Mean Stress Total"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL: name = "Total Pore Water Pressure"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS: name = "Excess Pore Water Pressure"; break;
                // TOTAL_NONCOMPUTED_TYPES is the pressure head (value 33).
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES: name = "Pressure Head"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_HEAD: name = "Total Head"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL: name = "Total Displacement"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL: name = "Total Discharge Velocity"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.GRAD_TOTAL: name = "Total Hydraulic Gradient"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS: name = "Yielded Elements"; break;
                case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR: name = "Strength Factor"; break;
                default:
                    break;
            }

            // The non-short-circuit & evaluates all three operands, which are plain booleans, so
            // the result equals that of &&; units is never used when it is null.
            if ((name != null) & include_units & (units != null))
            {
                name += " ";
                name += DataTypeUnits((UInt64)dataType, units);
            }

            return name;
        }

        /// <summary>
        /// Maps the 4 predefined spring types to names and, on request, appends the bracketed force
        /// unit; any other value gives null.
        /// </summary>
        public static string predefinedSpringDataTypeToName(SPRING_DATA_TYPES dataType, bool include_units = false, Units units = null)
        {
            string name = null;

            switch (dataType)
            {
                case ResultsSolidsMetaData.SPRING_DATA_TYPES.FORCE_X: name = "Force X"; break;
                case ResultsSolidsMetaData.SPRING_DATA_TYPES.FORCE_Y: name = "Force Y"; break;
                case ResultsSolidsMetaData.SPRING_DATA_TYPES.FORCE_Z: name = "Force Z"; break;
                case ResultsSolidsMetaData.SPRING_DATA_TYPES.FORCE_TOTAL: name = "Total Force"; break;
                default:
                    break;
            }

            // The same three-way check as in predefinedSolidDataTypeToName: the unit suffix needs
            // a name, the include_units flag and a non-null units.
            if ((name != null) & include_units & (units != null))
            {
                name += " ";
                name += SpringDataTypeUnits((UInt64)dataType, units);
            }

            return name;
        }


        /// <summary>
        /// Returns the unit label for a predefined solid type, wrapped in brackets by default;
        /// types without units and any ID with no case, user data IDs among them, give an empty
        /// string, which is never bracketed.
        /// </summary>
        public static string DataTypeUnits(UInt64 dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.MIN)
        {
            string unitsText = "";

            // The UInt64 is cast to the enum, so an ID with no enum member still reaches the
            // switch and falls to the default case.
            switch ((SOLID_DATA_TYPES)dataType)
            {
                case SOLID_DATA_TYPES.X_DISP:
                case SOLID_DATA_TYPES.Y_DISP:
                case SOLID_DATA_TYPES.Z_DISP:
                    unitsText = units.length(label_length);
                    break;
                case SOLID_DATA_TYPES.X_VELO:
                case SOLID_DATA_TYPES.Y_VELO:
                case SOLID_DATA_TYPES.Z_VELO:
                    unitsText = units.velocity(label_length);
                    break;
                case SOLID_DATA_TYPES.X_ACC:
                case SOLID_DATA_TYPES.Y_ACC:
                case SOLID_DATA_TYPES.Z_ACC:
                    unitsText = units.acceleration(label_length);
                    break;
                // TOTAL_NODE_TYPES is X_FLUX here, so all three discharge velocity components take
                // the flux unit.
                case SOLID_DATA_TYPES.TOTAL_NODE_TYPES:
                case SOLID_DATA_TYPES.Y_FLUX:
                case SOLID_DATA_TYPES.Z_FLUX:
                    unitsText = units.flux(label_length);
                    break;
                case SOLID_DATA_TYPES.X_GRAD:
                case SOLID_DATA_TYPES.Y_GRAD:
                case SOLID_DATA_TYPES.Z_GRAD:
                    unitsText = ""; // no units on this.
                    break;
                case SOLID_DATA_TYPES.SIGMA_XX:
                case SOLID_DATA_TYPES.SIGMA_XY:
                case SOLID_DATA_TYPES.SIGMA_XZ:
                case SOLID_DATA_TYPES.SIGMA_YY:
                case SOLID_DATA_TYPES.SIGMA_YZ:
                case SOLID_DATA_TYPES.SIGMA_ZZ:
                case SOLID_DATA_TYPES.SIGMA_XX_TOTAL:
                case SOLID_DATA_TYPES.SIGMA_YY_TOTAL:
                case SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL:
                    unitsText = units.sigma(label_length);
                    break;
                case SOLID_DATA_TYPES.STRAIN_XX:
                case SOLID_DATA_TYPES.STRAIN_XY:
                case SOLID_DATA_TYPES.STRAIN_XZ:
                case SOLID_DATA_TYPES.STRAIN_YY:
                case SOLID_DATA_TYPES.STRAIN_YZ:
                case SOLID_DATA_TYPES.STRAIN_ZZ:
                case SOLID_DATA_TYPES.STRAIN_VOLUMETRIC:
                case SOLID_DATA_TYPES.STRAIN_SHEAR_MAX:
                case SOLID_DATA_TYPES.STRAIN_P_MAJOR:
                case SOLID_DATA_TYPES.STRAIN_P_MEAN:
                case SOLID_DATA_TYPES.STRAIN_P_MINOR:
                    unitsText = ""; // no units on this.
                    break;
                case SOLID_DATA_TYPES.STRESS_P_MAJOR:
                case SOLID_DATA_TYPES.STRESS_P_MEAN:
                case SOLID_DATA_TYPES.STRESS_P_MINOR:
                case SOLID_DATA_TYPES.STRESS_MEAN:
                case SOLID_DATA_TYPES.STRESS_DEVIATORIC:
                case SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL:
                case SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL:
                case SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL:
                case SOLID_DATA_TYPES.STRESS_MEAN_TOTAL:
                    unitsText = units.stress(label_length);
                    break;
                case SOLID_DATA_TYPES.PWP_EXCESS:
                case SOLID_DATA_TYPES.PWP_TOTAL:
                    unitsText = units.pressure(label_length);
                    break;
                // Pressure head (value 33), total head and total displacement all take the length
                // unit.
                case SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                case SOLID_DATA_TYPES.TOTAL_HEAD:
                case SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:
                    unitsText = units.length(label_length);
                    break;
                case SOLID_DATA_TYPES.FLUX_TOTAL:
                    unitsText = units.flux(label_length);
                    break;
                // Yielded elements are a percentage, so the label is "%", or "[%]" with brackets.
                case SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    unitsText = "%";
                    break;
                case SOLID_DATA_TYPES.GRAD_TOTAL:
                    break;
                case SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    break;
                default:
                    break;
            }

            // Brackets are added only around a non-empty label, so unitless types return "" rather
            // than "[]".
            if (include_brackets && unitsText != "")
            {
                unitsText = "[" + unitsText + "]";
            }
            return unitsText;
        }

        /// <summary>
        /// Every predefined spring type is a force; any other ID gives an empty label, which is
        /// returned without brackets.
        /// </summary>
        public static string SpringDataTypeUnits(UInt64 dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.MIN)
        {
            string unitsText = "";

            switch ((SPRING_DATA_TYPES)dataType)
            {
                case SPRING_DATA_TYPES.FORCE_X:
                case SPRING_DATA_TYPES.FORCE_Y:
                case SPRING_DATA_TYPES.FORCE_Z:
                case SPRING_DATA_TYPES.FORCE_TOTAL:
                    unitsText = units.force(label_length);
                    break;
                default:
                    break;
            }

            if (include_brackets && unitsText != "")
            {
                unitsText = "[" + unitsText + "]";
            }
            return unitsText;
        }

        /// <summary>
        /// Returns the resource path of a type's icon, formed from the results icon folder plus a
        /// file name, or an empty string (not the folder path) for ELEMENT_YIELDS and any type with
        /// no case.
        /// </summary>
        public static string predefinedDataTypeToIcon(UInt64 dataType)
        {
            // Each case appends its file name to this folder prefix; the cases that return ""
            // replace it entirely.
            string icon = "/RS3/Icons/results/";

            switch (dataType)
            {
                case (UInt64)SOLID_DATA_TYPES.X_DISP:
                    icon += "dt_ux.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.Y_DISP:
                    icon += "dt_uy.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.Z_DISP:
                    icon += "dt_uz.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.X_FLUX:
                    icon += "dt_dischargex.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.Y_FLUX:
                    icon += "dt_dischargey.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.Z_FLUX:
                    icon += "dt_dischargez.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.X_GRAD:
                    icon += "dt_gradientx.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.Y_GRAD:
                    icon += "dt_gradienty.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.Z_GRAD:
                    icon += "dt_gradientz.ico";
                    break;
                // Shear components share an icon with a normal component: SIGMA_XY and SIGMA_XZ
                // use the X icon, and SIGMA_YZ uses the Y icon.
                case (UInt64)SOLID_DATA_TYPES.SIGMA_XX:
                case (UInt64)SOLID_DATA_TYPES.SIGMA_XY:
                case (UInt64)SOLID_DATA_TYPES.SIGMA_XZ:
                    icon += "dt_sigmax.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.SIGMA_YY:
                case (UInt64)SOLID_DATA_TYPES.SIGMA_YZ:
                    icon += "dt_sigmay.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.SIGMA_ZZ:
                    icon += "dt_sigmaz.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_XX:
                    icon += "dt_strainxx.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_XY:
                    icon += "dt_strainxy.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_XZ:
                    icon += "dt_strainxz.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_YY:
                    icon += "dt_strainyy.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_YZ:
                    icon += "dt_strainyz.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_ZZ:
                    icon += "dt_strainzz.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_VOLUMETRIC:
                    icon += "dt_volstrain.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_SHEAR_MAX:
                    icon += "dt_maxshearstrain.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_P_MAJOR:
                    icon += "dt_strain1.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_P_MEAN:
                    icon += "dt_strain2.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRAIN_P_MINOR:
                    icon += "dt_strain3.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MAJOR:
                    icon += "dt_sig1.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MEAN:
                    icon += "dt_sig2.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MINOR:
                    icon += "dt_sig3.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_MEAN:
                    icon += "dt_meanstress.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_DEVIATORIC:
                    icon += "dt_vonmises.ico";
                    break;
                // Total stresses reuse the icons of their effective counterparts.
                case (UInt64)SOLID_DATA_TYPES.SIGMA_XX_TOTAL:
                    icon += "dt_sigmax.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.SIGMA_YY_TOTAL:
                    icon += "dt_sigmay.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL:
                    icon += "dt_sigmaz.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL:
                    icon += "dt_sig1.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL:
                    icon += "dt_sig2.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL:
                    icon += "dt_sig3.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRESS_MEAN_TOTAL:
                    icon += "dt_meanstress.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.PWP_EXCESS:
                    icon += "bc_pore_pressure.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.PWP_TOTAL:
                    icon += "bc_pore_pressure.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                    icon += "bc_pressure_head.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.TOTAL_HEAD:
                    icon += "bc_total_head.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:
                    icon += "dt_ut.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.FLUX_TOTAL:
                    icon += "dt_dischargetotal.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.GRAD_TOTAL:
                    icon += "dt_gradienttotal.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.ELEMENT_YIELDS:
                    // Yielded elements get no icon, so the prefix is cleared instead of being
                    // extended.
                    icon = "";
                    break;
                case (UInt64)SOLID_DATA_TYPES.STRENGTH_FACTOR:
                    icon += "dt_sf.ico";
                    break;
                // Velocity and acceleration reuse the displacement icon for the same axis.
                case (UInt64)SOLID_DATA_TYPES.X_VELO:
                case (UInt64)SOLID_DATA_TYPES.X_ACC:
                    icon += "dt_ux.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.Y_VELO:
                case (UInt64)SOLID_DATA_TYPES.Y_ACC:
                    icon += "dt_uy.ico";
                    break;
                case (UInt64)SOLID_DATA_TYPES.Z_VELO:
                case (UInt64)SOLID_DATA_TYPES.Z_ACC:
                    icon += "dt_uz.ico";
                    break;
                // Unknown IDs, user data types included, get an empty string.
                default:
                    icon = "";
                    break;
            }
            return icon;
        }

        /// <summary>
        /// Builds the per-stage solids results path: results folder, the solids prefix, "-", the
        /// stage text chosen from the stage or SRF value, then ".rs3results"; the groundwater and
        /// interfaces variants below differ only in the prefix.
        /// </summary>
        public static string getResultsSolidsFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FILE_NAME_ENUM.SOLIDS] + "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }
        public static string getResultsGroundwaterFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FILE_NAME_ENUM.GROUNDWATER] + "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }
        /// <summary>
        /// Dynamic results are named by a plain stage ID joined with "_" rather than by stage text,
        /// and they take the ".rs3_dynamic_results" extension.
        /// </summary>
        public static string getResultsTimeQueryFilename(string baseFilename, int stage_id)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FILE_NAME_ENUM.STRENGTH_REDUCTION] + "_" + stage_id.ToString() + ".rs3_dynamic_results";
        }
        public static string getResultsInterfacesFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FILE_NAME_ENUM.INTERFACES] + "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }

        /// <summary>
        /// The interstage range files hold one file per model and kind, so their names carry no
        /// stage text: just the folder, the prefix and ".rs3results".
        /// </summary>
        public static string getInterstageSolidRangesFilename(string baseFilename)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FILE_NAME_ENUM.INTERSTAGE_SOLIDS] + ".rs3results";
        }
        public static string getInterstageGroundwaterRangesFilename(string baseFilename)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FILE_NAME_ENUM.INTERSTAGE_GROUNDWATER] + ".rs3results";
        }
    }
}
