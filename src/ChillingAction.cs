/*
 * Freezes game time until the player's next move. Execute sets TimeManager.timeScale to 0, gives
 * the game controller a named Timer, lights the caster and, once the controller is Idle, hooks
 * OnMoved. OnMoved restores timeScale 1 and the normal timer, destroys the named timer, hides the
 * effect, stops the lights, queues Skill_Shock_UnActivated and detaches all its listeners. The
 * GameContext entry under KEY marks a running freeze, and a later cast hands the lights and skill
 * over to the stored action. HandleEvent keeps the freeze in place across pauses, enemy deaths and
 * restarts.
 */
using System.Collections;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

[SerializeAll]
class ChillingAction : IDeserialized, CharacterAction, SkillCharacterAction, IEventListener
{
    const string chillingTimerName = "_chillingTimer";
    const string KEY = "chillingAction";

	private bool isShowEffect;
	private bool isSkillActive;
	/// <summary>
	/// These fields are not serialized. After a restore, skill is found again through characterId
	/// on GameStart.
	/// </summary>
	[DoNotSerialize]private CharacterSkill skill;
    private int characterId;
	[DoNotSerialize]private GameObject effect;
	
	protected ChillingAction() {
	}

    public ChillingAction(CharacterSkill skill, bool isShowEffect = true)
    {
		this.skill = skill;
        this.characterId = skill.Character.Id;
		this.isShowEffect = isShowEffect;
	}
	
	public CharacterSkill Skill {
		get {
			return skill;
		}
	}
	
	public bool HandleEvent (IEvent evt)
	{
		Events eventName = EnumHelper.Parse<Events> (evt.GetName());
		switch (eventName) {
	    case Events.GamePause:
			// GamePause carries a bool, and the effect's renderer is hidden while the game is
			// paused.
			bool willPause = (bool)evt.GetData();
			if (effect != null) {
				effect.renderer.enabled = !willPause;	
			}
			break;

        case Events.Enemy_Death:
            // After an enemy dies, the next GameStart either reapplies or re-enforces the freeze.
            EventManager.instance.AddListener(this, Events.GameStart);
            break;

		case Events.GameStart:
            // A null skill means the action was restored. The code takes the skill of the
            // PlayerData character whose Id equals characterId, then runs Execute again.
            if (skill == null)
            {
                foreach (Character c in Singleton<DataInitializer>.Instance.GameContext.PlayerData)
                {
                    if (c.Id == characterId)
                    {
                        skill = c.Skill;
                    }
                }
                Execute(Vector3.zero);
            }
            else
		        TimeManager.timeScale = 0;

			break;

        case Events.Skill_Activated_Animation_Finished:
                // Time stays stopped after a skill animation ends, but only while this freeze has
                // not yet ended on a move.
                if (isSkillActive)
                {
                    TimeManager.timeScale = 0f;
                
                }
                break;
        }

		return false;
	}

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.GameStart);
    }

	public void Execute(Vector3 combinedPosition) {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        // If a freeze is already stored, its caster's lights stop and this caster's lights play
        // indefinitely. The stored action is pointed at this skill so that OnMoved stops the right
        // lights.
        if (gameContext.ContainsKey(KEY))
        {
            ChillingAction oldAction = gameContext.GetValue<ChillingAction>(KEY, this);
            Singleton<SkillLights>.Instance.Stop(oldAction.skill.Character);
            Singleton<SkillLights>.Instance.Play(skill.Character, float.PositiveInfinity);

            oldAction.skill = skill;
        }

        // The named timer object marks an active freeze. If it exists, this cast does only the
        // hand-over above.
        if (GameObject.Find(chillingTimerName) == null)
        {
            isSkillActive = true;
            EventManager.instance.QueueEvent(new BaseEvent(Events.Skill_Shock_Activated));
            TimeManager.timeScale = 0;

            GameController gameController = GameController.Instance;

            Timer gameTimer = Timer.Create(chillingTimerName);
            gameController.Timer = gameTimer;

            Singleton<SkillLights>.Instance.Play(skill.Character, float.PositiveInfinity);
            // OnMoved is hooked only after the controller reaches Idle, so moves finishing before
            // then cannot end the freeze.
            Singleton<DataInitializer>.Instance.StartCoroutine(WaitUntilIdleStateAndRegisterOnMove());
            gameContext.SetValue(KEY, this);

            if (isShowEffect)
                effect = CharacterSkillEffectFactory.CreateEffect(Chilling.EFFECT_PREFAB);

            EventManager.instance.AddListener(this, Events.GamePause);
            EventManager.instance.AddListener(this, Events.Enemy_Death);
            EventManager.instance.AddListener(this, Events.Skill_Activated_Animation_Finished);
        }
	}

    private IEnumerator WaitUntilIdleStateAndRegisterOnMove()
    {
        while (!GameController.Instance.currentState.Equals(GameController.State.Idle))
        {
            yield return null;
        }
        Singleton<DataInitializer>.Instance.GameContext.GameData.OnMovedListeners += OnMoved;
    }

	private void OnMoved (GameData.Movable movable, int index, int units, GameData gameData) {
		isSkillActive = false;
		TimeManager.timeScale = 1f;
		GameController gameController = GameController.Instance;
		
		gameController.Timer = TimeManager.Timer;

        GameObject chibiComp = GameObject.Find(chillingTimerName);
        if (chibiComp != null)
        {
		    Object.Destroy(chibiComp);
        }

		if (isShowEffect) {
			effect.SetActive (false);
		}
        // The stored action is read before KEY is removed, so the lights stopped are those of the
        // latest caster.
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        if (gameContext.ContainsKey(KEY))
        {
            ChillingAction oldAction = gameContext.GetValue<ChillingAction>(KEY, this);
            Singleton<SkillLights>.Instance.Stop(oldAction.skill.Character);
        }

		EventManager.instance.QueueEvent(new BaseEvent(Events.Skill_Shock_UnActivated));
        
        gameContext.Remove(KEY);

        EventManager.instance.DetachListener(this, Events.GameStart);
        EventManager.instance.DetachListener(this, Events.Enemy_Death);
		EventManager.instance.DetachListener(this, Events.GamePause);
        EventManager.instance.DetachListener(this, Events.Skill_Activated_Animation_Finished);
		Singleton<DataInitializer>.Instance.GameContext.GameData.OnMovedListeners -= OnMoved;

	}
}
