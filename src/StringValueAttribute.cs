using System;

namespace Dratalor.API
{
    /// <summary>
    /// The text an enum member stands for on the wire; read with GetStringValue.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
