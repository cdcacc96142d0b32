/*
 * Fades the combo-related widgets as the combo timer runs down. Awake collects every UIWidget
 * under this object. Data_Initialized supplies GameData and shows the widgets fully if a combo or
 * fever step is already active, and GamePause turns them off and on. Update sets their alpha each
 * frame between GameStart and GameOver.
 */
using UnityEngine;
using RadicalLibrary;

public class ComboGroup : BaseMonoBehaviour, IEventListener
{
    private UIWidget[] widgets;

    private bool gameOver;

    private bool gameStarted;

    /// <summary>
    /// Easing curve applied to the remaining combo time when widget alpha is computed.
    /// </summary>
    public EasingType easyType;

    public Combo combo;

    public ComboBonus comboBonus;

    public FeverNumber feverNumber;

    private GameData gameData;

    void Awake()
    {
        EventManager.instance.AddListener(this, Events.GameOver);
        EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.GamePause);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        widgets = GetComponentsInChildren<UIWidget>();
    }

    #region IEventListener members

    public bool HandleEvent(IEvent evt)
    {
        Events ev = EnumHelper.Parse<Events>(evt.GetName());
        switch (ev)
        {
            case Events.GameOver:
                gameOver = true;
                break;
            case Events.GameStart:
                gameStarted = true;
                break;
            case Events.GamePause:
                // Disabling the widgets hides them for the pause without touching their alpha, so
                // they come back as they were.
                bool paused = (bool)evt.GetData();
                foreach (UIWidget w in widgets)
                {
                    w.enabled = !paused;
                }
                break;
            case Events.Data_Initialized:
                GameContext context = evt.GetData() as GameContext;
                gameData = context.GameData;
                if (gameData.Combo > 0 || gameData.FeverStep > 0)
                {
                    UpdateComboGroup();
                }
                break;
            default:
                break;
        }

        return false;
    }

    private void UpdateComboGroup()
    {
        foreach (UIWidget w in widgets)
        {
            w.alpha = 1;
        }
    }

    #endregion

    #region MonoBehaviour members

    void Update()
    {
        // Alpha follows the timer only while play is active; before GameStart and after GameOver
        // the widgets keep their last alpha.
        if (gameStarted && !gameOver)
        {
            if (gameData != null && (gameData.Combo > 0 || gameData.FeverStep > 0))
            {
                for (int i = 0; i < widgets.Length; i++)
                {
                    // Every widget gets the same eased value of ComboTimePercent; with no combo
                    // and no fever step this is skipped and alpha stays unchanged.
                    widgets[i].alpha = Easing.EaseOut(gameData.ComboTimePercent, easyType);
                }
            }
        }
    }

    #endregion
}
