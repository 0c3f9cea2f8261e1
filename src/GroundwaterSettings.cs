/*
 * Holds the project-wide groundwater analysis options: the global pore-pressure method, whether
 * that method is chosen per stage, solver tolerance and iteration limits, time stepping, fluid
 * properties and the negative pore-pressure cutoff. fromXML and toXML round-trip the values
 * through XML, Equals and copyFrom compare and copy them setting by setting, and ConvertToUnit
 * rescales them when the unit system changes. Only some setters raise PropertyChanged, and only
 * when the value actually changes, so listeners see Method or PWPMethodByStage edits but not
 * Tolerance or TimeSteps edits. A staged project is attached only through the IStagedProject
 * constructor.
 */
using System;
using System.Collections.Specialized;

namespace RS3
{
    using xe = RFC.XObjectElement;

    /// <summary>
    /// General groundwater settings
    /// </summary>
    public class GroundwaterSettings : RFC.PropertyChangedRaiser, RFC.IXMLConvertible
    {
        #region Data fields
        /// <summary>
        /// Set only by the IStagedProject constructor; the other constructors leave it null, so
        /// StagedProject returns null for default-built and copied settings.
        /// </summary>
        private RFC.IStagedProject _stagedProject;

        // Shared
        private RFC.GWMethod method_;
        /// <summary>
        /// Writing this field or PoreFluidWeight_ directly skips the change notification that the
        /// matching property raises.
        /// </summary>
        public bool PWPMethodByStage_;
        public double PoreFluidWeight_;

        // Undrained
        private bool _isNegativePorePressureCutoff;
        /// <summary>
        /// The parameterless constructor leaves this field and PoreFluidWeight_ at zero, so they
        /// get real values only from restoreDefaults, fromXML or copyFrom.
        /// </summary>
        private double _negativePorePressureCutoff;

        // Populate as needed
        private bool is_auto_time_;
        #endregion

        #region Commonly overriden methods

        /// <summary>
        /// Compares the twelve settings that copyFrom copies, using exact equality on doubles, so
        /// values that differ only by conversion rounding compare unequal. The staged project is
        /// not compared, and other must not be null. This is an overload, not an override of
        /// object.Equals, so object.Equals calls and hash-based collections do not use it.
        /// </summary>
        public bool Equals(GroundwaterSettings other)
        {
            bool result = true;
            result &= Method.Equals(other.Method);
            result &= PWPMethodByStage.Equals(other.PWPMethodByStage);
            result &= Tolerance.Equals(other.Tolerance);
            result &= TimeSteps.Equals(other.TimeSteps);
            result &= is_auto_time.Equals(other.is_auto_time);
            result &= max_num_iterations.Equals(other.max_num_iterations);
            result &= fluid_bulk_modulus.Equals(other.fluid_bulk_modulus);
            result &= is_add_fluid_body_force.Equals(other.is_add_fluid_body_force);
            result &= is_scale_tolerance.Equals(other.is_scale_tolerance);
            result &= PoreFluidWeight.Equals(other.PoreFluidWeight);
            result &= IsNegativePorePressureCutoff.Equals(other.IsNegativePorePressureCutoff);
            result &= NegativePorePressureCutoff.Equals(other.NegativePorePressureCutoff);
            return result;
        }

        /// <summary>
        /// Convert the stored values to the specified Unit
        /// </summary>
        /// <param name="newUnit">Unit to convert to</param>
        public void ConvertToUnit(RFC.Units oldUnit, RFC.Units newUnit)
        {
            // Converts only the unit-dependent values, the same three that
            // restoreDefaults_unitDependentValues sets. Tolerance, counts and flags have no units
            // and stay as they are.
            this.PoreFluidWeight = RFC.Units.SpecialConversions(this.PoreFluidWeight, oldUnit, newUnit, RFC.Unit.UnitType.UnitWeight, 3);
            this.fluid_bulk_modulus = RFC.Units.SpecialConversions(this.fluid_bulk_modulus, oldUnit, newUnit, RFC.Unit.UnitType.Stress, 3);
            this.NegativePorePressureCutoff = RFC.Units.SpecialConversions(this.NegativePorePressureCutoff, oldUnit, newUnit, RFC.Unit.UnitType.Stress, 3);
        }

        /// <summary>
        /// Assigns every setting through its property, so properties that notify do so for each
        /// value that differs. The staged project and its event subscriptions are not copied.
        /// </summary>
        public virtual void copyFrom(GroundwaterSettings other)
        {
            this.Method = other.Method;
            this.PWPMethodByStage = other.PWPMethodByStage;
            this.Tolerance = other.Tolerance;
            this.TimeSteps = other.TimeSteps;
            this.is_auto_time = other.is_auto_time;
            this.max_num_iterations = other.max_num_iterations;
            this.fluid_bulk_modulus = other.fluid_bulk_modulus;
            this.is_add_fluid_body_force = other.is_add_fluid_body_force;
            this.is_scale_tolerance = other.is_scale_tolerance;
            this.PoreFluidWeight = other.PoreFluidWeight;
            this.IsNegativePorePressureCutoff = other.IsNegativePorePressureCutoff;
            this.NegativePorePressureCutoff = other.NegativePorePressureCutoff;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Sets defaults only for the settings that do not depend on units; pore fluid weight and
        /// the negative cutoff stay at zero until unit-aware defaults are applied.
        /// </summary>
        public GroundwaterSettings()
        {
            this.Method = RFC.GWMethod.Total;
            this.PWPMethodByStage = false;
            this.Tolerance = 0.000001;
            this.TimeSteps = 1;

            this.is_auto_time = true;
            this.max_num_iterations = 0x1F4;
            this.fluid_bulk_modulus = 2200000;
            this.is_add_fluid_body_force = true;
            this.is_scale_tolerance = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor for defaults, then subscribes to the project's
        /// stage events. Both handlers are empty, but the subscriptions make the project hold a
        /// reference to these settings.
        /// </summary>
        public GroundwaterSettings(RFC.IStagedProject project) : this()
        {
            this._stagedProject = project;
            this._stagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
            this._stagedProject.Stages.CollectionChanged += OnStagesChanged;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor; copyFrom assigns every setting, so no
        /// defaults are needed, but no staged project is attached.
        /// </summary>
        public GroundwaterSettings(GroundwaterSettings other)
        {
            this.copyFrom(other);
        }
        #endregion

        #region Methods and properties
        /// <summary>
        /// Each key is read with the current value passed alongside it. Keys must match the ones
        /// toXML writes character for character, so renaming a key on one side alone stops that
        /// value from round-tripping.
        /// </summary>
        public void fromXML(xe xGWSettings, RFC.XDocumentWithMetadata xDoc)
        {
            // The method is stored as its integer value, so renumbering GWMethod members would
            // change what saved files load as.
            this.Method = (RFC.GWMethod)xGWSettings.Item("GWMethod", (int)this.Method);
            this.PWPMethodByStage = xGWSettings.Item("PWPMethodByStage", this.PWPMethodByStage);
            this.Tolerance = xGWSettings.Item("Tolerance", this.Tolerance);
            this.TimeSteps = xGWSettings.Item("TimeSteps", this.TimeSteps);
            this.is_auto_time = xGWSettings.Item("is_auto_time", this.is_auto_time);
            this.max_num_iterations = xGWSettings.Item("max_num_iterations", this.max_num_iterations);
            this.fluid_bulk_modulus = xGWSettings.Item("fluid_bulk_modulus", this.fluid_bulk_modulus);
            this.is_add_fluid_body_force = xGWSettings.Item("is_add_fluid_body_force", this.is_add_fluid_body_force);
            this.is_scale_tolerance = xGWSettings.Item("is_scale_tolerance", this.is_scale_tolerance);
            this.PoreFluidWeight = xGWSettings.Item("PoreFluidWeight", this.PoreFluidWeight);
            this.IsNegativePorePressureCutoff = xGWSettings.Item("IsNegativePorePressureCuttoff", this.IsNegativePorePressureCutoff);
            this.NegativePorePressureCutoff = xGWSettings.Item("NegativePorePressureCuttoff", this.NegativePorePressureCutoff);
        }

        /// <summary>
        /// Writes the same twelve keys that fromXML reads into the caller's element and returns
        /// that same element.
        /// </summary>
        public xe toXML(xe xGWSettings, RFC.XDocumentWithMetadata xDoc)
        {
            xGWSettings.Item("GWMethod", (int)this.Method);
            xGWSettings.Item("PWPMethodByStage", this.PWPMethodByStage);
            xGWSettings.Item("Tolerance", this.Tolerance);
            xGWSettings.Item("TimeSteps", this.TimeSteps);
            xGWSettings.Item("is_auto_time", this.is_auto_time);
            xGWSettings.Item("max_num_iterations", this.max_num_iterations);
            xGWSettings.Item("fluid_bulk_modulus", this.fluid_bulk_modulus);
            xGWSettings.Item("is_add_fluid_body_force", this.is_add_fluid_body_force);
            xGWSettings.Item("is_scale_tolerance", this.is_scale_tolerance);
            xGWSettings.Item("PoreFluidWeight", this.PoreFluidWeight);
            xGWSettings.Item("IsNegativePorePressureCuttoff", this.IsNegativePorePressureCutoff);
            xGWSettings.Item("NegativePorePressureCuttoff", this.NegativePorePressureCutoff);
            return xGWSettings;
        }

        // Shared

        /// <summary>
        /// Staged project being modified
        /// </summary>
        public RFC.IStagedProject StagedProject { get { return this._stagedProject; } }

        /// <summary>
        /// Global PWP Method
        /// </summary>
        public RFC.GWMethod Method
        {
            get { return this.method_; }
            set
            {
                // Assigning the current method, as copyFrom and fromXML do for unchanged values,
                // sends no notification.
                if (value != this.method_)
                {
                    this.method_ = value;
                    RaisePropertyChanged("Method");
                }
            }
        }

        /// <summary>
        /// Define stage-by-stage or not
        /// </summary>
        public bool PWPMethodByStage
        {
            get { return this.PWPMethodByStage_; }
            set
            {
                if (value != this.PWPMethodByStage_)
                {
                    this.PWPMethodByStage_ = value;
                    RaisePropertyChanged("PWPMethodByStage");
                }
            }
        }

        /// <summary>
        /// Relative convergence tolerance
        /// </summary>
        public double Tolerance { get; set; }

        /// <summary>
        /// Number of steps in each substage
        /// </summary>
        public int TimeSteps { get; set; }

        /// <summary>
        /// Weight of the pore fluid
        /// </summary>
        public double PoreFluidWeight
        {
            get { return this.PoreFluidWeight_; }
            set
            {
                if (value == this.PoreFluidWeight_) return;
                this.PoreFluidWeight_ = value;
                this.RaisePropertyChanged("PoreFluidWeight");
            }
        }

        /// <summary>
        /// Max pore pressure allowed in negative pressures of undrained methods
        /// </summary>
        public bool IsNegativePorePressureCutoff
        {
            get
            {
                return this._isNegativePorePressureCutoff;
            }
            set
            {
                if(value != this._isNegativePorePressureCutoff)
                {
                    this._isNegativePorePressureCutoff = value;
                    RaisePropertyChanged("IsNegativePorePressureCutoff");
                }
            }
        }

        /// <summary>
        /// Bottom cutoff pressure of negative i.e., tensile stress. Negative stresses are always positive in RS3
        /// </summary>
        public double NegativePorePressureCutoff
        {
            get
            {
                return this._negativePorePressureCutoff;
            }
            set
            {
                if (value != this._negativePorePressureCutoff)
                {
                    this._negativePorePressureCutoff = value;
                    RaisePropertyChanged("NegativePorePressureCutoff");
                }
            }
        }


        /// <summary>
        /// Is the analysis transient.
        /// </summary>
        public bool isTransient()
        {
            return this.Method == RFC.GWMethod.Transient;
        }

        /// <summary>
        /// Is the analysis of the given method type Seepage or Transient.
        /// </summary>
        public static bool IsSeepageAnalysis(RFC.GWMethod method)
        {
            return method == RFC.GWMethod.Transient || method == RFC.GWMethod.SteadyState;
        }

        /// <summary>
        /// Is the analysis not seepage or transient.
        /// </summary>
        public static bool NonSeepageAnalysis(RFC.GWMethod method)
        {
            // Disabled counts as neither kind: only Total is non-seepage here, and only Transient
            // and SteadyState are seepage.
            return method == RFC.GWMethod.Total;
        }

        // Populate as needed

        /// <summary>
        /// Automatically sub-divides the size of the time step.
        /// </summary>
        public bool is_auto_time
        {
            get { return is_auto_time_; }
            set
            {
                if (value != is_auto_time_)
                {
                    is_auto_time_ = value;
                    RaisePropertyChanged("is_auto_time");
                }
            }
        }

        /// <summary>
        /// This property and the next three are plain auto-properties that raise no change
        /// notification when set.
        /// </summary>
        public int max_num_iterations { get; set; }

        public double fluid_bulk_modulus { get; set; }

        public bool is_add_fluid_body_force { get; set; }

        public bool is_scale_tolerance { get; set; }


        public bool is_hydraulics_definable
        {
            // True for every method except Disabled, Total included.
            get { return this.Method != RFC.GWMethod.Disabled; }
        }

        private void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        private void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Resets the solver and time-step settings and the unit-dependent values, but leaves
        /// Method and PWPMethodByStage as they are.
        /// </summary>
        public void restoreDefaults(RFC.Units units)
        {
            restoreDefaults_unitDependentValues(units);

            Tolerance = 0.001;
            TimeSteps = 1;

            is_auto_time = true;
            max_num_iterations = 0x1F4;
            is_scale_tolerance = true;
            is_add_fluid_body_force = true;
            // Writing the field directly skips the IsNegativePorePressureCutoff notification, so
            // PropertyChanged listeners are not told that the cutoff was switched off.
            _isNegativePorePressureCutoff = false;
        }

        /// <summary>
        /// Fixed base values pass through units so that the defaults match the active unit system.
        /// PoreFluidWeight goes through its notifying setter, while fluid_bulk_modulus and the
        /// cutoff field are written without any notification.
        /// </summary>
        public void restoreDefaults_unitDependentValues(RFC.Units units)
        {
            this.PoreFluidWeight = units.convert_unit_weight(0.00981, 5);
            this.fluid_bulk_modulus = units.convert_pressure(2200.0, 4);
            this._negativePorePressureCutoff = units.convert_pressure(0, 3);
        }

        #endregion //Methods
    }
}
