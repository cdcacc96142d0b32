/*
 * Provides a skill that cuts incoming player damage by a fraction for a set time. The skill reads
 * percent and duration from its SkillContext, and GetAction wraps a new DefendUpExState in an
 * effect decorator. When that state executes, it registers its damage filter and submits itself to
 * the DelayedActionController with the duration as its Delay. Its Execute(GameContext) callback
 * removes the filter again. After a load, the state waits for Data_Initialized before it
 * re-registers the filter.
 */
using UnityEngine;

namespace Ixrovel.SymphonicPuzzle
{
    public class DefendUpEx : BaseCharacterSkill, DurationSkill
    {
        public const string STATE_KEY = "DefendUpEx_State";
        public static System.String EFFECT_PREFAB = "Shield_Up_Ex";
        private float percent;
        private float duration;

        public DefendUpEx(int id, string name, string description, SkillContext context) : base(id, name, description)
        {
            // A missing parameter is only logged and the field keeps 0: a percent of 0 removes no
            // damage, and a duration of 0 gives no delay.
            if (!context.TryGet<float>("percent", out this.percent))
            {
                SkillContext.LogParameterMissing("percent");
            }
            if (!context.TryGet<float>("duration", out this.duration))
            {
                SkillContext.LogParameterMissing("duration");
            }
        }

        public float Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public override SkillCharacterAction GetAction()
        {
            // Each call builds a new state from the current percent and duration. A decorator that
            // sets Duration just before this call therefore has its value built into the action.
            return new EffectCharacterActionDecorator(new DefendUpExState(percent, duration), EFFECT_PREFAB, this);
        }
    }

    [SerializeAll]
    public class DefendUpExState : IDeserialized, CharacterAction, DelayedAction, IEventListener
    {
        private float percent;
        private float duration;

        protected DefendUpExState() { }

        public DefendUpExState(float percent, float duration)
        {
            this.percent = percent;
            this.duration = duration;
        }

        public override int GetHashCode()
        {
            // Hashes percent, then duration, then the type, so states with equal values hash
            // alike, which matches Equals below.
            return Hash.HashObject(Hash.HashValue(Hash.HashValue(17, percent), duration), GetType());
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;
            if (obj != null && obj is DefendUpExState)
            {
                DefendUpExState other = (DefendUpExState)obj;
                return other.percent == percent && other.duration == duration;
            }
            return false;
        }

        public bool HandleEvent(IEvent evt)
        {
            // After a load, re-attaches the filter once game data is initialized. It then detaches
            // the listener so this happens only once.
            Singleton<DataInitializer>.Instance.GameContext.PlayerData.DamageFilters += DamageFilter;
            EventManager.instance.DetachListener(this, Events.Data_Initialized);
            return false;
        }

        public void Deserialized()
        {
            EventManager.instance.AddListener(this, Events.Data_Initialized);
        }

        public void Execute(Vector3 combinedPosition)
        {
            // Skips registering when the controller already holds this action, so one pending buff
            // does not add its filter twice. SubmitAction is still called either way.
            if (!Singleton<DelayedActionController>.Instance.Contains(this))
                Singleton<DataInitializer>.Instance.GameContext.PlayerData.DamageFilters += DamageFilter;
            Singleton<DelayedActionController>.Instance.SubmitAction(this);
        }

        public void Execute(GameContext gameContext)
        {
            // DelayedAction callback whose Delay is the buff duration; it ends the buff by
            // removing the filter.
            gameContext.PlayerData.DamageFilters -= DamageFilter;
        }

        public float Delay
        {
            get { return duration; }
        }

        private void DamageFilter(ref Damage damage, bool prediction)
        {
            // Subtracts the rounded-up share: 10 damage at percent 0.25 removes ceil(2.5) = 3,
            // leaving 7. The prediction flag does not change the result.
            damage = (Damage)((int)damage - Mathf.CeilToInt(percent * (int)damage));
        }
    }
}
