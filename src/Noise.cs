/*
 * Active enemy skill that turns up to size random board stones into rubbish, at most one per
 * frame, and shows a junk sprite and effect on each. Execute finds or creates a NoiseState kept in
 * the game context under STATE_KEY, then starts ShowEffectNoise as a coroutine on
 * EventManager.instance. The coroutine records each rubbish stone and its behaviour in that state,
 * which later restores them. It stops early once the state marks the enemy dead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

[SerializeAll]
public class Noise : BaseEnemySkill {
	
	public const string EFFECT_PREFAB = "Noise_junk";
	public const string EXPLODE_EFFECT_PREFAB = "Noise_Explode";
	public const string STATE_KEY = "Noise";
	
	internal static string RESOURCE_SPRITE_PATH = "PhantomKeyEffects/" + "Noise_junk_sprite";
	
	/// <summary>
	/// Number of rubbish stones wanted per cast. It stays 0 if the context lacks it, and then a
	/// cast places nothing.
	/// </summary>
	int size;
	
	[DoNotSerialize]
	NoiseState state;
	
	protected Noise() { }
	public Noise(int id, string name, string description, SkillContext context) : base(id, name, description) {
		if(!context.TryGet("size", out size)) {
			SkillContext.LogParameterMissing("size");
		}
	}
	
	public override string SkillLogo { get { return STATE_KEY; } }
	
	public override void Execute() {
		var gameContext = Singleton<DataInitializer>.Instance.GameContext;
		var gameController = GameController.Instance;
		if(state == null) {
			// A state already in the context is reused, so casts share one rubbish list.
			if(!gameContext.TryGetValue(STATE_KEY, out state)) {
				state = new NoiseState();
				state.Noise_Junk_Sprite = Resources.LoadAll<Sprite>(RESOURCE_SPRITE_PATH)[0];
				gameContext.SetValue(STATE_KEY, state);
				EventManager.instance.AddListener(state, Events.Enemy_Death);
				EventManager.instance.AddListener(state, Events.ClearAllDebuff);
			}
		}
		
		int currentRubbishStones = 0;
		int maxRubbishStones = size;
		
		EventManager.instance.StartCoroutine(ShowEffectNoise(currentRubbishStones, maxRubbishStones, state, gameContext, gameController));
	}
	
	IEnumerator ShowEffectNoise(int currentRubbishStones, int maxRubbishStones, NoiseState state, GameContext gameContext, GameController gameController) {
		var movingRow = gameController.MovingRow;
		var movingColumn = gameController.MovingColumn;
		
		// The argument only sets capacity. The loop adds every row except the one being moved, and
		// the columns are built the same way.
		var posibleRows = new List<int>(gameContext.GameData.Rows);
		for (int i = 0; i < gameContext.GameData.Rows; i++) if(i != movingRow) posibleRows.Add(i);
		
		var posibleColumns = new List<int>(gameContext.GameData.Columns);
		for (int i = 0; i < gameContext.GameData.Columns; i++) if(i != movingColumn) posibleColumns.Add(i);

		var retry = 0;
		// Failed picks are capped at six per wanted stone, e.g. size 3 allows 18 failures.
		var maxRetry = maxRubbishStones * 6;
		var clearStone = true;
		while(currentRubbishStones < maxRubbishStones &&  retry < maxRetry) {
			if(state.enemyDeath) break;
			// In any other controller state the frame passes without counting a retry.
			if(gameController.currentState.Equals(GameController.State.Idle)
			|| gameController.currentState.Equals(GameController.State.Stunning)) {
				// Earlier rubbish is cleared once, on the first usable frame.
				if(clearStone) {
					clearStone = false;
					state.ClearAllRubbish();
				}
				var row = posibleRows[UnityEngine.Random.Range(0, posibleRows.Count)];
				var column = posibleColumns[UnityEngine.Random.Range(0, posibleColumns.Count)];
				StoneBehaviour stoneBeh;
				if(!gameController.TryGetStone(row, column, out stoneBeh)) {
					retry++;
				}
				else {
					Stone rubbish;
					// The stone and its behaviour are appended together so their indices match.
					if(!stoneBeh.IsFilling && gameContext.GameData.TryCreateRubbish(row, column, out rubbish, true)) {
						state.rubbishStones.Add(rubbish);
						CreateEffect(GameController.Instance.GetPosition(row, column));
						stoneBeh.Sprite = state.Noise_Junk_Sprite;
						state.rubbishStoneBehaviors.Add(stoneBeh);
						currentRubbishStones++;
					}
					else {
						retry++;
					}
				}
			}
			yield return null;
		}
		if(state.enemyDeath) {
			state.ClearAllRubbish();
		}
	}
	internal static void CreateEffect(Vector2 pos) {
		// Offsets the effect from the stone position, e.g. (100, 200) becomes (125.5, 220.75).
		var prefab = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));	
        prefab.transform.localPosition = new Vector2(pos.x + 25.5f, pos.y + 20.75f);		
	}
	
	internal static void CreateExplodeEffect(Vector3 pos) {
		var prefab = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EXPLODE_EFFECT_PREFAB));	
        prefab.transform.localPosition = pos;		
	}
}
