/*
 * Provides a stackable skill that lengthens durations by a fixed number of seconds. Each
 * activation creates a DurationPlusInSecondAction. The first one for a character stores itself in
 * the GameContext under the skill name plus the character id and registers a duration filter;
 * later ones raise the stored instance's currentStack up to the cap, which defaults to 2. Each
 * filter run adds the seconds to a duration and spends one stack, and at zero the stored entry and
 * the filter are removed. Every stack is drawn as a clock icon with a frame under the top UI root,
 * with smaller variants for the featuring character. After a load, GameStart rebuilds the unsaved
 * fields and icons.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Ixrovel.SymphonicPuzzle
{
    public class DurationPlusInSecond : BaseCharacterSkill, StackSkill
    {
        public const string EFFECT_PREFAB = "Double_Duration";
        public const string STACK_CLOCK = "Clock_buff";
        public const string STACK_FEAT_CLOCK = "Clock_buff_small";
        public const string STACK_FRAME_LEFT = "Frame_l";
        public const string STACK_FRAME_RIGHT = "Frame_r";
        public const string STACK_FRAME_FEAT_LEFT = "Frame_small_l";
        public const string STACK_FRAME_FEAT_RIGHT = "Frame_small_r";
        private float second;
        /// <summary>
        /// Upper bound on held stacks; defaults to 2 and can be changed through Stack.
        /// </summary>
        private int stack = 2;

        public DurationPlusInSecond(int id, string name, string description, SkillContext context) : base(id, name, description)
        {
            // A missing value is logged and second stays 0, so each filter pass still spends a
            // stack without adding time.
            if (!context.TryGet<float>("second", out this.second))
            {
                SkillContext.LogParameterMissing("second");
            }
        }

        public int Stack
        {
            set { this.stack = value; }
            get { return this.stack; }
        }

        /// <summary>
        /// Forwards to the stored action's repositioning when an entry exists for the key, and does
        /// nothing otherwise.
        /// </summary>
        public void ResetAllStackEffectPos(string stateKey, int currentStack)
        {
            var gameContext = Singleton<DataInitializer>.Instance.GameContext;
            if (gameContext.ContainsKey(stateKey))
            {
                var dpAction = gameContext.GetValue<DurationPlusInSecondAction>(stateKey, default(DurationPlusInSecondAction));
                dpAction.ResetAllStackEffectPosition(dpAction, currentStack);
            }
        }

        /// <summary>
        /// Returns the stored action's stack count, or -1 when no entry exists for the key.
        /// </summary>
        public int GetCurrentStack(string stateKey)
        {
            var gameContext = Singleton<DataInitializer>.Instance.GameContext;
            if (gameContext.ContainsKey(stateKey))
            {
                return gameContext.GetValue<DurationPlusInSecondAction>(stateKey, default(DurationPlusInSecondAction)).currentStack;
            }
            else return -1;
        }

        public override SkillCharacterAction GetAction()
        {
            // The skill name is passed as the key prefix, and the action appends the character id
            // to it.
            return new EffectCharacterActionDecorator(
                new DurationPlusInSecondAction(
                    this.Character, 
                    this.second,
                    this.Stack,
                    name
                ), 
                EFFECT_PREFAB, 
                this
            );
        }

        /// <summary>
        /// Stack 1 gets the left frame and any other index gets the right one. Both sit 10 units
        /// below the panel position with no sideways offset.
        /// </summary>
        internal static GameObject CreateFrame(Vector2 pos, GameObject root, int currentStack)
        {
            var effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(currentStack == 1 ? STACK_FRAME_LEFT : STACK_FRAME_RIGHT));
            var trans = effect.transform;
            trans.parent = root.transform;
            trans.localPosition = new Vector2(pos.x, pos.y - 10f);
            trans.localScale = Vector3.one;
            return effect;
        }

        internal static GameObject CreateFrameFeat(Vector2 pos, GameObject root, int currentStack)
        {
            var effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(currentStack == 1 ? STACK_FRAME_FEAT_LEFT : STACK_FRAME_FEAT_RIGHT));
            var trans = effect.transform;
            trans.parent = root.transform;
            trans.localPosition = new Vector2(pos.x, pos.y - 10f);
            trans.localScale = Vector3.one;
            return effect;
        }

        internal static GameObject CreateClockStack(Vector2 pos, GameObject root, int currentStack)
        {
            var effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(STACK_CLOCK));
            var trans = effect.transform;
            trans.parent = root.transform;
            // Each stack moves 52 units to the right: stack 1 sits at pos.x and stack 2 at pos.x +
            // 52, both 10 units below the panel position.
            trans.localPosition = new Vector2(pos.x + ((currentStack - 1) * 52f), pos.y - 10f);
            trans.localScale = Vector3.one;
            return effect;
        }

        /// <summary>
        /// Same layout as CreateClockStack, using the small clock prefab.
        /// </summary>
        internal static GameObject CreateClockStackFeat(Vector2 pos, GameObject root, int currentStack)
        {
            var effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(STACK_FEAT_CLOCK));
            var trans = effect.transform;
            trans.parent = root.transform;
            trans.localPosition = new Vector2(pos.x + ((currentStack - 1) * 52f), pos.y - 10f);
            trans.localScale = Vector3.one;
            return effect;
        }
    }

    [SerializeAll]
    public class DurationPlusInSecondAction : IDeserialized, CharacterAction, IEventListener
    {

        [DoNotSerialize]
        private Character character;

        private int characterId;
        private float second;
        private int stack;
        /// <summary>
        /// Skill name plus character id, which identifies this character's entry in the
        /// GameContext.
        /// </summary>
        private string stateKey;

        [DoNotSerialize]
        protected GameContext gameContext;
        [DoNotSerialize]
        private GameObject topUIRoot;
        [DoNotSerialize]
        private Vector3 characterPos;
        [DoNotSerialize]
        private List<GameObject> clockStacks;
        [DoNotSerialize]
        private List<GameObject> frames;
        /// <summary>
        /// The instance stored in the GameContext; stack counts and icons are kept on it.
        /// </summary>
        [DoNotSerialize]
        private DurationPlusInSecondAction durationPlusAction;
        /// <summary>
        /// Starts at 1 because the activation that creates the entry is the first stack.
        /// </summary>
        internal int currentStack = 1;

        protected DurationPlusInSecondAction() { }

        public DurationPlusInSecondAction(Character character, float second, int stack, string stateKey)
        {
            this.characterId = character.Id;
            this.character = character;
            this.second = second;
            this.stack = stack;
            this.stateKey = stateKey + characterId.ToString();
            gameContext = Singleton<DataInitializer>.Instance.GameContext;
            clockStacks = new List<GameObject>();
            frames = new List<GameObject>();
            topUIRoot = GameObject.FindWithTag("Top_UIRoot");
        }

        public void Execute(Vector3 combinedPosition)
        {
            // Recomputed on every call because clock and frame positions derive from the panel
            // position.
            characterPos = (Vector3)(Singleton<SkillLights>.Instance.GetCharacterPanelLocalPos(character));

            // First activation for this key: this object becomes the stored state, and the filter
            // is registered only this once.
            if (!gameContext.ContainsKey(stateKey))
            {
                gameContext.PlayerData.DurationFilters += DurationFilter;
                gameContext.SetValue(stateKey, this);
                durationPlusAction = gameContext.GetValue<DurationPlusInSecondAction>(stateKey, this);
                if (gameContext.PlayerData.Featuring != null)
                {
                    if (characterId != gameContext.PlayerData.Featuring.shared.Id)
                    {
                        durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStack(characterPos, topUIRoot, durationPlusAction.currentStack));
                        durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrame(characterPos, topUIRoot, durationPlusAction.currentStack));
                    }
                    else
                    {
                        durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStackFeat(characterPos, topUIRoot, durationPlusAction.currentStack));
                        durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrameFeat(characterPos, topUIRoot, durationPlusAction.currentStack));
                    }
                }
                else
                {
                    durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStack(characterPos, topUIRoot, durationPlusAction.currentStack));
                    durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrame(characterPos, topUIRoot, durationPlusAction.currentStack));
                }
            }
            else
            {
                durationPlusAction = gameContext.GetValue<DurationPlusInSecondAction>(stateKey, this);
                // Past the cap nothing is added: with stack 2, a third activation leaves the count
                // at 2.
                if (durationPlusAction.currentStack < stack)
                {
                    durationPlusAction.currentStack++;
                    if (gameContext.PlayerData.Featuring != null)
                    {
                        if (characterId != gameContext.PlayerData.Featuring.shared.Id)
                        {
                            durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStack(characterPos, topUIRoot, durationPlusAction.currentStack));
                            durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrame(characterPos, topUIRoot, durationPlusAction.currentStack));
                        }
                        else
                        {
                            durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStackFeat(characterPos, topUIRoot, durationPlusAction.currentStack));
                            durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrameFeat(characterPos, topUIRoot, durationPlusAction.currentStack));
                        }
                    }
                    else
                    {
                        durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStack(characterPos, topUIRoot, durationPlusAction.currentStack));
                        durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrame(characterPos, topUIRoot, durationPlusAction.currentStack));
                    }
                }
            }
        }

        /// <summary>
        /// If the number of clocks differs from currentStack, the newest clock and frame are hidden
        /// and removed, and a pair for the given index is created in their place.
        /// </summary>
        internal void ResetAllStackEffectPosition(DurationPlusInSecondAction state, int currentStack)
        {
            state.characterPos = (Vector3)(Singleton<SkillLights>.Instance.GetCharacterPanelLocalPos(state.character));
            if (state.clockStacks.Count != currentStack)
            {
                state.clockStacks[state.clockStacks.Count - 1].SetActive(false);
                state.clockStacks.RemoveAt(state.clockStacks.Count - 1);
                state.frames[state.frames.Count - 1].SetActive(false);
                state.frames.RemoveAt(state.frames.Count - 1);
                if (gameContext.PlayerData.Featuring != null)
                {
                    if (state.characterId != gameContext.PlayerData.Featuring.shared.Id)
                    {
                        state.durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStack(state.characterPos, state.topUIRoot, currentStack));
                        state.frames.Add(DurationPlusInSecond.CreateFrame(state.characterPos, state.topUIRoot, currentStack));
                    }
                    else
                    {
                        state.durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStackFeat(state.characterPos, state.topUIRoot, currentStack));
                        state.frames.Add(DurationPlusInSecond.CreateFrameFeat(state.characterPos, state.topUIRoot, currentStack));
                    }
                }
                else
                {
                    state.durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStack(state.characterPos, state.topUIRoot, currentStack));
                    state.frames.Add(DurationPlusInSecond.CreateFrame(state.characterPos, state.topUIRoot, currentStack));
                }
            }
        }

        /// <summary>
        /// Only GameStart is subscribed, in Deserialized, so the event type is not checked here.
        /// The handler rebuilds the unsaved lists, context, UI root and character, re-adds the
        /// filter, and redraws one clock and frame per saved stack before it detaches.
        /// </summary>
        public bool HandleEvent(IEvent evt)
        {
            clockStacks = new List<GameObject>();
            frames = new List<GameObject>();
            gameContext = Singleton<DataInitializer>.Instance.GameContext;
            gameContext.PlayerData.DurationFilters += DurationFilter;
            topUIRoot = GameObject.FindWithTag("Top_UIRoot");
            foreach (var c in Singleton<DataInitializer>.Instance.GameContext.PlayerData)
            {
                if (c.Id == characterId)
                    character = c;
            }
            characterPos = (Vector3)(Singleton<SkillLights>.Instance.GetCharacterPanelLocalPos(character));
            durationPlusAction = gameContext.GetValue<DurationPlusInSecondAction>(stateKey, this);

            if (durationPlusAction != null)
            {
                if (Singleton<DataInitializer>.Instance.GameContext.PlayerData.Featuring != null)
                {
                    if (characterId != Singleton<DataInitializer>.Instance.GameContext.PlayerData.Featuring.shared.Id)
                    {
                        // Uses indexes 1 to currentStack, so stack 2 sits 52 units right of stack
                        // 1.
                        for (var i = 0; i < durationPlusAction.currentStack; i++)
                        {
                            durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStack(characterPos, topUIRoot, i + 1));
                            durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrame(characterPos, topUIRoot, i + 1));
                        }
                    }
                    else
                    {
                        for (var i = 0; i < durationPlusAction.currentStack; i++)
                        {
                            durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStackFeat(characterPos, topUIRoot, i + 1));
                            durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrameFeat(characterPos, topUIRoot, i + 1));
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < durationPlusAction.currentStack; i++)
                    {
                        durationPlusAction.clockStacks.Add(DurationPlusInSecond.CreateClockStack(characterPos, topUIRoot, i + 1));
                        durationPlusAction.frames.Add(DurationPlusInSecond.CreateFrame(characterPos, topUIRoot, i + 1));
                    }
                }
            }
            EventManager.instance.DetachListener(this, Events.GameStart);
            return false;
        }

        public void Deserialized()
        {
            EventManager.instance.AddListener(this, Events.GameStart);
        }

        /// <summary>
        /// Each call spends one stack of the stored state. A duration of 5 with second 2 becomes 7,
        /// and currentStack drops from 2 to 1; the next call adds 2 again and the count reaches 0.
        /// </summary>
        private void DurationFilter(ref float duration)
        {
            duration = duration + second;
            var state = gameContext.GetValue<DurationPlusInSecondAction>(stateKey, this);
            state.currentStack--;
            // Clamped so the count never goes below 0.
            if (state.currentStack < 0) state.currentStack = 0;
            EventManager.instance.QueueEvent(new BaseEvent(Events.Stack_SkillStack_Destroy, characterId));
            state.clockStacks[state.clockStacks.Count - 1].SetActive(false);
            state.clockStacks.RemoveAt(state.clockStacks.Count - 1);
            state.frames[state.frames.Count - 1].SetActive(false);
            state.frames.RemoveAt(state.frames.Count - 1);
            // At zero the entry and the filter are removed, so the next activation starts again at
            // one stack.
            if (state.currentStack <= 0)
            {
                gameContext.Remove(stateKey);
                gameContext.PlayerData.DurationFilters -= DurationFilter;
            }

        }

        /// <summary>
        /// Looks in the full character table, then at the featuring character; returns null when
        /// the id matches neither.
        /// </summary>
        private Character GetCharacter()
        {
            var playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
            var db = playerData.GetAllCharacters();
            foreach (var character in db.Values)
            {
                if (character.Id == characterId)
                    return character;
            }
            if (playerData.FeaturingCharacter.Id == characterId)
            {
                return playerData.FeaturingCharacter;
            }
            return null;
        }
    }
}
