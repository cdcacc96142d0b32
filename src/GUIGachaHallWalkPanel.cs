/*
 * Plays a camera walk through a row of doors. FadeIn resets everything, fades the black cover,
 * then moves two camera tweens (one along z, one along y) to each door in dataValues in turn.
 * mCount indexes the current door, and each time the z tween finishes the next door is set up and
 * the one behind is closed. Non-final doors move to backPosition and are armed with their open
 * percents; the last door moves to frontPosition, and onStartFinished fires once the z tween
 * passes finalDoorValue.finalPercent. FadeOut destroys the panel, then fires onCloseFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIGachaHallWalkPanel : MonoBehaviour {
	
	/// <summary>
	/// Settings for one door: tween timing and curves, the door panel and its target positions; the
	/// two percents are passed to the door's InitSet.
	/// </summary>
	[Serializable] public class InnerDataValue
	{
		[Range(0, 1)] public float openDoorPercent = .7f;
		[Range(0, 1)] public float openEffectPercent = .15f;
		
		public float delay = 0f;
		public GUIGachaHallDoorPanel door = null;
		public float duration = 3f;
		public AnimationCurve curve_axis_x = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public AnimationCurve curve_axis_y = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public Vector3 frontPosition = new Vector3(0, 0, 0);
		public Vector3 backPosition = new Vector3(0, 0, 0);
	}
	
	[Serializable] public class InnerFinalDoorValue
	{
		[Range(0, 1)] public float finalPercent = .95f;
	}
	
	[Serializable] public class InnerAlphaVal
	{
		[Range(0, 1)] public float from = 1f;
		[Range(0, 1)] public float to = 0f;
		
		public float duration = 1f;
		public float delay = 0f;
		
		public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	}
	
	public TweenPosition camera_axis_x_mover = null;
	public TweenPosition camera_axis_y_mover = null;
	public TweenAlpha blackOpenAlpher = null;
	
	public InnerAlphaVal blackOpenAlphaVal = new InnerAlphaVal();
	/// <summary>
	/// Needs at least doorCount entries, each with a door set, since indexes up to doorCount - 1
	/// are read and every door is reset.
	/// </summary>
	public List<InnerDataValue> dataValues = new List<InnerDataValue>();
	public InnerFinalDoorValue finalDoorValue = new InnerFinalDoorValue();
	
	public int doorCount = 1;
	public float waitSpeed = 5f;
	
	private int mCount = 0;
	
	public Action onStartFinished = null, onCloseFinished = null;
	
	public void FadeIn()
    {
		SetValueOnStart();
    }

    public void FadeOut()
    {
		PlayOnTween(false);
    }
	
	private void SetValueOnStart()
	{
		ResetToBegin();
		transform.gameObject.SetActive(true);
		PlayOnTween(true);
	}
	
	/// <summary>
	/// Puts the panel, both camera movers and all doors back at their start, with the movers
	/// disabled and the cover at its from alpha.
	/// </summary>
	private void ResetToBegin()
	{
		mCount = 0;
		transform.localPosition = Vector3.zero;
		camera_axis_x_mover.enabled = false;
		camera_axis_y_mover.enabled = false;
		camera_axis_x_mover.transform.localPosition = Vector3.zero;
		camera_axis_y_mover.transform.localPosition = Vector3.zero;
		blackOpenAlpher.GetComponent<UIWidget>().alpha = blackOpenAlphaVal.@from;
		
		foreach(InnerDataValue val in dataValues)
			val.door.ResetToBegin();
	}
	
	private void PlayOnTween(bool _isFadeIn)
	{
		if(_isFadeIn)
		{
			// Camera movement and the first door's setup wait until the black cover fade finishes.
			PlayBlackOpenAlphaOnTween(delegate {
				PlayCameraMoveOnTween(VerifyNextDoor);
				// With doorCount 1 the first door is already final, so it goes straight to
				// InitSetFinalDoor and FinalDoor.
				if(mCount < doorCount - 1) dataValues[mCount].door.InitSet(camera_axis_x_mover,
																			dataValues[mCount].openDoorPercent,
																			dataValues[mCount].openEffectPercent);
				else {
						dataValues[mCount].door.InitSetFinalDoor(camera_axis_x_mover, dataValues[mCount].openEffectPercent);
						FinalDoor();
				}
			});
		}
		else
		{
			OnCloseFinished();
		}
	}
	
	private void PlayBlackOpenAlphaOnTween(Action _callback = null)
	{
		// AddOnFinished appends, so old callbacks are cleared to keep a replay from firing earlier
		// ones.
		if(blackOpenAlpher.onFinished.Count > 0)
			blackOpenAlpher.onFinished.Clear();
		
		EventDelegate.Callback _tempEvent = delegate {
			if(_callback != null) _callback();
		};
		
		blackOpenAlpher.enabled = true;
		blackOpenAlpher.duration = blackOpenAlphaVal.duration;
		blackOpenAlpher.delay = blackOpenAlphaVal.delay;
		blackOpenAlpher.animationCurve = blackOpenAlphaVal.curve;
		blackOpenAlpher.from = blackOpenAlphaVal.from;
		blackOpenAlpher.to = blackOpenAlphaVal.to;
		blackOpenAlpher.ResetToBeginning();
		blackOpenAlpher.AddOnFinished(_tempEvent);
	}
	
	private void PlayCameraMoveOnTween(Action _callback = null)
	{
		PlayCameraAxis_X_MoveOnTween(_callback);
		PlayCameraAxis_Y_MoveOnTween();
	}
	
	private void PlayCameraAxis_Y_MoveOnTween()
	{
		// The last door targets frontPosition; earlier doors target backPosition.
		float z = mCount >= doorCount - 1 ?
		dataValues[mCount].frontPosition.y : 
		dataValues[mCount].backPosition.y;
		
		camera_axis_y_mover.enabled = true;
		camera_axis_y_mover.duration = dataValues[mCount].duration;
		camera_axis_y_mover.delay = dataValues[mCount].delay;
		camera_axis_y_mover.animationCurve = dataValues[mCount].curve_axis_y;
		// The tween starts from the current position, so each leg continues from where the
		// previous one ended.
		camera_axis_y_mover.@from = camera_axis_y_mover.transform.localPosition;
		camera_axis_y_mover.to = new Vector3(camera_axis_y_mover.transform.localPosition.x, z, camera_axis_y_mover.transform.localPosition.z);
		camera_axis_y_mover.ResetToBeginning();
	}
	
	/// <summary>
	/// Only the z tween carries the callback, so it alone advances mCount and the door sequence.
	/// </summary>
	private void PlayCameraAxis_X_MoveOnTween(Action _callback = null)
	{
		if(camera_axis_x_mover.onFinished.Count > 0) camera_axis_x_mover.onFinished.Clear();
		
		EventDelegate.Callback _tempEvent = delegate {
			if(_callback != null) _callback();
		};
		
		float z = mCount >= doorCount - 1 ?
		dataValues[mCount].frontPosition.z : 
		dataValues[mCount].backPosition.z;
		
		camera_axis_x_mover.enabled = true;
		camera_axis_x_mover.duration = dataValues[mCount].duration;
		camera_axis_x_mover.delay = dataValues[mCount].delay;
		camera_axis_x_mover.animationCurve = dataValues[mCount].curve_axis_x;
		camera_axis_x_mover.@from = camera_axis_x_mover.transform.localPosition;
		camera_axis_x_mover.to = new Vector3(camera_axis_x_mover.transform.localPosition.x, camera_axis_x_mover.transform.localPosition.y, z);
		camera_axis_x_mover.ResetToBeginning();
		camera_axis_x_mover.AddOnFinished(_tempEvent);
	}
	
	private void FinalDoor()
	{
		StartCoroutine(CameraDetecting(finalDoorValue.finalPercent, OnStartFinished));
	}
	
	/// <summary>
	/// Checks once per frame; after the frame that reaches _percent it still yields once before
	/// _callback runs.
	/// </summary>
	private IEnumerator CameraDetecting(float _percent, Action _callback)
	{
		bool mFinish = false;
		while(!mFinish)
		{
			if(camera_axis_x_mover.tweenFactor >= _percent)
            {
				mFinish = true;
            }
			yield return null;
		}
		
		_callback();
	}
	
	private void OnStartFinished()
	{
		Debug.Log("Walk Finished factor: " + camera_axis_x_mover.tweenFactor);
		if(onStartFinished != null) onStartFinished();
	}
	
	private void OnCloseFinished()
	{
		// Destroy takes effect at the end of the frame, so onCloseFinished still runs.
		Destroy(gameObject);
		if(onCloseFinished != null) onCloseFinished();
	}
	
	private void VerifyNextDoor()
	{
		StartCoroutine(VerifyingNextDoor());
	}
	
	private IEnumerator VerifyingNextDoor()
	{
		// Advancing waits until the end of the frame, outside the tween's finish callback.
		yield return new WaitForEndOfFrame();
		
		// Example with doorCount 3: finishing door 0 sets up door 1 and closes door 0; finishing
		// door 1 sets up door 2 as final; finishing door 2 makes mCount 3 and nothing more
		// happens.
		if(++mCount < doorCount)
		{
			PlayCameraMoveOnTween(VerifyNextDoor);
			if(mCount < doorCount - 1) 
			{
				dataValues[mCount].door.InitSet(camera_axis_x_mover,
																			dataValues[mCount].openDoorPercent,
																			dataValues[mCount].openEffectPercent);
				dataValues[mCount-1].door.CloseEffect();
				dataValues[mCount-1].door.CloseDoor();
			}
			else
			{
						dataValues[mCount].door.InitSetFinalDoor(camera_axis_x_mover, dataValues[mCount].openEffectPercent);
						dataValues[mCount-1].door.CloseEffect();
						dataValues[mCount-1].door.CloseDoor();
						FinalDoor();
			}
		}
    }
}
