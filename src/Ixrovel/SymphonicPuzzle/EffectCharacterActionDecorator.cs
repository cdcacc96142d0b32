/*
 * Decorates a character action so that running it also schedules a named visual effect. It exposes
 * the originating skill for SkillCharacterAction callers.
 */
using UnityEngine;

namespace Ixrovel.SymphonicPuzzle
{
    public class EffectCharacterActionDecorator : CharacterAction, SkillCharacterAction
    {
        private CharacterSkill skill;
        private CharacterAction characterAction;
        private string effectName;

        public EffectCharacterActionDecorator(CharacterAction characterAction, string effectName, CharacterSkill skill)
        {
            this.characterAction = characterAction;
            this.effectName = effectName;
            this.skill = skill;
        }

        public CharacterSkill Skill
        {
            get { return skill; }
        }

        public void Execute(Vector3 combinedPosition)
        {
            characterAction.Execute(combinedPosition);
            // The effect is requested after the wrapped action runs, with a 0.3 second delay.
            CharacterSkillEffectFactory.DelayedCreateEffect(effectName, 0.3f);
        }
    }
}
