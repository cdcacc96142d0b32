/*
 * A store main-menu icon that sends NGUI clicks to onClicked once clicking is allowed, greys
 * itself out when locked, plays a scale tween and shows decorative effect objects. InitSet must
 * run first: it clears the lock, blocks clicks and clones the back and front effect prefabs as
 * hidden children of iconPicture. PlayEffect later gives those clones and massAnim fixed render
 * queues based on the owning panel and shows them unless the icon is locked. CloseEffects hides
 * the two clones again.
 */
using UnityEngine;
using System;

public class GUIStoreMainmenuIcon : MonoBehaviour, GUIIButton
{
	public GUIStoreMainmenuPanel.MenuType menu;

	public UIWidget iconPicture;
	public GUIPingpongScaleValue scaleVal;

	public SpriteRenderer massAnim;

	public UILabel nameLabel;

	public GameObject backEffect;
	public GameObject frontEffect;

	/// <summary>
	/// Set false by InitSet, so clicks are ignored until AllowClick(true) is called.
	/// </summary>
	protected bool isAllowClick;

	private bool isLocked;
	private TweenScale mScaler;
	private Transform cachedBackEffect;
	private Transform cachedFrontEffect;

	public Action<GUIStoreMainmenuIcon> onClicked;

	public void InitSet()
	{
		isLocked = false;

		AllowClick(false);

		cachedBackEffect = CreateEffect(backEffect);
		cachedFrontEffect = CreateEffect(frontEffect);
	}

	void OnClick()
	{
		// A click is dropped unless clicks are allowed and a handler is attached.
		if( isAllowClick ) if( onClicked != null ) onClicked(this);
	}

	public void AllowClick( bool _isAllow )
	{
		isAllowClick = _isAllow;
	}

	public void Select()
	{
	}

	public void CancelSelected()
	{
	}

	public void Lock()
	{
		isLocked = true;
		DropItem( true );
	}

	public void UnLocked()
	{
		isLocked = false;
		DropItem( false );
	}

	public bool IsLocked
	{
		get
		{
			return isLocked;
		}
	}

	public bool IsOnSelecting
	{
		get { return false; }
	}

	void DropItem( bool _drop )
	{
		Color color = _drop ? Color.gray : Color.white;

		// Locking tints the whole hierarchy gray and unlocking tints it white, so any other tint a
		// widget had is overwritten.
		RecursiveDrop( this.gameObject, color );
	}

	void RecursiveDrop( GameObject _go, Color _color )
	{
		UIWidget widget = _go.GetComponent<UIWidget>();

		// Labels are skipped so their text keeps its own colour.
		if( widget != null ) if( (widget is UILabel) == false ) widget.color = _color;

		for( int n=0; n<_go.transform.childCount; n++ )
		{
			RecursiveDrop( _go.transform.GetChild( n ).gameObject, _color );
		}
	}

	public void PlayButtonScaleOnTween( Action _onFinished=null )
	{
		// Reading Scaler first fills mScaler, so the Clear call can use the field directly.
		// Clearing the list stops an earlier call's callback from firing again.
		if( Scaler.onFinished.Count > 0 ) mScaler.onFinished.Clear();

		EventDelegate.Callback callback = delegate()
			{
				if( _onFinished != null ) _onFinished();
			};

		Scaler.enabled				= true;
		Scaler.duration				= scaleVal.duration;
		Scaler.delay				= scaleVal.delay;
		Scaler.animationCurve		= scaleVal.curve;
		Scaler.@from				= scaleVal.from;
		Scaler.to					= scaleVal.to;
		Scaler.ResetToBeginning();
		Scaler.SetOnFinished( callback );
	}

	Transform CreateEffect( GameObject _effect )
	{
		if( _effect == null ) return null;

		// The prefab's local transform is saved before cloning and reapplied afterwards, so the
		// clone keeps the prefab's offset, rotation and scale under iconPicture.
		Vector3 localPosition		= _effect.transform.localPosition;
		Quaternion localRotation	= _effect.transform.localRotation;
		Vector3 localScale			= _effect.transform.localScale;

		Transform node = NGUITools.AddChild( iconPicture.gameObject, _effect ).transform;
		NGUITools.SetLayer( node.gameObject, this.gameObject.layer );

		node.localPosition			= localPosition;
		node.localRotation			= localRotation;
		node.localScale				= localScale;
		node.gameObject.SetActive( false );

		return node;
	}

	public void PlayEffect()
	{
		if( backEffect != null && cachedBackEffect != null ) PlayEffect( cachedBackEffect, -1 );
		// The back effect draws one queue below the panel's start and the front effect three above
		// it. For example, a start of 3000 gives 2999 and 3003.
		if( frontEffect != null && cachedFrontEffect != null ) PlayEffect( cachedFrontEffect, 3 );

		PlayMassEffect();
	}

	void PlayEffect( Transform _effect, int _depth )
	{
		if( _effect != null )
		{
			// inject new rendercomponent
			FixedRenderQueueGUI comp = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
			if( comp == null ) comp = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();
			comp.queue	= iconPicture.panel.startingRenderQueue + _depth;
			comp.Resetting();

			// A locked icon still gets its queue set, but its effect stays hidden.
			_effect.gameObject.SetActive( !isLocked );
		}
	}

	void PlayMassEffect()
	{
		if( massAnim != null )
		{
			// inject new rendercomponent
			FixedRenderQueueGUI comp = massAnim.gameObject.GetComponent<FixedRenderQueueGUI>();
			if( comp == null ) comp = massAnim.gameObject.AddComponent<FixedRenderQueueGUI>();
			// This places the animation just below the name label. For example, a start of 3000
			// with label depth 5 gives queue 3004.
			comp.queue	= nameLabel.panel.startingRenderQueue + (nameLabel.depth - 1);
			comp.Resetting();

			massAnim.gameObject.SetActive( !isLocked );
		}
	}

	public void CloseEffects()
	{
		if( cachedBackEffect != null ) cachedBackEffect.gameObject.SetActive( false );
		if( cachedFrontEffect != null ) cachedFrontEffect.gameObject.SetActive( false );
	}

	void CloseMassEffect()
	{
		if( massAnim != null ) massAnim.gameObject.SetActive( false );
	}

	public TweenScale Scaler
	{
		get
		{
			// The lookup runs on the first access and is then cached. The getter returns null if
			// the object has no TweenScale.
			if( mScaler == null ) mScaler = this.gameObject.GetComponent<TweenScale>();
			return mScaler;
		}
	}
}
