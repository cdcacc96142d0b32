/*
 * A skill action made of other character actions, each run in the collection's order at the same
 * combined position. Create wraps a params array so actions can be listed inline; the skill is
 * only kept to be read back through Skill.
 */
using UnityEngine;
using System.Collections.Generic;

public class CompositeCharacterAction : CharacterAction, SkillCharacterAction {

	private ICollection<CharacterAction> actions;
	private CharacterSkill skill;

	public CompositeCharacterAction(CharacterSkill skill, ICollection<CharacterAction> actions) {
		this.actions = actions;
		this.skill = skill;
	}

	public CharacterSkill Skill {
		get {
			return skill;
		}
	}

	public void Execute(Vector3 combinedPosition) {
		foreach (CharacterAction action in actions) {
			action.Execute(combinedPosition);
		}
	}

	public static CompositeCharacterAction Create(CharacterSkill skill, params CharacterAction[] actions) {
		return new CompositeCharacterAction(skill, actions);
	}
}
