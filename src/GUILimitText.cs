using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Class -- GUILimitText
/// </summary>
public class GUILimitText
{
    /// <summary>
    /// Get the specified _text, _lenght and _cut.
    /// </summary>
    /// <param name="_text">Text.</param>
    /// <param name="_lenght">Lenght.</param>
    /// <param name="_cut">Cut.</param>
    public static string Get( string _text, int _lenght, int _cut = 3 )
    {
        // Null or empty input returns string.Empty.
        string r = string.Empty;

        if ( string.IsNullOrEmpty( _text ) == false )
        {
            // Over the limit, the text is cut to _lenght - _cut characters and padded with _cut
            // dots. Get("abcdefgh", 6) gives "abc...".
            if ( _text.Length > _lenght )
            {
                string temp = string.Empty;
                for ( int i = 0; i < _cut; i++ )
                    temp += ".";

                // This must be non-negative. When _cut is greater than _lenght, Remove throws
                // ArgumentOutOfRangeException.
                int endIndex = _lenght - _cut;
                r = _text.Remove( endIndex );
                r = r.Insert( endIndex, temp );
            }
            else
            {
                r = _text;
            }
        }

        return r;
    }
}
