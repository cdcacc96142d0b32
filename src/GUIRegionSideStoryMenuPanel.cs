/*
 * Side-story list menu inside the region screen. On start it builds one button per side story in
 * reverse data order, waits briefly, then slides the first few buttons in with staggered position
 * tweens while the region header fades in. When the last slide finishes, it enables scrolling,
 * wires the header buttons and turns clicks on. Picking a side story scales its button, slides the
 * visible buttons out to the left and, after closing, fades in that story's chapter menu. The head
 * and main-map buttons slide out to the right and then close the region screen; work to run after
 * closing is kept in onInsideCloseFinished, which OnCloseFinished runs before destroying the
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GUIRegionSideStoryMenuPanel : GUIBaseFadePanel
{

    #region -Fields-

    #region Const

    /// <summary>
    /// Caps how many new buttons slide on fade-in: with five side stories, only the first three
    /// slots created get movers.
    /// </summary>
    private const int MAX_MOVE = 3;

    #endregion

    #region Private

    private List<GUIRegionBaseButton> buttons = new List<GUIRegionBaseButton>();
    /// <summary>
    /// Tweens animated as one group; the last entry carries the completion callback, so
    /// PlaySlotOnTween needs at least one.
    /// </summary>
    private List<TweenPosition> itemsMover = new List<TweenPosition>();

    #endregion

    #region Public

    public GUISlotScrollMoveValue slotMoveVal;

    public UIGrid mGrid;
    private UIScrollView mScrollView;

    public GameObject slotPrefab;

    public Action onSelected;

    public string sideStoryHeadImageName = string.Empty;

    #endregion

    #region Protected

    /// <summary>
    /// Right on entry and when leaving toward the main map, Left on return or when opening a
    /// chapter menu; its integer value is also the x position slots slide from and to.
    /// </summary>
    private GUIDirection mDirection = GUIDirection.Right;

    private Region mRegion;

    #endregion

    #region -Initialization & Unload-

    #endregion

    #region -Variables Inside Class-

    #endregion

    #endregion

    #region -Unity Message-

    #endregion

    #region -Action Interface-

    #endregion

    #region -Behavior Methods-

    #region Dependency

    #endregion

    #region InterfaceMethod

    public void FadeIn()
    {
        mDirection = GUIDirection.Right;
        mRegion = Region.Side_Story;

        SetValueOnStart();
    }

    public void FadeBack()
    {
        mDirection = GUIDirection.Left;
        mRegion = Region.Side_Story;

        SetValueOnStart();
    }

    /// <summary>
    /// Clicks and header buttons are switched off before the slide-out so nothing can be triggered
    /// twice while it runs; the slide's finish callback is OnCloseFinished.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);

        btnHeadDisc.onClick = null;
        btnMainmap.onClick = null;

        if (mScrollView.verticalScrollBar != null)
            mScrollView.verticalScrollBar.gameObject.SetActive(false);

        headTitle.FadeOut();

        myManager.ClearDragScrollView();

        PlayOnTween(false);
    }

    #endregion

    #region VirtualMethod

    /// <summary>
    /// Brings the panel back from the zero alpha set in SetValueOnStart, then starts the fade-in
    /// tweens; the message is returned unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        gameObject.GetComponent<UIPanel>().alpha = 1f;
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Region_Menu, mRegion.ToString(), true);

        PlayOnTween(true);
        return _msg;
    }

    #endregion

    #region CustomMethod

    /// <summary>
    /// The old last mover may not be in the new list, so its callback is cleared first. The list is
    /// then rebuilt from buttons visible in the scroll panel, so only on-screen buttons slide out.
    /// </summary>
    private void GetNewMover()
    {
        if (itemsMover.Count > 0)
            itemsMover[itemsMover.Count - 1].onFinished.Clear();
        itemsMover.Clear();
        foreach (GUIRegionBaseButton button in buttons)
        {
            if (button.VerifyInvisibility(mScrollView.panel))
                itemsMover.Add(button.Mover);
        }
    }

    /// <summary>
    /// The region screen is closed with a main-map return only after this panel's slide-out
    /// finishes.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
       if(myManager.RegionMainPanel != null)
       {
            onInsideCloseFinished = () =>
            {
                myManager.RegionMainPanel.OnCloseFinished(true);
            };
        }

        GetNewMover();
        mDirection = GUIDirection.Right;
        FadeOut();
    }

    protected override void OnMainmapButtonClick()
    {
        if (myManager.RegionMainPanel != null)
        {
            onInsideCloseFinished = () =>
            {
                myManager.RegionMainPanel.OnCloseFinished(true);
            };
        }

        GetNewMover();
        mDirection = GUIDirection.Right;
        FadeOut();
    }

    /// <summary>
    /// Unity's overloaded equality makes a destroyed component compare equal to null, so calls
    /// arriving after Destroy return here.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        if (this == null)
            return;

        if (buttons.Count > 0)
        {
            foreach (GUIRegionBaseButton button in buttons)
            {
                button.AllowClick(_isAllow);
            }
        }

        btnHeadDisc.AllowClick(_isAllow);
        btnMainmap.AllowClick(_isAllow);
    }

    /// <summary>
    /// Reposition lays the grid out before the tweens read each slot's localPosition, and the short
    /// coroutine delay then starts the fade-in.
    /// </summary>
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();
        myManager.RegionMainPanel.regionHeadTexture.transform.localPosition = myManager.RegionMainPanel.headGeneralPosition;

        gameObject.GetComponent<UIPanel>().alpha = 0f;
        itemsMover.Clear();

        mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
        transform.gameObject.SetActive(true);

        SetValueOnSideStoryChapters();

        mGrid.Reposition();

        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit...21/10/58");
    }

    /// <summary>
    /// The loop walks i forward but reads the list backward: with stories A, B, C, D the slots
    /// named 1 to 4 hold D, C, B and A, and only D, C and B get movers.
    /// </summary>
    private void SetValueOnSideStoryChapters()
    {
        List<SideStory> mChapters = DynamicSingleton<DataManager>.Instance.FindAllSideStories();
        int count = mChapters.Count - 1;

        for (int i = 0; i < mChapters.Count; i++)
        {
            GUIRegionSideStoryButton mSlot = FunctionBeta.CreatePrefab<GUIRegionSideStoryButton>(slotPrefab, mGrid.transform);
            mSlot.name = (i + 1) + "_Side Story Menu Button";
            GUIRegionMainPanel.DataStatus status = mChapters[count].IsNew
                ? GUIRegionMainPanel.DataStatus.New
                : GUIRegionMainPanel.DataStatus.Clear;
            mSlot.SetValue(mChapters[count], status);
            mSlot.onClicked = OnMenuButtonClick;
            buttons.Add(mSlot);

            if (i < MAX_MOVE)
                itemsMover.Add(mSlot.Mover);

            count--;
        }
    }

    /// <summary>
    /// Entering from the left first swaps the header to sideStoryHeadImageName; entering from the
    /// right keeps the texture the region screen already loaded.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlaySlotOnTween(true, mDirection, OnStartFinished);
            if (mDirection == GUIDirection.Right)
                myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(true);
            else
            {
                string path = "GUI/Region/Images/" + sideStoryHeadImageName;
                myManager.RegionMainPanel.regionHeadTexture.mainTexture = Resources.Load(path) as Texture2D;
                myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(true);
            }

        }
        else
        {
            PlaySlotOnTween(false, mDirection, OnCloseFinished);
            myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(false);
        }
    }

    /// <summary>
    /// Slide-in goes from x at the direction's integer value to x 0, keeping y and z; slide-out
    /// goes from the current position to that x. Delays stagger by delaySpace: with delayIn 0.1 and
    /// delaySpace 0.05, three movers start at 0.15, 0.2 and 0.25. The last one, which carries the
    /// callback, finishes last since all share one duration.
    /// </summary>
    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback)
    {
        TweenPosition mFinalMover = itemsMover[itemsMover.Count - 1];
        if (mFinalMover.onFinished.Count > 0)
            mFinalMover.onFinished.Clear();

        EventDelegate.Callback cb = delegate
        {
            if (_callback != null)
                _callback();
        };

        float from = (int)_direction;

        if (_isFadeIn)
        {
            float del = slotMoveVal.delayIn + slotMoveVal.delaySpace;

            foreach (TweenPosition mover in itemsMover)
            {
                mover.duration = slotMoveVal.durationIn;
                mover.delay = del;
                mover.animationCurve = slotMoveVal.curveIn;
                mover.from = new Vector3(from, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.to = new Vector3(0, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.enabled = true;
                mover.ResetToBeginning();

                del += slotMoveVal.delaySpace;
            }
        }
        else
        {
            float del = slotMoveVal.delayOut + slotMoveVal.delaySpace;

            foreach (TweenPosition mover in itemsMover)
            {
                mover.duration = slotMoveVal.durationOut;
                mover.delay = del;
                mover.animationCurve = slotMoveVal.curveOut;
                mover.from = mover.transform.localPosition;
                mover.to = new Vector3(from, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.enabled = true;
                mover.ResetToBeginning();

                del += slotMoveVal.delaySpace;
            }
        }

        mFinalMover.SetOnFinished(cb);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits for the end of the frame, enables dragging and the scrollbar only with three or more
    /// buttons, and notifies the region screen only when entering from the right.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        if (buttons.Count >= 3)
        {
            myManager.AddDragScrollView(mScrollView);
            mScrollView.verticalScrollBar.gameObject.SetActive(true);
            mScrollView.UpdateScrollbars(true);
        }

        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;

        myManager.SideStoryCountTime += 1;

        AllowClick(true);

        if (mDirection == GUIDirection.Right && myManager.RegionMainPanel != null)
        {
            myManager.RegionMainPanel.OnStartFinished();
        }

        if (onStartFinished != null)
            onStartFinished();
    }

    /// <summary>
    /// The stored close action runs before Destroy, so it can still open the next panel or close
    /// the region screen from here.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
            onInsideCloseFinished();

        Destroy(gameObject);

        if (onCloseFinished != null)
            onCloseFinished();
    }

    /// <summary>
    /// Clicks are disabled at once so a second click cannot start another transition; the chapter
    /// menu opens only after the scale tween finishes.
    /// </summary>
    private void OnMenuButtonClick(GUIRegionBaseButton _button)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        _button.PlayScaleOnTween(() => { OpenChapterMenu(_button); });
    }

    /// <summary>
    /// The chapter panel is created now but faded in only after this panel has slid out to the
    /// left; Value holds the SideStory set by SetValue.
    /// </summary>
    private void OpenChapterMenu(GUIRegionBaseButton _button)
    {
        SideStory s = _button.Value as SideStory;
        GUIRegionChapterMenuPanel mPanel = myManager.RegionMainPanel.CreateChapterMenuPanel();

        onInsideCloseFinished = () =>
        {
            mPanel.FadeIn(s);
        };

        GetNewMover();
        mDirection = GUIDirection.Left;
        FadeOut();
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

    #endregion

}
