/*
 * Places a flag sprite near a target and pulses its alpha, or destroys the object once faded out.
 * FadeIn must run first, because it fetches the sprite.
 */
using UnityEngine;

public class GUIFlagNewMainMap : MonoBehaviour {
	
	public float speed = .8f;
	public float minRange = .3f;
	private UISprite mySprite = null;
	private float startTime = 0.0f;
	
	private bool isFadeIn = false;
	private bool isFadeOut = false;
	
	
	void Start () {
	
			
			
	}
	
	void Update()
	{
		if(isFadeIn)
		{
			float timeDifference = Time.time - startTime;
			// Alpha falls from 1 to minRange over 1/speed seconds (1.25 s at 0.8). Reaching
			// minRange restarts the timer, so alpha jumps back to 1.
			float alpha = Mathf.Lerp(1,minRange, timeDifference *speed);
			Color newColor = mySprite.color;
			newColor.a = alpha;
			mySprite.color = newColor;
			if(mySprite.color.a <= minRange)
				ResetTime();
		}
		
		if(isFadeOut)
		{
			// A call to FadeOut takes effect on the next Update, which destroys this object.
			Destroy(gameObject.transform.gameObject);
			isFadeOut = false;
		}
		
	}
	
	void ResetTime()
	{
		startTime = Time.time;
	}
	
	public void FadeIn(Transform targetPosition)
	{
		mySprite = gameObject.transform.gameObject.GetComponent<UISprite>();
		gameObject.transform.gameObject.SetActive(true);
		isFadeIn = true;
		isFadeOut = false;
		startTime = Time.time;
	
		mySprite.transform.localScale = Vector3.one;
		mySprite.transform.localPosition = new Vector3(targetPosition.localPosition.x+3.5f,targetPosition.localPosition.y-34f, targetPosition.localPosition.z);
	}
	
	public void FadeOut()
	{
		isFadeIn = false;
		isFadeOut = true;
	}
	

}
