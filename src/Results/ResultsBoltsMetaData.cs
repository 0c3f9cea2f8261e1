using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// The metadata of bolt results: the bolt data types with their names, units and icons, the
    /// bolt results file names, and the sections and elements of each bolt.
    /// </summary>
    public class ResultsBoltsMetaData
    {
        /// <summary>
        /// The predefined bolt data types; the value indexes the bolt result arrays, and user-defined
        /// types follow TOTAL_DATA_TYPES.
        /// </summary>
        public enum BOLT_DATA_TYPES
        {
            X_DISP,
            Y_DISP,
            Z_DISP,
            DISPLACEMENT_TOTAL,
            AXIAL_FORCE,
            AXIAL_STRESS,
            AXIAL_STRAIN,
            PLASTIC_AXIAL_STRAIN,
            BOND_SHEAR_FORCE,
            BOND_SHEAR_STRESS,
            SLIP,
            SHEAR_FORCE,
            SHEAR_STRESS,
            SHEAR_DISPLACEMENT,
            ROCK_X_DISP,
            ROCK_Y_DISP,
            ROCK_Z_DISP,
            ROCK_DISPLACEMENT_TOTAL,
            TOTAL_DATA_TYPES,
        }

        /// <summary>
        /// Identifies one bolt: the UID of its bolt geometry node and its place in the node's bolt
        /// pattern (-1 for a bolt that is not part of a pattern). Two identifiers with the same UID
        /// and index are equal.
        /// </summary>
        public class BoltIdentifier : Tuple<string, int>
        {
            public BoltIdentifier(string boltUID, int indexIntoPattern) : base(boltUID, indexIntoPattern)
            {
            }
        }

        /// <summary>
        /// One element of a bolt section: the locations of its start node, its end node and its middle
        /// node (null for a two-node element).
        /// </summary>
        public class BoltElement
        {
            public BoltElement(Tuple<Point3D, Point3D, Point3D> nodeLocations)
            {
                this.nodeLocations = nodeLocations;
            }

            /// <summary>
            /// Item1 is the start node, Item2 the end node and Item3 the middle node or null.
            /// </summary>
            public Tuple<Point3D, Point3D, Point3D> nodeLocations { get; private set; }
        }

        /// <summary>
        /// A section of a bolt (a run of elements with the same properties), its elements in order
        /// from the bolt's start.
        /// </summary>
        public class BoltSection
        {
            public BoltSection(List<BoltElement> elements)
            {
                this.elements = elements;
            }

            public List<BoltElement> elements { get; private set; }
        }

        public ResultsBoltsMetaData(ResultsCache cache)
        {
            CachedResults = cache;
        }

        /// <summary>
        /// The results cache the metadata belongs to.
        /// </summary>
        public ResultsCache CachedResults { get; private set; }

        /// <summary>
        /// The number of sections of the bolt, from the bolt support elements of the mesh.
        /// </summary>
        public int getBoltNumSections(BoltIdentifier boltID)
        {
            return getBoltSections(boltID).Count;
        }

        /// <summary>
        /// The bolt's section at the index, from the bolt support elements of the mesh.
        /// </summary>
        public BoltSection getBoltSection(BoltIdentifier boltID, int sectionIndex)
        {
            return getBoltSections(boltID)[sectionIndex];
        }

        /// <summary>
        /// The bolt's sections: its segment elements of the mesh (the bolt at the pattern index, or
        /// the one bolt of a node that is not a pattern) in order from the head, split where the
        /// installation or removal stage changes. None when the mesh has no elements of the bolt.
        /// </summary>
        private List<BoltSection> getBoltSections(BoltIdentifier boltID)
        {
            var sections = new List<BoltSection>();
            SupportElementGenerator generator = CachedResults.Project.RS3ModelGraph.FEMeshNode?.Msh?.SupportElements;
            if (generator == null || !generator.BoltUID_To_BoltElements.TryGetValue(boltID.Item1, out IEnumerable<IBoltElement> elements))
                return sections;
            int bolt = Math.Max(0, boltID.Item2);
            IBoltElement previous = null;
            foreach (IBoltElement element in elements.Where(e => e is RFC.BoltElement && e.bID == bolt))
            {
                if (previous == null || !Equals(previous.install_stage, element.install_stage) || !Equals(previous.remove_stage, element.remove_stage))
                    sections.Add(new BoltSection(new List<BoltElement>()));
                sections[sections.Count - 1].elements.Add(new BoltElement(new Tuple<Point3D, Point3D, Point3D>(element.nodes[0], element.nodes[1],
                    element.nodes.Count > 2 ? element.nodes[2] : null)));
                previous = element;
            }
            return sections;
        }

        /// <summary>
        /// The display name of a predefined bolt data type; null for TOTAL_DATA_TYPES or any other
        /// value.
        /// </summary>
        public static string predefinedBoltDataTypeToName(BOLT_DATA_TYPES dataType)
        {
            switch (dataType)
            {
                case BOLT_DATA_TYPES.X_DISP: return "X Displacement";
                case BOLT_DATA_TYPES.Y_DISP: return "Y Displacement";
                case BOLT_DATA_TYPES.Z_DISP: return "Z Displacement";
                case BOLT_DATA_TYPES.DISPLACEMENT_TOTAL: return "Total Displacement";
                case BOLT_DATA_TYPES.AXIAL_FORCE: return "Axial Force";
                case BOLT_DATA_TYPES.AXIAL_STRESS: return "Axial Stress";
                case BOLT_DATA_TYPES.AXIAL_STRAIN: return "Axial Strain";
                case BOLT_DATA_TYPES.PLASTIC_AXIAL_STRAIN: return "Plastic Axial Strain";
                case BOLT_DATA_TYPES.BOND_SHEAR_FORCE: return "Bond Shear Force";
                case BOLT_DATA_TYPES.BOND_SHEAR_STRESS: return "Bond Shear Stress";
                case BOLT_DATA_TYPES.SLIP: return "Slip";
                case BOLT_DATA_TYPES.SHEAR_FORCE: return "Shear Force";
                case BOLT_DATA_TYPES.SHEAR_STRESS: return "Shear Stress";
                case BOLT_DATA_TYPES.SHEAR_DISPLACEMENT: return "Shear Displacement";
                case BOLT_DATA_TYPES.ROCK_X_DISP: return "Rock X Displacement";
                case BOLT_DATA_TYPES.ROCK_Y_DISP: return "Rock Y Displacement";
                case BOLT_DATA_TYPES.ROCK_Z_DISP: return "Rock Z Displacement";
                case BOLT_DATA_TYPES.ROCK_DISPLACEMENT_TOTAL: return "Rock Total Displacement";
                default: return null;
            }
        }

        /// <summary>
        /// The units of a bolt data type in the project's unit system; "" for strains and for any
        /// other value. A non-empty label is put in brackets when asked.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.MIN)
        {
            string unitsText = "";
            switch ((BOLT_DATA_TYPES)dataType)
            {
                case BOLT_DATA_TYPES.X_DISP:
                case BOLT_DATA_TYPES.Y_DISP:
                case BOLT_DATA_TYPES.Z_DISP:
                case BOLT_DATA_TYPES.DISPLACEMENT_TOTAL:
                case BOLT_DATA_TYPES.SLIP:
                case BOLT_DATA_TYPES.SHEAR_DISPLACEMENT:
                case BOLT_DATA_TYPES.ROCK_X_DISP:
                case BOLT_DATA_TYPES.ROCK_Y_DISP:
                case BOLT_DATA_TYPES.ROCK_Z_DISP:
                case BOLT_DATA_TYPES.ROCK_DISPLACEMENT_TOTAL:
                    unitsText = units.length(label_length);
                    break;
                case BOLT_DATA_TYPES.AXIAL_FORCE:
                case BOLT_DATA_TYPES.BOND_SHEAR_FORCE:
                case BOLT_DATA_TYPES.SHEAR_FORCE:
                    unitsText = units.force(label_length);
                    break;
                case BOLT_DATA_TYPES.AXIAL_STRESS:
                case BOLT_DATA_TYPES.BOND_SHEAR_STRESS:
                case BOLT_DATA_TYPES.SHEAR_STRESS:
                    unitsText = units.stress(label_length);
                    break;
            }
            if (include_brackets && unitsText != "")
                unitsText = "[" + unitsText + "]";
            return unitsText;
        }

        /// <summary>
        /// The icon of a bolt data type: displacements use the solids' displacement icons, the
        /// others the bolt material icon.
        /// </summary>
        public static string predefinedDataTypeToIcon(ulong dataType)
        {
            string icon = "/RS3/Icons/results/";
            switch ((BOLT_DATA_TYPES)dataType)
            {
                case BOLT_DATA_TYPES.X_DISP:
                case BOLT_DATA_TYPES.ROCK_X_DISP:
                    icon += "dt_ux.ico";
                    break;
                case BOLT_DATA_TYPES.Y_DISP:
                case BOLT_DATA_TYPES.ROCK_Y_DISP:
                    icon += "dt_uy.ico";
                    break;
                case BOLT_DATA_TYPES.Z_DISP:
                case BOLT_DATA_TYPES.ROCK_Z_DISP:
                    icon += "dt_uz.ico";
                    break;
                case BOLT_DATA_TYPES.DISPLACEMENT_TOTAL:
                case BOLT_DATA_TYPES.ROCK_DISPLACEMENT_TOTAL:
                case BOLT_DATA_TYPES.SLIP:
                case BOLT_DATA_TYPES.SHEAR_DISPLACEMENT:
                    icon += "dt_ut.ico";
                    break;
                default:
                    icon += "results_material_bolts.ico";
                    break;
            }
            return icon;
        }

        /// <summary>
        /// The bolt results file of a stage or strength reduction factor: "bolts-" and the stage text
        /// in the results folder.
        /// </summary>
        public static string getResultsBoltsFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            return Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.BOLTS] + "-" +
                   Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource) + ".rs3results";
        }
    }
}
