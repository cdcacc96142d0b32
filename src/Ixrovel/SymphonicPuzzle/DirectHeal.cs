/*
 * Provides an instant heal skill. GetAction turns a configured fraction of the player's maximum HP
 * into a fixed amount, and the resulting action plays a recovery effect at the player's health
 * trail position and then cures that many points.
 */
using System;
using UnityEngine;

namespace Ixrovel.SymphonicPuzzle
{
    public class DirectHeal : BaseCharacterSkill
    {
        public const string EFFECT_PREFAB = "Mass_recover";

        private float percent;

        public DirectHeal(int id, string name, string description, SkillContext context) : base(id, name, description)
        {
            // A missing percent is logged and stays 0, which heals nothing.
            if (!context.TryGet<float>("percent", out this.percent))
            {
                SkillContext.LogParameterMissing("percent");
            }
        }

        public override SkillCharacterAction GetAction()
        {
            // The amount is fixed when the action is built and rounded up: percent 0.15 and MaxHp
            // 101 give ceil(15.15) = 16.
            int restoreHP = Mathf.CeilToInt(percent * Singleton<DataInitializer>.Instance.GameContext.PlayerData.MaxHp);
            return new DirectHealAction(restoreHP, this);
        }

        public static GameObject CreateEffect(String effectName, Vector3 position, Quaternion rotation)
        {
            var item = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(effectName));
            // The pooled object is deactivated while it is moved and then reactivated, so it
            // restarts at the new transform.
            item.SetActive(false);
            var trans = item.transform;
            trans.rotation = rotation;
            trans.position = position;
            item.SetActive(true);
            return item;
        }
    }

    public class DirectHealAction : CharacterAction, SkillCharacterAction
    {
        private CharacterSkill skill;
        private int heal;

        internal DirectHealAction(int heal, CharacterSkill skill)
        {
            this.heal = heal;
            this.skill = skill;
        }

        public CharacterSkill Skill
        {
            get { return skill; }
        }

        public void Execute(Vector3 combinedPosition)
        {
            DirectHeal.CreateEffect(DirectHeal.EFFECT_PREFAB, Singleton<PlayerHealth>.Instance.GetTrailPosition(), Quaternion.identity);
            Singleton<DataInitializer>.Instance.GameContext.PlayerData.Cure(this.heal, false);
        }
    }
}
