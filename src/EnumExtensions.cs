/*
 * Finds the field named by the value's ToString and returns its StringValue text. For example,
 * EHttpMethod.POST gives "POST".
 */
using System;
using System.Reflection;

namespace Dratalor.API
{
    public static class EnumExtensions
    {
        public static string GetStringValue(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field.GetCustomAttribute<StringValueAttribute>().Value;
        }
    }
}
