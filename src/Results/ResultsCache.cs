using System;
using System.Collections.Generic;
using System.Linq;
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
        /// The spring force statistics (X, Y, Z and total force) of each stage whose results have
        /// been read.
        /// </summary>
        public IDictionary<Stage, SummaryStatistics[]> AllStageSpringSummary()
        {
            throw new NotImplementedException("Results");
        }

        /// <summary>
        /// The spring force statistics (X, Y, Z and total force) of each strength reduction factor
        /// whose results have been read.
        /// </summary>
        public IDictionary<SRFValue, SummaryStatistics[]> AllSRFSpringSummary()
        {
            throw new NotImplementedException("Results");
        }
    }
}
