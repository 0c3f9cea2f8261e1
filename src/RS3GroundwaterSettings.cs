/*
 * Adds a per-stage lookup of the pore-pressure method on top of the groundwater settings; a
 * stage's own method applies only when the global method is Transient and methods are set by
 * stage.
 */
using System.Windows;
using RFC;

namespace RS3
{
    public class RS3GroundwaterSettings : GroundwaterSettings
    {

        #region Constructors
        public RS3GroundwaterSettings() : base()
        {
        }

        public RS3GroundwaterSettings(IStagedProject project) : base(project)
        {
        }

        public RS3GroundwaterSettings(GroundwaterSettings other) : base(other)
        {
        }
        #endregion
        #region Methods and properties
        public GWMethod getMethod(Stage stage)
        {
            GWMethod result = GWMethod.Total;

            // Global SteadyState with PWPMethodByStage on still returns SteadyState for every
            // stage and ignores the per-stage methods.
            if (this.Method != GWMethod.Transient || !this.PWPMethodByStage)
            {
                result = this.Method;
            }
            else
            {
                result = RS3Stage.GetGWMethod(stage);
            }
            return result;
        }

        /// <summary>
        /// Get GWMethod by treating the GroundwaterSettings input as CalcPWP.
        /// Returns GWMethod.Disabled if input is null or the wrong type.
        /// </summary>
        public static GWMethod GetGWMethod(GroundwaterSettings input, Stage stage)
        {
            GWMethod result = GWMethod.Disabled;
            // Settings of the base type alone yield Disabled rather than their global method, so
            // callers need the RS3 subtype to get the method.
            if (input != null && input as RS3GroundwaterSettings != null)
            {
                result = (input as RS3GroundwaterSettings).getMethod(stage);
            }
            return result;
        }

        #endregion //Methods
    }
}
