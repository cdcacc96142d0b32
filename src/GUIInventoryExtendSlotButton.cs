/*
 * Drives a button that slides between two positions, plays a scale pulse and can be locked. Init
 * must run before any tween: it caches the TweenPosition and TweenScale on this object and places
 * the button at the start position. FadeIn activates the button and slides it from start to end;
 * FadeOut slides it from end to start and then deactivates it. Clicks reach onClicked only when
 * the button is unlocked and AllowClick(true) has been called, since isAllowClick starts false.
 * Lock greys the button's widgets, and UnLocked restores them.
 */
using System;
using UnityEngine;

public class GUIInventoryExtendSlotButton : MonoBehaviour
{
	public GUIMoveValue mainMoveVal;

	private TweenPosition mMover;
	private TweenScale mScaler;

	private bool isAllowClick;
	private bool isLocked;

	public Action onStartFinished;
	public Action onCloseFinished;

	public Action<GUIInventoryExtendSlotButton> onClicked;

	private UIWidget[] mWidgets;

	public void Init()
	{
		if (this.mMover == null)
		{
			this.mMover = GetComponent<TweenPosition>();
		}

		if (this.mScaler == null)
		{
			this.mScaler = GetComponent<TweenScale>();
		}

		this.mMover.transform.localPosition = this.mainMoveVal.start;
	}

	void OnClick()
	{
		if (this.isLocked == false)
		{
			if (this.isAllowClick)
			{
				if (onClicked != null)
					onClicked(this);
			}
        }
	}

	public void AllowClick(bool _isAllow)
	{
		isAllowClick = _isAllow;
	}

	public void FadeIn()
	{
		transform.gameObject.SetActive(true);

		PlayMainMoveOnTween(true, OnStartFinished);
	}

	public void FadeOut()
	{
		PlayMainMoveOnTween(false, OnCloseFinished);
	}

	public void Lock()
	{
		this.DropItem(true);
		this.isLocked = true;
	}
	public void UnLocked()
	{
		this.DropItem(false);
		this.isLocked = false;
	}

	void DropItem(bool _isDrop)
	{
		if (mWidgets == null)
		{
			// There is one slot for this object's own widget plus one per direct child, and the
			// array is built once, on the first lock or unlock. With a widget on this object and
			// three children, index 0 holds it and indices 1 to 3 hold the children. Without one,
			// the children take 0 to 2 and the last slot stays empty. Children lacking a UIWidget
			// also leave nulls, which the loops skip.
			int _numOfWidgets = (this.gameObject.transform.childCount + 1);
			mWidgets = new UIWidget[_numOfWidgets];

			int _startIndex = 0;

			UIWidget _selfWidget = this.gameObject.GetComponent<UIWidget>();

			if (_selfWidget != null)
			{
				mWidgets[_startIndex] = _selfWidget;
				_startIndex++;
			}
			
            for (int i = _startIndex; i < this.gameObject.transform.childCount + _startIndex; i++)
			{
				this.mWidgets[i] = this.gameObject.transform.GetChild(i - _startIndex).GetComponent<UIWidget>();
			}
		}

		if (_isDrop)
		{
			foreach (UIWidget _widget in mWidgets)
			{
				if (_widget != null)
					_widget.color = Color.gray;
			}
		}
		else
		{
			foreach (UIWidget _widget in mWidgets)
			{
				if (_widget != null)
					_widget.color = Color.white;
			}
		}
	}

	void PlayMainMoveOnTween(bool _isFadeIn, Action _callback)
	{
		// Old finish callbacks are cleared so an interrupted slide does not fire its handler when
		// this one ends. Fade-out always starts from the fixed end position, not from wherever the
		// button currently is.
		if (mMover.onFinished.Count > 0)
		{
			mMover.onFinished.Clear();
		}

		EventDelegate.Callback _callOnFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};

		if (_isFadeIn)
		{
			this.mMover.enabled = true;

			this.mMover.duration = this.mainMoveVal.durationIn;
			this.mMover.delay = this.mainMoveVal.delayIn;
			this.mMover.animationCurve = this.mainMoveVal.curveIn;

			this.mMover.from = this.mainMoveVal.start;
			this.mMover.to = this.mainMoveVal.end;

			this.mMover.ResetToBeginning();
		}
		else
		{
			this.mMover.enabled = true;

			this.mMover.duration = this.mainMoveVal.durationOut;
			this.mMover.delay = this.mainMoveVal.delayOut;
			this.mMover.animationCurve = this.mainMoveVal.curveOut;

			this.mMover.from = this.mainMoveVal.end;
			this.mMover.to = this.mainMoveVal.start;

			this.mMover.ResetToBeginning();
		}

		this.mMover.AddOnFinished(_callOnFinished);
	}


	public void PlayButtonScaleOnTween(Action _callback = null)
	{
		if (mScaler.onFinished.Count > 0)
		{
			mScaler.onFinished.Clear();
		}

		EventDelegate.Callback _callOnFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};

		this.mScaler.enabled = true;
		this.mScaler.ResetToBeginning();
		this.mScaler.AddOnFinished(_callOnFinished);
	}

	void OnStartFinished()
	{
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	void OnCloseFinished()
	{
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}

		// The callback runs before the button is deactivated.
		transform.gameObject.SetActive(false);
	}

	public bool IsLocked { get { return this.isLocked; } }

}
