/*
 * Stackable shield skill. GetAction wraps a DefendUpState, built from the skill name, percent,
 * character and stack cap, in the Shield_Up effect decorator. The stack helpers look up a
 * DefendUpState in GameContext by key and delegate to it, returning -1 or doing nothing when the
 * key is absent. The static factories take prefabs from the object pool, parent them under a root,
 * place them 10 units below the given position and reset their scale.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class DefendUp : BaseCharacterSkill , StackSkill {

    public const string BLOCK_EFFECT_PREFAB = "Block_Activate";
    public const string EFFECT_PREFAB = "Shield_Up";
    public const string STACK_SHIELD = "shield_buff";
    public const string STACK_FEAT_SHIELD = "shield_buff_small";
    public const string STACK_FRAME_LEFT = "Frame_l";
    public const string STACK_FRAME_RIGHT = "Frame_r";
    public const string STACK_FRAME_FEAT_LEFT = "Frame_small_l";
    public const string STACK_FRAME_FEAT_RIGHT = "Frame_small_r";

    /// <summary>
    /// Read from the context key "percent". A missing value is only logged.
    /// </summary>
    private float percent;
    /// <summary>
    /// The stack cap passed to each new DefendUpState. It can be changed through Stack.
    /// </summary>
    private int stack = 2;
	
    public DefendUp(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
        if (!context.TryGet<float>("percent", out percent))
            SkillContext.LogParameterMissing("percent");
    }

    public int Stack {
        get {
            return stack;
        }

        set {
            stack = value;
        }
    }

    /// <summary>
    /// Moves the stack effects of the state under stateKey to match currentStack. CopyCatAction
    /// calls this after adding a copy, and CopyCatState calls it after a stack is destroyed.
    /// </summary>
    public void ResetAllStackEffectPos(string stateKey, int currentStack)
    {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        if (gameContext.ContainsKey(stateKey))
        {
            DefendUpState state = gameContext.GetValue<DefendUpState>(stateKey, null);
            state.ResetAllStackEffectPosition(state, currentStack);
        }
    }

    public int GetCurrentStack(string stateKey)
    {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        if (gameContext.ContainsKey(stateKey))
        {
            return gameContext.GetValue<DefendUpState>(stateKey, null).currentStack;
        }
        // -1 means no state is stored under the key.
        return -1;
    }

    public override SkillCharacterAction GetAction ()
	{
        return new EffectCharacterActionDecorator(new DefendUpState(name, percent, Character.Id, stack, character), EFFECT_PREFAB, this);
	}

    /// <summary>
    /// Takes the block effect from the pool without placing it, and returns nothing.
    /// </summary>
    internal static void CreateBlockDamage()
    {
        ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(BLOCK_EFFECT_PREFAB));
    }

    internal static GameObject CreateFrame(Vector2 pos, GameObject root, int currentStack)
    {
        // A stack count of 1 uses the left frame; any other count uses the right frame.
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(currentStack == 1? STACK_FRAME_LEFT : STACK_FRAME_RIGHT));
        Transform tf = go.transform;
        tf.parent = root.transform;
        tf.localPosition = new Vector2(pos.x, pos.y - 10);
        tf.localScale = Vector3.one;
        return go;
    }

    internal static GameObject CreateFrameFeat(Vector2 pos, GameObject root, int currentStack)
    {
        // The feat variant uses the smaller frame prefabs, with the same left and right choice and
        // the same placement.
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(currentStack == 1 ? STACK_FRAME_FEAT_LEFT : STACK_FRAME_FEAT_RIGHT));
        Transform tf = go.transform;
        tf.parent = root.transform;
        tf.localPosition = new Vector2(pos.x, pos.y - 10);
        tf.localScale = Vector3.one;
        return go;
    }


    internal static GameObject CreateShieldStack(Vector2 pos, GameObject root, int currentStack)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(STACK_SHIELD));
        Transform tf = go.transform;
        tf.parent = root.transform;
        // Each stack moves the icon 52 units right. For pos (100, 50), stack 1 sits at (100, 40)
        // and stack 2 at (152, 40).
        tf.localPosition = new Vector2(pos.x+(currentStack-1)*52, pos.y-10);
        tf.localScale = Vector3.one;
        return go;
    }

    /// <summary>
    /// Same placement as CreateShieldStack, using the smaller shield prefab.
    /// </summary>
    internal static GameObject CreateShieldStackFeat(Vector2 pos, GameObject root, int currentStack)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(STACK_FEAT_SHIELD));
        Transform tf = go.transform;
        tf.parent = root.transform;
        tf.localPosition = new Vector2(pos.x + (currentStack - 1) * 52, pos.y - 10);
        tf.localScale = Vector3.one;
        return go;
    }
}
