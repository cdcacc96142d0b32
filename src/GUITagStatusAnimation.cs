/*
 * Cycles a tag badge through a list of statuses. tags and spriteNames are dictionaries filled by
 * the caller; each position pairs a GUITagStatusType with a sprite name. Play shows the first
 * entry. With two or more entries, Update fades tagSprite's alpha from from toward to along curve
 * over duration seconds, then moves to the next entry, wrapping to 0, and raises onChange. Label
 * text comes from Localization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUITagStatusAnimation : MonoBehaviour
{
    private const string Red_Tag_Status = "Red Tag";
    private const string Green_Tag_Status = "Green Tag";
    private const string Black_Tag_Status = "Black Tag";
    private const string Violet_Tag_Status = "Violet Tag";

    public UISprite tagSprite;
    public UILabel statusLabel;
    public UILabel optionLabel;
    public float duration = 1.35f;
    public float delay;
    [Range( 0.00f, 1.00f )] public float from;
    public AnimationCurve curve = new AnimationCurve( new Keyframe[] { new Keyframe( 0.00f, 0.00f ), new Keyframe( 1.00f, 1.00f ) } );
    [Range( 0.00f, 1.00f )] public float to = 1.00f;
    /// <summary>
    /// Keys in both dictionaries must run from 0 to Count-1, because entries are looked up by index
    /// directly. A missing key throws KeyNotFoundException.
    /// </summary>
    public Dictionary<int, GUITagStatusType> tags = new Dictionary<int, GUITagStatusType>();
    public Dictionary<int, string> spriteNames = new Dictionary<int, string>();

    private bool isPlaying;
    private float countTimes;
    private int index;
    /// <summary>
    /// Holds the span to minus from, computed in Play; later changes to from or to take effect only
    /// on the next Play.
    /// </summary>
    private float average;

    public Action onChange;
    
    private Baton mBaton;

    /// <summary>
    /// Sets the sprite and status label from code; optionLabel comes separately through
    /// BatonOption.
    /// </summary>
    public void InitSet( UISprite _tagSprite, UILabel _statusLabel )
    {
        tagSprite = _tagSprite;
        statusLabel = _statusLabel;
    }

    private void Update()
    {
        if ( isPlaying == true )
        {
            countTimes += Time.deltaTime / duration;
            // With from 0, to 1 and the default linear curve, alpha halfway through is 0 + 1 × 0.5
            // = 0.5.
            float stableAlpha = from + average * curve.Evaluate( countTimes );
            tagSprite.alpha = stableAlpha;

            // At the end of each fade the next tag is shown and countTimes restarts, so alpha
            // jumps back to from each cycle.
            if ( countTimes >= 1.00f )
            {
                if ( ++index >= tags.Count )
                {
                    index = 0;
                }

                tagSprite.spriteName = spriteNames[index];
                statusLabel.text = getTagStatusName( tags[index] );

                // Labels are swapped only when a Baton has been set; otherwise statusLabel is left
                // as it is.
                if ( mBaton != null )
                    PlayOptionTag( tags[index] );

                if ( onChange != null )
                    onChange.Invoke();

                countTimes = 0.00f;
            }
        }
    }

    public void Play()
    {
        average = to - from;
        Reset();

        // The sprite is turned on first and hidden again when there are no tags, so an empty list
        // leaves the badge off.
        tagSprite.gameObject.SetActive( true );

        if ( tags.Count <= 0 )
        {
            tagSprite.gameObject.SetActive( false );
        }
        else if ( tags.Count > 0 && tags.Count < 2 )
        {
            tagSprite.spriteName = spriteNames[index];
            statusLabel.text = getTagStatusName( tags[index] );

            if ( mBaton != null )
            {
                PlayOptionTag( tags[index] );
            }
        }
        else
        {
            // With two or more tags, the Baton label swap is not applied to the first entry; it
            // first runs on the first change in Update.
            tagSprite.spriteName = spriteNames[index];
            statusLabel.text = getTagStatusName( tags[index] );
            isPlaying = true;
        }
    }

    public void Stop()
    {
        // index and countTimes are kept as they are; Play resets them.
        isPlaying = false;

        tagSprite.gameObject.SetActive( false );
    }

    public void Reset()
    {
        index = 0;
        countTimes = 0.00f;
    }

    public void Clear()
    {
        // Empties both dictionaries, so a following Play hides the badge.
        spriteNames.Clear();
        tags.Clear();
    }

    /// <summary>
    /// Accepts only the listed statuses and throws ArgumentOutOfRangeException for any other value.
    /// The localisation key is built from the enum name; for example, Over_Rep looks up
    /// Over_Rep_tag.
    /// </summary>
    public string getTagStatusName( GUITagStatusType _status )
    {
        switch ( _status )
        {
            case GUITagStatusType.In_Band:
            case GUITagStatusType.Feat:
            case GUITagStatusType.Over_Rep:
            case GUITagStatusType.Select:
            case GUITagStatusType.No_Soul:
            case GUITagStatusType.Not_Friend:
            case GUITagStatusType.New:
            case GUITagStatusType.Option:
            break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        return Localization.Get( _status.ToString() + "_tag" );
    }

    /// <summary>
    /// Maps each status to one of four sprite names. Option reads mBaton.HasFixedOption, so
    /// BatonOption must be called first.
    /// </summary>
    public string getTagSpriteName( GUITagStatusType _status )
    {
        string tempName = string.Empty;

        switch ( _status )
        {
            case GUITagStatusType.In_Band:
            {
                tempName = Black_Tag_Status;
            }
            break;
            
            case GUITagStatusType.Feat:
            {
                tempName = Black_Tag_Status;
            }
            break;
            
            case GUITagStatusType.Over_Rep:
            {
                tempName = Red_Tag_Status;
            }
            break;
            
            case GUITagStatusType.Select:
            {
                tempName = Green_Tag_Status;
            }
            break;
            
            case GUITagStatusType.No_Soul:
            {
                tempName = Red_Tag_Status;
            }
            break;
            
            case GUITagStatusType.Not_Friend:
            {
                tempName = Black_Tag_Status;
            }
            break;
            
            case GUITagStatusType.New:
            {
                tempName = Red_Tag_Status;
            }
            break;
            
            case GUITagStatusType.Option:
            {
                if ( mBaton.HasFixedOption == true )
                    tempName = Violet_Tag_Status;
                else
                    tempName = Green_Tag_Status;
            }
            break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        return tempName;
    }

    /// <summary>
    /// Shows exactly one of the two labels: optionLabel for Option, statusLabel for anything else.
    /// </summary>
    private void PlayOptionTag( GUITagStatusType _tag )
    {
        if ( _tag == GUITagStatusType.Option )
        {
            statusLabel.gameObject.SetActive( false );
            optionLabel.gameObject.SetActive( true );
        }
        else
        {
            statusLabel.gameObject.SetActive( true );
            optionLabel.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Setting a Baton turns on the label swapping in Play and Update.
    /// </summary>
    public void BatonOption( Baton _baton, UILabel _optionLabel )
    {
        mBaton = _baton;
        optionLabel = _optionLabel;
    }

}
