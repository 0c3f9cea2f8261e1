using System;
using System.Collections.Generic;
using System.Linq;
using RFC;

namespace RS3
{
    /// <summary>
    /// What an isosurface shows: the solid data type and the value whose surface is drawn.
    /// </summary>
    public class RS3IsosurfaceData
    {
        public RS3IsosurfaceData(ulong dataType, double valueToPlot)
        {
            DataType = dataType;
            ValueToPlot = valueToPlot;
        }

        /// <summary>
        /// The solid data type (a <see cref="ResultsSolidsMetaData.SOLID_DATA_TYPES"/> value or a
        /// user data type ID).
        /// </summary>
        public ulong DataType { get; private set; }

        /// <summary>
        /// The value of the data type on the surface.
        /// </summary>
        public double ValueToPlot { get; private set; }
    }

    /// <summary>
    /// The surface through the model on which a solid data type has one value.
    /// </summary>
    public class IsosurfaceNode : DerivedGeometryNode
    {
        public IsosurfaceNode(string uid, string name, LabelModel label, RS3ModelGraph graph, bool initializeLater, RS3IsosurfaceData data)
            : base(uid, name, null, null, null, graph, false, initializeLater, null, label)
        {
            Data = data;
        }

        /// <summary>
        /// The data type and value shown.
        /// </summary>
        public RS3IsosurfaceData Data { get; private set; }

        /// <summary>
        /// Whether the surface computed from the results is current.
        /// </summary>
        public bool ValuesValid { get; private set; }

        /// <summary>
        /// The name of a new isosurface: the data type's name and the value, as
        /// "Total Displacement = 0.05".
        /// </summary>
        public static string GetNewIsosurfaceNodeName(string dataTypeName, double value)
        {
            return dataTypeName + " = " + value.ToString();
        }

        /// <summary>
        /// Shows another data type or value; the surface computed before no longer holds.
        /// </summary>
        public void setData(RS3IsosurfaceData data)
        {
            Data = data;
            InvalidateValues();
        }

        /// <summary>
        /// Marks the surface out of date, so it is computed again from the results.
        /// </summary>
        public void InvalidateValues()
        {
            ValuesValid = false;
        }
    }

    /// <summary>
    /// The solid elements that have yielded in the results shown, as one set.
    /// </summary>
    public class YieldedElementSet : DerivedGeometryNode
    {
        public YieldedElementSet(string uid, string name, LabelModel label, RS3ModelGraph graph, bool initializeLater)
            : base(uid, name, null, null, null, graph, false, initializeLater, null, label)
        {
        }

        /// <summary>
        /// The yielded elements (1-based IDs, in order) of each stage whose results could be read.
        /// </summary>
        public IReadOnlyDictionary<Stage, IReadOnlyList<int>> YieldedElements { get; private set; } = new Dictionary<Stage, IReadOnlyList<int>>();

        /// <summary>
        /// Finds the yielded elements in the cached results and keeps them: for each stage of the
        /// project whose results the cache has or can read, the elements with a failure (a failure
        /// bit or an anisotropic failure at one of their points). Stages without results have
        /// none.
        /// </summary>
        public void storeYieldedElements(ResultsCache cachedResults, RS3Project project)
        {
            var yielded = new Dictionary<Stage, IReadOnlyList<int>>();
            var types = new HashSet<ulong> { (ulong)ResultsSolidsMetaData.SOLID_DATA_TYPES.ELEMENT_YIELDS };
            foreach (Stage stage in project.Stages)
            {
                ResultsForStage results = cachedResults.getResultsForStageAndSRF(false, types, stage, SRFValue.SRFNONE, new Dictionary<string, object>());
                if (results == null)
                    continue;
                yielded[stage] = results.Solids.getFailedElementIDs()
                    .Where(e => results.Solids.getElementFailures(e).Any(f => f.FailureBitField != 0 || f.AnisotropicInfos.Any()))
                    .Select(e => (int)e).OrderBy(e => e).ToList();
            }
            YieldedElements = yielded;
        }
    }
}
