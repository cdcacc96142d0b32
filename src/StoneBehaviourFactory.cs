/*
 * Turns a stone type and level into a pooled StoneBehaviour, using the matching sprite from the
 * inspector-assigned arrays with the level's enum value as the index. For the four instrument
 * types at the third level, it may also fetch two pooled effect objects. That happens when the
 * game data holds a stone at the given row and column: both effects are locked to that stone and
 * attached to the behaviour. UnMaskedSprite repeats the sprite lookup without creating anything,
 * while SpriteMaskedStone reads a separate array by index.
 */
using UnityEngine;

public class StoneBehaviourFactory : Singleton<StoneBehaviourFactory> {

    /// <summary>
    /// Pool keys for the third-level effect objects, one per instrument type; each must name an
    /// object type the ObjectPool can supply.
    /// </summary>
    private const string ToneWind = "ToneLv3_Fx_Blue";
    private const string TonePercussion = "ToneLv3_Fx_Green";
    private const string ToneString = "ToneLv3_Fx_Red";
    private const string ToneKeyboard = "ToneLv3_Fx_Violet";

    /// <summary>
    /// Pool keys for the matching center effect objects, paired with the keys above by instrument
    /// type.
    /// </summary>
    private const string CenterWind = "B3_Center";
    private const string CenterPercussion = "G3_Center";
    private const string CenterString = "R3_Center";
    private const string CenterKeyboard = "V3_Center";
	public GameObject stonePrefab;
	public Sprite[] keyboards;
	public Sprite[] strings;
	public Sprite[] percussions;
	public Sprite[] winds;

    public Sprite[] recovers;
    public Sprite[] pumppys;

    /// <summary>
    /// Row and column only serve to find the model stone for third-level effects; position and
    /// scale apply to the pooled stone object.
    /// </summary>
    public StoneBehaviour Get(StoneType type, StoneLevel level, Vector3 position, Vector3 scale, int row, int column) {
		Sprite sprite = null;
        GameObject stoneEffect = null;
        GameObject stoneEffectCenter = null;
		switch (type) {
		case StoneType.Keyboard:
			sprite = FindSprite(type, level, keyboards);
                Stone keyboardStone;
                // Effects are fetched only at the third level and only when the game data has a
                // stone at that cell. Both pooled prefabs must carry a ToneLv3FollowStone
                // component.
                if (level == StoneLevel.Third
                    && Singleton<DataInitializer>.instance.GameContext.GameData.TryGetStoneAt(row, column, out keyboardStone))
                {
                    stoneEffect = ObjectPool.instance.GetObjectForType(ToneKeyboard, false);
                    stoneEffect.GetComponent<ToneLv3FollowStone>().LockedStone = keyboardStone;
                    stoneEffectCenter = ObjectPool.instance.GetObjectForType(CenterKeyboard, false);
                    stoneEffectCenter.GetComponent<ToneLv3FollowStone>().LockedStone = keyboardStone;
                }
			break;
		case StoneType.Percussion:
			sprite = FindSprite(type, level, percussions);
                Stone percussionStone;
                if (level == StoneLevel.Third
                    && Singleton<DataInitializer>.instance.GameContext.GameData.TryGetStoneAt(row, column, out percussionStone))
                {
                    stoneEffect = ObjectPool.instance.GetObjectForType(TonePercussion, false);
                    stoneEffect.GetComponent<ToneLv3FollowStone>().LockedStone = percussionStone;
                    stoneEffectCenter = ObjectPool.instance.GetObjectForType(CenterPercussion, false);
                    stoneEffectCenter.GetComponent<ToneLv3FollowStone>().LockedStone = percussionStone;
                }
			break;
		case StoneType.String:
			sprite = FindSprite(type, level, strings);
                Stone stringStone;
                if (level == StoneLevel.Third
                    && Singleton<DataInitializer>.instance.GameContext.GameData.TryGetStoneAt(row, column, out stringStone))
                {
                    stoneEffect = ObjectPool.instance.GetObjectForType(ToneString, false);
                    stoneEffect.GetComponent<ToneLv3FollowStone>().LockedStone = stringStone;
                    stoneEffectCenter = ObjectPool.instance.GetObjectForType(CenterString, false);
                    stoneEffectCenter.GetComponent<ToneLv3FollowStone>().LockedStone = stringStone;
                }
			break;
		case StoneType.Wind:
			sprite = FindSprite(type, level, winds);
                Stone windStone;
                if (level == StoneLevel.Third
                    && Singleton<DataInitializer>.instance.GameContext.GameData.TryGetStoneAt(row, column, out windStone))
                {
                    stoneEffect = ObjectPool.instance.GetObjectForType(ToneWind, false);
                    stoneEffect.GetComponent<ToneLv3FollowStone>().LockedStone = windStone;
                    stoneEffectCenter = ObjectPool.instance.GetObjectForType(CenterWind, false);
                    stoneEffectCenter.GetComponent<ToneLv3FollowStone>().LockedStone = windStone;
                }
			break;
		case StoneType.Recover:
			// Recover stones get a sprite but never an effect, whatever their level.
			sprite = FindSprite(type, level, recovers);
			break;
		default:
			// An unknown type still yields a stone, with a null sprite and no effect.
			Debug.LogError("unknown Stone Type: " + type);
			break;
		}
        // Stone objects are pooled under the prefab's name and placed at the given position.
        GameObject stoneGo = ObjectPool.instance.GetObjectForType(stonePrefab.name, false, position);
		StoneBehaviour stone = Singleton<ComponentCache>.Instance.GetComponentAndCache<StoneBehaviour>(stoneGo);
		stone.Sprite = sprite;
		stone.Type = type;
        stone.Level = level;
		stone.cachedTransfrom.localScale = scale;
        // The effects are assigned only when both were fetched; otherwise Effect and EffectCenter
        // are not set here.
        if (stoneEffect != null)
        {
            stone.Effect = stoneEffect;
            stone.EffectCenter = stoneEffectCenter;
        }
		return stone;
	}

	private Sprite FindSprite(StoneType type, StoneLevel level, Sprite[] sprites) {
		// The level's enum value indexes the array directly. A level whose value is 2 reads
		// sprites[2], which needs at least three entries; a shorter array logs an error and
		// returns null.
		int levelIndex = (int)level;
		if (levelIndex < sprites.Length) {
			return sprites[levelIndex];
		}
		else {
			Debug.LogError(string.Format("Do not have {0} sprite for level {1}", type, level));
			return null;
		}
	}

    /// <summary>
    /// Same type-to-array mapping as Get, but with no pooling, positioning or effects.
    /// </summary>
    public Sprite UnMaskedSprite(StoneType type, StoneLevel level) {
        Sprite sprite = null;
        switch (type)
        {
            case StoneType.Keyboard:
                sprite = FindSprite(type, level, keyboards);
                break;
            case StoneType.Percussion:
                sprite = FindSprite(type, level, percussions);
                break;
            case StoneType.String:
                sprite = FindSprite(type, level, strings);
                break;
            case StoneType.Wind:
                sprite = FindSprite(type, level, winds);
                break;
            case StoneType.Recover:
                sprite = FindSprite(type, level, recovers);
                break;
            default:
                Debug.LogError("unknown Stone Type: " + type);
                break;
        }
        return sprite;
    }

    /// <summary>
    /// Not bounds-checked: an index outside pumppys makes the array access throw.
    /// </summary>
    public Sprite SpriteMaskedStone(int index = 0) {
        return pumppys[index];
    }
}
