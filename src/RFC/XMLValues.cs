using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RFC.StageFactors;

namespace RFC
{
    /// <summary>
    /// Writes the values of an object's public members to a project XML element, and reads them
    /// back: plain values as text, stages by UID, library properties by ID, objects that convert
    /// themselves (<see cref="IXMLConvertible"/>) and named model values (<see cref="ModelValues"/>)
    /// in child elements of their own, lists item by item and other data objects member by member.
    /// </summary>
    public static class XMLValues
    {
        private const int MAX_DEPTH = 8;
        private const string STAGE_BEFORE_FIRST = "BEFORE_FIRST";
        private const string STAGE_AFTER_LAST = "AFTER_LAST";

        /// <summary>
        /// Writes every member of the object (except those named in <paramref name="skip"/>) as a
        /// child of the element.
        /// </summary>
        public static XObjectElement WriteMembers(object o, XObjectElement x, XDocumentWithMetadata xDoc, params string[] skip)
        {
            WriteMembers(o, x.Element, xDoc, 0, skip);
            return x;
        }

        /// <summary>
        /// Reads back what <see cref="WriteMembers(object, XObjectElement, XDocumentWithMetadata, string[])"/>
        /// wrote; a member without a child keeps its value. Stages are found in the project's list
        /// and properties in its library.
        /// </summary>
        public static void ReadMembers(object o, XObjectElement x, XDocumentWithMetadata xDoc, IStagedProject project, params string[] skip)
        {
            if (x == null)
                return;
            ReadMembers(o, x.Element, xDoc, project, 0, skip);
        }

        /// <summary>
        /// The project an object belongs to: the first of its fields that holds one; null if none.
        /// </summary>
        public static IStagedProject FindProject(object o)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(IStagedProject).IsAssignableFrom(f.FieldType) && f.GetValue(o) is IStagedProject p)
                        return p;
            }
            return null;
        }

        /// <summary>
        /// The text of a stage reference: its UID, or the name of a sentinel.
        /// </summary>
        public static string StageToText(Stage s)
        {
            if (s == null)
                return "";
            if (s == Stage.BEFORE_FIRST)
                return STAGE_BEFORE_FIRST;
            if (s == Stage.AFTER_LAST)
                return STAGE_AFTER_LAST;
            return s.UID;
        }

        /// <summary>
        /// The stage a reference names: a sentinel, or the project's stage with that UID (null
        /// when there is none).
        /// </summary>
        public static Stage StageFromText(string text, IStagedProject project)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            if (text == STAGE_BEFORE_FIRST)
                return Stage.BEFORE_FIRST;
            if (text == STAGE_AFTER_LAST)
                return Stage.AFTER_LAST;
            return project?.Stages.FirstOrDefault(s => s.UID == text);
        }

        /// <summary>
        /// The library property with the ID in the project; null if there is none.
        /// </summary>
        public static PropertyData PropertyFromID(string id, IStagedProject project)
        {
            if (string.IsNullOrEmpty(id) || !(project is RS3.RS3Project p))
                return null;
            return p.PropertyLibrary.FirstOrDefault(q => q.ID == id);
        }

        private static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        /// <summary>
        /// Data objects whose members are written: the program's and the framework's own classes
        /// and the geometry values, but not the project, its graph, its nodes or materials.
        /// </summary>
        private static bool IsDataObject(Type t)
        {
            if (!t.IsClass || t.IsAbstract && !typeof(IXMLConvertible).IsAssignableFrom(t))
                return false;
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(IStagedProject).IsAssignableFrom(t) || typeof(Project).IsAssignableFrom(t)
                || typeof(CAD3DGraph).IsAssignableFrom(t) || typeof(CAD3DNode).IsAssignableFrom(t) || typeof(RS3.MaterialData).IsAssignableFrom(t)
                || t == typeof(Units))
                return false;
            string ns = t.Namespace ?? "";
            return ns == "RFC" || ns.StartsWith("RFC.") || ns == "RS3" || ns.StartsWith("RS3.") || ns == "devDept.Geometry";
        }

        private static readonly Dictionary<(string, Type), Type> WrittenTypes = new Dictionary<(string, Type), Type>();

        private class Member
        {
            public string Name;
            public Type Type;
            public Func<object, object> Get;
            public Action<object, object> Set;
        }

        private static List<Member> Members(Type type)
        {
            var members = new List<Member>();
            var names = new HashSet<string>();
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null || !names.Add(p.Name))
                    continue;
                MethodInfo setter = p.GetSetMethod(true);
                // A property without a setter is part of the object only when it keeps a value of
                // its own (an auto-property's backing field, which is then set); otherwise it is
                // worked out from others.
                FieldInfo backing = setter == null ? BackingField(p) : null;
                if (setter == null && backing == null)
                    continue;
                Action<object, object> set;
                if (setter != null)
                    set = (o, v) => p.SetValue(o, v);
                else
                    set = (o, v) => backing.SetValue(o, v);
                members.Add(new Member
                {
                    Name = p.Name,
                    Type = p.PropertyType,
                    Get = o => p.GetValue(o),
                    Set = set,
                });
            }
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!names.Add(f.Name))
                    continue;
                members.Add(new Member
                {
                    Name = f.Name,
                    Type = f.FieldType,
                    Get = o => f.GetValue(o),
                    Set = f.IsInitOnly ? null : (Action<object, object>)((o, v) => f.SetValue(o, v)),
                });
            }
            // The named values of a model are kept in a private field.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType != typeof(ModelValues))
                        continue;
                    string name = f.Name.TrimStart('_');
                    if (!names.Add(name))
                        continue;
                    members.Add(new Member { Name = name, Type = f.FieldType, Get = o => f.GetValue(o) });
                }
            }
            return members;
        }

        private static FieldInfo BackingField(PropertyInfo p)
        {
            for (Type t = p.DeclaringType; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField("<" + p.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                    return f;
            }
            return null;
        }

        private static string ToText(object value)
        {
            if (value is DateTime d)
                return d.ToBinary().ToString(CultureInfo.InvariantCulture);
            if (value is double v)
                return v.ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        private static object FromText(string text, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (text.Length == 0)
                    return null;
                type = underlying;
            }
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(DateTime))
                return DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static XElement NewElement(string name, Type type)
        {
            return new XObjectElement(name, type).Element;
        }

        private static void WriteMembers(object o, XElement x, XDocumentWithMetadata xDoc, int depth, string[] skip)
        {
            foreach (Member m in Members(o.GetType()))
            {
                if (skip.Contains(m.Name))
                    continue;
                object value;
                try
                {
                    value = m.Get(o);
                }
                catch (Exception)
                {
                    // A value the object cannot give in its present state is not part of it.
                    continue;
                }
                if (value == o)
                    continue;
                if (IsSimple(m.Type) && m.Set == null)
                    continue;
                XElement child = WriteValue(m.Name, m.Type, value, xDoc, depth);
                if (child != null)
                    x.Add(child);
            }
        }

        private static XElement WriteValue(string name, Type type, object value, XDocumentWithMetadata xDoc, int depth)
        {
            if (IsSimple(type))
            {
                XElement simple = NewElement(name, type);
                simple.Value = ToText(value);
                return simple;
            }
            if (typeof(Stage).IsAssignableFrom(type))
                return new XObjectElement(name, typeof(Stage), StageToText((Stage)value)).Element;
            if (typeof(PropertyData).IsAssignableFrom(type))
                return new XObjectElement(name, typeof(PropertyData), ((PropertyData)value)?.ID ?? "").Element;
            if (value == null || depth >= MAX_DEPTH)
                return null;
            if (value is ModelValues values)
                return values.toXML(new XObjectElement(name, type)).Element;
            if (value is IXMLConvertible convertible)
                return convertible.toXML(new XObjectElement(name, value.GetType()), xDoc).Element;
            if (value is IList list && ListItemType(type) is Type itemType)
            {
                XElement xList = NewElement(name, type);
                foreach (object item in list)
                {
                    XElement xItem = WriteValue("Item", itemType, item, xDoc, depth + 1);
                    xList.Add(xItem ?? NewElement("Item", itemType));
                }
                return xList;
            }
            if (IsDataObject(value.GetType()))
            {
                XElement child = NewElement(name, value.GetType());
                WriteMembers(value, child, xDoc, depth + 1, new string[0]);
                return child;
            }
            return null;
        }

        private static void ReadMembers(object o, XElement x, XDocumentWithMetadata xDoc, IStagedProject project, int depth, string[] skip)
        {
            foreach (Member m in Members(o.GetType()))
            {
                if (skip.Contains(m.Name))
                    continue;
                XElement child = x.Element(m.Name);
                if (child == null)
                    continue;
                object current;
                try
                {
                    current = m.Get(o);
                }
                catch (Exception)
                {
                    continue;
                }
                if (current == o)
                    continue;
                bool read = ReadValue(child, m.Type, current, xDoc, project, depth, out object value);
                if (read && m.Set != null && !ReferenceEquals(value, current))
                    m.Set(o, value);
            }
        }

        /// <summary>
        /// Reads one value: a new value for plain values and references, the filled current
        /// object for objects (a new one when there was none). False when nothing could be read.
        /// </summary>
        private static bool ReadValue(XElement x, Type type, object current, XDocumentWithMetadata xDoc, IStagedProject project, int depth, out object value)
        {
            value = current;
            if (IsSimple(type))
            {
                value = FromText(x.Value, type);
                return true;
            }
            if (typeof(Stage).IsAssignableFrom(type))
            {
                value = StageFromText(x.Value, project);
                return true;
            }
            if (typeof(PropertyData).IsAssignableFrom(type))
            {
                value = PropertyFromID(x.Value, project);
                return true;
            }
            if (depth >= MAX_DEPTH)
                return false;
            if (current == null)
            {
                current = Create(WrittenType(x, type));
                if (current == null)
                    return false;
                value = current;
            }
            if (current is ModelValues values)
            {
                values.fromXML(new XObjectElement(x));
                return true;
            }
            if (current is IXMLConvertible convertible)
            {
                convertible.fromXML(new XObjectElement(x), xDoc);
                return true;
            }
            if (current is IList list && ListItemType(type) is Type itemType)
            {
                var items = new List<object>();
                foreach (XElement xItem in x.Elements("Item"))
                {
                    if (!ReadValue(xItem, itemType, null, xDoc, project, depth + 1, out object item))
                        return false;
                    items.Add(item);
                }
                list.Clear();
                foreach (object item in items)
                    list.Add(item);
                return true;
            }
            if (IsDataObject(current.GetType()))
            {
                ReadMembers(current, x, xDoc, project, depth + 1, new string[0]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The type of a list's items: the list type's one generic argument; null for another type.
        /// </summary>
        private static Type ListItemType(Type listType)
        {
            if (!listType.IsGenericType || listType.GetGenericArguments().Length != 1 || !typeof(IList).IsAssignableFrom(listType))
                return null;
            return listType.GetGenericArguments()[0];
        }

        /// <summary>
        /// The type an element was written for (its "type" attribute names a subtype of the
        /// declared type, of the same assembly), else the declared type.
        /// </summary>
        private static Type WrittenType(XElement x, Type declared)
        {
            string name = (string)x.Attribute("type");
            if (string.IsNullOrEmpty(name) || name == declared.Name || name == declared.ToString())
                return declared;
            Type written;
            lock (WrittenTypes)
            {
                if (!WrittenTypes.TryGetValue((name, declared), out written))
                {
                    written = declared.Assembly.GetTypes().FirstOrDefault(t => (t.ToString() == name || t.Name == name) && declared.IsAssignableFrom(t));
                    WrittenTypes[(name, declared)] = written;
                }
            }
            return written ?? declared;
        }

        /// <summary>
        /// A new object of a data type: through its constructor without arguments, else with its
        /// members unset (they are read next); null for a type that is no data object.
        /// </summary>
        private static object Create(Type type)
        {
            if (!IsDataObject(type) || type.IsAbstract)
                return null;
            if (type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
