/*
 * Heals floor(percent × MaxHp) every perSeconds for as long as a stage runs, restarting its
 * coroutine on each GameStart and ending it on Enemy_Death.
 */
using System;
using System.Collections;
using UnityEngine;

[SerializeAll]
internal class AutoRecBuffAction : IDeserialized, IEventListener
{
	private float lastDuration;
	private float perSeconds;
	private float percent;
	private bool stop;
	[DoNotSerialize]
	private IEnumerator autoRec;

	internal AutoRecBuffAction (float percent, float perSeconds)
	{
		this.percent =percent;
		this.perSeconds = perSeconds;
		// Starting at zero delays the first heal by a full perSeconds; the counter is not reset on
		// GameStart, so time left over from a previous stage carries over.
		this.lastDuration = 0.0f;
	}

	protected AutoRecBuffAction () {}

	#region EventHandler implementation

	public bool HandleEvent (IEvent evt)
	{
		Events gameEvt = EnumHelper.Parse<Events>(evt.GetName());

		switch (gameEvt) {
		case Events.GameStart:
			this.stop = false;
			// Stopping the previous coroutine first keeps two loops from healing at once.
			if (this.autoRec != null)
				Singleton<DataInitializer>.Instance.StopCoroutine(this.autoRec);
			this.autoRec = this.AutoRec();
			Singleton<DataInitializer>.Instance.StartCoroutine(this.autoRec);
			break;
			
		case Events.Enemy_Death:
			this.stop = true;
			break;
			
		default:
			break;
		}
		return false;
	}
	private IEnumerator AutoRec()
	{
		PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
		// Worked out once per start, so a MaxHp change mid-stage does not alter it; e.g. 0.05 of
		// 1000 gives 50.
		int heal  = Mathf.FloorToInt(this.percent * playerData.MaxHp);
		
		Debug.Log("Active AutoRec Buff Heal Floor :" + heal + " ,Ceil :" + Mathf.CeilToInt(this.percent * playerData.MaxHp));
		while(!stop)
		{
			if(this.lastDuration >= this.perSeconds)
			{
				playerData.Cure(heal, false);
				this.lastDuration = 0.0f;
			}
			this.lastDuration += TimeManager.deltaTime;
			yield return null;
		}
	}
	#endregion

	#region IDeserialized implementation

	public void Deserialized ()
	{
		EventManager.instance.AddListener(this, Events.GameStart);
		EventManager.instance.AddListener(this, Events.Enemy_Death);
	}

	#endregion
}
