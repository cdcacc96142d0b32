/*
 * Groups character actions into one that executes each in turn at the same combined position;
 * Create builds it from a params array, and unlike the skill composite it carries no skill.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompositeSeperateHitAction : CharacterAction {
	private ICollection<CharacterAction> actions;

	public CompositeSeperateHitAction(ICollection<CharacterAction> actions) {
		this.actions = actions;
	}

	public void Execute(Vector3 combinedPosition) {
		foreach (CharacterAction action in actions) {
			action.Execute(combinedPosition);
		}
	}
	public static CompositeSeperateHitAction Create(params CharacterAction[] actions) {
		return new CompositeSeperateHitAction(actions);
	}
}
