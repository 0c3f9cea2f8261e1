using RFC;

namespace RS3
{
    /// <summary>
    /// The strength reduction (SSR) settings of a project.
    /// </summary>
    public class SSRProperties
    {
        /// <summary>
        /// Whether the analysis searches for the critical strength reduction factor.
        /// </summary>
        public bool SRF_is_on { get; set; }
    }

    /// <summary>
    /// How the solid and groundwater analyses are coupled.
    /// </summary>
    public enum AnalysisMethod
    {
        GLE,
        COUPLED_BIOT,
    }

    /// <summary>
    /// The analysis settings of a project.
    /// </summary>
    public class AnalysisSettings
    {
        public AnalysisMethod Method { get; set; }
    }

    /// <summary>
    /// An RS3 project: its stages, settings, property library and model graph.
    /// </summary>
    public class RS3Project : StagedProject
    {
        public SSRProperties SSRSetting { get; } = new SSRProperties();

        public AnalysisSettings AnalysisSetting { get; } = new AnalysisSettings();

        public RS3GroundwaterSettings GWSetting { get; private set; }
    }
}
