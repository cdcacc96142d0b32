using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class StringExtensions
{
    static readonly Regex namedField = new Regex(@"\{(\w+)(?::([^}]*))?\}");

    /// <summary>
    /// Like string.Format, with names instead of indexes: "{percent}" or "{percent:0.0}" is replaced
    /// by that entry of values. Names that values lacks stay as they are.
    /// </summary>
    public static string FormatNamed(this string format, Dictionary<string, object> values)
    {
        return namedField.Replace(format, match =>
        {
            object value;
            if (!values.TryGetValue(match.Groups[1].Value, out value))
            {
                return match.Value;
            }
            return string.Format("{0" + (match.Groups[2].Success ? ":" + match.Groups[2].Value : "") + "}", value);
        });
    }
}
