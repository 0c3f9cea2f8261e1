using RFC;

namespace RS3
{
    /// <summary>
    /// A stage of an RS3 project, with the groundwater method it uses when the method is set by stage.
    /// </summary>
    public class RS3Stage : Stage
    {
        private GWMethod _gwMethod = GWMethod.Total;

        public RS3Stage(string name) : base(name)
        {
        }

        /// <summary>
        /// A stage with the given name and UID (a stage read from a file gets both from it).
        /// </summary>
        public RS3Stage(string name, string uid) : base(name)
        {
            UID = uid;
        }

        /// <summary>
        /// The stage's own groundwater method; Disabled for a stage of another kind.
        /// </summary>
        public static GWMethod GetGWMethod(Stage stage)
        {
            return stage is RS3Stage s ? s._gwMethod : GWMethod.Disabled;
        }

        public static void SetGWMethod(Stage stage, GWMethod method)
        {
            ((RS3Stage)stage)._gwMethod = method;
        }

        /// <summary>
        /// The stage's own groundwater method.
        /// </summary>
        public GWMethod pwp_method
        {
            get { return _gwMethod; }
            set { _gwMethod = value; }
        }

        /// <summary>
        /// Whether the stage is a dynamic one (when the project's dynamic analysis is on).
        /// </summary>
        public bool IsDynamic { get; set; }

        /// <summary>
        /// Whether the stage is a dynamic stage of an RS3 project; false for a stage of another kind.
        /// </summary>
        public static bool IsStageDynamic(Stage stage)
        {
            return stage is RS3Stage s && s.IsDynamic;
        }
    }
}
