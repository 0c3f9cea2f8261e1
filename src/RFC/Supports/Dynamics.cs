using System.Collections.ObjectModel;

namespace RFC
{
    /// <summary>
    /// The project's dynamic analysis settings.
    /// </summary>
    public class DynamicProperties : IXMLConvertible
    {
        /// <summary>
        /// Writes the settings (see <see cref="XMLValues"/>).
        /// </summary>
        public XObjectElement toXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xSettings, xDoc);
        }

        /// <summary>
        /// Reads the settings <see cref="toXML"/> wrote; a setting the element lacks keeps its value.
        /// </summary>
        public void fromXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xSettings, xDoc, null);
        }

        /// <summary>
        /// How the time step of a dynamic stage is found.
        /// </summary>
        public enum TimeHistoryType
        {
            /// <summary>The solver chooses the time step.</summary>
            Auto,
            /// <summary>The stage's time divided into <see cref="num_time_steps"/> steps.</summary>
            NumberOfSteps,
            /// <summary>A time step of <see cref="time_step_s"/> seconds.</summary>
            TimeStepS,
        }

        /// <summary>
        /// Whether the project has a dynamic analysis (dynamic stages, loads and boundaries).
        /// </summary>
        public bool is_dynamic_on { get; set; }

        public TimeHistoryType time_history_type { get; set; }

        /// <summary>
        /// The number of time steps of a dynamic stage.
        /// </summary>
        public int num_time_steps { get; set; } = 100;

        /// <summary>
        /// The time step, in seconds.
        /// </summary>
        public double time_step_s { get; set; } = 0.01;

        /// <summary>
        /// The Rayleigh damping coefficient of the stiffness.
        /// </summary>
        public double betta_k { get; set; }

        /// <summary>
        /// The Rayleigh damping coefficient of the mass.
        /// </summary>
        public double alpha_m { get; set; }

        /// <summary>
        /// The Newmark integration parameters.
        /// </summary>
        public double betta { get; set; } = 0.25;

        public double gamma { get; set; } = 0.5;

        /// <summary>
        /// Whether the natural frequencies are computed, between the two frequencies.
        /// </summary>
        public bool is_compute_natural_freq { get; set; }

        public double frequency1 { get; set; }

        public double frequency2 { get; set; }
    }

    /// <summary>
    /// The kinds of dynamic boundary.
    /// </summary>
    public enum DynamicBCType
    {
        /// <summary>Viscous dashpots that absorb outgoing waves.</summary>
        Absorb,
        /// <summary>A free-field boundary that transmits a linked load's motion.</summary>
        Transmit,
        /// <summary>Dashpots of given coefficients.</summary>
        Damper,
        /// <summary>The added mass of water standing against the boundary.</summary>
        HydroMass,
        /// <summary>A mass at each node.</summary>
        NodalMass,
    }

    /// <summary>
    /// The kinds of dynamic load: the history given is of a velocity, an acceleration, a
    /// distributed force or a displacement.
    /// </summary>
    public enum DynamicLoadType
    {
        Velocity,
        Acceleration,
        DistributedForce,
        Displacement,
    }

    /// <summary>
    /// One point of a dynamic load's history: a time and the value at it.
    /// </summary>
    public class DynamicLoadPoint
    {
        public DynamicLoadPoint()
        {
        }

        public DynamicLoadPoint(double time, double value)
        {
            this.time = time;
            this.value = value;
        }

        public double time { get; set; }

        public double value { get; set; }
    }

    /// <summary>
    /// The history of one direction of a dynamic load: its points as given and, when the power
    /// spectrum filter is used, as filtered.
    /// </summary>
    public class DynamicLoadPreference
    {
        public bool is_used_power_spectrum { get; set; }

        public ObservableCollection<DynamicLoadPoint> points { get; set; } = new ObservableCollection<DynamicLoadPoint>();

        public ObservableCollection<DynamicLoadPoint> points_filtered { get; set; } = new ObservableCollection<DynamicLoadPoint>();
    }
}
