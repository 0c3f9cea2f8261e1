using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// One value of a property model: its name (also the name of the property that shows it), its
    /// default in the metric MPa base units and the kind of quantity it is.
    /// </summary>
    public class ModelParameter
    {
        public string Name;
        public double BaseDefault;
        public Unit.UnitType Type;

        public ModelParameter(string name, double baseDefault, Unit.UnitType type = Unit.UnitType.none)
        {
            Name = name;
            BaseDefault = baseDefault;
            Type = type;
        }
    }

    /// <summary>
    /// The named values of a property model (a strength, a stiffness, a liner layer, ...): each
    /// starts at its default, converts with the project's units and is saved under its name.
    /// </summary>
    public class ModelValues
    {
        private static readonly Units BaseUnits = new Units(Units.UnitSystem.METRIC_MPA);

        private readonly ModelParameter[] _parameters;
        private Dictionary<string, double> _values = new Dictionary<string, double>();

        public ModelValues(params ModelParameter[] parameters)
        {
            _parameters = parameters;
            foreach (ModelParameter p in parameters)
                _values[p.Name] = p.BaseDefault;
        }

        /// <summary>
        /// The model's values in the order they were declared.
        /// </summary>
        public IReadOnlyList<ModelParameter> Parameters => _parameters;

        public double this[string name]
        {
            get { return _values[name]; }
            set { _values[name] = value; }
        }

        /// <summary>
        /// Every value back to its default, converted from the base units into the given ones.
        /// </summary>
        public void RestoreDefaults(Units units)
        {
            foreach (ModelParameter p in _parameters)
                _values[p.Name] = Units.SpecialConversions(p.BaseDefault, BaseUnits, units, p.Type, 6);
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (ModelParameter p in _parameters)
                _values[p.Name] = Units.SpecialConversions(_values[p.Name], oldUnit, newUnit, p.Type);
        }

        /// <summary>
        /// Takes over the other set's values (both sets are of the same model).
        /// </summary>
        public void CopyFrom(ModelValues other)
        {
            _values = new Dictionary<string, double>(other._values);
        }

        public XObjectElement toXML(XObjectElement x)
        {
            foreach (ModelParameter p in _parameters)
                x.Item(p.Name, _values[p.Name]);
            return x;
        }

        public void fromXML(XObjectElement x)
        {
            foreach (ModelParameter p in _parameters)
                _values[p.Name] = x.Item(p.Name, _values[p.Name]);
        }
    }

    /// <summary>
    /// The multipliers of a property's values at one stage, by the value's name; each is 1 until
    /// the user sets it.
    /// </summary>
    public class NamedStageFactors : IXMLConvertible
    {
        private readonly Dictionary<string, double> _factors = new Dictionary<string, double>();

        public double this[string name]
        {
            get { return _factors.TryGetValue(name, out double f) ? f : 1; }
            set { _factors[name] = value; }
        }

        /// <summary>
        /// A copy with the same factors.
        /// </summary>
        public T CopyTo<T>(T copy) where T : NamedStageFactors
        {
            foreach (var kv in _factors)
                copy._factors[kv.Key] = kv.Value;
            return copy;
        }

        /// <summary>
        /// Writes the members of the factors' own class, then each factor set by name.
        /// </summary>
        public XObjectElement toXML(XObjectElement xFactors, XDocumentWithMetadata xDoc)
        {
            XMLValues.WriteMembers(this, xFactors, xDoc);
            var xNamed = new XObjectElement("NamedFactors", typeof(Dictionary<string, double>));
            foreach (var kv in _factors)
            {
                var xFactor = new XObjectElement("Factor", typeof(double));
                xFactor.Item("Name", kv.Key);
                xFactor.Item("Value", kv.Value);
                xNamed.Add(xFactor);
            }
            xFactors.Add(xNamed);
            return xFactors;
        }

        /// <summary>
        /// Reads what <see cref="toXML"/> wrote.
        /// </summary>
        public void fromXML(XObjectElement xFactors, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xFactors, xDoc, null);
            XObjectElement xNamed = xFactors.ObjectElement("NamedFactors");
            if (xNamed == null)
                return;
            foreach (XObjectElement xFactor in xNamed.ObjectElements())
                _factors[xFactor.Item("Name", "")] = xFactor.Item("Value", 1.0);
        }
    }
}
