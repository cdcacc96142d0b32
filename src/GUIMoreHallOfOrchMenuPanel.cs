using System.Collections;
using UnityEngine;

/// <summary>
/// Menu of the hall of the orchestra, the collection screens of the "more" screen.
/// </summary>
public class GUIMoreHallOfOrchMenuPanel : GUIBaseFadePanel
{
    public enum MenuType
    {
        Musician
    }

    public TweenPosition widgetMoved;
    public GUIMultiDirectionMoveValue moveVal = new GUIMultiDirectionMoveValue();

    /// <summary>
    /// One button per MenuType, in its order.
    /// </summary>
    public GUIOnMouse2dArea[] menuButtons;

    public GameObject musicianHallPanelPrefab;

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
        FadeIn("hall menu");
    }

    protected override string FadeIn(string _msg)
    {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Hall_Of_Orch, false);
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
    /// Back from the hall menu returns to the "more" main menu.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;

        if (myManager.MoreMainPanel != null)
        {
            GUIMoreMainMenuPanel mainMenu = myManager.MoreMainPanel.CreateMainmenuPanel();
            onInsideCloseFinished = delegate { mainMenu.FadeBack(); };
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

        myManager.ShowViewHallType = _type;

        GUIMoreShowViewHallMusicianPanel musicianHall = FunctionBeta.CreatePrefab<GUIMoreShowViewHallMusicianPanel>(musicianHallPanelPrefab, transform.parent);
        NGUITools.SetLayer(musicianHall.gameObject, gameObject.layer);
        onInsideCloseFinished = delegate { musicianHall.FadeIn(); };

        direction = GUIDirection.Left;
        FadeOut();
    }
}
