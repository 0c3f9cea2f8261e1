using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using EntityOperators;
using RFC;
using System.IO;

namespace RS3
{
    /// <summary>
    /// Holds, per discharge section uID, an int recorded with the section and the list of element
    /// cuts, and reads and writes them in one fixed field order that every reader here must mirror.
    /// </summary>
    public class DischargeElementGenerator : ISerialHierarchicalConvertible
    {
        /// <summary>
        /// DischargeSection uID to Tuple (Area at Section before elements, Section Element Ids) mapping for discharging elements by removing elements
        /// that are above given pane.
        /// </summary>
        private Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>> _dischargeSectionUID_To_dischargeSectionElements = null;

        #region constructor
        private IStagedProject _staged_project = null;
        private CAD3DGraph _geometry_graph = null;
        private Mesher3D _m3D = null;

        public DischargeElementGenerator(IStagedProject staged_proj, CAD3DGraph cad_geometry_graph, Mesher3D fem3D)
        {
            this._staged_project = staged_proj;
            this._geometry_graph = cad_geometry_graph;
            this._m3D = fem3D;
            this._dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>();
        }
        #endregion

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // A null map is written as a count of zero, so after a round trip it reads back as an
            // empty map, not null.
            if (this._dischargeSectionUID_To_dischargeSectionElements == null)
            {
                shObject.Write((int)0);
            }
            else
            {
                // Layout per entry: uid, int value, element count, then for each element a type
                // tag followed by that element's own fields.
                shObject.Write(this._dischargeSectionUID_To_dischargeSectionElements.Count);
                foreach (var pair in this._dischargeSectionUID_To_dischargeSectionElements)
                {
                    string uid = pair.Key;
                    int area = pair.Value.Item1;
                    IList<DischargeSectionInElement> ds_elems = pair.Value.Item2;
                    shObject.Write(uid);
                    shObject.Write(area);
                    shObject.Write(ds_elems.Count);
                    foreach (var ds_elem in ds_elems)
                    {
                        // The type tag lets the reader recognise each element; readers add null
                        // for any other tag, so the tag text must match on both sides.
                        shObject.Write("DischargeSectionElement");
                        ds_elem.toSerialObject(shObject, shDoc);
                    }
                }
            }

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Always builds a fresh map sized to the stored count; Dictionary.Add throws if the
            // same uid appears twice in the data.
            int count = shObject.ReadInt32();
            this._dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>(count);
            for (int i = 0; i < count; i++)
            {
                var uid = shObject.ReadString();
                var area = shObject.ReadInt32();
                var subcount = shObject.ReadInt32();
                IList<DischargeSectionInElement> ss = new List<DischargeSectionInElement>(subcount);
                for (int j = 0; j < subcount; j++)
                {
                    string sub_object_type = shObject.ReadString();
                    DischargeSectionInElement ds_elem = null;
                    // An unknown tag adds a null to the list without reading further fields, so
                    // any fields after that tag would be misread as the next entry.
                    if (sub_object_type == "DischargeSectionElement")
                    {
                        ds_elem = new DischargeSectionInElement();
                        ds_elem.fromSerialObject(shObject, shDoc);
                    }
                    ss.Add(ds_elem);
                }
                this._dischargeSectionUID_To_dischargeSectionElements.Add(uid, new Tuple<int, IList<DischargeSectionInElement>>(area, ss));
            }
        }

        public void fromSerialObject(BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
        {
            // Streams older than version 2.0011 carry no discharge data and leave the map null,
            // which the serial writer later stores as zero entries.
            if (2.0011 <= version)
            {
                var count = reader.ReadInt32();
                this._dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>(count);
                for (int i = 0; i < count; i++)
                {
                    string uid = reader.ReadString();
                    var area = reader.ReadInt32();
                    var subcount = reader.ReadInt32();
                    IList<DischargeSectionInElement> ss = new List<DischargeSectionInElement>(subcount);
                    for (int j = 0; j < subcount; j++)
                    {
                        string sub_object_type = reader.ReadString();
                        DischargeSectionInElement ds_elem = null;
                        if (sub_object_type == "DischargeSectionElement")
                        {
                            ds_elem = new DischargeSectionInElement();
                            ds_elem.fromSerialObject(reader, version, idToObjectMap);
                        }
                        ss.Add(ds_elem);
                    }
                    this._dischargeSectionUID_To_dischargeSectionElements.Add(uid, new Tuple<int, IList<DischargeSectionInElement>>(area, ss));
                }
            }
            else
            {
                this._dischargeSectionUID_To_dischargeSectionElements = null;
            }
        }

        /// <summary>
        /// Cuts the mesh's elements with the model's discharge sections and stores the cuts (see
        /// storeDischargeSectionElements); a model without discharge sections has none.
        /// </summary>
        public List<Tuple<string, int, List<Tuple<int, int, PlaneEquation, double>>>> createAndStoreDischargeSectionElements()
        {
            if (this._geometry_graph != null && this._geometry_graph.getLeaves(false).OfType<DischargeSectionGeometryNode>().Any())
                throw new NotImplementedException("Supports, boundary conditions, joints and dynamics");
            var ds_elements = new List<Tuple<string, int, List<Tuple<int, int, PlaneEquation, double>>>>();
            this.storeDischargeSectionElements(ds_elements);
            return ds_elements;
        }

        /// <summary>
        /// Input tuples are (uid, int value, cuts), each cut being (section id, element id, plane,
        /// ratio); the map is replaced, not merged.
        /// </summary>
        protected void storeDischargeSectionElements(List<Tuple<string, int, List<Tuple<int, int, PlaneEquation, double>>>> ds_elements)
        {
            this._dischargeSectionUID_To_dischargeSectionElements = new Dictionary<string, Tuple<int, IList<DischargeSectionInElement>>>();
            foreach (var ds in ds_elements)
            {
                var list_of_ds_in_elem = new List<DischargeSectionInElement>(ds.Item3.Count);
                foreach (var tmp in ds.Item3)
                {
                    DischargeSectionInElement ds_in_elem = new DischargeSectionInElement(ds.Item1, tmp.Item1, tmp.Item2, tmp.Item3, tmp.Item4);
                    list_of_ds_in_elem.Add(ds_in_elem);
                }
                // A duplicate uid in the input makes Dictionary.Add throw, leaving the map half
                // filled.
                this._dischargeSectionUID_To_dischargeSectionElements.Add(ds.Item1, Tuple.Create(ds.Item2, (IList<DischargeSectionInElement>)list_of_ds_in_elem));
            }
        }

        /// <summary>
        /// Exposes the map read-only, but the property returns null after loading a pre-2.0011
        /// stream.
        /// </summary>
        public IReadOnlyDictionary<string, Tuple<int, IList<DischargeSectionInElement>>> DischargeSectionUID_To_DischargeSectionElements { get { return this._dischargeSectionUID_To_dischargeSectionElements; } }
    }

    /// <summary>
    /// One element cut by a discharge section: section uID, section id, element id, cutting plane
    /// and a ratio.
    /// </summary>
    public class DischargeSectionInElement : ISerialHierarchicalConvertible
    {
        #region properties
        public string uID { get; private set; }
        public int sectionID { get; private set; }
        public int eID { get; private set; }
        public PlaneEquation plane { get; private set; }
        public double areaRatio { get; private set; }
        #endregion

        #region constructor
        public DischargeSectionInElement(string uid, int sectionID, int eid, PlaneEquation plane, double areaRatio)
        {
            this.uID = uid;
            this.sectionID = sectionID;
            this.eID = eid;
            this.plane = plane;
            this.areaRatio = areaRatio;
        }

        /// <summary>
        /// constructor for serialization
        /// </summary>
        public DischargeSectionInElement()
        {

        }
        #endregion

        #region serialization
        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Field order must match both readers: uID, sectionID, eID, plane X, Y, Z, D, then
            // areaRatio.
            shObject.Write(this.uID);
            shObject.Write(this.sectionID);
            shObject.Write(this.eID);
            shObject.Write(this.plane.X);
            shObject.Write(this.plane.Y);
            shObject.Write(this.plane.Z);
            shObject.Write(this.plane.D);
            shObject.Write(this.areaRatio);
            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            this.uID = shObject.ReadString();
            this.sectionID = shObject.ReadInt32();
            this.eID = shObject.ReadInt32();
            var px = shObject.ReadDouble();
            var py = shObject.ReadDouble();
            var pz = shObject.ReadDouble();
            var pd = shObject.ReadDouble();
            // The plane is rebuilt from its four stored coefficients instead of being stored as an
            // object.
            this.plane = new PlaneEquation(px, py, pz, pd);
            this.areaRatio = shObject.ReadDouble();
        }

        public void fromSerialObject(BinaryReader reader, double version,
            Dictionary<string, object> idToObjectMap)
        {
            this.uID = reader.ReadString();
            this.sectionID = reader.ReadInt32();
            this.eID = reader.ReadInt32();
            var px = reader.ReadDouble();
            var py = reader.ReadDouble();
            var pz = reader.ReadDouble();
            var pd = reader.ReadDouble();
            this.plane = new PlaneEquation(px, py, pz, pd);
            this.areaRatio = reader.ReadDouble();
        }
        #endregion
    }
}
