/*
 * Heals the player by a fixed amount, first showing a heal label at the combined position, then
 * applying the cure to the player data.
 */
using UnityEngine;

public class CureCharacterAction : CharacterAction {

	private int cure;

	public CureCharacterAction (int cure) {
		this.cure = cure;
	}

	public void Execute(Vector3 combinedPosition) {
		Singleton<AnimationLabelPool>.Instance.CreateHealLabel (cure, combinedPosition);
		Singleton<DataInitializer>.Instance.GameContext.PlayerData.Cure (cure, true);
	}
}
