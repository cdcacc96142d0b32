/*
 * Loads the boss music prefab when game data is initialized, and only if the current enemy data
 * has a boss. Callers check HasBossTheme before reading Bgms.
 */
using UnityEngine;

public class BossThemeProvider : Singleton<BossThemeProvider>, IEventListener
{
    public string themeResource;

    private ThemeSource themeSource;

    void Awake()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt)
    {
        GameContext gameContext = evt.GetData() as GameContext;
        EnemyData enemyData = gameContext.EnemyData;
        // With no boss or no resource set, themeSource stays empty.
        themeSource = null;
        if (enemyData.HasBoss && !string.IsNullOrEmpty(themeResource))
        {
            GameObject r = Resources.Load<GameObject>(themeResource);
            // If the prefab carries no ThemeSource, this stays null and HasBossTheme reports
            // false.
            themeSource = r.GetComponent<ThemeSource>();
        }
        return false;
    }

    public bool HasBossTheme
    {
    
        get { return themeSource != null;}
    }

    public AudioClip[] Bgms {
        // This throws when no theme was loaded, so read it only after HasBossTheme is true.
        get { return themeSource.bgms; }
    }

}
