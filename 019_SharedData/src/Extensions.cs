using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SharedData
{
    public static class StringExtensions
    {
        public static bool IgnoreCaseEquals(this string source, string value)
        {
            return string.Equals(source, value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IgnoreCaseContains(this string source, string value)
        {
            return source != null && value != null && source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // True when every value stands in the source, in any letter case.
        public static bool IgnoreCaseContains(this string source, params string[] values)
        {
            return values.All(source.IgnoreCaseContains);
        }

        public static int IgnoreCaseIndexOf(this string source, string value)
        {
            return source.IndexOf(value, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class EnumExtensions
    {
        // The [Description] of an enum value, or its name when it has none.
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }

    public static class TypeExtensions
    {
        // The values of a type's public static string fields and constants, in declaration order.
        public static IEnumerable<string> GetAllValues(this Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static)
                       .Where(f => f.FieldType == typeof(string))
                       .Select(f => (string)f.GetValue(null));
        }
    }

    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
