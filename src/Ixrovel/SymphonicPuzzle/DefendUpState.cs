/*
 * Keeps a per-character, stackable damage shield: each activation adds a stack up to a cap, and
 * each hit the player takes spends one. The first Execute for a character stores that instance in
 * the GameContext under stateKey, registers its damage filter and listens for Player_TakeDamage.
 * Later activations look up the stored instance and raise its currentStack, so all counts and
 * icons accumulate on that one object. Each stack is drawn as a shield icon plus a frame under the
 * top UI root, with a separate variant for the featuring character. Fields marked DoNotSerialize
 * are rebuilt on GameStart after a load, which also redraws one icon pair per saved stack. When
 * the last stack is spent, the filter, the stored entry and the damage listener are removed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Ixrovel.SymphonicPuzzle
{
    [SerializeAll]
    public class DefendUpState : IDeserialized, CharacterAction, IEventListener
    {

        [DoNotSerialize]
        private Character character;

        private int characterId;
        private float percent;
        private int stack;
        /// <summary>
        /// The given prefix plus the character id, so each character has its own shield entry in
        /// the GameContext.
        /// </summary>
        protected string stateKey;

        [DoNotSerialize]
        protected GameContext gameContext;
        [DoNotSerialize]
        private GameObject topUIRoot;
        [DoNotSerialize]
        private Vector3 characterPos;
        [DoNotSerialize]
        private List<GameObject> shieldStacks;
        [DoNotSerialize]
        private List<GameObject> frames;
        /// <summary>
        /// The instance held in the GameContext under stateKey; a newer action resolves to it so
        /// that stacks build up on one object.
        /// </summary>
        [DoNotSerialize]
        private DefendUpState defendUpState;
        /// <summary>
        /// Stacks currently held; starts at 1 because the activation that creates the entry already
        /// counts as one.
        /// </summary>
        internal int currentStack = 1;

        protected DefendUpState() { }

        public DefendUpState(string stateKey, float percent, int characterId, int stack, Character character)
        {
            this.stateKey = stateKey + characterId.ToString();
            this.percent = percent;
            this.stack = stack;
            this.characterId = characterId;
            this.character = character;
            gameContext = Singleton<DataInitializer>.Instance.GameContext;
            shieldStacks = new List<GameObject>();
            frames = new List<GameObject>();
            // Found by tag; shield icons and frames are parented under this object.
            topUIRoot = GameObject.FindWithTag("Top_UIRoot");
        }

        /// <summary>
        /// Searches the full character table first and then the featuring character; returns null
        /// when neither has characterId.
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

        public void Deserialized()
        {
            // A loaded state needs GameStart to rebuild its unsaved fields, and Player_TakeDamage
            // to keep spending stacks.
            EventManager.instance.AddListener(this, Events.GameStart);
            EventManager.instance.AddListener(this, Events.Player_TakeDamage);
        }

        public virtual void Execute(Vector3 combinedPosition)
        {
            // Recomputed on every call because icon positions are derived from the character's
            // panel position.
            characterPos = (Vector3)(Singleton<SkillLights>.Instance.GetCharacterPanelLocalPos(character));
            // No entry yet: this instance becomes the shared state, so the filter and damage
            // listener are registered once per character.
            if (!gameContext.ContainsKey(stateKey))
            {
                gameContext.PlayerData.DamageFilters += DamageFilter;
                gameContext.SetValue(stateKey, this);
                defendUpState = gameContext.GetValue<DefendUpState>(stateKey, this);
                EventManager.instance.AddListener(defendUpState, Events.Player_TakeDamage);
                // The featuring character gets the Feat icon variants; with no featuring character
                // set, the normal ones are used.
                if (gameContext.PlayerData.Featuring != null)
                {
                    if (characterId != gameContext.PlayerData.Featuring.shared.Id)
                    {
                        defendUpState.shieldStacks.Add(DefendUp.CreateShieldStack(characterPos, topUIRoot, defendUpState.currentStack));
                        defendUpState.frames.Add(DefendUp.CreateFrame(characterPos, topUIRoot, defendUpState.currentStack));
                    }
                    else
                    {
                        defendUpState.shieldStacks.Add(DefendUp.CreateShieldStackFeat(characterPos, topUIRoot, defendUpState.currentStack));
                        defendUpState.frames.Add(DefendUp.CreateFrameFeat(characterPos, topUIRoot, defendUpState.currentStack));
                    }
                }
                else
                {
                    defendUpState.shieldStacks.Add(DefendUp.CreateShieldStack(characterPos, topUIRoot, defendUpState.currentStack));
                    defendUpState.frames.Add(DefendUp.CreateFrame(characterPos, topUIRoot, defendUpState.currentStack));
                }
            }
            else
            {
                defendUpState = gameContext.GetValue<DefendUpState>(stateKey, this);
                // At the cap nothing changes: with stack 3, a fourth activation adds no stack and
                // no icon until a hit spends one.
                if (defendUpState.currentStack < stack)
                {
                    defendUpState.currentStack++;
                    if (gameContext.PlayerData.Featuring != null)
                    {
                        if (characterId != gameContext.PlayerData.Featuring.shared.Id)
                        {
                            defendUpState.shieldStacks.Add(DefendUp.CreateShieldStack(characterPos, topUIRoot, defendUpState.currentStack));
                            defendUpState.frames.Add(DefendUp.CreateFrame(characterPos, topUIRoot, defendUpState.currentStack));
                        }
                        else
                        {
                            defendUpState.shieldStacks.Add(DefendUp.CreateShieldStackFeat(characterPos, topUIRoot, defendUpState.currentStack));
                            defendUpState.frames.Add(DefendUp.CreateFrameFeat(characterPos, topUIRoot, defendUpState.currentStack));
                        }
                    }
                    else
                    {
                        defendUpState.shieldStacks.Add(DefendUp.CreateShieldStack(characterPos, topUIRoot, defendUpState.currentStack));
                        defendUpState.frames.Add(DefendUp.CreateFrame(characterPos, topUIRoot, defendUpState.currentStack));
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes positions. If the icon count differs from currentStack, the newest shield and
        /// frame are hidden and removed, then a pair built for the given index takes their place.
        /// The list length therefore stays the same.
        /// </summary>
        internal void ResetAllStackEffectPosition(DefendUpState state, int currentStack)
        {
            state.characterPos = (Vector3)(Singleton<SkillLights>.Instance.GetCharacterPanelLocalPos(state.character));
            if (state.shieldStacks.Count != currentStack)
            {
                state.shieldStacks[state.shieldStacks.Count - 1].SetActive(false);
                state.shieldStacks.RemoveAt(state.shieldStacks.Count - 1);
                state.frames[state.frames.Count - 1].SetActive(false);
                state.frames.RemoveAt(state.frames.Count - 1);

                if (gameContext.PlayerData.Featuring != null)
                {
                    if (state.characterId != gameContext.PlayerData.Featuring.shared.Id)
                    {
                        state.shieldStacks.Add(DefendUp.CreateShieldStack(state.characterPos, state.topUIRoot, currentStack));
                        state.frames.Add(DefendUp.CreateFrame(state.characterPos, state.topUIRoot, currentStack));
                    }
                    else
                    {
                        state.shieldStacks.Add(DefendUp.CreateShieldStackFeat(state.characterPos, state.topUIRoot, currentStack));
                        state.frames.Add(DefendUp.CreateFrameFeat(state.characterPos, state.topUIRoot, currentStack));
                    }
                }
                else
                {
                    state.shieldStacks.Add(DefendUp.CreateShieldStack(state.characterPos, state.topUIRoot, currentStack));
                    state.frames.Add(DefendUp.CreateFrame(state.characterPos, state.topUIRoot, currentStack));
                }
            }
        }

        /// <summary>
        /// Subtracts the rounded-up share: 9 damage at percent 0.5 removes ceil(4.5) = 5, leaving
        /// 4. Predicted damage is reduced the same way.
        /// </summary>
        protected virtual void DamageFilter(ref Damage damage, bool prediction)
        {
            damage = (Damage)((int)damage - Mathf.CeilToInt(percent * (int)damage));
        }
        public virtual bool HandleEvent(IEvent evt)
        {
            // The event name is parsed back into the Events enum to choose the branch.
            var type = EnumHelper.Parse<Events>(evt.GetName());
            switch (type)
            {
                case Events.GameStart:
                    // After a load, the filter is added again and the unsaved fields are rebuilt
                    // before any icons are drawn.
                    Singleton<DataInitializer>.Instance.GameContext.PlayerData.DamageFilters += DamageFilter;
                    gameContext = Singleton<DataInitializer>.Instance.GameContext;
                    shieldStacks = new List<GameObject>();
                    frames = new List<GameObject>();
                    topUIRoot = GameObject.FindWithTag("Top_UIRoot");

                    // Finds the character by its saved id; if none matches, character keeps its
                    // previous value.
                    foreach(var c in Singleton<DataInitializer>.Instance.GameContext.PlayerData)
                    {
                        if (c.Id == characterId)
                            character = c;
                    }
                    characterPos = (Vector3)(Singleton<SkillLights>.Instance.GetCharacterPanelLocalPos(character));
                    defendUpState = gameContext.GetValue<DefendUpState>(stateKey, this);
                    if (defendUpState != null)
                    {
                        if (Singleton<DataInitializer>.Instance.GameContext.PlayerData.Featuring != null)
                        {
                            if (characterId != Singleton<DataInitializer>.Instance.GameContext.PlayerData.Featuring.shared.Id)
                            {
                                // Redraws one pair per saved stack using indexes 1 to
                                // currentStack; for example, currentStack 2 draws pairs for 1 and
                                // 2.
                                for (var i = 0; i < defendUpState.currentStack; i++)
                                {
                                    defendUpState.shieldStacks.Add(DefendUp.CreateShieldStack(characterPos, topUIRoot, i + 1));
                                    defendUpState.frames.Add(DefendUp.CreateFrame(characterPos, topUIRoot, i + 1));
                                }
                            }
                            else
                            {
                                for (var i = 0; i < defendUpState.currentStack; i++)
                                {
                                    defendUpState.shieldStacks.Add(DefendUp.CreateShieldStackFeat(characterPos, topUIRoot, i + 1));
                                    defendUpState.frames.Add(DefendUp.CreateFrameFeat(characterPos, topUIRoot, i + 1));
                                }
                            }
                        }
                        else
                        {
                            for (var i = 0; i < defendUpState.currentStack; i++)
                            {
                                defendUpState.shieldStacks.Add(DefendUp.CreateShieldStack(characterPos, topUIRoot, i + 1));
                                defendUpState.frames.Add(DefendUp.CreateFrame(characterPos, topUIRoot, i + 1));
                            }
                        }
                    }
                    // Each loaded state handles GameStart only once.
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    break;
                case Events.Player_TakeDamage:
                    // Each hit spends one stack of the stored state, whichever instance receives
                    // the event.
                    defendUpState = gameContext.GetValue<DefendUpState>(stateKey, this);
                    if (defendUpState != null)
                    {
                        DefendUp.CreateBlockDamage();
                        defendUpState.currentStack--;
                        // Clamped so the count never goes below 0.
                        if (defendUpState.currentStack < 0) defendUpState.currentStack = 0;
                        // Announces the spent stack, tagged with the character id.
                        EventManager.instance.QueueEvent(new BaseEvent(Events.Stack_SkillStack_Destroy, characterId));
                        // The newest shield and frame are hidden and dropped, in step with the
                        // lower count.
                        defendUpState.shieldStacks[defendUpState.shieldStacks.Count - 1].SetActive(false);
                        defendUpState.shieldStacks.RemoveAt(defendUpState.shieldStacks.Count - 1);
                        defendUpState.frames[defendUpState.frames.Count - 1].SetActive(false);
                        defendUpState.frames.RemoveAt(defendUpState.frames.Count - 1);
                        // At zero the shield ends: the filter, the stored entry and the listener
                        // are removed, so the next activation starts again at one stack.
                        if (defendUpState.currentStack <= 0)
                        {
                            Singleton<DataInitializer>.Instance.GameContext.PlayerData.DamageFilters -= DamageFilter;
                            Singleton<DataInitializer>.Instance.GameContext.Remove(stateKey);
                            EventManager.instance.DetachListener(this, Events.Player_TakeDamage);
                        }
                    }
                    break;
            }
            return false;
        }
    }
}
