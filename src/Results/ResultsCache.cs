using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// The results of a project read so far, with the metadata of each result material (solids,
    /// bolts, beams and piles, liners, joints) and the user-defined data types.
    /// </summary>
    public class ResultsCache
    {
        /// <summary>
        /// Makes an empty cache for the project, with a metadata object for each material.
        /// </summary>
        public ResultsCache(RS3Project project)
        {
            Project = project;
            SolidsResultsMetaData = new ResultsSolidsMetaData(this);
            BoltsResultsMetaData = new ResultsBoltsMetaData(this);
            BeamsForepolesPilesResultsMetaData = new ResultsBeamsForepolesPilesMetaData(this);
            LinersResultsMetaData = new ResultsLinersMetaData(this);
            JointsResultsMetaData = new ResultsJointsMetaData(this);
        }

        /// <summary>
        /// False once the result files on disk no longer belong to the project's compute file (a new
        /// compute file was written); they are then not to be read.
        /// </summary>
        public bool ResultsFilesValid { get; private set; } = true;

        /// <summary>
        /// Drops every result read so far: fresh metadata for each material and no user data.
        /// </summary>
        public void clearResults()
        {
            SolidsResultsMetaData = new ResultsSolidsMetaData(this);
            BoltsResultsMetaData = new ResultsBoltsMetaData(this);
            BeamsForepolesPilesResultsMetaData = new ResultsBeamsForepolesPilesMetaData(this);
            LinersResultsMetaData = new ResultsLinersMetaData(this);
            JointsResultsMetaData = new ResultsJointsMetaData(this);
            UserData.Clear();
            _resultsForStage.Clear();
            _extraElasticElements = null;
        }

        /// <summary>
        /// Marks the result files on disk as not belonging to the current compute file.
        /// </summary>
        public void invalidate_results_files()
        {
            ResultsFilesValid = false;
        }

        /// <summary>
        /// The project whose results these are.
        /// </summary>
        public RS3Project Project { get; private set; }

        public ResultsSolidsMetaData SolidsResultsMetaData { get; private set; }

        public ResultsBoltsMetaData BoltsResultsMetaData { get; private set; }

        public ResultsBeamsForepolesPilesMetaData BeamsForepolesPilesResultsMetaData { get; private set; }

        public ResultsLinersMetaData LinersResultsMetaData { get; private set; }

        public ResultsJointsMetaData JointsResultsMetaData { get; private set; }

        /// <summary>
        /// The user-defined data types, in the order they were added.
        /// </summary>
        public UserDataCollection UserData { get; } = new UserDataCollection();

        /// <summary>
        /// The name of each user-defined data type, by its ID.
        /// </summary>
        public IReadOnlyDictionary<ulong, string> UserDataIDToName
        {
            get { return UserData.ToDictionary(e => e.ID, e => e.Name); }
        }

        /// <summary>
        /// The project's results folder without its trailing separator: beside the project file,
        /// named as the file without its extension.
        /// </summary>
        public string BaseFileName
        {
            get
            {
                string location = Path.GetFullPath(Project.Location);
                return Path.Combine(Path.GetDirectoryName(location), Path.GetFileNameWithoutExtension(location));
            }
        }

        /// <summary>
        /// The engine's number (from 1) of each strength reduction factor whose results are in the
        /// results folder. None are listed: the factors an SSR run tried are in the engine's
        /// srf.log, whose layout no reader here shows, so only ordinary stages are read.
        /// </summary>
        public IReadOnlyDictionary<SRFValue, int> SRFValueToIndex { get; } = new Dictionary<SRFValue, int>();

        private readonly Dictionary<(Stage, SRFValue), ResultsForStage> _resultsForStage = new Dictionary<(Stage, SRFValue), ResultsForStage>();

        /// <summary>
        /// The solid materials of the compute file by the number the solver writes for them
        /// ("material N:").
        /// </summary>
        public Dictionary<int, ComputeFileWriter.SolidMaterialEntry> getSolidMaterials()
        {
            return ComputeFileWriter.GetSolidMaterials(Project, false).ToDictionary(m => m.ID);
        }

        /// <summary>
        /// The material of an element (1-based ID) at the stage: the property applied at that
        /// stage to the volume the element belongs to; null when there is none.
        /// </summary>
        public void getElementMaterialAtStage(Stage stage, int elementID, out PropertyData material)
        {
            material = null;
            IMesher3D mesh = Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D;
            string uid = mesh.GetGeometryNodeUID(elementID - 1);
            if (uid != null && Project.RS3ModelGraph.getNodeFromID(uid) is GeometryNode geometry)
                material = geometry.AppliedProperties[stage];
        }

        /// <summary>
        /// Whether the element (1-based ID) takes an extra elastic material in place of its own, as
        /// the compute file gives it (a strength reduction area or the elastic part of a plastic
        /// study region).
        /// </summary>
        public bool getIsExtraElasticMaterial(Stage stage, int elementID)
        {
            if (_extraElasticElements == null)
                _extraElasticElements = ComputeFileWriter.GetExtraElasticElements(Project);
            return _extraElasticElements[elementID - 1];
        }

        private bool[] _extraElasticElements;

        /// <summary>
        /// The position of a node of the result files (0-based index): a mesh node, or a jointed
        /// copy, which stands on the node it doubles.
        /// </summary>
        public Point3D getMeshPoint(ulong nodeIndex)
        {
            return (Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).Nodes[getMeshNodeIDFromNonMeshNodeID((int)nodeIndex + 1) - 1];
        }

        /// <summary>
        /// The mesh node (1-based ID) that a node of the result files stands on: the node itself when
        /// it is a mesh node, the node a joint element's jointed copy doubles, otherwise -1.
        /// </summary>
        public int getMeshNodeIDFromNonMeshNodeID(int nodeID)
        {
            return nodeID <= (Project.RS3ModelGraph.FEMeshNode.Msh as IMesher3D).Nodes.Count ? nodeID : JointsResultsMetaData.getMeshNodeID(nodeID);
        }

        /// <summary>
        /// The results of a stage (or strength reduction factor), read for the data types if they
        /// are not yet. When nothing can be read the stage is entered in notCreated (by the
        /// stage's name) and null is returned.
        /// </summary>
        public ResultsForStage getResultsForStageAndSRF(bool automating, HashSet<ulong> types, Stage stage, SRFValue srf, Dictionary<string, object> notCreated)
        {
            if (!_resultsForStage.TryGetValue((stage, srf), out ResultsForStage results))
            {
                results = new ResultsForStage(this, stage, srf);
                if (!results.readResults(types))
                {
                    notCreated[stage.Name] = stage;
                    return null;
                }
                _resultsForStage.Add((stage, srf), results);
            }
            else
            {
                foreach (ulong type in types)
                {
                    if (!results.Solids.getDataTypeRead(type))
                        results.Solids.ensureSolidResultsAvailableForStage(type, out _);
                }
            }
            return results;
        }

        /// <summary>
        /// The spring force statistics (X, Y, Z and total force) of each stage whose results have
        /// been read.
        /// </summary>
        public IDictionary<Stage, SummaryStatistics[]> AllStageSpringSummary()
        {
            return _resultsForStage.Where(r => r.Key.Item2 == SRFValue.SRFNONE).ToDictionary(r => r.Key.Item1, r => r.Value.Solids.SpringSummary());
        }

        /// <summary>
        /// The spring force statistics (X, Y, Z and total force) of each strength reduction factor
        /// whose results have been read.
        /// </summary>
        public IDictionary<SRFValue, SummaryStatistics[]> AllSRFSpringSummary()
        {
            return _resultsForStage.Where(r => r.Key.Item2 != SRFValue.SRFNONE).ToDictionary(r => r.Key.Item2, r => r.Value.Solids.SpringSummary());
        }
    }
}
