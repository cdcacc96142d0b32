/*
 * Region screen controller: it records the region and, when returning, the chapter, event stage or
 * side-story stage the player came from. It registers itself with the background manager, sets up
 * the header image and music button, then builds one child menu panel and starts that panel's
 * fade. FadeIn enters from the right and opens the chapter menu, or the side-story menu for
 * Side_Story; the FadeBack overloads enter from the left and reopen the menu the player came back
 * from. Child panels call PlayHeadImageAlphaOnTween, OnStartFinished and OnCloseFinished and read
 * the header fields it exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIRegionMainPanel : MonoBehaviour, GUIIFadeMainPanel
{

    #region -Enumerators-

    public enum ButtonType
    {
        Chapter,
        Stage
    }

    /// <summary>
    /// Chooses which status marker a slot button shows in its Validation.
    /// </summary>
    public enum DataStatus
    {
        New,
        Clear
    }

    #endregion

    #region -Fields-

    #region Const

    /// <summary>
    /// Folder prefix for every header image loaded with Resources.Load.
    /// </summary>
    public const string IMAGE_PATH = "GUI/Region/Images/";

    #endregion

    #region Private

    /// <summary>
    /// Assigned in SetValueOnStart, so OnCloseFinished relies on a FadeIn or FadeBack having run
    /// first.
    /// </summary>
    private GUIServiceBackgroundManager myManager;
    /// <summary>
    /// Each of these holds only the most recent panel made by the matching Create method.
    /// </summary>
    private GUIRegionChapterMenuPanel mChapterMenuPanel;
    private GUIRegionStageMenuPanel mStageMenuPanel;
    private GUIRegionSideStoryMenuPanel mRegionSideStoryMenuPanel;
    private GUIRegionAlternativeBgmMenuPanel mAlternativeMenuPanel;

    #endregion

    #region Public

    /// <summary>
    /// Alpha tween on the header image; ResetDirectionTweens zeroes its alpha before each start.
    /// </summary>
    public TweenAlpha regionAlpha;
    public TweenPosition musicMover;
    public GUIAlphaValue alphaVal;
    /// <summary>
    /// Left, center and right positions plus in and out timings and curves for the music button
    /// slide.
    /// </summary>
    public GUIMultiDirectionMoveValue musicMoveVal;

    public Transform widgetPanels;
    public UITexture regionHeadTexture;

    public GUIRegionAlternetiveBgmButton btnMusic;

    public GameObject chapterMenuPanelPrefab;
    public GameObject stageMenuPanelPrefab;
    public GameObject sideStoryMenuPanelPrefab;
    public GameObject alternativeMenuPanelPrefab;

    /// <summary>
    /// Header image names picked by position in RecognizeHeadRegionImage, Destra at index 0 through
    /// Tomb at index 5.
    /// </summary>
    public string[] imageNames = new string[6];
    public Vector3 headGeneralPosition = new Vector3(0, 235, 0);
    /// <summary>
    /// Used only for the Tomb header; every other case keeps headGeneralPosition.
    /// </summary>
    public Vector3 headFixedPosition = new Vector3(0, 185, 0);

    /// <summary>
    /// Pairs of side-story id and header image name, searched by FindSideStoryHeadImageName.
    /// </summary>
    [SerializeField]
    private List<InnerHeadImagePathValue> sideStoryHeadImageNames;

    #endregion

    #region Protected
    
    /// <summary>
    /// Right on first entry and Left on return; SetValueOnStart branches on it to pick the child
    /// panel.
    /// </summary>
    private GUIDirection mDirection;

    /// <summary>
    /// None of these are cleared here, so a value set by one FadeBack stays set for later calls on
    /// the same instance.
    /// </summary>
    private Region mRegion;
    private Chapter mChapter;
    private EventStage mEventStage;
    private SideStoryStage mSideStoryStage;

    private bool haveAlternative = false;

    #endregion

    #region -Initialization & Unload-

    #endregion

    #region -Variables Inside Class-

    [System.Serializable]
    public class InnerHeadImagePathValue
    {
        public int id;
        public string imageName;
    }

    #endregion

    #endregion

    #region -Unity Message-

    #endregion

    #region -Action Interface-

    /// <summary>
    /// Receives whether the close leads back to the main map; when it is null, OnCloseFinished
    /// handles that case itself.
    /// </summary>
    public Action<bool> onCloseFinished { get; set; }

    public Action onStartFinished { get; set; }

    #endregion

    #region -Behavior Methods-

    #region Dependency

    #endregion

    #region InterfaceMethod

    public void FadeIn(Region _region)
    {
        mRegion = _region;
        mDirection = GUIDirection.Right;

        SetValueOnStart();
    }

    public void FadeBack(Region _region, Chapter _chapter)
    {
        mRegion = _region;
        mChapter = _chapter;
        mDirection = GUIDirection.Left;

        SetValueOnStart();
    }

    /// <summary>
    /// Used for Tomb, the only region for which SetValueOnStart reads mEventStage.
    /// </summary>
    public void FadeBack(Region _region, EventStage _stage)
    {
        mRegion = _region;
        mEventStage = _stage;
        mDirection = GUIDirection.Left;

        SetValueOnStart();
    }

    public void FadeBack(Region _region, SideStoryStage _stage)
    {
        mRegion = _region;
        mSideStoryStage = _stage;
        mDirection = GUIDirection.Left;

        SetValueOnStart();
    }

    /// <summary>
    /// Only stores the direction; no tween starts here.
    /// </summary>
    public void FadeOut(GUIDirection _direction)
    {
        mDirection = _direction;
    }

    #endregion

    #region VirtualMethod
    
    /// <summary>
    /// The screen registers with the manager before any child panel is made, since the side-story
    /// menu reads myManager.RegionMainPanel during its own setup. The music button is parked at its
    /// right position, and the header alpha is zeroed so the child's header fade-in starts from
    /// invisible.
    /// </summary>
    private void SetValueOnStart()
    {
        myManager = Singleton<GUIServiceBackgroundManager>.Instance;
        myManager.RegionMainPanel = this;

        musicMover.transform.localPosition = musicMoveVal.right;
        btnMusic.SetValueAlternetiveBgmButton(mRegion);

        RecognizeHeadRegionImage(mRegion);

        ResetDirectionTweens(mDirection);

        transform.gameObject.SetActive(true);

        if (mDirection == GUIDirection.Right)
        {
            if (mRegion == Region.Side_Story)
            {
                GUIRegionSideStoryMenuPanel mPanel = CreateSideStoryMenuPanel();
                mPanel.FadeIn();
            }
            else
            {
                GUIRegionChapterMenuPanel mPanel = CreateChapterMenuPanel();
                mPanel.FadeIn(mRegion);
            }
        }
        else
        {
            // A leaf event returns to the chapter menu; otherwise the stage menu of that event's
            // details is reopened.
            if (mRegion == Region.Tomb)
            {
                if (mEventStage.EventDetails.IsLeaf)
                {
                    GUIRegionChapterMenuPanel mPanel = CreateChapterMenuPanel();
                    mPanel.FadeBack(mRegion, true);
                }
                else
                {
                    GUIRegionStageMenuPanel mPanel = CreateStageMenuPanel();
                    mPanel.FadeBack(mRegion, mEventStage.EventDetails);
                }
            }
            else if (mRegion == Region.Side_Story)
            {
                // Returns to the stage menu of the chapter that owns the side-story stage.
                GUIRegionStageMenuPanel mPanel = CreateStageMenuPanel();
                mPanel.FadeBack(mRegion, mSideStoryStage.Chapter, false);
            }
            else
            {
                GUIRegionStageMenuPanel mPanel = CreateStageMenuPanel();
                mPanel.FadeBack(mRegion, mChapter, false);
            }
        }
    }

    #endregion

    #region CustomMethod

    /// <summary>
    /// A side-story stage takes priority over the region and keeps the general position. Example:
    /// Tomb with no side-story stage loads IMAGE_PATH plus imageNames[5] and places the header at
    /// headFixedPosition, (0, 185, 0) by default.
    /// </summary>
    private void RecognizeHeadRegionImage(Region _region)
    {
        string path = string.Empty;
        Vector3 headPos = headGeneralPosition;

        if (mSideStoryStage != null)
            path = IMAGE_PATH + FindSideStoryHeadImageName(mSideStoryStage.Chapter.SideStory.Id);
        else
        {
            switch (_region)
            {
                case Region.Destra:
                    path = IMAGE_PATH + imageNames[0];
                    headPos = headGeneralPosition;
                    break;

                case Region.Festa:
                    path = IMAGE_PATH + imageNames[1];
                    headPos = headGeneralPosition;
                    break;

                case Region.Heimlich:
                    path = IMAGE_PATH + imageNames[2];
                    headPos = headGeneralPosition;
                    break;

                case Region.Glanzend:
                    path = IMAGE_PATH + imageNames[3];
                    headPos = headGeneralPosition;
                    break;

                case Region.Maestos_Hall:
                    path = IMAGE_PATH + imageNames[4];
                    headPos = headGeneralPosition;
                    break;

                case Region.Tomb:
                    path = IMAGE_PATH + imageNames[5];
                    headPos = headFixedPosition;
                    break;

                case Region.Side_Story:
                    path = IMAGE_PATH + imageNames[6];
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Resources.Load returns null for a missing path, and the cast gives null for a
        // non-texture asset, leaving the header with no texture.
        regionHeadTexture.mainTexture = Resources.Load(path) as Texture2D;
        regionHeadTexture.transform.localPosition = headPos;
    }

    private void ResetDirectionTweens(GUIDirection _direction)
    {
        regionAlpha.GetComponent<UIRect>().alpha = 0f;
    }

    /// <summary>
    /// Fade-in runs from alphaVal.start to 1 and fade-out from 1 to alphaVal.end; ResetToBeginning
    /// restarts the tween on each call.
    /// </summary>
    public void PlayHeadImageAlphaOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            regionAlpha.enabled = true;
            regionAlpha.duration = alphaVal.durationIn;
            regionAlpha.delay = alphaVal.delayIn;
            regionAlpha.animationCurve = alphaVal.curveIn;
            regionAlpha.from = alphaVal.start;
            regionAlpha.to = 1;
            regionAlpha.ResetToBeginning();
        }
        else
        {
            regionAlpha.enabled = true;
            regionAlpha.duration = alphaVal.durationOut;
            regionAlpha.delay = alphaVal.delayOut;
            regionAlpha.animationCurve = alphaVal.curveOut;
            regionAlpha.from = 1;
            regionAlpha.to = alphaVal.end;
            regionAlpha.ResetToBeginning();
        }
    }

    /// <summary>
    /// Any null override falls back to the in or out value from musicMoveVal; for example, a
    /// fade-in with no duration uses durationIn. Fade-in moves from the direction's position to
    /// center, and fade-out moves from center back out to it.
    /// </summary>
    public void PlayAltenativeBgmMoveOnTween(bool _isFadeIn, GUIDirection _direction, float? _duration, float? _delay, AnimationCurve _curve = null)
    {
        float dura = 0f;
        float del = 0f;
        AnimationCurve curv = null;
        if (_duration.HasValue == true)
            dura = _duration.Value;
        else
            dura = _isFadeIn ? musicMoveVal.durationIn : musicMoveVal.durationOut;

        if (_delay.HasValue == true)
            del = _delay.Value;
        else
            del = _isFadeIn ? musicMoveVal.delayIn : musicMoveVal.delayOut;

        if (_curve != null)
            curv = _curve;
        else
            curv = _isFadeIn ? musicMoveVal.curveIn : musicMoveVal.curveOut;

        Vector3 pos = BgmPosition(_direction);
        if (_isFadeIn)
        {
            musicMover.duration = dura;
            musicMover.delay = del;
            musicMover.animationCurve = curv;
            musicMover.from = pos;
            musicMover.to = musicMoveVal.center;
            musicMover.enabled = true;
            musicMover.ResetToBeginning();
        }
        else
        {
            musicMover.duration = dura;
            musicMover.delay = del;
            musicMover.animationCurve = curv;
            musicMover.from = musicMoveVal.center;
            musicMover.to = pos;
            musicMover.enabled = true;
            musicMover.ResetToBeginning();
        }
    }

    /// <summary>
    /// Center returns the center position, so a tween with Center starts and ends at the same
    /// place; any other value throws.
    /// </summary>
    private Vector3 BgmPosition(GUIDirection _direction)
    {
        Vector3 vec = Vector3.zero;

        switch (_direction)
        {
            case GUIDirection.Left:
                vec = musicMoveVal.left;
                break;
            case GUIDirection.Center:
                vec = musicMoveVal.center;
                break;
            case GUIDirection.Right:
                vec = musicMoveVal.right;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return vec;
    }

    public void OnStartFinished()
    {
        if (onStartFinished != null)
            onStartFinished();
    }

    /// <summary>
    /// Destroy is deferred until after the current update loop, so the rest of this method still
    /// runs. Main sound is woken only when the music button is playing; with no onCloseFinished
    /// listener and _isToMainmap false, nothing further happens.
    /// </summary>
    public void OnCloseFinished(bool _isToMainmap)
    {
        Destroy(gameObject);
        if (btnMusic.IsPlaying == true)
        {
            myManager.WakeUpMainSound(0.35f, 0.05f);
        }
        if (onCloseFinished != null)
            onCloseFinished(_isToMainmap);
        else if (_isToMainmap == true)
            myManager.BackToBeginning();
    }


    public string FindSideStoryHeadImageName(int _id)
    {
        InnerHeadImagePathValue value = sideStoryHeadImageNames.Find(x => x.id == _id);
        return value.imageName;
    }

    /// <summary>
    /// Instantiates the prefab under widgetPanels and gives it this panel's layer; the stored
    /// reference replaces any earlier chapter menu.
    /// </summary>
    public GUIRegionChapterMenuPanel CreateChapterMenuPanel()
    {
        mChapterMenuPanel = FunctionBeta.CreatePrefab<GUIRegionChapterMenuPanel>(chapterMenuPanelPrefab, widgetPanels);
        NGUITools.SetLayer(mChapterMenuPanel.gameObject, gameObject.layer);
        return mChapterMenuPanel;
    }

    public GUIRegionStageMenuPanel CreateStageMenuPanel()
    {
        mStageMenuPanel = FunctionBeta.CreatePrefab<GUIRegionStageMenuPanel>(stageMenuPanelPrefab, widgetPanels);
        NGUITools.SetLayer(mStageMenuPanel.gameObject, gameObject.layer);
        return mStageMenuPanel;
    }

    public GUIRegionSideStoryMenuPanel CreateSideStoryMenuPanel()
    {
        mRegionSideStoryMenuPanel = FunctionBeta.CreatePrefab<GUIRegionSideStoryMenuPanel>(sideStoryMenuPanelPrefab, widgetPanels);
        NGUITools.SetLayer(mRegionSideStoryMenuPanel.gameObject, gameObject.layer);
        return mRegionSideStoryMenuPanel;
    }

    public GUIRegionAlternativeBgmMenuPanel CreateAlternativeBgmMenuPanel()
    {
        mAlternativeMenuPanel = FunctionBeta.CreatePrefab<GUIRegionAlternativeBgmMenuPanel>(alternativeMenuPanelPrefab, widgetPanels);
        NGUITools.SetLayer(mAlternativeMenuPanel.gameObject, gameObject.layer);
        return mAlternativeMenuPanel;
    }

    #endregion

    #region OverrideMethod

    #endregion

    #region EventHandler

    #endregion

    #region MessageHandler

    #endregion

    #region DebugAndTest

    #endregion

    #endregion

    #region -Properties-

    public Region Region
    {
        get { return mRegion; }
    }

    public GUIRegionChapterMenuPanel ChapterMenuPanel
    {
        get { return mChapterMenuPanel; }
    }

    public GUIRegionStageMenuPanel StageMenuPanel
    {
        get { return mStageMenuPanel; }
    }

    public GUIRegionSideStoryMenuPanel RegionSideStoryMenuPanel
    {
        get { return mRegionSideStoryMenuPanel; }
    }

    public GUIRegionAlternativeBgmMenuPanel MAlternativeMenuPanel
    {
        get { return mAlternativeMenuPanel; }
    }

    public bool HaveAlternative
    {
        get { return haveAlternative; }
    }

    #endregion

    public Action onClickOkOverWeight;

    public Action onClickInventoryOverWeight;

    public Action onClickOkBelowStamina;

    public Action onClickCancelBelowStamina;
}
