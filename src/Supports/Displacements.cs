using System;
using System.Collections.Generic;
using devDept.Geometry;
using RFC;

namespace RS3
{
    /// <summary>
    /// A displacement boundary condition of the property library: which displacements of the nodes
    /// it covers are restrained (a preset), or a prescribed displacement (custom).
    /// </summary>
    public class DisplacementData : PropertyData
    {
        /// <summary>
        /// The label of the kind in project files.
        /// </summary>
        public override string FileLabel => "Displacement Property";

        /// <summary>
        /// The kind, as the import of properties tells it.
        /// </summary>
        public override string PropertyType => "DisplacementData";

        public DisplacementData(RS3Project project)
        {
            Project = project;
        }

        public RS3Project Project { get; private set; }

        /// <summary>
        /// What the condition does to the nodes.
        /// </summary>
        public DisplacementRestraint Displacement { get; set; } = new DisplacementRestraint();

        /// <summary>
        /// The prescribed displacement the condition gives at the stage: its custom vector, or none
        /// for a preset or no condition.
        /// </summary>
        public static Vector3D GetDisplacementVector(DisplacementData cur, Stage s)
        {
            if (cur?.Displacement == null || cur.Displacement.Preset != DisplacementType.Custom)
                return null;
            Vector3D v = cur.Displacement.Vector;
            return v == null ? null : new Vector3D(v.X, v.Y, v.Z);
        }

        /// <summary>
        /// The restraint in force at a stage with the current condition, coming from the previous
        /// one: the current condition's preset, or free where the condition ends.
        /// </summary>
        public static DisplacementType GetInstalledPresetType(DisplacementData cur, DisplacementData prev)
        {
            return cur?.Displacement?.Preset ?? DisplacementType.Free;
        }
    }

    /// <summary>
    /// The restraint of a displacement condition: its preset and, for a custom one, the prescribed
    /// displacement.
    /// </summary>
    public class DisplacementRestraint
    {
        public DisplacementType Preset { get; set; }

        /// <summary>
        /// The prescribed displacement of a custom restraint.
        /// </summary>
        public Vector3D Vector { get; set; } = new Vector3D(0, 0, 0);
    }
}

namespace RFC
{
    /// <summary>
    /// The restraints a displacement condition can put on nodes.
    /// </summary>
    public enum DisplacementType
    {
        /// <summary>No restraint.</summary>
        Free,
        RestrainX,
        RestrainY,
        RestrainZ,
        RestrainXY,
        RestrainXZ,
        RestrainYZ,
        RestrainXYZ,
        /// <summary>A prescribed displacement.</summary>
        Custom,
    }

    /// <summary>
    /// Gathers, for one stage, the restraint of every node the displacement conditions cover and
    /// gives it as text ("ux: 0 uy: free uz: free"). Removals come first and free the directions
    /// the removed condition held; installations come after and fix their directions (at 0, or at
    /// the prescribed displacement of a custom condition), so conditions that meet at a node add
    /// up. A custom condition prescribes all three directions; a free one frees them.
    /// </summary>
    public class DisplacementWriter
    {
        private const string FREE = "free";

        private readonly SortedDictionary<int, string[]> _records = new SortedDictionary<int, string[]>();

        /// <summary>
        /// Records the restraint at the nodes of a volume.
        /// </summary>
        public void UpdateRecord(List<int> nids, DisplacementType type, bool isRemoval, Vector3D vector)
        {
            foreach (int nid in nids)
                Update(nid, type, isRemoval, vector);
        }

        /// <summary>
        /// Records the restraint at the nodes of groups of faces or edges (the normals are not
        /// needed by the axis restraints).
        /// </summary>
        public void UpdateRecord(List<List<List<int>>> groups, List<Vector3D> normals, DisplacementType type, bool isRemoval, Vector3D vector)
        {
            foreach (List<List<int>> group in groups)
                foreach (List<int> nodes in group)
                    foreach (int nid in nodes)
                        Update(nid, type, isRemoval, vector);
        }

        /// <summary>
        /// Records the restraint at the nodes (the normals are not needed by the axis restraints).
        /// </summary>
        public void UpdateRecord(List<int> nids, List<Vector3D> normals, DisplacementType type, bool isRemoval, Vector3D vector)
        {
            foreach (int nid in nids)
                Update(nid, type, isRemoval, vector);
        }

        /// <summary>
        /// The restraint text of each recorded node, in node order.
        /// </summary>
        public IReadOnlyDictionary<int, string> GetRecords()
        {
            var records = new Dictionary<int, string>();
            foreach (var kv in _records)
                records[kv.Key] = "ux: " + kv.Value[0] + " uy: " + kv.Value[1] + " uz: " + kv.Value[2];
            return records;
        }

        private void Update(int nid, DisplacementType type, bool isRemoval, Vector3D vector)
        {
            if (!_records.TryGetValue(nid, out string[] record))
            {
                record = new[] { FREE, FREE, FREE };
                _records[nid] = record;
            }
            bool[] held = Directions(type);
            for (int i = 0; i < 3; i++)
            {
                if (isRemoval)
                {
                    if (held[i])
                        record[i] = FREE;
                }
                else if (type == DisplacementType.Free)
                {
                    record[i] = FREE;
                }
                else if (held[i])
                {
                    double value = type == DisplacementType.Custom && vector != null ? (i == 0 ? vector.X : i == 1 ? vector.Y : vector.Z) : 0;
                    record[i] = value.ToString();
                }
            }
        }

        /// <summary>
        /// The directions (x, y, z) the kind of restraint holds.
        /// </summary>
        private static bool[] Directions(DisplacementType type)
        {
            switch (type)
            {
                case DisplacementType.RestrainX: return new[] { true, false, false };
                case DisplacementType.RestrainY: return new[] { false, true, false };
                case DisplacementType.RestrainZ: return new[] { false, false, true };
                case DisplacementType.RestrainXY: return new[] { true, true, false };
                case DisplacementType.RestrainXZ: return new[] { true, false, true };
                case DisplacementType.RestrainYZ: return new[] { false, true, true };
                case DisplacementType.RestrainXYZ:
                case DisplacementType.Custom:
                    return new[] { true, true, true };
                default:
                    return new[] { false, false, false };
            }
        }
    }
}
