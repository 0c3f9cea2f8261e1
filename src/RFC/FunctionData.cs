using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;

namespace RFC
{
    /// <summary>
    /// A named, user-defined function of the project (a strength or stiffness function), identified by
    /// its UUID.
    /// </summary>
    public abstract class FunctionData : PropertyChangedRaiser
    {
        public string UUID { get; set; }

        public string Name { get; set; }

        public abstract FunctionData clone();

        public abstract void copyProperties(FunctionData to_copy);
    }

    /// <summary>
    /// A property whose rows can be imported from a table: the columns it accepts.
    /// </summary>
    public interface IImportableProperty
    {
        List<string> AllowedEntries { get; set; }

        string DisplayNameOfType { get; }
    }

    /// <summary>
    /// An observable collection whose bulk changes raise a single reset notification.
    /// </summary>
    public class DelayedObservableCollection<T> : ObservableCollection<T>
    {
        private bool _delayed;

        /// <summary>
        /// Replaces the items with the given ones and notifies once.
        /// </summary>
        public void ClearAndAddRange(IEnumerable<T> items)
        {
            var copy = new List<T>(items);
            _delayed = true;
            try
            {
                Clear();
                foreach (T item in copy)
                    Add(item);
            }
            finally
            {
                _delayed = false;
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_delayed)
                base.OnCollectionChanged(e);
        }
    }

    /// <summary>
    /// Helpers for the labels of properties and enum values.
    /// </summary>
    public static class EnumViewConverter
    {
        /// <summary>
        /// The value of an enum whose file label (see <see cref="PropertyLabels.GetEnumFileLabel"/>) is given.
        /// </summary>
        public static object GetEnumValueFromFileLabel(Type enumType, string label)
        {
            return Enum.Parse(enumType, label);
        }

        /// <summary>
        /// The text an enum value is shown with: its [Description], or else its name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            return value.GetDescription();
        }
    }

    public static class PropertyLabels
    {
        /// <summary>
        /// The label an enum value is saved under in project files: its name.
        /// </summary>
        public static string GetEnumFileLabel(this Enum value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Adds the display name of a property of the given type (its DisplayName, or else its name).
        /// </summary>
        public static void AddDisplayNameToList(this List<string> list, Type owner, string propertyName)
        {
            PropertyInfo property = owner.GetProperty(propertyName);
            list.Add(property.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? propertyName);
        }
    }

    /// <summary>
    /// The project's library of functions that properties select by UUID; saved in the project file.
    /// </summary>
    public abstract class FunctionLibrary : IXMLConvertible
    {
        public abstract XObjectElement toXML(XObjectElement xLibrary, XDocumentWithMetadata xDoc);

        public abstract void fromXML(XObjectElement xLibrary, XDocumentWithMetadata xDoc);
    }
}
