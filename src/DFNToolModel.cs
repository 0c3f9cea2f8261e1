/*
 * DFNToolModelID names a DFN by set ID, DFN ID and a list of part types, and compares two such
 * names with the part types treated as a set. DFNData pairs one of these names with a name, a
 * property ID, the source mesh and an applied mesh, which UpdateAppliedEntity can later replace.
 */
namespace RS3
{
    using devDept.Eyeshot.Entities;
    using DFN3DModel;
    using RFC;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Just a record class to store information about the DFN tool model
    /// </summary>
    public class DFNToolModelID
    {
        public IReadOnlyList<DFNModel.DFNPartType> Parts { get; private set; } = new List<DFNModel.DFNPartType>();

        /// <summary>
        /// Keeps the given part list by reference.
        /// </summary>
        public DFNToolModelID(string setID, string dfnID, IReadOnlyList<DFNModel.DFNPartType> partTypes)
        {
            SetID = setID;
            DFNID = dfnID;
            Parts = partTypes;
        }

        /// <summary>
        /// Copies the part types into a new list, so the copy does not share the source's list.
        /// </summary>
        public DFNToolModelID(DFNToolModelID d)
        {
            SetID = d.SetID;
            DFNID = d.DFNID;
            Parts = new List<DFNModel.DFNPartType>( d.Parts);
        }

        public bool IsEqualTo(DFNToolModelID d)
        {
            return SetID == d.SetID && DFNID == d.DFNID && IsPartsEqual(d.Parts);
        }

        /// <summary>
        /// Order and duplicates are ignored: [A, A, B] equals [B, A], since both become the set {A,
        /// B}.
        /// </summary>
        public bool IsPartsEqual(IReadOnlyList<DFNModel.DFNPartType> p)
        {
            if (!Parts.Any() && !p.Any())
                return true;

            var set0 = new HashSet<DFNModel.DFNPartType>(Parts);
            var set1 = new HashSet<DFNModel.DFNPartType>(p);

            // Equal counts are not enough: {A, B} against {A, C} passes this check, but merging
            // them gives three members and fails the check below.
            if (set0.Count != set1.Count())
                return false;

            // Combine all unique enum values from both
            CollectionUtil.AddRange<DFNModel.DFNPartType>(set1, set0);
            if (set1.Count != set0.Count())
                return false;

            return true;
        }

        public string SetID { get; private set; }
        public string DFNID { get; private set; }
    }

    /// <summary>
    /// Just a record class to store information about the DFN tool model
    /// </summary>
    public class DFNData
    {
        public DFNData(
            DFNToolModelID dfnmodelID,
            string n,
            string propID,
            Mesh dfn_e,
            Mesh dfn_applied)
        {
            DFNModelID = dfnmodelID;
            Name = n;
            PropertyID = propID;
            DFNEntity = dfn_e;
            DFNAppliedEntity = dfn_applied;
        }

        /// <summary>
        /// With null input every property stays null.
        /// </summary>
        public DFNData(DFNData d)
        {
            if (d == null)
            {
                return;
            }
            // The identifier is shared, while both meshes are cloned.
            DFNModelID = d.DFNModelID;
            Name = d.Name;
            PropertyID = d.PropertyID;
            DFNEntity = d.DFNEntity?.Clone() as Mesh;
            DFNAppliedEntity = d.DFNAppliedEntity?.Clone() as Mesh;
        }

        /// <summary>
        /// Only the applied mesh changes; DFNEntity keeps the unplaced source geometry.
        /// </summary>
        public void UpdateAppliedEntity(Mesh m)
        {
            DFNAppliedEntity = m;
        }

        public DFNToolModelID DFNModelID { get; private set; }
        public string Name { get; private set; }
        public string PropertyID { get; private set; }
        public Mesh DFNEntity { get; private set; }
        public Mesh DFNAppliedEntity { get; private set; }
    }
}
