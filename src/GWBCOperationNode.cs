/*
 * Keeps a groundwater boundary condition's stage range consistent with the project's groundwater
 * analysis settings, and builds one child geometry node for each piece of geometry the condition
 * is applied to. perform clears and rebuilds the children, then calls ValidateDuration.
 * ValidateDuration narrows the inherited installation/removal range to the stages whose
 * pore-pressure method can carry the condition and writes the result to Duration, or returns false
 * and leaves Duration as it was. AppliedProperty or AppliedProperties notifications raised on this
 * node run the same validation again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// GWBC Operation
    /// </summary>
    public class GWBCOperationNode : RFC.PropertyApplicatorNode
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public GWBCOperationNode(string uid, string name,
            IList<RFC.GeometryNode> geometryNodes, IList<RFC.EntityPiece> subEntities,
            RFC.PropertyData appliedProperty, RFC.BoundaryApplicationDuration duration, RS3ModelGraph graph) :
            base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "GWBCOperationNode";

            AppliedProperty.PropertyChanged += AppliedProperty_PropertyChanged;
            // Listening to its own notifications lets a replaced applied property trigger
            // ValidateDuration without callers having to invoke it.
            PropertyChanged += GWBCOperationNode_PropertyChanged;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Returns the graph as an RS3ModelGraph object
        /// </summary>
        public RS3ModelGraph RS3Graph => GeomGraph as RS3ModelGraph;
        #endregion

        #region Methods and properties overriden from RFC.ObjectNode

        private void GWBCOperationNode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "type" changes from other senders are forwarded, so re-raising here does not
            // come back into this handler as a further change to forward.
            if (e.PropertyName == "type" && sender != this)
            {
                RaisePropertyChanged("type");
            }

            if (e.PropertyName == "AppliedProperties")
            {
                ValidateDuration();
            }

            if (e.PropertyName == "AppliedProperty")
            {
                ValidateDuration();
            }
        }

        private void AppliedProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public override bool ValidateDuration()
        {
            if (!base.ValidateDuration())
            {
                return false;
            }

            RFC.BoundaryApplicationDuration newDuration = new RFC.BoundaryApplicationDuration(base.Duration);

            RS3Project project = RS3Graph.RS3Proj;
            // Any global method other than Transient or SteadyState rejects the condition before
            // the stages are examined, leaving Duration unchanged.
            if (project.GWSetting.Method != RFC.GWMethod.Transient && project.GWSetting.Method != RFC.GWMethod.SteadyState)
                return false;

            var gwbcData = AppliedProperty as RFC.GWBCData;
            // Apply duration to stage groups with appropriate PWP method, or entire project if TRANSIENT/SEEPAGE
            RFC.BoundaryApplicationDuration gwbcDuration = new RFC.BoundaryApplicationDuration(base.Duration);

            // By-stage mode clips the range to the stages whose own pore-pressure method suits the
            // condition, starting from the base installation stage.
            if (project.GWSetting.PWPMethodByStage)
            {
                // Use first given PWP Method to determine stage groups.
                RFC.Stage currentStage = base.Duration.InstallationStage;

                if (gwbcData.is_transient)
                {
                    if (project.GWSetting.Method != RFC.GWMethod.Transient)
                        return false;

                    List<RFC.Stage> transientStages = new List<RFC.Stage>();

                    // Walks the half-open range from installation up to removal; the removal stage
                    // itself is never examined. Transient stages need not be adjacent: with S2 and
                    // S4 Transient and S3 SteadyState, the result still spans S2 up to next(S4),
                    // so it covers S3.
                    for (; currentStage != base.Duration.RemovalStage; currentStage = base.GeomGraph.StagedProject.next(currentStage))
                    {
                        if (RS3Stage.GetGWMethod(currentStage) == RFC.GWMethod.Transient)
                            transientStages.Add(currentStage);
                    }

                    if (transientStages.Count == 0)
                        return false;

                    gwbcDuration.InstallationStage = transientStages.First();
                    // Removal is exclusive, so it is set to the stage after the last transient
                    // one.
                    gwbcDuration.RemovalStage = base.GeomGraph.StagedProject.next(transientStages.Last());

                    // Rejects a range that would contain no stage.
                    if (gwbcDuration.InstallationStage == gwbcDuration.RemovalStage)
                        return false;
                }
                else
                {
                    List<RFC.Stage> seepageStages = new List<RFC.Stage>();

                    // Collects only the first unbroken run of Transient or SteadyState stages. For
                    // S1 Total, S2 SteadyState, S3 Transient, S4 Total and S5 SteadyState, the
                    // loop stops at S4, which gives S2 up to S4 and drops S5. The AFTER_LAST test
                    // also ends the walk at the end of the stage sequence.
                    for (; currentStage != base.Duration.RemovalStage && currentStage != RS3Stage.AFTER_LAST; currentStage = base.GeomGraph.StagedProject.next(currentStage))
                    {
                        if (RS3Stage.GetGWMethod(currentStage) == RFC.GWMethod.Transient
                            || RS3Stage.GetGWMethod(currentStage) == RFC.GWMethod.SteadyState)
                            seepageStages.Add(currentStage);
                        else if (seepageStages.Count > 0)
                            break;
                    }

                    if (seepageStages.Count == 0)
                        return false;

                    gwbcDuration.InstallationStage = seepageStages.First();
                    gwbcDuration.RemovalStage = base.GeomGraph.StagedProject.next(seepageStages.Last());
                    if (gwbcDuration.InstallationStage == gwbcDuration.RemovalStage)
                        return false;
                }
            }
            else
            {
                // IF transient and not by stage
                if (gwbcData.is_transient)
                {
                    if (project.GWSetting.Method != RFC.GWMethod.Transient)
                        return false;

                    // With a single stage there is no later stage in which a transient condition
                    // could start.
                    if (base.GeomGraph.StagedProject.Stages.Count == 1)
                        return false;

                    // A transient condition cannot start at the first stage, so it moves to the
                    // second. Installation S1 with removal S3 becomes S2 to S3, while S1 to S2
                    // collapses and is rejected below.
                    if (gwbcDuration.InstallationStage == base.GeomGraph.StagedProject.Stages.First())
                        gwbcDuration.InstallationStage = base.GeomGraph.StagedProject.next(gwbcDuration.InstallationStage);

                    if (gwbcDuration.InstallationStage == gwbcDuration.RemovalStage)
                        return false;
                }
            }

            // Reached only on success; every rejection returns before this line. A steady-state
            // condition outside by-stage mode keeps the base range unchanged.
            Duration = gwbcDuration;
            return true;
        }

        /// <summary>
        /// Creates a geometry node for each piece of applied geometry, then validates the duration.
        /// </summary>
        /// <returns>The result of the duration validation.</returns>
        public override bool perform()
        {
            // Existing children are discarded so that repeated calls rebuild the geometry nodes
            // rather than adding to them.
            clearChildren();
            foreach (Tuple<devDept.Eyeshot.Entities.Entity, RFC.EntityLevel, List<int>> geo in this.AppliedGeometry)
            {
                // A fresh GUID identifies each child and also keys its name in the graph's name
                // registry. The display name, made of the property name and the entity level, is
                // made unique there so that two pieces at the same level do not collide.
                var uid = System.Guid.NewGuid().ToString();
                var name = AppliedProperty.Name + " " + RFC.EntityLevelNamer.getName(geo.Item2);
                var unique_name = this.GeomGraph.NodeNames.AddOrMakeUniqueName(uid, name);

                GWBCGeometryNode gn = new GWBCGeometryNode(uid, unique_name, this, geo, false);
                this.addChild(gn);
            }

            // Children are created before validation and remain even when it returns false.
            return this.ValidateDuration();
        }
        #endregion
    }
}
