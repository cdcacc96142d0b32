/*
 * Heals the player a fixed amount every perSeconds while its duration runs down, as a coroutine;
 * one action per state key is live, and a new one stops the old. Enemy_Death pauses the countdown
 * and GameStart resumes it, and after a load the next GameStart restarts the coroutine once.
 */
using System;
using System.Collections;
using UnityEngine;

[SerializeAll]
internal class AutoRecAction : IDeserialized, CharacterAction, IEventListener
{
	private string stateKey;
	private int heal;
	private float duration;
	private float lastDuration;
	private float perSeconds;
	private bool stop;
	private bool isDeserialized;

	internal AutoRecAction (string stateKey, int heal, float duration, float perSeconds)
	{
		this.stateKey = stateKey;
		this.heal = heal;
		this.duration = duration;
		this.perSeconds = perSeconds;
		this.isDeserialized = false;
		// Infinity makes the first tick heal at once; with duration 10 and perSeconds 2, heals
		// come at remaining 10, about 8, about 6 and so on.
		this.lastDuration = Mathf.Infinity;
	}

	protected AutoRecAction () {}

	#region IDeserialized implementation

	public void Deserialized ()
	{
		this.isDeserialized = true;
		EventManager.instance.AddListener(this, Events.GameStart);
		EventManager.instance.AddListener(this, Events.Enemy_Death);
	}

	#endregion

	#region EventHandler implementation

	public bool HandleEvent (IEvent evt)
	{
		Events gameEvt = EnumHelper.Parse<Events>(evt.GetName());

		switch (gameEvt) {
			case Events.GameStart:
				this.stop = false;
				if (this.isDeserialized)
				{
					this.Execute(Vector3.zero);
					this.isDeserialized = false;
				}
				break;

			case Events.Enemy_Death:
				this.stop = true;
				break;

			default:
				break;
		}
		return false;
	}

	#endregion

	#region CharacterAction implementation

	public void Execute (Vector3 combinedPosition)
	{
		GameContext gameCtx = Singleton<DataInitializer>.Instance.GameContext;
		if (gameCtx.ContainsKey(stateKey))
		{
			var preAction = gameCtx.GetValue<AutoRecAction>(stateKey);
			if (this != preAction)
			{
				// Stop zeroes the older action's duration, so its coroutine loop ends on its next
				// pass.
				preAction.Stop();
			}
		}

		gameCtx.SetValue(stateKey, this);
		Singleton<DefaultCharacterActionFactory>.Instance.StartCoroutine(this.AutoRec());
	}

	private IEnumerator AutoRec()
	{
		PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
		while (this.duration > 0)
		{
			// While stopped, the loop still yields each frame but neither heals nor counts down,
			// so paused time does not use up the duration.
			if (!this.stop)
			{
				if (!playerData.IsDeath && this.lastDuration - this.duration >= this.perSeconds)
				{
					playerData.Cure(this.heal, false);
					this.lastDuration = this.duration;
				}
				
				this.duration -= TimeManager.deltaTime;
			}
			
			yield return null;
		}
	}

	internal void Stop () {
		this.stop = true;
		this.duration = 0;
	}

	#endregion
}
