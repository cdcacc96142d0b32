/*
 * Flip-book animation for a UISprite. Play collects every sprite name in the sprite's atlas once
 * and sorts them. Update then steps spriteName through that list at fps frames per second. At the
 * end of the list it pauses for betweenDelay via Invoke, resets to the first frame, and resumes
 * only if loop is set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class -- GUISpriteAnimation
/// </summary>
public class GUISpriteAnimation : MonoBehaviour
{
    public float betweenDelay;

    public int fps = 30;
    public bool loop = true;

    int index;
    UISprite mSprite;
    List<string> mSpriteNames = new List<string>();
    float times;
    bool isPlay;

    public void Play()
    {
        CancelInvoke( "BetweenDelaying" );

        index = 0;
        times = 0f;

        if ( mSprite == null ) 
            mSprite = GetComponent<UISprite>();

        // Names are gathered only on the first Play, so later atlas changes are not picked up.
        if ( mSpriteNames.Count <= 0 )
        {
            var sprites = mSprite.atlas.spriteList;

            foreach ( var sprite in sprites )
            {
                mSpriteNames.Add( sprite.name );
            }

            // Sorting is by string, not by number, so frame order follows the names' text order.
            mSpriteNames.Sort();
        }

        isPlay = true;
    }

    void Update()
    {
        if ( isPlay == true )
        {
            times += Time.deltaTime;
            var frameTime = 1f / fps;

            if ( times >= frameTime )
            {
                // Time left over past frameTime is discarded, so each frame lasts at least 1/fps,
                // about 0.033 s at 30.
                times = 0f;

                // Play does not draw index 0, so the first tick shows the second name. Stepping
                // past the last name ends the cycle without drawing.
                if ( ++index >= mSpriteNames.Count )
                {
                    isPlay = false;
                    Invoke( "BetweenDelaying", betweenDelay );
                }
                else
                {
                    mSprite.spriteName = mSpriteNames[index];
                }
            }
        }
    }

    /// <summary>
    /// Stop.
    /// </summary>
    public void Stop()
    {
        // Returns early if Play was never called, because the sprite is looked up only there.
        if ( mSprite == null )
            return;
        
        CancelInvoke( "BetweenDelaying" );

        isPlay = false;
        mSprite.spriteName = mSpriteNames[0];
    }

    /// <summary>
    /// Reset.
    /// </summary>
    public void Reset()
    {
        times = 0f;
        index = 0;
        mSprite.spriteName = mSpriteNames[0];
    }

    void BetweenDelaying()
    {
        Reset();
        
        // The pause is taken even when loop is false; the sprite is then left on the first frame.
        isPlay = loop;
    }

    public bool IsPlaying 
    {
        get { return this.isPlay; }
    }
}
