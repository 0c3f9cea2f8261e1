/*
 * Loads one stage's joint results from a text results file, keeps them per element and per
 * joint-layer node, and derives further per-node values and summary statistics from them.
 * Construction seeds an empty statistics entry for every joint data type. readResults then parses
 * the file, sizing its collections through ensureResultsListsExist on the first element header.
 * When any element was found, it runs computeGlobalJointPlanarStackSectionLayerNodeValues,
 * computeAllNonReadDataTypes and ComputeMinMaxValue in that order, each reading what the previous
 * one wrote. Relative displacement types are computed on demand from nodal displacements of
 * recorded node pairs, the other types come from per-layer node arrays, and double.MaxValue marks
 * a missing value throughout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using devDept.Geometry;
using RFC;
using static RFC.NumericalDataSet;
using static RFC.RFCPersistence;
using System.Collections;
using System.Linq;
using static RS3.ResultsJointsMetaData;
using static RS3.ResultsJointsMetaData.JointPlanarStackSectionLayerElement;
using static RS3.ResultsJointsMetaData.JointPlanarStackSectionLayer;
using Alphaleonis.Win32.Filesystem;

namespace RS3
{
    /// <summary>
    /// The collections are only filled after readResults returns true. Before that they are null,
    /// and the lookup methods below answer with empty results or double.MaxValue rather than
    /// failing.
    /// </summary>
    public class ResultsJointsForStage
    {
        /// <summary>
        /// Parser state for readResults. NONE ignores every line except the next
        /// ELEMENT_NODE_MATERIAL block line. ELEMENT_HEADER expects a group header followed by its
        /// node lines. ELEMENT_DATA expects the group's results lines, one per node position.
        /// </summary>
        private enum JointFileDataType
        {
            NONE,
            ELEMENT_HEADER,
            ELEMENT_DATA
        }

        /// <summary>
        /// Seeds _summaryStats with an empty entry for every displayed and non-displayed joint data
        /// type, so that ComputeMinMaxValue and getDataTypeNRMSD can index it by type without a
        /// missing-key check. No file is read here, and FileRead stays false until readResults
        /// finds element data.
        /// </summary>
        public ResultsJointsForStage(ResultsForStage otherMaterialResults)
        {
            OtherMaterialResults = otherMaterialResults;

            FileRead = false;

            _elementResults = null;

            var dataTypes = JointsResultsMetaData.getAllDisplayedAndNondisplayedJointDataTypes();
            // make sure there are entries here for all of the data types
            _summaryStats = new Dictionary<ulong, SummaryStatistics>(dataTypes.Count);
            _summaryStats.Clear();
            // Dictionary.Add throws ArgumentException on a repeated key, so each data type must
            // appear once in the metadata's list.
            foreach (var result in dataTypes)
            {
                var stat = SummaryStatistics.getEmptyStats();
                _summaryStats.Add(result, stat);
            }
        }

        /// <summary>
        /// Source of the stage, strength reduction factor, project, mesh cache and nodal
        /// displacements that the methods here read; set once by the constructor.
        /// </summary>
        public ResultsForStage OtherMaterialResults
        {
            get;
            private set;
        }
        /// <summary>
        /// Resolved through the cache on every access rather than stored, so it returns whatever
        /// metadata object the cache currently holds.
        /// </summary>
        public ResultsJointsMetaData JointsResultsMetaData
        {
            get
            {
                return OtherMaterialResults.Cache.JointsResultsMetaData;
            }
        }

        /// <summary>
        /// True only after readResults parsed at least one element header. getDataTypeNRMSD uses it
        /// to decide how two sets compare when one or both have no data.
        /// </summary>
        public bool FileRead
        {
            get;
            private set;
        }

        // the results are indexed by
        //   0) joint failure results, by element ID
        //   1) layer number, then node number of the layer, then data type
        Dictionary<int, JointGaussPointFailureCombinations> _elementFailures;
        /// <summary>
        /// Data types below NUM_UNCOMPUTED_JOINT_DATA_TYPES whose statistics ComputeMinMaxValue
        /// refreshed in the last read. It is recreated at the start of each readResults call that
        /// finds joint layers.
        /// </summary>
        HashSet<ulong> _dataTypesRead;
        /// <summary>
        /// Ordered pairs of (node on the first side, node at the same slot on the jointed side),
        /// taken from the element headers in the file. getNodeValue only answers for pairs in this
        /// set, and the order within a pair decides the sign of its differences.
        /// </summary>
        HashSet<Tuple<int, int>> _nodePairsThisStage;
        // the all the data for each node once assembled and aggregated
        Dictionary<int, Tuple<double, double, double, double, double, double>>[] _elementResults;
        /// <summary>
        /// Per layer, maps each node ID to a tuple of its partner node (same slot, opposite side of
        /// the joint) and five values at offsets from SHEAR_DISPLACEMENT. Offsets 0 to 2 are
        /// angle-weighted element results; offsets 3 and 4 are displacement projections from
        /// computeAllNonReadDataTypes.
        /// </summary>
        Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>> _jointPlanarStackSectionLayerNodeResults;
        /// <summary>
        /// Per layer, the angle-weighted unit normal at each node. It is null until
        /// computeGlobalJointPlanarStackSectionLayerNodeValues stores it, and a zero vector where
        /// opposing normals cancel.
        /// </summary>
        Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Vector3D>> _jointPlanarStackSectionLayerNodeNormals;

        /// <summary>
        /// Returns the failure flags of the requested element IDs that appeared in the file. IDs
        /// that were not read are skipped, and the result is empty before any read. An ID given
        /// twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public IReadOnlyDictionary<int, JointGaussPointFailureCombinations> getJointFailures(IEnumerable<int> elementIDs)
        {
            var result = new Dictionary<int, JointGaussPointFailureCombinations>();

            if (_elementFailures != null)
            {
                foreach (var elementID in elementIDs)
                {
                    if (_elementFailures.TryGetValue(elementID, out JointGaussPointFailureCombinations jointFailures))
                    {
                        result.Add(elementID, jointFailures);
                    }
                }
            }

            return result;
        }

        // this stores the summary statistics for a data type
        //   and the jointplanarstacksectionlayer for all of the nodes in the layer
        Dictionary<ulong, SummaryStatistics> _summaryStats;
        /// <summary>
        /// Read-only view over the dictionary built in the constructor, keyed by data type. It
        /// holds an entry for every type the metadata listed.
        /// </summary>
        public IReadOnlyDictionary<ulong, SummaryStatistics> SummaryStats
        {
            get
            {
                return _summaryStats;
            }
        }

        /// <summary>
        /// Compares this stage's values for one data type with another loaded set and reports the
        /// normalized root-mean-square difference through nrmsd, where 0 means identical. Returns
        /// false only when both sets were read but their node pairs or layer nodes do not match;
        /// nrmsd is then 0 if neither set has statistics for the type and 1 otherwise. When exactly
        /// one set was read nrmsd is 1, and when neither was it is 0.
        /// </summary>
        public bool getDataTypeNRMSD(ResultsJointsMetaData.JOINT_DATA_TYPES dataType, 
                                        ResultsJointsForStage otherSet, 
                                        out double nrmsd)
        {
            // Used only when both data ranges are zero, to decide whether the two constant values
            // agree.
            double tol = 1e-9;
            var result = true;

            var key = System.Convert.ToUInt64(dataType);

            // Starts at double.MaxValue, but every branch below overwrites it before the method
            // returns.
            nrmsd = double.MaxValue;
            if (FileRead && otherSet.FileRead)
            {
                var sameLayers = true;

                var computedNumset = 0u;
                var computedSum = 0.0;

                // Relative displacement types are compared through getNodeValue over the recorded
                // node pairs. The two sets must hold exactly the same pairs, which is checked by
                // equal counts plus membership of each of this set's pairs in the other.
                if (ResultsJointsMetaData.isNodeDataType(dataType))
                {
                    if (_nodePairsThisStage.Count == otherSet._nodePairsThisStage.Count)
                    {
                        // confirm that every node pair in this layer is present in the other results
                        //   and compute the nrmsd over all of the nodes that both sets have
                        foreach (var jointNodePair in _nodePairsThisStage)
                        {
                            if (!otherSet._nodePairsThisStage.Contains(jointNodePair))
                            {
                                sameLayers = false;
                                break;
                            }
                            else
                            {
                                // they are in the same layer
                                var thisValue = getNodeValue(jointNodePair.Item1, jointNodePair.Item2, dataType);
                                var otherValue = otherSet.getNodeValue(jointNodePair.Item1, jointNodePair.Item2, dataType);
                                // Pairs where either side has no value (plus or minus
                                // double.MaxValue) are left out of both the sum and the count, so
                                // they neither add error nor dilute it.
                                if (Math.Abs(thisValue) != double.MaxValue &&
                                    Math.Abs(otherValue) != double.MaxValue)
                                {
                                    computedNumset++;
                                    computedSum += (thisValue - otherValue) * (thisValue - otherValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        sameLayers = false;
                    }
                }
                else
                {
                    // k is the slot in each node's five-value array; for example, a type one past
                    // SHEAR_DISPLACEMENT reads slot 1.
                    int k = ((int)dataType - (int)ResultsJointsMetaData.JOINT_DATA_TYPES.SHEAR_DISPLACEMENT);
                    // Layer types need the same number of layers, and every layer here must exist
                    // in the other set containing each of this layer's nodes. The other set may
                    // hold extra nodes in a shared layer without failing the check.
                    if (_jointPlanarStackSectionLayerNodeResults.Count == otherSet._jointPlanarStackSectionLayerNodeResults.Count)
                    {
                        // confirm that every layerID in this layer is present in the other results
                        //   and compute the nrmsd over all of the nodes that both sets have
                        foreach (var layerIDResults in _jointPlanarStackSectionLayerNodeResults)
                        {
                            // Lets a mismatch found in the inner node loop, whose break only
                            // leaves that loop, also stop the layer loop.
                            if (!sameLayers)
                            {
                                break;
                            }
                            else if (otherSet._jointPlanarStackSectionLayerNodeResults.TryGetValue(layerIDResults.Key, out Dictionary<int, Tuple<int, double[]>> otherSetLayerIDResults))
                            {
                                // they are in the same layer
                                foreach (var nodeResults in layerIDResults.Value)
                                {
                                    // Slot k of each node's array is compared between the two sets
                                    // node by node, keyed by the same node ID.
                                    if (otherSetLayerIDResults.TryGetValue(nodeResults.Key, out Tuple<int, double[]> otherSetNodeIDResults))
                                    {
                                        // the layers have the same nodes
                                        var thisValue = nodeResults.Value.Item2[k];
                                        var otherValue = otherSetNodeIDResults.Item2[k];
                                        if (Math.Abs(thisValue) != double.MaxValue &&
                                            Math.Abs(otherValue) != double.MaxValue)
                                        {
                                            computedNumset++;
                                            computedSum += (thisValue - otherValue) * (thisValue - otherValue);
                                        }
                                    }
                                    else
                                    {
                                        sameLayers = false;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // this layer doesn't exist in the other set
                                sameLayers = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        sameLayers = false;
                    }
                }

                // Example: two values differing by 0.1 and 0.3 give a sum of 0.1 over 2 points and
                // a root mean square of about 0.2236. With data ranges 2 and 4, the larger range
                // gives an nrmsd of about 0.0559.
                if (sameLayers)
                {
                    if (0 < computedNumset)
                    {
                        // Each range is max minus min of one set's statistics for the type. The
                        // larger of the two normalizes the error, so the divisor is the same
                        // whichever set makes the call.
                        var otherDataRange = SummaryStats[key].max - SummaryStats[key].min;
                        var thisDataRange = otherSet.SummaryStats[key].max - otherSet.SummaryStats[key].min;
                        var maxDataRange = Math.Max(otherDataRange, thisDataRange);

                        var rootMeanSquare = Math.Sqrt(computedSum / (double)computedNumset);
                        // A zero largest range means both sets are constant for the type. They
                        // then match with 0 when their maxima agree within tol, and otherwise
                        // count as fully different with 1.
                        if (0.0 < maxDataRange)
                        {
                            nrmsd = rootMeanSquare / maxDataRange;
                        }
                        else
                        {
                            if (Math.Abs(SummaryStats[key].max - otherSet.SummaryStats[key].max) < tol)
                            {
                                // they are both 0.0
                                nrmsd = 0.0;
                            }
                            else
                            {
                                nrmsd = 1.0;
                            }
                        }
                    }
                    else
                    {
                        // Matching layouts with no comparable values, for example when every pair
                        // misses a value on one side, count as identical.
                        nrmsd = 0.0;
                    }
                }
                else
                {
                    // Layout mismatch. Whether a set has any data for the type is judged by
                    // whether its statistics min differs from double.MaxValue.
                    result = false;

                    var hasOtherNonNodeData = SummaryStats[key].min != double.MaxValue;
                    var setHasOtherNonNodeData = otherSet.SummaryStats[key].min != double.MaxValue;
                    if (!hasOtherNonNodeData && !setHasOtherNonNodeData)
                    {
                        nrmsd = 0.0;
                    }
                    else
                    {
                        nrmsd = 1.0;
                    }
                }
            }
            else if (FileRead == otherSet.FileRead)
            {
                // same issues with reading in the file
                nrmsd = 0.0;
            }
            else
            {
                nrmsd = 1.0;
            }

            return result;
        }

        /// <summary>
        /// Creates each results collection only if it is still null, so it can be called on every
        /// element header. Everything is sized from the metadata for the current stage.
        /// _elementResults gets an entry per stage element and
        /// _jointPlanarStackSectionLayerNodeResults an entry per node of each active element, all
        /// pre-filled with double.MaxValue. The parser and
        /// computeGlobalJointPlanarStackSectionLayerNodeValues index these with the dictionary
        /// indexer and rely on the keys being present.
        /// </summary>
        private void ensureResultsListsExist()
        {

            if (_nodePairsThisStage == null)
            {
                _nodePairsThisStage = new HashSet<Tuple<int, int>>();
            }

            if (_elementFailures == null)
            {
                _elementFailures = new Dictionary<int, JointGaussPointFailureCombinations>();
            }

            // Each dictionary is seeded with every element ID of the current stage, whether or not
            // the file later lists that element.
            if (_elementResults == null)
            {
                var elementIDs = JointsResultsMetaData.getElementIDsForStage(OtherMaterialResults.CurrentStage);

                // One dictionary per value slot of a layer node, matching the five-value arrays
                // built below.
                int num_data_types = 5;

                _elementResults = new Dictionary<int, Tuple<double, double, double, double, double, double>>[num_data_types];

                for (int i = 0; i < num_data_types; i++)
                {
                    _elementResults[i] = new Dictionary<int, Tuple<double, double, double, double, double, double>>();

                    foreach (var element in elementIDs)
                    {
                        // Six values per element, one per quad node slot, all marked missing until
                        // the file supplies them.
                        _elementResults[i].Add(element, Tuple.Create(double.MaxValue,
                                                                        double.MaxValue,
                                                                        double.MaxValue,
                                                                        double.MaxValue,
                                                                        double.MaxValue,
                                                                        double.MaxValue));
                    }
                }

            }

            // The normals dictionary is created in the same block, so testing the results
            // dictionary covers both.
            if (_jointPlanarStackSectionLayerNodeResults == null)
            {
                var num_data_types = 5;

                _jointPlanarStackSectionLayerNodeResults = new Dictionary<ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Tuple<int, double[]>>>();
                _jointPlanarStackSectionLayerNodeNormals = new Dictionary <ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier, Dictionary<int, Vector3D>>();

                // Only layers the metadata lists for the current stage get entries, and the
                // elements inside them are further filtered by their own stages.
                var layerIDs = JointsResultsMetaData.getLayerIDsForStage(OtherMaterialResults.CurrentStage);
                foreach (var layerID in layerIDs)
                {
                    var layer = JointsResultsMetaData.getLayerFromLayerID(layerID);

                    var jointPlanarStackSectionNodeResults = new Dictionary<int, Tuple<int, double[]>>();
                    _jointPlanarStackSectionLayerNodeResults.Add((ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier)layer.layerID, jointPlanarStackSectionNodeResults);

                    var jointPlanarStackSectionNodeNormals = new Dictionary<int, Vector3D>();
                    _jointPlanarStackSectionLayerNodeNormals.Add((ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier)layer.layerID, jointPlanarStackSectionNodeNormals);

                    // each of the quads is
                    // (nodeID, nodeID, nodeID) -> 
                    //      (jointedNodeID, jointedNodeID, jointedNodeID)

                    foreach (var jointPlanarStackSectionElement in layer.elements)
                    {
                        // An element is active when the current stage is not before its
                        // installation stage and its removal stage is after the current stage,
                        // that is installation <= current < removal. The same test is repeated
                        // wherever elements are walked.
                        if (!(OtherMaterialResults.Cache.Project as StagedProject).lessThan(OtherMaterialResults.CurrentStage, jointPlanarStackSectionElement.installationStage) &&
                            !(OtherMaterialResults.Cache.Project as StagedProject).lessThanOrEqual(jointPlanarStackSectionElement.removalStage, OtherMaterialResults.CurrentStage))
                        {
                            // Selectors that read slot i of a six-node tuple, so both sides of the
                            // joint can be walked with the same index.
                            var quadNodes = new Func<Tuple<int, int, int, int, int, int>, int>[JointPlanarStackSectionLayerElement.NUM_QUAD_NODES];

                            quadNodes[0] = (nodeIDs) => nodeIDs.Item1;
                            quadNodes[1] = (nodeIDs) => nodeIDs.Item2;
                            quadNodes[2] = (nodeIDs) => nodeIDs.Item3;
                            quadNodes[3] = (nodeIDs) => nodeIDs.Item4;
                            quadNodes[4] = (nodeIDs) => nodeIDs.Item5;
                            quadNodes[5] = (nodeIDs) => nodeIDs.Item6;

                            var jointNodeIDs = jointPlanarStackSectionElement.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                            if (jointNodeIDs != null)
                            {
                                // just make space for each node in the joint elements
                                for (int i = 0; i < quadNodes.Length; i++)
                                {
                                    // The first active element to reach a node fixes its partner,
                                    // the node at the same slot on the opposite side; later
                                    // elements sharing the node leave the entry alone. A slot
                                    // holding -1 has no node and is skipped.
                                    var nodeID = quadNodes[i](jointNodeIDs.nodeIDs);
                                    if (nodeID != -1 && !jointPlanarStackSectionNodeResults.ContainsKey(nodeID))
                                    {
                                        var nodeResults = new double[num_data_types];
                                        for (int j = 0; j < num_data_types; j++)
                                        {
                                            nodeResults[j] = double.MaxValue;
                                        }
                                        // initialize them to junk values
                                        jointPlanarStackSectionNodeResults.Add(nodeID, Tuple.Create(quadNodes[i](jointNodeIDs.jointedNodeIDs), nodeResults));
                                        jointPlanarStackSectionNodeNormals.Add(nodeID, null);
                                    }

                                    // The jointed node gets the mirror entry pointing back to the
                                    // node on the first side, so each side can find its partner
                                    // from its own entry.
                                    var jointedNodeID = quadNodes[i](jointNodeIDs.jointedNodeIDs);
                                    if (jointedNodeID != -1 && !jointPlanarStackSectionNodeResults.ContainsKey(jointedNodeID))
                                    {
                                        var jointedNodeResults = new double[num_data_types];
                                        for (int j = 0; j < num_data_types; j++)
                                        {
                                            jointedNodeResults[j] = double.MaxValue;
                                        }
                                        // initialize them to junk values
                                        jointPlanarStackSectionNodeResults.Add(jointedNodeID, Tuple.Create(quadNodes[i](jointNodeIDs.nodeIDs), jointedNodeResults));
                                        jointPlanarStackSectionNodeNormals.Add(jointedNodeID, null);
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the stage's joint results file and fills the collections, returning true when at
        /// least one group header was read. Returns false without reading when the model has no
        /// joint layers or the file does not exist. The file is a sequence of blocks: an
        /// ELEMENT_NODE_MATERIAL line giving a group count, then for each group a header line, its
        /// node lines, and half as many results lines.
        /// </summary>
        public bool readResults()
        {
            bool data_available = false;

            // Tokens are split on spaces and tabs with empty entries removed, so any run of
            // whitespace separates two tokens.
            char[] delimiters = { ' ', '\t' };

            var numLayers = JointsResultsMetaData.getNumJointPlanarStackSectionLayers();
            if (0 < numLayers)
            {

                // Recreated on every call that gets past the layer check, before the file test, so
                // a missing file leaves it empty.
                _dataTypesRead = new HashSet<ulong>();

                var filename = ResultsJointsMetaData.getResultsJointsFilename(OtherMaterialResults.Cache.BaseFileName,
                                                                                    OtherMaterialResults.CurrentStage,
                                                                                    OtherMaterialResults.CurrentSRF,
                                                                                    OtherMaterialResults.Cache.Project,
                                                                                    OtherMaterialResults.Cache.SRFValueToIndex);
                // A missing file is not treated as an error: the method returns false and leaves
                // FileRead unchanged.
                if (!Alphaleonis.Win32.Filesystem.File.Exists(filename))
                {
                    return data_available;
                }

                // Opened read-only, and the reader is disposed when parsing ends, even if a line
                // fails to parse.
                using (StreamReader r = new StreamReader(Alphaleonis.Win32.Filesystem.File.Open(filename, FileMode.Open, FileAccess.Read)))
                {
                    // Parser state. nodesLeftInThisQuad counts node or results lines consumed in
                    // the current group, upward from 0. elementsLeftInThisQuadGroup holds the
                    // node-line count from the group header, or -1 when no group is open.
                    // quadGroupsLeftInThisQuadBlock holds the group count from the block line.
                    int nodesLeftInThisQuad = -1;

                    int elementsLeftInThisQuadGroup = -1;
                    JointPlanarStackSectionLayerElement elementInThisQuadGroup = null;

                    int quadGroupsLeftInThisQuadBlock = -1;

                    JointFileDataType nextDataType = JointFileDataType.NONE;
                    int elementIndex = -1;
                    int[] nodeIndices = null;

                    string line = r.ReadLine();
                    while (line != null)
                    {
                        // Blank lines, lines starting with '#' and lines starting with Time are
                        // skipped in every parser state.
                        if (line.Length == 0 ||
                            line[0] == '#' ||
                            string.Compare(line, 0, "Time", 0, 4) == 0)
                        {
                            line = r.ReadLine();
                            continue;
                        }

                        // A block line starts a new block in any state. Its second token is the
                        // number of element groups that follow; for example, a count of 4 means
                        // four groups before the parser returns to NONE.
                        if (string.Compare(line, 0, "ELEMENT_NODE_MATERIAL", 0, 21) == 0)
                        {
                            nextDataType = JointFileDataType.ELEMENT_HEADER;
                            string[] tokens;

                            tokens = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            quadGroupsLeftInThisQuadBlock = Convert.ToInt32(tokens[1]);

                            // Clears what an earlier block left behind, so the first following
                            // line is read as a group header.
                            elementInThisQuadGroup = null;

                            elementIndex = 0;
                            elementsLeftInThisQuadGroup = -1;
                            nodesLeftInThisQuad = -1;
                            nodeIndices = null;
                        }
                        else if (nextDataType == JointFileDataType.ELEMENT_HEADER)
                        {
                            string[] tokens;

                            tokens = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            // -1 means no group is open, so this line is the group header. Its
                            // first token is the element ID, the third the number of node lines,
                            // and the fourth the failure flags as an unsigned 16-bit value.
                            if (elementsLeftInThisQuadGroup == -1)
                            {
                                // Called here rather than before the loop, so a file without any
                                // group header creates no collections.
                                ensureResultsListsExist();
                                var elementID = Convert.ToInt32(tokens[0]);
                                elementsLeftInThisQuadGroup = Convert.ToInt32(tokens[2]);
                                elementInThisQuadGroup = JointsResultsMetaData.getElementFromElementID(elementID);

                                var failures = Convert.ToUInt16(tokens[3]);
                                // Dictionary.Add throws if the same element ID heads two groups of
                                // the file.
                                _elementFailures.Add(elementID, (JointGaussPointFailureCombinations)failures);
                                data_available = true;

                                nodesLeftInThisQuad = 0;
                                // Sized to the node-line count, so each following node line fills
                                // the next position.
                                nodeIndices = new int[elementsLeftInThisQuadGroup];
                            }
                            else
                            {
                                var jointNodeIDs = elementInThisQuadGroup.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);

                                // The first token of each node line is stored in nodeIndices as
                                // read. It is later matched against the element's joint node IDs
                                // to place results.
                                var nodeIndex = Convert.ToInt32(tokens[0]);
                                OtherMaterialResults.Cache.getMeshNodeIDFromNonMeshNodeID(nodeIndex);
                                nodeIndices[nodesLeftInThisQuad] = nodeIndex;
                                nodesLeftInThisQuad++;
                                // Once every node line is read, the group switches to results
                                // lines and the element's node pairs are recorded slot by slot.
                                // Slots 4 to 6 are added only when the fourth node ID is positive.
                                if (nodesLeftInThisQuad == elementsLeftInThisQuadGroup)
                                {
                                    // the node info is done, the results are next
                                    nodesLeftInThisQuad = 0;
                                    nextDataType = JointFileDataType.ELEMENT_DATA;

                                    if (jointNodeIDs != null)
                                    {
                                        _nodePairsThisStage.Add(Tuple.Create(jointNodeIDs.nodeIDs.Item1, jointNodeIDs.jointedNodeIDs.Item1));
                                        _nodePairsThisStage.Add(Tuple.Create(jointNodeIDs.nodeIDs.Item2, jointNodeIDs.jointedNodeIDs.Item2));
                                        _nodePairsThisStage.Add(Tuple.Create(jointNodeIDs.nodeIDs.Item3, jointNodeIDs.jointedNodeIDs.Item3));
                                        if (0 < jointNodeIDs.nodeIDs.Item4)
                                        {
                                            _nodePairsThisStage.Add(Tuple.Create(jointNodeIDs.nodeIDs.Item4, jointNodeIDs.jointedNodeIDs.Item4));
                                            _nodePairsThisStage.Add(Tuple.Create(jointNodeIDs.nodeIDs.Item5, jointNodeIDs.jointedNodeIDs.Item5));
                                            _nodePairsThisStage.Add(Tuple.Create(jointNodeIDs.nodeIDs.Item6, jointNodeIDs.jointedNodeIDs.Item6));
                                        }
                                    }
                                }
                            }
                        }
                        else if (nextDataType == JointFileDataType.ELEMENT_DATA)
                        {
                            string[] tokens;
                            tokens = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                            var meshNodeIndex = -1;
                            if (nodesLeftInThisQuad < 3)
                            {
                                meshNodeIndex = nodeIndices[nodesLeftInThisQuad];
                            }
                            else
                            {
                                meshNodeIndex = nodeIndices[3 + nodesLeftInThisQuad];
                            }

                            // The element's joint node IDs are fetched again for each results
                            // line. When they are null, the line is consumed and the line count
                            // advances without storing anything.
                            var jointNodeIDs = elementInThisQuadGroup.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                            if (jointNodeIDs != null)
                            {
                                // Reads the first three tokens, so each results line needs at
                                // least three. The data type of each column comes from
                                // JOINT_FILE_RESULTS_ORDER, so file column order and storage slot
                                // can differ. Each token goes to RFCPersistence.TryParse with
                                // double.MaxValue as its second argument.
                                for (int k = (int)JOINT_DATA_TYPES.SHEAR_DISPLACEMENT; k < (int)JOINT_DATA_TYPES.SHEAR_DISPLACEMENT + 3; k++)
                                {
                                    var tokenIndex = k - (int)JOINT_DATA_TYPES.SHEAR_DISPLACEMENT;
                                    var result = RFCPersistence.TryParse(tokens[tokenIndex], double.MaxValue);
                                    var resultsVectorIndex = (int)JOINT_FILE_RESULTS_ORDER[tokenIndex] - (int)JOINT_DATA_TYPES.SHEAR_DISPLACEMENT;

                                    // Results are filed under the element's elementID.Item5. That
                                    // key must be among the stage element IDs seeded by
                                    // ensureResultsListsExist, or the indexer throws
                                    // KeyNotFoundException.
                                    var allDataTypeFillerResults = _elementResults[resultsVectorIndex];
                                    var currentQuadElementResults = allDataTypeFillerResults[elementInThisQuadGroup.elementID.Item5];

                                    // Tuples are immutable, so the matching slot is written by
                                    // building a new tuple. The node is looked for among the
                                    // element's own nodes first, then among the jointed nodes.
                                    // Both sides map slot i to tuple slot i, and a node matching
                                    // neither leaves the tuple unchanged.
                                    Tuple<double, double, double, double, double, double> newResults = currentQuadElementResults;

                                    if (meshNodeIndex == jointNodeIDs.nodeIDs.Item1)
                                    {
                                        newResults = Tuple.Create(result,
                                            currentQuadElementResults.Item2, currentQuadElementResults.Item3, currentQuadElementResults.Item4, currentQuadElementResults.Item5, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.nodeIDs.Item2)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, result,
                                            currentQuadElementResults.Item3, currentQuadElementResults.Item4, currentQuadElementResults.Item5, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.nodeIDs.Item3)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, currentQuadElementResults.Item2,
                                            result, currentQuadElementResults.Item4, currentQuadElementResults.Item5, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.nodeIDs.Item4)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, currentQuadElementResults.Item2,
                                            currentQuadElementResults.Item3, result, currentQuadElementResults.Item5, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.nodeIDs.Item5)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, currentQuadElementResults.Item2,
                                            currentQuadElementResults.Item3, currentQuadElementResults.Item4, result, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.nodeIDs.Item6)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, currentQuadElementResults.Item2,
                                            currentQuadElementResults.Item3, currentQuadElementResults.Item4, currentQuadElementResults.Item5, result);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.jointedNodeIDs.Item1)
                                    {
                                        newResults = Tuple.Create(result,
                                            currentQuadElementResults.Item2, currentQuadElementResults.Item3, currentQuadElementResults.Item4, currentQuadElementResults.Item5, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.jointedNodeIDs.Item2)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, result,
                                            currentQuadElementResults.Item3, currentQuadElementResults.Item4, currentQuadElementResults.Item5, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.jointedNodeIDs.Item3)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, currentQuadElementResults.Item2,
                                            result, currentQuadElementResults.Item4, currentQuadElementResults.Item5, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.jointedNodeIDs.Item4)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, currentQuadElementResults.Item2,
                                            currentQuadElementResults.Item3, result, currentQuadElementResults.Item5, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.jointedNodeIDs.Item5)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, currentQuadElementResults.Item2,
                                            currentQuadElementResults.Item3, currentQuadElementResults.Item4, result, currentQuadElementResults.Item6);
                                    }
                                    else if (meshNodeIndex == jointNodeIDs.jointedNodeIDs.Item6)
                                    {
                                        newResults = Tuple.Create(currentQuadElementResults.Item1, currentQuadElementResults.Item2,
                                            currentQuadElementResults.Item3, currentQuadElementResults.Item4, currentQuadElementResults.Item5, result);
                                    }

                                    _elementResults[resultsVectorIndex][elementInThisQuadGroup.elementID.Item5] = newResults;
                                }
                            }

                            nodesLeftInThisQuad++;
                            // A group has half as many results lines as node lines; for example, 6
                            // node lines give 3 results lines. After the last one the group state
                            // is cleared and the next line is read as a new header.
                            if (nodesLeftInThisQuad == elementsLeftInThisQuadGroup / 2)
                            {
                                // the results are done
                                nodesLeftInThisQuad = -1;
                                elementsLeftInThisQuadGroup = -1;
                                elementInThisQuadGroup = null;
                                nodeIndices = null;

                                elementIndex++;
                                nextDataType = JointFileDataType.ELEMENT_HEADER;

                                // After the block's last group the parser goes to NONE, so the
                                // lines that follow are ignored until another
                                // ELEMENT_NODE_MATERIAL line.
                                if (elementIndex == quadGroupsLeftInThisQuadBlock)
                                {
                                    quadGroupsLeftInThisQuadBlock = 0;
                                    nextDataType = JointFileDataType.NONE;
                                }

                            }
                        }

                        line = r.ReadLine();
                    }
                }

                // The derived steps must run in this order: node averages from element results
                // first, then the normal-based values that test slot 0, then statistics over the
                // completed arrays.
                if (data_available)
                {
                    // we've got the data in memory

                    FileRead = true;

                    computeGlobalJointPlanarStackSectionLayerNodeValues();

                    computeAllNonReadDataTypes();

                    var dataTypes = JointsResultsMetaData.getAllDisplayedAndNondisplayedJointDataTypes();
                    // Statistics are only computed for types below
                    // NUM_UNCOMPUTED_JOINT_DATA_TYPES. ComputeMinMaxValue returns true in every
                    // path, so each such type is added to _dataTypesRead.
                    for (int k = 0; k < dataTypes.Count; k++)
                    {
                        if (dataTypes[k] < ResultsJointsMetaData.NUM_UNCOMPUTED_JOINT_DATA_TYPES)
                        {
                            if (ComputeMinMaxValue(dataTypes[k]))
                            {
                                _dataTypesRead.Add(dataTypes[k]);
                            }
                        }
                    }
                }
            }

            return data_available;
        }

        // we need to compute each node's shared normals
        //   these are angle weighted averages of the layer normals that
        //     come together at a node (this might or might not include more 
        //     layers, at different layer class nodes becuase of stacking)
        // similarly the node results are the angle weighted averages
        //   of the element results at the node
        private class NodeData
        {
            /// <summary>
            /// Parallel lists: entry i of elementIDsOnNode, elementOnNodeAngles,
            /// elementOnNodeNormals and elementOnNodeGlobalResults all describe the same element
            /// corner at this node.
            /// </summary>
            public List<int> elementIDsOnNode;
            public List<double> elementOnNodeAngles;
            /// <summary>
            /// Starts at double.MinValue and is set to the sum of the corner angles before it is
            /// used as a divisor.
            /// </summary>
            public double angleTotal;
            public List<Vector3D> elementOnNodeNormals;
            public Vector3D averageNormal;
            public List<double[]> elementOnNodeGlobalResults;
            /// <summary>
            /// Three values, one for each of slots 0 to 2 of the layer node arrays; double.MaxValue
            /// until averaged.
            /// </summary>
            public double[] averageNodeResults;
            public int NUM_DATA_TYPES = 3;

            public NodeData()
            {
                elementIDsOnNode = new List<int>();
                elementOnNodeAngles = new List<double>();
                angleTotal = double.MinValue;
                elementOnNodeNormals = new List<Vector3D>();
                averageNormal = null;
                elementOnNodeGlobalResults = new List<double[]>();
                averageNodeResults = new double[NUM_DATA_TYPES];
                for (int i = 0; i < NUM_DATA_TYPES; i++)
                {
                    averageNodeResults[i] = double.MaxValue;
                }
            }
        };

        /// <summary>
        /// Averages element results to nodes per layer, weighting each element corner by its angle
        /// at the node. Layers that share the fourth item of their ID and the same interface
        /// property are pooled, so a node also takes in corners from elements of stacked layers in
        /// its group. The averaged normal decides the outcome. If the weighted normals cancel, the
        /// node's results are marked missing; otherwise slots 0 to 2 of its layer array are
        /// overwritten.
        /// </summary>
        private void computeGlobalJointPlanarStackSectionLayerNodeValues()
        {
            // About 1.49e-8, the square root of double machine epsilon. Averaged normals shorter
            // than this count as cancelled.
            var floatingPointEpsilon = 1.490116119385e-8;

            var quadNodes = new Func<Tuple<int, int, int, int, int, int>, int>[JointPlanarStackSectionLayerElement.NUM_QUAD_NODES];
            quadNodes[0] = (nodeIDs) => nodeIDs.Item1;
            quadNodes[1] = (nodeIDs) => nodeIDs.Item2;
            quadNodes[2] = (nodeIDs) => nodeIDs.Item3;
            quadNodes[3] = (nodeIDs) => nodeIDs.Item4;
            quadNodes[4] = (nodeIDs) => nodeIDs.Item5;
            quadNodes[5] = (nodeIDs) => nodeIDs.Item6;

            var quadComputedResults = new Func<Tuple<double, double, double, double, double, double>, double>[JointPlanarStackSectionLayerElement.NUM_QUAD_NODES];
            quadComputedResults[0] = (nodeIDs) => nodeIDs.Item1;
            quadComputedResults[1] = (nodeIDs) => nodeIDs.Item2;
            quadComputedResults[2] = (nodeIDs) => nodeIDs.Item3;
            quadComputedResults[3] = (nodeIDs) => nodeIDs.Item4;
            quadComputedResults[4] = (nodeIDs) => nodeIDs.Item5;
            quadComputedResults[5] = (nodeIDs) => nodeIDs.Item6;

            // so we don't need to compute this every time

            var quadElementLayerIDs = new Dictionary<int, ResultsJointsMetaData.JointPlanarStackSectionLayerIdentifier>();
            // Every element ID of the stage, taken from the keys of the first results dictionary;
            // each one's layer is filled in below.
            foreach (var element in _elementResults[0])
            {
                if (!quadElementLayerIDs.ContainsKey(element.Key))
                {
                    quadElementLayerIDs.Add(element.Key, null);
                }
            }

            // These counts only set the initial capacity of the grouping dictionaries.
            // InterfaceData entries are counted directly and also inside each LiningData
            // composition.
            int numInterfaceObjects = 0;
            int numLinerInterfaceObjects = 0;
            foreach (var lib in OtherMaterialResults.Cache.Project.PropertyLibrary)
            {
                if (lib is RFC.InterfaceData)
                {
                    numInterfaceObjects++;
                }
                else if (lib is RFC.LiningData linerProperty)
                {
                    foreach (var comp in linerProperty.Composition)
                    {
                        if (comp.Item is InterfaceData)
                        {
                            numLinerInterfaceObjects++;
                        }
                    }
                }
            }
            var totalInterfaceObjects = numInterfaceObjects + numLinerInterfaceObjects;
            // now build out the content
            var jointedLayerElementIDs = new Dictionary<ValueTuple<int, InterfaceData>, HashSet<JointPlanarStackSectionLayerIdentifier>>(totalInterfaceObjects);
            var jointPlanarStackSectionLayersUsed = new JointPlanarStackSectionLayerCollection();
            // Records each element's layer. Each distinct layer joins a group keyed by the fourth
            // item of its ID and its interface property data.
            foreach (var elementID in quadElementLayerIDs.Keys.ToList())
            {
                var layerID = ((JointPlanarStackSectionLayerElementIdentifier)JointsResultsMetaData.getElementFromElementID(elementID).elementID).getJointPlanarStackSectionLayerID();
                quadElementLayerIDs[elementID] = layerID;
                var normalElementLayer = JointsResultsMetaData.getLayerFromLayerID(layerID);
                if (!jointPlanarStackSectionLayersUsed.Contains(layerID))
                {
                    jointPlanarStackSectionLayersUsed.Add(normalElementLayer);

                    var data = JointsResultsMetaData.getPropertyDataInLayer(layerID);
                    var layerAndDataTypeID = ValueTuple.Create(layerID.Item4, data);

                    if (!jointedLayerElementIDs.TryGetValue(layerAndDataTypeID, out HashSet<JointPlanarStackSectionLayerIdentifier> stackedLayers))
                    {
                        stackedLayers = new HashSet<JointPlanarStackSectionLayerIdentifier>();
                        jointedLayerElementIDs.Add(layerAndDataTypeID, stackedLayers);
                    }
                    stackedLayers.Add(layerID);
                }
            }

            // aggregate the node-element values
            var averagedNodeElementsLayerResults = new Dictionary<JointPlanarStackSectionLayerIdentifier, Dictionary<int, NodeData>>();
            {
                // For each group, maps a node ID to the (element ID, slot) corners where that node
                // appears on the first side of an active element. Jointed-side nodes are not
                // entered.
                var jointedLayerNodeIDResults = new Dictionary<ValueTuple<int, InterfaceData>, Dictionary<int, HashSet<ValueTuple<int, int>>>>(totalInterfaceObjects);
                foreach (var jointPlanarStackSectionLayer in jointPlanarStackSectionLayersUsed)
                {
                    var jointServicedLayerID = (JointPlanarStackSectionLayerIdentifier)jointPlanarStackSectionLayer.layerID;

                    if (!averagedNodeElementsLayerResults.TryGetValue(jointServicedLayerID, out Dictionary<int, NodeData> averagedNodeResults))
                    {
                        averagedNodeResults = new Dictionary<int, NodeData>();
                        averagedNodeElementsLayerResults.Add(jointServicedLayerID, averagedNodeResults);
                    }

                    var data = JointsResultsMetaData.getPropertyDataInLayer(jointServicedLayerID);
                    var layerAndDataTypeID = ValueTuple.Create(jointPlanarStackSectionLayer.layerID.Item4, data);
                    if (!jointedLayerNodeIDResults.TryGetValue(layerAndDataTypeID, out Dictionary<int, HashSet<ValueTuple<int, int>>> jointedNodeElements))
                    {
                        jointedNodeElements = new Dictionary<int, HashSet<ValueTuple<int, int>>>();
                        jointedLayerNodeIDResults.Add(layerAndDataTypeID, jointedNodeElements);
                    }

                    var layerElements = jointPlanarStackSectionLayer.elements;
                    foreach (var element in layerElements)
                    {
                        if (!(OtherMaterialResults.Cache.Project as StagedProject).lessThan(OtherMaterialResults.CurrentStage, element.installationStage) &&
                            !(OtherMaterialResults.Cache.Project as StagedProject).lessThanOrEqual(element.removalStage, OtherMaterialResults.CurrentStage))
                        {
                            var jointNodeIDs = element.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                            if (jointNodeIDs != null)
                            {
                                for (int i = 0; i < quadNodes.Length; i++)
                                {
                                    var nodeID = quadNodes[i](jointNodeIDs.nodeIDs);

                                    // Slots holding -1 have no node and add no corner.
                                    if (nodeID != -1)
                                    {
                                        if (!averagedNodeResults.TryGetValue(nodeID, out NodeData nodeResults))
                                        {
                                            nodeResults = new NodeData();
                                            averagedNodeResults.Add(nodeID, nodeResults);
                                        }

                                        if (!jointedNodeElements.TryGetValue(nodeID, out HashSet<ValueTuple<int, int>> nodeElementCorners))
                                        {
                                            nodeElementCorners = new HashSet<ValueTuple<int, int>>();
                                            jointedNodeElements.Add(nodeID, nodeElementCorners);
                                        }
                                        // keep track of the element/quad node index
                                        nodeElementCorners.Add(ValueTuple.Create(element.elementID.Item5, i));
                                    }
                                }
                            }
                        }
                    }
                }

                // now store the quad node normals in jointed node IDs
                //  aggregate the result over all of the nodes present at a quad node 
                foreach (var stackedLayersPair in jointedLayerElementIDs)
                {
                    // Each layer of a group gathers, for each of its nodes, every corner recorded
                    // at that node across the whole group, so stacked layers contribute to each
                    // other's averages.
                    if (jointedLayerNodeIDResults.TryGetValue(stackedLayersPair.Key, out Dictionary<int, HashSet<ValueTuple<int, int>>> jointedLayerIDResults))
                    {
                        foreach (var jointedLayerID in stackedLayersPair.Value)
                        {
                            if (averagedNodeElementsLayerResults.TryGetValue(jointedLayerID, out Dictionary<int, NodeData> nodeDataResults))
                            {
                                // at least one element in the array is on this node
                                foreach (var nodeKeyValuePair in nodeDataResults)
                                {
                                    if (jointedLayerIDResults.TryGetValue(nodeKeyValuePair.Key, out HashSet<ValueTuple<int, int>> jointedNodeIDElements))
                                    {
                                        foreach (var jointedNodeElement in jointedNodeIDElements)
                                        {
                                            // Only elements in the stage list are used; the layer
                                            // recorded for the element supplies the normal of its
                                            // corner.
                                            if (quadElementLayerIDs.TryGetValue(jointedNodeElement.Item1, out JointPlanarStackSectionLayerIdentifier jointJointPlanarStackSectionLayerIDs))
                                            {
                                                var jointNodeIDs = JointsResultsMetaData.getElementFromElementID(jointedNodeElement.Item1).getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                                                if (jointNodeIDs != null)
                                                {
                                                    // aggregate the results for the angle, normal and results
                                                    nodeKeyValuePair.Value.elementIDsOnNode.Add(jointedNodeElement.Item1);
                                                    var normal = jointJointPlanarStackSectionLayerIDs.getJointLayerNormal(OtherMaterialResults.Cache.Project.GeomGraph);
                                                    // A layer with no normal contributes a zero vector.
                                                    // It adds nothing to the weighted normal, but its
                                                    // angle still counts in angleTotal.
                                                    if (normal == null)
                                                    {
                                                        normal = new Vector3D(0.0, 0.0, 0.0);
                                                    }
                                                    nodeKeyValuePair.Value.elementOnNodeNormals.Add(normal);

                                                    double angle;
                                                    // Corner slots 0 to 2 use the element's interior
                                                    // angle at that corner, measured between the edges
                                                    // to the other two corners in cyclic order. Mesh
                                                    // points are indexed by node ID minus one. Example:
                                                    // a right-angled corner adds π/2.
                                                    if (jointedNodeElement.Item2 < JointPlanarStackSectionLayerElement.NUM_TRI_NODES)
                                                    {
                                                        int a = 0, b = 0;
                                                        switch (jointedNodeElement.Item2)
                                                        {
                                                            case 0:
                                                                a = jointNodeIDs.nodeIDs.Item2;
                                                                b = jointNodeIDs.nodeIDs.Item3;
                                                                break;
                                                            case 1:
                                                                a = jointNodeIDs.nodeIDs.Item3;
                                                                b = jointNodeIDs.nodeIDs.Item1;
                                                                break;
                                                            case 2:
                                                                a = jointNodeIDs.nodeIDs.Item1;
                                                                b = jointNodeIDs.nodeIDs.Item2;
                                                                break;
                                                            default:
                                                                break;
                                                        }

                                                        // The angle is measured at the node itself, whose
                                                        // key is the node ID found at this corner slot.
                                                        var pNode = OtherMaterialResults.Cache.getMeshPoint(Convert.ToUInt64(nodeKeyValuePair.Key - 1));
                                                        var aNode = OtherMaterialResults.Cache.getMeshPoint(Convert.ToUInt64(a - 1));
                                                        var bNode = OtherMaterialResults.Cache.getMeshPoint(Convert.ToUInt64(b - 1));

                                                        var pToA = new Vector3D(pNode, aNode);
                                                        pToA.Normalize();
                                                        var pToB = new Vector3D(pNode, bNode);
                                                        pToB.Normalize();
                                                        angle = Vector3D.AngleBetween(pToA, pToB);
                                                    }
                                                    else
                                                    {
                                                        // mid-side nodes lie on a straight edge
                                                        angle = Math.PI;
                                                    }

                                                    nodeKeyValuePair.Value.elementOnNodeAngles.Add(angle);


                                                    // Takes this corner's slot from each of the first
                                                    // three element results dictionaries, data offsets 0
                                                    // to 2.
                                                    var results = new double[3];
                                                    for (int j = 0; j < results.Length; j++)
                                                    {
                                                        results[j] = quadComputedResults[jointedNodeElement.Item2](_elementResults[j][jointedNodeElement.Item1]);
                                                    }
                                                    nodeKeyValuePair.Value.elementOnNodeGlobalResults.Add(results);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Weighted sums: each corner's angle multiplies its normal and its three results.
                // Example: corners of π/3 and π/6 with results 3 and 6 give π + π = 2π over a
                // total of π/2, which becomes an average of 4 after the division below.
                foreach (var layerNodeDataPair in averagedNodeElementsLayerResults)
                {
                    foreach (var nodeData in layerNodeDataPair.Value)
                    {
                        nodeData.Value.angleTotal = 0.0;
                        for (int i=0; i<nodeData.Value.elementIDsOnNode.Count; i++)
                        {
                            nodeData.Value.angleTotal += nodeData.Value.elementOnNodeAngles[i];
                        }

                        nodeData.Value.averageNormal = new Vector3D(0.0, 0.0, 0.0);
                        for (int i=0; i< nodeData.Value.elementIDsOnNode.Count; i++)
                        {
                            var normalThenAngle = nodeData.Value.elementOnNodeAngles[i] * nodeData.Value.elementOnNodeNormals[i];
                            nodeData.Value.averageNormal += normalThenAngle;
                        }

                        for (int j = 0; j < 3; j++)
                        {
                            nodeData.Value.averageNodeResults[j] = 0.0;
                            for (int i = 0; i < nodeData.Value.elementIDsOnNode.Count; i++)
                            {
                                nodeData.Value.averageNodeResults[j] += nodeData.Value.elementOnNodeAngles[i] * nodeData.Value.elementOnNodeGlobalResults[i][j];
                            }
                        }
                    }
                }

                foreach(var layerNodeDataPair in averagedNodeElementsLayerResults)
                {
                    foreach(var nodeData in layerNodeDataPair.Value)
                    {
                        // Dividing by angleTotal scales the normal sum. If normals from opposing
                        // stacked layers cancel, for example (0,0,1) and (0,0,-1) at equal angles,
                        // the length falls below the threshold and the node's three results become
                        // double.MaxValue.
                        nodeData.Value.averageNormal = (1.0 / nodeData.Value.angleTotal) * nodeData.Value.averageNormal;
                        if (nodeData.Value.averageNormal.Length < floatingPointEpsilon)
                        {
                            // then its an interior node
                            nodeData.Value.averageNormal = new Vector3D(0.0, 0.0, 0.0);
                            for (int j=0; j< 3; j++)
                            {
                                nodeData.Value.averageNodeResults[j] = double.MaxValue;
                            }
                        }
                        else
                        {
                            nodeData.Value.averageNormal.Normalize();
                            for (int j = 0; j < 3; j++)
                            {
                                nodeData.Value.averageNodeResults[j] = nodeData.Value.averageNodeResults[j] / nodeData.Value.angleTotal;
                            }
                        }

                        // The normal is stored only for layers that ensureResultsListsExist
                        // created for the stage; other layers are skipped.
                        if (_jointPlanarStackSectionLayerNodeNormals.TryGetValue(layerNodeDataPair.Key, out Dictionary<int, Vector3D> nodeNormals))
                        {
                            nodeNormals[nodeData.Key] = nodeData.Value.averageNormal;
                        }
                    }
                }

                foreach(var layerNodeDataPair in averagedNodeElementsLayerResults)
                {
                    foreach(var nodeData in layerNodeDataPair.Value)
                    {
                        var normal = nodeData.Value.averageNormal;
                        // Nodes with a zero normal are skipped, so their array slots keep the
                        // values they already held, double.MaxValue after ensureResultsListsExist.
                        if (0.0 < normal.Length)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                // The layer and node are looked up with the indexer. Each node
                                // here came from an active element of a stage layer, the same
                                // source that seeded the arrays.
                                _jointPlanarStackSectionLayerNodeResults[layerNodeDataPair.Key][nodeData.Key].Item2[j] = nodeData.Value.averageNodeResults[j];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills slots 3 and 4 of each layer node's array from nodal displacements. It first builds
        /// one normal per node from the layer normals of all active elements touching it, on both
        /// sides of the joint. Each normal is weighted by the corner angle over 2π, or by 0.5 at a
        /// mid-side slot, using first-side corner points for both sides. It then projects the
        /// displacements of each node and its partner onto that normal.
        /// </summary>
        private void computeAllNonReadDataTypes()
        {
            var quadNodes = new Func<Tuple<int, int, int, int, int, int>, int>[JointPlanarStackSectionLayerElement.NUM_QUAD_NODES];
            quadNodes[0] = (nodeIDs) => nodeIDs.Item1;
            quadNodes[1] = (nodeIDs) => nodeIDs.Item2;
            quadNodes[2] = (nodeIDs) => nodeIDs.Item3;
            quadNodes[3] = (nodeIDs) => nodeIDs.Item4;
            quadNodes[4] = (nodeIDs) => nodeIDs.Item5;
            quadNodes[5] = (nodeIDs) => nodeIDs.Item6;

            // Shared across all layers, so a node in several layers sums contributions from each.
            // Entries are vector objects changed in place through the reference taken from the
            // dictionary.
            var nodeNormals = new Dictionary<int, Vector3D>();
            var layerIDs = JointsResultsMetaData.getLayerIDsForStage(OtherMaterialResults.CurrentStage);
            foreach(var layerID in layerIDs)
            {
                var layer = JointsResultsMetaData.getLayerFromLayerID(layerID);
                // A layer without a normal contributes a zero vector, which leaves the weighted
                // sums unchanged.
                var normal = layerID.getJointLayerNormal(OtherMaterialResults.Cache.Project.GeomGraph);
                if (normal == null)
                {
                    normal = new Vector3D(0.0, 0.0, 0.0);
                }

                foreach (var jointPlanarStackSectionElement in layer.elements)
                {
                    if (!(OtherMaterialResults.Cache.Project as StagedProject).lessThan(OtherMaterialResults.CurrentStage, jointPlanarStackSectionElement.installationStage) &&
                        !(OtherMaterialResults.Cache.Project as StagedProject).lessThanOrEqual(jointPlanarStackSectionElement.removalStage, OtherMaterialResults.CurrentStage))
                    {
                        var jointNodeIDs = jointPlanarStackSectionElement.getJointNodeIDsForStage(OtherMaterialResults.Cache.Project, OtherMaterialResults.CurrentStage);
                        if (jointNodeIDs != null)
                        {
                            // Corner positions of the first side. Node IDs start at 1, so one is
                            // subtracted to index mesh points.
                            var jointPoints = new Point3D[JointPlanarStackSectionLayerElement.NUM_TRI_NODES]{
                            OtherMaterialResults.Cache.getMeshPoint((ulong)jointNodeIDs.nodeIDs.Item1 - 1),
                            OtherMaterialResults.Cache.getMeshPoint((ulong)jointNodeIDs.nodeIDs.Item2 - 1),
                            OtherMaterialResults.Cache.getMeshPoint((ulong)jointNodeIDs.nodeIDs.Item3 - 1)
                                                                                                                    };

                            // using the quad's local triangle weightings to apply to the node
                            for (int i = 0; i < quadNodes.Length; i++)
                            {
                                var nodeID = quadNodes[i](jointNodeIDs.nodeIDs);
                                if (nodeID != -1)
                                {
                                    if (!nodeNormals.TryGetValue(nodeID, out Vector3D averageLayerNodeNormal))
                                    {
                                        averageLayerNodeNormal = new Vector3D(0.0, 0.0, 0.0);
                                        nodeNormals.Add(nodeID, averageLayerNodeNormal);
                                    }

                                    double areaFrac = 0.0;
                                    if (i < JointPlanarStackSectionLayerElement.NUM_TRI_NODES)
                                    {
                                        var vector = new Vector3D(jointPoints[i], jointPoints[(i + 2) % 3]);
                                        vector.Normalize();
                                        var nextVector = new Vector3D(jointPoints[i], jointPoints[(i + 1) % 3]);
                                        nextVector.Normalize();

                                        // Example: a 90-degree corner gives π/2 over 2π, a weight
                                        // of 0.25, and an equilateral corner gives 1/6.
                                        areaFrac = Vector3D.AngleBetween(vector, nextVector) / (2 * Math.PI);
                                    }
                                    else
                                    {
                                        areaFrac = 0.5;
                                    }

                                    averageLayerNodeNormal.X += areaFrac * normal.X;
                                    averageLayerNodeNormal.Y += areaFrac * normal.Y;
                                    averageLayerNodeNormal.Z += areaFrac * normal.Z;
                                }

                                var jointNode = quadNodes[i](jointNodeIDs.jointedNodeIDs);
                                if (jointNode != -1)
                                {
                                    if (!nodeNormals.TryGetValue(jointNode, out Vector3D averageJointedLayerNodeNormal))
                                    {
                                        averageJointedLayerNodeNormal = new Vector3D(0.0, 0.0, 0.0);
                                        nodeNormals.Add(jointNode, averageJointedLayerNodeNormal);
                                    }

                                    double areaFrac = 0.0;
                                    if (i < JointPlanarStackSectionLayerElement.NUM_TRI_NODES)
                                    {
                                        var vector = new Vector3D(jointPoints[i], jointPoints[(i + 2) % 3]);
                                        vector.Normalize();
                                        var nextVector = new Vector3D(jointPoints[i], jointPoints[(i + 1) % 3]);
                                        nextVector.Normalize();

                                        // The weight is computed from the first-side corner at the
                                        // same slot, so both sides of the joint get equal weights.
                                        areaFrac = Vector3D.AngleBetween(vector, nextVector) / (2 * Math.PI);
                                    }
                                    else
                                    {
                                        areaFrac = 0.5;
                                    }

                                    averageJointedLayerNodeNormal.X += areaFrac * normal.X;
                                    averageJointedLayerNodeNormal.Y += areaFrac * normal.Y;
                                    averageJointedLayerNodeNormal.Z += areaFrac * normal.Z;
                                }
                            }
                        }
                    }
                }
            }

            foreach (var keyValue in nodeNormals)
            {
                // Normalized only when the squared length exceeds double machine epsilon, about
                // 2.22e-16. Shorter sums are left as they are, possibly zero.
                if (2.220446049250313e-16 < keyValue.Value.LengthSquared)
                {
                    keyValue.Value.Normalize();
                }
            }

            // Each node's partner, Item1 of its tuple, supplies the end displacement; the node
            // itself supplies the start.
            foreach (var layerResults in _jointPlanarStackSectionLayerNodeResults)
            {
                var layer = JointsResultsMetaData.getLayerFromLayerID(layerResults.Key);

                foreach (var nodeResults in layerResults.Value)
                {
                    var startDisplacement = getNodeIDDisplacement(nodeResults.Key);
                    var endDisplacement = getNodeIDDisplacement(nodeResults.Value.Item1);
                    // The normal indexer relies on every layer node having been reached by the
                    // loop above, which walks the same active elements that seeded the arrays.
                    var normal = nodeNormals[nodeResults.Key];
                    // Slot indices in the five-value array: slot 0 is tested for a value, and
                    // slots 3 and 4 are written.
                    ulong normalDataTypeIndex = 0;
                    ulong deltaNormalDataTypeIndex = 3;
                    ulong contactDataTypeIndex = 4;

                    // All nine components must be finite before any projection; otherwise slots 3
                    // and 4 are marked missing.
                    if (Math.Abs(startDisplacement.X) < double.MaxValue && Math.Abs(startDisplacement.Y) < double.MaxValue && Math.Abs(startDisplacement.Z) < double.MaxValue &&
                        Math.Abs(endDisplacement.X) < double.MaxValue && Math.Abs(endDisplacement.Y) < double.MaxValue && Math.Abs(endDisplacement.Z) < double.MaxValue &&
                        Math.Abs(normal.X) < double.MaxValue && Math.Abs(normal.Y) < double.MaxValue && Math.Abs(normal.Z) < double.MaxValue)
                    {
                        var startNormalDisplacement = Vector3D.Dot(startDisplacement, normal);
                        var endNormalDisplacement = Vector3D.Dot(endDisplacement, normal);

                        // Magnitude of the relative normal displacement between the node and its
                        // partner. The sign is applied below only when slot 0 holds a value.
                        nodeResults.Value.Item2[deltaNormalDataTypeIndex] = Math.Abs(endNormalDisplacement - startNormalDisplacement);
                        // Slot 0 must lie strictly between double.MinValue and double.MaxValue. A
                        // node whose averaged results were marked missing also gets both derived
                        // slots marked missing.
                        if (double.MinValue < nodeResults.Value.Item2[normalDataTypeIndex] && nodeResults.Value.Item2[normalDataTypeIndex] < double.MaxValue)
                        {
                           // The sign of the normal separation follows the relative normal
                           // displacement: positive when the joint opens along the normal, which
                           // points from the node's side to its partner's. A zero is treated as
                           // negative.
                           int sign = Math.Sign(endNormalDisplacement - startNormalDisplacement);
                            if (sign == 0)
                            {
                                sign = -1;
                            }

                            nodeResults.Value.Item2[deltaNormalDataTypeIndex] = sign * nodeResults.Value.Item2[deltaNormalDataTypeIndex];

                            // Tangential part by Pythagoras: the squared total relative
                            // displacement minus the squared normal part. Example: normal
                            // displacements 0.2 and 0.5 give a normal part of 0.3, and a relative
                            // displacement of length 0.5 gives 0.25 - 0.09 = 0.16, so the
                            // tangential value is 0.4.
                            var tangentDisplacement = (endDisplacement - startDisplacement).LengthSquared - nodeResults.Value.Item2[deltaNormalDataTypeIndex] * nodeResults.Value.Item2[deltaNormalDataTypeIndex];
                            // A difference of zero or below gives 0 instead of a square root.
                            if (0.0 < tangentDisplacement)
                            {
                                nodeResults.Value.Item2[contactDataTypeIndex] = Math.Sqrt(tangentDisplacement);
                            }
                            else
                            {
                                nodeResults.Value.Item2[contactDataTypeIndex] = 0.0;
                            }
                        }
                        else
                        {
                            nodeResults.Value.Item2[deltaNormalDataTypeIndex] = double.MaxValue;
                            nodeResults.Value.Item2[contactDataTypeIndex] = double.MaxValue;
                        }
                    }
                    else
                    {
                        nodeResults.Value.Item2[deltaNormalDataTypeIndex] = double.MaxValue;
                        nodeResults.Value.Item2[contactDataTypeIndex] = double.MaxValue;
                    }

                }
            }
        }
        /// <summary>
        /// Overwrites one slot in every node of every layer with getComputedDataTypeValue. The slot
        /// is the data type's offset from SHEAR_DISPLACEMENT.
        /// </summary>
        private void computeNonReadDataType(JOINT_DATA_TYPES dataType)
        {
            var output_index = ((int)dataType - (int)JOINT_DATA_TYPES.SHEAR_DISPLACEMENT);
            foreach (var layerResults in _jointPlanarStackSectionLayerNodeResults)
            {
                var layer = JointsResultsMetaData.getLayerFromLayerID(layerResults.Key);

                foreach (var nodeResults in layerResults.Value)
                {
                    var nodeValue = getComputedDataTypeValue(dataType, layerResults.Key, nodeResults.Key);
                    nodeResults.Value.Item2[output_index] = nodeValue;
                }
            }
        }

        /// <summary>
        /// Returns double.MaxValue, the missing-value marker, for every input.
        /// </summary>
        private double getComputedDataTypeValue(JOINT_DATA_TYPES dataType, JointPlanarStackSectionLayerIdentifier layerID, int nodeID)
        {
            double result = double.MaxValue;

            return result;
        }

        /// <summary>
        /// Refreshes the statistics entry for one data type from the current results. Node-pair
        /// types below SHEAR_DISPLACEMENT are gathered through getNodeValue over every recorded
        /// pair. Layer types below NUM_UNCOMPUTED_JOINT_DATA_TYPES are gathered from the layer node
        /// arrays. Plus or minus double.MaxValue is skipped. The entry is filled only when at least
        /// one value was gathered; otherwise it keeps its reset state with max set to
        /// double.MinValue. dataType must be one the constructor seeded.
        /// </summary>
        private bool ComputeMinMaxValue(ulong dataType)
        {
            _summaryStats.TryGetValue(dataType, out SummaryStatistics stats);
            stats.Reset();
            stats.max = double.MinValue;

            var numset = new NumericalDataSet();

            if (dataType < (ulong)ResultsJointsMetaData.JOINT_DATA_TYPES.SHEAR_DISPLACEMENT)
            {
                // Capacity is the number of pairs, an upper bound on the number of values
                // gathered.
                numset.initialize_data(_nodePairsThisStage.Count);

                foreach (var jointNodePair in _nodePairsThisStage)
                {
                    var value = getNodeValue(jointNodePair.Item1, jointNodePair.Item2, (ResultsJointsMetaData.JOINT_DATA_TYPES)dataType);
                    if (Math.Abs(value) != double.MaxValue)
                    {
                        numset.data_point += value;
                    }
                }
            }
            else if (dataType < ResultsJointsMetaData.NUM_UNCOMPUTED_JOINT_DATA_TYPES)
            {
                var data_type_index = dataType - (ulong)JOINT_DATA_TYPES.SHEAR_DISPLACEMENT;
                // Capacity is the total node count over all layers. A node present in several
                // layers is counted and gathered once per layer.
                var numNodes = 0;

                foreach (var layerIDResultsPair in _jointPlanarStackSectionLayerNodeResults)
                {
                    var layerID = layerIDResultsPair.Key;
                    var layer = JointsResultsMetaData.getLayerFromLayerID(layerID);

                    // probably should truncate it down to be just the ORIGINAL bottom layer element id numbers
                    numNodes += layerIDResultsPair.Value.Count;
                }

                numset.initialize_data(numNodes);

                foreach (var layerIDResultsPair in _jointPlanarStackSectionLayerNodeResults)
                {
                    foreach (var nodeResults in layerIDResultsPair.Value)
                    {
                        var nodeValue = nodeResults.Value.Item2[data_type_index];
                        if (Math.Abs(nodeValue) != double.MaxValue)
                        {
                            numset.data_point += nodeValue;
                        }
                    }
                }
            }

            // Mean, standard deviation, range, count and the raw values are copied only when at
            // least one value was gathered.
            if (0 < numset.num_data)
            {
                stats.mean = numset.mean;
                stats.stdv = numset.std_dev;
                stats.min = numset.min;
                stats.max = numset.max;
                stats.num_data = numset.num_data;

                numset.copy_data_to(ref stats.data);
            }

            return true;
        }

        /// <summary>
        /// Returns null for node -1. Otherwise it uses the liner displacement of the node when the
        /// liner results provide one, and falls back to the solid nodal X, Y and Z values at index
        /// nodeID - 1.
        /// </summary>
        public Vector3D getNodeIDDisplacement(int nodeID)
        {
            Vector3D result = null;

            if (nodeID != -1)
            {
                result = OtherMaterialResults.Liners.getNodeIDDisplacement(null, nodeID, true);
                if (result == null)
                {
                    result = new Vector3D();
                    result.X = OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, (ulong)RESULT_VECTOR_DIMS.X, null, null);
                    result.Y = OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, (ulong)RESULT_VECTOR_DIMS.Y, null, null);
                    result.Z = OtherMaterialResults.Solids.getNodalValue((ulong)nodeID - 1, (ulong)RESULT_VECTOR_DIMS.Z, null, null);
                }
            }

            return result;
        }

        /// <summary>
        /// Relative displacement across a recorded joint pair: secondary minus primary along the
        /// data type's axis. The pair is ordered, so (5, 9) is found only if recorded as (5, 9),
        /// and (9, 5) gives double.MaxValue. Example: primary X 0.01 and secondary X 0.04 give
        /// 0.03. Other types, an unrecorded pair or a missing component also give double.MaxValue.
        /// </summary>
        public double getNodeValue(int primaryNodeID, int secondaryNodeID, JOINT_DATA_TYPES dataType)
        {
            double result = double.MaxValue;

            if (_nodePairsThisStage != null)
            {
                var key = Tuple.Create(primaryNodeID, secondaryNodeID);
                if (_nodePairsThisStage.Contains(key))
                {
                    var A = getNodeIDDisplacement(primaryNodeID);
                    var B = getNodeIDDisplacement(secondaryNodeID);

                    switch (dataType)
                    {
                        case JOINT_DATA_TYPES.DISPLACEMENT_X:
                            if (Math.Abs(A.X) < double.MaxValue && Math.Abs(B.X) < double.MaxValue)
                            {
                                result = B.X - A.X;
                            }
                            break;
                        case JOINT_DATA_TYPES.DISPLACEMENT_Y:
                            if (Math.Abs(A.Y) < double.MaxValue && Math.Abs(B.Y) < double.MaxValue)
                            {
                                result = B.Y - A.Y;
                            }
                            break;
                        case JOINT_DATA_TYPES.DISPLACEMENT_Z:
                            if (Math.Abs(A.Z) < double.MaxValue && Math.Abs(B.Z) < double.MaxValue)
                            {
                                result = (B.Z) - (A.Z);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a value for one node of a layer only when the layer is active at the current
        /// stage (installation &lt;= current &lt; removal). Node-pair types go to getNodeValue with
        /// both IDs. Layer types below NUM_UNCOMPUTED_JOINT_DATA_TYPES read the primary node's
        /// array slot, so the secondary ID is not consulted there. Every other case gives
        /// double.MaxValue.
        /// </summary>
        public double getJointPlanarStackSectionLayerIDNodeIDValue(ulong dataType, JointPlanarStackSectionLayerIdentifier layerID, int primaryNodeID, int secondaryNodeID)
        {
            double result = double.MaxValue;

            var layer = JointsResultsMetaData.getLayerFromLayerID(layerID);
            if ((OtherMaterialResults.Cache.Project as StagedProject).lessThanOrEqual(layer.installationStage, OtherMaterialResults.CurrentStage) &&
                (OtherMaterialResults.Cache.Project as StagedProject).lessThan(OtherMaterialResults.CurrentStage, layer.removalStage))
            {
                // then the layer has objects in it
                if (dataType < (ulong)JOINT_DATA_TYPES.SHEAR_DISPLACEMENT)
                {
                    result = getNodeValue(primaryNodeID, secondaryNodeID, (JOINT_DATA_TYPES)dataType);
                }
                else if (dataType < (ulong)NUM_UNCOMPUTED_JOINT_DATA_TYPES && _jointPlanarStackSectionLayerNodeResults != null)
                {
                    var data_type_index = dataType - (ulong)JOINT_DATA_TYPES.SHEAR_DISPLACEMENT;
                    Dictionary<int, Tuple<int, double[]>> nodeResultsInLayerID = null;
                    if (_jointPlanarStackSectionLayerNodeResults.TryGetValue(layerID, out nodeResultsInLayerID))
                    {
                        Tuple<int, double[]> layerIDResult = null;
                        if (nodeResultsInLayerID.TryGetValue(primaryNodeID, out layerIDResult))
                        {
                            result = layerIDResult.Item2[data_type_index];
                        }
                    }
                }
            }

            return result;
        }
    }
}
