/*
 * Fills the labels, textures and sprites of a full-size card view from a stored value, through
 * virtual steps that subclasses can override for each card kind. mValue holds the shown object,
 * and the musician steps cast it to Character, so they suit only Character values.
 * SetValueOnMusician needs mLargeImage and mFriend set first. It writes the text fields, then
 * calls SetValueOnMusicianType to pick the background and frame, then SetLevelInfo and
 * SetLevelBgSprite. SetValueOnStart fetches the shared sound object into mySound.
 */
using System;
using UnityEngine;

public class GUIFullcardBasePanel : MonoBehaviour
{
    /// <summary>
    /// Resources paths of the frame prefabs; SetValueOnMusicianType loads one of the first five
    /// according to the instrument type.
    /// </summary>
    private const string STRING_FRAME_PATH = "GUI/FullCard/Prefab/Red Card Frame";
    private const string PERCUSSION_FRAME_PATH = "GUI/FullCard/Prefab/Green Card Frame";
    private const string WIND_FRAME_PATH = "GUI/FullCard/Prefab/Blue Card Frame";
    private const string KEYBOARD_FRAME_PATH = "GUI/FullCard/Prefab/Violet Card Frame";
    private const string MYSTERY_FRAME_PATH = "GUI/FullCard/Prefab/Mystery Card Frame";
    private const string BATON_FRAME_PATH = "GUI/FullCard/Prefab/Baton Card Frame";
    private const string PHANTOMKEY_FRAME_PATH = "GUI/FullCard/Prefab/Phantomkey Card Frame";

    // Object type
    public enum CardType
    {
        /// <summary>
        /// Stored in mCardType; SetLevelInfo throws for any value outside these three.
        /// </summary>
        Musician,
        Baton,
        Phantomkey,
    }

    /// <summary>
    /// Serializable so Unity shows these nested fields as one group in the inspector.
    /// </summary>
    [Serializable]
    public class InnerLevelLabels
    {
        public Transform infoPanels;
        public UILabel LevelLabel;
        public UILabel maxLevelLabel;
        public UILabel maxLevelNameLabel;
    }
    // common //
    public UIPanel backEffectLayerPanel;
    public UIPanel characterLayerPanel;
    public UIPanel frontEffectLayerPanel;
    public UIPanel nameBoxLayerPanel;
    public UIPanel frameLayerPanel;

    public UITexture characterTexture;
    public UITexture backgroundTexture;
    public UILabel bonusLabel;
    public UILabel nameLabel;
    public UILabel nickNameLabel;

    public UILabel musicianHpLabel;
    public UILabel musicianRecLabel;
    public UILabel musicianAtkLabel;
    public UILabel musicianCriLabel;

    public UILabel skillNameLabel;
    public UILabel skillDescriptionLabel;
    public UISprite expSprite;
    public UILabel expLabel;
    public UILabel expPercentLabel;
    public UISprite genreSprite;

    public UITable optionTable;
    // common //

    protected CardType mCardType;
    protected GUIMainSound mySound;
    /// <summary>
    /// When non-null, SetValueOnMusician shows this friend's username in expLabel in place of the
    /// experience numbers.
    /// </summary>
    protected FriendData mFriend;
    /// <summary>
    /// The shown object; SetValueOnMusician and SetValueOnMusicianType cast it to Character and
    /// throw InvalidCastException for any other type.
    /// </summary>
    protected object mValue;
    protected Texture mLargeImage;

    // 랜덤 교환 아이템인지.
    private bool isRandomShopItem = false;
    // 바통 진화 아이템인지.
    private bool isEvolutionItem = false;
    public object Value { get { return mValue; } }
    public bool IsRandomShopItem
    {
        get { return this.isRandomShopItem; }
        set { this.isRandomShopItem = value; }
    }
    public bool IsEvolutionItem
    {
        get { return this.isEvolutionItem; }
        set { this.isEvolutionItem = value; }
    }

    public Action onStartFinished;
    public Action onCloseFinished;
    protected Action onInsideCloseFinished;

    protected virtual void SetValueOnStart()
    {
        mySound = Singleton<GUIMainSound>.Instance;
    }

    protected virtual void SetValueOnMusician()
    {
        Character m = (Character)mValue;

        characterTexture.mainTexture = mLargeImage;
        // MakePixelPerfect resizes the widget to the texture's native size, so mLargeImage must
        // already hold the image.
        characterTexture.MakePixelPerfect();
        nameLabel.text = m.Name;
        nickNameLabel.text = "Instrument Of " + m.Class;
        bonusLabel.text = "don't have any bonus";
        // "#,0" adds group separators and no decimals, e.g. 12345 becomes "12,345" under a culture
        // using commas.
        musicianHpLabel.text = m.Hp.ToString("#,0");
        musicianRecLabel.text = m.Rec.ToString("#,0");
        musicianAtkLabel.text = m.Atk.ToString("#,0");
        // "P0" shows a fraction as a whole percent, e.g. 0.156 shows as about 16%.
        musicianCriLabel.text = m.Critical.ToString("P0");

        if (m.HasSkill)
        {
            skillNameLabel.text = m.Skill.Name.ToUpper();
            skillDescriptionLabel.text = m.Skill.Description.ToUpper();
        }
        else
        {
            skillNameLabel.text = "SKILL EMPTY";
            skillDescriptionLabel.text = string.Empty;
        }

        // A card of the player's own shows experience progress; a friend's card shows the friend's
        // name with an empty bar.
        if(mFriend == null)
        {
            // fillAmount takes 0 to 1, so ExpPercent is used as a fraction: 0.42 fills 42% of the
            // bar and prints as 42% below.
            expSprite.fillAmount = m.ExpPercent;
            expLabel.text = m.Exp.ToString("#,0") + " / " + m.NextLevelExp.ToString("#,0");

            expPercentLabel.text = m.ExpPercent.ToString("P0");    
        }else
        {
            expSprite.fillAmount = 0;
            expLabel.text = this.mFriend.username;
            expPercentLabel.text = string.Empty;    
        }
        
        // Black text on kid cards and white otherwise, matching the kid or black background loaded
        // in SetValueOnMusicianType.
        Color bgColor = m.Age != Age.Kid ? Color.white : Color.black;
        expLabel.color = bgColor;
        expPercentLabel.color = bgColor;

        SetValueOnMusicianType(m.MusicianType);

        // In this class SetLevelInfo only checks mCardType and SetLevelBgSprite is empty;
        // subclasses fill them in.
        SetLevelInfo();
        SetLevelBgSprite();
    }

    protected virtual void SetValueOnBaton()
    {
        // Setting repositionNow and calling Reposition lays the option rows out now, not on the
        // table's next update.
        this.optionTable.repositionNow = true;
        this.optionTable.Reposition();
    }

    protected virtual void SetValueOnPhantomkey()
    {}

    protected virtual void SetValueOnMusicianType(MusicalInstrument _type)
    {
        // The Character is still read for Age, which picks the background, while _type picks the
        // frame and bar color.
        Character c = (Character)mValue;
        GUISpriteNameResident sn = GUISpriteNameResident.Instance;
        ResourcePathBeta p = ResourcePathBeta.Instance;

        Texture2D bgTexture = null;
        GameObject frameObject = null;

        if (c.Age == Age.Kid)
        {
            // Resources.Load gives null for a missing asset, and the as-cast gives null for a
            // wrong type, leaving the background empty.
            bgTexture = Resources.Load(p.CARD_BG_KID_TEXTURE) as Texture2D;
        }else
        {
            bgTexture = Resources.Load(p.CARD_BG_BLACK_TEXTURE) as Texture2D;
        }

        // Any instrument value without a case throws here, before the background texture is
        // assigned.
        switch(_type)
        {
            case MusicalInstrument.String:
                expSprite.color = sn.Card_Exp_String_Color;
                frameObject = Resources.Load(STRING_FRAME_PATH) as GameObject;
                break;
            case MusicalInstrument.Percussion:
                expSprite.color = sn.Card_Exp_Percussion_Color;
                frameObject = Resources.Load(PERCUSSION_FRAME_PATH) as GameObject;
                break;
            case MusicalInstrument.Wind:
                expSprite.color = sn.Card_Exp_Wind_Color;
                frameObject = Resources.Load(WIND_FRAME_PATH) as GameObject;
                break;
            case MusicalInstrument.Keyboard:
                expSprite.color = sn.Card_Exp_Keyboard_Color;
                frameObject = Resources.Load(KEYBOARD_FRAME_PATH) as GameObject;
                break;
            case MusicalInstrument.Mystery:
                expSprite.color = sn.Card_Exp_Mystery_Color;
                frameObject = Resources.Load(MYSTERY_FRAME_PATH) as GameObject;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        backgroundTexture.mainTexture = bgTexture;

        // A missing prefab leaves frameObject null and the frame is skipped.
        if (frameObject != null)
        {
            Transform frameTransform = NGUITools.AddChild(frameLayerPanel.gameObject, frameObject).transform;
            // Copies this panel's layer onto the new frame and its children so the same camera
            // renders it.
            NGUITools.SetLayer(frameTransform.gameObject, gameObject.layer);
        }
    }

    protected virtual void SetValueOnGenreType(Genre _genre)
    {
        GUISpriteNameResident sn = GUISpriteNameResident.Instance;

        // Any genre without a case throws ArgumentOutOfRangeException.
        switch(_genre)
        {
            case Genre.None:
                genreSprite.spriteName = sn.Card_None_Gold_Genre;
                break;
            case Genre.Rock:
                genreSprite.spriteName = sn.Card_Rock_Genre;
                break;
            case Genre.Jazz:
                genreSprite.spriteName = sn.Card_Pop_Genre;
                break;
            case Genre.Classic:
                genreSprite.spriteName = sn.Card_Classic_Genre;
                break;
            case Genre.Country:
                genreSprite.spriteName = sn.Card_Country_Genre;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Overload for non-musician cards; Musician only logs a message and leaves the sprite as it
    /// was.
    /// </summary>
    protected virtual void SetValueOnGenreType(CardType _cardType)
    {
        GUISpriteNameResident sn = GUISpriteNameResident.Instance;

        switch (_cardType)
        {
            case CardType.Baton:
                genreSprite.spriteName = sn.Card_Baton_Genre;
                break;
            case CardType.Phantomkey:
                genreSprite.spriteName = sn.Card_Phantomkey_Genre;
                break;
            default:
                Debug.Log("case not match!!");
                break;
        }
    }

    protected virtual void SetLevelInfo()
    {
        switch (mCardType)
        {
            case CardType.Musician:
                break;
            case CardType.Baton:
                break;
            case CardType.Phantomkey:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    protected virtual void SetLevelBgSprite()
    {}
}
