/*
 * Lengthens skill durations for the player. On Data_Initialized it caches the shared trigger
 * effect and adds DurationAction to the player's duration filters. When a skill activation
 * animation finishes, it plays the effect if that skill is a DurationSkill.
 */
using UnityEngine;

[SerializeAll]
class SkillDurationAction : IDeserialized, IEventListener
{

	private float percent;

	[DoNotSerialize]
	private TriggerEffectController triggerFX;

	protected SkillDurationAction()
	{
	}

	internal SkillDurationAction(float _percent)
	{
		this.percent = _percent;
	}

	public bool HandleEvent (IEvent evt)
	{

		Events eventName = evt.GetName().Parse<Events>();
		switch(eventName)
		{
			case Events.Data_Initialized:
			{
				// triggerFX is not serialized, so a restored instance gets it back here once it
				// has re-subscribed in Deserialized.
				triggerFX = TriggerEffectController.Instance.Set(DataInitializer.Instance.GameContext.PlayerData.PhantomKey.Details);
				Debug.Log("add filter duration skill buff");
				DataInitializer.Instance.GameContext.PlayerData.DurationFilters += DurationAction;
				break;
			}
			case Events.Skill_Activated_Animation_Finished:
			{
				// The event data must be a CharacterSkill, since the cast throws otherwise.
				CharacterSkill skill = (CharacterSkill) evt.GetData();
				if(skill is DurationSkill) {
					triggerFX.Play();
				}
				break;
			}
		}
		return false;
	}

	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.Skill_Activated_Animation_Finished);
	}

	private void DurationAction(ref float duration){
		Debug.Log("DurationAction by Duration :" + duration + " percent :" + percent);
		// duration 10 with percent 0.2 becomes 10 + 2 = 12.
		duration = duration + duration * percent;
		Debug.Log("DurationAction result Duration :" + duration);
	}
}
