/*
 * Action that compares the enemy's life ratio with lifePercent. Below it, against any enemy that
 * is not a world boss, it freezes time, plays a kill effect, and after a delay deals the enemy's
 * remaining HP as damage. Otherwise it deals attack scaled by attackPercent at once. While a kill
 * is pending, the action is stored in GameContext under InstantKill.STATE_KEY and listens for
 * GamePause. After a restore, Deserialized also listens for GameStart so HandleEvent can finish a
 * kill that the save interrupted.
 */
using System.Collections;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

[SerializeAll]
public class InstantKillAction : IDeserialized, CharacterAction, SkillCharacterAction, IEventListener
{
    float lifePercent;
    float attackPercent;
    int atk;
    Genre genre;
    bool isGamePause;

    [DoNotSerialize]
    GameObject killEffect;

    /// <summary>
    /// Seconds left before a pending kill lands. It starts at 3 and is serialized, so a restored
    /// action can tell whether the kill had finished.
    /// </summary>
    float delay;
    /// <summary>
    /// Enemy targeted at activation; damage is applied only if that same enemy is still the current
    /// one.
    /// </summary>
    int enemyId;
    [DoNotSerialize]
    CharacterSkill skill;

    protected InstantKillAction()
    {
    }

    public InstantKillAction(float lifePercent, float attackPercent, Character character, CharacterSkill skill)
    {
    	this.lifePercent = lifePercent;
    	this.attackPercent = attackPercent;
        this.atk = character.Atk;
        this.genre = character.Genre;
        this.skill = skill;
        delay = 3;
    }

    public CharacterSkill Skill { get { return skill; } }

    public void Execute(Vector3 combinedPosition)
    {
    	var enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        enemyId = enemyData.Enemy.Id;

        // Life ratio: 200 of 1000 HP gives 0.2, which triggers the kill when lifePercent is 0.25.
        float percent = (float)enemyData.getHp() / (float)enemyData.getMaxHp();
        Damage damage;

        // The fever bonus is rounded down: atk 100 with FeverStepBonus 0.5 gives 150, which then
        // passes through the player's attack-power filters.
        var attackfeverPercent = atk + Mathf.FloorToInt(atk*Singleton<ComboController>.Instance.FeverStepBonus);
        Singleton<DataInitializer>.Instance.GameContext.PlayerData.ApplyAttackPowerFilter(out attackfeverPercent, attackfeverPercent);

        if (percent < lifePercent && !Singleton<DataInitializer>.Instance.GameContext.EnemyData.IsWorldBoss)
        {
            EventManager.instance.QueueEvent(new BaseEvent(Events.InstantKill_Activated, null));

            killEffect = InstantKill.CreateKillEffect();
            // Stops the game clock while the kill effect plays; the coroutine sets it back to 1.
            TimeManager.timeScale = 0;

            // The second argument is the enemy's current HP, which becomes the damage of the
            // finishing hit.
            EventManager.instance.StartCoroutine(DelaySkillAction(enemyId, enemyData.getHp(), genre));

			Singleton<DataInitializer>.Instance.GameContext.SetValue(InstantKill.STATE_KEY, this);
            EventManager.instance.AddListener(this, Events.GamePause);
        }
        else
        {
        	
            InstantKill.CreateNotKillEffect();
            // Damage is the filtered attack times attackPercent, truncated: 150 with 1.5 gives
            // 225.
            damage = new Damage((int)(attackfeverPercent * attackPercent), genre, false, 1, false, StoneType.None, StoneLevel.First);

            if (enemyId == enemyData.Enemy.Id){
                enemyData.TakeDamage(damage);
            }
        }
    }

    IEnumerator DelaySkillAction(int enemyId, int atk, Genre genre)
    {
        // Counts down only while the game is not paused. With frames of 0.5 s, the loop ends after
        // seven decrements, when delay reaches -0.5.
        while (delay >= 0)
        {
            if (!isGamePause)
            {
                delay -= Time.deltaTime;
            }
            yield return null;
        }

        // Restores the clock, stops listening and clears the state key before queueing
        // InstantKill_Finished and dealing the damage.
        var gameContext = Singleton<DataInitializer>.Instance.GameContext;
        TimeManager.timeScale = 1;
        EventManager.instance.DetachListener(this, Events.GamePause);
        gameContext.Remove(InstantKill.STATE_KEY);

        EventManager.instance.QueueEvent(new BaseEvent(Events.InstantKill_Finished, null));

        if (enemyId == gameContext.EnemyData.Enemy.Id)
        {
            var damage = new Damage(atk, genre, false, 1, true, StoneType.None, StoneLevel.First);
            gameContext.EnemyData.TakeDamage(damage);
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        var eventType = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventType)
        {
            case Events.GameStart:
                // A restored action with time left finishes the kill at once, dealing the enemy's
                // current HP as damage, and detaches from both events.
                if (delay > 0)
                {
                    var gameContext = Singleton<DataInitializer>.Instance.GameContext;
                    TimeManager.timeScale = 1;
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.GamePause);
                    gameContext.Remove(InstantKill.STATE_KEY);
                    EventManager.instance.QueueEvent(new BaseEvent(Events.InstantKill_Finished, null));

                    if (enemyId == gameContext.EnemyData.Enemy.Id)
                    {
                        var damage = new Damage(gameContext.EnemyData.getHp(), Genre.None, false, 1, true, StoneType.None, StoneLevel.First);
                        gameContext.EnemyData.TakeDamage(damage);
                    }
                }
                break;
            case Events.GamePause:
                // The event data is a bool that tells whether the game is now paused.
                isGamePause = (bool)evt.GetData();
                if (killEffect != null)
                {
                    if (isGamePause)
                    {
                        killEffect.particleSystem.Pause();
                    }
                    else
                    {
                        // On resume, freezes time again and replays the effect, because the
                        // countdown has not ended.
                        TimeManager.timeScale = 0;
                        killEffect.particleSystem.Play();
                    }
                }
                break;
        }
        return false;
    }

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.GamePause);
    }
}
