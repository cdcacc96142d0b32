/*
 * Plays the Animator's default-layer state once, setting its playback speed each frame from a
 * curve sampled at elapsed time divided by clip length, and raises start and finish events. While
 * TimeManager reports pause, the animator is frozen and elapsed time does not advance.
 */
using UnityEngine;

public class FieldWalkAnimation : BaseMonoBehaviour
{   
	public event System.Action onAnimationStartedListeners;
	public event System.Action onAnimationFinishedListeners;

	/// <summary>
	/// The time. animation speed base on the curve.
	/// </summary>
	float time;

	public AnimationCurve speed;
	Animator animator;
	bool isPlaying;

	void Start()
	{
		animator = GetComponent<Animator>();
	}

	public void Play()
	{
		animator.enabled = true;
		isPlaying = true;
		animator.Play(0);
		time = 0;

		if(onAnimationStartedListeners != null)
			onAnimationStartedListeners();
	}

	public bool IsPlaying
	{
		get{return isPlaying;}
	}
	
	void Update()
	{
		if(isPlaying)
		{
			var stateInfo = animator.GetCurrentAnimatorStateInfo(0);

			// The state counts as finished once its normalized time reaches 1; clearing isPlaying
			// then makes the finished event fire only once.
			if(stateInfo.normalizedTime < 1f){

				if(!TimeManager.Pause)
				{
					time += Time.deltaTime;

					// For example, 0.5 s into a 2 s clip the curve is sampled at 0.25.
					animator.speed = speed.Evaluate(time/stateInfo.length);
				}
				else
				{
					// Because time is not advanced here, the curve resumes from the same point
					// when the pause ends.
					animator.speed = 0;
				}
			}
			else{
				isPlaying = false;
				
				if(onAnimationFinishedListeners != null)
					onAnimationFinishedListeners();
			}
		}
	}
}
