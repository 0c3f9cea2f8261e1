/*
 * Loads one stage's 3D solid results from the solver's binary files and serves them to callers.
 * The results are node values, node-material values, element values, per-element-node user values,
 * Gauss-point failures, discharge sections and spring forces. readResults must run first: it
 * builds the node-material index from the misc file, allocates the flat result arrays, then reads
 * the solids, groundwater and interface files. ensureSolidResultsAvailableForStage later reads
 * only the file sections a requested type needs, derives computed and user types from them,
 * refreshes summary statistics, and records each ready type in _dataTypesRead. The getters check
 * that set before indexing. Throughout, a value of plus or minus double.MaxValue means "no value":
 * statistics and comparisons skip it, and computed results that leave the finite range are mapped
 * back to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RFC;

namespace RS3
{
    /// <summary>
    /// All data from <see cref="ResultsForStage"/> that requires 3D solid based data.
    /// </summary>
    public class ResultsSolidsForStage
    {
        /// <summary>
        /// Stride of one node's block in _nodeResults: node n, type t lives at n * NumNodeDataTypes
        /// + t. The same constant is subtracted from a node-material type to get its slot inside a
        /// node-material row.
        /// </summary>
        private const ulong NumNodeDataTypes = (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES;
        /// <summary>
        /// Boundary between predefined and user-defined data type IDs. IDs below it index the fixed
        /// node, element and node-material arrays. IDs at or above it are looked up in
        /// _elementNodeUserResults.
        /// </summary>
        private const ulong NumPredefinedDataTypes = 47;

        /// <summary>
        /// Failure records keyed by the element label read from the solids file. Several records
        /// per element are allowed, one per distinct failure point. The map is cleared at the start
        /// of every solids-file read.
        /// </summary>
        private Dictionary<ulong, List<SolidResultInfo>> _elementFailures = new Dictionary<ulong, List<SolidResultInfo>>();

        /// <summary>
        /// Four summaries in a fixed order: X force, Y force, Z force, then force magnitude. They
        /// are filled by ComputeSpringMinMaxValues.
        /// </summary>
        private readonly SummaryStatistics[] _springSummaryStats = new SummaryStatistics[4];

        /// <summary>
        /// Create solid based results for a stage. Initialize with no data.
        /// </summary>
        /// <param name="otherMaterialResults">Other results for the stage.</param>
        public ResultsSolidsForStage(ResultsForStage otherMaterialResults)
        {
            // The owning stage results supply the cache, project, mesh, current stage and SRF used
            // by every file name and lookup below.
            OtherMaterialResults = otherMaterialResults;

            // All read flags start false, so ComputeMinMaxValue and getDataTypeNRMSD treat every
            // type as unread until a file is actually opened.
            FileRead = false;
            SolidFileRead = false;
            GWFileRead = false;
            _nodeResults = null;

            // Seeds an empty summary for every solid type. Lookups in SummaryStats, such as those
            // in getDataTypeNRMSD, then find an entry even before any file has been read.
            List<ulong> allSolidTypes = SolidsResultsMetaData.getAllSolidDataTypes(true);
            _summaryStats = new Dictionary<ulong, SummaryStatistics>(allSolidTypes.Count);
            _summaryStats.Clear();
            foreach (ulong type in allSolidTypes)
            {
                _summaryStats.Add(type, SummaryStatistics.getEmptyStats());
            }

            // Discharge section statistics are kept apart from the per-type dictionary because
            // they are keyed by section, not by data type.
            _dischargeSectionSummaryStats = SummaryStatistics.getEmptyStats();
        }

        /// <summary>
        /// Compares one data type between this stage and another set. NRMSD is the root-mean-square
        /// difference divided by the larger of the two summary ranges. Example: differences of 2 at
        /// four compared points give sqrt(16 / 4) = 2; ranges of 10 and 8 then give 2 / 10 = 0.2.
        /// The return value is false only when both sets are read but their layouts do not line up.
        /// </summary>
        public bool getDataTypeNRMSD(ResultsSolidsMetaData.SOLID_DATA_TYPES dataType, ResultsSolidsForStage otherSet, out double NRMSD)
        {
            // Used only when both ranges are zero, to decide whether two constant data sets hold
            // the same constant.
            double floatingPointTolerance = 1e-9;

            bool rmsdComputed = true;

            ulong currentType = (ulong)dataType;

            // Stays at double.MaxValue only if no branch below assigns it; every path through the
            // method does assign it.
            NRMSD = double.MaxValue;

            // A groundwater type counts as read only when the groundwater file was read; any other
            // type counts only when the solids file was read. The same rule is applied to the
            // other set.
            bool thisIsRead = (SolidFileRead && !ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(currentType)) || (GWFileRead && ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(currentType));
            bool otherIsRead = (otherSet.SolidFileRead && !ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(currentType)) || (otherSet.GWFileRead && ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(currentType));
            if (thisIsRead && otherIsRead)
            {
                bool validRMSDComparison = true;
                uint numCompared = 0;
                double distanceSquared = 0;
                // Node types need identical node ID lists in the same order. The first mismatch
                // abandons the comparison and takes the incompatible path below.
                if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(currentType))
                {
                    // Node based data types.
                    if (_nodeIDs.Count == otherSet._nodeIDs.Count)
                    {
                        for (int i = 0; i < _nodeIDs.Count; i++)
                        {
                            if (_nodeIDs[i] != otherSet._nodeIDs[i])
                            {
                                validRMSDComparison = false;
                                break;
                            }
                            // The index uses the node ID rather than the loop position, because
                            // _nodeResults has one block per mesh node, not per used node.
                            double thisValue = _nodeResults[_nodeIDs[i] * NumNodeDataTypes + currentType];
                            double otherValue = otherSet._nodeResults[otherSet._nodeIDs[i] * NumNodeDataTypes + currentType];
                            // A pair is compared only when neither side holds the sentinel, so a
                            // value missing on either side adds nothing to the sum or the count.
                            if ((Math.Abs(thisValue) != double.MaxValue) && (Math.Abs(otherValue) != double.MaxValue))
                            {
                                ++numCompared;
                                distanceSquared += (thisValue - otherValue) * (thisValue - otherValue);
                            }
                        }
                    }
                    else
                    {
                        validRMSDComparison = false;
                    }
                }
                else if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(currentType))
                {
                    // Element based data types.
                    int numThisElements = (OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).Elements.Count;
                    int numOtherElements = (otherSet.OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).Elements.Count;

                    if (numThisElements == numOtherElements)
                    {
                        // The element type maps to one column of the per-element lists; every
                        // element is compared on that column only.
                        int elementDataTypeIndex = ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(currentType);
                        for (int i = 0; i < numThisElements; i++)
                        {
                            double thisValue = _elementResults[i][elementDataTypeIndex];
                            double otherValue = otherSet._elementResults[i][elementDataTypeIndex];

                            if ((Math.Abs(thisValue) != double.MaxValue) && (Math.Abs(otherValue) != double.MaxValue))
                            {
                                ++numCompared;
                                distanceSquared += (thisValue - otherValue) * (thisValue - otherValue);
                            }
                        }
                    }
                    else
                    {
                        validRMSDComparison = false;
                    }
                }
                else
                {
                    // Node material based data types.
                    if (_nodeMaterialResults.Length == otherSet._nodeMaterialResults.Length)
                    {
                        for (int i = 0; i < _nodeMaterialResults.Length; i++)
                        {
                            double thisValue = _nodeMaterialResults[i];
                            double otherValue = otherSet._nodeMaterialResults[i];

                            if ((Math.Abs(thisValue) != double.MaxValue) && (Math.Abs(otherValue) != double.MaxValue))
                            {
                                ++numCompared;
                                distanceSquared += (thisValue - otherValue) * (thisValue - otherValue);
                            }
                        }
                    }
                    else
                    {
                        validRMSDComparison = false;
                    }
                }

                if (validRMSDComparison)
                {
                    // When every pair contained a sentinel, no point was compared and the sets are
                    // reported as identical.
                    if (0 < numCompared)
                    {
                        double rmsd = Math.Sqrt(distanceSquared / numCompared);
                        double thisRange = this.SummaryStats[currentType].max - this.SummaryStats[currentType].min;
                        double otherRange = otherSet.SummaryStats[currentType].max - otherSet.SummaryStats[currentType].min;
                        double rangeToUse = Math.Max(thisRange, otherRange);
                        // A positive range normalises the RMSD. A zero range means both sets are
                        // constant, so the result is 0 if their maxima agree within the tolerance
                        // and 1 otherwise.
                        if (0 < rangeToUse)
                        {
                            NRMSD = rmsd / rangeToUse;
                        }
                        else
                        {
                            if (Math.Abs(this.SummaryStats[currentType].max - otherSet.SummaryStats[currentType].max) < floatingPointTolerance)
                            {
                                NRMSD = 0;
                            }
                            else
                            {
                                NRMSD = 1;
                            }
                        }
                    }
                    else
                    {
                        NRMSD = 0;
                    }
                }
                else
                {
                    // Results comparison had incompatabilities.
                    rmsdComputed = false;

                    // A summary whose min is still double.MaxValue is treated as never filled.
                    bool thisStatIsNotDefault = this.SummaryStats[currentType].min != double.MaxValue;
                    bool otherStatIsNotDefault = otherSet.SummaryStats[currentType].min != double.MaxValue;
                    if (!thisStatIsNotDefault && !otherStatIsNotDefault)
                    {
                        // Neither set of results is initialized.
                        NRMSD = 0;
                    }
                    else
                    {
                        // One set of data exists, so this is definitely meaningfully different.
                        NRMSD = 1;
                    }
                }
            }
            else if (thisIsRead == otherIsRead)
            {
                NRMSD = 0;
            }
            else
            {
                // Exactly one side has the type read, so the difference is reported as the maximum
                // of 1.
                NRMSD = 1;
            }

            return rmsdComputed;
        }

        /// <summary>
        /// Token names of the file sections, indexed by SolidFileSections; the array order must
        /// stay in step with the enum.
        /// </summary>
        static readonly string[] SOLID_FILE_SECTION_NAMES = { "DISPLACEMENT", "PORE_WATER_PRESSURE", "DISCHARGE_VELOCITY", "HYDRAULIC_GRADIENT", "STRESS", "STRAIN" };

        /// <summary>
        /// File sections that ensureSolidResultsAvailableForStage can seek to.
        /// getIsGroundwaterResultsFileSection decides which file each one lives in.
        /// </summary>
        private enum SolidFileSections
        {
            DISPLACEMENT,
            PORE_WATER_PRESSURE,
            DISCHARGE_VELOCITY,
            HYDRAULIC_GRADIENT,
            STRESS,
            STRAIN,
            NUM_SECTIONS
        };

        /// <summary>
        /// State of the line-based interface file parser in readSpringResults; it selects how the
        /// next data line is interpreted.
        /// </summary>
        private enum InterfaceFileDataType
        {
            NONE,
            LINE_INTERFACE,
            SPRING
        };

        /// <summary>
        /// Types whose arrays and summary statistics are current. It is null until readResults
        /// runs, and getDataTypeRead, ensureSolidResultsAvailableForStage and every getter depend
        /// on it.
        /// </summary>
        private HashSet<ulong> _dataTypesRead;

        /// <summary>
        /// Node indices that have at least one material in the misc file, in ascending order
        /// because they are copied from a SortedSet.
        /// </summary>
        private List<ulong> _nodeIDs;
        /// <summary>
        /// Reverse of _nodeIDs: node index to its position. getDataValue uses membership here to
        /// reject nodes without material.
        /// </summary>
        private Dictionary<ulong, int> _nodeIDToIndex;
        /// <summary>
        /// One block of NumNodeDataTypes doubles per mesh node. Slots 0 to 2 hold displacement, 3
        /// the excess pore pressure and 4 the total pore pressure.
        /// </summary>
        private double[] _nodeResults;
        /// <summary>
        /// Maps each node and material pair to its row in _nodeMaterialResults. Rows are numbered
        /// in the order the pairs appear in the misc file.
        /// </summary>
        private Dictionary<NodeMaterialKey, int> _nodeMaterialIndices;
        /// <summary>
        /// Row number to key, the inverse of _nodeMaterialIndices; GetComputedDataTypeValue uses it
        /// to find a row's material ID.
        /// </summary>
        private List<NodeMaterialKey> _nodeMaterials;
        /// <summary>
        /// NumNodeMaterialDataTypes doubles per node-material row. The slot within a row equals the
        /// data type minus NumNodeDataTypes.
        /// </summary>
        private double[] _nodeMaterialResults;

        /// <summary>
        /// Indexed by element ID minus one. Each inner list has one entry per predefined element
        /// data type, all starting at the sentinel.
        /// </summary>
        private List<List<double>> _elementResults;

        private ResultsSolidsMetaData.DischargeSectionResultsCollectionBySectionID _dischargeSectionResults;

        /// <summary>
        /// Spring ID to the node it acts on and its reaction force vector; unparsable force
        /// components hold double.MaxValue.
        /// </summary>
        private Dictionary<ulong, (ulong, devDept.Geometry.Vector3D)> _springIDs;
        /// <summary>
        /// Largest force magnitude seen. readSpringResults only raises it and never resets it,
        /// while clearSpringResults sets it to double.MinValue.
        /// </summary>
        private double _largestSpringForce;

        /// <summary>
        /// User data ID to a jagged array [element ID minus one][position of the node within the
        /// element]. Sizes are fixed at 4 or 10 nodes per element.
        /// </summary>
        private Dictionary<ulong, double[][]> _elementNodeUserResults;

        /// <summary>
        /// Summary statistics per data type, for predefined types and for user types added through
        /// addUserData.
        /// </summary>
        private Dictionary<ulong, SummaryStatistics> _summaryStats;

        private SummaryStatistics _dischargeSectionSummaryStats;

        /// <summary>
        /// Key for a unique pair of node and material.
        /// </summary>
        public struct NodeMaterialKey : IEquatable<NodeMaterialKey>
        {
            /// <summary>
            /// Mesh node index, not the position in _nodeIDs.
            /// </summary>
            public ulong nodeIndex;
            /// <summary>
            /// Must be non-null, because GetHashCode calls GetHashCode on it directly.
            /// </summary>
            public string materialID;

            /// <summary>
            /// Part of the identity: the same node and material ID with a different flag gives a
            /// separate row.
            /// </summary>
            public bool isExtraElasticMaterial;

            /// <summary>
            /// Create a node material key.
            /// </summary>
            /// <param name="n">Node index.</param>
            /// <param name="m">Material ID.</param>
            /// <param name="i">Flag for extra elastic material.</param>
            public NodeMaterialKey(ulong n, string m, bool i)
            {
                nodeIndex = n;
                materialID = m;
                isExtraElasticMaterial = i;
            }

            /// <summary>
            /// Equality check between another struct.
            /// </summary>
            /// <param name="other">Other key to check equality.</param>
            /// <returns>Flag whether or not keys are considered equal.</returns>
            public bool Equals(NodeMaterialKey other)
            {
                // All three fields must match; the material IDs are compared with string equality,
                // which is ordinal and case-sensitive.
                return nodeIndex == other.nodeIndex && materialID == other.materialID && isExtraElasticMaterial == other.isExtraElasticMaterial;
            }

            /// <summary>
            /// Equality check.
            /// </summary>
            /// <param name="obj">Other object.</param>
            /// <returns>Whether or not other object is considered equal.</returns>
            public override bool Equals(object obj)
            {
                // Rejects null and any boxed object of another type before unboxing, so the cast
                // below cannot fail.
                if (null == obj || !this.GetType().Equals(obj.GetType()))
                {
                    return false;
                }

                NodeMaterialKey other = (NodeMaterialKey)obj;
                return this.Equals(other);
            }

            /// <summary>
            /// Equality check.
            /// </summary>
            /// <param name="k1">First key to check.</param>
            /// <param name="k2">Second key to check.</param>
            /// <returns>Whether or not keys are considered equal.</returns>
            public static bool operator ==(NodeMaterialKey k1, NodeMaterialKey k2)
            {
                return k1.Equals(k2);
            }

            /// <summary>
            /// Equality check.
            /// </summary>
            /// <param name="k1">First key to check.</param>
            /// <param name="k2">Second key to check.</param>
            /// <returns>Whether or not keys are not considered equal.</returns>
            public static bool operator !=(NodeMaterialKey k1, NodeMaterialKey k2)
            {
                return !k1.Equals(k2);
            }

            /// <summary>
            /// Hash code used internally in comparison operators.
            /// </summary>
            /// <returns>Hash code of the object.</returns>
            public override int GetHashCode()
            {
                // Combines the three field hashes with small primes; overflow wraps silently in
                // C#'s default unchecked context. Keys that are Equal produce equal hashes, as
                // Dictionary requires.
                return 17 * nodeIndex.GetHashCode()
                    + 23 * materialID.GetHashCode()
                    + 13 * isExtraElasticMaterial.GetHashCode();
            }
        }

        /// <summary>
        /// Results read from solid result file.
        /// </summary>
        public class SolidResultInfo
        {
            /// <summary>
            /// Create SolidResultInfo.
            /// </summary>
            /// <param name="failurePoint">Point of failure.</param>
            /// <param name="failureBitField">Failure bit field. (LEGACY - Not used. This is used interally in RS3 to store all plastic and yield occurrances, but this is replaced with anisotropicFailure data)</param>
            /// <param name="anisotropicInfos">List of anistropic failure info.</param>
            public SolidResultInfo(devDept.Geometry.Point3D failurePoint, ulong failureBitField, List<AnisotropicInfo> anisotropicInfos)
            {
                // Stores the given references as they are; the anisotropic list is later replaced
                // by UpdateElementFailures when a record with the same point arrives.
                FailurePoint = failurePoint;
                FailureBitField = failureBitField;
                AnisotropicInfos = anisotropicInfos;
            }

            /// <summary>
            /// List of anisotropy info.
            /// </summary>
            public List<AnisotropicInfo> AnisotropicInfos { get; set; }
            /// <summary>
            /// Failure bit field. (LEGACY - Not used. This is used interally in RS3 to store all plastic and yield occurrances, but this is replaced with anisotropicFailure data)
            /// </summary>
            public ulong FailureBitField { get; set; }
            /// <summary>
            /// Point of failure.
            /// </summary>
            public devDept.Geometry.Point3D FailurePoint { get; set; }
        };

        /// <summary>
        /// Relevant data for stress/strain based analyses as a result of a solved <see cref="RS3.ResultsForStage"/>.
        /// </summary>
        public ResultsForStage OtherMaterialResults { get; private set; }

        /// <summary>
        /// Access to meta data with solid based result information.
        /// </summary>
        public ResultsSolidsMetaData SolidsResultsMetaData { get { return OtherMaterialResults.Cache.SolidsResultsMetaData; } }

        /// <summary>
        /// Whether or not either <see cref="SolidFileRead"/> or <see cref="GWFileRead"/> is true.
        /// </summary>
        public bool FileRead { get; private set; }

        /// <summary>
        /// Whether or not the solid file has been read.
        /// </summary>
        public bool SolidFileRead { get; private set; }

        /// <summary>
        /// Whether or not the ground water file has been read.
        /// </summary>
        public bool GWFileRead { get; private set; }

        /// <summary>
        /// Indicates whether or not a <see cref="ResultsSolidsMetaData.SOLID_DATA_TYPES"/> have been read.
        /// Returns false if any data types not read.
        /// </summary>
        /// <param name="dataType">Either <see cref="ResultsSolidsMetaData.SOLID_DATA_TYPES"/> or defined constant.</param>
        /// <returns>Whether or not a <see cref="ResultsSolidsMetaData.SOLID_DATA_TYPES"/> have been read.</returns>
        public bool getDataTypeRead(ulong dataType)
        {
            // Returns false before readResults has created the set, so callers can ask at any
            // time.
            bool retval = false;

            if (null != _dataTypesRead)
            {
                retval = _dataTypesRead.Contains(dataType);
            }

            return retval;
        }

        /// <summary>
        /// Indexing of pairs of unique pairs of node and material data.
        /// </summary>
        public IReadOnlyDictionary<NodeMaterialKey, int> NodeMaterialIndices { get { return _nodeMaterialIndices; } }
        /// <summary>
        /// Indexing of pairs of unique pairs of node and material data.
        /// </summary>
        public IReadOnlyList<NodeMaterialKey> NodeMaterials { get { return _nodeMaterials; } }

        /// <summary>
        /// List of element IDs in which there was at least one failure found.
        /// </summary>
        /// <returns>List of element IDs</returns>
        public IEnumerable<ulong> getFailedElementIDs()
        {
            // Returns the live key collection of the failure map, so a later solids-file read,
            // which clears the map, changes what an enumerating caller sees.
            return _elementFailures.Keys;
        }

        /// <summary>
        /// Returns the failures that occurred in an element.
        /// Null indicates that no failures occurred.
        /// </summary>
        /// <param name="elementID">Element to inspect.</param>
        /// <returns>List of failures that occurred in an element.</returns>
        public IReadOnlyList<SolidResultInfo> getElementFailures(ulong elementID)
        {
            // TryGetValue leaves retval null for an element that has no recorded failures.
            List<SolidResultInfo> retval = null;
            _elementFailures.TryGetValue(elementID, out retval);
            return retval;
        }

        /// <summary>
        /// Get a set of discharge and storage results for a section ID.
        /// Result structures are defaulted to invalid values.
        /// </summary>
        /// <param name="sectionID">Section ID to get results.</param>
        /// <returns>Discharge and storage results for a section ID.</returns>
        public ResultsSolidsMetaData.DischargeSectionResults getDischargeSectionResultsForSectionID(int sectionID)
        {
            // Starts from a record marked invalid: section ID -1 and sentinel values. A caller
            // gets that record when the groundwater file was never read or the section is absent.
            ResultsSolidsMetaData.DischargeSectionResults retval = new ResultsSolidsMetaData.DischargeSectionResults();
            retval.sectionID = -1;
            retval.seepage = double.MaxValue;
            retval.storageN = double.MaxValue;
            retval.storageN1 = double.MaxValue;

            if (null != _dischargeSectionResults && _dischargeSectionResults.Contains(sectionID))
            {
                retval = _dischargeSectionResults[sectionID];
            }

            return retval;
        }

        /// <summary>
        /// Add user data to result lookup for stage.
        /// </summary>
        /// <param name="userDataIDsAndEntries">List of pairs of user data IDs and the user data entry.</param>
        public void addUserData(IEnumerable<Tuple<ulong, UserDataEntry>> userDataIDsAndEntries)
        {
            // Requires a completed readResults, since it adds to _elementNodeUserResults and
            // _dataTypesRead. Each ID must be new, because Dictionary.Add throws on a duplicate
            // key in either dictionary.
            MeshGeometryNode meshGeomNode = OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode;
            int numElements = (meshGeomNode.Msh as IMesher3D).Elements.Count;
            // Ten nodes per element when mid-side nodes exist and four otherwise; this fixes the
            // inner array length for every element.
            int numNodes = ((meshGeomNode.Msh as IMesher3D).HasMidSideNodes) ? 10 : 4; // Assuming tet based meshing in 3D for now.

            // Create all required user data structures, default populated.
            foreach (Tuple<ulong, UserDataEntry> userDataPair in userDataIDsAndEntries)
            {
                double[][] userResults = new double[numElements][];
                for (int i = 0; i < numElements; i++)
                {
                    userResults[i] = new double[numNodes];
                    for (int j = 0; j < numNodes; j++)
                    {
                        userResults[i][j] = double.MaxValue;
                    }
                }

                _elementNodeUserResults.Add(userDataPair.Item1, userResults);
                _summaryStats.Add(userDataPair.Item1, SummaryStatistics.getEmptyStats());
            }

            foreach (Tuple<ulong, UserDataEntry> userDataPair in userDataIDsAndEntries)
            {
                // Null failure ratios are passed here; for a user ID GetComputedDataTypeValue goes
                // to its user-formula branch, which does not read them.
                ComputeNonReadDataType(null, userDataPair.Item1);
                // The type is marked read only if its summary could be computed, which needs the
                // relevant result file to have been read.
                if (ComputeMinMaxValue(userDataPair.Item1))
                {
                    _dataTypesRead.Add(userDataPair.Item1);
                }
            }
        }

        /// <summary>
        /// Remove user data to point query.
        /// </summary>
        /// <param name="userDataIDs"></param>
        public void discardUserData(IEnumerable<ulong> userDataIDs)
        {
            // Dictionary and HashSet Remove both ignore IDs that are not present, so unknown IDs
            // are harmless.
            foreach (ulong userDataID in userDataIDs)
            {
                _elementNodeUserResults.Remove(userDataID);
                _dataTypesRead.Remove(userDataID);
                _summaryStats.Remove(userDataID);
            }
        }

        /// <summary>
        /// Access to read-only solid results summary stats.
        /// </summary>
        public IReadOnlyDictionary<ulong, SummaryStatistics> SummaryStats { get { return _summaryStats; } }

        /// <summary>
        /// Return summary of spring results.  Four elements: Force_X, Force_Y, Force_Z, Force Magnitude
        /// </summary>
        /// <returns></returns>
        public SummaryStatistics[] SpringSummary()
        {
            // Returns the live array, not a copy; the next spring read resets and refills the same
            // entries.
            return _springSummaryStats;
        }

        /// <summary>
        /// Reads results for specific data types. (See <see cref="ResultsSolidsMetaData.SOLID_DATA_TYPES"/>, and user defined data types).
        /// </summary>
        /// <param name="solidTypes">Types to read.</param>
        /// <param name="automating">Indicates whether or not results are read read without an active application instance.</param>
        /// <returns>Flag indicating whether or not results were read.</returns>
        public bool readResults(HashSet<ulong> solidTypes, bool automating)
        {
            // The set of newly read types is collected but not returned by this overload.
            HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newTypes = new HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES>();

            bool retval = readResults(solidTypes, newTypes, automating);

            // When automating, the file readers skip their own ensure calls. This loop then makes
            // every requested type available after both files are read, without the solids and
            // groundwater split.
            if (automating)
            {
                foreach (ulong type in solidTypes)
                {
                    HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> necessaryTypes;
                    this.ensureSolidResultsAvailableForStage(type, out necessaryTypes);
                }
            }

            return retval;
        }

        /// <summary>
        /// Reads results for specific data types. (See <see cref="ResultsSolidsMetaData.SOLID_DATA_TYPES"/>, and user defined data types).
        /// </summary>
        /// <param name="solidTypes">Types to read.</param>
        /// <param name="newlyReadTypes">Set to insert all data types that were read into.</param>
        /// <param name="automating">Indicates whether or not results are read read without an active application instance.</param>
        /// <returns>Flag indicating whether or not results were read.</returns>
        public bool readResults(HashSet<ulong> solidTypes, HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes, bool automating)
        {
            // Without a mesh no array sizes can be known, so nothing is read and FileRead is left
            // as it was.
            MeshGeometryNode meshGeomNode = OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode;
            if (null == meshGeomNode)
            {
                return false;
            }

            Dictionary<int, ComputeFileWriter.SolidMaterialEntry> solidMaterials;
            // Material index to solid material entry; used to turn material indices from the misc
            // file into material IDs.
            solidMaterials = OtherMaterialResults.Cache.getSolidMaterials();
            if (null == solidMaterials)
            {
                return false;
            }

            string miscFileName = Results.getResultsMiscFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            TokenFileReader miscReader = new TokenFileReader();
            // The misc file supplies the node-material list; if it cannot be opened, nothing is
            // reset or read.
            if (!miscReader.Open(miscFileName))
            {
                return false;
            }

            // Gather a set of node indices for which we have computed data.
            _nodeMaterialIndices = new Dictionary<NodeMaterialKey, int>();
            _nodeMaterials = new List<NodeMaterialKey>();
            SortedSet<ulong> usedNodeIndex = new SortedSet<ulong>();

            bool unknownMaterial = false;
            // Each node in turn has a count, then that many material indices. Example: node 0 with
            // count 0 is skipped. Node 1 with materials 3 and 5 adds keys (1, ID of 3) and (1, ID
            // of 5) as rows 0 and 1. A node listing the same material twice would make Add throw.
            miscReader.SeekToToken("NODE_MATERIALS");
            // Every node index from 0 to TotalNumNodes - 1 is read in order, so the file must hold
            // exactly one entry per mesh node in that order.
            for (ulong i = 0; i < OtherMaterialResults.TotalNumNodes; i++)
            {
                UInt64 numMaterials = miscReader.Reader.ReadUInt64();

                if (0 < numMaterials)
                {
                    usedNodeIndex.Add(i);
                }

                for (UInt64 j = 0; j < numMaterials; j++)
                {
                    // Convert.ToInt32 throws OverflowException for an index above int.MaxValue.
                    int materialIndex = Convert.ToInt32(miscReader.Reader.ReadUInt64());

                    if (solidMaterials.TryGetValue(materialIndex, out ComputeFileWriter.SolidMaterialEntry matEntry))
                    {
                        NodeMaterialKey nm = new NodeMaterialKey(i, ((PropertyData)matEntry.ExplicitData).ID, matEntry.IsExtraElasticMaterial);
                        _nodeMaterialIndices.Add(nm, _nodeMaterialIndices.Count);
                        _nodeMaterials.Add(nm);
                    }
                    else
                    {
                        // should never happen
                        unknownMaterial = true;
                        break;
                    }
                }

                if (unknownMaterial)
                {
                    break;
                }
            }
            miscReader.Close();

            // On an unknown material both tables are cleared and false is returned. The remaining
            // arrays keep whatever an earlier read left in them.
            if (unknownMaterial)
            {
                _nodeMaterialIndices = null;
                _nodeMaterials = null;
                return false;
            }

            // Create all required "solid" structures, default populated
            _nodeResults = new double[OtherMaterialResults.TotalNumNodes * NumNodeDataTypes];
            _nodeIDs = new List<ulong>(usedNodeIndex.Count);
            _nodeIDToIndex = new Dictionary<ulong, int>(usedNodeIndex.Count);
            int nodeIDIndex = 0;
            // SortedSet enumerates in ascending order, so both _nodeIDs and the positions in
            // _nodeIDToIndex ascend with the node index.
            foreach (ulong nodeID in usedNodeIndex)
            {
                _nodeIDs.Add(nodeID);
                _nodeIDToIndex.Add(nodeID, nodeIDIndex);
                nodeIDIndex++;
            }

            IMesher3D mesh = meshGeomNode.Msh as IMesher3D;
            int numElements = mesh.Elements.Count;
            {
                // Every element's predefined columns start at the sentinel until
                // ComputeNonReadDataType fills them.
                _elementResults = new List<List<double>>(numElements);
                int numPredefinedElementDataTypes = ResultsSolidsMetaData.GetNumPredefinedElementDataTypes();
                for (int i = 0; i < numElements; i++)
                {
                    List<double> dataList = new List<double>(numPredefinedElementDataTypes);
                    _elementResults.Add(dataList);
                    for (int j = 0; j < numPredefinedElementDataTypes; j++)
                    {
                        _elementResults[i].Add(double.MaxValue);
                    }
                }
            }

            // One row per node-material pair, zero-filled like _nodeResults; sections overwrite
            // their own slots later.
            _nodeMaterialResults = new double[_nodeMaterialIndices.Count * ResultsSolidsMetaData.NumNodeMaterialDataTypes];

            // Rebuilt from the cache's user data on every read, so user arrays always match the
            // current mesh. Their summaries are not added here.
            _elementNodeUserResults = new Dictionary<ulong, double[][]>();
            int numNodes = ((meshGeomNode.Msh as IMesher3D).HasMidSideNodes) ? 10 : 4; // Assuming tet based meshing in 3D for now.
            foreach (UserDataEntry userData in (IEnumerable<UserDataEntry>)OtherMaterialResults.Cache.UserData)
            {
                double[][] userResults = new double[numElements][];
                for (int i = 0; i < numElements; i++)
                {
                    userResults[i] = new double[numNodes];
                    for (int j = 0; j < numNodes; j++)
                    {
                        userResults[i][j] = double.MaxValue;
                    }
                }

                _elementNodeUserResults.Add(userData.ID, userResults);
            }

            // A fresh set forgets every type read earlier; types become read again only through
            // ensureSolidResultsAvailableForStage or addUserData.
            _dataTypesRead = new HashSet<ulong>();

            // The solids file is read before the groundwater file. Each reader sets its own read
            // flag before its ensure calls, so ComputeMinMaxValue sees the flag for the types it
            // handles.
            bool solidFileRead = readSolidResults(solidTypes, newlyReadTypes, automating);
            bool groundwaterFileRead = readGroundwaterResults(solidTypes, newlyReadTypes, automating);

            readInterfaceResults();

            readSpringResults();

            // FileRead is only ever set true here, so once set it stays true for this object even
            // if a later read opens neither file.
            if (solidFileRead || groundwaterFileRead)
            {
                FileRead = true;
            }

            return FileRead;
        }

        private bool readSolidResults(HashSet<ulong> solidTypes, HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes, bool automating)
        {
            bool retval = true;

            // The solids file name depends on the base name, the current stage, the SRF and the
            // SRF index map, the same inputs used for the other result files.
            string solidsFileName = ResultsSolidsMetaData.getResultsSolidsFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            TokenFileReader solidsReader = new TokenFileReader();
            if (!solidsReader.Open(solidsFileName))
            {
                return false;
            }

            // This is really just for the header
            solidsReader.SeekToToken("HEADER");
            // The header holds a version, two further integers and, from
            // RESULTS_FILE_VERSION_WITH_ENGINE_VERSION on, one extra double. Each value is
            // consumed so the reader stays aligned.
            double resultsFileVersion = solidsReader.Reader.ReadDouble();
            solidsReader.Reader.ReadUInt64();
            solidsReader.Reader.ReadUInt64();

            if (Results.RESULTS_FILE_VERSION_WITH_ENGINE_VERSION <= resultsFileVersion)
            {
                solidsReader.Reader.ReadDouble();
            }

            // Each record is an element label, the failure point coordinates and a failure flag.
            solidsReader.SeekToToken("GAUSS_POINT_DATA");

            // Failures from an earlier read of this stage are discarded before new records are
            // merged.
            _elementFailures.Clear();

            while (!solidsReader.IsEndOfSection())
            {
                UInt64 solidLabel = solidsReader.Reader.ReadUInt64();

                devDept.Geometry.Point3D point = new devDept.Geometry.Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                (point.X, point.Y, point.Z) = (solidsReader.Reader.ReadDouble(), solidsReader.Reader.ReadDouble(), solidsReader.Reader.ReadDouble());

                UInt64 failureFlag = solidsReader.Reader.ReadUInt64();

                List<AnisotropicInfo> anisotropicInfos = new List<AnisotropicInfo>();
                // Flag indices 1 to 3 tested true give infos with type indices 0 to 2 and failure
                // type 1. Indices 5 to 7 give type indices 0 to 2 with failure type 2. Example:
                // indices 2 and 6 set give (1, 0, Z axis, 1) and (1, 0, Z axis, 2).
                for (int i = 1; i <= 3; ++i)
                {
                    if (ResultsSolidsMetaData.IsFailureElement(failureFlag, i))
                    {
                        AnisotropicInfo info = new AnisotropicInfo((UInt64)(i - 1), 0, devDept.Geometry.Vector3D.AxisZ, 1);
                        anisotropicInfos.Add(info);
                    }
                }

                for (int i = 5; i <= 7; ++i)
                {
                    if (ResultsSolidsMetaData.IsFailureElement(failureFlag, i))
                    {
                        AnisotropicInfo info = new AnisotropicInfo((UInt64)(i - 5), 0, devDept.Geometry.Vector3D.AxisZ, 2);
                        anisotropicInfos.Add(info);
                    }
                }

                UpdateElementFailures(solidLabel, point, failureFlag, anisotropicInfos);
            }

            // Each condensed record is an element label, a count, the point, then for each info a
            // type index, a domain index, a plane normal and an Int32 failure type.
            solidsReader.SeekToToken("GAUSS_POINT_DATA_Anisotropic_Failure_Condensed");
            while (!solidsReader.IsEndOfSection())
            {
                UInt64 ElementLabel = solidsReader.Reader.ReadUInt64();
                UInt64 NumAnisotropicInfo = solidsReader.Reader.ReadUInt64();

                devDept.Geometry.Point3D point = new devDept.Geometry.Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                (point.X, point.Y, point.Z) = (solidsReader.Reader.ReadDouble(), solidsReader.Reader.ReadDouble(), solidsReader.Reader.ReadDouble());

                List<AnisotropicInfo> anisotropicInfos = new List<AnisotropicInfo>();

                for (UInt64 i = 0; i < NumAnisotropicInfo; i++)
                {
                    UInt64 TypeIndex = solidsReader.Reader.ReadUInt64();
                    UInt64 DomainIndex = solidsReader.Reader.ReadUInt64();

                    devDept.Geometry.Vector3D planeNormal = new devDept.Geometry.Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
                    (planeNormal.X, planeNormal.Y, planeNormal.Z) = (solidsReader.Reader.ReadDouble(), solidsReader.Reader.ReadDouble(), solidsReader.Reader.ReadDouble());

                    int FailureTypeAsInt = solidsReader.Reader.ReadInt32();

                    anisotropicInfos.Add(new AnisotropicInfo(TypeIndex, DomainIndex, planeNormal, FailureTypeAsInt));
                }
                // A zero flag is passed; if the same element and point were already recorded, only
                // the anisotropic list is replaced and the earlier flag stays.
                UpdateElementFailures(ElementLabel, point, 0, anisotropicInfos);
            }

            solidsReader.Close();

            // Set once the file opened, whether or not any record was present, so every
            // non-groundwater type counts as read for statistics.
            SolidFileRead = true;
            // Outside automation, requested types that do not require groundwater are made
            // available now. Groundwater types are left for readGroundwaterResults.
            if (!automating)
            {
                // Compute data computer types based on newly read stage.
                foreach (ulong type in solidTypes)
                {
                    if (!SolidsResultsMetaData.getSolidTypeRequiresGroundwaterData(type))
                    {
                        HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newTypes;
                        this.ensureSolidResultsAvailableForStage(type, out newTypes);

                        if (null != newlyReadTypes)
                        {
                            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES newType in newTypes)
                            {
                                newlyReadTypes.Add(newType);
                            }
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Merges one failure record into the per-element list. A new element gets a new list; a
        /// point already in the list, equal under the point type's == operator, only has its
        /// anisotropic list replaced; any other point is appended.
        /// </summary>
        private void UpdateElementFailures(ulong failElement, devDept.Geometry.Point3D failPoint, UInt64 oldFileFailureFlag, List<AnisotropicInfo> anisotropicInfos)
        {
            // gather all failures, elements can have multiple including non-aligned failure points
            if (!_elementFailures.TryGetValue(failElement, out List<SolidResultInfo> failuresInElement))
            {
                failuresInElement = new List<SolidResultInfo>();
                _elementFailures.Add(failElement, failuresInElement);
            }
            else
            {
                // if failure point already exists in element, just add the flag
                foreach (SolidResultInfo info in failuresInElement)
                {
                    // Null entries are skipped so they cannot match.
                    if (null != info && info.FailurePoint == failPoint)
                    {
                        info.AnisotropicInfos = anisotropicInfos;
                        return;
                    }
                }
            }

            failuresInElement.Add(new SolidResultInfo(failPoint, oldFileFailureFlag, anisotropicInfos));
        }

        /// <summary>
        /// Ensure that all available results are read for a given type.
        /// </summary>
        /// <param name="dataType">Any <see cref="RS3.ResultsSolidsMetaData.SOLID_DATA_TYPES"/> as long.</param>
        /// <param name="newlyReadTypes">The set of data types that were read.</param>
        /// <returns>Whether or not results needed for a data type are all available.</returns>
        public bool ensureSolidResultsAvailableForStage(ulong dataType, out HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes)
        {
            // Always assigned first, so callers get an empty set even on an early false return.
            newlyReadTypes = new HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES>();

            // All three structures come from readResults. Before it runs, or after it fails on an
            // unknown material, nothing can be filled.
            if (_dataTypesRead == null || _nodeResults == null || _nodeMaterialResults == null)
            {
                return false;
            }

            string miscFileName = Results.getResultsMiscFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            string solidsFileName = ResultsSolidsMetaData.getResultsSolidsFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            string groundwaterFileName = ResultsSolidsMetaData.getResultsGroundwaterFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            TokenFileReader miscReader = new TokenFileReader();
            // The misc file is opened and its header version read only to confirm the stage's
            // files exist; its value is not used.
            if (!miscReader.Open(miscFileName))
            {
                return false;
            }

            // This is really just for the header
            miscReader.SeekToToken("HEADER");
            miscReader.Reader.ReadDouble();
            miscReader.Close();

            // Expands the requested type into all the types it depends on, including itself.
            HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> currentUpdatedTypes = SolidsResultsMetaData.getSolidTypeRequiredDataTypes(dataType, true);
            HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newTypes = new HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES>();
            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in currentUpdatedTypes)
            {
                // A type is re-read when it is not yet read. The requested type is also re-read
                // when it can use groundwater data without requiring it, so it is recomputed on
                // each call, such as after the groundwater file arrives.
                if (!_dataTypesRead.Contains((ulong)type) || (dataType == (ulong)type && SolidsResultsMetaData.getCanSolidTypeUseGroundwaterData(dataType) && !SolidsResultsMetaData.getSolidTypeRequiresGroundwaterData(dataType)))
                {
                    newTypes.Add(type);
                }
            }

            // Maps the types still needed to the file sections that hold their data; each section
            // is processed once even if several types need it.
            HashSet<SolidFileSections> sectionsToRead = getSolidTypesRequiredResultsFileSections(newTypes);

            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in newTypes)
            {
                newlyReadTypes.Add(type);
            }

            double[] pwpReferenceValues = null;
            int numPWPReferenceValues = 0;
            // Excess pore pressure needs a reference only when the pore pressure section will be
            // read; the reference stage is looked up once for the whole call.
            if (sectionsToRead.Contains(SolidFileSections.PORE_WATER_PRESSURE))
            {
                Stage pwpExcessReferenceStage = getPWPExcessReferenceStage();
                if (pwpExcessReferenceStage != RS3Stage.BEFORE_FIRST)
                {
                    pwpReferenceValues = getPWPExcessReferenceValues(pwpExcessReferenceStage, out numPWPReferenceValues);
                }
            }

            // Both files are opened up front; a section in a file that failed to open is filled
            // with sentinels instead of being read.
            TokenFileReader solidsReader = new TokenFileReader();
            bool solidsFileOpen = solidsReader.Open(solidsFileName);
            TokenFileReader groundwaterReader = new TokenFileReader();
            bool groundwaterFileOpen = groundwaterReader.Open(groundwaterFileName);

            int numOfValuesPerNodeMaterial = ResultsSolidsMetaData.NumNodeMaterialDataTypes;
            foreach (SolidFileSections sectionToRead in sectionsToRead)
            {
                TokenFileReader currentReader;
                bool fileOpen;
                // Pore pressure, discharge velocity and hydraulic gradient come from the
                // groundwater file; every other section comes from the solids file.
                if (getIsGroundwaterResultsFileSection(sectionToRead))
                {
                    currentReader = groundwaterReader;
                    fileOpen = groundwaterFileOpen;
                }
                else
                {
                    currentReader = solidsReader;
                    fileOpen = solidsFileOpen;
                }

                bool seekToTokenReturn = false;
                if (fileOpen)
                {
                    // A missing section token is treated like an unopened file, so its slots get
                    // sentinels.
                    seekToTokenReturn = currentReader.SeekToToken(SOLID_FILE_SECTION_NAMES[(int)sectionToRead]);
                }

                switch (sectionToRead)
                {
                    case SolidFileSections.DISPLACEMENT:
                        if (fileOpen && seekToTokenReturn)
                        {
                            // Three doubles per mesh node for every node, written to slots 0 to 2
                            // of the node's block.
                            for (ulong i = 0; i < OtherMaterialResults.TotalNumNodes; i++)
                            {
                                _nodeResults[i * NumNodeDataTypes] = currentReader.Reader.ReadDouble();
                                _nodeResults[i * NumNodeDataTypes + 1] = currentReader.Reader.ReadDouble();
                                _nodeResults[i * NumNodeDataTypes + 2] = currentReader.Reader.ReadDouble();
                            }
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP);
                        }
                        else
                        {
                            // Missing displacement overwrites earlier values with sentinels, so
                            // stale values from another read never survive.
                            for (ulong i = 0; i < OtherMaterialResults.TotalNumNodes; i++)
                            {
                                _nodeResults[i * NumNodeDataTypes] = double.MaxValue;
                                _nodeResults[i * NumNodeDataTypes + 1] = double.MaxValue;
                                _nodeResults[i * NumNodeDataTypes + 2] = double.MaxValue;
                            }
                        }
                        break;
                    case SolidFileSections.PORE_WATER_PRESSURE:
                        if (fileOpen && seekToTokenReturn)
                        {
                            // Each node stores the total pressure in slot 4 and the total minus
                            // the reference stage's value in slot 3. Example: total 120 with
                            // reference 100 gives excess 20. Without reference values, or beyond
                            // their count, excess equals total.
                            for (ulong i = 0; i < OtherMaterialResults.TotalNumNodes; i++)
                            {
                                double normalPWPValue = currentReader.Reader.ReadDouble();
                                double excessPWPValue = normalPWPValue;
                                if (null != pwpReferenceValues && i < (ulong)numPWPReferenceValues)
                                {
                                    excessPWPValue -= pwpReferenceValues[i];
                                }

                                _nodeResults[i * NumNodeDataTypes + 3] = excessPWPValue;
                                _nodeResults[i * NumNodeDataTypes + 4] = normalPWPValue;
                            }
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL);
                        }
                        else
                        {
                            for (ulong i = 0; i < OtherMaterialResults.TotalNumNodes; i++)
                            {
                                _nodeResults[i * NumNodeDataTypes + 3] = double.MaxValue;
                                _nodeResults[i * NumNodeDataTypes + 4] = double.MaxValue;
                            }
                        }
                        break;
                    case SolidFileSections.DISCHARGE_VELOCITY:
                        if (fileOpen && seekToTokenReturn)
                        {
                            // Rows are filled in the dictionary's enumeration order, three doubles
                            // per row into slots 0 to 2. The file must list node-material pairs in
                            // that same order.
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                int index = bookKeeper.Value * numOfValuesPerNodeMaterial;
                                _nodeMaterialResults[index] = currentReader.Reader.ReadDouble();
                                index++;
                                _nodeMaterialResults[index] = currentReader.Reader.ReadDouble();
                                index++;
                                _nodeMaterialResults[index] = currentReader.Reader.ReadDouble();
                            }

                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX);
                        }
                        else
                        {
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                int index = bookKeeper.Value * numOfValuesPerNodeMaterial;
                                _nodeMaterialResults[index] = double.MaxValue;
                                index++;
                                _nodeMaterialResults[index] = double.MaxValue;
                                index++;
                                _nodeMaterialResults[index] = double.MaxValue;
                            }
                        }
                        break;
                    case SolidFileSections.HYDRAULIC_GRADIENT:
                        if (fileOpen && seekToTokenReturn)
                        {
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                // Same row order as discharge velocity, but written into slots 3
                                // to 5 of each row.
                                int index = bookKeeper.Value * numOfValuesPerNodeMaterial + 3;
                                _nodeMaterialResults[index] = currentReader.Reader.ReadDouble();
                                index++;
                                _nodeMaterialResults[index] = currentReader.Reader.ReadDouble();
                                index++;
                                _nodeMaterialResults[index] = currentReader.Reader.ReadDouble();
                            }

                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD);
                        }
                        else
                        {
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                int index = bookKeeper.Value * numOfValuesPerNodeMaterial + 3;
                                _nodeMaterialResults[index] = double.MaxValue;
                                index++;
                                _nodeMaterialResults[index] = double.MaxValue;
                                index++;
                                _nodeMaterialResults[index] = double.MaxValue;
                            }
                        }
                        break;
                    case SolidFileSections.STRESS:
                        if (fileOpen && seekToTokenReturn)
                        {
                            // Eleven doubles per row are written, in file order, to slots 23, 24,
                            // 25, 6, 9, 11, 10, 8, 7, 26 and 27. The file order must stay paired
                            // with this slot list.
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 23] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 24] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 25] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 6] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 9] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 11] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 10] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 8] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 7] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 26] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 27] = currentReader.Reader.ReadDouble();
                            }

                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC);
                        }
                        else
                        {
                            // Blanks exactly the eleven stress slots, leaving the other slots of
                            // each row untouched.
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 23] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 24] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 25] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 6] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 9] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 11] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 10] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 8] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 7] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 26] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 27] = double.MaxValue;
                            }
                        }
                        break;
                    case SolidFileSections.STRAIN:
                        if (fileOpen && seekToTokenReturn)
                        {
                            // Eleven doubles per row are written, in file order, to slots 20, 21,
                            // 22, 12, 15, 17, 16, 14, 13, 18 and 19.
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 20] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 21] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 22] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 12] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 15] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 17] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 16] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 14] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 13] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 18] = currentReader.Reader.ReadDouble();
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 19] = currentReader.Reader.ReadDouble();
                            }

                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MAJOR);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MEAN);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MINOR);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_VOLUMETRIC);
                            newlyReadTypes.Add(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_SHEAR_MAX);
                        }
                        else
                        {
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 20] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 21] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 22] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 12] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 15] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 17] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 16] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 14] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 13] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 18] = double.MaxValue;
                                _nodeMaterialResults[bookKeeper.Value * numOfValuesPerNodeMaterial + 19] = double.MaxValue;
                            }
                        }
                        break;
                }
            }

            // Only readers that opened are closed; a failed Open leaves nothing to close.
            if (solidsFileOpen)
            {
                solidsReader.Close();
            }

            if (groundwaterFileOpen)
            {
                groundwaterReader.Close();
            }

            // Types read straight from the files get their statistics and read mark first. The
            // computed types below fetch these values through getters that return sentinels for
            // any type not yet in _dataTypesRead.
            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in newlyReadTypes)
            {
                // Computed data types are handled below.
                if (type < ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES)
                {
                    if (ComputeMinMaxValue((ulong)type))
                    {
                        _dataTypesRead.Add((ulong)type);
                    }
                }
            }

            // Failure ratios are computed only when the strength factor is wanted; for any other
            // computed type an empty dictionary is passed.
            Dictionary<int, double> nodeMaterialFailures = new Dictionary<int, double>();
            if (newlyReadTypes.Contains(ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR))
            {
                ComputeNodeMaterialFailures(nodeMaterialFailures);
            }

            // Computed types are filled after all read types, then summarised and marked read if
            // their file was read.
            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in newlyReadTypes)
            {
                if (ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES <= type)
                {
                    ComputeNonReadDataType(nodeMaterialFailures, (ulong)type);
                    if (ComputeMinMaxValue((ulong)type))
                    {
                        _dataTypesRead.Add((ulong)type);
                    }
                }
            }

            // Ensure we also re-read any unread data types that require data from newly read types.
            HashSet<ulong> dataTypesToCompute = getNewlyReadUserDataTypes(newlyReadTypes);

            // Force read self if we try to read user data types.
            if (NumPredefinedDataTypes <= dataType)
            {
                dataTypesToCompute.Add(dataType);
            }

            foreach (ulong type in dataTypesToCompute)
            {
                ComputeNonReadDataType(nodeMaterialFailures, type);
                if (ComputeMinMaxValue(type))
                {
                    _dataTypesRead.Add(type);
                }
            }

            // Returns true once the arrays exist, even if some sections were missing and left as
            // sentinels.
            return true;
        }

        /// <summary>
        /// Walks back from the current stage while the condition holds. Example: stages 1 steady, 2
        /// and 3 transient, current stage 3 gives 3, then 2, then stops at 1. With dynamic analysis
        /// on, dynamic stages are also skipped. The result is BEFORE_FIRST when every earlier stage
        /// qualifies.
        /// </summary>
        private Stage getPWPExcessReferenceStage()
        {
            Stage refStage = OtherMaterialResults.CurrentStage;
            Func<Stage, bool> condition;
            if (OtherMaterialResults.Cache.Project.DynamicSetting.is_dynamic_on)
            {
                condition = (s) => { return RS3Stage.GetGWMethod(s) == GWMethod.TRANSIENT || RS3Stage.IsStageDynamic(s); };
            }
            else
            {
                condition = (s) => { return RS3Stage.GetGWMethod(s) == GWMethod.TRANSIENT; };
            }

            // The BEFORE_FIRST check stops the walk at the first stage.
            while (refStage != RS3Stage.BEFORE_FIRST && condition(refStage))
            {
                refStage = ((StagedProject)OtherMaterialResults.Cache.Project).previous(refStage);
            }

            return refStage;
        }

        /// <summary>
        /// Reads the reference stage's total pore pressures, without SRF, for excess pore pressure.
        /// It returns null for files older than version 1.06 or when the groundwater file cannot be
        /// opened; numNodes is still set from the misc header.
        /// </summary>
        private double[] getPWPExcessReferenceValues(Stage refStage, out int numNodes)
        {
            double[] retval = null;
            numNodes = 0;
            string miscFileName = Results.getResultsMiscFilename(OtherMaterialResults.Cache.BaseFileName, refStage, SRFValue.SRFNONE, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            string groundwaterFileName = ResultsSolidsMetaData.getResultsGroundwaterFilename(OtherMaterialResults.Cache.BaseFileName, refStage, SRFValue.SRFNONE, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            TokenFileReader miscReader = new TokenFileReader();
            miscReader.Open(miscFileName);

            // This is really just for the header
            miscReader.SeekToToken("HEADER");
            double resultsFileVersion = miscReader.Reader.ReadDouble();
            miscReader.Reader.ReadUInt64();
            miscReader.Reader.ReadUInt64();
            // The fourth header value is the node count and sizes the returned array.
            UInt64 numNodesRead = miscReader.Reader.ReadUInt64();
            numNodes = (int)numNodesRead;
            miscReader.Close();

            // Versions before 1.06 do not output pore fluid pressure.
            if (1.06 > resultsFileVersion)
            {
                return retval;
            }

            TokenFileReader groundwaterReader = new TokenFileReader();
            if (groundwaterReader.Open(groundwaterFileName))
            {
                groundwaterReader.SeekToToken(SOLID_FILE_SECTION_NAMES[(int)SolidFileSections.PORE_WATER_PRESSURE]);
                // Version 1.06 stores two doubles per node and the first is skipped; later
                // versions store one. Either way retval[i] receives the value the caller
                // subtracts.
                retval = new double[numNodes];
                for (int i = 0; i < numNodes; i++)
                {
                    // Version 1.06 outputs effective pressure first
                    if (resultsFileVersion < 1.07)
                    {
                        groundwaterReader.Reader.ReadDouble();
                    }

                    retval[i] = groundwaterReader.Reader.ReadDouble();
                }
                groundwaterReader.Close();
            }

            return retval;
        }


        /// <summary>
        /// Compute all summary stats for all data types.
        /// </summary>
        private void ComputeAllMinMaxValues()
        {
            // Recomputes the summary of every solid type in place. It ignores each result and does
            // not update _dataTypesRead.
            List<ulong> allTypes = SolidsResultsMetaData.getAllSolidDataTypes(true);
            foreach (ulong type in allTypes)
            {
                ComputeMinMaxValue(type);
            }
        }

        /// <summary>
        /// Compute summary stats for a data type.
        /// </summary>
        /// <param name="dataType">Data type to compute.</param>
        /// <returns>Whether or not compute was successful.</returns>
        private bool ComputeMinMaxValue(ulong dataType)
        {
            // Rebuilds one type's summary in place. It returns true when the type has a summary
            // entry and its file was read, even if no point had a value. In that case the summary
            // stays reset with max at double.MinValue.
            bool retval = false;

            SummaryStatistics sumStats;
            if (_summaryStats.TryGetValue(dataType, out sumStats))
            {
                // After Reset, max is set to double.MinValue so that any real value read later is
                // larger.
                sumStats.Reset();

                // Take advantage of timing, start at a very small max and have to beat it.
                // This prevents starting at a non-extreme value.
                sumStats.max = double.MinValue;

                bool typeRequiresGroundwaterData = ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dataType);

                if ((SolidFileRead && !typeRequiresGroundwaterData) ||
                    (GWFileRead && typeRequiresGroundwaterData))
                {
                    RFC.NumericalDataSet data = new RFC.NumericalDataSet();
                    // Predefined types split into node, element and node-material layouts; user
                    // IDs fall through to the per-element-node arrays.
                    if (dataType < NumPredefinedDataTypes)
                    {
                        if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType))
                        {
                            // Only nodes with a material are included, so unused nodes never enter
                            // the statistics.
                            data.initialize_data(_nodeIDs.Count);
                            for (int i = 0; i < _nodeIDs.Count; i++)
                            {
                                double value = _nodeResults[_nodeIDs[i] * NumNodeDataTypes + dataType];
                                if (Math.Abs(value) != double.MaxValue)
                                {
                                    data.data_point += value;
                                }
                            }
                        }
                        else if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(dataType))
                        {
                            IMesher3D mesh = OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D;
                            int numElements = mesh.Elements.Count;
                            data.initialize_data(numElements);

                            for (int i = 0; i < numElements; i++)
                            {
                                // Each element contributes its value in this type's column unless
                                // that value is the sentinel.
                                double value = _elementResults[i][ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(dataType)];
                                if (Math.Abs(value) != double.MaxValue)
                                {
                                    data.data_point += value;
                                }
                            }
                        }
                        else
                        {
                            // Each node-material row contributes its slot for this type: a type
                            // equal to NumNodeDataTypes + 3 reads slot 3 of every row.
                            data.initialize_data(_nodeMaterialIndices.Values.Count);
                            foreach (int index in _nodeMaterialIndices.Values)
                            {
                                double value = _nodeMaterialResults[index * ResultsSolidsMetaData.NumNodeMaterialDataTypes + ((int)dataType - (int)NumNodeDataTypes)];
                                if (Math.Abs(value) != double.MaxValue)
                                {
                                    data.data_point += value;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Attempt to find the associated user data entry for this list of node results.
                        _elementNodeUserResults.TryGetValue(dataType, out double[][] dataList);

                        // Compute data given lookup
                        for (int i = 0; i < dataList.Length; i++)
                        {
                            for (int j = 0; j < dataList[i].Length; j++)
                            {
                                double value = dataList[i][j];
                                if (Math.Abs(value) != double.MaxValue)
                                {
                                    data.data_point += value;
                                }
                            }
                        }
                    }

                    // Summary fields are copied only when at least one value was added; otherwise
                    // they stay as reset.
                    if (0 < data.num_data)
                    {
                        sumStats.mean = data.mean;
                        sumStats.stdv = data.std_dev;
                        sumStats.min = data.min;
                        sumStats.max = data.max;
                        sumStats.num_data = data.num_data;

                        data.copy_data_to(ref sumStats.data);
                    }

                    retval = true;
                }
            }

            return retval;
        }

        /// <summary>
        /// Computes modified summary stats using reference stage w.r.t compute type.
        /// </summary>
        /// <param name="referenceResultsSolids">Reference stage to use.</param>
        /// <returns>Reference stage corrected summary stats.</returns>
        public Dictionary<ulong, SummaryStatistics> getAllMinMaxValuesUsingReferenceStage(ResultsSolidsForStage referenceResultsSolids)
        {
            // Builds fresh summaries, without touching _summaryStats, of each type's change
            // relative to a reference stage. Each value becomes current minus reference, and a
            // reference that is missing or the sentinel counts as 0. Example: current 5 and
            // reference 2 give 3; no reference value gives 5. User types are summarised without
            // differencing.
            Dictionary<ulong, SummaryStatistics> retval = new Dictionary<ulong, SummaryStatistics>();

            List<ulong> allTypes = SolidsResultsMetaData.getAllSolidDataTypes(true);
            foreach (ulong dataType in allTypes)
            {
                SummaryStatistics sumStats = SummaryStatistics.getEmptyStats();
                retval.Add(dataType, sumStats);

                bool typeRequiresGroundwaterData = ResultsSolidsMetaData.IsSolidTypeAGroundwaterDataType(dataType);
                if ((SolidFileRead && !typeRequiresGroundwaterData) || (GWFileRead && typeRequiresGroundwaterData))
                {
                    RFC.NumericalDataSet data = new RFC.NumericalDataSet();
                    if (dataType < NumPredefinedDataTypes)
                    {
                        if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType))
                        {
                            data.initialize_data(_nodeIDs.Count);
                            for (int i = 0; i < _nodeIDs.Count; i++)
                            {
                                double valueFromNode = _nodeResults[_nodeIDs[i] * NumNodeDataTypes + dataType];
                                if (Math.Abs(valueFromNode) != double.MaxValue)
                                {
                                    double valueFromReferenceNode = double.MaxValue;
                                    // Reference nodes are matched by node index; a node that has
                                    // no material in the reference stage falls back to 0.
                                    if (referenceResultsSolids._nodeIDToIndex.ContainsKey(_nodeIDs[i]))
                                    {
                                        valueFromReferenceNode = referenceResultsSolids._nodeResults[_nodeIDs[i] * NumNodeDataTypes + dataType];
                                    }

                                    if (Math.Abs(valueFromReferenceNode) == double.MaxValue)
                                    {
                                        valueFromReferenceNode = 0;
                                    }

                                    data.data_point += valueFromNode - valueFromReferenceNode;
                                }
                            }
                        }
                        else if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(dataType))
                        {
                            int numElements = (OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).Elements.Count;
                            data.initialize_data(numElements);

                            for (int i = 0; i < numElements; i++)
                            {
                                double valueFromElement = _elementResults[i][ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(dataType)];
                                if (Math.Abs(valueFromElement) != double.MaxValue)
                                {
                                    // Elements are paired by position, so the reference must have
                                    // at least as many elements as this stage.
                                    double valueFromReferenceElement = referenceResultsSolids._elementResults[i][ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(dataType)];
                                    if (Math.Abs(valueFromReferenceElement) == double.MaxValue)
                                    {
                                        valueFromReferenceElement = 0;
                                    }

                                    data.data_point += valueFromElement - valueFromReferenceElement;
                                }
                            }
                        }
                        else
                        {
                            data.initialize_data(_nodeMaterialIndices.Count);
                            foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                            {
                                int nodeMaterialIndex = bookKeeper.Value;
                                double valueFromNodeMaterial = _nodeMaterialResults[nodeMaterialIndex * ResultsSolidsMetaData.NumNodeMaterialDataTypes + ((int)dataType - (int)NumNodeDataTypes)];
                                if (Math.Abs(valueFromNodeMaterial) != double.MaxValue)
                                {
                                    double valueFromReferenceNodeMaterial = double.MaxValue;
                                    // Reference node-material rows are matched by key, not by row
                                    // number, because row numbers can differ between stages.
                                    if (referenceResultsSolids._nodeMaterialIndices.TryGetValue(bookKeeper.Key, out int nodeMaterialIdx))
                                    {
                                        valueFromReferenceNodeMaterial = referenceResultsSolids._nodeMaterialResults[nodeMaterialIdx * ResultsSolidsMetaData.NumNodeMaterialDataTypes + ((int)dataType - (int)NumNodeDataTypes)];
                                    }

                                    if (Math.Abs(valueFromReferenceNodeMaterial) == double.MaxValue)
                                    {
                                        valueFromReferenceNodeMaterial = 0;
                                    }

                                    data.data_point += valueFromNodeMaterial - valueFromReferenceNodeMaterial;
                                }
                            }
                        }
                    }
                    else
                    {
                        double[][] userData;
                        _elementNodeUserResults.TryGetValue(dataType, out userData);

                        // Pre-sizes the data set for every element node, at 10 or 4 per element;
                        // only non-sentinel values are actually added.
                        int numData = ((OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).HasMidSideNodes ? 10 : 4) * userData.Length;
                        data.initialize_data(numData);

                        foreach (double[] dataList in userData)
                        {
                            for (int j = 0; j < dataList.Length; j++)
                            {
                                double value = dataList[j];
                                if (Math.Abs(value) != double.MaxValue)
                                {
                                    data.data_point += value;
                                }
                            }
                        }
                    }

                    if (0 < data.num_data)
                    {
                        sumStats.mean = data.mean;
                        sumStats.stdv = data.std_dev;
                        sumStats.min = data.min;
                        sumStats.max = data.max;
                        sumStats.num_data = data.num_data;

                        data.copy_data_to(ref sumStats.data);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Summarises seepage over all discharge sections, skipping sentinel values.
        /// _dischargeSectionResults must already exist, which readGroundwaterResults ensures before
        /// calling this.
        /// </summary>
        private void ComputeDischargeSectionMinMaxValues()
        {
            _dischargeSectionSummaryStats.Reset();
            _dischargeSectionSummaryStats.max = double.MinValue;

            RFC.NumericalDataSet data = new RFC.NumericalDataSet();
            data.initialize_data(_dischargeSectionResults.Count);

            foreach (ResultsSolidsMetaData.DischargeSectionResults section in _dischargeSectionResults)
            {
                double sectionSeepage = section.seepage;
                if (Math.Abs(sectionSeepage) != double.MaxValue)
                {
                    data.data_point += sectionSeepage;
                }
            }

            _dischargeSectionSummaryStats.mean = data.mean;
            _dischargeSectionSummaryStats.stdv = data.std_dev;
            _dischargeSectionSummaryStats.min = data.min;
            _dischargeSectionSummaryStats.max = data.max;
            _dischargeSectionSummaryStats.num_data = data.num_data;
        }

        /// <summary>
        /// Compute all possible data types after reading initial results-set.
        /// These data types are user defined or derived from read data types.
        /// </summary>
        /// <param name="nodeMaterialFailures">Used for data type generation.</param>
        /// <param name="data_type">The new data type to compute.</param>
        public void ComputeNonReadDataType(IReadOnlyDictionary<int, double> nodeMaterialFailures, ulong data_type)
        {
            // Fills one type that is not read from a file into its storage. Predefined element
            // types are filled per element, other predefined types per node-material row, and user
            // types per element node.
            if (data_type < NumPredefinedDataTypes)
            {
                if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(data_type))
                {
                    int elementResultIndex = ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(data_type);
                    int numElements = (OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).Elements.Count;
                    for (int i = 0; i < numElements; i++)
                    {
                        // Element IDs are 1-based while _elementResults is 0-based, hence i + 1.
                        ulong elementID = (ulong)(i + 1);
                        // Element types need no node. The dummy node index and node-material index
                        // of -1 must never reach a branch that indexes by them.
                        ulong dummyNodeIndex = ulong.MaxValue;
                        int dummyNodeMaterialIndex = -1;

                        // Compute types according to offsets of other defined types.
                        _elementResults[i][elementResultIndex] = GetComputedDataTypeValue(nodeMaterialFailures, data_type, elementID, dummyNodeIndex, dummyNodeMaterialIndex);
                    }
                }
                else
                {
                    // The slot within each row is the type minus NumNodeDataTypes, the same rule
                    // used by ComputeMinMaxValue and the getters.
                    int nodeMaterialResultIndex = (int)(data_type - NumNodeDataTypes);
                    foreach (KeyValuePair<NodeMaterialKey, int> bookKeeper in _nodeMaterialIndices)
                    {
                        // Node-material types have no element, so a dummy element ID is passed;
                        // only ELEMENT_YIELDS and user formulas read the element ID.
                        ulong dummyElementIndex = ulong.MaxValue;

                        // Compute types according to offsets of other defined types.
                        _nodeMaterialResults[bookKeeper.Value * ResultsSolidsMetaData.NumNodeMaterialDataTypes + nodeMaterialResultIndex] = GetComputedDataTypeValue(nodeMaterialFailures, data_type, dummyElementIndex, bookKeeper.Key.nodeIndex, bookKeeper.Value);
                    }
                }
            }
            else
            {
                // Picking one index at a time will not work because each element doesn't have the same number of nodes.
                // Attempt to find the associated user data entry for this list of node results.
                _elementNodeUserResults.TryGetValue(data_type, out double[][] userResultList);

                // Computing all user data types.
                for (int i = 0; i < userResultList.Length; i++)
                {
                    // Node connectivity is taken at the current stage, so an element's node list
                    // matches the stage's mesh.
                    IReadOnlyList<int> nodeIndices = (OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IJointedMesher3D).GetElementAtStage(i, OtherMaterialResults.CurrentStage);

                    PropertyData elementMaterial;
                    OtherMaterialResults.Cache.getElementMaterialAtStage(OtherMaterialResults.CurrentStage, i + 1, out elementMaterial);
                    // An element without material at this stage gets sentinels for all of its
                    // nodes, since no node-material row can be looked up.
                    if (null == elementMaterial)
                    {
                        for (int j = 0; j < nodeIndices.Count; j++)
                        {
                            userResultList[i][j] = double.MaxValue;
                        }
                        continue;
                    }

                    bool isExtraElasticMaterial = OtherMaterialResults.Cache.getIsExtraElasticMaterial(OtherMaterialResults.CurrentStage, i + 1);
                    for (int j = 0; j < nodeIndices.Count; j++)
                    {
                        // The key includes the extra-elastic flag, so an element node finds only
                        // the row for its own material variant. Nodes without that row get
                        // sentinels.
                        NodeMaterialKey key = new NodeMaterialKey((ulong)nodeIndices[j], elementMaterial.ID, isExtraElasticMaterial);
                        if (_nodeMaterialIndices.TryGetValue(key, out int nodeMaterialIndex))
                        {
                            userResultList[i][j] = GetComputedDataTypeValue(nodeMaterialFailures, data_type, (ulong)i + 1, (ulong)nodeIndices[j], nodeMaterialIndex);
                        }
                        else
                        {
                            userResultList[i][j] = double.MaxValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Worker function for user data and computable data types not read directly from results files.
        /// </summary>
        /// <param name="nodeMaterialFailures">Failure ratios indexed by node material index.</param>
        /// <param name="data_type">Any of the <see cref="RS3.ResultsSolidsMetaData.SOLID_DATA_TYPES"/> that are not directly read from results files.</param>
        /// <param name="elementID">User element ID.</param>
        /// <param name="nodeIndex">Node index.</param>
        /// <param name="nodeMaterialIndex">Node material index.</param>
        /// <returns></returns>
        private double GetComputedDataTypeValue(IReadOnlyDictionary<int, double> nodeMaterialFailures, ulong data_type, ulong elementID, ulong nodeIndex, int nodeMaterialIndex)
        {
            // Computes one derived value for an element, node or node-material row; the inputs
            // come from the getters, which return sentinels for unread types.
            double retval = double.MaxValue;
            switch (data_type)
            {
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.HYDRAULIC_HEAD):
                    // Pore pressure divided by pore fluid weight. Example: 98.1 / 9.81 = 10. A
                    // missing pressure leaves the sentinel.
                    double porePressure = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    if (Math.Abs(porePressure) != double.MaxValue)
                    {
                        retval = porePressure / OtherMaterialResults.Cache.Project.GWSetting.PoreFluidWeight;
                    }

                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_HEAD):
                    // Elevation plus pressure head: the node's z coordinate, taken as a dot
                    // product with the unit z vector, plus pressure over fluid weight. Example: z
                    // 5 and pressure 49.05 with weight 9.81 give 5 + 5 = 10.
                    double porePressureTotal = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    if (Math.Abs(porePressureTotal) != double.MaxValue)
                    {
                        devDept.Geometry.Vector3D zVector = new devDept.Geometry.Vector3D(0, 0, 1);

                        devDept.Geometry.Point3D point = OtherMaterialResults.Cache.getMeshPoint(nodeIndex);
                        retval = devDept.Geometry.Vector3D.Dot(zVector, point) + (porePressureTotal / OtherMaterialResults.Cache.Project.GWSetting.PoreFluidWeight);
                    }

                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL):
                    // Length of the displacement vector, computed only when all three components
                    // exist. Example: (3, 4, 0) gives 5.
                    devDept.Geometry.Vector3D displacement = new devDept.Geometry.Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
                    (displacement.X, displacement.Y, displacement.Z) = (getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP, null, null), getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP, null, null), getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP, null, null));

                    if ((Math.Abs(displacement.X) != double.MaxValue) && (Math.Abs(displacement.Y) != double.MaxValue) && (Math.Abs(displacement.Z) != double.MaxValue))
                    {
                        retval = displacement.Length;
                    }

                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL):
                    // Length of the flux vector from the node-material row; any missing component
                    // leaves the sentinel.
                    devDept.Geometry.Vector3D flux = new devDept.Geometry.Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
                    (flux.X, flux.Y, flux.Z) = (getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.X_FLUX, null, null), getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX, null, null), getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX, null, null));

                    if ((Math.Abs(flux.X) != double.MaxValue) && (Math.Abs(flux.Y) != double.MaxValue) && (Math.Abs(flux.Z) != double.MaxValue))
                    {
                        retval = flux.Length;
                    }

                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.GRAD_TOTAL):
                    // Length of the gradient vector from the node-material row, with the same
                    // all-components-present rule as flux.
                    devDept.Geometry.Vector3D grad = new devDept.Geometry.Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
                    (grad.X, grad.Y, grad.Z) = (getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD, null, null), getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD, null, null), getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD, null, null));

                    if ((Math.Abs(grad.X) != double.MaxValue) && (Math.Abs(grad.Y) != double.MaxValue) && (Math.Abs(grad.Z) != double.MaxValue))
                    {
                        retval = grad.Length;
                    }

                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL):
                    // Total stress is the stress value plus pore pressure. Pressure that is
                    // missing, non-finite or at or below minus the cutoff counts as 0. Example:
                    // cutoff 50 and pressure -60 give 0, while -30 is added as is.
                    double porePressureMajor = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    double porePressureCutoffMajor = OtherMaterialResults.Cache.Project.GWSetting.NegativePorePressureCutoff;
                    if (!(porePressureMajor > double.MinValue && porePressureMajor < double.MaxValue) || porePressureMajor <= -porePressureCutoffMajor)
                    {
                        porePressureMajor = 0;
                    }

                    // If the stress itself is the sentinel, the sum stays at or beyond
                    // double.MaxValue and the final range check restores the sentinel.
                    retval = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR, null, null) + porePressureMajor;
                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL):
                    double porePressurePMean = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    double porePressureCutoffPMean = OtherMaterialResults.Cache.Project.GWSetting.NegativePorePressureCutoff;
                    if (!(porePressurePMean > double.MinValue && porePressurePMean < double.MaxValue) || porePressurePMean <= -porePressureCutoffPMean)
                    {
                        porePressurePMean = 0;
                    }

                    retval = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN, null, null) + porePressurePMean;
                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL):
                    double porePressureMinor = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    double porePressureCutoffMinor = OtherMaterialResults.Cache.Project.GWSetting.NegativePorePressureCutoff;
                    if (!(porePressureMinor > double.MinValue && porePressureMinor < double.MaxValue) || porePressureMinor <= -porePressureCutoffMinor)
                    {
                        porePressureMinor = 0;
                    }

                    retval = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR, null, null) + porePressureMinor;
                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX_TOTAL):
                    double porePressureSigmaXX = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    double porePressureCutoffSigmaXX = OtherMaterialResults.Cache.Project.GWSetting.NegativePorePressureCutoff;
                    if (!(porePressureSigmaXX > double.MinValue && porePressureSigmaXX < double.MaxValue) || porePressureSigmaXX <= -porePressureCutoffSigmaXX)
                    {
                        porePressureSigmaXX = 0;
                    }

                    retval = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX, null, null) + porePressureSigmaXX;
                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY_TOTAL):
                    double porePressureSigmaYY = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    double porePressureCutoffSigmaYY = OtherMaterialResults.Cache.Project.GWSetting.NegativePorePressureCutoff;
                    if (!(porePressureSigmaYY > double.MinValue && porePressureSigmaYY < double.MaxValue) || porePressureSigmaYY <= -porePressureCutoffSigmaYY)
                    {
                        porePressureSigmaYY = 0;
                    }

                    retval = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY, null, null) + porePressureSigmaYY;
                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL):
                    double porePressureSigmaZZ = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    double porePressureCutoffSigmaZZ = OtherMaterialResults.Cache.Project.GWSetting.NegativePorePressureCutoff;
                    if (!(porePressureSigmaZZ > double.MinValue && porePressureSigmaZZ < double.MaxValue) || porePressureSigmaZZ <= -porePressureCutoffSigmaZZ)
                    {
                        porePressureSigmaZZ = 0;
                    }

                    retval = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ, null, null) + porePressureSigmaZZ;
                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN_TOTAL):
                    double porePressureMean = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    double porePressureCutoffMean = OtherMaterialResults.Cache.Project.GWSetting.NegativePorePressureCutoff;
                    if (!(porePressureMean > double.MinValue && porePressureMean < double.MaxValue) || porePressureMean <= -porePressureCutoffMean)
                    {
                        porePressureMean = 0;
                    }

                    retval = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN, null, null) + porePressureMean;
                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS):
                    // Failure records per element as a percentage of 4 sample points on mid-side
                    // meshes, otherwise 1. Example: 2 records on a mid-side mesh give 50, while 3
                    // records on a mesh without mid-side nodes give 300, which is not capped.
                    int numNodes = 1;
                    if ((OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).HasMidSideNodes)
                    {
                        numNodes = 4;
                    }

                    int numYields = 0;
                    if (_elementFailures.TryGetValue(elementID, out List<SolidResultInfo> failedValue))
                    {
                        numYields = failedValue.Count;
                    }

                    retval = 100 * (((double)numYields) / ((double)numNodes));
                    break;
                case ((ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR):
                    // nodeMaterialIndex must be a valid row and nodeMaterialFailures non-null
                    // here, so this branch only works for node-material calls made with failure
                    // ratios.
                    string materialID = _nodeMaterials[nodeMaterialIndex].materialID;
                    MaterialData material = null;
                    if (OtherMaterialResults.Cache.Project.KeyedPropertyLibrary.ReadOnlyTryGetValue(materialID, out PropertyData materialData))
                    {
                        material = materialData as MaterialData;
                    }
                    AverageTensor tensor = new AverageTensor();

                    // Reset tensor
                    tensor.reset();
                    tensor.reset_reference();

                    // compute current tensor
                    devDept.Geometry.Point3D nodePoint = OtherMaterialResults.Cache.getMeshPoint(nodeIndex);
                    tensor.set_location(nodePoint);

                    // A single stress and strain sample is averaged, so the tensor holds just this
                    // node-material row's values.
                    Int64 numStrainStresses = 1;

                    double totalXX = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX, null, null);
                    double totalYY = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY, null, null);
                    double totalZZ = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ, null, null);
                    double totalYZ = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ, null, null);
                    double totalXZ = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ, null, null);
                    double totalXY = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY, null, null);
                    double yieldFlag;
                    // A row with no entry in the failure ratios, because no element touched it,
                    // counts as not yielded.
                    if (!nodeMaterialFailures.TryGetValue(nodeMaterialIndex, out yieldFlag))
                    {
                        yieldFlag = 0.0;
                    }
                    tensor.add_stresses(totalXX, totalYY, totalZZ, totalYZ, totalXZ, totalXY, material, yieldFlag, numStrainStresses);

                    double strainXX = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX, null, null);
                    double strainYY = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY, null, null);
                    double strainZZ = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ, null, null);
                    double strainYZ = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ, null, null);
                    double strainXZ = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ, null, null);
                    double strainXY = getNodeMaterialValue(nodeMaterialIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY, null, null);
                    tensor.add_strains(strainXX, strainYY, strainZZ, strainYZ, strainXZ, strainXY, material);

                    double porePressureStrengthFactor = getNodalValue(nodeIndex, (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL, null, null);
                    // Missing pore pressure is treated as 0 rather than passing the sentinel into
                    // the tensor.
                    if (!(porePressureStrengthFactor > double.MinValue && porePressureStrengthFactor < double.MaxValue))
                    {
                        porePressureStrengthFactor = 0.0;
                    }

                    tensor.set_pore_pressure(porePressureStrengthFactor);

                    tensor.average();

                    MaterialData referenceMaterial = null;
                    AverageTensor referenceTensor = null;

                    // Set up a lookup structure to treat reference stresses as a continuation from the reference point, instead of separately.
                    AverageTensorLookupData tensorLookup = new AverageTensorLookupData(eAverageTensorStressType.TENSOR_EFFECTIVE, eAverageTensorStageType.TENSOR_STAGE, material, referenceMaterial, referenceTensor);

                    Stage stg = null;
                    retval = tensor.get_strength_factor(tensorLookup, OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage, stg);

                    // Capped at 100 so very large factors stay in a bounded range for display and
                    // statistics.
                    if (100 < retval)
                    {
                        retval = 100;
                    }
                    break;
                default:
                    // IDs 5000 to 5005 produce no value here and keep the sentinel.
                    if (5000 <= data_type && data_type <= 5005)
                    {
                        break;
                    }

                    // The user formula is found from its ID, through its name, in the cache; the
                    // entry must exist, since the parser is used without a null check.
                    OtherMaterialResults.Cache.UserDataIDToName.TryGetValue(data_type, out string userDataKey);
                    OtherMaterialResults.Cache.UserData.ReadOnlyTryGetValue(userDataKey, out UserDataEntry userData);

                    // Each variable name the parser accepts as a result label is bound to the
                    // value at this element, node and material before the formula is evaluated.
                    foreach (string varName in userData.parser.getVarNames())
                    {
                        if (Results.getIsValidUserDataVarLabel(varName))
                        {
                            string materialKey = _nodeMaterials[nodeMaterialIndex].materialID;
                            OtherMaterialResults.Cache.Project.KeyedPropertyLibrary.ReadOnlyTryGetValue(materialKey, out PropertyData userMaterialData);
                            MaterialData userMaterial = userMaterialData as MaterialData;

                            double varVal = OtherMaterialResults.getUserDataVarValue((int)elementID, nodeIndex, userMaterial, varName);

                            userData.parser.setVarValue(varName, varVal);
                        }
                    }

                    retval = userData.parser.eval();

                    break;
            }

            // Finalize everything.
            if (!((double.MinValue < retval) && (retval < double.MaxValue)))
            {
                retval = double.MaxValue;
            }

            return retval;
        }

        /// <summary>
        /// Compute data point indexed by node and material, according to the frequency of element based failures.
        /// </summary>
        /// <param name="nodeMaterialFailures">Output dictionary that is index the same as node material computations.  Value specifies the output 'STRENGTH_FACTOR' defined below.</param>
        public void ComputeNodeMaterialFailures(Dictionary<int, double> nodeMaterialFailures)
        {
            // Computes, for each node-material row, failures per sample point over all elements
            // touching it. Example: a row shared by two mid-side elements with 2 and 0 failure
            // records gives (2 + 0) / (4 + 4) = 0.25.
            nodeMaterialFailures.Clear();

            Dictionary<int, Tuple<int, int>> materialIndexToFailuresToCheck = new Dictionary<int, Tuple<int, int>>();

            IMesher3D mesh = OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D;
            int totalElements = mesh.Elements.Count;
            // Element IDs run from 1 here; the 0-based mesh index used for connectivity is i - 1.
            for (int i = 1; i <= totalElements; i++)
            {
                PropertyData elementMaterial;
                OtherMaterialResults.Cache.getElementMaterialAtStage(OtherMaterialResults.CurrentStage, i, out elementMaterial);
                // Skip unknown material for the current stage
                if (null != elementMaterial)
                {
                    // Pair of # num element failures within some element & # nodes total within some element.
                    int numElementFailures = 0;
                    int numNodes = mesh.HasMidSideNodes ? 4 : 1;

                    if (_elementFailures.TryGetValue((ulong)i, out List<SolidResultInfo> failuresInElement))
                    {
                        for (int j = 0; j < failuresInElement.Count; j++)
                        {
                            // Old: bit field, Anisotropic: just list must be at least size 1
                            if (0 != failuresInElement[j].FailureBitField || failuresInElement[j].AnisotropicInfos.Any())
                            {
                                ++numElementFailures;
                            }
                        }
                    }

                    IReadOnlyList<int> elementNodes = (OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IJointedMesher3D).GetElementAtStage(i - 1, OtherMaterialResults.CurrentStage);
                    bool isExtraElasticMaterial = OtherMaterialResults.Cache.getIsExtraElasticMaterial(OtherMaterialResults.CurrentStage, i);

                    for (int j = 0; j < elementNodes.Count; j++)
                    {
                        // Only node-material rows that match this element's material and
                        // extra-elastic flag receive its counts.
                        if (_nodeMaterialIndices.TryGetValue(new NodeMaterialKey((ulong)elementNodes[j], elementMaterial.ID, isExtraElasticMaterial), out int nodeMaterialIndex))
                        {
                            if (materialIndexToFailuresToCheck.TryGetValue(nodeMaterialIndex, out Tuple<int, int> currentPair))
                            {
                                // Save packed info on failure index.
                                currentPair = Tuple.Create<int, int>(currentPair.Item1 + numElementFailures, currentPair.Item2 + numNodes);
                            }
                            else
                            {
                                currentPair = Tuple.Create<int, int>(numElementFailures, numNodes);
                            }
                            materialIndexToFailuresToCheck[nodeMaterialIndex] = currentPair;
                        }
                    }
                }
            }

            // Evaluate the quantity.
            foreach (KeyValuePair<int, Tuple<int, int>> materialIndices in materialIndexToFailuresToCheck)
            {
                // Reduce in node branch.
                if (0 < materialIndices.Value.Item2)
                {
                    double evalGauss = ((double)materialIndices.Value.Item1) / ((double)materialIndices.Value.Item2);
                    nodeMaterialFailures.Add(materialIndices.Key, evalGauss);
                }
            }
        }

        /// <summary>
        /// Returns salient data value for element, material, test point (gauss or nodal).
        /// 
        /// This function has redundant parameters for element node data (element ID and node ID), and for node-material
        /// combination data (node ID and material ID). For optimization, results are now stored in data structures indexed by node and material.
        /// However, we need to still maintain support for querying data for an element node for legacy data types. In these cases,
        /// however, it is very unlikely that an efficient query was requested.
        /// </summary>
        /// <param name="elementID">Element ID</param>
        /// <param name="pointIndex">Point index into set.</param>
        /// <param name="dataType">Results data type.</param>
        /// <param name="material">Material</param>
        /// <param name="isExtraElasticMaterial">Whether or not the material is an extra elastic material.</param>
        /// <param name="referenceStage">Reference stage (can be null)</param>
        /// <param name="referenceSRF">Reference SRF</param>
        /// <returns>Value at point, CANNOT BE NULL.</returns>
        public double getDataValue(int elementID, ulong pointIndex, ulong dataType, MaterialData material, bool isExtraElasticMaterial, Stage referenceStage, SRFValue referenceSRF)
        {
            // Requires the type in _dataTypesRead; anything else yields the sentinel. Node types
            // need a node with a material, element types a 1-based elementID, and node-material
            // types a non-null material whose key exists.
            double retval = double.MaxValue;
            if (_dataTypesRead.Contains(dataType))
            {
                if (dataType < NumPredefinedDataTypes)
                {
                    if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType))
                    {
                        if (_nodeIDToIndex.ContainsKey(pointIndex))
                        {
                            retval = _nodeResults[pointIndex * NumNodeDataTypes + dataType];
                        }
                    }
                    else if (SolidsResultsMetaData.IsSolidTypeAnElementDataType(dataType))
                    {
                        retval = _elementResults[elementID - 1][ResultsSolidsMetaData.GetElementDataTypeIndexForSolidType(dataType)];
                    }
                    else
                    {
                        if (null == material)
                        {
                            retval = double.MaxValue;
                        }
                        else if (_nodeMaterialIndices.TryGetValue(new NodeMaterialKey(pointIndex, material.ID, isExtraElasticMaterial), out int nodeMaterialIndex))
                        {
                            retval = _nodeMaterialResults[nodeMaterialIndex * ResultsSolidsMetaData.NumNodeMaterialDataTypes + ((int)dataType - (int)NumNodeDataTypes)];
                        }
                        else
                        {
                            retval = double.MaxValue;
                        }
                    }

                    // Normalises any non-finite value and negative sentinel to double.MaxValue
                    // before the reference subtraction.
                    if (!((double.MinValue < retval) && (retval < double.MaxValue)))
                    {
                        retval = double.MaxValue;
                    }

                    // With a reference stage, that stage's results for the same type are loaded
                    // through the cache and its value subtracted, with a missing value counting as
                    // 0. Example: 12 now and 4 at the reference give 8. The inner call passes no
                    // reference, so subtraction is one level deep.
                    if (null != referenceStage && retval != double.MaxValue)
                    {
                        Dictionary<string, object> resultsForStageNotCreated = new Dictionary<string, object>();
                        ResultsForStage resultsForReferenceStage = OtherMaterialResults.Cache.getResultsForStageAndSRF(true, new HashSet<ulong> { dataType }, referenceStage, referenceSRF, resultsForStageNotCreated);

                        double refResult = double.MaxValue;
                        if (null != resultsForReferenceStage)
                        {
                            refResult = resultsForReferenceStage.Solids.getDataValue(elementID, pointIndex, dataType, material, isExtraElasticMaterial, null, null);
                        }

                        if (refResult == double.MaxValue)
                        {
                            refResult = 0;
                        }

                        retval -= refResult;
                    }
                }
                else
                {
                    // User types also need a material even though it is not part of their lookup;
                    // without one the sentinel is returned.
                    if (null == material)
                    {
                        retval = double.MaxValue;
                    }
                    else
                    {
                        int elementNodeIndex = int.MaxValue;
                        // A point index of ulong.MaxValue selects the element's first node.
                        if (pointIndex == ulong.MaxValue)
                        {
                            elementNodeIndex = 0;

                            // Dummy material is default.  Nothing to do.
                        }
                        else
                        {
                            // Otherwise the node's position within the element at the current
                            // stage is found; a node not in the element leaves the sentinel.
                            IReadOnlyList<int> elementNodes = (OtherMaterialResults.Cache.Project.RS3ModelGraph.FEMeshNode.Msh as IJointedMesher3D).GetElementAtStage(elementID - 1, OtherMaterialResults.CurrentStage);
                            for (int i = 0; i < elementNodes.Count; i++)
                            {
                                ulong index = (ulong)elementNodes[i];
                                if (pointIndex == index)
                                {
                                    elementNodeIndex = i;
                                    break;
                                }
                            }
                        }

                        if (int.MaxValue != elementNodeIndex)
                        {
                            _elementNodeUserResults.TryGetValue(dataType, out double[][] resultList);
                            // The user ID must have an array; user values are returned without any
                            // reference-stage subtraction.
                            retval = resultList[elementID - 1][elementNodeIndex];
                            if (!((double.MinValue < retval) && (retval < double.MaxValue)))
                            {
                                retval = double.MaxValue;
                            }
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Get a nodal value for a node.
        /// </summary>
        /// <param name="pointIndex">Node index.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="referenceStage">Reference stage.</param>
        /// <param name="referenceSRF">Reference SRF.</param>
        /// <returns>Nodal value</returns>
        public double getNodalValue(ulong pointIndex, ulong dataType, Stage referenceStage, SRFValue referenceSRF)
        {
            // Returns a predefined node type at a mesh node, bounded by TotalNumNodes. Unlike
            // getDataValue, it does not require the node to have a material, so such nodes return
            // whatever their slot holds.
            double retval = double.MaxValue;
            if (_dataTypesRead.Contains(dataType))
            {
                if (ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType) && dataType < NumPredefinedDataTypes)
                {
                    if (pointIndex < OtherMaterialResults.TotalNumNodes)
                    {
                        retval = _nodeResults[pointIndex * NumNodeDataTypes + dataType];
                    }
                }
            }

            if (!((double.MinValue < retval) && (retval < double.MaxValue)))
            {
                retval = double.MaxValue;
            }

            // Reference subtraction follows the same rule as getDataValue, loading the reference
            // stage only when this value exists.
            if (null != referenceStage && retval != double.MaxValue)
            {
                Dictionary<string, object> resultsForStageNotCreated = new Dictionary<string, object>();
                ResultsForStage resultsForReferenceStage = OtherMaterialResults.Cache.getResultsForStageAndSRF(true, new HashSet<ulong> { dataType }, referenceStage, referenceSRF, resultsForStageNotCreated);

                double refResult = double.MaxValue;
                if (null != resultsForReferenceStage)
                {
                    refResult = resultsForReferenceStage.Solids.getNodalValue(pointIndex, dataType, null, null);
                }

                if (refResult == double.MaxValue)
                {
                    refResult = 0;
                }

                retval -= refResult;
            }

            return retval;
        }

        /// <summary>
        /// Get the value of a nodal-material-indexed quantity.
        /// </summary>
        /// <param name="nodeMaterialIndex">Node material key.</param>
        /// <param name="dataType">Data type.</param>
        /// <param name="referenceStage">Reference stage.</param>
        /// <param name="referenceSRF">Reference SRF.</param>
        /// <returns>Value of nodal-material quantity.</returns>
        public double getNodeMaterialValue(int nodeMaterialIndex, ulong dataType, Stage referenceStage, SRFValue referenceSRF)
        {
            // Returns a predefined node-material type from a row; nodeMaterialIndex must be a
            // valid row number, as it is used without a bounds check.
            double retval = double.MaxValue;
            if (_dataTypesRead.Contains(dataType))
            {
                /* if not defined explicitly */
                if (!ResultsSolidsMetaData.IsSolidTypeANodeDataType(dataType) && !SolidsResultsMetaData.IsSolidTypeAnElementDataType(dataType) && dataType < NumPredefinedDataTypes)
                {
                    retval = _nodeMaterialResults[nodeMaterialIndex * ResultsSolidsMetaData.NumNodeMaterialDataTypes + ((int)dataType - (int)NumNodeDataTypes)];
                }
            }

            if (!((double.MinValue < retval) && (retval < double.MaxValue)))
            {
                retval = double.MaxValue;
            }

            // Subtracts the reference stage's value at the same row number, with a missing value
            // counting as 0.
            if (null != referenceStage && retval != double.MaxValue)
            {
                Dictionary<string, object> resultsForStageNotCreated = new Dictionary<string, object>();
                ResultsForStage resultsForReferenceStage = OtherMaterialResults.Cache.getResultsForStageAndSRF(true, new HashSet<ulong> { dataType }, referenceStage, referenceSRF, resultsForStageNotCreated);

                double refResult = double.MaxValue;
                if (null != resultsForReferenceStage)
                {
                    refResult = resultsForReferenceStage.Solids.getNodeMaterialValue(nodeMaterialIndex, dataType, null, null);
                }

                if (refResult == double.MaxValue)
                {
                    refResult = 0;
                }

                retval -= refResult;
            }
            return retval;
        }

        /// <summary>
        /// Return a set of extra computable data-types based on an existing *newly-read* set of data types.
        /// </summary>
        /// <param name="newlyReadTypes">Set of previously read data types (newly).</param>
        /// <returns>Set of user compute data types.</returns>
        public HashSet<ulong> getNewlyReadUserDataTypes(HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes)
        {
            // A user type qualifies when at least one of its required types was newly read and
            // every required type is already in _dataTypesRead. Example: with requirements {A, B}
            // and A newly read, it is included if B is read too and skipped otherwise.
            HashSet<ulong> retval = new HashSet<ulong>();
            foreach (KeyValuePair<ulong, double[][]> resultsListPair in _elementNodeUserResults)
            {
                ulong currentDataType = resultsListPair.Key;

                // Gather all the required types.
                HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> requiredDataTypes = SolidsResultsMetaData.getUserDataRequiredDataTypes(currentDataType);

                // If any of the required types is new, we need to attempt to compute all.
                if (requiredDataTypes.Intersect(newlyReadTypes).Any())
                {
                    bool allInclusive = true;
                    foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES currentType in requiredDataTypes)
                    {
                        // Solid results were readable + set of other required result types = all values are readable.
                        ulong currentDataTypeAsULong = (ulong)currentType;
                        if (!_dataTypesRead.Contains(currentDataTypeAsULong))
                        {
                            allInclusive = false;
                            break;
                        }
                    }

                    if (allInclusive)
                    {
                        retval.Add(resultsListPair.Key);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Whether or not a solid results file section is considered a Groundwater results file section.
        /// </summary>
        /// <param name="section">Section to inspect.</param>
        /// <returns>Whether or not a solid results file section is considered a Groundwater results file section.</returns>
        private bool getIsGroundwaterResultsFileSection(SolidFileSections section)
        {
            // Only these three sections are read from the groundwater file; everything else comes
            // from the solids file.
            bool retval = false;

            switch (section)
            {
                case SolidFileSections.PORE_WATER_PRESSURE:
                case SolidFileSections.DISCHARGE_VELOCITY:
                case SolidFileSections.HYDRAULIC_GRADIENT:
                    retval = true;
                    break;
                default:
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Determines the necessary modules/sections to parse in the file in order to attempt to gather necessary
        /// data types.
        /// </summary>
        /// <returns>List of sections in a data results file.</returns>
        private HashSet<SolidFileSections> getSolidTypesRequiredResultsFileSections(ICollection<ResultsSolidsMetaData.SOLID_DATA_TYPES> dataTypes)
        {
            // Maps each requested type to the sections its data comes from. Total stress types
            // need both stress and pore pressure; the strength factor needs stress, strain and
            // pore pressure. Types not listed add no section.
            HashSet<SolidFileSections> retval = new HashSet<SolidFileSections>();

            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES type in dataTypes)
            {
                switch (type)
                {
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.DISPLACEMENT_TOTAL:
                        retval.Add(SolidFileSections.DISPLACEMENT);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_EXCESS:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.PWP_TOTAL:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_HEAD:
                        retval.Add(SolidFileSections.PORE_WATER_PRESSURE);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_NODE_TYPES:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_FLUX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_FLUX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.FLUX_TOTAL:
                        retval.Add(SolidFileSections.DISCHARGE_VELOCITY);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.X_GRAD:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_GRAD:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_GRAD:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.GRAD_TOTAL:
                        retval.Add(SolidFileSections.HYDRAULIC_GRADIENT);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XY:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_DEVIATORIC:
                        retval.Add(SolidFileSections.STRESS);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XY:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_XZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YY:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_YZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_ZZ:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_VOLUMETRIC:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_SHEAR_MAX:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MAJOR:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MEAN:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRAIN_P_MINOR:
                        retval.Add(SolidFileSections.STRAIN);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MAJOR_TOTAL:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MEAN_TOTAL:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_P_MINOR_TOTAL:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_XX_TOTAL:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_YY_TOTAL:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.SIGMA_ZZ_TOTAL:
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRESS_MEAN_TOTAL:
                        retval.Add(SolidFileSections.STRESS);
                        retval.Add(SolidFileSections.PORE_WATER_PRESSURE);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.STRENGTH_FACTOR:
                        retval.Add(SolidFileSections.STRESS);
                        retval.Add(SolidFileSections.STRAIN);
                        retval.Add(SolidFileSections.PORE_WATER_PRESSURE);
                        break;
                    case ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS:
                        // Computed at center point always, so yields NOT read in gauss results, so nothing to do here.
                        break;
                }
            }

            return retval;
        }

        /// <summary>
        /// Reads discharge section results from the groundwater file and marks it read. Outside
        /// automation it then makes groundwater-capable requested types available and refreshes the
        /// discharge summary.
        /// </summary>
        private bool readGroundwaterResults(HashSet<ulong> solidTypes, HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newlyReadTypes, bool automating)
        {
            bool retval = true;

            string groundwaterFileName = ResultsSolidsMetaData.getResultsGroundwaterFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            TokenFileReader groundwaterReader = new TokenFileReader();
            if (!groundwaterReader.Open(groundwaterFileName))
            {
                return false;
            }
            groundwaterReader.SeekToToken("HEADER");
            double resultsFileVersion = groundwaterReader.Reader.ReadDouble();
            groundwaterReader.Reader.ReadUInt64();
            groundwaterReader.Reader.ReadUInt64();
            // The fourth header value is the number of discharge section records that follow.
            UInt64 numDischargeSections = groundwaterReader.Reader.ReadUInt64();

            if (Results.RESULTS_FILE_VERSION_WITH_ENGINE_VERSION <= resultsFileVersion)
            {
                groundwaterReader.Reader.ReadDouble();
            }

            // A fresh collection replaces any sections read earlier for this stage.
            _dischargeSectionResults = new ResultsSolidsMetaData.DischargeSectionResultsCollectionBySectionID();

            groundwaterReader.SeekToToken("DISCHARGE_SECTION_DATA");
            // Each record is a section ID, its seepage and two storage values. The count is cast
            // to int, so it must fit in an int.
            for (int i = 0; i < (int)numDischargeSections; i++)
            {
                ResultsSolidsMetaData.DischargeSectionResults dischargeSectionResults = new ResultsSolidsMetaData.DischargeSectionResults();
                dischargeSectionResults.sectionID = (int)groundwaterReader.Reader.ReadUInt64();
                dischargeSectionResults.seepage = groundwaterReader.Reader.ReadDouble();
                dischargeSectionResults.storageN = groundwaterReader.Reader.ReadDouble();
                dischargeSectionResults.storageN1 = groundwaterReader.Reader.ReadDouble();
                _dischargeSectionResults.Add(dischargeSectionResults);
            }
            groundwaterReader.Close();

            // Groundwater section was read.
            GWFileRead = true;

            if (!automating)
            {
                // Compute data computer types based on newly read stage.
                foreach (ulong type in solidTypes)
                {
                    // Types that can use groundwater data are made available here, including those
                    // also handled after the solids file, so they are recomputed now that
                    // groundwater results exist.
                    if (SolidsResultsMetaData.getCanSolidTypeUseGroundwaterData(type))
                    {
                        HashSet<ResultsSolidsMetaData.SOLID_DATA_TYPES> newTypes;
                        this.ensureSolidResultsAvailableForStage(type, out newTypes);

                        if (null != newlyReadTypes)
                        {
                            foreach (ResultsSolidsMetaData.SOLID_DATA_TYPES newType in newTypes)
                            {
                                newlyReadTypes.Add(newType);
                            }
                        }
                    }
                }
            }

            // Runs on every successful read, including automation, so discharge statistics always
            // match the collection just read.
            ComputeDischargeSectionMinMaxValues();

            return retval;
        }

        /// <summary>
        /// Resets the spring map and reports that nothing was read; readSpringResults then builds
        /// the map again.
        /// </summary>
        private bool readInterfaceResults()
        {
            _springIDs = new Dictionary<ulong, (ulong, devDept.Geometry.Vector3D)>();

            return false;
        }

        /// <summary>
        /// Read spring reaction forces from the interfaces results file - used for reloading data on line number changes in the grid.
        /// </summary>
        /// <returns></returns>
        public bool readSpringResults()
        {
            // Parses the interface results file as text. Blank lines and lines starting with "#",
            // "Time" or "ELEMENT_NODE_MATERIAL" are skipped. A "SPRING_REACTION_FORCE N" line
            // starts a block of N spring records. The return value is true only when some block
            // announced more than zero springs.
            bool retval = false;
            _springIDs = new Dictionary<ulong, (ulong, devDept.Geometry.Vector3D)>();

            // All four summaries restart empty before parsing, so a missing file leaves empty
            // statistics.
            for (int i = 0; i < 4; i++)
            {
                _springSummaryStats[i] = SummaryStatistics.getEmptyStats();
            }
            string filename = ResultsSolidsMetaData.getResultsInterfacesFilename(OtherMaterialResults.Cache.BaseFileName, OtherMaterialResults.CurrentStage, OtherMaterialResults.CurrentSRF, OtherMaterialResults.Cache.Project, OtherMaterialResults.Cache.SRFValueToIndex);
            if (Alphaleonis.Win32.Filesystem.File.Exists(filename))
            {
                using (StreamReader rdr = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read)))
                {
                    UInt64 recordCount = 0;
                    UInt64 numberToRead = 0;
                    InterfaceFileDataType dataType = InterfaceFileDataType.NONE;

                    string line = rdr.ReadLine();
                    while (line != null)
                    {
                        if (line != "" && ((string.Compare(line, 0, "#", 0, 1) != 0) && (string.Compare(line, 0, "Time", 0, 4) != 0) && (string.Compare(line, 0, "ELEMENT_NODE_MATERIAL", 0, 21) != 0)))
                        {
                            // Hard-code order -> line first, spring second
                            if (string.Compare(line, 0, "SPRING_REACTION_FORCE", 0, 21) == 0)
                            {
                                dataType = InterfaceFileDataType.SPRING;

                                // The second field is the record count; a header without it, or
                                // with a non-numeric count, throws.
                                var splits = line.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                                numberToRead = Convert.ToUInt64(splits[1]);
                                recordCount = 0;

                                // do not run through next section of results if no springs
                                if (numberToRead > 0)
                                {
                                    retval = true;
                                }
                            }
                            else if (dataType == InterfaceFileDataType.LINE_INTERFACE)
                            {
                                // currently no result written for line interfaces
                            }
                            else if (dataType == InterfaceFileDataType.SPRING)
                            {
                                // Fields are the spring ID, an ignored value, the node ID, and the
                                // X, Y and Z forces. Integer fields that fail to convert throw,
                                // and forces that fail to parse use double.MaxValue as the
                                // fallback.
                                var splits = line.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                                UInt64 springID = Convert.ToUInt64(splits[0]);
                                Convert.ToUInt64(splits[1]);
                                UInt64 nodeID = Convert.ToUInt64(splits[2]);

                                devDept.Geometry.Vector3D force = new devDept.Geometry.Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
                                (force.X, force.Y, force.Z) = (RFCPersistence.TryParse(splits[3], double.MaxValue), RFCPersistence.TryParse(splits[4], double.MaxValue), RFCPersistence.TryParse(splits[5], double.MaxValue));

                                // A repeated spring ID overwrites the earlier entry.
                                _springIDs[springID] = (nodeID, force);
                                _largestSpringForce = Math.Max(_largestSpringForce, force.Length);

                                ++recordCount;
                                // After the announced number of records the parser returns to
                                // NONE. Example: after "SPRING_REACTION_FORCE 2" and two records,
                                // later data lines are ignored until the next header.
                                if (recordCount == numberToRead)
                                {
                                    numberToRead = 0;
                                    dataType = InterfaceFileDataType.NONE;
                                }
                            }
                        }

                        line = rdr.ReadLine();
                    }
                }
            }

            if (retval)
            {
                // Statistics are built only when springs were announced; otherwise every spring
                // force is replaced with sentinels.
                ComputeSpringMinMaxValues();
            }
            else
            {
                clearSpringResults();
            }

            return retval;
        }

        /// <summary>
        /// Computes min/max values for spring reaction forces in solids.
        /// </summary>
        public void ComputeSpringMinMaxValues()
        {
            // Recomputes X, Y, Z and magnitude summaries over all springs; a spring with any
            // sentinel component is left out of all four.
            for (int i = 0; i < 4; i++)
            {
                _springSummaryStats[i].Reset();
                _springSummaryStats[i].max = double.MinValue;
            }

            RFC.NumericalDataSet dataX = new RFC.NumericalDataSet();
            dataX.initialize_data(_springIDs.Count);
            RFC.NumericalDataSet dataY = new RFC.NumericalDataSet();
            dataY.initialize_data(_springIDs.Count);
            RFC.NumericalDataSet dataZ = new RFC.NumericalDataSet();
            dataZ.initialize_data(_springIDs.Count);
            RFC.NumericalDataSet dataM = new RFC.NumericalDataSet();
            dataM.initialize_data(_springIDs.Count);

            foreach (KeyValuePair<ulong, (ulong, devDept.Geometry.Vector3D)> spring in _springIDs)
            {
                devDept.Geometry.Vector3D force = spring.Value.Item2;
                if (Math.Abs(force.X) != double.MaxValue && Math.Abs(force.Y) != double.MaxValue && Math.Abs(force.Z) != double.MaxValue)
                {
                    // Magnitude is the Euclidean length. Example: (3, 4, 12) gives 13.
                    double magnitude = Math.Sqrt(force.X * force.X + force.Y * force.Y + force.Z * force.Z);
                    dataX.data_point += force.X;
                    dataY.data_point += force.Y;
                    dataZ.data_point += force.Z;
                    dataM.data_point += magnitude;
                }
            }

            RFC.NumericalDataSet[] dataSets = { dataX, dataY, dataZ, dataM };
            for (int i = 0; i < 4; i++)
            {
                _springSummaryStats[i].mean = dataSets[i].mean;
                _springSummaryStats[i].stdv = dataSets[i].std_dev;
                _springSummaryStats[i].min = dataSets[i].min;
                _springSummaryStats[i].max = dataSets[i].max;
                _springSummaryStats[i].num_data = dataSets[i].num_data;
            }
        }

        /// <summary>
        /// If the spring results file cannot be read, we still need to create a list of null springs, so that we can
        /// scroll through the line numbers without the values zeroing out.
        /// </summary>
        private void clearSpringResults()
        {
            // Keeps each spring's node but replaces its force with a sentinel vector, so spring
            // IDs stay listed without values.
            foreach (ulong id in _springIDs.Keys)
            {
                ulong nodeID = _springIDs[id].Item1;
                devDept.Geometry.Vector3D forces = new devDept.Geometry.Vector3D(double.MaxValue, double.MaxValue, double.MaxValue);
                _springIDs[id] = (nodeID, forces);
            }
            _largestSpringForce = Double.MinValue;
        }

        /// <summary>
        /// Returns the live dictionary, which the next spring read replaces with a new instance.
        /// </summary>
        public Dictionary<ulong, (ulong, devDept.Geometry.Vector3D)> SpringIDs()
        {
            return _springIDs;
        }
    }
}
