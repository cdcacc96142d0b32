/*
 * Shows a full-size card popup for one musician, baton or phantomkey. A FadeIn overload records
 * the card kind and its data, then SetValueOnStart hides the panel, spawns any effect prefabs
 * found for the card's uid, and calls the kind-specific setter. That setter fills labels, frame,
 * background and level info inside the large-image loader callback, picks the scroll view and
 * detail-paper draggable, and after a short coroutine wait the string FadeIn starts the scale,
 * alpha and mask tweens. When the scale tween ends the paper fades in, and FFPS_Finished reorders
 * render queues, shows the hidden effects, starts the max-level label loop run from Update, and
 * enables clicks. A click runs FadeOut, whose scale tween ends in OnCloseFinished, which fires the
 * close callbacks and destroys the popup.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GUIFullCardMainPanel : GUIBaseFadePanel
{
    #region INNER ENUM

    /// <summary>
    /// Selects which data object (mCharacter, mBaton or mPhantomkey) every setter reads; the other
    /// two stay unset for the life of the panel.
    /// </summary>
    private enum CardType
    {
        Musician,
        Baton,
        Phantomkey
    }

    #endregion INNER ENUM

    #region CONSTANS

    /// <summary>
    /// Frame prefabs loaded with Resources.Load, so each path is relative to a Resources folder;
    /// musicians pick one of five by instrument, while batons and phantomkeys each have a single
    /// frame.
    /// </summary>
    private const string STRING_FRAME_PATH = "GUI/FullCard/Prefab/Red Card Frame";
    private const string PERCUSSION_FRAME_PATH = "GUI/FullCard/Prefab/Green Card Frame";
    private const string WIND_FRAME_PATH = "GUI/FullCard/Prefab/Blue Card Frame";
    private const string KEYBOARD_FRAME_PATH = "GUI/FullCard/Prefab/Violet Card Frame";
    private const string MYSTERY_FRAME_PATH = "GUI/FullCard/Prefab/Mystery Card Frame";
    private const string BATON_FRAME_PATH = "GUI/FullCard/Prefab/Baton Card Frame";
    private const string PHANTOMKEY_FRAME_PATH = "GUI/FullCard/Prefab/Phantomkey Card Frame";

    #endregion CONSTANS

    /// <summary>
    /// Set by the public FadeIn overloads before any other step; SetLevelInfo, SetLevelBgSprite,
    /// CreateEffect, IsLevelMax and PlayLevelMaxAlpha all branch on it.
    /// </summary>
    private CardType mCardType;

    #region INSPECTOR UI POPUP

    //===============================================================================
    //                               UI POPUP
    //===============================================================================
    public TweenScale mainScaler;
    public TweenAlpha mainAlpher;
    public TweenAlpha maskEffectAlpher;

    /// <summary>
    /// Timing, curve and from/to values copied into the tweens by the PlayMainScaleOnTween,
    /// PlayMainAlphaOnTween, PlayMaskEffectAlphaOnTween and PlayGenreScaleOnTween methods each time
    /// they run.
    /// </summary>
    [SerializeField]
    public InnerMainScaleValue mainScaleVal;
    [SerializeField]
    public GUIAlphaValue mainAlphaVal;
    [SerializeField]
    public GUIAlphaValue maskEffectAlphaVal;
    [SerializeField]
    public InnerButtonScaleValue genreButtonScaleVal;

    /// <summary>
    /// Read only by PlaySpriteEffectOnAlphaCustom, which fades the sprite renderers of the sprite
    /// effect from start to end.
    /// </summary>
    [SerializeField]
    public GUIAlphaValue spriteEffectAlphaVal;

    /// <summary>
    /// Draw order runs back effect, character, front effect, name box; UpdateLayer sets each later
    /// panel's starting render queue from the one before it.
    /// </summary>
    public UIPanel backEffectLayerPanel;
    public UIPanel characterLayerPanel;
    public UIPanel frontEffectLayerPanel;
    public UIPanel nameBoxLayerPanel;
    public UIPanel frameLayerPanel;

    public UITexture backgroundTexture;
    public UITexture characterTexture;

    public UILabel nameLabel;
    public UILabel nickNameLabel;
    public UISprite genreSprite;
    
    /// <summary>
    /// Both are fetched from genreSprite only in the musician path, so they stay null for batons
    /// and phantomkeys and the genre click is never hooked for them.
    /// </summary>
    private TweenScale genreScaler;
    private GUIOnButtonItemSelected btnGenre;

    /// <summary>
    /// Musicians use musicianPaperDraggable; batons and phantomkeys share otherPaperDraggable.
    /// </summary>
    public GUIFullcardDetailPaperDraggable musicianPaperDraggable;
    public GUIFullcardDetailPaperDraggable otherPaperDraggable;

    /// <summary>
    /// Both are assigned inside the image-loader callbacks, and FadeIn(string) and PlayOnTween use
    /// them, so the callback must have run before the tweens start.
    /// </summary>
    private GUIFullcardDetailPaperDraggable mPaperDraggable;
    private UIScrollView mScrollView;

    //="musician info panel"
    public UILabel bonusLabel;
    public Transform musicianInfoPanels;
    public UILabel musicianHpLabel;
    public UILabel musicianRecLabel;
    public UILabel musicianAtkLabel;
    public UILabel musicianCriLabel;

    public UILabel skillNameLabel;
    public UILabel skillDescriptionLabel;

    //="baton info panel"

    public Transform batonInfoPanels;
    public UITable optionTable;

    public UILabel batonHpLabel;
    public UILabel batonRecLabel;
    public UILabel batonAtkLabel;
    public UILabel batonCriLabel;

    public UILabel optionLabel;
    public UISprite optionTabBarSprite;

    //=="phantomkey info panel"
    public Transform phantomkeyInfoPanels;
    public UILabel positiveBuffNameLabel;
    public UILabel positiveBuffDescriptionLabel;
    public UILabel negativeBuffNameLabel;
    public UILabel negativeBuffDescriptionLabel;

    //=="reputation"
    public UISprite reputationSprite;
    public UILabel reputationLabel;

    //="experience bar"
    public UISprite expSprite;
    public UILabel expLabel;
    public UILabel expPercentLabel;

    public UISprite levelBgSprite;

    // level
    public InnerLevelLabels generalLevels;
    /// <summary>
    /// generalLevels serves musicians and batons, phantomkeyLevels serves phantomkeys; SetLevelInfo
    /// shows one group's infoPanels and hides the other.
    /// </summary>
    public InnerLevelLabels phantomkeyLevels;

    /// <summary>
    /// Drives the alternating fade between the level numbers and the max-level label in Update.
    /// </summary>
    public InnerLevelMaxAlphaValue levelMaxVal;

    public UILabel durabilityLabel;
    public UILabel maxDurabilityLabel;

    public GUIFullcardGenreStatPanel genreStatPanel;

    [SerializeField]
    public GameObject optionSlotPrefab;
    /// <summary>
    /// One slot per baton option, created in SetValueOnBaton under optionTable.
    /// </summary>
    GUIFullcardBatonOptionSlot[] optionSlot;

    /// <summary>
    /// Gates OnClick; false until FFPS_Finished calls AllowClick(true), and false again during
    /// FadeOut and while the genre panel is open.
    /// </summary>
    private bool isAllowClick;

    #endregion INSPECTOR UI POPUP

    //===============================================================================
    //                              PRIVATE VARIABLE
    //===============================================================================

    private Character mCharacter;
    /// <summary>
    /// Only the object matching mCardType is set; mFriend is optional and, when present, replaces
    /// the musician's experience text with the friend's username.
    /// </summary>
    private Baton mBaton;
    private PhantomKey mPhantomkey;
    private FriendData mFriend;
    /// <summary>
    /// Effect instances created inactive by CreateEffect; they stay null when no prefab exists for
    /// the uid, and every play or close call skips null.
    /// </summary>
    private Transform frontEffect;
    private Transform backEffect;
    private Transform mSpriteEffect;
    /// <summary>
    /// Sprite renderers under mSpriteEffect, collected once so alpha and sorting order can be set
    /// on all of them in a loop.
    /// </summary>
    private SpriteRenderer[] mSpriteEffectRenders;

    /// <summary>
    /// When true the baton stats and an empty option count show "?"; it must be set through
    /// IsRandomShopItem before FadeIn(Baton), because the labels are written in the loader
    /// callback.
    /// </summary>
    private bool isRandomShopItem;
    /// <summary>
    /// Scratch list used only during GetSpriteRenderers; it is null outside that call.
    /// </summary>
    private List<SpriteRenderer> cacheSpriteRenders;
    /// <summary>
    /// Running total for GetChilds; callers must zero it before each count or totals accumulate
    /// across calls.
    /// </summary>
    private int getChildCount;

    // loop level
    private UIWidget loopParentLevelWidget;
    /// <summary>
    /// The two widgets swapped by the max-level loop: the parent of the level numbers and the
    /// max-level name label.
    /// </summary>
    private UIWidget loopMaxLevelWidget;
    /// <summary>
    /// Loop state for Update: average is to minus from, mCountTimes is the normalized time in the
    /// current cycle, mStarted tells which widget is fading, and mChanged allows one swap per
    /// cycle.
    /// </summary>
    private bool isPlayLevelmax;
    private float average;
    private float mCountTimes;
    private bool mStarted;
    private bool mChanged;

    //===============================================================================
    //                              PUBLIC FUNCTION POPUP
    //===============================================================================
    public static Color Convert(int r, int g, int b, int a)
    {
        // Maps 0-255 channel values to Unity's 0-1 range, e.g. (255, 128, 0, 255) gives about (1,
        // 0.502, 0, 1).
        return new Color(r / 255f , g / 255f , b / 255f , a / 255f);
    }

    /// <summary>
    /// Entry point for a musician card; _friend is optional and only changes the experience bar
    /// text.
    /// </summary>
    public void FadeIn(Character _character, FriendData _friend = null)
    {
        mCardType = CardType.Musician;
        mCharacter = _character;
        mFriend = _friend;

        SetValueOnStart();
    }

    /// <summary>
    /// Entry points for baton and phantomkey cards; each records the kind and data, then starts the
    /// same SetValueOnStart path.
    /// </summary>
    public void FadeIn(Baton _baton)
    {
        mCardType = CardType.Baton;
        mBaton = _baton;

        SetValueOnStart();
    }

    public void FadeIn(PhantomKey _phantomkey)
    {
        mCardType = CardType.Phantomkey;
        mPhantomkey = _phantomkey;

        SetValueOnStart();
    }

    /// <summary>
    /// Clicks are blocked first so a second click cannot restart the close; the scale tween's
    /// completion later calls OnCloseFinished, which destroys the panel.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);

        if (headTitle != null)
            headTitle.FadeOut();

        CloseEffect();
        StopLevelMaxAlpha();

        CloseSpriteEffect(mSpriteEffect);
    }

    /// <summary>
    /// Reached from WaitForDataStreaming once the content is laid out; the scrollbars are refreshed
    /// to fit the filled panels before the opening tweens start, and the input message is returned
    /// unchanged.
    /// </summary>
    override protected string FadeIn(string _msg)
    {
        mScrollView.UpdateScrollbars(true);
        if (btnGenre != null)
            btnGenre.onClick = OnGenreClick;

        PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// Left empty, so the inherited head-disc and main-map button handlers do nothing on this
    /// popup.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        
    }

    protected override void OnMainmapButtonClick()
    {
        
    }

    public override void AllowClick(bool _isAllow)
    {
        // Unity's overloaded equality treats a destroyed object as null, so this returns early
        // when a callback reaches the panel after Destroy.
        if (this == null)
            return;

        isAllowClick = _isAllow;

        if(btnGenre != null)
            btnGenre.AllowClick(_isAllow);
    }

    //===============================================================================
    //                              PRIVATE FUNCTION POPUP
    //===============================================================================
    protected override void SetValueOnStart()
    {
        // Falls back to a new GameObject with a GUIMainSound component when no instance exists, so
        // the later sound calls in OnClick and OnGenreClick have a target.
        mySound = GUIMainSound.Instance;

        if (mySound == null)
        {
            GameObject go = new GameObject("GUI Sound");
            mySound = go.AddComponent<GUIMainSound>();
        }

        // Panel and mask start fully transparent so nothing shows while the image loads; the alpha
        // tweens raise them later.
        gameObject.GetComponent<UIPanel>().alpha = 0;
        maskEffectAlpher.gameObject.GetComponent<UIRect>().alpha = 0;

        // Effects are created before the content setter so they exist, hidden, by the time
        // FFPS_Finished plays them.
        switch (mCardType)
        {
            case CardType.Musician:
                Debug.Log("card uid: " + mCharacter.Details.uid + " age: " + mCharacter.Age);
                CreateEffect(mCharacter.Details.uid);
                SetValueOnMusician();
                break;

            case CardType.Baton:
                Debug.Log("card uid: " + mBaton.Details.uid);
                CreateEffect(mBaton.Details.uid);
                SetValueOnBaton();
                break;

            case CardType.Phantomkey:
                Debug.Log("card uid: " + mPhantomkey.Details.uid);
                CreateEffect(mPhantomkey.Details.uid);
                SetValueOnPhantomkey();
                break;

            default:
                Debug.Log("case not match!!");
                break;
        }
    }

    /// <summary>
    /// The short wait gives the freshly filled widgets time to lay out before the string FadeIn
    /// refreshes scrollbars and starts the tweens.
    /// </summary>
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        FadeIn("edit..29/06/58");
    }

    void SetValueOnMusician()
    {
        // All content is filled inside the loader callback, so nothing below runs, and the popup
        // never opens, until the large character image arrives.
        DefaultImageLoader.Instance.LoadCharacterLarge(mCharacter, delegate(Texture2D image)
        {
            // character
            characterTexture.mainTexture = image;
            characterTexture.MakePixelPerfect();

            nameLabel.text = mCharacter.Name;
            nickNameLabel.text = mCharacter.Class.ToString().ToUpper();
            // Falls back to a fixed English text when the character has no inventory buff.
            bonusLabel.text = mCharacter.InventoryBuff != null ? mCharacter.InventoryBuff.Description : "don't have any bonus";

            // "#,0" groups thousands, e.g. 12345 shows as "12,345"; "P0" shows a fraction as a
            // whole percent, e.g. 0.25 as 25 percent.
            musicianHpLabel.text = mCharacter.Hp.ToString("#,0");
            musicianRecLabel.text = mCharacter.Rec.ToString("#,0");
            musicianAtkLabel.text = mCharacter.Atk.ToString("#,0");
            musicianCriLabel.text = mCharacter.Critical.ToString("P0");

            if (mCharacter.HasSkill)
            {
                skillNameLabel.text = mCharacter.Skill.Name.ToUpper();
                skillDescriptionLabel.text = mCharacter.Skill.Description.ToUpper();
            }
            else
            {
                skillNameLabel.text = "SKILL EMPTY";
                skillDescriptionLabel.text = string.Empty;
            }

            if (mFriend == null)
            {
                // A NaN experience ratio is shown as an empty bar with blank labels instead of
                // being passed to fillAmount.
                if (float.IsNaN(mCharacter.ExpPercent))
                {
                    expSprite.fillAmount = 0f;
                    expPercentLabel.text = string.Empty;
                    expLabel.text = string.Empty;
                }
                else
                {
                    expSprite.fillAmount = mCharacter.ExpPercent;
                    // At max level the text reads "MAX / MAX" while the bar still uses ExpPercent.
                    if (mCharacter.IsLevelMax)
                        expLabel.text = "MAX / MAX";
                    else
                        expLabel.text = mCharacter.Exp.ToString("#,0") + " / " + mCharacter.NextLevelExp.ToString("#,0");
                    expPercentLabel.text = mCharacter.ExpPercent.ToString("P0");
                }
            }
            else
            {
                // For a friend's musician the bar is empty and the label shows the friend's
                // username instead of experience.
                expSprite.fillAmount = 0f;
                expLabel.text = mFriend.username;
                expPercentLabel.text = string.Empty;
            }

            // Kid cards get the kid background texture in SetValueOnMusicianType, so experience
            // text switches to black there and stays white on the black background.
            Color textColor = mCharacter.Age == Age.Kid ? Color.black : Color.white;

            expLabel.color = textColor;
            expPercentLabel.color = textColor;

            SetValueOnMusicianType(mCharacter.MusicianType);
            SetValueOnGenreType(mCharacter.Genre);
            SetValueOnReputation(mCardType);

            // The scroll view is found by walking up from the musician info panels, so it is the
            // one that holds this card's detail content.
            mScrollView = NGUITools.FindInParents<UIScrollView>(musicianInfoPanels.gameObject);
            mPaperDraggable = musicianPaperDraggable;

            SetLevelInfo();
                
            genreScaler = genreSprite.GetComponent<TweenScale>();
            btnGenre = genreSprite.GetComponent<GUIOnButtonItemSelected>();

            // Activated before mPaperDraggable.Init, which runs on the now-active hierarchy.
            transform.gameObject.SetActive(true);

            mPaperDraggable.Init();
            // Same 0.135 second wait as the baton path; the phantomkey path instead waits a frame
            // first in AdjustScrollViewBound.
            StartCoroutine(WaitForDataStreaming(0.135f));
        });
    }

    private void SetValueOnBaton()
    {
        // Baton art is moved up and tilted 30 degrees about the z axis after being sized
        // pixel-perfect, since MakePixelPerfect only adjusts size.
        DefaultImageLoader.Instance.LoadBatonLarge(mBaton, delegate(Texture2D image)
        {
            characterTexture.mainTexture = image;
            characterTexture.MakePixelPerfect();
            characterTexture.transform.localPosition = new Vector3(0, 85, 0);
            characterTexture.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 30));

            nameLabel.text = mBaton.Name;
            nickNameLabel.text = "BATON";

            // baton stat setting
            string mCurrentHp = isRandomShopItem ? "?" : mBaton.Hp.ToString("#,0");
            string mCurrentRec = isRandomShopItem ? "?" : mBaton.Rec.ToString("#,0");
            string mCurrentAtk = isRandomShopItem ? "?" : mBaton.Atk.ToString("#,0");
            string mCurrentCri = isRandomShopItem ? "?" : mBaton.Critical.ToString("P0");

            batonHpLabel.text = mCurrentHp;
            batonRecLabel.text = mCurrentRec;
            batonAtkLabel.text = mCurrentAtk;
            batonCriLabel.text = mCurrentCri;

            //// fixed option
            int mIsFixOption = mBaton.HasFixedOption ? 1 : 0;

            // count option
            int countOption = mIsFixOption + mBaton.Options.Length;

            Debug.Log("Baton Count Max Option: " + countOption);

            // set option text
            if (countOption > 0)
            {
                // Example: a fixed option plus two dynamic options gives countOption 3 and the
                // text "+3 OPTION".
                optionLabel.text = "+" + countOption.ToString("#,0") + " OPTION";

                optionSlot = new GUIFullcardBatonOptionSlot[countOption];

                for (int i = 0; i < optionSlot.Length; i++)
                {
                    optionSlot[i] = FunctionBeta.CreatePrefab<GUIFullcardBatonOptionSlot>(optionSlotPrefab, optionTable.transform);
                    optionSlot[i].name = (i + 1) + "_Option Slot";


                    // Slot 0 takes the fixed option when there is one and the tab bar turns
                    // purple; otherwise it takes Options[0] with a brown tab bar. Later slots read
                    // Options[i - mIsFixOption], so with a fixed option slots 1 and 2 map to
                    // Options[0] and Options[1].
                    if (i == 0)
                    {
                        // Fixed Option
                        if (mBaton.HasFixedOption)
                        {
                            optionTabBarSprite.color = GUISpriteNameResident.Instance.Skill_Tab_Purple_Colour;
                            optionSlot[i].SetValueOnBatonOptionSlot(mBaton);
                        }
                        // Dynamic Option
                        else
                        {
                            optionTabBarSprite.color = GUISpriteNameResident.Instance.Skill_Tab_Brown_Colour;
                            optionSlot[i].SetValueOnBatonOptionSlot(mBaton.Options[i]);
                        }
                    }
                    else
                    {
                        optionSlot[i].SetValueOnBatonOptionSlot(mBaton.Options[i-mIsFixOption]);
                    }
                }
            }
            else
            {
                // With no options the table is hidden, and random shop items show "? OPTION"
                // instead of "0 OPTION".
                string txtMaxOption = isRandomShopItem ? "? OPTION" : "0 OPTION";
                optionLabel.text = txtMaxOption;

                optionTable.gameObject.SetActive(false);
            }

            //// set background and frame
            SetValueOnBatonType();
            // Passing the card type selects the CardType overload, which shows the baton icon
            // instead of a musical genre.
            SetValueOnGenreType(mCardType);
            SetValueOnReputation(mCardType);

            // Batons and phantomkeys share otherPaperDraggable, so the phantomkey panel is hidden
            // here to leave only baton details inside it.
            mScrollView = NGUITools.FindInParents<UIScrollView>(batonInfoPanels.gameObject);
            mPaperDraggable = otherPaperDraggable;

            phantomkeyInfoPanels.gameObject.SetActive(false);

            // Disabling the collider keeps the genre icon from receiving clicks on baton cards;
            // OnGenreClick reads mCharacter and is hooked only for musicians.
            genreSprite.collider.enabled = false;
            SetLevelInfo();

            // active necessary
            expSprite.gameObject.SetActive(false);
            transform.gameObject.SetActive(true);

            // Slots were added this frame, so the table is repositioned only when it has children;
            // the empty case was hidden above.
            if (optionTable.transform.childCount > 0)
            {
                optionTable.Reposition();
                optionTable.enabled = true;
            }

            mPaperDraggable.Init();
            StartCoroutine(WaitForDataStreaming(0.135f));
        });
    }

    private void SetValueOnPhantomkey()
    {
        // Phantomkeys show durability, buffs and their own level group instead of stats,
        // experience and reputation.
        DefaultImageLoader.Instance.LoadPhantomKeyLarge(mPhantomkey, delegate(Texture2D image)
        {
            characterTexture.mainTexture = image;
            characterTexture.MakePixelPerfect();

            nameLabel.text = mPhantomkey.Name;
            nickNameLabel.text = "PHANTOMKEY";

            durabilityLabel.text = mPhantomkey.Durability.ToString("#,0");
            maxDurabilityLabel.text = "/" + mPhantomkey.MaxDurability.ToString("#,0");

            // Zero or negative durability turns the current value red.
            if (mPhantomkey.Durability <= 0)
                durabilityLabel.color = Color.red;

            // A missing buff keeps its heading and shows the localized for_consume text in place
            // of a description.
            if (mPhantomkey.PositiveBuff != null)
            {
                positiveBuffNameLabel.text = "POSITIVE BUFF";
                positiveBuffDescriptionLabel.text = mPhantomkey.PositiveBuff.Description.ToUpper();
            }
            else
            {
                positiveBuffNameLabel.text = "POSITIVE BUFF";
                positiveBuffDescriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.for_consume);
            }
            
            if (mPhantomkey.NegativeBuff != null)
            {
                negativeBuffNameLabel.text = "NEGATIVE BUFF";
                negativeBuffDescriptionLabel.text = mPhantomkey.NegativeBuff.Description.ToUpper();
            }
            else
            {
                negativeBuffNameLabel.text = "NEGATIVE BUFF";
                negativeBuffDescriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.for_consume);
            }

            SetValueOnPhantomkeyType();
            SetValueOnGenreType(mCardType);

            mScrollView = NGUITools.FindInParents<UIScrollView>(phantomkeyInfoPanels.gameObject);
            mPaperDraggable = otherPaperDraggable;

            // The genre icon shows the phantomkey sprite only and must not open the genre stat
            // panel.
            genreSprite.collider.enabled = false;

            durabilityLabel.gameObject.SetActive(true);
            reputationSprite.gameObject.SetActive(false);

            SetLevelInfo();

            batonInfoPanels.gameObject.SetActive(false);
            // A first scrollbar update with only the phantomkey panel active;
            // AdjustScrollViewBound repeats it after the frame ends.
            mScrollView.UpdateScrollbars(true);

            expSprite.gameObject.SetActive(false);
            phantomkeyInfoPanels.gameObject.SetActive(true);
            batonInfoPanels.gameObject.SetActive(false);
            
            transform.gameObject.SetActive(true);

            mPaperDraggable.Init();
            // Waits for the end of frame before the usual streaming delay, so the scroll bounds
            // are measured after the phantomkey panel is laid out.
            StartCoroutine(AdjustScrollViewBound());
        });
    }

    /// <summary>
    /// Updates the scrollbars once the frame has rendered the newly activated panel, then continues
    /// with the same 0.135 second wait as the other card kinds.
    /// </summary>
    private IEnumerator AdjustScrollViewBound()
    {
        yield return new WaitForEndOfFrame();

        mScrollView.UpdateScrollbars(true);
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    /// <summary>
    /// At max level the numeric level group is hidden and the max-level name shown; otherwise level
    /// and max level are written and the name hidden. PlayLevelMaxAlpha later alternates these two
    /// widgets.
    /// </summary>
    private void SetLevelInfo()
    {
       switch (mCardType)
        {
            case CardType.Musician:
                if (mCharacter.IsLevelMax)
                {
                    generalLevels.LevelLabel.transform.parent.gameObject.SetActive(false);
                    generalLevels.maxLevelNameLabel.gameObject.SetActive(true);
                }
                else
                {
                    // "0,0" pads to at least two digits and groups thousands, e.g. level 5 shows
                    // "05" and 1200 shows "1,200".
                    generalLevels.LevelLabel.text = mCharacter.Level.ToString("0,0");
                    generalLevels.maxLevelLabel.text = mCharacter.MaxLevel.ToString("0,0");
                    generalLevels.LevelLabel.transform.parent.gameObject.SetActive(true);
                    generalLevels.maxLevelNameLabel.gameObject.SetActive(false);
                }
                generalLevels.infoPanels.gameObject.SetActive(true);
                phantomkeyLevels.infoPanels.gameObject.SetActive(false);
                break;

            case CardType.Baton:
                if (mBaton.IsLevelMax)
                {
                    generalLevels.LevelLabel.transform.parent.gameObject.SetActive(false);
                    generalLevels.maxLevelNameLabel.gameObject.SetActive(true);
                }
                else
                {
                    generalLevels.LevelLabel.text = mBaton.Level.ToString("0,0");
                    // A baton's max level comes from Server.BatonMaxLevel rather than from the
                    // baton object.
                    generalLevels.maxLevelLabel.text = Server.BatonMaxLevel.ToString("0,0");
                    generalLevels.LevelLabel.transform.parent.gameObject.SetActive(true);
                    generalLevels.maxLevelNameLabel.gameObject.SetActive(false);
                }
                generalLevels.infoPanels.gameObject.SetActive(true);
                phantomkeyLevels.infoPanels.gameObject.SetActive(false);
                break;

            case CardType.Phantomkey:
                if (mPhantomkey.IsLevelMax)
                {
                    phantomkeyLevels.LevelLabel.transform.parent.gameObject.SetActive(false);
                    phantomkeyLevels.maxLevelNameLabel.gameObject.SetActive(true);
                }
                else
                {
                    // Phantomkeys use "#,0", so level 5 shows "5" without padding.
                    phantomkeyLevels.LevelLabel.text = mPhantomkey.Level.ToString("#,0");
                    phantomkeyLevels.maxLevelLabel.text = mPhantomkey.MaxLevel.ToString("#,0");
                    phantomkeyLevels.LevelLabel.transform.parent.gameObject.SetActive(true);
                    phantomkeyLevels.maxLevelNameLabel.gameObject.SetActive(false);
                }
                generalLevels.infoPanels.gameObject.SetActive(false);
                phantomkeyLevels.infoPanels.gameObject.SetActive(true);
                break;

            default:
                // An unknown card kind throws instead of leaving both level groups in an undefined
                // state.
                throw new ArgumentOutOfRangeException();
        }

        SetLevelBgSprite();
    }

    /// <summary>
    /// Musicians and batons share the gold level background; phantomkeys use the black one.
    /// </summary>
    private void SetLevelBgSprite()
    {
        GUISpriteNameResident mSpr = GUISpriteNameResident.Instance;

        switch (mCardType)
        {
            case CardType.Musician:
            case CardType.Baton:
                levelBgSprite.spriteName = mSpr.Card_None_Gold_Genre;
                break;

            case CardType.Phantomkey:
                levelBgSprite.spriteName = mSpr.Card_None_Black_Genre;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Background depends on age, while bar colour and frame prefab depend on instrument; an
    /// instrument outside the five cases throws before the background is assigned.
    /// </summary>
    void SetValueOnMusicianType(MusicalInstrument _type)
    {
        GUISpriteNameResident mSpr = GUISpriteNameResident.Instance;

        ResourcePathBeta mPathBeta = ResourcePathBeta.Instance;

        Texture2D backgroundCharacterTexture2D = null;
        GameObject tmpGO = null;

        if (mCharacter.Age == Age.Kid)
        {
            backgroundCharacterTexture2D = Resources.Load(mPathBeta.CARD_BG_KID_TEXTURE) as Texture2D;
        }
        else
        {
            backgroundCharacterTexture2D = Resources.Load(mPathBeta.CARD_BG_BLACK_TEXTURE) as Texture2D;
        }

        switch (_type)
        {
            case MusicalInstrument.String:

                expSprite.color = mSpr.Card_Exp_String_Color;
                tmpGO = Resources.Load(STRING_FRAME_PATH) as GameObject;

                break;

            case MusicalInstrument.Percussion:
                
                expSprite.color = mSpr.Card_Exp_Percussion_Color;
                tmpGO = Resources.Load(PERCUSSION_FRAME_PATH) as GameObject;

                break;

            case MusicalInstrument.Wind:

                expSprite.color = mSpr.Card_Exp_Wind_Color;
                tmpGO = Resources.Load(WIND_FRAME_PATH) as GameObject;

                break;

            case MusicalInstrument.Keyboard:

                expSprite.color = mSpr.Card_Exp_Keyboard_Color;
                tmpGO = Resources.Load(KEYBOARD_FRAME_PATH) as GameObject;

                break;

            case MusicalInstrument.Mystery:

                expSprite.color = mSpr.Card_Exp_Mystery_Color;
                tmpGO = Resources.Load(MYSTERY_FRAME_PATH) as GameObject;

                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        // set background
        backgroundTexture.mainTexture = backgroundCharacterTexture2D;

        // if (frame != null) Set Frame
        if (tmpGO != null)
        {
            // The frame is added as a child of frameLayerPanel and moved to this popup's layer so
            // the same camera renders it; a missing prefab skips the frame.
            Transform frame = NGUITools.AddChild(frameLayerPanel.gameObject, tmpGO).transform;
            NGUITools.SetLayer(frame.gameObject, gameObject.layer);
        }
    }

    /// <summary>
    /// Maps a musician's genre to its icon sprite; Genre.None uses the gold empty sprite, and
    /// OnGenreClick ignores that genre. Values outside these cases throw.
    /// </summary>
    void SetValueOnGenreType(Genre _genre)
    {
        GUISpriteNameResident mSpr = GUISpriteNameResident.Instance;

        switch (_genre)
        {
            case Genre.None:
                genreSprite.spriteName = mSpr.Card_None_Gold_Genre;
                break;

            case Genre.Rock:
                genreSprite.spriteName = mSpr.Card_Rock_Genre;
                break;

            case Genre.Jazz:
                genreSprite.spriteName = mSpr.Card_Pop_Genre;
                break;

            case Genre.Classic:
                genreSprite.spriteName = mSpr.Card_Classic_Genre;
                break;

            case Genre.Country:
                genreSprite.spriteName = mSpr.Card_Country_Genre;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    
    /// <summary>
    /// Icon for non-musician cards; a musician passed here only logs a message and leaves the
    /// sprite unchanged.
    /// </summary>
    void SetValueOnGenreType(CardType _cardType)
    {
        GUISpriteNameResident mSpr = GUISpriteNameResident.Instance;

        switch (_cardType)
        {
            case CardType.Baton:
                genreSprite.spriteName = mSpr.Card_Baton_Genre;
                break;

            case CardType.Phantomkey:
                genreSprite.spriteName = mSpr.Card_Phantomkey_Genre;
                break;

            default:
                Debug.Log("case not match!!");
                break;
        }
    }

    /// <summary>
    /// Phantomkey and baton cards share the black background and each add their one frame prefab,
    /// following the musician frame logic.
    /// </summary>
    void SetValueOnPhantomkeyType()
    {
        ResourcePathBeta mPathBeta = ResourcePathBeta.Instance;


        backgroundTexture.mainTexture = Resources.Load(mPathBeta.CARD_BG_BLACK_TEXTURE) as Texture2D;

        GameObject tmpGO = Resources.Load(PHANTOMKEY_FRAME_PATH) as GameObject;

        if (tmpGO != null)
        {
            Transform frame = NGUITools.AddChild(frameLayerPanel.gameObject, tmpGO).transform;
            NGUITools.SetLayer(frame.gameObject, gameObject.layer);
        }
    }

    void SetValueOnBatonType()
    {
        ResourcePathBeta mPathBeta = ResourcePathBeta.Instance;


        backgroundTexture.mainTexture = Resources.Load(mPathBeta.CARD_BG_BLACK_TEXTURE) as Texture2D;

        GameObject tmpGO = Resources.Load(BATON_FRAME_PATH) as GameObject;

        if (tmpGO != null)
        {
            Transform frame = NGUITools.AddChild(frameLayerPanel.gameObject, tmpGO).transform;
            NGUITools.SetLayer(frame.gameObject, gameObject.layer);
        }
    }

    /// <summary>
    /// Musician reputation shows the star count with a sprite chosen by class; batons show violet
    /// with a fixed option or gold otherwise; phantomkeys hide the sprite.
    /// </summary>
    void SetValueOnReputation(CardType _type)
    {
        GUISpriteNameResident mSpriteName = GUISpriteNameResident.Instance;

        switch (_type)
        {
            case CardType.Musician:

                reputationLabel.text = mCharacter.Star.ToString("#,0");

                switch (mCharacter.Class)
                {
                    case CharacterClass.Street:
                        reputationSprite.spriteName = mSpriteName.Card_Reputation_Copper;
                        break;

                    case CharacterClass.Pro:
                        reputationSprite.spriteName = mSpriteName.Card_Reputation_Silver;
                        break;

                    case CharacterClass.WorldClass:
                        reputationSprite.spriteName = mSpriteName.Card_Reputation_Gold;
                        break;

                    case CharacterClass.Legendary:
                        reputationSprite.spriteName = mSpriteName.Card_Reputation_Violet;
                        break;

                    default:
                        // A class outside the four listed throws.
                        throw new ArgumentOutOfRangeException();
                }
                break;

            case CardType.Baton:

                reputationLabel.text = mBaton.Stars.ToString("#,0");

                if (mBaton.HasFixedOption)
                {
                    reputationSprite.spriteName = mSpriteName.Card_Reputation_Violet;
                } 
                else
                {
                    reputationSprite.spriteName = mSpriteName.Card_Reputation_Gold;
                }
                break;

            case CardType.Phantomkey:
                reputationSprite.gameObject.SetActive(false);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Looks up front and back effect prefabs named by the card's uid under a per-kind folder; a
    /// missing prefab gives a null transform, which later play and close calls skip.
    /// </summary>
    void CreateEffect(string _uid)
    {
        if (mCardType == CardType.Musician)
        {
            GameObject frontGo = Resources.Load("GUI/Effects/Card/Musician/Front/" + _uid) as GameObject;
            GameObject backGo = Resources.Load("GUI/Effects/Card/Musician/Back/" + _uid) as GameObject;

            frontEffect = CreateEffect(frontGo, frontEffectLayerPanel);
            backEffect = CreateEffect(backGo, backEffectLayerPanel);

            mSpriteEffect = CreateSpriteEffect(_uid);
        }

        // Batons only get effects at max level, so lower-level batons keep null effect and
        // sprite-effect transforms.
        if (mCardType == CardType.Baton && mBaton.IsLevelMax)
        {
            GameObject frontGo = Resources.Load("GUI/Effects/Card/Baton/Front/" + _uid) as GameObject;
            GameObject backGo = Resources.Load("GUI/Effects/Card/Baton/Back/" + _uid) as GameObject;

            frontEffect = CreateEffect(frontGo, frontEffectLayerPanel);
            backEffect = CreateEffect(backGo, backEffectLayerPanel);

            mSpriteEffect = CreateSpriteEffect(_uid);
        }

        if (mCardType == CardType.Phantomkey)
        {
            GameObject frontGo = Resources.Load("GUI/Effects/Card/Phantomkey/Front/" + _uid) as GameObject;
            GameObject backGo = Resources.Load("GUI/Effects/Card/Phantomkey/Back/" + _uid) as GameObject;

            frontEffect = CreateEffect(frontGo, frontEffectLayerPanel);
            backEffect = CreateEffect(backGo, backEffectLayerPanel);

            mSpriteEffect = CreateSpriteEffect(_uid);
        }
    }

    /// <summary>
    /// this sprite effect is for custom alpha
    /// </summary>
    /// <param name="_uid"></param>
    /// <returns></returns>
    Transform CreateSpriteEffect(string _uid)
    {
        // Loads a per-kind sprite effect for the uid; with no prefab it returns null and leaves
        // mSpriteEffectRenders unchanged.
        GameObject src = null;

        if (mCardType == CardType.Musician)
            src = Resources.Load("GUI/Effects/Card/Musician/Sprite/" + _uid) as GameObject;

        if (mCardType == CardType.Baton)
            src = Resources.Load("GUI/Effects/Card/Baton/Sprite/" + _uid) as GameObject;

        if (mCardType == CardType.Phantomkey)
            src = Resources.Load("GUI/Effects/Card/Phantomkey/Sprite/" + _uid) as GameObject;

        if (src == null)
            return null;

        // The prefab's local transform is read before instantiating and reparenting, then written
        // back, so the instance keeps the offsets authored on the prefab.
        Vector3 localPos = src.transform.localPosition;
        Quaternion localRot = src.transform.localRotation;
        Vector3 localScaler = src.transform.localScale;

        GameObject dest = GameObject.Instantiate(src) as GameObject;
        Transform tfmDest = dest.transform;
        // Parented to the front effect panel so it draws with the front effects.
        tfmDest.parent = frontEffectLayerPanel.transform;

        NGUITools.SetLayer(tfmDest.gameObject, gameObject.layer);

        tfmDest.localPosition = localPos;
        tfmDest.localRotation = localRot;
        tfmDest.localScale = localScaler;

        // Created inactive and, below, with every sprite at alpha 0, so PlaySpriteEffect can fade
        // it in from invisible.
        tfmDest.gameObject.SetActive(false);

        // get renderers
        mSpriteEffectRenders = GetSpriteRenderers(tfmDest);

        // The array is never null after GetSpriteRenderers returns, so this check only matters
        // when the field was never filled.
        if (mSpriteEffectRenders != null)
            RecursiveSetAlpha(0f);

        return tfmDest;
    }

    /// <summary>
    /// Activates the sprite effect, then resets each renderer's sorting order to 0 and starts the
    /// custom alpha fade-in coroutine.
    /// </summary>
    void PlaySpriteEffect()
    {
        PlayEffect(mSpriteEffect);

        if (mSpriteEffectRenders != null)
        {
            RecursiveSetSortingLayer(0);
            StartCoroutine(PlaySpriteEffectOnAlphaCustom(true));
        }
    }

    /// <summary>
    /// Fills a fresh list through a depth-first walk and drops the list afterwards, so the returned
    /// array holds just this hierarchy's renderers.
    /// </summary>
    SpriteRenderer[] GetSpriteRenderers(Transform _parent)
    {
        // set to default
        cacheSpriteRenders = new List<SpriteRenderer>();

        SpriteRenderer[] okeshRender = RecursiveGet(_parent);

        cacheSpriteRenders = null;

        return okeshRender;
    }
    
    /// <summary>
    /// Adds the node's own renderer before its children, giving a depth-first pre-order; the inner
    /// calls' returned arrays are discarded and only the outermost copy is used.
    /// </summary>
    private SpriteRenderer[] RecursiveGet(Transform _parent)
    {
        SpriteRenderer getRender = _parent.gameObject.GetComponent<SpriteRenderer>();

        if (getRender != null)
            cacheSpriteRenders.Add(getRender);

        for (int i = 0; i < _parent.childCount; i++)
            RecursiveGet(_parent.GetChild(i));

        return cacheSpriteRenders.ToArray();
    }

    /// <summary>
    /// Sets only the alpha channel, keeping each renderer's RGB colour.
    /// </summary>
    private void RecursiveSetAlpha(float _alpha)
    {
        for (int i = 0; i < mSpriteEffectRenders.Length; i++)
        {
            Color tmpColour = mSpriteEffectRenders[i].color;
            tmpColour.a = _alpha;

            mSpriteEffectRenders[i].color = tmpColour;
        }
    }

    private void RecursiveSetSortingLayer(int _queue)
    {
        for (int i = 0; i < mSpriteEffectRenders.Length; i++)
        {
            mSpriteEffectRenders[i].sortingOrder = _queue;
        }
    }

    /// <summary>
    /// Hides the sprite effect on close without destroying it; the whole panel is destroyed after
    /// the close tween.
    /// </summary>
    void CloseSpriteEffect(Transform _effect)
    {
        if (_effect != null)
            _effect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Instantiates an effect prefab under a layer panel, inactive, keeping its authored local
    /// transform; returns null when the prefab is missing.
    /// </summary>
    Transform CreateEffect(GameObject _prefab, UIPanel _layer)
    {
        if (_prefab == null)
            return null;
        
        // The prefab's own local values are captured before AddChild and reapplied after it, so
        // the instance keeps the offsets authored on the prefab.
        Vector3 localPos = _prefab.transform.localPosition;
        Quaternion localRot = _prefab.transform.localRotation;
        Vector3 localScaler = _prefab.transform.localScale;

        Transform effect = NGUITools.AddChild(_layer.gameObject, _prefab).transform;
        NGUITools.SetLayer(effect.gameObject, gameObject.layer);

        effect.localPosition = localPos;
        effect.localRotation = localRot;
        effect.localScale = localScaler;

        // Effects stay hidden until FFPS_Finished, after UpdateLayer has set the panels' render
        // queues.
        effect.gameObject.SetActive(false);

        return effect;
    }

    /// <summary>
    /// Back is played before front, matching the panel draw order.
    /// </summary>
    void PlayEffect()
    {
        PlayEffect(backEffect);
        PlayEffect(frontEffect);
    }
    void PlayEffect(Transform _effect)
    {
        if (_effect != null)
        {
            UIPanel parent = _effect.parent.gameObject.GetComponent<UIPanel>();
            FixedRenderQueueGUI fixedRenderQueue = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();

            if (fixedRenderQueue == null)
                fixedRenderQueue = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();

            // Pins the effect's render queue to its parent panel's starting queue, so it draws in
            // the slot UpdateLayer gave that panel.
            fixedRenderQueue.queue = parent.startingRenderQueue;

            _effect.gameObject.SetActive(true);
        }
    }

    void CloseEffect()
    {
        CloseEffect(backEffect);
        CloseEffect(frontEffect);
    }
    void CloseEffect(Transform _effect)
    {
        if (_effect != null)
            _effect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Counts every descendant of _parent, not the node itself, e.g. two children that each have
    /// one child give 4; the count accumulates in getChildCount, which the caller resets.
    /// </summary>
    int GetChilds(Transform _parent)
    {
        for (int i = 0; i < _parent.childCount; i++)
        {
            getChildCount++;
            GetChilds(_parent.GetChild(i));
        }

        return getChildCount;
    }

    /// <summary>
    /// Chains render queues so each panel starts after everything under the one behind it. Example:
    /// back effect panel at 3000 with 4 descendants puts the character panel at 3004; a panel with
    /// no descendants leaves the next panel's queue untouched.
    /// </summary>
    void UpdateLayer()
    {
        // after finished

        getChildCount = 0;
        int child = GetChilds(backEffectLayerPanel.transform);
        if (child > 0)
        {
            characterLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
            characterLayerPanel.startingRenderQueue = backEffectLayerPanel.startingRenderQueue + child;
        }

        getChildCount = 0;
        child = GetChilds(characterLayerPanel.transform);
        if (child > 0)
        {
            frontEffectLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
            frontEffectLayerPanel.startingRenderQueue = characterLayerPanel.startingRenderQueue + child;
        }

        getChildCount = 0;
        child = GetChilds(frontEffectLayerPanel.transform);
        if (child > 0)
        {
            nameBoxLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
            nameBoxLayerPanel.startingRenderQueue = frontEffectLayerPanel.startingRenderQueue + child;
        }
    }

    //===============================================================================
    //                              ON TWEEN ANIMATION POPUP
    //===============================================================================

    protected override void PlayOnTween(bool _isFadeIn)
    {
        // Only the scale tween carries a completion callback: on opening it fades in the detail
        // paper, which then calls OnStartFinished; on closing it calls OnCloseFinished.
        if (_isFadeIn)
        {
            PlayMainScaleOnTween(true, delegate
            {
                mPaperDraggable.FadeIn(OnStartFinished);
            });
            PlayMainAlphaOnTween(true);
            PlayMaskEffectAlphaOnTween(true);
        }
        else
        {
            PlayMainScaleOnTween(false, OnCloseFinished);
            PlayMainAlphaOnTween(false);
            PlayMaskEffectAlphaOnTween(false);
        }
    }

    void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Clears earlier handlers so a callback from the previous direction, such as the paper
        // fade-in, does not fire when the tween is replayed to close.
        if (mainScaler.onFinished.Count > 0)
            mainScaler.onFinished.Clear();

        EventDelegate.Callback _onFinished = delegate
        {
            if (_callback != null) _callback();
        };

        if (_isFadeIn)
        {
            mainScaler.duration = mainScaleVal.durationIn;
            mainScaler.delay = mainScaleVal.delayIn;

            mainScaler.animationCurve = mainScaleVal.curveIn;

            mainScaler.from = mainScaleVal.start;
            mainScaler.to = mainScaleVal.max;

            mainScaler.enabled = true;

            // ResetToBeginning restarts from the new from value, so the tween runs fully even if a
            // previous run was mid-way.
            mainScaler.ResetToBeginning();
        }
        else
        {
            mainScaler.enabled = true;
            mainScaler.duration = mainScaleVal.durationOut;
            mainScaler.delay = mainScaleVal.delayOut;

            mainScaler.animationCurve = mainScaleVal.curveOut;

            mainScaler.from = mainScaleVal.max;
            mainScaler.to = mainScaleVal.end;

            mainScaler.enabled = true;

            mainScaler.ResetToBeginning();
        }

        // Added after the reset, so only this run's callback is attached.
        mainScaler.AddOnFinished(_onFinished);
    }

    /// <summary>
    /// Fade-in goes from the configured start alpha to 1; fade-out goes from 1 to the configured
    /// end alpha.
    /// </summary>
    void PlayMainAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (mainAlpher.onFinished.Count > 0)
            mainAlpher.onFinished.Clear();

        EventDelegate.Callback _onFinished = delegate
        {
            if (_callback != null) _callback();
        };

        if (_isFadeIn)
        {
            mainAlpher.duration = mainAlphaVal.durationIn;
            mainAlpher.delay = mainAlphaVal.delayIn;

            mainAlpher.animationCurve = mainAlphaVal.curveIn;
            mainAlpher.from = mainAlphaVal.start;
            mainAlpher.to = 1f;

            mainAlpher.enabled = true;

            mainAlpher.ResetToBeginning();
        }
        else
        {
            mainAlpher.duration = mainScaleVal.durationOut;
            mainAlpher.delay = mainScaleVal.delayOut;
            mainAlpher.animationCurve = mainScaleVal.curveOut;

            mainAlpher.from = 1f;
            mainAlpher.to = mainAlphaVal.end;

            mainAlpher.enabled = true;

            mainAlpher.ResetToBeginning();
        }

        mainAlpher.AddOnFinished(_onFinished);
    }

    /// <summary>
    /// The mask fades from start to end on opening and back from end to start on closing.
    /// </summary>
    void PlayMaskEffectAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (maskEffectAlpher.onFinished.Count > 0)
            maskEffectAlpher.onFinished.Clear();

        EventDelegate.Callback _onFinished = delegate
        {
            if (_callback != null) _callback();
        };

        if (_isFadeIn)
        {
            maskEffectAlpher.duration = maskEffectAlphaVal.durationIn;
            maskEffectAlpher.delay = maskEffectAlphaVal.delayIn;

            maskEffectAlpher.animationCurve = maskEffectAlphaVal.curveIn;
            maskEffectAlpher.from = maskEffectAlphaVal.start;
            maskEffectAlpher.to = maskEffectAlphaVal.end;

            maskEffectAlpher.enabled = true;

            maskEffectAlpher.ResetToBeginning();
        }
        else
        {
            maskEffectAlpher.duration = maskEffectAlphaVal.durationOut;
            maskEffectAlpher.delay = maskEffectAlphaVal.delayOut;

            maskEffectAlpher.animationCurve = maskEffectAlphaVal.curveOut;
            maskEffectAlpher.from = maskEffectAlphaVal.end;
            maskEffectAlpher.to = maskEffectAlphaVal.start;

            maskEffectAlpher.enabled = true;

            maskEffectAlpher.ResetToBeginning();
        }

        maskEffectAlpher.AddOnFinished(_onFinished);
    }

    /// <summary>
    /// Presses the genre icon, by default from scale 1 to 0.85 over 0.25 seconds, then calls the
    /// callback, which opens the genre stat panel.
    /// </summary>
    void PlayGenreScaleOnTween(Action _callback = null)
    {
        if (genreScaler.onFinished.Count > 0)
            genreScaler.onFinished.Clear();

        EventDelegate.Callback _onFinished = delegate
        {
            if (_callback != null) _callback();
        };

        genreScaler.enabled = true;

        genreScaler.duration = genreButtonScaleVal.duration;
        genreScaler.delay = genreButtonScaleVal.delay;
            
        genreScaler.animationCurve = genreButtonScaleVal.curve;

        genreScaler.from = genreButtonScaleVal.from;
        genreScaler.to = genreButtonScaleVal.to;

        genreScaler.ResetToBeginning();
        
        genreScaler.AddOnFinished(_onFinished);
    }

    /// <summary>
    /// Fades sprite-effect alpha as start plus (end minus start) times curve(t), with t advancing
    /// by deltaTime over the duration; e.g. start 0, end 1, duration 0.5 and a 0.1 second frame
    /// give t 0.2 and alpha curve(0.2).
    /// </summary>
    IEnumerator PlaySpriteEffectOnAlphaCustom(bool _isFadeIn)
    {
        float s_average = spriteEffectAlphaVal.end - spriteEffectAlphaVal.start;
        float s_from = spriteEffectAlphaVal.start;
        float s_duration = _isFadeIn ? spriteEffectAlphaVal.durationIn : spriteEffectAlphaVal.durationOut;
        float s_delay = _isFadeIn ? spriteEffectAlphaVal.durationIn: spriteEffectAlphaVal.durationOut;
        AnimationCurve s_curve = _isFadeIn ? spriteEffectAlphaVal.curveIn : spriteEffectAlphaVal.curveOut;

        // local
        float s_time = 0;
        bool s_finish = false;

        yield return new WaitForSeconds(s_delay);

        while (!s_finish)
        {
            s_time += Time.deltaTime / s_duration;
            float tgt = s_from + (s_average * s_curve.Evaluate(s_time));

            RecursiveSetAlpha(tgt);

            // The frame that pushes t to 1 or beyond still sets alpha, so the last value is the
            // curve evaluated at or past 1.
            if (s_time >= 1f)
                s_finish = true;

            yield return null;
        }
    }

    /// <summary>
    /// Called by the detail paper once its fade-in ends.
    /// </summary>
    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits for the end of frame so UpdateLayer counts the effect children already present before
    /// the effects become visible.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        UpdateLayer();
        PlaySpriteEffect();
        PlayEffect();

        // Starts the max-level label loop, which Update then advances each frame.
        if (IsLevelMax)
            PlayLevelMaxAlpha();

        AllowClick(true);

        // Clicks are enabled only after every effect is shown, then the external start callback
        // fires.
        if (onStartFinished != null) onStartFinished();
    }

    /// <summary>
    /// The inner callback runs before Destroy and the outer one after; Unity defers the actual
    /// destruction to the end of the frame, so both see the object still present.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null) onInsideCloseFinished();
        
        Destroy(gameObject);
        
        if (onCloseFinished != null) onCloseFinished();
    }

    /// <summary>
    /// Fills the level numbers that SetLevelInfo left blank at max level, then shows only the
    /// max-level name at alpha 0 and arms the loop in Update.
    /// </summary>
    void PlayLevelMaxAlpha()
    {
        switch (mCardType)
        {
            case CardType.Musician:
                loopParentLevelWidget = generalLevels.LevelLabel.transform.parent.gameObject.GetComponent<UIWidget>();
                loopMaxLevelWidget = generalLevels.maxLevelNameLabel;

                generalLevels.LevelLabel.text = mCharacter.Level.ToString("0,0");
                generalLevels.maxLevelLabel.text = mCharacter.MaxLevel.ToString("0,0");

                break;

            case CardType.Baton:
                loopParentLevelWidget = generalLevels.LevelLabel.transform.parent.gameObject.GetComponent<UIWidget>();
                loopMaxLevelWidget = generalLevels.maxLevelNameLabel;

                generalLevels.LevelLabel.text = mBaton.Level.ToString("0,0");
                generalLevels.maxLevelLabel.text = Server.BatonMaxLevel.ToString("0,0");

                break;
            case CardType.Phantomkey:
                loopParentLevelWidget = phantomkeyLevels.LevelLabel.transform.parent.gameObject.GetComponent<UIWidget>();
                loopMaxLevelWidget = phantomkeyLevels.maxLevelNameLabel;

                phantomkeyLevels.LevelLabel.text = mPhantomkey.Level.ToString("#,0");
                phantomkeyLevels.maxLevelLabel.text = mPhantomkey.MaxLevel.ToString("#,0");

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // set alpha
        loopMaxLevelWidget.alpha = 0;
        loopParentLevelWidget.alpha = 0;
        loopMaxLevelWidget.gameObject.SetActive(true);
        loopParentLevelWidget.gameObject.SetActive(false);

        // start loop
        mStarted = false;
        mChanged = false;

        // Cached span of the alpha curve, e.g. from 0 and to 1 give 1.
        average = levelMaxVal.to - levelMaxVal.from;
        mCountTimes = 0f;

        isPlayLevelmax = true;
    }

    /// <summary>
    /// Runs the max-level loop: the visible widget's alpha follows the curve over the cycle, the
    /// widgets swap once when the toggle point is passed, and the cycle restarts at 1.
    /// </summary>
    void Update()
    {
        if (isPlayLevelmax)
        {
            // Normalized time, e.g. duration 1.35 with 0.02 second frames adds about 0.0148 a
            // frame, so a cycle takes about 68 frames.
            mCountTimes += Time.deltaTime / levelMaxVal.duration;

            float tgt = levelMaxVal.from + (average * levelMaxVal.curve.Evaluate(mCountTimes));

            if (!mStarted)
                loopMaxLevelWidget.alpha = tgt;
            else
                loopParentLevelWidget.alpha = tgt;
            

            // mChanged allows one swap per cycle; each swap flips mStarted so the next cycle fades
            // the other widget, alternating the name label and the level numbers.
            if (mCountTimes >= levelMaxVal.toggle && !mChanged)
            {
                loopMaxLevelWidget.gameObject.SetActive(mStarted);
                loopParentLevelWidget.gameObject.SetActive(!mStarted);

                mStarted = !mStarted;

                mChanged = true;
            }

            // A Once style stops after the first full cycle; the default Loop style keeps
            // alternating until FadeOut calls StopLevelMaxAlpha.
            if (mCountTimes >= 1f)
            {
                if (levelMaxVal.style == UITweener.Style.Once)
                    StopLevelMaxAlpha();

                mChanged = false;
                mCountTimes = 0f;
            }
        }
    }

    /// <summary>
    /// Only stops the alpha updates; the widgets keep their current visibility and alpha.
    /// </summary>
    void StopLevelMaxAlpha()
    {
        isPlayLevelmax = false;
    }

    //===============================================================================
    //                              ON CLICK POPUP
    //===============================================================================
    void OnClick()
    {
        // Clicks on the popup close it only after the opening finished and while no genre panel is
        // open.
        if (isAllowClick)
        {
            mySound.CancelPlaySound(true);

            FadeOut();
        }
    }

    /// <summary>
    /// Clicks are blocked while the genre panel is open and re-enabled by its close callback; a
    /// musician with Genre.None gets clicks back at once without any panel.
    /// </summary>
    private void OnGenreClick()
    {
        AllowClick(false);

        if (mCharacter.Genre == Genre.None)
        {
            AllowClick(true);
            return;
        }
        
        mySound.OkPlaySound(true);

        // The press animation finishes before the stat panel opens; its close callback is set
        // before FadeIn so it is in place when the panel closes.
        PlayGenreScaleOnTween(delegate
        {
            genreStatPanel.onCloseFinished = delegate
            {
                AllowClick(true);
            };

            genreStatPanel.FadeIn(mCharacter.Genre);
        });
    }

    //===============================================================================
    //                                  PROPERTIES
    //===============================================================================
    public bool IsRandomShopItem
    {
        // Must be assigned before FadeIn(Baton) to affect the stat and option labels.
        get { return isRandomShopItem; }
        set { isRandomShopItem = value; }
    }

    public bool IsLevelMax
    {
        get
        {
            // Reads the max-level flag from the data object of the current card kind; an unmatched
            // kind logs and returns false.
            bool mResult = false;
            switch (mCardType)
            {
                case CardType.Musician:
                    mResult = mCharacter.IsLevelMax;
                    break;
                case CardType.Baton:
                    mResult = mBaton.IsLevelMax;
                    break;
                case CardType.Phantomkey:
                    mResult = mPhantomkey.IsLevelMax;
                    break;
                default:
                    Debug.Log("case not match!!!");
                    break;
            }
            return mResult;
        }
    }

    #region INNER CLASS
    /// <summary>
    /// Scale values for the popup: opening goes from start to max, closing from max to end.
    /// </summary>
    [Serializable]
    public class InnerMainScaleValue
    {
        public AnimationCurve curveIn = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        public Vector3 start = new Vector3(0.6f, 0.6f, 0.6f);
        public Vector3 max = new Vector3(0.95f, 0.95f, 0.95f);
        public Vector3 end = new Vector3(0.6f, 0.6f, 0.6f);

        public float durationIn = 0.4f;
        public float durationOut = 0.4f;
        public float delayIn = 0;
        public float delayOut = 0;
    }

    /// <summary>
    /// Scale values for the genre icon press in PlayGenreScaleOnTween.
    /// </summary>
    [Serializable]
    public class InnerButtonScaleValue
    {
        public Vector3 from = new Vector3(1, 1, 1);
        public Vector3 to = new Vector3(0.85f, 0.85f, 0.85f);

        public float duration = 0.25f;
        public float delay = 0f;

        public AnimationCurve curve;
    }

    /// <summary>
    /// One level display group: infoPanels holds it, LevelLabel's parent groups the level numbers,
    /// and maxLevelNameLabel is the label shown at max level.
    /// </summary>
    [Serializable]
    public class InnerLevelLabels
    {
        public Transform infoPanels;
        public UILabel LevelLabel;
        public UILabel maxLevelLabel;
        public UILabel maxLevelNameLabel;
    }

    /// <summary>
    /// Settings for the max-level loop in Update; from and to bound the alpha, and toggle is the
    /// normalized cycle time at which the two widgets swap.
    /// </summary>
    [Serializable]
    public class InnerLevelMaxAlphaValue
    {
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        [Range(0f, 1f)]
        public float from = 0f;
        [Range(0f, 1f)]
        public float to = 1f;
        /// <summary>
        /// With the default 1 the swap happens at the end of each cycle, in the same frame the time
        /// resets.
        /// </summary>
        [Range(0f, 1f)]
        public float toggle = 1f;
        
        public float duration = 1.35f;
        public float delay;

        /// <summary>
        /// Loop repeats the cycle; Once stops it after a single cycle.
        /// </summary>
        public UITweener.Style style = UITweener.Style.Loop;
    }
    #endregion
}
