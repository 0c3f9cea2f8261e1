using RFC;

namespace RS3
{
    /// <summary>
    /// The strength model of a material. Subclasses hold the model's values; this base holds whether
    /// the material is plastic and whether the strength reduction (SSR) applies to it.
    /// </summary>
    public abstract class MaterialStrength : PropertyChangedRaiser, IRFCProperty, IXMLConvertible
    {
        private bool _isPlastic;
        private bool _useSSR = true;

        protected MaterialStrength(MaterialData m)
        {
            material = m;
        }

        /// <summary>
        /// The material these values belong to, whose stage factors they take.
        /// </summary>
        protected MaterialData material;

        /// <summary>
        /// The failure criterion shown with the model, when it has one.
        /// </summary>
        public virtual string Formula => "";

        public virtual bool IsPlastic
        {
            get { return _isPlastic; }
            set
            {
                if (_isPlastic != value)
                {
                    bool old = _isPlastic;
                    _isPlastic = value;
                    RaisePropertyChanged("IsPlastic", old, value);
                }
            }
        }

        public bool UseSSR
        {
            get { return _useSSR; }
            set
            {
                if (_useSSR != value)
                {
                    bool old = _useSSR;
                    _useSSR = value;
                    RaisePropertyChanged("UseSSR", old, value);
                }
            }
        }

        /// <summary>
        /// The strength reduction can only reduce the strength of a plastic material.
        /// </summary>
        public bool CanSSR()
        {
            return IsPlastic;
        }

        /// <summary>
        /// Whether the material's stage factors apply at the stage.
        /// </summary>
        public bool IsStaged(Stage s)
        {
            return s != null && material != null && material.ApplyStageFactors && material.StageFactors.ProjectContainsStage(s);
        }

        /// <summary>
        /// A copy bound to the given material, with this base's values as well as the model's.
        /// </summary>
        public MaterialStrength clone(MaterialData m)
        {
            MaterialStrength copy = internal_clone(m);
            copy._isPlastic = _isPlastic;
            copy._useSSR = _useSSR;
            return copy;
        }

        public abstract MaterialStrength internal_clone(MaterialData m);

        public abstract void restoreDefaults(Units units);

        public abstract void ConvertToUnit(Units oldUnit, Units newUnit);

        public abstract RFCPropertyTree buildTree(IStagedProject proj);

        public virtual XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            xStrength.Item("IsPlastic", _isPlastic);
            xStrength.Item("UseSSR", _useSSR);
            return xStrength;
        }

        public virtual void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            _isPlastic = xStrength.Item("IsPlastic", _isPlastic);
            _useSSR = xStrength.Item("UseSSR", _useSSR);
        }
    }
}
