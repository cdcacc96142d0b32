/*
 * Finds every UILabel under this object and switches those using the from font to the to font,
 * logging each change.
 */
using UnityEngine;

public class GUIChangeFontInspector : MonoBehaviour
{
    public Font from;
    public Font to;
    public UILabel[] labels;

    public void Execute()
    {
        // The true argument includes inactive children, and each run overwrites the inspector
        // array with the new result.
        labels = this.transform.gameObject.GetComponentsInChildren<UILabel>( true );

        Debug.Log( "Found Labels : " + labels.Length );

        for ( int i = 0; i < labels.Length; i++ )
        {
            if ( labels[i].trueTypeFont == from )
            {
                labels[i].trueTypeFont = to;

                Debug.Log( labels[i].name + " was changed : " + ( from != null ? from.name : "null" ) + " to : " + to.name );
            }
        }
    }
}
