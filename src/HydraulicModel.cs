/*
 * Each hydraulic model keeps its values in one dictionary keyed by parameter name. A subclass
 * constructor passes its Parameter list, which seeds the dictionary with the raw base defaults and
 * fixes the set and order of names. Typed properties and the AtStage methods all read and write
 * through Get, Set and GetAtStage. restoreDefaults and ConvertToUnit rewrite every value through
 * Units.SpecialConversions. toXML, fromXML and buildTree walk the same list, and subclasses handle
 * their extra settings before calling the base.
 */
using System.Collections.Generic;
using System.Linq;
using RFC;

namespace RS3
{
    /// <summary>
    /// A hydraulic (soil-water characteristic) model of a material: how conductivity and water content
    /// follow suction. Each model is a set of named values, given in the base units of
    /// <see cref="Units"/> for its defaults.
    /// </summary>
    public abstract class HydraulicModel : PropertyChangedRaiser, IRFCProperty, IXMLConvertible
    {
        /// <summary>
        /// The built-in models' positions in <see cref="HydraulicData.Models"/> (the order of its
        /// initialize) and so their <see cref="HydraulicData.ModelType"/>; user-defined models come
        /// from USER_SN on.
        /// </summary>
        public const int BROOKS_COREY = 0;
        public const int FREDLUND = 1;
        public const int GARDNER = 2;
        public const int SIMPLE = 3;
        public const int VAN_GENUCHTEN = 4;
        public const int USER_SN = 5;

        /// <summary>
        /// One value of a model: its name (also its property's name), default in base units and kind.
        /// </summary>
        protected class Parameter
        {
            /// <summary>
            /// The one key for this value everywhere: the dictionary, the XML item, the
            /// property-changed name, the stage factor lookup and the tree node, which binds to the
            /// property of the same name.
            /// </summary>
            public string Name;
            public double BaseDefault;
            /// <summary>
            /// Selects how SpecialConversions treats the value; it stays none when the constructor
            /// is not given a type.
            /// </summary>
            public Unit.UnitType Type;

            public Parameter(string name, double baseDefault, Unit.UnitType type = Unit.UnitType.none)
            {
                Name = name;
                BaseDefault = baseDefault;
                Type = type;
            }
        }

        /// <summary>
        /// The unit system in which every BaseDefault is written, so a pressure default of 0.01 is
        /// read as a METRIC_MPA pressure and converted from here by restoreDefaults.
        /// </summary>
        private static readonly Units BaseUnits = new Units(Units.UnitSystem.METRIC_MPA);

        /// <summary>
        /// Fixed at construction and never changed afterwards; it decides which names exist in
        /// _values and the order of XML items and tree nodes.
        /// </summary>
        private readonly Parameter[] _parameters;
        /// <summary>
        /// Replaced rather than edited by copyFrom and clone, so a copy never shares its dictionary
        /// with the model it came from.
        /// </summary>
        private Dictionary<string, double> _values = new Dictionary<string, double>();
        private bool _useAirEntryPressure;
        protected MaterialData _material;

        /// <summary>
        /// Values start as the unconverted base defaults; they only match a project's units after
        /// restoreDefaults or ConvertToUnit is called.
        /// </summary>
        protected HydraulicModel(MaterialData m, params Parameter[] parameters)
        {
            _material = m;
            _parameters = parameters;
            foreach (Parameter p in parameters)
                _values[p.Name] = p.BaseDefault;
        }

        /// <summary>
        /// Custom models are given by tables and scale the permeability tensor instead of giving it.
        /// </summary>
        public virtual bool IsCustom => false;

        public bool UseAirEntryPressure
        {
            get { return _useAirEntryPressure; }
            set
            {
                // Raises the notification only on a real change, so setting the same value again
                // is silent.
                if (_useAirEntryPressure != value)
                {
                    _useAirEntryPressure = value;
                    RaisePropertyChanged("UseAirEntryPressure");
                }
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so a name that is not among this model's parameters throws
        /// KeyNotFoundException.
        /// </summary>
        protected double Get(string name)
        {
            return _values[name];
        }

        /// <summary>
        /// The value times the material's stage factor of that name when the material's hydraulic
        /// stage factors apply at the stage; otherwise the value.
        /// </summary>
        protected double GetAtStage(string name, Stage s)
        {
            // Any failing check returns the plain value: no stage, no material (as for a custom
            // model), stage factors turned off, or a stage the factors do not know. Otherwise the
            // factor of the same parameter name scales the value, e.g. 0.5 with a factor of 2
            // gives 1.0.
            if (s == null || _material == null || !_material.UseGWStageFactors || !_material.StageFactors.ProjectContainsStage(s))
                return _values[name];
            return _values[name] * _material.StageFactors[s][name];
        }

        protected void Set(string name, double value)
        {
            // Reading the old value first makes an unknown name throw before anything is stored.
            double old = _values[name];
            // Exact comparison, so only a value that actually differs is stored and reported with
            // its old and new values.
            if (old != value)
            {
                _values[name] = value;
                RaisePropertyChanged(name, old, value);
            }
        }

        /// <summary>
        /// Converts each base default into the given units, passing 6 to SpecialConversions, and
        /// clears the air-entry flag without any change notification. Subclass settings such as
        /// SoilType or UseCustomM are left as they are.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            foreach (Parameter p in _parameters)
                _values[p.Name] = Units.SpecialConversions(p.BaseDefault, BaseUnits, units, p.Type, 6);
            _useAirEntryPressure = false;
        }

        /// <summary>
        /// The values must currently be in oldUnit, because each call converts them again. The
        /// air-entry flag is not a unit value and is left unchanged.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (Parameter p in _parameters)
                _values[p.Name] = Units.SpecialConversions(_values[p.Name], oldUnit, newUnit, p.Type, 6);
        }

        /// <summary>
        /// Takes a copy of other's whole dictionary, so other should be the same kind of model for
        /// this model's names to be found afterwards. Subclass settings are not copied and no
        /// change is raised.
        /// </summary>
        public void copyFrom(HydraulicModel other)
        {
            _values = new Dictionary<string, double>(other._values);
            _useAirEntryPressure = other._useAirEntryPressure;
        }

        public HydraulicModel clone()
        {
            // MemberwiseClone is shallow: the copy shares _parameters, _material and any reference
            // properties of a subclass, such as the custom tables.
            HydraulicModel copy = (HydraulicModel)MemberwiseClone();
            // A dictionary of its own, so Set on the copy leaves the original unchanged.
            copy._values = new Dictionary<string, double>(_values);
            return copy;
        }

        public virtual XObjectElement toXML(XObjectElement xModel, XDocumentWithMetadata xDoc)
        {
            // One item per parameter, named after it, in constructor order.
            foreach (Parameter p in _parameters)
                xModel.Item(p.Name, _values[p.Name]);
            xModel.Item("UseAirEntryPressure", _useAirEntryPressure);
            return xModel;
        }

        public virtual void fromXML(XObjectElement xModel, XDocumentWithMetadata xDoc)
        {
            // Passes the current value as the fallback, so a parameter missing from the element
            // keeps what the model already holds.
            foreach (Parameter p in _parameters)
                _values[p.Name] = xModel.Item(p.Name, _values[p.Name]);
            _useAirEntryPressure = xModel.Item("UseAirEntryPressure", _useAirEntryPressure);
        }

        /// <summary>
        /// The model's values; the air entry pressure only once it is used.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            // Every parameter except the air entry pressure becomes a root node, in constructor
            // order.
            foreach (Parameter p in _parameters.Where(p => p.Name != "AirEntryPressure"))
                tree.AddNodeToRoot(p.Name);
            // Only models that declare an air entry pressure get the toggle node.
            if (_parameters.Any(p => p.Name == "AirEntryPressure"))
            {
                int airEntry = tree.AddNodeToRoot("UseAirEntryPressure");
                // The child node is added only if the flag is on when the tree is built, so a tree
                // built earlier does not show a later change of the flag.
                if (UseAirEntryPressure)
                    tree.AddNodeAsChild(airEntry, "AirEntryPressure");
            }
            return tree;
        }
    }

    public class BrooksCoreyModel : HydraulicModel
    {
        /// <summary>
        /// PoreSizeIndex has no unit type, so unit conversion is not asked to treat it as a
        /// pressure; the two pressures are.
        /// </summary>
        public BrooksCoreyModel(MaterialData m) : base(m,
            new Parameter("PoreSizeIndex", 0.5),
            new Parameter("BubblingPressure", 0.01, Unit.UnitType.pressure),
            new Parameter("AirEntryPressure", 0, Unit.UnitType.pressure))
        { }

        [DisplayProperty("Pore Size Index", "PoreSizeIndex")]
        public double PoreSizeIndex { get { return Get("PoreSizeIndex"); } set { Set("PoreSizeIndex", value); } }

        [DisplayProperty("Bubbling Pressure", "[0,inf)", Unit.UnitType.pressure, "BubblingPressure")]
        public double BubblingPressure { get { return Get("BubblingPressure"); } set { Set("BubblingPressure", value); } }

        [DisplayProperty("Air Entry Pressure", "[0,inf)", Unit.UnitType.pressure, "AirEntryPressure")]
        public double AirEntryPressure { get { return Get("AirEntryPressure"); } set { Set("AirEntryPressure", value); } }

        public double PoreSizeIndexAtStage(Stage s)
        {
            return GetAtStage("PoreSizeIndex", s);
        }

        public double BubblingPressureAtStage(Stage s)
        {
            return GetAtStage("BubblingPressure", s);
        }

        public double AirEntryPressureAtStage(Stage s)
        {
            return GetAtStage("AirEntryPressure", s);
        }
    }

    public class FredlundXingModel : HydraulicModel
    {
        /// <summary>
        /// The a value is a pressure, while n and m are given without a unit type.
        /// </summary>
        public FredlundXingModel(MaterialData m) : base(m,
            new Parameter("FredXingA", 0.01, Unit.UnitType.pressure),
            new Parameter("FredXingB", 2),
            new Parameter("FredXingC", 1),
            new Parameter("AirEntryPressure", 0, Unit.UnitType.pressure))
        { }

        [DisplayProperty("a", "(0,inf)", Unit.UnitType.pressure, "FredXingA")]
        public double FredXingA { get { return Get("FredXingA"); } set { Set("FredXingA", value); } }

        [DisplayProperty("n", "FredXingB")]
        public double FredXingB { get { return Get("FredXingB"); } set { Set("FredXingB", value); } }

        [DisplayProperty("m", "FredXingC")]
        public double FredXingC { get { return Get("FredXingC"); } set { Set("FredXingC", value); } }

        [DisplayProperty("Air Entry Pressure", "[0,inf)", Unit.UnitType.pressure, "AirEntryPressure")]
        public double AirEntryPressure { get { return Get("AirEntryPressure"); } set { Set("AirEntryPressure", value); } }

        public double FredXingAAtStage(Stage s)
        {
            return GetAtStage("FredXingA", s);
        }

        public double FredXingBAtStage(Stage s)
        {
            return GetAtStage("FredXingB", s);
        }

        public double FredXingCAtStage(Stage s)
        {
            return GetAtStage("FredXingC", s);
        }

        public double AirEntryPressureAtStage(Stage s)
        {
            return GetAtStage("AirEntryPressure", s);
        }
    }

    public class GardnerModel : HydraulicModel
    {
        /// <summary>
        /// GardnerA is a one-over-length value, so its conversion differs from the pressure of the
        /// air entry.
        /// </summary>
        public GardnerModel(MaterialData m) : base(m,
            new Parameter("GardnerA", 0.1, Unit.UnitType.pONE_OVER_LENGTH),
            new Parameter("GardnerN", 2),
            new Parameter("AirEntryPressure", 0, Unit.UnitType.pressure))
        { }

        [DisplayProperty("a", "(0,inf)", Unit.UnitType.pONE_OVER_LENGTH, "GardnerA")]
        public double GardnerA { get { return Get("GardnerA"); } set { Set("GardnerA", value); } }

        [DisplayProperty("n", "GardnerN")]
        public double GardnerN { get { return Get("GardnerN"); } set { Set("GardnerN", value); } }

        [DisplayProperty("Air Entry Pressure", "[0,inf)", Unit.UnitType.pressure, "AirEntryPressure")]
        public double AirEntryPressure { get { return Get("AirEntryPressure"); } set { Set("AirEntryPressure", value); } }

        public double GardnerAAtStage(Stage s)
        {
            return GetAtStage("GardnerA", s);
        }

        public double GardnerNAtStage(Stage s)
        {
            return GetAtStage("GardnerN", s);
        }

        public double AirEntryPressureAtStage(Stage s)
        {
            return GetAtStage("AirEntryPressure", s);
        }
    }

    /// <summary>
    /// Conductivity and water content do not change with suction.
    /// </summary>
    public class SimpleHydraulicModel : HydraulicModel
    {
        /// <summary>
        /// With only the air entry pressure declared, buildTree gives this model the toggle node
        /// and nothing else.
        /// </summary>
        public SimpleHydraulicModel(MaterialData m) : base(m,
            new Parameter("AirEntryPressure", 0, Unit.UnitType.pressure))
        { }

        [DisplayProperty("Air Entry Pressure", "[0,inf)", Unit.UnitType.pressure, "AirEntryPressure")]
        public double AirEntryPressure { get { return Get("AirEntryPressure"); } set { Set("AirEntryPressure", value); } }

        /// <summary>
        /// The kind of soil whose characteristic curve the model takes.
        /// </summary>
        public SimpleSoilType SoilType { get; set; }

        public override XObjectElement toXML(XObjectElement xModel, XDocumentWithMetadata xDoc)
        {
            // SoilType is written before the base values, and fromXML reads it with the current
            // value as the fallback.
            xModel.Item("SoilType", SoilType);
            return base.toXML(xModel, xDoc);
        }

        public override void fromXML(XObjectElement xModel, XDocumentWithMetadata xDoc)
        {
            SoilType = xModel.Item("SoilType", SoilType);
            base.fromXML(xModel, xDoc);
        }
    }

    /// <summary>
    /// The soil kinds of the simple hydraulic model, by their names in files.
    /// </summary>
    public enum SimpleSoilType
    {
        [System.ComponentModel.Description("Sand")]
        SAND,
        [System.ComponentModel.Description("Silt")]
        SILT,
        [System.ComponentModel.Description("Clay")]
        CLAY,
    }

    public class VanGenuchtenModel : HydraulicModel
    {
        /// <summary>
        /// VanGnuAlpha is one-over-length; n and m have no unit type.
        /// </summary>
        public VanGenuchtenModel(MaterialData m) : base(m,
            new Parameter("VanGnuAlpha", 0.1, Unit.UnitType.pONE_OVER_LENGTH),
            new Parameter("VanGnuN", 2),
            new Parameter("VanGnuM", 0.5),
            new Parameter("AirEntryPressure", 0, Unit.UnitType.pressure))
        { }

        [DisplayProperty("alpha", "(0,inf)", Unit.UnitType.pONE_OVER_LENGTH, "VanGnuAlpha")]
        public double VanGnuAlpha { get { return Get("VanGnuAlpha"); } set { Set("VanGnuAlpha", value); } }

        [DisplayProperty("n", "VanGnuN")]
        public double VanGnuN { get { return Get("VanGnuN"); } set { Set("VanGnuN", value); } }

        [DisplayProperty("m", "VanGnuM")]
        public double VanGnuM { get { return Get("VanGnuM"); } set { Set("VanGnuM", value); } }

        /// <summary>
        /// Whether m is the user's own value rather than calculated from n.
        /// </summary>
        public bool UseCustomM { get; set; }

        public override XObjectElement toXML(XObjectElement xModel, XDocumentWithMetadata xDoc)
        {
            // Like SoilType in the simple model, the flag goes first and falls back to the current
            // value when read.
            xModel.Item("UseCustomM", UseCustomM);
            return base.toXML(xModel, xDoc);
        }

        public override void fromXML(XObjectElement xModel, XDocumentWithMetadata xDoc)
        {
            UseCustomM = xModel.Item("UseCustomM", UseCustomM);
            base.fromXML(xModel, xDoc);
        }

        [DisplayProperty("Air Entry Pressure", "[0,inf)", Unit.UnitType.pressure, "AirEntryPressure")]
        public double AirEntryPressure { get { return Get("AirEntryPressure"); } set { Set("AirEntryPressure", value); } }

        public double VanGnuAlphaAtStage(Stage s)
        {
            return GetAtStage("VanGnuAlpha", s);
        }

        public double VanGnuNAtStage(Stage s)
        {
            return GetAtStage("VanGnuN", s);
        }

        public double VanGnuMAtStage(Stage s)
        {
            return GetAtStage("VanGnuM", s);
        }

        public double AirEntryPressureAtStage(Stage s)
        {
            return GetAtStage("AirEntryPressure", s);
        }
    }

    /// <summary>
    /// A model the user defines by name, whose tensor is scaled by its own tables.
    /// </summary>
    public class CustomHydraulicModel : HydraulicModel
    {
        /// <summary>
        /// Passing no material means GetAtStage always returns the plain value, whatever the stage.
        /// </summary>
        public CustomHydraulicModel(string name) : base(null,
            new Parameter("AirEntryPressure", 0, Unit.UnitType.pressure))
        {
            Name = name;
        }

        public string Name { get; set; }

        [DisplayProperty("Air Entry Pressure", "[0,inf)", Unit.UnitType.pressure, "AirEntryPressure")]
        public double AirEntryPressure { get { return Get("AirEntryPressure"); } set { Set("AirEntryPressure", value); } }

        public double AirEntryPressureAtStage(Stage s)
        {
            return GetAtStage("AirEntryPressure", s);
        }

        /// <summary>
        /// The permeability against matric suction, from low to high suction.
        /// </summary>
        public List<CustomPermeabilityPoint> PermeabilityPoints { get; set; } = new List<CustomPermeabilityPoint>();

        /// <summary>
        /// The volumetric water content against matric suction, from low to high suction.
        /// </summary>
        public List<CustomWaterContentPoint> WaterContentPoints { get; set; } = new List<CustomWaterContentPoint>();

        /// <summary>
        /// Lets callers treat this model as table-driven without checking its type.
        /// </summary>
        public override bool IsCustom => true;

        public override XObjectElement toXML(XObjectElement xModel, XDocumentWithMetadata xDoc)
        {
            // The name is written ahead of the shared values and read back with the current name
            // as the fallback.
            xModel.Item("Name", Name);
            return base.toXML(xModel, xDoc);
        }

        public override void fromXML(XObjectElement xModel, XDocumentWithMetadata xDoc)
        {
            Name = xModel.Item("Name", Name);
            base.fromXML(xModel, xDoc);
        }
    }

    /// <summary>
    /// A row of a custom model's permeability table.
    /// </summary>
    public class CustomPermeabilityPoint
    {
        public double MatricSuction { get; set; }

        public double Permeability { get; set; }
    }

    /// <summary>
    /// A row of a custom model's water content table.
    /// </summary>
    public class CustomWaterContentPoint
    {
        public double MatricSuction { get; set; }

        public double WaterContent { get; set; }
    }
}
