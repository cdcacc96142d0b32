/*
 * Measures combos per minute during game scenes and posts the result when a game ends. The service
 * survives scene loads. On each game scene load it waits until the DataInitializer exists and is
 * initialised, then subscribes to four events; on any other scene it unsubscribes. Statistics are
 * kept in the game context under one key, so the same object is reused within a context. Update
 * adds frame time only while the started flag is set, which GameStart sets and Enemy_Death clears;
 * GameOver posts the figure and drops the reference.
 */
using SimpleJSON;
using UnityEngine;

public class StatisticsService : BaseMonoBehaviour, IEventListener
{
    public string comboPerMinuteUrl;
    
    const string STATE_KEY = "STATISTICS";

    private bool gameStarted;
    private Statistics statistics;
    
    void Awake()
    {
        SceneLoader.DontDestroyOnLoad(gameObject);
        DynamicSingleton<SceneLoader>.Instance.onSceneLoadStartedListeners += OnSceneLoadStarted;
    }

    void OnSceneLoadStarted()
    {
        if (SceneLoader.IsGameScene)
        {
            // Reset so that no time adds up until GameStart arrives.
            gameStarted = false;
            StartCoroutine(RegisterEvents());
        }
        else
        {
            EventManager.instance.DetachListener(this, Events.GameStart);
            EventManager.instance.DetachListener(this, Events.Enemy_Death);
            EventManager.instance.DetachListener(this, Events.Combo);
            EventManager.instance.DetachListener(this, Events.GameOver);
        }
    }

    System.Collections.IEnumerator RegisterEvents()
    {
        // Polls once per frame, so the listeners are added only once the game context can be read.
        while (!Singleton<DataInitializer>.InstanceExists || !Singleton<DataInitializer>.Instance.IsInit)
        {
            yield return null;
        }

        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.Combo);
        EventManager.instance.AddListener(this, Events.GameOver);
    }
    
    public bool HandleEvent(IEvent evt)
    {
        Events eventName = EnumHelper.Parse<Events>(evt.GetName());

        switch(eventName)
        {
            case Events.GameStart:
                gameStarted = true;
                if (statistics == null)
                {
                    statistics = GetStatistics(Singleton<DataInitializer>.Instance.GameContext);
                }
                break;
            case Events.Enemy_Death:
                gameStarted = false;
                break;
            // Relies on an earlier GameStart having set statistics.
            case Events.Combo:
                statistics.combo++;
                break;
            case Events.GameOver:
                if (statistics == null)
                {
                    statistics = GetStatistics(Singleton<DataInitializer>.Instance.GameContext);
                }
                var form = new WWWForm();
                var result = statistics.ComboPerMinute;
                Debug.Log("combo per minutes:" + result);
                form.AddField("comboPerMinute", result);
                RequestExecutor.Execute(comboPerMinuteUrl, (error, text, bytes) => {
                    if (error != null)
                    {
                        Debug.LogError(error);
                    }
                }, 10, form, RestfulGameService.CreateAuthenticationHeader());
                // Cleared so that the next GameStart or GameOver fetches the object from the game
                // context again.
                statistics = null;
                break;
        }
        return false;
    }

    /// <summary>
    /// Returns the stored Statistics if there is one; otherwise it stores a new one and returns it,
    /// so repeated calls within one context share one object.
    /// </summary>
    private Statistics GetStatistics(GameContext gameContext)
    {
        Statistics stats;
        if (!gameContext.TryGetValue(STATE_KEY, out stats))
        {
            stats = new Statistics();
            gameContext.SetValue(STATE_KEY, stats);
        }
        return stats;
    }

    void Update()
    {
        if (statistics != null && gameStarted)
        {
            statistics.time += TimeManager.deltaTime;
        }
    }
}

[SerializeAll]
class Statistics
{
    internal int combo = 0;
    internal float time = 0f;

    internal int ComboPerMinute
    {
        get
        {
            // Combos divided by the elapsed minutes, rounded down: 30 combos in 90 s gives 30 /
            // 1.5 = 20.
            return Mathf.FloorToInt((float)combo / (time / 60f));
        }
    }
}
