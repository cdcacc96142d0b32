/*
 * Wraps a duration-based skill so that its actions use a different duration. Every other property
 * passes through to the wrapped skill.
 */
using System;

namespace Ixrovel.SymphonicPuzzle
{
    public class DurationSkillDecorator : CharacterSkill, DurationSkill
    {
        private CharacterSkill skill;
        private float duration;

        public DurationSkillDecorator(CharacterSkill skill, float duration)
        {
            // Only DurationSkill instances are accepted, because GetAction must set Duration; any
            // other skill throws NotSupportedException.
            if (!(skill is DurationSkill))
            {
                throw new System.NotSupportedException("skill must be instance of DurationSkill");
            }
            this.skill = skill;
            this.duration = duration;
        }

        public float Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public SkillCharacterAction GetAction()
        {
            var durationSkill = (DurationSkill)skill;
            // Sets this decorator's duration just for the call, then puts the old value back. An
            // inner skill with 3 and a decorator with 5 yield an action built with 5, and the
            // inner skill reads 3 again afterwards.
            var oldDuration = durationSkill.Duration;
            durationSkill.Duration = this.duration;
            var action = skill.GetAction();
            durationSkill.Duration = oldDuration;
            return action;
        }

        public int Id
        {
            get { return skill.Id; }
        }

        public string Name
        {
            get { return skill.Name; }
        }

        public String Description
        {
            get { return skill.Description; }
        }

        public Character Character
        {
            get { return skill.Character; }
            set { skill.Character = value; }
        }
    }
}
