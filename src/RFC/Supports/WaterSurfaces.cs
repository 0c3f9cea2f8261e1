using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// A water surface of the property library: the water table that gives pore pressures to the
    /// materials whose phreatic condition names it.
    /// </summary>
    public class WaterSurfaceData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Water Surface";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Water Surface";

        /// <summary>
        /// Whether the surface is the water level the boreholes give.
        /// </summary>
        public bool is_borehole_setting { get; set; }
    }

    /// <summary>
    /// A water surface given by the water level at locations (a water table through points).
    /// </summary>
    public class WaterSurfaceByLocationData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Water Surface By Location";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Water Surface";
    }

    /// <summary>
    /// A set of points with pore pressures, interpolated over the model.
    /// </summary>
    public class PWPPointSetData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "PWP Point Set";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "PWPPointSetData";

        /// <summary>
        /// The pore pressure at each point of the set, in the order of the set's points.
        /// </summary>
        public List<double> PorePressures { get; set; } = new List<double>();
    }

    /// <summary>
    /// A section through the model across which the groundwater discharge is summed.
    /// </summary>
    public class DischargeSectionData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Discharge Section";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "Discharge Section";
    }

    /// <summary>
    /// A section of a support (a cross-section of the section library).
    /// </summary>
    public class SectionData : PropertyData
    {
        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "SectionData";
    }

    /// <summary>
    /// One cross-section of a support.
    /// </summary>
    public class SingleSectionData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Single Section Data";
    }

    /// <summary>
    /// A surface that gives anisotropic materials their direction.
    /// </summary>
    public class AnisotropicSurfaceData : PropertyData
    {
        private readonly IStagedProject _project;

        public AnisotropicSurfaceData(IStagedProject project)
        {
            _project = project;
        }

        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Anisotropic Surface";
    }

    /// <summary>
    /// An anisotropy surface given through locations.
    /// </summary>
    public class AnisotropicSurfaceByLocationData : PropertyData
    {
        private readonly IStagedProject _project;

        public AnisotropicSurfaceByLocationData(IStagedProject project)
        {
            _project = project;
        }

        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Anisotropic Surface By Location";
    }

    /// <summary>
    /// A boundary condition applied to liners.
    /// </summary>
    public class LinerBCData : PropertyData
    {
        private readonly IStagedProject _project;

        public LinerBCData(IStagedProject project)
        {
            _project = project;
        }

        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Liner BC Property";
    }

    /// <summary>
    /// The project's settings of boreholes.
    /// </summary>
    public class BoreholeSettings : IXMLConvertible
    {
        public XObjectElement toXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xSettings, xDoc);
        }

        public void fromXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xSettings, xDoc, null);
        }
    }

    /// <summary>
    /// The description of a project: its title, the analysis it holds and who made it.
    /// </summary>
    public class DescriptionSettings : IXMLConvertible
    {
        public string ProjectTitle { get; set; } = "";

        public string Analysis { get; set; } = "";

        public string Author { get; set; } = "";

        public string Company { get; set; } = "";

        public string Date { get; set; } = "";

        public string Comments { get; set; } = "";

        public XObjectElement toXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            return XMLValues.WriteMembers(this, xSettings, xDoc);
        }

        public void fromXML(XObjectElement xSettings, XDocumentWithMetadata xDoc)
        {
            XMLValues.ReadMembers(this, xSettings, xDoc, null);
        }
    }
}
