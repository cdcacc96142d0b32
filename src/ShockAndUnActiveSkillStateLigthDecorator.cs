/*
 * Adds skill lights to the blocking state. The character's light plays with no end when the state
 * starts or is restored at GameStart, and it stops when damage lowers the flag. The Character
 * object is not serialized, so its id is kept to find the character again in PlayerData at
 * GameStart.
 */
using UnityEngine;
using System;

[SerializeAll]
internal class ShockAndUnActiveSkillStateLigthDecorator : ShockAndUnActiveSkillState {
	[DoNotSerialize]
	private Character character;
	
	private int characterId;
	protected ShockAndUnActiveSkillStateLigthDecorator()
	{
	}
	
	internal ShockAndUnActiveSkillStateLigthDecorator(string stateKey, Character character) : base(stateKey)
	{
		this.character = character;
		this.characterId = character.Id;
	}
	
	public override void Execute(Vector3 combinedPosition)
	{
		base.Execute(combinedPosition);
		Singleton<SkillLights>.Instance.Play(character, Mathf.Infinity);
	}
	
	public override bool HandleEvent(IEvent evt)
	{
		// The base runs first, so the flag checked below already reflects this damage.
		base.HandleEvent(evt);
		Events evtName = (Events)Enum.Parse(typeof(Events), evt.GetName());
		switch (evtName) {
		case Events.GameStart:
			// If no character matches, the field keeps its current value, which is null after a
			// restore.
			foreach (var item in Singleton<DataInitializer>.Instance.GameContext.PlayerData) {
				if(item.Id == characterId){
					character = item;
					break;
				}
			}
			Singleton<SkillLights>.Instance.Play(character, Mathf.Infinity);
			break;
		case Events.Player_TakeDamage:
			if(!EnemyController.Instance.playerUnActiveSkill){
				Singleton<SkillLights>.Instance.Stop(character);
			}
			break;
		}
		return false;
	}
}
