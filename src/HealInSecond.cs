/*
 * A passive enemy skill that heals the enemy by a fixed share of its maximum HP each time a set
 * number of seconds passes. Execute builds a HealInSecondState holding the skill's parameters and
 * stores it in the game context under STATE_KEY plus the enemy id. It then registers the state for
 * game start, enemy death and silence events. On game start the state runs a coroutine that does
 * the healing and shows an aura effect. Silence pauses the timer and hides the aura unless the
 * skill is immune, and death stops the coroutine and removes the state.
 */
using System.Collections;
using UnityEngine;

public class HealInSecond : BaseEnemyPassvieSkill
{
    public const string STATE_KEY = "HealInSecond";
    /// <summary>
    /// Static, so one value is shared by every instance; the constructor overwrites it when the
    /// context supplies a non-empty skillLogo, and Deserialized restores it from saved state.
    /// </summary>
    internal static string SKILLLOGO = "HealInSecond";
       
    float percent;
    float second;
    /// <summary>
    /// Default effect prefab, replaced only by a non-empty effectName from the context.
    /// </summary>
    string effectName = "Believe";

    #region Overrides of ICharacterSkill

    public override string SkillLogo 
    {
        get
        {
            return SKILLLOGO;
        }
    }

    #endregion

    protected HealInSecond() { }

    public HealInSecond(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        bool immuneToSilent;
        if (context.TryGet<bool>("immuneToSilent", out immuneToSilent))
            ImmuneToSilent = immuneToSilent;

        string effectName;
        if (context.TryGet<string>("effectName", out effectName) && !string.IsNullOrEmpty (effectName))
            this.effectName = effectName;

        string skillLogo;
        if (context.TryGet<string>("skillLogo", out skillLogo) && !string.IsNullOrEmpty (skillLogo))
            SKILLLOGO = skillLogo;

        // percent is used as a fraction of maximum HP and second as the interval between heals; a
        // missing value is only logged.
        if (!context.TryGet<float>("percent", out percent))
            SkillContext.LogParameterMissing("percent");

        if (!context.TryGet<float>("second", out second))
            SkillContext.LogParameterMissing("second");
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        HealInSecondState state = new HealInSecondState(Enemy.Id, second, percent, ImmuneToSilent, SKILLLOGO, effectName);
        EventManager.instance.AddListener(state, Events.GameStart);
        EventManager.instance.AddListener(state, Events.Enemy_Death);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillInActive);

        // Keyed by enemy id so each enemy with this skill has its own state.
        gameContext.SetValue(STATE_KEY + Enemy.Id.ToString(), state);
    }
}

[SerializeAll]
public class HealInSecondState : IDeserialized, IEventListener
{
    int enemyId;
    float second;
    float percent;
    bool immuneToSilent;


    /// <summary>
    /// Kept between events, so a silence that arrives before GameStart still hides the aura when it
    /// is created.
    /// </summary>
    bool isSkillSilence = false;
    bool isEnemyDeath = false;

    string skillLogo;
    string effectName;

    /// <summary>
    /// Aura instance created on GameStart; it is null until then, which is why the silence cases
    /// check it.
    /// </summary>
    GameObject effect;

    protected HealInSecondState() { }

    public HealInSecondState(int enemyId, float second, float percent, bool immuneToSilent, string skillLogo,string effectName)
    {
        this.enemyId = enemyId;
        this.second = second;
        this.percent = percent;
        this.immuneToSilent = immuneToSilent;
        this.effectName = effectName;
        this.skillLogo = skillLogo;
    }

    #region "Event

    public static GameObject CreateAuraEffect(string effectName)
    {
        GameObject obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(effectName));
        return obj;
    }

    /// <summary>
    /// Runs once per frame until the enemy dies, flees or the game is over. The timer advances only
    /// while not silenced and resets to 0 on each heal, dropping any overshoot. With MaxHp 1000,
    /// percent 0.05 and second 2, the enemy regains 50 HP every 2 unsilenced seconds.
    /// </summary>
    IEnumerator HealLogic(float percent, float second)
    {
        float timer = 0;
        EnemyData enemyData = DataInitializer.Instance.GameContext.EnemyData;
        GameController gameController = GameController.Instance;

        while (!isEnemyDeath && !enemyData.IsFlee && !gameController.currentState.Equals(GameController.State.GameOver))
        {
            if(!isSkillSilence)
            {
                timer += TimeManager.deltaTime;
                if(timer >= second)
                {
                    timer = 0f;
                    int cure = Mathf.RoundToInt( enemyData.MaxHp * percent );
                    enemyData.Cure(cure);
                }
            }

            yield return null;
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        Events extType = EnumHelper.Parse<Events>(evt.GetName());
        GameContext gameContext = DataInitializer.Instance.GameContext;

        switch(extType)
        {
            case Events.GameStart:
                // Every state hears GameStart, so only the one for the current enemy starts
                // healing.
                if(enemyId == gameContext.EnemyData.Enemy.Id)
                {
                    EventManager.instance.StartCoroutine(HealLogic(percent, second));
                    effect = HealInSecondState.CreateAuraEffect(effectName);
                    if (isSkillSilence)
                        effect.SetActive(false);
                }
                return false;
            case Events.Enemy_Death:
                if (enemyId == gameContext.EnemyData.Enemy.Id)
                {
                    effect.SetActive(false);
                    // Setting this flag makes the running coroutine leave its loop on its next
                    // frame.
                    isEnemyDeath = true;
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    DataInitializer.Instance.GameContext.Remove(HealInSecond.STATE_KEY + enemyId.ToString());
                }
                break;
            case Events.SilencePassiveSkillActive:
                // Immune skills ignore silence entirely, keeping both the timer and the aura
                // running.
                if(!immuneToSilent)
                {
                    isSkillSilence = true;
                    if (effect != null)
                        effect.SetActive(false);
                }
                return false;
            case Events.SilencePassiveSkillInActive:
                if(!immuneToSilent)
                {
                    isSkillSilence = false;
                    if (effect != null)
                        effect.SetActive(true);
                }
                return false;
        }

        return false;
    }

    /// <summary>
    /// Restores the shared logo and re-registers the four events after loading; the aura and
    /// coroutine start again on the next GameStart.
    /// </summary>
    public void Deserialized()
    {
        HealInSecond.SKILLLOGO = skillLogo;
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
    }
    #endregion
}
