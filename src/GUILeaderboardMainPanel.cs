/*
 * Hosts the world-boss leaderboard screen. Each fade entry registers this panel with the
 * background manager and activates it. It then builds the display panel at once from leaderboard
 * data it already holds, or first fetches the data through DataManager behind a loading box. A
 * fetch error shows a retry-or-close popup. The display panel's start signal sets IsStartFinished
 * and is passed on to onStartFinished. Closing passes its flag to onCloseFinished, or falls back
 * to the background manager, and then destroys this object.
 */
using UnityEngine;


public class GUILeaderboardMainPanel : MonoBehaviour {
    public Transform        widgetPanels;
    public GameObject       leaderboardMainDisplayPanel;

    public System.Action onStartFinished { get; set; }
    public System.Action<bool> onCloseFinished { get; set; }

    /// <summary>
    /// Stays null until handed in by FadeIn or FadeBack, or until a fetch succeeds. A null
    /// leaderboard is what makes SetValueOnStart request one.
    /// </summary>
    private WorldBossLeaderboard mWorldbossLeaderboard;
    private WorldBossLeague mWorldbossLeague;

    private bool isStartFinished = false;

    GUILeaderboardMainDisplayPanel leaderBoardMainDisplayPanel;
    public GUILeaderboardMainDisplayPanel LeaderBoardMainDisplayPanel { get { return leaderBoardMainDisplayPanel; } } 

    /// <summary>
    /// Reuses whatever data the panel already holds, so the first call with nothing held always
    /// goes to the server.
    /// </summary>
    public void FadeIn()
    {
        SetValueOnStart();
    }

    public void FadeIn(WorldBossLeaderboard _leaderboard, WorldBossLeague _league)
    {
        mWorldbossLeaderboard   = _leaderboard;
        mWorldbossLeague        = _league;
        SetValueOnStart();
    }

    public void FadeBack()
    {
        SetValueOnStart();
    } 

    public void FadeBack(WorldBossLeaderboard _leaderboard, WorldBossLeague _league)
    {
        mWorldbossLeaderboard   = _leaderboard;
        mWorldbossLeague        = _league;
        SetValueOnStart();
    }

    /// <summary>
    /// Closes with the main-map flag set, which destroys this object.
    /// </summary>
    public void FadeOut()
    {
        OnCloseFinished(true);
    }

    private void SetValueOnStart()
    {
        // Registration comes before activation, so the manager already points at this panel when
        // it becomes visible.
        GUIServiceBackgroundManager instance = GUIServiceBackgroundManager.Instance;
        instance.LeaderboardMainPanel = this;
        
        transform.gameObject.SetActive(true);

        if(mWorldbossLeaderboard != null)
        {
            OpenLeaderboardDisplayMainPanel();
        }
        else
        {
            RequestLeaderboard();
        }
    }

    private void RequestLeaderboard()
    {
        // The loading box is created as a child of this panel and moved to its layer, so it draws
        // over it.
        GameObject ldPrefab = Resources.Load(ResourcePathBeta.Instance.Evo_Loading_Box_Prefab) as GameObject;
        GUIEvolutionLoading evoLoadingPanel = FunctionBeta.CreatePrefab<GUIEvolutionLoading>(ldPrefab, gameObject);
        NGUITools.SetLayer(evoLoadingPanel.gameObject, gameObject.layer);
        // The box stays up until the request callback fades it out, on both the error and the
        // success path.
        evoLoadingPanel.FadeIn(float.MaxValue, false, null);
        
        DataManager wbMng = DynamicSingleton<DataManager>.Instance;
        // A non-null error string marks failure, and the leaderboard argument is only read when
        // the error is null.
        wbMng.GetWorldBossLeaderboard( (System.Action<string, WorldBossLeaderboard>)((string error, WorldBossLeaderboard worldboss) => {

            evoLoadingPanel.FadeOut();

            if(error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                msg.HeaderLabel = error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                // The choice is acted on in onClosed, so the popup finishes closing first. OK runs
                // the whole request again with a new loading box. Cancel closes the panel and
                // returns to the main map.
                msg.onSelected = delegate(bool ok) {
                    
                    msg.onClosed = delegate { 
                        
                        if(ok)
                        {
                            RequestLeaderboard();
                        }
                        else
                        {
                            OnCloseFinished(true);
                        }
                        
                    };
                    
                };
            }
            else
            {
                this.mWorldbossLeaderboard  = worldboss;
                // The league is not part of the callback, so it is read from DataManager after the
                // fetch.
                this.mWorldbossLeague       = DynamicSingleton<DataManager>.Instance.League;
                OpenLeaderboardDisplayMainPanel();
            }
        }));
    }

    private void OpenLeaderboardDisplayMainPanel()
    {
        // Each call instantiates a new display panel under widgetPanels. It is set to this panel's
        // layer so the same UI camera draws it.
        leaderBoardMainDisplayPanel = FunctionBeta.CreatePrefab<GUILeaderboardMainDisplayPanel>(leaderboardMainDisplayPanel, widgetPanels);
        NGUITools.SetLayer(leaderBoardMainDisplayPanel.gameObject, gameObject.layer);

        // A listener is added only when the display panel has none yet.
        if(leaderBoardMainDisplayPanel.onStartFinished == null)
        {
            leaderBoardMainDisplayPanel.onStartFinished += delegate 
            { 
                OnStartFinished(); 
            };
        }

        leaderBoardMainDisplayPanel.FadeIn(mWorldbossLeaderboard, mWorldbossLeague);
    }

    /// <summary>
    /// Sets the flag before notifying the listener, so IsStartFinished already reads true inside
    /// it.
    /// </summary>
    private void OnStartFinished()
    {
        isStartFinished = true;
        
        if(onStartFinished != null)
        {
            onStartFinished.Invoke();
        }

        leaderBoardMainDisplayPanel.onStartFinished -= OnStartFinished; 
    }

    /// <summary>
    /// Called by FadeOut and by the cancel choice in the retry popup. With no listener, only a true
    /// flag sends the background manager back to the beginning. False just closes.
    /// </summary>
    public void OnCloseFinished(bool _isTomainmap)
    {
        if(onCloseFinished != null)
        {
            onCloseFinished.Invoke(_isTomainmap);
        }
        else
        {
            Debug.Log("::onCloseFinished delegate is null");
            if(_isTomainmap)
            {
                GUIServiceBackgroundManager.Instance.BackToBeginning();
            }
        }
            
        // Runs in both branches, so this panel cannot be reused after closing.
        Destroy(gameObject);
    }

    public bool IsStartFinished
    {
        get { return isStartFinished; }
    }
}
