/*
 * Drives one button in a sort menu. SetNameType binds it to a GUISortMainPanel and a
 * GUISortFilterTypes value, and while clicks are allowed Update runs its own pointer hit test
 * against the button's 2D collider. Releasing the pointer over the button plays a scale tween, and
 * the panel's Notify method for that sort type is called only when the tween finishes. Clicks are
 * switched off at the start of that sequence and nothing here switches them back on, so the panel
 * or another caller has to use AllowClick(true). LockButton marks the current selection so the
 * hover tinting leaves it alone.
 */
using UnityEngine;

public class GUISortMenuChoiceButton : MonoBehaviour, GUIIPingPongButton
{
	//--------------------------------------------
	// Inspector
	//--------------------------------------------
	public GUIPingpongScaleValue scaleVal;
	
	//--------------------------------------------
	// Fields
	//--------------------------------------------
	GUISortFilterTypes sortType;
	GUISortMainPanel sortMainPanel;
	
	/// <summary>
	/// Set by SetNameType, which has to run before Update or LockButton use the sprite, the label
	/// or the panel.
	/// </summary>
	UILabel myNameLabel;
	UISprite mySprite;
	
	//--------------------------------------------
	// State
	//--------------------------------------------
	bool isMouseOver;
	bool isAllowClick;
	/// <summary>
	/// isSelected is set by LockButton and stops Update from changing the sprite and label colors.
	/// </summary>
	bool isSelected;
	
	//--------------------------------------------
	// Tween
	//--------------------------------------------
	TweenPosition mMoved;
	TweenScale mScaler;
	
	//--------------------------------------------
	// Properties
	//--------------------------------------------
	public GUISortFilterTypes MySortType { get { return sortType; } }
	public TweenPosition GetMoved
	{
		get
		{
			// Looks up the TweenPosition on first access and caches it.
			if (null == mMoved) mMoved = GetComponent<TweenPosition>();
			return mMoved;
		}
	}
	
	//--------------------------------------------
	// Process
	//--------------------------------------------
	void Update()
	{
		// Input is ignored until AllowClick(true); CallTargetFunction turns it off again.
		if (!isAllowClick) return;
		if (Input.GetMouseButton(0))
		{
			Vector3 tempTouch = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
			// At most three colliders under the point are returned, so a press is missed if this
			// button's collider is not among them.
			Collider2D[] cols = new Collider2D[3];
			bool isOutCol = false;
			
			if (0 < Physics2D.OverlapPointNonAlloc(tempTouch, cols))
			{
				for (int i = 0; i < cols.Length; i++)
				{
					if (cols[i] == collider2D)
					{
						// isMouseOver is false while the held pointer is over this collider and
						// true while it is off it; a release fires the action only when it is
						// false.
						isMouseOver = false;
						if (!isSelected)
						{
							mySprite.color = Color.gray;
							myNameLabel.color = Color.gray;
						}
						
						isOutCol = true;
						break;
					}
				}
			}
			// When no hit on this collider is found, the button goes back to white.
			if (!isOutCol)
			{
				isMouseOver = true;
				if (!isSelected)
				{
					mySprite.color = Color.white;
					myNameLabel.color = Color.white;
				}
			}
		}
		
		if (Input.GetMouseButtonUp(0))
		{
			if (!isMouseOver)
			{
				CallTargetFunction(sortType);
				
				if (!isSelected)
				{
					mySprite.color = Color.gray;
					myNameLabel.color = Color.gray;
				}
			}
			else
			{
				if (!isSelected)
				{
					mySprite.color = Color.white;
					myNameLabel.color = Color.white;
				}
			}
		}
	}
	
	public string SetNameType(GUISortMainPanel _activeSortMain, GUISortFilterTypes _type)
	{
		// The label text comes from localizing the lower-cased enum name, e.g. Genre uses the key
		// "genre", while the unchanged name "Genre" is returned.
		string typeName = _type.ToString().ToLower();
		
		mySprite = GetComponent<UISprite>();
		// The label has to be the UILabel on the first child of this object.
		myNameLabel = transform.GetChild(0).GetComponent<UILabel>();
		sortMainPanel = _activeSortMain;
		myNameLabel.text = Localization.Get(typeName);
		sortType = _type;
		
		return _type.ToString();
	}
	
	public void AllowClick(bool _isAllow)
	{
		isAllowClick = _isAllow;
	}
	
	public void LockButton()
	{
		// Only the label is grayed here; the sprite keeps its current color.
		myNameLabel.color = Color.gray;
		isSelected = true;
	}
	
	void CallTargetFunction(GUISortFilterTypes _type)
	{
		AllowClick(false);
		
		// The panel is notified only after the scale tween finishes. Type maps to
		// NotifyOnAptitudeButton, each other listed value maps to its like-named method, and a
		// value with no match notifies nothing.
		PlayButtonScaleOnTween(() =>
		{
			if (_type == GUISortFilterTypes.Times) sortMainPanel.NotifyOnTimesButton();
			if (_type == GUISortFilterTypes.Bookmark) sortMainPanel.NotifyOnBookmarkButton();
			if (_type == GUISortFilterTypes.Type) sortMainPanel.NotifyOnAptitudeButton();
			if (_type == GUISortFilterTypes.Genre) sortMainPanel.NotifyOnGenreButton();
			if (_type == GUISortFilterTypes.Reputation) sortMainPanel.NotifyOnReputationButton();
			if (_type == GUISortFilterTypes.Atk) sortMainPanel.NotifyOnAttackButton();
			if (_type == GUISortFilterTypes.Cri) sortMainPanel.NotifyOnCriticalButton();
			if (_type == GUISortFilterTypes.Hp) sortMainPanel.NotifyOnHitpointButton();
			if (_type == GUISortFilterTypes.Rec) sortMainPanel.NotifyOnRecoveryButton();
			if (_type == GUISortFilterTypes.Evolution) sortMainPanel.NotifyOnEvolutionButton();
			if (_type == GUISortFilterTypes.Option) sortMainPanel.NotifyOnOptionButton();
			if (_type == GUISortFilterTypes.Level) sortMainPanel.NotifyOnLevelButton();
			if (_type == GUISortFilterTypes.LevelUp) sortMainPanel.NotifyOnLevelUpButton();
			if (_type == GUISortFilterTypes.Soul) sortMainPanel.NotifyOnSoulButton();
			if (_type == GUISortFilterTypes.Facebook) sortMainPanel.NotifyOnFacebookButton();
			if (_type == GUISortFilterTypes.LevelPlayer) sortMainPanel.NotifyOnLevelPlayerButton();
			if (_type == GUISortFilterTypes.First) sortMainPanel.NotifyOnFirstButton();
			if (_type == GUISortFilterTypes.Last) sortMainPanel.NotifyOnLastButton();
		});
	}
	
	public void PlayButtonScaleOnTween(System.Action _callback = null)
	{
		if (null == mScaler) mScaler = gameObject.GetComponent<TweenScale>();
		// Clearing earlier onFinished callbacks stops a previous press's callback from firing
		// again; SetOnFinished then registers only this one.
		if (0 < mScaler.onFinished.Count) mScaler.onFinished.Clear();
		EventDelegate.Callback callback = delegate()
		{
			if (null != _callback) _callback();
		};
		
		mScaler.duration = scaleVal.duration;
		mScaler.delay = scaleVal.delay;
		mScaler.animationCurve = scaleVal.curve;
		mScaler.from = scaleVal.from;
		mScaler.to = scaleVal.to;
		mScaler.enabled = true;
		// Restarts the tween from scaleVal.from once its settings have been applied.
		mScaler.ResetToBeginning();
		
		mScaler.SetOnFinished(callback);
	}
}
