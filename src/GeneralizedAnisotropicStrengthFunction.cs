/*
 * Holds a strength function made of anisotropic data points tied to a base material, and moves it
 * to and from XML. Every constructor goes through restoreDefault, which creates the point
 * collection and the allowed-entry list, sets the DIP_DIPDIR definition and adds a single default
 * point. copyProperties and the copy constructor make deep copies of the points, fromXML rebuilds
 * the point collection from child elements, and toXML writes the same item names back. Property
 * setters raise change notifications by name so bound views refresh.
 */
using RFC;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace RS3
{
    public class GeneralizedAnisotropicStrengthFunction : FunctionData, IXMLConvertible, IImportableProperty
    {
        /// <summary>
        /// Each default-built function gets a fresh GUID string as its UUID before the defaults are
        /// applied.
        /// </summary>
        public GeneralizedAnisotropicStrengthFunction() : this(Guid.NewGuid().ToString()) { }

        string _baseMaterialID = "";
        string _baseMaterialName = "";
        /// <summary>
        /// restoreDefault must run here because the point collection and the allowed-entry list are
        /// only created there, and AllowedEntries and copyProperties use them without null checks.
        /// </summary>
        public GeneralizedAnisotropicStrengthFunction(string UID)
        {
            UUID = UID;
            this.restoreDefault();
        }
        /// <summary>
        /// Chaining to this() first creates a new GUID and a default point. copyProperties then
        /// overwrites the UUID with the source's and replaces the default point with copies, so the
        /// copy shares the original's UUID but owns its own point objects.
        /// </summary>
        public GeneralizedAnisotropicStrengthFunction(GeneralizedAnisotropicStrengthFunction other) : this()
        {
            this.copyProperties((FunctionData)other);
        }

        public string BaseMaterialID
        {
            get { return _baseMaterialID; }
            set
            {
                // Notification fires only on an actual change, so assigning the current value
                // again raises nothing; the same pattern is used for BaseMaterialName and
                // anisotropyDefinition.
                if (_baseMaterialID != value)
                {
                    _baseMaterialID = value;
                    RaisePropertyChanged("BaseMaterialID");
                }
            }
        }
        public string BaseMaterialName
        {
            get { return _baseMaterialName; }
            set
            {
                if (_baseMaterialName != value)
                {
                    _baseMaterialName = value;
                    RaisePropertyChanged("BaseMaterialName");
                }
            }
        }

        private eAnisotropyDefinition _anisotropyDefinition;
        public eAnisotropyDefinition anisotropyDefinition
        {
            get { return _anisotropyDefinition; }
            set { if (_anisotropyDefinition != value) { _anisotropyDefinition = value; RaisePropertyChanged("anisotropyDefinition"); } }
        }

        DelayedObservableCollection<GeneralizedAnisotropicPoint> _dataPoints;
        public DelayedObservableCollection<GeneralizedAnisotropicPoint> DataPoints
        {
            get { return _dataPoints; }
            // Unlike the other setters, this one raises DataPoints on every assignment, even when
            // the same collection is assigned again.
            set { _dataPoints = value; RaisePropertyChanged("DataPoints"); }
        }

        List<string> _allowedEntries;
        public List<string> AllowedEntries
        {
            // The shared list is cleared and refilled on every read, so a caller holding an
            // earlier result sees its contents change. With DIP_DIPDIR the list holds the display
            // names of Dip, DipDir, A1 and B1 in that order; any other definition gives only A1
            // and B1.
            get
            {
                var tmp = new GeneralizedAnisotropicPoint();
                _allowedEntries.Clear();
                if (this.anisotropyDefinition == eAnisotropyDefinition.DIP_DIPDIR)
                {
                    _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), nameof(GeneralizedAnisotropicPoint.Dip));
                    _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), nameof(GeneralizedAnisotropicPoint.DipDir));
                }
                _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), nameof(GeneralizedAnisotropicPoint.A1));
                _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), nameof(GeneralizedAnisotropicPoint.B1));
                return _allowedEntries;
            }
            set { _allowedEntries = value; }
        }

        public string DisplayNameOfType { get { return "Generalized Anisotropic Function"; } }

        public override FunctionData clone()
        {
            return new GeneralizedAnisotropicStrengthFunction(this);
        }

        public override void copyProperties(FunctionData to_copy)
        {
            // A null argument, or a FunctionData of another type, yields null here, and the method
            // then leaves this object unchanged.
            var tmp = to_copy as GeneralizedAnisotropicStrengthFunction;
            if (tmp != null)
            {
                this.UUID = tmp.UUID;
                this.Name = tmp.Name;
                this.BaseMaterialID = tmp.BaseMaterialID;
                this.BaseMaterialName = tmp.BaseMaterialName;
                this.anisotropyDefinition = tmp.anisotropyDefinition;
                // Copies of the points are added to the existing collection instead of replacing
                // it, so bindings held on DataPoints stay valid.
                DataPoints.ClearAndAddRange(tmp.DataPoints.Select(p => new GeneralizedAnisotropicPoint { Dip = p.Dip, DipDir = p.DipDir, A1 = p.A1, B1 = p.B1, A2 = p.A2, B2 = p.B2, SurfaceID = p.SurfaceID, MaterialID = p.MaterialID }));
            }
        }

        public void restoreDefault()
        {
            // Backing fields are set directly, so no change notifications are raised, and a view
            // bound to the previous collection keeps the old instance.
            _dataPoints = new DelayedObservableCollection<GeneralizedAnisotropicPoint>();
            _anisotropyDefinition = eAnisotropyDefinition.DIP_DIPDIR;
            DataPoints.Add(new GeneralizedAnisotropicPoint());
            _allowedEntries = new List<string>();
        }

        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A missing UUID becomes a new GUID, while missing Name and base-material items fall
            // back to the current values.
            UUID = xFunctionDefinitions.Item("UUID", Guid.NewGuid().ToString());
            Name = xFunctionDefinitions.Item("Name", Name);
            this.BaseMaterialID = xFunctionDefinitions.Item("BaseMaterialID", this.BaseMaterialID);
            this.BaseMaterialName = xFunctionDefinitions.Item("BaseMaterialName", this.BaseMaterialName);
            // Points are replaced, not merged: the new collection starts empty and receives one
            // point per child element of the DataPoints group, in document order.
            this._dataPoints = new DelayedObservableCollection<GeneralizedAnisotropicPoint>();
            int dataPointsCount = xFunctionDefinitions.Item("DataPointsCount", 0);
            int count = 0;
            XObjectElement dataPointsGroup = xFunctionDefinitions.ObjectElement("DataPoints");
            // The group is read only when the lookup returns an element other than the function
            // element itself.
            if (dataPointsGroup != null && !dataPointsGroup.Equals(xFunctionDefinitions))
            {
                foreach (var xDataPoint in dataPointsGroup.ObjectElements())
                {
                    var point = new GeneralizedAnisotropicPoint();
                    point.fromXML(xDataPoint, xDoc);
                    this.DataPoints.Add(point);
                    ++count;
                }
            }
            // The current definition's file label serves as the default, so a file without this
            // item keeps the definition already set; the label is then mapped back to the enum
            // value.
            var defstring = xFunctionDefinitions.Item("anisotropyDefinition", _anisotropyDefinition.GetEnumFileLabel());
            this._anisotropyDefinition = (eAnisotropyDefinition)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eAnisotropyDefinition), defstring);
        }

        public XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item(nameof(UUID), UUID);
            xFunctionDefinitions.Item(nameof(Name), Name);
            xFunctionDefinitions.Item(nameof(BaseMaterialID), this.BaseMaterialID);
            xFunctionDefinitions.Item(nameof(BaseMaterialName), this.BaseMaterialName);
            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(int), this.DataPoints.Count));
            XObjectElement dataPointsGroup = new XObjectElement("DataPoints", typeof(ObservableCollection<GeneralizedAnisotropicPoint>));
            foreach (var dataPoint in DataPoints)
            {
                // Each point serializes itself into its own one_data_point element, and fromXML
                // later hands each child back to GeneralizedAnisotropicPoint.fromXML whatever its
                // name.
                dataPointsGroup.Add(dataPoint.toXML(new XObjectElement("one_data_point", dataPoint.GetType()), xDoc));
            }
            xFunctionDefinitions.Add(dataPointsGroup);
            xFunctionDefinitions.Item(nameof(anisotropyDefinition), _anisotropyDefinition.GetEnumFileLabel());
            return xFunctionDefinitions;
        }

        /// <summary>
        /// Conversion is delegated to each point in turn.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (var point in _dataPoints)
            {
                point.ConvertToUnit(oldUnit, newUnit);
            }
        }
    }


}
