/*
 * Holds one material's groundwater inputs: the phreatic condition, user-defined pore-pressure
 * conditions, a list of unsaturated flow models with one selected by index, permeability, water
 * contents, mv, anisotropy ratios and directions, and drained/porosity settings. Property setters
 * raise change notifications with old and new values for the property grid, and buildTree decides
 * which of these properties are shown for the project's groundwater and analysis methods. The
 * *AtStage methods scale base values by the owning material's stage factors, and
 * getPermeabilityTensorAtStage builds a 3D permeability tensor from them. toXML and fromXML write
 * and read the same element names, matching lists by position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using System.Linq;
using RFC;
using devDept.Geometry;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Xml.Linq;

namespace RS3
{
    /// <summary>
    /// Defines the main hydraulic parameters
    /// </summary>
    public class HydraulicData : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        /// <summary>
        /// Owning material; it is handed to each built-in model in initialize and read by IsStaged
        /// for stage factors.
        /// </summary>
        private MaterialData _material;
        private PhreaticCondition _phreatic;
        /// <summary>
        /// Read and written by position in fromXML and toXML; the UserDefinedPWP setter replaces
        /// the list without a change notification.
        /// </summary>
        private List<PhreaticCondition> _userDefinedPWP = new List<PhreaticCondition>();
        /// <summary>
        /// Index into _models that selects the active model returned by Model; after initialize, 3
        /// is SimpleHydraulicModel.
        /// </summary>
        private int _modelType;
        /// <summary>
        /// The first five entries are the built-in models in the fixed order set by initialize;
        /// fromXML appends custom models after them.
        /// </summary>
        private ObservableCollection<HydraulicModel> _models = new ObservableCollection<HydraulicModel>();

        private HydraulicMethodType _methodType;
        private double _permeability;
        private double _wcSat;
        private double _wcRes;
        private double _mv;
        private double _k2k1Ratio;
        /// <summary>
        /// Stored value only; while MethodType is TRANSVERSELY_ISOTROPIC the K3K1Ratio getter
        /// returns _k2k1Ratio instead.
        /// </summary>
        private double _k3k1Ratio;

        /// <summary>
        /// Principal direction of K1, used by both anisotropic tensor cases.
        /// </summary>
        private LinearDirection _k1Orientation = new LinearDirection();
        /// <summary>
        /// Second principal direction, used only by the orthotropic tensor case.
        /// </summary>
        private LinearDirection _k2Orientation = new LinearDirection();

        //stuff added for rs3
        private MaterialData.MaterialBehaviorTypes _materialBehaviorType;
        /// <summary>
        /// Chooses whether buildTree shows Porosity or VoidRatio; both values are always stored and
        /// serialized.
        /// </summary>
        private MaterialData.UnitWeightPorosity _isPorosity;
        private double _porosity;
        private double _voidRatio;

        /// <summary>
        /// The numeric fields keep their zero defaults here; restoreDefaults is what fills in
        /// working values, and _modelType starts at 0, the Brooks-Corey model.
        /// </summary>
        public HydraulicData(MaterialData m)
        {
            // This must come before initialize, which passes _material to every model constructor;
            // reversed, the models would get null.
            _material = m;//very important to set reference to the material
            initialize();

            _phreatic = new PhreaticCondition();
            apply_initial_water = false;
        }
        /// <summary>
        /// Most values go through property setters, so change notifications fire, while the four
        /// porosity-related fields are assigned directly and raise none. Phreatic and
        /// UserDefinedPWP are assigned from the other object's properties rather than built anew.
        /// </summary>
        public void copyFrom(HydraulicData other)
        {
            this._material = other._material;
            this._phreatic = other.Phreatic;
            this._userDefinedPWP = other.UserDefinedPWP;
            this.ModelType = other.ModelType;
            // Models are matched by index: existing entries copy in place, and models past this
            // list's end are cloned and appended. Entries beyond the other object's count are left
            // untouched.
            for (int i = 0; i < other.Models.Count(); i++)
            {
                if (i < _models.Count())
                {
                    this._models[i].copyFrom(other._models[i]);
                }
                else
                {
                    this._models.Add(other._models[i].clone());
                }
            }
            this.MethodType = other.MethodType;
            this.Permeability = other.Permeability;
            this.WCSat = other.WCSat;
            this.WCRes = other.WCRes;
            this.MV = other.MV;
            this.K2K1Ratio = other.K2K1Ratio;
            // Reads the raw field, not the K3K1Ratio getter, so a transversely isotropic source
            // still passes on its own stored k3/k1 value.
            this.K3K1Ratio = other._k3k1Ratio;
            this.K1Orientation.copyFrom(other.K1Orientation);
            this.K2Orientation.copyFrom(other.K2Orientation);
            this.apply_initial_water = other.apply_initial_water;

            this._materialBehaviorType = other.MaterialBehaviorType;
            this._porosity = other._porosity;
            this._isPorosity = other._isPorosity;
            this._voidRatio = other._voidRatio;
        }

        /// <summary>
        /// The order of the adds defines the meaning of ModelType and the slot order fromXML relies
        /// on when loading saved models.
        /// </summary>
        private void initialize()
        {
            _models.Clear();
            _models.Add(new BrooksCoreyModel(_material));
            _models.Add(new FredlundXingModel(_material));
            _models.Add(new GardnerModel(_material));
            _models.Add(new SimpleHydraulicModel(_material));
            _models.Add(new VanGenuchtenModel(_material));
        }

        /// <summary>
        /// _modelType and _methodType are set on the fields, so they raise no notification; the
        /// other numbers go through setters. Since MethodType is ISOTROPIC by then, setting
        /// K2K1Ratio does not mirror into K3K1Ratio.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            _phreatic = new PhreaticCondition();
            _userDefinedPWP = new List<PhreaticCondition>();
            // Selects index 3, the SimpleHydraulicModel added by initialize.
            _modelType = 3;

            foreach (HydraulicModel model in _models)
            {
                model.restoreDefaults(units);
            }

            _methodType = HydraulicMethodType.ISOTROPIC;
            Permeability = units.convert_permeability(1E-7, 10);
            WCSat = 0.4;
            WCRes = 0;
            MV = units.convert_one_over_pressure(.0002, 5);
            K2K1Ratio = 1;
            K3K1Ratio = 1;

            apply_initial_water = false;

            // The vector is assigned while the direction type is Vector, then the type is set to
            // X; the same sequence follows for K2.
            K1Orientation.DirectionType = LinearDirectionType.Vector;
            K1Orientation.Vector = new Vector3D(0, 0, 1);
            K1Orientation.DirectionType = LinearDirectionType.X;
            K2Orientation.DirectionType = LinearDirectionType.Vector;
            K2Orientation.Vector = new Vector3D(1, 0, 0);
            K2Orientation.DirectionType = LinearDirectionType.X;

            _materialBehaviorType = MaterialData.MaterialBehaviorTypes.DRAINED;
            _isPorosity = MaterialData.UnitWeightPorosity.POROSITY;
            _porosity = 0.3;
            _voidRatio = 0.43;
        }

        /// <summary>
        /// Element names here must match those read in fromXML. Each count is written ahead of its
        /// list so the reader can size the list before filling it by position.
        /// </summary>
        public XObjectElement toXML(XObjectElement xGWData, XDocumentWithMetadata xDoc)
        {
            xGWData.Add(_phreatic.toXML(new XObjectElement("PhreaticCondition", _phreatic.GetType()), xDoc));

            xGWData.Item("apply_initial_water", apply_initial_water);

            xGWData.Item("UserDefinedPWPCount", _userDefinedPWP.Count());
            XObjectElement up = new XObjectElement("UserDefinedPWP", typeof(List<PhreaticCondition>));
            foreach (PhreaticCondition pwp in _userDefinedPWP)
            {
                up.Add(pwp.toXML(new XObjectElement("UDPWP", pwp.GetType()), xDoc));
            }
            xGWData.Add(up);

            xGWData.Item("ModelType", _modelType);
            xGWData.Item("ModelCount", _models.Count());
            XObjectElement hms = new XObjectElement("Models", typeof(ObservableCollection<HydraulicModel>));
            foreach (HydraulicModel m in _models)
            {
                hms.Add(m.toXML(new XObjectElement("Model", m.GetType()), xDoc));
            }
            xGWData.Add(hms);

            // Stored as the enum's integer, so the numeric values of HydraulicMethodType must not
            // change.
            xGWData.Item("MethodType", (int)_methodType);
            xGWData.Item("Permeability", _permeability);
            xGWData.Item("WCSat", _wcSat);
            xGWData.Item("WCRes", _wcRes);
            xGWData.Item("MV", _mv);
            xGWData.Item("K2K1Ratio", _k2k1Ratio);
            xGWData.Item("K3K1Ratio", _k3k1Ratio);

            xGWData.Add(_k1Orientation.toXML(new XObjectElement("K1Orientation", _k1Orientation.GetType()), xDoc));
            xGWData.Add(_k2Orientation.toXML(new XObjectElement("K2Orientation", _k2Orientation.GetType()), xDoc));

            xGWData.Item("MatBehaviorType", _materialBehaviorType);
            xGWData.Item("IsPorosity", _isPorosity);
            xGWData.Item("Porosity", _porosity);
            xGWData.Item("VoidRatio", _voidRatio);

            return xGWData;
        }

        /// <summary>
        /// Every Item call passes the current value as its second argument, so a missing entry
        /// leaves that setting as it was. _phreatic is loaded in place and depends on the
        /// constructor having created it.
        /// </summary>
        public void fromXML(XObjectElement xGWData, XDocumentWithMetadata xDoc)
        {
            _phreatic.fromXML(xGWData.ObjectElement("PhreaticCondition"), xDoc);

            apply_initial_water = xGWData.Item("apply_initial_water", apply_initial_water);

            // With no saved count, the current list length (or 0 when the list is null) is used as
            // the number of empty slots.
            int count = xGWData.Item("UserDefinedPWPCount", _userDefinedPWP != null ? _userDefinedPWP.Count() : 0);
            int c = 0;
            var up = xGWData.ObjectElement("UserDefinedPWP");
            if (up != null)
            {
                if (_userDefinedPWP == null)
                {
                    _userDefinedPWP = new List<PhreaticCondition>();
                }
                else
                {
                    _userDefinedPWP.Clear();
                }
                // Empty conditions are created first, then each child element fills the next slot
                // in document order.
                for (int i = 0; i < count; i++)
                {
                    _userDefinedPWP.Add(new PhreaticCondition());
                }
                foreach (var o in up.ObjectElements())
                {
                    _userDefinedPWP[c].fromXML(o, xDoc);
                    c++;
                }
            }

            // Read before the models are rebuilt; it only becomes meaningful once _models has
            // enough entries for Model to index.
            _modelType = xGWData.Item("ModelType", _modelType);
            int modelCount = xGWData.Item("ModelCount", _models.Count());
            int mc = 0;
            var hms = xGWData.ObjectElement("Models");
            if (hms != null)
            {
                // Rebuilds the five built-in models so saved entries land in the same order they
                // were written in.
                initialize();

                // Extra saved models become custom slots; for example ModelCount 7 appends two
                // CustomHydraulicModel entries at indices 5 and 6, which the next loop fills.
                if (modelCount > 5)
                {
                    for (int i = 0; i < modelCount - 5; i++)
                        _models.Add(new CustomHydraulicModel(""));
                }

                foreach (var m in hms.ObjectElements())
                {
                    _models[mc].fromXML(m, xDoc);
                    mc++;
                }
            }

            // A missing MethodType falls back to ISOTROPIC rather than to the current value.
            _methodType = (HydraulicMethodType)((int)xGWData.Item("MethodType", (int)HydraulicMethodType.ISOTROPIC));
            _permeability = xGWData.Item("Permeability", _permeability);
            _wcSat = xGWData.Item("WCSat", _wcSat);
            _wcRes = xGWData.Item("WCRes", _wcRes);
            _mv = xGWData.Item("MV", _mv);
            _k2k1Ratio = xGWData.Item("K2K1Ratio", _k2k1Ratio);
            _k3k1Ratio = xGWData.Item("K3K1Ratio", _k3k1Ratio);

            _k1Orientation.fromXML(xGWData.ObjectElement("K1Orientation"), xDoc);
            _k2Orientation.fromXML(xGWData.ObjectElement("K2Orientation"), xDoc);

            _materialBehaviorType = xGWData.Item("MatBehaviorType", _materialBehaviorType);
            _isPorosity = xGWData.Item("IsPorosity", _isPorosity);
            _porosity = xGWData.Item("Porosity", _porosity);
            _voidRatio = xGWData.Item("VoidRatio", _voidRatio);
        }

        /// <summary>
        /// Only the models, Permeability and MV are converted here; the water contents and ratios
        /// are left unchanged.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (HydraulicModel model in _models)
            {
                model.ConvertToUnit(oldUnit, newUnit);
            }

            Permeability = Units.PermeabilitySpecialConversions(Permeability, oldUnit, newUnit, 10);

            //mv assumes pressure unit in denominator
            MV = 1 / Units.SpecialConversions(1 / MV, oldUnit, newUnit, Unit.UnitType.pPRESSURE);
        }

        /// <summary>
        /// Stored and copied with the rest of the data and serialized as apply_initial_water.
        /// </summary>
        public bool apply_initial_water { get; set; }
        public PhreaticCondition Phreatic
        {
            get
            { return _phreatic; }
            set
            {
                // Compares references, so setting the same instance raises no notification.
                if (_phreatic != value)
                {
                    var prev = _phreatic;
                    _phreatic = value;
                    RaisePropertyChanged("Phreatic", prev, value);
                }
            }
        }

        public List<PhreaticCondition> UserDefinedPWP
        {
            get { return _userDefinedPWP; }
            set
            {
                _userDefinedPWP = value;
            }
        }

        public int ModelType
        {
            get { return _modelType; }
            set
            {
                if (_modelType != value)
                {
                    var prev = _modelType;
                    _modelType = value;

                    RaisePropertyChanged("ModelType", prev, value);
                }
            }
        }

        /// <summary>
        /// Read-only reference; callers can change the contents but cannot swap the collection.
        /// </summary>
        public ObservableCollection<HydraulicModel> Models
        {
            get { return _models; }
        }

        [ExpandableObject]
        public HydraulicModel Model
        {
            // Throws if ModelType is outside 0 to Models.Count - 1, so ModelType must always index
            // an existing entry.
            get { return _models[ModelType]; }
        }

        /// <summary>
        /// Method type
        /// </summary>
        [DisplayProperty("Method", "MethodType")]
        [ComboProperty(typeof(HydraulicMethodType))]
        [ResettingProperty]
        public HydraulicMethodType MethodType
        {
            get { return _methodType; }
            set
            {
                if (_methodType != value)
                {
                    var prev = _methodType;
                    _methodType = value;
                    RaisePropertyChanged("MethodType", prev, value);
                }
            }
        }

        /// <summary>
        /// True only when a stage is given, the material exists, groundwater stage factors are on,
        /// and the project contains that stage; otherwise the *AtStage methods return base values.
        /// </summary>
        protected bool IsStaged(Stage s)
        {
            return s != null && _material != null && _material.UseGWStageFactors && _material.StageFactors.ProjectContainsStage(s);
        }

        /// <summary>
        /// Permeability
        /// </summary>
        [DisplayProperty("K1", "(-inf,inf)", Unit.UnitType.pDRAIN_FLOXITY, "Permeability")]
        public double Permeability
        {
            get { return _permeability; }
            set
            {
                if (_permeability != value)
                {
                    var prev = _permeability;
                    _permeability = value;
                    RaisePropertyChanged("Permeability", prev, value);
                }
            }
        }

        /// <summary>
        /// Alias for Permeability shown as K in the isotropic case; setting it raises both
        /// Permeability and its own notification, and it is never written to XML.
        /// </summary>
        [DisplayProperty("K", "(-inf,inf)", Unit.UnitType.pDRAIN_FLOXITY, "PermeabilityForLinearIsotropic")]
        public double PermeabilityForLinearIsotropic
        {
            get { return Permeability; }//this one isn't saved
            set
            {
                Permeability = value;
                RaisePropertyChanged("PermeabilityForLinearIsotropic");
            }
        }

        /// <summary>
        /// Multiplies by the stage's permeability factor, so 1E-7 with a factor of 2 gives 2E-7.
        /// </summary>
        public double PermeabilityAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _permeability;
            return _permeability * _material.StageFactors[s].GW_Permeability;
        }

        /// <summary>
        /// Gets the full 3D permeability tensor for this data. Returns true iff the HydraulicData was able to calculate a full tensor (false results if the hydraulic method is not isotropic, transversely isotropic or orthotropic)
        /// </summary>
        public virtual bool getPermeabilityTensorAtStage(Stage s, Units units, out double kxx, out double kyy, out double kzz, out double kyz, out double kxz, out double kxy)
        {
            var bRet = false;
            kxx = 0; kyy = 0; kzz = 0; kyz = 0; kxz = 0; kxy = 0;
            switch (MethodType)
            {
                case HydraulicData.HydraulicMethodType.ISOTROPIC:
                    {
                        //special case for custom models handled in next if
                        var tk = Model is CustomHydraulicModel ? 1 : PermeabilityAtStage(s);
                        kxx = tk;
                        kyy = tk;
                        kzz = tk;
                        bRet = true;
                        break;
                    }
                case HydraulicData.HydraulicMethodType.TRANSVERSELY_ISOTROPIC:
                    {
                        var tk = Model is CustomHydraulicModel ? 1 : PermeabilityAtStage(s);
                        // k2 is the stage ratio times the base value, and k3 is set equal to it.
                        var kRatio = K2K1RatioAtStage(s) * tk;
                        var kStar = kRatio;// is there a scenario where k2 != k3?
                        // With K1 along Z, v1 = (0,0,1) takes the else branch, v2 = (0,-1,0) and
                        // v3 = (1,0,0), so kxx = kyy = ratio times k1 and kzz = k1; with k1 1E-7
                        // and ratio 0.5, kxx = kyy = 5E-8 and all off-diagonal terms are zero.
                        var v1 = K1Orientation.toVector();
                        Vector3D v2;
                        // v2 is built perpendicular to v1 by zeroing one component and swapping
                        // the other two; the branch picks which component to zero from the
                        // relative size of |Z| and |X|, so the swapped pair is never both zero.
                        if(Math.Abs(v1.Z) < Math.Abs(v1.X))
                            v2 = new Vector3D(v1.Y, -v1.X, 0);
                        else
                            v2 = new Vector3D(0, -v1.Z, v1.Y);
                        // Normalizing keeps the outer-product sum a true rotation of the diagonal
                        // tensor; v1 is used as toVector returns it.
                        v2.Normalize();
                        var v3 = Vector3D.Cross(v1, v2);
                        v3.Normalize();
                        //the tensor is the sum of outer products A = [(v1)(v1)^T k1 + (v2)(v2)^T k2 + (v3)(v3)^T k3], with vi column vectors,
                        //so kxx = uT A u, where u^T = <1,0,0>, is the sum of ki * vi.X^2
                        kxx = (tk * v1.X * v1.X) + (kRatio * v2.X * v2.X) + (kStar * v3.X * v3.X);
                        kyy = (tk * v1.Y * v1.Y) + (kRatio * v2.Y * v2.Y) + (kStar * v3.Y * v3.Y);
                        kzz = (tk * v1.Z * v1.Z) + (kRatio * v2.Z * v2.Z) + (kStar * v3.Z * v3.Z);
                        kxy = (tk * v1.X * v1.Y) + (kRatio * v2.X * v2.Y) + (kStar * v3.X * v3.Y);
                        kxz = (tk * v1.X * v1.Z) + (kRatio * v2.X * v2.Z) + (kStar * v3.X * v3.Z);
                        kyz = (tk * v1.Y * v1.Z) + (kRatio * v2.Y * v2.Z) + (kStar * v3.Y * v3.Z);
                        bRet = true;
                        break;
                    }
                case HydraulicData.HydraulicMethodType.ORTHOTROPIC:
                    {
                        var tk = Model is CustomHydraulicModel ? 1 : PermeabilityAtStage(s);
                        var k2Ratio = K2K1RatioAtStage(s) * tk;
                        var k3Ratio = K3K1RatioAtStage(s) * tk;
                        // v1 and v2 come straight from the two direction settings and only v3 is
                        // normalized, so the sum is a proper tensor only when those two vectors
                        // are unit length and perpendicular.
                        var v1 = K1Orientation.toVector();
                        var v2 = K2Orientation.toVector();
                        var v3 = Vector3D.Cross(v1, v2);
                        v3.Normalize();
                        //the tensor is the sum of outer products A = [(v1)(v1)^T k1 + (v2)(v2)^T k2 + (v3)(v3)^T k3], with vi column vectors,
                        //so kxx = uT A u, where u^T = <1,0,0>, is the sum of ki * vi.X^2
                        kxx = (tk * v1.X * v1.X) + (k2Ratio * v2.X * v2.X) + (k3Ratio * v3.X * v3.X);
                        kyy = (tk * v1.Y * v1.Y) + (k2Ratio * v2.Y * v2.Y) + (k3Ratio * v3.Y * v3.Y);
                        kzz = (tk * v1.Z * v1.Z) + (k2Ratio * v2.Z * v2.Z) + (k3Ratio * v3.Z * v3.Z);
                        kxy = (tk * v1.X * v1.Y) + (k2Ratio * v2.X * v2.Y) + (k3Ratio * v3.X * v3.Y);
                        kxz = (tk * v1.X * v1.Z) + (k2Ratio * v2.X * v2.Z) + (k3Ratio * v3.X * v3.Z);
                        kyz = (tk * v1.Y * v1.Z) + (k2Ratio * v2.Y * v2.Z) + (k3Ratio * v3.Y * v3.Z);
                        bRet = true;
                        break;
                    }
            }
            // Converts all six components, off-diagonal ones too, only for non-custom models that
            // produced a tensor.
            if (bRet && !(Model is CustomHydraulicModel))
            {
                kxx = Units.PermeabilitySpecialConversions_GlobalUnits(units, kxx);//convert out of global units which we'll use for the directions
                kyy = Units.PermeabilitySpecialConversions_GlobalUnits(units, kyy);
                kzz = Units.PermeabilitySpecialConversions_GlobalUnits(units, kzz);
                kyz = Units.PermeabilitySpecialConversions_GlobalUnits(units, kyz);
                kxz = Units.PermeabilitySpecialConversions_GlobalUnits(units, kxz);
                kxy = Units.PermeabilitySpecialConversions_GlobalUnits(units, kxy);
            }
            return bRet;
        }

        /// <summary>
        /// WCsat
        /// </summary>
        [DisplayProperty("WC sat", "[0,inf)", Unit.UnitType.pPERCENT, "WCSat")]
        public double WCSat
        {
            get { return _wcSat; }
            set
            {
                if (_wcSat != value)
                {
                    var prev = _wcSat;
                    _wcSat = value;
                    RaisePropertyChanged("WCSat", prev, value);
                }
            }
        }

        public double WCSatAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _wcSat;
            return _wcSat * _material.StageFactors[s].GW_WCSat;
        }

        /// <summary>
        /// WCres
        /// </summary>
        [DisplayProperty("WC res", "[0,inf)", Unit.UnitType.pPERCENT, "WCRes")]
        public double WCRes
        {
            get { return _wcRes; }
            set
            {
                if (_wcRes != value)
                {
                    var prev = _wcRes;
                    _wcRes = value;
                    RaisePropertyChanged("WCRes", prev, value);
                }
            }
        }

        public double WCResAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _wcRes;
            return _wcRes * _material.StageFactors[s].GW_WCRes;
        }

        /// <summary>
        /// MV
        /// </summary>
        [DisplayProperty("mv", "[0,inf)", Unit.UnitType.pPOST_COMPR_STRESS, "MV")]
        public double MV
        {
            get { return _mv; }
            set
            {
                if (_mv != value)
                {
                    var prev = _mv;
                    _mv = value;
                    RaisePropertyChanged("MV", prev, value);
                }
            }
        }

        public double MVAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _mv;
            return _mv * _material.StageFactors[s].GW_MV;
        }

        /// <summary>
        /// k2/k1
        /// </summary>
        [DisplayProperty("K2/K1", "(-inf,inf)", Unit.UnitType.pDIMENSIONLESS, "K2K1Ratio")]
        public double K2K1Ratio
        {
            get { return _k2k1Ratio; }
            set
            {
                // In the transversely isotropic case the new value is also stored in _k3k1Ratio,
                // keeping both fields equal; the K3K1Ratio notification is raised either way,
                // carrying the K2/K1 old and new values.
                if (_k2k1Ratio != value)
                {
                    var prev = _k2k1Ratio;
                    _k2k1Ratio = value;
                    if (MethodType == HydraulicMethodType.TRANSVERSELY_ISOTROPIC)
                        K3K1Ratio = value;
                    RaisePropertyChanged("K2K1Ratio", prev, value);
                    RaisePropertyChanged("K3K1Ratio", prev, value);
                }
            }
        }
        
        /// <summary>
        /// Multiplies by the stage's K2/K1 factor; the transversely isotropic tensor uses this for
        /// both k2 and k3.
        /// </summary>
        public double K2K1RatioAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _k2k1Ratio;
            return _k2k1Ratio * _material.StageFactors[s].GW_K2K1Ratio;
        }

        /// <summary>
        /// k3/k1
        /// </summary>
        [DisplayProperty("K3/K1", "(-inf,inf)", Unit.UnitType.pDIMENSIONLESS, "K3K1Ratio")]
        public double K3K1Ratio
        {
            get
            {
                double ret = _k3k1Ratio;
                if (MethodType == HydraulicMethodType.TRANSVERSELY_ISOTROPIC)
                    ret = _k2k1Ratio;
                return ret;
            }
            set
            {
                if (_k3k1Ratio != value)
                {
                    var prev = _k3k1Ratio;
                    _k3k1Ratio = value;
                    RaisePropertyChanged("K3K1Ratio", prev, value);
                }
            }
        }

        /// <summary>
        /// Reads the stored field directly, so the result does not depend on MethodType.
        /// </summary>
        public double K3K1RatioAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _k3k1Ratio;
            return _k3k1Ratio * _material.StageFactors[s].GW_K3K1Ratio;
        }

        /// <summary>
        /// used by UI for display
        /// </summary>
        [ComboProperty(typeof(MaterialData.MaterialBehaviorTypes))]
        [ResettingProperty]
        [DisplayProperty("Material Behavior Type", "MaterialBehaviorType")]
        public MaterialData.MaterialBehaviorTypes MaterialBehaviorType
        {
            get { return _materialBehaviorType; }
            set
            {
                if (_materialBehaviorType != value)
                {
                    var prev = _materialBehaviorType;
                    _materialBehaviorType = value;
                    RaisePropertyChanged("MaterialBehaviorType", prev, value);
                }
            }
        }

        [ComboProperty(typeof(MaterialData.UnitWeightPorosity))]
        [ResettingProperty]
        [DisplayProperty("Porosity Type", "IsPorosity")]
        public MaterialData.UnitWeightPorosity IsPorosity
        {
            get
            { return _isPorosity; }
            set
            {
                if (_isPorosity != value)
                {
                    var prev = _isPorosity;
                    _isPorosity = value;
                    RaisePropertyChanged("IsPorosity", prev, value);
                }
            }
        }

        [DisplayProperty("Porosity", "(-inf,inf)", Unit.UnitType.pDIMENSIONLESS, "Porosity")]
        public double Porosity
        {
            get
            { return _porosity; }
            set
            {
                if (_porosity != value)
                {
                    var prev = _porosity;
                    _porosity = value;
                    RaisePropertyChanged("Porosity", prev, value);
                }
            }
        }

        [DisplayProperty("Void Ratio", "(-inf,inf)", Unit.UnitType.pDIMENSIONLESS, "VoidRatio")]
        public double VoidRatio
        {
            get
            { return _voidRatio; }
            set
            {
                if (_voidRatio != value)
                {
                    var prev = _voidRatio;
                    _voidRatio = value;
                    RaisePropertyChanged("VoidRatio", prev, value);
                }
            }
        }

        /// <summary>
        /// Returns a bare tree for non-RS3 projects. Material behavior is always listed, with
        /// Porosity or VoidRatio chosen by IsPorosity; hydraulic parameters appear only for
        /// transient or steady-state groundwater.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this as IRFCProperty);

            if (proj as RS3Project != null)
            {
                int matBehaviorIndex = tree.AddNodeToRoot("Material Behavior");
                tree.AddNodeAsChild(matBehaviorIndex, "MaterialBehaviorType");
                tree.AddNodeAsChild(matBehaviorIndex, "IsPorosity");
                if (IsPorosity == MaterialData.UnitWeightPorosity.POROSITY)
                    tree.AddNodeAsChild(matBehaviorIndex, "Porosity");
                else
                    tree.AddNodeAsChild(matBehaviorIndex, "VoidRatio");

                if ((proj as RS3Project).GWSetting.Method == GWMethod.TRANSIENT || (proj as RS3Project).GWSetting.Method == GWMethod.STEADY_STATE)
                {
                    int hydrIndex = tree.AddNodeToRoot("Hydraulic Parameters");
                    tree.AddNodeAsChild(hydrIndex, "MethodType");
                    // Custom models hide the permeability entries; the isotropic case shows the K
                    // alias instead of K1.
                    if (!Model.IsCustom)
                    {
                        if (MethodType == HydraulicData.HydraulicMethodType.ISOTROPIC)
                            tree.AddNodeAsChild(hydrIndex, "PermeabilityForLinearIsotropic");
                        else
                            tree.AddNodeAsChild(hydrIndex, "Permeability");
                    }
                    // mv is shown only for transient groundwater with GLE analysis, and the water
                    // contents are shown only when the model is also built in.
                    if ((proj as RS3Project).GWSetting.Method == GWMethod.TRANSIENT && (proj as RS3Project).AnalysisSetting.Method == AnalysisMethod.GLE)
                    {
                        tree.AddNodeAsChild(hydrIndex, "MV");
                        if (!Model.IsCustom)
                        {
                            tree.AddNodeAsChild(hydrIndex, "WCSat");
                            tree.AddNodeAsChild(hydrIndex, "WCRes");
                        }
                    }
                    if (MethodType == HydraulicData.HydraulicMethodType.TRANSVERSELY_ISOTROPIC)
                    {
                        tree.AddNodeAsChild(hydrIndex, "K2K1Ratio");
                        tree.AddNodeAsChild(hydrIndex, "K3K1Ratio");
                        // Transversely isotropic needs only the K1 direction, while orthotropic
                        // exposes K2Orientation, whose dialog defines both K1 and K2; each node is
                        // added with an RFCPropertyNotFilter on the Plot filter.
                        tree.AddNodeAsChild(hydrIndex, "K1Orientation", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.Plot));
                    }
                    else if (MethodType == HydraulicData.HydraulicMethodType.ORTHOTROPIC)
                    {
                        tree.AddNodeAsChild(hydrIndex, "K2K1Ratio");
                        tree.AddNodeAsChild(hydrIndex, "K3K1Ratio");
                        tree.AddNodeAsChild(hydrIndex, "K2Orientation", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.Plot));
                    }
                    // The selected model's own subtree is added last, beneath the hydraulic
                    // parameters.
                    tree.AddSubTreeToRoot(Model.buildTree(proj));
                }
            }
            return tree;
        }

        /// <summary>
        /// K1 orientation
        /// </summary>
        [SubDialogProperty]
        [DisplayProperty("Define K1 Vector", "K1Orientation")]
        public LinearDirection K1Orientation
        {
            get { return _k1Orientation; }
            // Replacing the instance raises no notification; copyFrom instead copies into the
            // existing object.
            set { _k1Orientation = value; }
        }

        /// <summary>
        /// K2 orientation
        /// </summary>
        [SubDialogProperty]
        [DisplayProperty("Define K1 and K2 Vectors", "K2Orientation")]
        public LinearDirection K2Orientation
        {
            get { return _k2Orientation; }
            set { _k2Orientation = value; }
        }

        /// <summary>
        /// The integer values are what toXML writes and fromXML casts back, and any other value
        /// makes getPermeabilityTensorAtStage return false.
        /// </summary>
        public enum HydraulicMethodType
        {
            [Description("Linear Isotropic")]
            ISOTROPIC = 0,
            [Description("Transversely Isotropic")]
            TRANSVERSELY_ISOTROPIC = 1,
            [Description("Orthotropic")]
            ORTHOTROPIC = 2
        };
    }
}
