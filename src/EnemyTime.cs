/*
 * Slides an enemy countdown label between leftPosition and rightPosition by the controller's
 * cooldown fraction and shows the cooldown rounded up. Update runs only between GameStart and
 * Enemy_Death and needs EnemyController_Initialized first. Enemy_Death_Animation_Finished clears
 * the label and parks it at rightPosition. Changes in the shown count trigger alert particles, a
 * revert effect and a label pop.
 */
using System;
using UnityEngine;

public class EnemyTime : BaseMonoBehaviour, IEventListener {
	//Effect when enemy time is running low.
    public GameObject alert_timer;

    public GameObject timeRevertPrefab;

	public UILabel enemyTimeLabel;

	private EnemyController enemyController;
	private bool gameStarted;

	public float leftPosition;
	public float rightPosition;

	private Transform cachedTransform;

	public float smoothTime;
	public int timeLabelAnimationStartAt;
	public float timeLabelAnimationDuration;
	public float timeLabelMaxSize;

	/// <summary>
	/// -1 matches no count, so the first Update always writes the label.
	/// </summary>
	private int lastCooldown = -1;

	#region IEventListener implementation

	public bool HandleEvent(IEvent evt) {
		switch ((Events)Enum.Parse(typeof(Events), evt.GetName())) {
			case Events.EnemyController_Initialized:
				enemyController = evt.GetData() as EnemyController;
				var position = Mathf.Lerp(leftPosition, rightPosition, enemyController.CoolDownPercent);
				// Positions at or below zero leave the label where it is.
				if (position > 0) {
					SetEnemyTimeLabelPosition(position);
				}
				break;
			case Events.Enemy_Appear_Animation_Finished:
				// The cast truncates, e.g. 4.5 shows 4, while Update rounds up.
				enemyTimeLabel.text = ((int)Singleton<DataInitializer>.Instance.GameContext.EnemyData.Cooldown).ToString();
				break;
			case Events.Enemy_Death:
				gameStarted = false;
				break;
			case Events.GameStart:
				gameStarted = true;
				break;
			case Events.Enemy_Death_Animation_Finished:
				enemyTimeLabel.text = null;
				cachedTransform.localPosition = new Vector3(rightPosition, cachedTransform.localPosition.y);
				break;
		}

		return false;
	}

	#endregion

	private void Awake() {
		cachedTransform = transform;

		EventManager.instance.AddListener(this, Events.EnemyController_Initialized);
		EventManager.instance.AddListener(this, Events.GameStart);
		EventManager.instance.AddListener(this, Events.Enemy_Death);
		EventManager.instance.AddListener(this, Events.Enemy_Death_Animation_Finished);
		EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
    }

	private void Update() {
		if (gameStarted && enemyController != null) {
			var position = Mathf.Lerp(leftPosition, rightPosition, enemyController.CoolDownPercent);
			float velocity = 0;
			// velocity restarts at 0 each frame, so no momentum carries over; each frame covers
			// part of the gap based on smoothTime and TimeManager.deltaTime.
			var smoothedPosition = Mathf.SmoothDamp(cachedTransform.localPosition.x, position, ref velocity, smoothTime, Mathf.Infinity, TimeManager.deltaTime);
			SetEnemyTimeLabelPosition(smoothedPosition);

			// E.g. a cooldown of 2.3 counts as 3.
			var count = Mathf.CeilToInt(enemyController.CoolDown);
			if (count != lastCooldown) {
				// lastCooldown still holds the previous count, so the alert plays as the count
				// leaves 4, 3 or 2, and the revert effect spawns when it changes away from 0.
				if (lastCooldown == 4)
				{
					alert_timer.particleSystem.Play();
				}else if (lastCooldown == 3)
				{
					alert_timer.particleSystem.Play();
				}else if (lastCooldown == 2)
				{
					alert_timer.particleSystem.Play();
				}

				if (lastCooldown == 0)
                {
                    ObjectPool.instance.GetObjectForType(timeRevertPrefab.name, false);
				}
                enemyTimeLabel.text = count.ToString();
                lastCooldown = count;
				// At or below timeLabelAnimationStartAt, each new count pops the label from
				// timeLabelMaxSize back to normal scale over timeLabelAnimationDuration.
				if (count <= timeLabelAnimationStartAt) {
					var tweenScale = TweenScale.Begin(enemyTimeLabel.cachedGameObject, timeLabelAnimationDuration, Vector3.one);
					tweenScale.from = Vector3.one * timeLabelMaxSize;
				}
			}
		}
	}

	private void SetEnemyTimeLabelPosition(float position) {
		var v3 = cachedTransform.localPosition;
		v3.x = position;
		cachedTransform.localPosition = v3;
	}

}
