/*
 * Drives a UI button whose availability depends on a Chartboost rewarded video. VerifyRewardVideo
 * asks Chartboost to cache a video, or in the editor checks at once. If a video is available it
 * unlocks the button and starts a looping pulse on massScaler; if not, it locks the button, greys
 * it and stops the pulse. Clicks reach onClicked only after AllowClick(true) and while the button
 * is unlocked. Init, or the Scaler property, must run before PlayButtonScaleOnTween, because that
 * method uses the cached TweenScale directly.
 */
using UnityEngine;
using System;

public class GUIFreeMelodianStoneButton : MonoBehaviour, GUIIButton
{
    //design value
    public TweenScale massScaler = null;
    /// <summary>
    /// Settings for the one-shot press tween that PlayButtonScaleOnTween plays on this object's own
    /// TweenScale.
    /// </summary>
    public InnerScaleOnceValue buttonScaleVal = null;
    /// <summary>
    /// Settings for the looping pulse on massScaler, which runs while a reward video is available.
    /// </summary>
    public InnerLoopScaleValue massScaleVal = null;
    public UILabel nameLabel = null;

    //logic value
    private bool isAllowClick = false;
    /// <summary>
    /// Set by Lock and cleared by UnLocked; while true, OnClick ignores clicks.
    /// </summary>
    private bool isLocked = false;

    //my component
    private TweenPosition mMover = null;
    private TweenScale mScaler = null;

    //callback
    public Action<GUIFreeMelodianStoneButton> onClicked = null;
    /// <summary>
    /// Holds the pending continuation until a Chartboost cache-success or load-failure event runs
    /// it.
    /// </summary>
    private Action onRequestRewardVideo = null;

    #region On Events
    public void Init()
    {
        if (mScaler == null)
        {
            mScaler = this.GetComponent<TweenScale>();
        }

        if (mMover == null)
        {
            mMover = this.GetComponent<TweenPosition>();
        }
    }
    public void AllowClick(bool _isAllow)
    {
        this.isAllowClick = _isAllow;
    }
    /// <summary>
    /// Forwards a click only when clicks are allowed, the button is unlocked and a handler is set.
    /// </summary>
    private void OnClick()
    {
        if (isAllowClick && !IsLocked && onClicked != null)
        {
            onClicked(this);
        }
    }
    /// <summary>
    /// The decision is made after caching, by reading hasRewardedVideo: true unlocks, pulses and
    /// reports true; false locks, stops the pulse and reports false. _callback may be null.
    /// </summary>
    public void VerifyRewardVideo(Action<bool> _callback)
    {
        Debug.Log("verify by button chartboost location " + ChartboostSDK.CBLocation.Default + " has reward video: " + ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default));

        RequestRewardVideo(delegate()
        {
            if (ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default))
            {
                this.UnLocked();
                this.PlayMassScale();

                if (_callback != null)
                {
                    _callback(true);
                }
            }
            else
            {
                this.Lock();
                this.StopMassScale();

                if (_callback != null)
                {
                    _callback(false);
                }
            }
            // Cleared after use, so a later cache event finds nothing to run.
            this.onRequestRewardVideo = null;
        });
    }
    /// <summary>
    /// In the editor the continuation runs at once with no caching. On a device it is stored, and
    /// both events are subscribed before caching is requested, so success or failure can run it.
    /// </summary>
    private void RequestRewardVideo(Action _callback)
    {
        if (Application.isEditor)
        {
            _callback();
        }
        else
        {
            this.onRequestRewardVideo = _callback;
            ChartboostSDK.Chartboost.didCacheRewardedVideo += this.RequestRewardVideoCallback;
            ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += this.OnRequestRewardVideoFail;
            ChartboostSDK.Chartboost.cacheRewardedVideo(ChartboostSDK.CBLocation.Default);
        }
    }
    private void RequestRewardVideoCallback(ChartboostSDK.CBLocation _location)
    {
        // Unsubscribes before anything else so this handler runs once per request. this != null is
        // Unity's destroyed-object check, so a destroyed button skips the continuation.
        ChartboostSDK.Chartboost.didCacheRewardedVideo -= this.RequestRewardVideoCallback;

        if (onRequestRewardVideo != null && this != null)
        {
            onRequestRewardVideo();
        }

        Debug.Log("(onCacheReward) verify by button cache video called location " + _location + " has reward video: " + ChartboostSDK.Chartboost.hasRewardedVideo(_location));
    }
    /// <summary>
    /// Failure still runs the continuation; the hasRewardedVideo check inside it is what leads to
    /// locking.
    /// </summary>
    private void OnRequestRewardVideoFail(ChartboostSDK.CBLocation _location, ChartboostSDK.CBImpressionError _error)
    {
        ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= this.OnRequestRewardVideoFail;

        if (onRequestRewardVideo != null && this != null)
        {
            onRequestRewardVideo();
        }

        Debug.Log("(onFailLoad) verify  by button cache video called location " + _location + " has reward video: " + ChartboostSDK.Chartboost.hasRewardedVideo(_location) + " error msg: " + _error);
    }
    #endregion

    #region On Control
    public void Select()
    {

    }
    public void CancelSelected()
    {

    }
    /// <summary>
    /// Unlike StopMassScale, this stops the pulse without resetting its scale.
    /// </summary>
    public void Lock()
    {
        this.isLocked = true;
        this.DropItem(Color.gray);

        if (this.massScaler.enabled)
        {
            this.massScaler.enabled = false;
        }
    }
    public void UnLocked()
    {
        this.isLocked = false;
        this.DropItem(Color.white);
    }
    #endregion

    #region Draw
    public bool IsLocked
    {
        get
        {
            return isLocked;
        }
    }
    public bool IsOnSelecting
    {
        get
        {
            return false;
        }
    }
    public void DropItem(Color _color)
    {
        Droped(this.gameObject, _color);
    }
    /// <summary>
    /// Depth-first walk: tints this object's UIWidget if it has one, then recurses into every
    /// child, so nested labels and sprites take the same colour.
    /// </summary>
    private void Droped(GameObject _go, Color _color)
    {
        UIWidget widget = _go.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = _color;
        }

        for (int i = 0; i < _go.transform.childCount; i++)
        {
            Droped(_go.transform.GetChild(i).gameObject, _color);
        }
    }
    #endregion

    #region Golden Circle Scaling
    /// <summary>
    /// Replaces any earlier finish handlers, sets up a one-shot tween from buttonScaleVal and
    /// restarts it; _callback runs when it ends. With the default values it goes from scale 1 to
    /// 0.85 in 0.25 seconds.
    /// </summary>
    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        this.StopMassScale();

        if (mScaler.onFinished.Count > 0)
        {
            mScaler.onFinished.Clear();
        }
        EventDelegate.Callback eCallback = delegate()
        {
            if (_callback != null) _callback();
        };

        mScaler.style = UITweener.Style.Once;
        mScaler.duration = buttonScaleVal.duration;
        mScaler.delay = buttonScaleVal.delay;
        mScaler.animationCurve = buttonScaleVal.curve;
        mScaler.from = buttonScaleVal.from;
        mScaler.to = buttonScaleVal.to;
        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(eCallback);
    }
    /// <summary>
    /// Skipped while the pulse is already running, so repeated calls do not restart it.
    /// </summary>
    public void PlayMassScale()
    {
        if (!massScaler.enabled)
            this.PlayMassScaleOnTween();
    }
    /// <summary>
    /// Snaps the scale back to 1 so stopping never leaves the pulse half-grown.
    /// </summary>
    public void StopMassScale()
    {
        massScaler.enabled = false;
        massScaler.transform.localScale = Vector3.one;
    }
    /// <summary>
    /// With the default values it runs from scale 1 to 1.12 over one second, repeating.
    /// </summary>
    private void PlayMassScaleOnTween()
    {
        massScaler.style = UITweener.Style.Loop;
        massScaler.duration = massScaleVal.duration;
        massScaler.delay = massScaleVal.delay;
        massScaler.animationCurve = massScaleVal.curve;
        massScaler.from = massScaleVal.from;
        massScaler.to = massScaleVal.to;
        massScaler.enabled = true;
        massScaler.ResetToBeginning();
    }
    #endregion

    #region Components
    /// <summary>
    /// Fetches and caches the component on first use, so it works even if Init never ran.
    /// </summary>
    public TweenPosition Mover
    {
        get
        {
            if (mMover == null)
            {
                mMover = this.GetComponent<TweenPosition>();
            }
            return mMover;
        }
    }
    public TweenScale Scaler
    {
        get
        {
            if (mScaler == null)
            {
                mScaler = this.GetComponent<TweenScale>();
            }
            return mScaler;
        }
    }
    #endregion

    #region Class Details
    [Serializable]
    public class InnerScaleOnceValue
    {
        public float delay = 0F;
        public float duration = 0.25F;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0F, 0F), new Keyframe(1F, 1F));
        public Vector3 from = new Vector3(1F, 1F, 1F);
        public Vector3 to = new Vector3(0.85f, 0.85f, 0.85f);
    }
    [Serializable]
    public class InnerLoopScaleValue
    {
        public float delay = 0F;
        public float duration = 1F;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0F, 0F), new Keyframe(1F, 1F));
        public Vector3 from = new Vector3(1F, 1F, 1F);
        public Vector3 to = new Vector3(1.12f, 1.12f, 1.12f);
    }
    #endregion
}
