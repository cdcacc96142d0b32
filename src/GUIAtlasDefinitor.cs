/*
 * Assigns one atlas to the UISprite on a root transform and to every UISprite beneath it.
 * AtlasDefine picks the root (parent, or this object's transform when unset) and handles it, then
 * Find walks all descendants depth-first.
 */
using UnityEngine;

public class GUIAtlasDefinitor : MonoBehaviour
{
    public UIAtlas atlas;
    public Transform parent;

    public void AtlasDefine()
    {
        if ( parent == null )
            parent = this.transform;

        UISprite mSprite = parent.gameObject.GetComponent<UISprite>();

        if ( mSprite != null )
        {
            if ( atlas != null )
                mSprite.atlas = atlas;
        }

        Find( parent );
    }

    public void Find( Transform _parent )
    {
        for ( int i = 0; i < _parent.childCount; i++ )
        {
            UISprite mSprite = _parent.GetChild( i ).gameObject.GetComponent<UISprite>();
            
            if ( mSprite != null )
            {
                // The logged number is the child's position under its own parent, counted from 1,
                // not a running count over the whole tree.
                Debug.Log( "Execute: " + (i + 1) + " name: " + mSprite.name );

                if ( atlas != null )
                    mSprite.atlas = atlas;
            }

            Find( _parent.GetChild( i ) );
        }
    }
}
