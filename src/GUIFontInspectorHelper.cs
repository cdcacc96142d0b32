/*
 * Walks a transform hierarchy depth-first from root (this object when unset) and settles the
 * true-type font on each UILabel, using depth 11 or 12 as the marker for which font belongs. A
 * label with no font gets one picked by its depth. A label whose font name matches either known
 * name is pointed at the matching Font field and given that font's depth.
 */
using UnityEngine;

public class GUIFontInspectorHelper : MonoBehaviour
{
    public Transform root;
    public Font kingthings_petrock;
    public Font arial;

    public void Execute()
    {
        if ( root == null )
            root = this.transform;

        Find();
    }

    private void Find()
    {
        Recursive( root );
    }
    
    private void Recursive( Transform _trans )
    {
        UILabel mLabel = _trans.gameObject.GetComponent<UILabel>();

        if ( mLabel != null )
        {
            // A label with no font and a depth other than 11 or 12 is left untouched.
            if ( mLabel.trueTypeFont == null )
            {
                if ( mLabel.depth == 11 )
                {
                    mLabel.trueTypeFont = kingthings_petrock;
                    mLabel.depth = 11;
                }

                if ( mLabel.depth == 12 )
                {
                    mLabel.trueTypeFont = arial;
                    mLabel.depth = 12;
                }
            }
            else
            {
                Debug.Log( "Found : " + mLabel.name + " Font: " + mLabel.trueTypeFont.name + " Depth: " + mLabel.depth );

                if ( mLabel.trueTypeFont.name.Equals( "Kingthings_Petrock" ) == true )
                {
                    mLabel.trueTypeFont = kingthings_petrock;
                    mLabel.depth = 11;
                }

                // Both name checks run in turn, so this one reads the font the first check may
                // have just assigned.
                if ( mLabel.trueTypeFont.name.Equals( "Arial" ) == true )
                {
                    mLabel.trueTypeFont = arial;
                    mLabel.depth = 12;
                }
            }
        }

        for ( int i = 0; i < _trans.childCount; i++ )
        {
            Recursive( _trans.GetChild( i ) );
        }
    }
}
