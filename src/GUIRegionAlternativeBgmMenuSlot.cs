/*
 * One row in the alternative-BGM list: it shows a track name, a selection tag and a play/stop
 * disc, and reports clicks through onClicked with a flag saying whether the disc or the main area
 * was hit. SetValueOnAlternativeBgmMenu binds the item and works out from the player's saved
 * choice whether this row is selected. Disc clicks play a scale tween; a coroutine flips the play
 * state partway through it, so the play/stop icon swaps mid-animation. Locking grays the row's
 * widgets recursively.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIRegionAlternativeBgmMenuSlot : MonoBehaviour , GUIIButton
{
	public TweenScale mainScaler;
	
	public TweenScale discScaler;
	
	public GUIPingpongScaleValue mainScaleVal;
	
	public GUIPingpongScaleValue discScaleVal;
	
	/// <summary>
	/// Fraction of the disc tween, from 0 to 1, at which IsPlaying flips; 0.5 swaps the icon
	/// halfway.
	/// </summary>
	[Range(0f,1f)]
	public float changePercent = 0.5f ;
	
	public UILabel nameLabel;
	
	/// <summary>
	/// When false, locking tints only UILabel widgets; when true, every UIWidget in the row.
	/// </summary>
	public bool isDropText = true;
	
	public Transform playImage;
	
	public Transform stopImage;
	
	public Transform tagStatus;
	
	public GUIOnButtonItemSelected btnDisc;
	
	private AlternativeBgm mItem;
	
	private bool isAllowClick;
	
	private bool isLocked;
	
	private bool isOnSelecting;
	
	private bool isPlaying;
	
	public System.Action<bool,GUIRegionAlternativeBgmMenuSlot> onClicked;
	
	private TweenPosition mMover;

    public GUIRegionAlternativeBgmMenuSlot()
    {
    }
	
	public void SetValueOnAlternativeBgmMenu(Region _region, AlternativeBgm _item)
	{
		mItem = _item;
		
		nameLabel.text = _item.Name ;
		
		IsPlaying = false;
		
		btnDisc.onClick = this.OnDiscClick;
		
		CheckSelected(_region);
	}
	
	/// <summary>
	/// With no saved choice for the region, the first entry of the region's BGM list counts as
	/// selected; otherwise a row is selected when its Resource string equals the saved one.
	/// </summary>
	public bool CheckSelected(Region _region)
	{
		string mResource = Player.GetSelectedAlternativeBgm(_region);

        if (string.IsNullOrEmpty( mResource ))
		{
			var mList = DynamicSingleton<DataManager>.Instance.Inventory.FindAlternativeBgmByRegion(_region);
			
			AlternativeBgm defaultOne = mList[0];
			
			if(this.mItem.Equals(defaultOne))
			{
				this.Select();
			}
			else
			{
				this.CancelSelected();
			}
		}
		else 
		{
			if(this.mItem.Resource.Equals(mResource))
			{
				this.Select();
			}
			else
			{
				this.CancelSelected();
			}
		}
		
		return this.isOnSelecting;
	}
	
	/// <summary>
	/// NGUI sends this OnClick message to the row; it is gated by isAllowClick. OnDiscClick has no
	/// such check and relies on btnDisc.AllowClick.
	/// </summary>
	private void OnClick()
	{
		if(isAllowClick)
		{
			if(onClicked!=null)
			{
				onClicked(false,this);
			}
		}
	}
	
	private void OnDiscClick()
	{
		if(onClicked!=null)
		{
			onClicked(true,this);
		}
	}
	
	public void AllowClick( bool _isAllow )
	{
		this.isAllowClick = _isAllow;
		btnDisc.AllowClick(_isAllow);
	}
	
	public virtual bool VerifyInvisibility(UIPanel _panel)
	{
		return _panel.IsVisible( nameLabel );
	}
	
	public void Select()
	{
		isOnSelecting = true;
		tagStatus.gameObject.SetActive(true);
	}
	
	public void CancelSelected()
	{
		isOnSelecting = false;
		tagStatus.gameObject.SetActive(false);
	}
	
	public void Lock()
	{
		this.isLocked = true;
		DropItem(true);
	}
	
	public void UnLocked()
	{
		this.isLocked = false;
		DropItem(false);
	}
	
	public bool IsLocked
	{
		get {return isLocked;}
	}
	
	public bool IsOnSelecting
	{
		get {return isOnSelecting;}
	}
	
	#region Tween Methode
	
	#region DropColor
	
	private void DropItem(bool _isDrop)
	{
		Color mCol =  (_isDrop) ? Color.gray : Color.white ;

		RecursiveDrop(transform,mCol);
	}
	
	/// <summary>
	/// Depth-first walk over this transform and all its descendants, tinting each widget it finds.
	/// </summary>
	private void RecursiveDrop(Transform _parent, Color _color)
	{
		UIWidget check = _parent.gameObject.GetComponent<UIWidget>();
		
		if(check != null)
		{
			if(isDropText)
			{
				check.color = _color ;
			}
			else
			{
				if(check is UILabel)
				{
					check.color = _color ;
				}	
			}
		}
		
		for(int i = 0;i < _parent.childCount;i++)
		{
			this.RecursiveDrop(_parent.GetChild(i),_color);
		}
	}
	
	#endregion
	
	#region PlayOn Main Methode
	
	public void PlayMainScaleOnTween(System.Action _callback = null)
	{
		if(this.mainScaler.onFinished.Count > 0)
		{
			this.mainScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback myonFinished = delegate() 
		{
			if(_callback!=null)
			{
				_callback();
			}
		};
		
		this.mainScaler.duration = mainScaleVal.duration;
        this.mainScaler.delay = mainScaleVal.delay ;
        this.mainScaler.animationCurve = mainScaleVal.curve;
        this.mainScaler.from = mainScaleVal.from ;
        this.mainScaler.to = mainScaleVal.to;
        this.mainScaler.enabled = true;
        this.mainScaler.ResetToBeginning();
		
		this.mainScaler.SetOnFinished(myonFinished);
	}
	
	#endregion
	
	#region PlayOn Disc Methode
	
	public void PlayDiscScaleOnTween(System.Action _callback = null)
	{
		if(this.discScaler.onFinished.Count > 0)
		{
			this.discScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback myonFinished = delegate() 
		{
			if(_callback!=null)
			{
				_callback();
			}
		};
		
		this.discScaler.duration = discScaleVal.duration;
        this.discScaler.delay = discScaleVal.delay ;
        this.discScaler.animationCurve = discScaleVal.curve;
        this.discScaler.from = discScaleVal.from ;
        this.discScaler.to = discScaleVal.to;
        this.discScaler.enabled = true;
        this.discScaler.ResetToBeginning();
		
		this.discScaler.SetOnFinished(myonFinished);
		
		this.StartCoroutine(VerifyDiscScaling());
	}
	
	/// <summary>
	/// Polls once per frame until tweenFactor reaches changePercent or the tween is disabled, then
	/// toggles IsPlaying once. Because it yields after setting mFinish, the toggle lands one frame
	/// after the threshold is crossed.
	/// </summary>
	private IEnumerator VerifyDiscScaling()
	{
		bool mFinish = false;
		
		while(discScaler.enabled && !mFinish)
		{
			if(discScaler.tweenFactor >= changePercent)
			{
				mFinish = true;
			}
			yield return null ;
		}

        this.IsPlaying = !this.IsPlaying;
	}
	
	#endregion
	
	#endregion
	
	public AlternativeBgm Item
	{
		get {return mItem;}
	}
	
	/// <summary>
	/// Looked up lazily from this GameObject and cached for the panel's slide tweens.
	/// </summary>
	public TweenPosition Mover
	{
		get 
		{
			if(this.mMover == null)
			{
				this.mMover = gameObject.GetComponent<TweenPosition>();
			}
			return mMover;
		}
	}
	
	public bool IsPlaying
	{
		get {return isPlaying;}
		// The play icon shows while stopped and the stop icon while playing, so the disc always
		// offers the opposite action.
		set
		{
			isPlaying = value ;
			
			this.playImage.gameObject.SetActive(!isPlaying);
			this.stopImage.gameObject.SetActive(isPlaying);
		}
	}
}
