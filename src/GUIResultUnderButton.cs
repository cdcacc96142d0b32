/*
 * A result-screen button that appears with paired scale and alpha tweens and vanishes the same
 * way. Instead of NGUI events, Update polls the mouse and tests the press point against this
 * object's 2D collider, firing onClicked on release. FadeIn must run before FadeOut or any tween,
 * because it caches the tween components from the sprite's object. Only the scale tween reports
 * completion, via onStartFinished and onCloseFinished; the alpha tween runs alongside it without a
 * callback.
 */
using UnityEngine;

public class GUIResultUnderButton : MonoBehaviour {

	public GUIScaleValue scaleVal;
	
	public GUIAlphaValue alphaVal;

    public UISprite mySprite;

    public UILabel myLabel;

    private bool isAllowClick;

    public string NameLabel
    {
        // A null value shows "NEXT".
        set { this.myLabel.text = value ?? "NEXT"; }
        get { return this.myLabel.text; }
    }

	private TweenAlpha mAlpher;
	
	private TweenScale mScaler;
	
	public System.Action onClicked;
	
	public System.Action onStartFinished;
	
	public System.Action onCloseFinished;

    public GUIResultUnderButton()
    {
    }

    /// <summary>
    /// Despite its name, it is false while the held pointer is over the button; release fires
    /// onClicked only in that state.
    /// </summary>
    private bool isMouseOver = true;

	public void FadeIn()
	{
		if(mScaler == null)
		{
			mScaler = mySprite.gameObject.GetComponent<TweenScale>();
		}
		if(mAlpher == null)
		{
			mAlpher = mySprite.gameObject.GetComponent<TweenAlpha>();
		}
		transform.gameObject.SetActive (true);
		PlayOnTween(true);
	}
	
	public void FadeOut()
	{
		PlayOnTween(false);
	}
	
	/// <summary>
	/// While the button is held, each frame converts the mouse position with UICamera.mainCamera
	/// and grays the sprite if OverlapPoint returns this collider. On release the sprite turns
	/// white and the click fires if the last held position was over the button, so dragging off
	/// before release cancels it.
	/// </summary>
	void Update()
	{
		if(!isAllowClick) return;
		
		if(Input.GetMouseButton(0))
		{
			
			Vector3 myOLpos = UICamera.mainCamera.ScreenToWorldPoint( Input.mousePosition );
			
			if( this.collider2D == Physics2D.OverlapPoint( myOLpos ) )
			{
                isMouseOver = false ;
                mySprite.color = Color.gray;
			}
			else
			{
                mySprite.color = Color.white;
                isMouseOver = true;
			}
		}

        if (Input.GetMouseButtonUp(0))
        {
            mySprite.color = Color.white;

            if (!this.isMouseOver)
            {
                this.CallTargetFunction();
            }
        }
	}
	
	private void CallTargetFunction()
	{
		if(this.onClicked != null)
		{
			this.onClicked( );
		}
	}
	
	/// <summary>
	/// Resetting isMouseOver stops a press made before clicks were disabled from firing once they
	/// are re-enabled.
	/// </summary>
	public void AllowClick( bool _isAllow )
	{
        
        Color myColor = (_isAllow) ? Color.white : Color.gray;
        this.mySprite.color = myColor;

        this.isMouseOver = true;

        this.isAllowClick = _isAllow;
	}
	
	/// <summary>
	/// Fade-in scales from scaleVal.start to 1 and fades from alphaVal.start to 1; fade-out goes
	/// from 1 to the end values. Old scale finish listeners are cleared first.
	/// </summary>
	private void PlayOnTween( bool _isFadeIn )
	{
		if(_isFadeIn)
		{
			PlayScaleOnTween(true,this.OnStartFinish);
			PlayAlphaOnTween(true);
		}
		else
		{
			PlayScaleOnTween(false,this.OnCloseFinished);
			PlayAlphaOnTween(false);
		}
	}
	
	private void PlayScaleOnTween(bool _isFadeIn,System.Action _callback = null)
	{
		if(this.mScaler.onFinished.Count > 0)
		{
			this.mScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback myonFinished = delegate() 
		{
			if(_callback!=null)
			{
				_callback();
			}
		};
		
		if(_isFadeIn)
		{
			this.mScaler.duration = scaleVal.durationIn;
	        this.mScaler.delay = scaleVal.delayIn ;
	        this.mScaler.animationCurve = scaleVal.curveIn;
	        this.mScaler.from = scaleVal.start ;
	        this.mScaler.to = Vector3.one;
	        this.mScaler.enabled = true;
	        this.mScaler.ResetToBeginning();
		}
		else
		{
			this.mScaler.duration = scaleVal.durationOut;
	        this.mScaler.delay = scaleVal.delayOut ;
	        this.mScaler.animationCurve = scaleVal.curveOut;
	        this.mScaler.from = Vector3.one;
	        this.mScaler.to = scaleVal.end ;
	        this.mScaler.enabled = true;
	        this.mScaler.ResetToBeginning();
		}
		this.mScaler.SetOnFinished( myonFinished );
	}
	
	private void PlayAlphaOnTween( bool _isFadeIn )
	{
		if(_isFadeIn)
		{
			this.mAlpher.duration = alphaVal.durationIn;
	        this.mAlpher.delay = alphaVal.delayIn ;
	        this.mAlpher.animationCurve = alphaVal.curveIn;
	        this.mAlpher.from = alphaVal.start ;
	        this.mAlpher.to = 1f;
	        this.mAlpher.enabled = true;
	        this.mAlpher.ResetToBeginning();
		}
		else
		{
			this.mAlpher.duration = alphaVal.durationOut;
	        this.mAlpher.delay = alphaVal.delayOut ;
	        this.mAlpher.animationCurve = alphaVal.curveOut;
	        this.mAlpher.from = 1f;
	        this.mAlpher.to = alphaVal.end ;
	        this.mAlpher.enabled = true;
	        this.mAlpher.ResetToBeginning();
		}
	}
	
	private void OnStartFinish()
	{
		if(this.onStartFinished!=null)
		{
			this.onStartFinished( );
		}
	}

    /// <summary>
    /// The button is hidden before onCloseFinished is called.
    /// </summary>
    private void OnCloseFinished()
    {
        this.transform.gameObject.SetActive(false);

        if(this.onCloseFinished != null)
        {
            this.onCloseFinished();
        }
    }
}
