/*
 * Floating-text behaviour: each activation raises the object by floatDistance over 0.8 seconds and
 * fades its alpha to zero over the scale tween's duration. OnFinished hides the object and rewinds
 * that tween so the next activation starts fresh.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class AnimationLabel : BaseMonoBehaviour {
	
	public float floatDistance;

	private TweenScale tweener;
	private GameObject thisGameObject;
	
	private void Awake() {
		
		thisGameObject = gameObject;
		tweener = GetComponent<TweenScale>();
	}
	
	public void OnFinished() {
		thisGameObject.SetActive(false);
		tweener.ResetToBeginning();
		tweener.enabled = false;
		
	}
	
	private void OnEnable() {
		
		tweener.enabled = true;
		Vector3 position = transform.localPosition;
		TweenPosition.Begin(gameObject, 0.8f, new Vector3(position.x, position.y + floatDistance, position.z));
		TweenAlpha.Begin(gameObject, tweener.duration, 0f);
	}
}
