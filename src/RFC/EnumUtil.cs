using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace RFC
{
    /// <summary>
    /// Helpers over the members of an enum type.
    /// </summary>
    public static class EnumUtil<T> where T : struct, Enum
    {
        /// <summary>
        /// The enum's members in the order they are declared.
        /// </summary>
        public static IEnumerable<T> GetEnumMembers()
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .OrderBy(f => f.MetadataToken)
                .Select(f => (T)f.GetValue(null))
                .ToList();
        }
    }

    /// <summary>
    /// Extension methods on enum values.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the member's [Description] attribute, or the member's name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }

    /// <summary>
    /// Extension methods on strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces each space at the end of the string with an underscore ("a b  " gives "a b__").
        /// </summary>
        public static string ReplaceTrailingSpaceWithUnderscore(this string s)
        {
            int end = s.Length;
            while (end > 0 && s[end - 1] == ' ')
                end--;
            return s.Substring(0, end) + new string('_', s.Length - end);
        }
    }

    /// <summary>
    /// Extension methods on keyed collections.
    /// </summary>
    public static class KeyedCollectionExtensions
    {
        /// <summary>
        /// Finds the item with the key without changing the collection; false (and the default
        /// item) when there is none.
        /// </summary>
        public static bool ReadOnlyTryGetValue<TKey, TItem>(this System.Collections.ObjectModel.KeyedCollection<TKey, TItem> collection, TKey key, out TItem item)
        {
            return collection.TryGetValue(key, out item);
        }
    }
}
