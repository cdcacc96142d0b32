/*
 * Game-context state that keeps EnemyController's playerUnActiveSkill flag raised until the player
 * takes damage. Execute stores this object under its key and raises the flag, and the
 * Player_TakeDamage handler lowers the flag and removes the key. After a restore, Deserialized
 * registers both events, and GameStart raises the flag again once.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[SerializeAll]
public class ShockAndUnActiveSkillState : CharacterAction, IEventListener,IDeserialized {
	
	private string stateKey;
	
	protected ShockAndUnActiveSkillState()
	{
	}
	public ShockAndUnActiveSkillState(string stateKey)
	{
		this.stateKey = stateKey;

		// Listening starts at construction, before Execute; damage taken while the flag is down
		// changes nothing.
		EventManager.instance.AddListener(this, Events.Player_TakeDamage);
	}

	public virtual void Execute(Vector3 combinedPosition)
	{
		// An existing key means the state is already active, so a repeated cast neither raises the
		// flag again nor replaces the stored object.
		if (!Singleton<DataInitializer>.Instance.GameContext.ContainsKey(stateKey)) 
		{
			EnemyController.Instance.playerUnActiveSkill = true;
			Singleton<DataInitializer>.Instance.GameContext.SetValue(stateKey, this);
		}
	}

	public virtual bool HandleEvent(IEvent evt)
	{
		// Enum.Parse throws for a name not defined in Events.
		Events evtName = (Events)Enum.Parse(typeof(Events), evt.GetName());
		switch (evtName) {
		case Events.GameStart:
			EnemyController.Instance.playerUnActiveSkill =true;
			EventManager.instance.DetachListener(this, Events.GameStart);
			break;
		// The listener stays registered, so later damage is ignored while the flag is down.
		case Events.Player_TakeDamage:
			if(EnemyController.Instance.playerUnActiveSkill){
				EnemyController.Instance.playerUnActiveSkill = false;
				Singleton<DataInitializer>.Instance.GameContext.Remove(stateKey);
			}
			break;
		}
		return false;
	}
	
	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.GameStart);
		EventManager.instance.AddListener(this, Events.Player_TakeDamage);
	}
}
