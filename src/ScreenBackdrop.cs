/*
 * Full-screen backdrop that fades its alpha tween in and out. The object is activated before a
 * fade in and deactivated once a fade out ends, and IsFading stays true from the start of either
 * fade until the tween's finish callback runs.
 */
using UnityEngine;

public class ScreenBackdrop : BaseMonoBehaviour 
{
	public GUIAlphaValue backdropAlphaVal;
	
	private GameObject cachedGameObject;
	
	private bool isFading;
	
	private UIWidget widget;
	
	private TweenAlpha tweener;
	
	void Awake()
	{
		cachedGameObject = gameObject;
		widget = GetComponent<UIWidget>();
		tweener = GetComponent<TweenAlpha>();
	}
	
	public bool IsFading
	{
		get
		{
			return isFading;
		}
	}
	
	public int depth
	{
		get
		{
			return widget.depth;
		}
	}
	
	public void FadeIn(float duration)
	{
		cachedGameObject.SetActive(true);
		isFading = true;
		tweener.duration = duration;
		tweener.PlayForward();
		tweener.SetOnFinished(() => isFading = false);
		// The fade runs on unscaled time.
		tweener.ignoreTimeScale = true;
	}
	
	public void FadeOut(float duration)
	{
		isFading = true;
		tweener.duration = duration;
		tweener.PlayReverse();
		tweener.SetOnFinished(() => 
		{
			isFading = false;
			cachedGameObject.SetActive(false);
		});
		tweener.ignoreTimeScale = true;
	}
}
