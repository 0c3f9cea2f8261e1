using System;
using System.Collections.Generic;

namespace RFC
{
    /// <summary>
    /// An object whose properties the property editor shows as a tree.
    /// </summary>
    public interface IRFCProperty
    {
        RFCPropertyTree buildTree(IStagedProject proj);
    }

    /// <summary>
    /// The views of the property editor that a tree node can be shown in.
    /// </summary>
    public enum eRFCPropertyTreeFilters
    {
        commonly_searched,
        Plot,
    }

    /// <summary>
    /// Keeps a node out of one of the editor's views.
    /// </summary>
    public class RFCPropertyNotFilter
    {
        public RFCPropertyNotFilter(eRFCPropertyTreeFilters filter)
        {
            Filter = filter;
        }

        public eRFCPropertyTreeFilters Filter { get; private set; }
    }

    /// <summary>
    /// The tree of an object's properties that the property editor shows. Each node names a property
    /// of the owner (or a heading) and may carry a view it belongs to or is kept out of.
    /// </summary>
    public class RFCPropertyTree
    {
        /// <summary>
        /// One node: its parent's index (-1 for the root's children), the property name and its views.
        /// </summary>
        public class Node
        {
            public int Parent;
            public string Name;
            public eRFCPropertyTreeFilters? Filter;
            public RFCPropertyNotFilter NotFilter;
            public RFCPropertyTree SubTree;
        }

        private readonly List<Node> _nodes = new List<Node>();

        public RFCPropertyTree(IRFCProperty owner)
        {
            Owner = owner;
        }

        public IRFCProperty Owner { get; private set; }

        public IReadOnlyList<Node> Nodes => _nodes;

        public int AddNodeToRoot(string name)
        {
            return Add(new Node { Parent = -1, Name = name });
        }

        public int AddNodeToRoot(string name, eRFCPropertyTreeFilters filter)
        {
            return Add(new Node { Parent = -1, Name = name, Filter = filter });
        }

        public int AddNodeAsChild(int parent, string name)
        {
            return Add(new Node { Parent = parent, Name = name });
        }

        public int AddNodeAsChild(int parent, string name, eRFCPropertyTreeFilters filter)
        {
            return Add(new Node { Parent = parent, Name = name, Filter = filter });
        }

        public int AddNodeAsChild(int parent, string name, RFCPropertyNotFilter notFilter)
        {
            return Add(new Node { Parent = parent, Name = name, NotFilter = notFilter });
        }

        /// <summary>
        /// Adds another object's tree under the root.
        /// </summary>
        public int AddSubTreeToRoot(RFCPropertyTree subTree)
        {
            return Add(new Node { Parent = -1, SubTree = subTree });
        }

        private int Add(Node node)
        {
            _nodes.Add(node);
            return _nodes.Count - 1;
        }
    }

    /// <summary>
    /// How the property editor labels a property, the range it accepts, its unit, and the key used
    /// when older files are upgraded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayPropertyAttribute : Attribute
    {
        public DisplayPropertyAttribute(string displayName, string key)
        {
            DisplayName = displayName;
            Key = key;
        }

        public DisplayPropertyAttribute(string displayName, string range, Unit.UnitType UnitCategory, string upgrade_key)
            : this(displayName, upgrade_key)
        {
            Range = range;
            this.UnitCategory = UnitCategory;
        }

        public string DisplayName { get; private set; }
        public string Key { get; private set; }
        public string Range { get; private set; }
        public Unit.UnitType UnitCategory { get; private set; }
    }

    /// <summary>
    /// Whether the property can be found by the editor's search and shown in its browser.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SearchablePropertyAttribute : Attribute
    {
        public SearchablePropertyAttribute(bool Searchable, bool Browseable)
        {
            this.Searchable = Searchable;
            this.Browseable = Browseable;
        }

        public bool Searchable { get; private set; }
        public bool Browseable { get; private set; }
    }

    /// <summary>
    /// A change of this property rebuilds the editor's tree.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ResettingPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// The property is edited with a list of the enum's values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ComboPropertyAttribute : Attribute
    {
        public ComboPropertyAttribute(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType { get; private set; }
    }

    /// <summary>
    /// The property is edited in a dialog of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SubDialogPropertyAttribute : Attribute
    {
    }
}
