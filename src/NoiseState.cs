/*
 * Shared state of the Noise skill. It tracks the rubbish stones it placed and undoes them on enemy
 * death, on a debuff clear, or when a cast reaches its first usable frame. The sprite and the
 * behaviours are not serialized, so after a load Data_Initialized reloads the sprite and rebuilds
 * the behaviours from the saved stones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[SerializeAll]
internal class NoiseState : IDeserialized, IEventListener {
	[DoNotSerialize]
	internal Sprite Noise_Junk_Sprite;
	/// <summary>
	/// Set on enemy death and read by the running Noise coroutine so it stops placing stones.
	/// </summary>
	internal bool enemyDeath;
	internal List<Stone> rubbishStones = new List<Stone>();
	[DoNotSerialize]
	internal List<StoneBehaviour> rubbishStoneBehaviors = new List<StoneBehaviour>();
	
	/// <summary>
	/// Plays an explosion at each stone and restores its unmasked sprite. It then hands the whole
	/// list to GameData.ClearRubbish before emptying both lists.
	/// </summary>
	internal void ClearAllRubbish() {
		// Assumes each stone has a matching behaviour at the same index; a stone with no behaviour
		// holds null at its index.
		for(int i = 0; i < rubbishStones.Count; i++) {
			Noise.CreateExplodeEffect(GameController.Instance.GetPosition3d(rubbishStones[i].RowIndex, rubbishStones[i].ColumnIndex));
			if(i < rubbishStoneBehaviors.Count && rubbishStoneBehaviors[i] != null)
				rubbishStoneBehaviors[i].Sprite = Singleton<StoneBehaviourFactory>.Instance.UnMaskedSprite(rubbishStones[i].Type, rubbishStones[i].Level);
		}
		Singleton<DataInitializer>.Instance.GameContext.GameData.ClearRubbish(rubbishStones);
		rubbishStones.Clear();
		rubbishStoneBehaviors.Clear();
	}
	
	public void Deserialized() {
		EventManager.instance.AddListener(this, Events.Enemy_Death);
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		
		//debuff
		EventManager.instance.AddListener(this, Events.ClearAllDebuff);
	}
	
	public bool HandleEvent (IEvent evt) {
		var evtEnum = EnumHelper.Parse<Events>(evt.GetName());
		GameController gameController = null;
		switch(evtEnum) {
            case Events.Data_Initialized:
				gameController = GameController.Instance;
				Noise_Junk_Sprite = Resources.LoadAll<Sprite>(Noise.RESOURCE_SPRITE_PATH)[0];
				// A null is added for any stone without a behaviour, so indices stay aligned with
				// rubbishStones.
				for(int i = 0; i < rubbishStones.Count; i++) {
					StoneBehaviour stoneBeh;
					if(gameController.TryGetStone(rubbishStones[i].RowIndex, rubbishStones[i].ColumnIndex, out stoneBeh)) {
						stoneBeh.Sprite = Noise_Junk_Sprite;
						rubbishStoneBehaviors.Add(stoneBeh);
					} else {
						rubbishStoneBehaviors.Add(null);
					}
				}
				break;
			case Events.Enemy_Death:
				enemyDeath = true;
				ClearAllRubbish();
				// After death the state detaches these listeners and leaves the game context.
				EventManager.instance.DetachListener(this, Events.Enemy_Death);
				EventManager.instance.DetachListener(this, Events.ClearAllDebuff);
				Singleton<DataInitializer>.Instance.GameContext.Remove(Noise.STATE_KEY);
				break;
			case Events.ClearAllDebuff:
				ClearAllRubbish();
				break;
		}
		return false;
	}	
}
