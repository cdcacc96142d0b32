using System.Collections;
using UnityEngine;

/// <summary>
/// A menu of the "more" screen: its buttons, one per entry, slide in from the side it is entered
/// from; an entry opens its page, back leaves to the subclass's target.
/// </summary>
public abstract class GUIMoreMenuPanel : GUIBaseFadePanel
{
    public TweenPosition widgetMoved;
    public GUIMultiDirectionMoveValue moveVal = new GUIMultiDirectionMoveValue();

    /// <summary>
    /// One button per MenuType, in its order.
    /// </summary>
    public GUIOnMouse2dArea[] menuButtons;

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
            int index = i;
            menuButtons[i].onMouseUpInArea = delegate { OnMenuClick(index); };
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
        headTitle.FadeIn(TitleType, false);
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
    /// Back leaves to BackTarget once the menu has slid out.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;

        if (myManager.MoreMainPanel != null)
        {
            onInsideCloseFinished = BackTarget();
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
    /// The chosen page fades in once this menu has slid out to the left: OpenPage sets what
    /// opens it.
    /// </summary>
    private void OnMenuClick(int _index)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);

        OpenPage(_index);

        direction = GUIDirection.Left;
        FadeOut();
    }

    protected abstract GUIHeadTitleBarMainPanel.PanelType TitleType { get; }

    /// <summary>
    /// What the back button leaves to.
    /// </summary>
    protected abstract System.Action BackTarget();

    /// <summary>
    /// Creates the page of the menu entry and sets onInsideCloseFinished to open it.
    /// </summary>
    protected abstract void OpenPage(int _index);
}
