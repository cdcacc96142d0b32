using System.Collections;
using UnityEngine;

/// <summary>
/// Main menu of the "more" screen: gift box, lucky slot, announcements and the hall of the
/// orchestra.
/// </summary>
public class GUIMoreMainMenuPanel : GUIBaseFadePanel
{
    public enum MenuType
    {
        Gift_Box,
        Lucky_Slot,
        Announcement,
        Hall_Of_Orch
    }

    public TweenPosition widgetMoved;
    public GUIMultiDirectionMoveValue moveVal = new GUIMultiDirectionMoveValue();

    /// <summary>
    /// One button per MenuType, in its order.
    /// </summary>
    public GUIOnMouse2dArea[] menuButtons;

    public GameObject giftBoxPanelPrefab;
    public GameObject luckySlotPanelPrefab;
    public GameObject announcePanelPrefab;

    private GUIDirection direction;

    public void FadeIn()
    {
        direction = GUIDirection.Right;
        SetValueOnStart();
    }

    public void FadeBack()
    {
        direction = GUIDirection.Left;
        SetValueOnStart();
    }

    public void FadeOut()
    {
        AllowClick(false);

        if (headTitle != null)
            headTitle.FadeOut();

        btnHeadDisc.onClick = null;
        btnMainmap.onClick = null;

        PlayOnTween(false);
    }

    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();

        for (int i = 0; i < menuButtons.Length; i++)
        {
            MenuType type = (MenuType)i;
            menuButtons[i].onMouseUpInArea = delegate { OnMenuClick(type); };
        }

        gameObject.SetActive(true);
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("more menu");
    }

    protected override string FadeIn(string _msg)
    {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.More, false);
        PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// The menu slides in from the side it is entered from and leaves to the side set before
    /// FadeOut.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (widgetMoved.onFinished.Count > 0)
            widgetMoved.onFinished.Clear();

        Vector3 side = direction == GUIDirection.Left ? moveVal.left : moveVal.right;
        EventDelegate.Callback callback = _isFadeIn ? new EventDelegate.Callback(OnStartFinished) : new EventDelegate.Callback(OnCloseFinished);

        widgetMoved.enabled = true;
        widgetMoved.duration = _isFadeIn ? moveVal.durationIn : moveVal.durationOut;
        widgetMoved.delay = _isFadeIn ? moveVal.delayIn : moveVal.delayOut;
        widgetMoved.animationCurve = _isFadeIn ? moveVal.curveIn : moveVal.curveOut;
        widgetMoved.from = _isFadeIn ? side : moveVal.center;
        widgetMoved.to = _isFadeIn ? moveVal.center : side;
        widgetMoved.ResetToBeginning();
        widgetMoved.AddOnFinished(callback);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;

        AllowClick(true);

        if (onStartFinished != null)
            onStartFinished();
    }

    protected override void OnCloseFinished()
    {
        if (onCloseFinished != null)
            onCloseFinished();

        if (onInsideCloseFinished != null)
            onInsideCloseFinished();

        Destroy(gameObject);
    }

    /// <summary>
    /// Back from the menu leaves the "more" screen for the main map.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;

        if (myManager.MoreMainPanel != null)
        {
            onInsideCloseFinished = delegate { myManager.MoreMainPanel.OnCloseFinished(true); };
        }

        direction = GUIDirection.Right;
        FadeOut();
    }

    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;

        if (myManager.MoreMainPanel != null)
        {
            onInsideCloseFinished = delegate { myManager.MoreMainPanel.OnCloseFinished(true); };
        }

        direction = GUIDirection.Right;
        FadeOut();
    }

    public override void AllowClick(bool _isAllow)
    {
        if (this == null)
            return;

        foreach (GUIOnMouse2dArea button in menuButtons)
            button.AllowClick(_isAllow);

        if (btnHeadDisc != null)
            btnHeadDisc.AllowClick(_isAllow);

        if (btnMainmap != null)
            btnMainmap.AllowClick(_isAllow);
    }

    /// <summary>
    /// The chosen page fades in once this menu has slid out to the left.
    /// </summary>
    private void OnMenuClick(MenuType _type)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);

        switch (_type)
        {
            case MenuType.Gift_Box:
                GUIGiftBoxMorePanel giftBox = FunctionBeta.CreatePrefab<GUIGiftBoxMorePanel>(giftBoxPanelPrefab, transform.parent);
                NGUITools.SetLayer(giftBox.gameObject, gameObject.layer);
                onInsideCloseFinished = delegate { giftBox.FadeIn(); };
                break;
            case MenuType.Lucky_Slot:
                GUILuckySlotMorePanel luckySlot = FunctionBeta.CreatePrefab<GUILuckySlotMorePanel>(luckySlotPanelPrefab, transform.parent);
                NGUITools.SetLayer(luckySlot.gameObject, gameObject.layer);
                onInsideCloseFinished = delegate { luckySlot.FadeIn(); };
                break;
            case MenuType.Announcement:
                GUIMoreAnnounceMainPanel announce = FunctionBeta.CreatePrefab<GUIMoreAnnounceMainPanel>(announcePanelPrefab, transform.parent);
                NGUITools.SetLayer(announce.gameObject, gameObject.layer);
                onInsideCloseFinished = delegate { announce.FadeIn(); };
                break;
            case MenuType.Hall_Of_Orch:
                GUIMoreHallOfOrchMenuPanel hallMenu = myManager.MoreMainPanel.CreateHallOfOrcPanel();
                onInsideCloseFinished = delegate { hallMenu.FadeIn(); };
                break;
        }

        direction = GUIDirection.Left;
        FadeOut();
    }
}
