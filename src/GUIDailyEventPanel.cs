/*
 * Builds and runs a modal panel that lists event blogs. On FadeIn it works out which kinds of row
 * apply (an unfinished league, a daily event, any season or one-time events), creates one blog
 * prefab per kind inside a UITable, and repositions the table inside its scroll view. After a
 * short delay the panel scales and fades in through paired tweens, and when the scale tween ends
 * the scroll bar appears and clicks are enabled. The OK button ignores presses while the scroll
 * view has momentum. A click plays the button's own scale tween, then fades the panel out, and the
 * end of the scale tween destroys the panel and raises the close callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIDailyEventPanel : GUIBaseFadePanel
{
  public TweenScale mainScaler;
  public TweenAlpha mainAlpher;
  public GUIScaleValue mainScaleVal;
  public GUIAlphaValue mainAlphaVal;

  public UITable mTable;
  UIScrollView mScrollView;

  public GUIOnMouse2dArea btnOk;
  TweenScale btnOkScaler;

  public GameObject dailyEventBlogPrefab;

  /// <summary>
  /// Kinds of blog the panel can show. The order in which SetValueOnStart adds them fixes their
  /// order in the table.
  /// </summary>
  public enum Rewards
  {
    League,
    Daily,
    All
  }

  /// <summary>
  /// True while the scroll view still has vertical momentum. The OK button handlers read it, so a
  /// drag that passes over the button neither tints it nor triggers it.
  /// </summary>
  bool isDragingScroll;

  void Update()
  {
    // mScrollView is only set by the table's reposition callback, so until then this flag stays
    // false.
    if (mScrollView != null) {
      if (Mathf.Abs(mScrollView.currentMomentum.y) > 0f)
        isDragingScroll = true;
      else
        isDragingScroll = false;      
    }
  }

  /// <summary>
  /// Stored by InitSet. OnTableRepositionFinished runs it at most once and then clears it.
  /// </summary>
  System.Action onSettingFinished;
  [System.Obsolete]
  public void InitSet(System.Action _setFinished)
  {
    onSettingFinished = _setFinished;
    SetValueOnStart();
  }

  /// <summary>
  /// Rebuilds the content. The visible fade starts later, from WaitForDataStreaming.
  /// </summary>
  public void FadeIn()
  {
    SetValueOnStart();
  }

  public void FadeOut()
  {
    // Clicks are blocked first so the OK button cannot start another close while the out-tweens
    // run.
    AllowClick(false);
    if (headTitle != null)
      Object.Destroy(headTitle.gameObject);
    PlayOnTween(false);
  }

  /// <summary>
  /// Called by WaitForDataStreaming. It only starts the in-tweens and returns the message
  /// unchanged.
  /// </summary>
  protected override string FadeIn(string _msg)
  {
    PlayOnTween(true);
    return _msg;
  }

  /// <summary>
  /// Overridden with no action, so this panel ignores the base header buttons.
  /// </summary>
  protected override void OnHeadDiscButtonClick()
  {
    return;
  }

  protected override void OnMainmapButtonClick()
  {
    return;
  }

  public override void AllowClick(bool _isAllow)
  {
    // Unity's overloaded equality makes a destroyed MonoBehaviour compare equal to null, so late
    // calls return here.
    if (this == null)
      return;

    btnOk.AllowClick(_isAllow);
  }

  protected override void SetValueOnStart()
  {
    myManager = GUIServiceBackgroundManager.Instance;
    mySound = GUIMainSound.Instance;

    mTable.enabled = false;
    // The panel starts fully transparent and stays hidden until the alpha tween runs.
    mainAlpher.GetComponent<UIRect>().alpha = 0;
    transform.gameObject.SetActive(true);

    SetOkButton();

    // i is the next table index. It only advances when a kind is added, so the keys stay
    // contiguous from 0 and the loop below can read them back by position. For example, with no
    // league, a daily event and three season events, the map is {0: Daily, 1: All}.
    int i = 0;

    Dictionary<int, Rewards> dictRewards = new Dictionary<int, Rewards>();

    Debug.Log("This is daily event panel!!");
    if (DynamicSingleton<DataManager>.Instance.League != null) {
      WorldBossLeague league = DynamicSingleton<DataManager>.Instance.League;

      // A league counts as finished once the server time has reached both StartTime and EndTime.
      // Otherwise its row is added.
      bool leagueIsFinished = Server.CurrentTimeMillis >= league.StartTime && Server.CurrentTimeMillis >= league.EndTime;
      if (!leagueIsFinished) {
        dictRewards.Add(i, Rewards.League);
        i++;
      }
    }

    if (DynamicSingleton<DataManager>.Instance.DailyEvent != null)
    {
      dictRewards.Add(i, Rewards.Daily);
      i++;
    }
    else
      Debug.Log("daily event in announce is empty: ");
    
    // Season and one-time events are pooled only to count them. A single All row stands for any
    // number of them.
    List<EventDetails> allEvents = new List<EventDetails>();
    
    DynamicSingleton<DataManager>.Instance.SeasonEvents.ForEach(x => allEvents.Add(x));
    DynamicSingleton<DataManager>.Instance.OneTimeEvents.ForEach(x => allEvents.Add(x));

    Debug.Log("all event count: " + allEvents.Count);
    
    if (allEvents.Count > 0)
    {
      dictRewards.Add(i, Rewards.All);
      i++;
    }

    // One blog is created per collected kind. Every blog except the last shows its gold bar, so
    // with three rows the first two show it and the third hides it.
    GUIDailyEventBlog[] eventsBlog = new GUIDailyEventBlog[dictRewards.Count];
    for (int j = 0; j < eventsBlog.Length; j++)
    {
      eventsBlog[j] = FunctionBeta.CreatePrefab<GUIDailyEventBlog>(dailyEventBlogPrefab, mTable.transform);
      eventsBlog[j].name = (j + 1) + "_Event Blog";

      eventsBlog[j].SetValueOnEventBlog(dictRewards[j]);
      if (j >= eventsBlog.Length - 1)
        eventsBlog[j].CloseGoldBar();
      else
        eventsBlog[j].ShowGoldBar();
    }

    // After the table lays out its children, this finds the enclosing scroll view and refits its
    // scrollbars and position to the new content. This is also where mScrollView is first
    // assigned, which Update and FFPS_Finished depend on.
    mTable.onReposition = () => {
      mScrollView = NGUITools.FindInParents<UIScrollView>(mTable.gameObject);
      mScrollView.UpdateScrollbars(true);
      mScrollView.ResetPosition();
    };

    mTable.repositionNow = true;
    mTable.Reposition();

    StartCoroutine(WaitForDataStreaming(0.135f));
  }

  /// <summary>
  /// Repositions the table again after the frame ends, this time sending the finish to
  /// OnTableRepositionFinished.
  /// </summary>
  System.Collections.IEnumerator AdjustAnchor()
  {
    yield return new WaitForEndOfFrame();
    
    mTable.onReposition = OnTableRepositionFinished;
    mTable.repositionNow = true;
    mTable.Reposition();
  }

  protected override System.Collections.IEnumerator WaitForDataStreaming(float _time)
  {
    yield return new WaitForSeconds(_time);
    FadeIn("event (daily event)...04/11/58");
  }

  /// <summary>
  /// Snaps the panel to its start scale at the origin. If InitSet supplied a callback, it runs once
  /// and the table's reposition hook is detached.
  /// </summary>
  void OnTableRepositionFinished()
  {
    mainScaler.transform.localScale = mainScaleVal.start;
    mainScaler.transform.localPosition = new Vector3(0, 0);

    if (onSettingFinished != null)
    {
      onSettingFinished();
      onSettingFinished = null;
      mTable.onReposition = null;
    }
    
    Debug.Log("On Event Table Reposition!!");
  }
  
  /// <summary>
  /// The button turns gray while pressed inside and white when pressed outside or released, and a
  /// release inside counts as the click. Every handler returns early while the scroll view has
  /// momentum.
  /// </summary>
  void SetOkButton()
  {
    UIWidget btnOkWidget = btnOk.GetComponent<UIWidget>();

    btnOk.onMouseDownInArea = () => {
      if (isDragingScroll)
        return;

      btnOkWidget.color = Color.gray;
    };

    btnOk.onMouseDownOutSideArea = () => {
      if (isDragingScroll)
        return;

      btnOkWidget.color = Color.white;
    };

    btnOk.onMouseUp = () => {
      if (isDragingScroll)
        return;

      btnOkWidget.color = Color.white;
    };

    btnOk.onMouseUpInArea = () => {
      if (isDragingScroll)
        return;
      
      OnOKButtonClick();

    };
  }

  /// <summary>
  /// The scale tween carries the callback (OnStartFinished or OnCloseFinished) and the alpha tween
  /// carries none, so the end of the scale tween alone drives what follows.
  /// </summary>
  protected override void PlayOnTween(bool _isFadeIn)
  {
    if (_isFadeIn)
    {
      PlayMainScaleOnTween(true, OnStartFinished);
      PlayMainAlphaOnTween(true);
    }
    else
    {
      PlayMainScaleOnTween(false, OnCloseFinished);
      PlayMainAlphaOnTween(false);
    }
  }
  
  void PlayMainScaleOnTween(bool _isFadeIn, System.Action _callback = null)
  {
    // Earlier finish handlers are cleared so that a repeated fade does not also fire the previous
    // direction's callback.
    if (mainScaler.onFinished.Count > 0)
      mainScaler.onFinished.Clear();
    
    EventDelegate.Callback onFinished = () => {
      if (_callback != null)
        _callback();
    };
    
    // Fade-in plays start to one and fade-out plays one to end, each with its own GUIScaleValue
    // duration, delay and curve.
    if (_isFadeIn)
    {
      mainScaler.enabled = true;
      mainScaler.duration = mainScaleVal.durationIn;
      mainScaler.delay = mainScaleVal.delayIn;
      mainScaler.animationCurve = mainScaleVal.curveIn;
      mainScaler.from = mainScaleVal.start;
      mainScaler.to = Vector3.one;
      mainScaler.ResetToBeginning();
    }
    else
    {
      mainScaler.enabled = true;
      mainScaler.duration = mainScaleVal.durationOut;
      mainScaler.delay = mainScaleVal.delayOut;
      mainScaler.animationCurve = mainScaleVal.curveOut;
      mainScaler.from = Vector3.one;
      mainScaler.to = mainScaleVal.end;
      mainScaler.ResetToBeginning();
    }
    mainScaler.AddOnFinished(onFinished);
  }
  
  void PlayMainAlphaOnTween(bool _isFadeIn, System.Action _callback = null)
  {
    if (mainAlpher.onFinished.Count > 0)
      mainAlpher.onFinished.Clear();
    
    EventDelegate.Callback onFinished = () => {
      if (_callback != null)
        _callback();
    };
    
    if (_isFadeIn)
    {
      mainAlpher.enabled = true;
      mainAlpher.duration = mainAlphaVal.durationIn;
      mainAlpher.delay = mainAlphaVal.delayIn;
      mainAlpher.animationCurve = mainAlphaVal.curveIn;
      mainAlpher.from = mainAlphaVal.start;
      mainAlpher.to = 1f;
      mainAlpher.ResetToBeginning();
    }
    else
    {
      mainAlpher.enabled = true;
      mainAlpher.duration = mainAlphaVal.durationOut;
      mainAlpher.delay = mainAlphaVal.delayOut;
      mainAlpher.animationCurve = mainAlphaVal.curveOut;
      mainAlpher.from = 1f;
      mainAlpher.to = mainAlphaVal.end;
      mainAlpher.ResetToBeginning();
    }
    // SetOnFinished replaces the alpha tween's handler list. The wrapped callback is empty when
    // none is passed.
    mainAlpher.SetOnFinished(onFinished);
  }
  
  protected override void OnStartFinished()
  {    
    StartCoroutine(FFPS_Finished());
  }
  
  /// <summary>
  /// Waits for the end of the frame, then shows the vertical scrollbar and enables clicks before
  /// telling listeners that the panel is open.
  /// </summary>
  protected override System.Collections.IEnumerator FFPS_Finished()
  {
    yield return new WaitForEndOfFrame();
    
    mScrollView.verticalScrollBar.gameObject.SetActive(true);

    AllowClick(true);

    if (onStartFinished != null)
      onStartFinished();
  }
  
  /// <summary>
  /// Inside-close listeners run before Destroy and onCloseFinished after it. Destroy takes effect
  /// at the end of the frame, so both run during this call.
  /// </summary>
  protected override void OnCloseFinished()
  {
    if (onInsideCloseFinished != null)
      onInsideCloseFinished();
    
    Destroy(gameObject);
    
    if (onCloseFinished != null)
      onCloseFinished();
  }
  
  void OnOKButtonClick()
  {
    // Clicks are blocked before the sound and button tween, so a second press is ignored. The
    // fade-out starts when the button's scale tween finishes.
    AllowClick(false);
    mySound.OkPlaySound(true);
    PlayOKButtonScaleOnTween(() => FadeOut());
  }
  
  void PlayOKButtonScaleOnTween(System.Action _callback = null)
  {
    // The button's TweenScale is looked up once and cached. Its own from, to and duration are kept
    // and only restarted.
    if (btnOkScaler == null)
      btnOkScaler = btnOk.GetComponent<TweenScale>();
    
    if (btnOkScaler.onFinished.Count > 0)
      btnOkScaler.onFinished.Clear();
    
    EventDelegate.Callback onFinished = () => {
      if (_callback != null)
        _callback();
    };
    
    btnOkScaler.enabled = true;
    btnOkScaler.ResetToBeginning();
    btnOkScaler.AddOnFinished(onFinished);
  }
}
