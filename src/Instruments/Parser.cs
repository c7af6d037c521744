/*
 * Converts values to and from SCPI text. Outgoing values are formatted with the invariant culture,
 * except enums, which use the text of their ScpiEnum attribute when one is present. Incoming
 * replies are trimmed, then either mapped back to an enum member through the same attribute or
 * converted to the target type.
 */
namespace Keysight.HiSlip.Client.Instruments
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    public static class Parser
    {
        public static string GetScpiValue(object value)
        {
            if (!(value is Enum))
            {
                // Non-enum values use the invariant culture, so decimals always reach the
                // instrument with a point.
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            return GetValue((Enum)value);
        }

        internal static string GetValue(Enum value)
        {
            var targetType = value.GetType();
            var memberName = Enum.GetName(targetType, value);

            FieldInfo field = targetType.GetField(memberName);
            // A field without a ScpiEnum attribute falls back to the member name from ToString.
            return field.GetCustomAttributes(typeof(ScpiEnumAttribute), false).Cast<ScpiEnumAttribute>().FirstOrDefault()?.Value ?? value.ToString();
        }

        public static T Parse<T>(string value)
        {
            return (T)Parse(value, typeof(T));
        }

        public static object Parse(string value, Type type)
        {
            // Trimming removes surrounding whitespace, including a trailing newline, before either
            // enum or type conversion.
            value = value.Trim();
            if (type.IsEnum)
            {
                return ParseEnum(value, type);
            }

            // Convert.ChangeType uses the invariant culture, as the instrument's replies do, and
            // throws FormatException on text it cannot parse.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static object ParseEnum(string value, Type enumType)
        {
            FieldInfo fieldInfo = enumType.GetFields()
                                            .Where(c => Attribute.IsDefined(c, typeof(ScpiEnumAttribute)))
                                            .FirstOrDefault(f => f.GetCustomAttributes(typeof(ScpiEnumAttribute), false).Cast<ScpiEnumAttribute>().First().Value == value);

            // When no attribute text matches, the raw reply is tried as a member name, so
            // Enum.Parse throws if it is neither.
            return Enum.Parse(enumType, fieldInfo?.Name ?? value);
        }
    }
}
