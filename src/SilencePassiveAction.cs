/*
 * Timed passive shown by the horn effect. Execute starts it by showing the effect, queuing
 * SilencePassiveSkillActive and setting isSkillActive, then submits the action to the
 * delayed-action controller. The controller's call to Execute(GameContext) after duration queues
 * the inactive event and hides the effect. The effect object is not serialized, so after a restore
 * Data_Initialized recreates it if the saved flag shows the passive was active.
 */
using System;
using UnityEngine;

[SerializeAll]
public class SilencePassiveAction : CharacterAction, DelayedAction, SkillCharacterAction, IEventListener, IDeserialized
{
	#region Field

	private readonly float duration;
	private bool isSkillActive;

	[DoNotSerialize]
	private CharacterSkill skill;
	[DoNotSerialize]
	private GameObject effect;

	#endregion
	#region Constructor

	protected SilencePassiveAction()
	{
	}

	public SilencePassiveAction(float duration, CharacterSkill skill)
	{
		this.duration = duration;
		this.skill = skill;
	}

	#endregion
	#region Property

	public CharacterSkill Skill
	{
		get
		{
			return skill;
		}
	}

	#endregion
	#region Overridden Method

	public override int GetHashCode()
	{
		// Equality and hashing use duration only, so two instances with the same duration compare
		// equal.
		return Hash.HashValue(Hash.HashObject(17,GetType()), duration);
	}

	public override bool Equals(object obj)
	{
		if(this == obj)
		{
			return true;
		}
		if(obj != null && obj is SilencePassiveAction)
		{
			var action = (SilencePassiveAction)obj;
			return action.duration == duration;
		}

		return false;
	}

	#endregion

	#region Method

	#region Execution

	public void Execute (Vector3 combinedPosition)
	{
		// Start-up runs only when the controller reports this action absent; the submission below
		// happens either way.
		if (!Singleton<DelayedActionController>.Instance.Contains(this))
		{
			// The effect is created once per instance and reactivated on later casts.
			if(effect == null){
				effect = SilencePassive.CreateEffect();
			}else{
				effect.SetActive(true);
			}
			EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.SilencePassiveSkillActive, null));
			isSkillActive = true;
		}
		Singleton<DelayedActionController>.Instance.SubmitAction(this);
	}

	public void Execute (GameContext gameContext)
	{
		EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.SilencePassiveSkillInActive, null));
		effect.SetActive(false);
		isSkillActive = false;
	}

	public float Delay
	{
		get
		{
			return duration;
		}
	}

	#endregion

	public bool HandleEvent(IEvent evt)
	{
		Events evtName = EnumHelper.Parse<Events>(evt.GetName());
		switch (evtName) {
		case Events.Data_Initialized:
			// isSkillActive is saved, so only a passive that was active when saved gets its effect
			// back.
			if(isSkillActive){
				effect = SilencePassive.CreateEffect();
				
			}
			// Detached so the recreation runs once per restore.
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			break;
		}
		return false;
	}

	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.Data_Initialized);
	}
	#endregion
}
