using System;

public static class EnumHelper
{
    /// <summary>
    /// Parses an enum member's name, case-sensitively; an unknown name throws. Called both as
    /// EnumHelper.Parse&lt;T&gt;(text) and as text.Parse&lt;T&gt;().
    /// </summary>
    public static T Parse<T>(this string text)
    {
        return (T)Enum.Parse(typeof(T), text);
    }
}
