/*
 * Gathers skill duration changes from CustomGameTime buffs into one action stored under STATE_KEY
 * in the game context. When Data_Initialized arrives, it adds the summed time to every character's
 * duration skill and to the featuring character's shared skill, keeping each duration at zero or
 * above. Deserialized registers the listener again after loading.
 */
using System.Collections.Generic;

[SerializeAll]
class SkillDurationOptionAction : IDeserialized, IEventListener {
    public const string STATE_KEY = "increasePlayerSkillOptionAction";
    private string stateKey;
    private float time;

    public SkillDurationOptionAction() { }

    public static SkillDurationOptionAction UpdateState(GameContext gameContext, float time) {
        SkillDurationOptionAction action;
        // Reuses the action already in the context, so all callers share a single running total.
        if (!gameContext.TryGetValue(STATE_KEY, out action)) {
            action = new SkillDurationOptionAction();
        }

        // Adds to the total, so calls with 2 and then -3 leave -1.
        action.time += time;
        // Written back so that a newly created action is stored for later calls.
        gameContext.SetValue(STATE_KEY, action);

        return action;
    }

    public bool HandleEvent(IEvent evt) {
        // The event data is read as a GameContext.
        var gameContext = evt.GetData() as GameContext;
        // The dictionary's values are copied into a list before iterating.
        var characters = new List<Character>(gameContext.PlayerData.GetAllCharacters().Values);
        var featuring = gameContext.PlayerData.Featuring;

        for (int i = 0; i < characters.Count; ++i) {
            var character = characters[i];
            if (character.HasSkill && character.Skill is DurationSkill) {
                var skill = (DurationSkill)character.Skill;
                skill.Duration += time;
                // Clamped at zero: a duration of 1.5 with a time of -2 becomes 0.
                if (skill.Duration < 0) {
                    skill.Duration = 0f;
                }
            }
        }
        // The featuring character may be null, and its shared skill is adjusted and clamped in the
        // same way.
        if (featuring != null && featuring.shared.HasSkill && featuring.shared.Skill is DurationSkill) {
            var skill = (DurationSkill)featuring.shared.Skill;
            skill.Duration += time;
            if (skill.Duration < 0) {
                skill.Duration = 0f;
            }
        }
        return false;
    }

    public void Deserialized() {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }
}
