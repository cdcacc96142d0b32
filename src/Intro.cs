/*
 * Shows a whole-number countdown on a UILabel from duration down to zero, then hides the label;
 * speed scales how fast it counts down.
 */
using UnityEngine;

public class Intro : Singleton<Intro> {
	
	public float duration;
	
	public float speed;
	
	UILabel label;
	
	public bool IsPlaying
	{
		get{return isPlaying;}
	}
	
	float countDown;
	
	bool isPlaying;

	public void StartAnimation()
	{
		isPlaying = true;
		label.enabled = true;

		countDown = duration;
		label.text = CountDownText();

	}
	
	void Start()
	{
		label = GetComponent<UILabel>();
	}
	
	void Update()
	{
		if(isPlaying)
		{
			countDown -= TimeManager.deltaTime * speed;

			if(countDown <= 0){
				isPlaying = false;
				label.enabled = false;
			}
			else
				label.text = CountDownText();
		}
	}
	
	string CountDownText()
	{
		// Rounds up, so a remaining 2.3 shows "3" and the last second shows "1".
		return Mathf.CeilToInt(countDown).ToString();
	}
}
