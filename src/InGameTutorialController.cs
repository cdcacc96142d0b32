/*
 * Runs the in-game tutorial as a state machine whose state is saved on the player. Each State
 * value has a coroutine, and the drag steps also have an update method. Each step waits for UI
 * panels, game events or scene loads, limits which buttons work, places pointer markers and plays
 * dialog read from text resources, then moves on through ChangeState. Map steps usually wait for
 * the background manager's onBack and then guide the player through menus. In-game steps hook the
 * scene loader so that leaving a stage rolls back to the step before it and a cleared stage
 * advances on the next scene load. HandleEvent only sets flags that the coroutines poll, and the
 * last map step marks the tutorial finished and destroys the controller.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One controller exists at a time. Instance builds it from a prefab and OnAwake keeps it across
/// scene loads. currentState from the base class is the step now running, while
/// player.TutorialState is the step a new controller resumes from. No code in this class calls the
/// *_EnterState coroutines directly, so assigning currentState is the only way it moves between
/// them.
/// </summary>
public class InGameTutorialController : StateMachineBehaviourEx, IEventListener
{
    /// <summary>
    /// Members run in tutorial order. Each one starts a coroutine of the same name with _EnterState
    /// added. Numbering starts at 0 with Initial and each later member is one higher, so a member
    /// inserted in the middle renumbers every member after it.
    /// </summary>
    public enum State
    {
        Initial = 0,

        PlayerNamed,

        StatusGuest,

        ThreeCardsRecieved,

        BandSetted,
        
        EnterFirstStage,

        EnterFirstStage_Part2,

        EnterFirstStage_Part3,

        WaitingFirstStageClear,

        /// <summary>
        /// Entered when a scene starts loading after stage 1 ends cleared. It covers the time
        /// between that load and the map coming back.
        /// </summary>
        FirstStageCleared_ResultPage,

        FirstStageCleared,

        BatonSetted,

        EnterSecondStage,

        EnterSecondStage_Part2,

        EnterSecondStage_Part3,

        WaitingSecondStageClear,

        SecondStageCleared,

        SecondStageCleared_Part2,

        BatonUpgraded,

        EnterThirdStage,

        EnterThirdStage_Part2,

        EnterThirdStage_Part3,

        WaitingThirdStageCleared,

        ThirdStageCleared,

        EnterForthStage,

        WaitingForthStageCleared,

        ForthStageCleared,

        MeladianStoneRecieved,

        MusicianCardBought,

        FeaturingChose,

        EnterEighthStage,

        WaitingEighthStageCleared,

        EighthStageCleared,

        EnterTwelveStage,

        EnterTwelveStage_Part2,

        TwelveStageCleared,

        EnterThirteenStage,

        EnterThirteenStage_Part2,

        ThirteenStageCleared,

        EnterForteenStage,

        ForteenStageCleared,

        SecondPhantomKeyCardRecieved,

        PhantomKeyCardConsumed,

        EnterSixteenStage,

        EnterSixteenStage_Part2,

        PurpleCardRecieved,

        PurpleCardSetted,

        IntroductionToWorldBoss,

        /// <summary>
        /// Entered when any scene other than PatchScene starts loading during the world boss
        /// introduction. The next scene load goes back to IntroductionToWorldBoss.
        /// </summary>
        WaitingForWorldBoss
    }

    public const string STATE_KEY = "InGameTutorialController_State";

    /// <summary>
    /// Resources path of the prefab that Instance instantiates. The prefab must carry this
    /// component, because Instance reads the controller back with GetComponent.
    /// </summary>
    private const string PREFAB_PATH = "Tutorial/Prefabs/InGameTutorial/InGameTutorialController";

    /// <summary>
    /// Resources path of the effect container. Its children PushParent, Here_MM_Parent and
    /// Here_MM_Reflect_Parent become the three pointer markers used by every step.
    /// </summary>
    private const string EFFECT_PREFAB_PATH = "Tutorial/Prefabs/InGameTutorial/InGameTutorialControllerEffects";

    /// <summary>
    /// Set lazily by Instance. A destroyed Unity object compares equal to null, so once the
    /// controller destroys its own GameObject the next Instance access builds a new controller, and
    /// that controller resumes from the saved state.
    /// </summary>
    private static InGameTutorialController instance;

    private string FACEBOOK_PATH = "Facebook/";

    /// <summary>
    /// Prefix for the dialog JSON text assets read by LoadDataFromText. For example,
    /// "Chapter1_Dialog5" resolves to Tutorial/Texts/Chapter1_Dialog5.
    /// </summary>
    private string FILE_PATH = "Tutorial/Texts/";

    /// <summary>
    /// Prefix added by GetStringLoadPrefab. Every panel, effect and sprite that a step loads by
    /// short name, such as "Let's Go" or "Spore", is looked up under this folder.
    /// </summary>
    private string RESOURCE_PATH = "Tutorial/Prefabs/InGameTutorial/";

    /// <summary>
    /// Filled once from the player's stored state when the component is constructed. Nothing in
    /// this class writes it again, so it does not follow later ChangeState calls.
    /// </summary>
    public string CurrentStateShow = Player.Instance.TutorialState.ToString();

    /// <summary>
    /// Assigned on the prefab. CreateEffect instantiates it on the board cells the player has to
    /// line up during a drag step.
    /// </summary>
    public GameObject floorMarkPrefab;

    /// <summary>
    /// Assigned on the prefab. It marks the cells whose stones the drag step is meant to move.
    /// </summary>
    public GameObject runningLightPrefab;

    /// <summary>
    /// Board effects made for the current drag step. DestroyEffectList destroys them and clears the
    /// list. The stage reset methods call it only when the list is non-empty.
    /// </summary>
    private List<GameObject> floorMarks = new List<GameObject>();

    /// <summary>
    /// Running light effects for the current drag step. They are kept and cleared the same way as
    /// floorMarks.
    /// </summary>
    private List<GameObject> runningLights = new List<GameObject>();

	// Common things.
	private GameObject effectParent;
    /// <summary>
    /// Main pointer marker, moved onto the control the player must touch next. It is a child of
    /// effectParent, except while stage 1 parents it under the enemy timer UI.
    /// </summary>
    private GameObject here_MM;
    /// <summary>
    /// Second pointer marker, used for the setting button, the baton slot and the store.
    /// SettingButtonTemporaryDelegate hides it when the head disc button is clicked.
    /// </summary>
    private GameObject here_MM_Reflect;
    /// <summary>
    /// Press marker. It is placed a little above buttons, usually by adding 0.15 or 0.16 to the y
    /// of the button's position.
    /// </summary>
    private GameObject push;
    private Transform pushTransform;

    /// <summary>
    /// Cached together with pushTransform by CreateInGameTutorialEffects. These transforms belong
    /// to the current effectParent and are replaced whenever the container is rebuilt.
    /// </summary>
    private Transform here_MM_Transform;
    private Transform here_MM_Reflect_Transform;

    private ScaleTransform scaleTransformController;

    /// <summary>
    /// Scratch position shared by the steps and their callbacks. Each use reads a button position
    /// into it and offsets it before placing a marker, so its value means nothing from one use to
    /// the next.
    /// </summary>
    private Vector3 tempEffectPos;

    /// <summary>
    /// Cached in Start. ChangeState and the direct TutorialState writes that record progress ahead
    /// of currentState both go through this reference.
    /// </summary>
    private Player player;
    /// <summary>
    /// Cached in Start. Its onSceneLoadStartedListeners and onSceneLoadedListeners carry every
    /// stage entry, leave and clear handler in this class.
    /// </summary>
    private SceneLoader sceneLoader;
    /// <summary>
    /// Holds the most recent error popup, from either the name input or the starter character
    /// request.
    /// </summary>
    private PopupWindow popUpWindow;

    /// <summary>
    /// Looked up again by SetUIRoot on every CreateInGameTutorialEffects call, because the map and
    /// the game scenes each bring their own UI root.
    /// </summary>
    private GameObject uiRoot;
    /// <summary>
    /// Dimmed backdrop behind the name input and the three card panels. The TweenAlpha components
    /// on its Background child are read into backgroundTweenAlphas.
    /// </summary>
    private GameObject panelBackground;

    // Variables for Name input.
    private GameObject nameInputPanel;
    /// <summary>
    /// The Textbox under NameInputBoxAnchor. onClickOkButtonNameInput reads the InputBox label and
    /// the OkButton from it.
    /// </summary>
    private GameObject nameInputBox;

    // variables for ThreeCardPanel
    private GameObject threeCardPanel;
    /// <summary>
    /// The Window child of the three card popup. It holds the CenterOKButton and the TweenScale
    /// components used to close the popup.
    /// </summary>
    private GameObject threeCardPanelTexture;

    /// <summary>
    /// The deck tab panel that the steps attach callbacks to. Before each use the steps read it
    /// again from DeckMainPanel.DeckTabMainPanel instead of keeping the old reference.
    /// </summary>
    private GUIDeckTabMainPanel deckTabMainPanel;
    /// <summary>
    /// Main map background manager. Start sets it, and most map steps set it again after
    /// InstanceExists turns true, so they use the instance of the map that has just loaded.
    /// </summary>
    private GUIServiceBackgroundManager backGroundManager;
    private GUIResultBackgroundManager resultManager;
    /// <summary>
    /// Dialog lines parsed from the current JSON text. Each dialog step overwrites it right before
    /// calling StoryPanelNew.Show.
    /// </summary>
    private List<StoryConversation> storyConversations;
    /// <summary>
    /// TweenScale components of the name box. Index 1 is played forward when the server accepts the
    /// name.
    /// </summary>
    private TweenScale[] nameTweenScales;
    /// <summary>
    /// TweenScale components of the three card window. Index 1 is played forward when the player
    /// confirms the cards.
    /// </summary>
    private TweenScale[] threeCardTweenScales;
    /// <summary>
    /// TweenAlpha components of the backdrop. Index 1 fades it out before it is destroyed.
    /// </summary>
    private TweenAlpha[] backgroundTweenAlphas;

    // Variables for Stage relevant.
    private bool GameStarted = false;
    /// <summary>
    /// Set by HandleEvent on Enemy_Appear_Animation_Finished. The steps clear it before waiting, so
    /// only an appearance after that point ends the wait.
    /// </summary>
    private bool EnemyAppeared = false;
    /// <summary>
    /// True once a stage scene has finished loading in this run. In-game steps read it to tell two
    /// cases apart. True means a direct hand-over from the previous step, with setup already done.
    /// False means a resume, so the step waits for the load and redoes the setup. ResetFlagShip
    /// clears it.
    /// </summary>
    private bool LoadFinished = false;
    /// <summary>
    /// Set by OnSceneStartLoadDelegate and cleared by ResetFlagShip.
    /// </summary>
    private bool StartLoad = false;

    /// <summary>
    /// Set from the loading box's onInit after the three card panel is confirmed.
    /// StatusGuest_EnterState waits on it before opening the gacha hall.
    /// </summary>
    private bool didRecieve3Cards = false;
    /// <summary>
    /// True between the InstantKill_Activated and InstantKill_Finished events. The stage 12 and 16
    /// scenes wait until it is false before they go on with time stopped.
    /// </summary>
    private bool isWaitForInstantKill = false;
    /// <summary>
    /// Blocks repeated name submissions while a request is pending. Only dismissing the error popup
    /// clears it, because on success the whole name panel is destroyed.
    /// </summary>
    private bool isButtonLock = false;
    /// <summary>
    /// Set when the name is accepted, so PlayerNamed skips its wait for onBack. The other from-
    /// flags below do the same job for later steps.
    /// </summary>
    private bool isFromInit = false;
    /// <summary>
    /// Set when the guest path is chosen, so StatusGuest skips its wait for onBack after a direct
    /// hand-over.
    /// </summary>
    private bool isFromPlayerName = false;

    /// <summary>
    /// Starter characters returned by GetStartCharacters. They are passed to the gacha hall panel
    /// when it fades in.
    /// </summary>
    private List<Character> startCharacters;
    /// <summary>
    /// Loading box created when the three card window closes. The gacha hall's onInitialized fades
    /// it out.
    /// </summary>
    private GUIEvolutionLoading loadingPanel;

    // Movement part
    private Vector3 previousPosition;
    /// <summary>
    /// The row or column index the drag step accepts. A touch on any other index is ignored.
    /// </summary>
    private int mFixedIndex;
    /// <summary>
    /// True for a row drag measured on the mouse x axis. False for a column drag measured on the y
    /// axis.
    /// </summary>
    private bool mIsFixedRow;
    /// <summary>
    /// True while the correct row or column is held down.
    /// </summary>
    private bool mSelected;
    /// <summary>
    /// Distance moved so far, as last returned by MoveRow or MoveColumn. It is rounded on release
    /// and compared with mFixedUnits.
    /// </summary>
    private float moveUnits;
    /// <summary>
    /// Sign the mouse movement must have. Movement with the other sign is ignored.
    /// </summary>
    private bool mIsPositiveDirection;
    /// <summary>
    /// The whole number of units the drag must end on.
    /// </summary>
    private int mFixedUnits;
    /// <summary>
    /// Slide hint that is shown while the player is not dragging and hidden while they drag.
    /// </summary>
    private GameObject mObjectToActive;
    /// <summary>
    /// State assigned to currentState when the drag succeeds. That assignment skips ChangeState, so
    /// player.TutorialState is written separately, either before the drag starts or at the start of
    /// the next step.
    /// </summary>
    private State mNextStep;
    /// <summary>
    /// Gate for MovementTutorial_Update. It is true from MovementTutorial_EnterState until a drag
    /// succeeds.
    /// </summary>
    private bool movementStarted = false;

    // Variables for Stage1.
    private bool isFromStatusGuest = false;
    /// <summary>
    /// Set by HandleEvent when the enemy attacks during EnterFirstStage_Part2. The step's loop
    /// reads it and clears it again.
    /// </summary>
    private bool s1p2EnemyAttacked = false;

    // Variables for Stage2.
    private GameObject push_GamePlay;
    /// <summary>
    /// Hint created after dialog 10 in stage 2 and destroyed once the featuring skill has finished.
    /// </summary>
    private GameObject slide_Tutorial_32;
    /// <summary>
    /// Featuring hint shown during dialog 9. ResetEnterSecondStageState destroys it if the player
    /// leaves early.
    /// </summary>
    private GameObject featHere;
    /// <summary>
    /// Set by HandleEvent on Featuring_Skill_Finished, but only while the state is
    /// EnterSecondStage_Part2.
    /// </summary>
    private bool s2FeaturingActivated = false;

    // Variables for Stage3.
    private bool didMainMapLoadFinish = false;

    /// <summary>
    /// Slide hint for the column drag of stage 3, passed to MovementTutorial_EnterState.
    /// </summary>
    private GameObject slide_Tutorial_39;

    /// <summary>
    /// Slide hint for the row drag of stage 3.
    /// </summary>
    private GameObject slide_Tutorial_40;
    /// <summary>
    /// Set by HandleEvent on Skill_Activated_Animation_Finished during the two later stage 3 parts.
    /// Those parts wait on it after the board fits the drag.
    /// </summary>
    private bool skillEffectFinished = false;

    // Variables for Stage4.
    private bool s4Boss = false;

    // Variables for Stage7.
    private bool didComeFromForthStageCleared = false;

    // Variables for Stage8.
    private bool s8Boss = false;

    // Variables for Stage12.
    private bool s12Boss = false;

    /// <summary>
    /// Set by HandleEvent for an Enemy_Death while the state is EnterTwelveStage and s12Boss is
    /// already true.
    /// </summary>
    private bool s12BossDeath = false;

    // Variables for Stage13.
    private bool s13LastEnemy = false;

    /// <summary>
    /// Set by HandleEvent for an Enemy_Death while the state is EnterThirteenStage and s13LastEnemy
    /// is true.
    /// </summary>
    private bool s13LastEnemyDeath = false;

    // Variables for Stage14.
    private bool s14LastEnemy = false;

    /// <summary>
    /// Set by HandleEvent for an Enemy_Death while the state is EnterForteenStage and s14LastEnemy
    /// is true.
    /// </summary>
    private bool s14LastEnemyDeath = false;
    /// <summary>
    /// Lets SecondPhantomKeyCardRecieved skip its onBack wait after a direct hand-over from
    /// ForteenStageCleared.
    /// </summary>
    private bool fromStage14Cleared = false;

    // Variables for Stage16.
    private bool s16LastEnemy = false;

    /// <summary>
    /// Set by HandleEvent for an Enemy_Death while the state is EnterSixteenStage and s16LastEnemy
    /// is true.
    /// </summary>
    private bool s16LastEnemyDeath = false;

    // Variable for transient features.
    private bool fromStagePurpleCardSetted = false;

    /// <summary>
    /// Returns the live controller or builds one from PREFAB_PATH. If the prefab is missing it logs
    /// a warning and returns null, so callers must handle a null result.
    /// </summary>
    public static InGameTutorialController Instance
    {
        get {
            if (instance == null)
            {
                var prefab = Resources.Load<GameObject>(PREFAB_PATH);
                if (prefab == null)
                {
                    Debug.LogWarning("Tutorial/Prefabs/InGameTutorial/InGameTutorialController resource does not exists!");
                    return null;
                }
                var go = Instantiate(prefab) as GameObject;
                instance = go.GetComponent<InGameTutorialController>();
            }
            return instance;
        }
    }

    /// <summary>
    /// Keeps the controller across scene loads. The scene load listeners and the in-game steps rely
    /// on this. The marker container is parented to a scene UI root instead, so it is not kept the
    /// same way.
    /// </summary>
    protected override void OnAwake()
    {
        SceneLoader.DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Writes the state to the player, switches currentState, then saves, in that order, so the
    /// saved value matches the step that is now running. Several steps write player.TutorialState
    /// alone to record progress ahead of currentState, and no Player.Save call follows those writes
    /// in this class.
    /// </summary>
    private void ChangeState(State state)
    {
        player.TutorialState = state;
        currentState = state;
        Player.Save();
    }

    /// <summary>
    /// Turns both header buttons on or off together. Most panel start callbacks call it with false
    /// again, which keeps both buttons off after each panel opens.
    /// </summary>
    private void SetEnableHomeAndSettingButton(bool status)
    {
        backGroundManager.SetEnableHomeButton(status);
        backGroundManager.SetEnableSettingButton(status);
    }

    /// <summary>
    /// Prefers the object tagged Top_UIRoot and falls back to the main map root found by name. If
    /// neither exists, uiRoot is null and building the marker container throws when it is parented.
    /// </summary>
    private void SetUIRoot()
    {
        uiRoot = GameObject.FindWithTag("Top_UIRoot");
        if (uiRoot == null)
        {
            uiRoot = GameObject.Find("MainMapUIRoot(Clone)");
        }
    }

    /// <summary>
    /// Builds the marker container once per scene. It is parented under uiRoot, so it is destroyed
    /// with that scene's UI, and Unity's null check then lets the next call build it again.
    /// layerName applies only at creation, so a later call with another layer leaves an existing
    /// container on its first layer.
    /// </summary>
    private void CreateInGameTutorialEffects(string layerName)
    {

        // Runs on every call, even when the container already exists, because the dialog and panel
        // code read uiRoot right after this call.
        SetUIRoot();

        if (effectParent == null)
        {
            // The field briefly holds the loaded prefab and is then replaced by its instance.
            effectParent = Resources.Load<GameObject>(EFFECT_PREFAB_PATH);
            effectParent = Instantiate(effectParent) as GameObject;
            NGUITools.SetLayer(effectParent, LayerMask.NameToLayer(layerName));
            effectParent.transform.parent = uiRoot.transform;

            Transform tempTransform = effectParent.transform;
            tempTransform.localScale = new Vector3(480f, 480f, 480f);

            // FindChild returns null for a missing child, so renaming one of these three children
            // in the prefab makes .gameObject throw here.
            push = tempTransform.FindChild("PushParent").gameObject;
            here_MM = tempTransform.FindChild("Here_MM_Parent").gameObject;
            here_MM_Reflect = tempTransform.FindChild("Here_MM_Reflect_Parent").gameObject;

            pushTransform = push.transform;
            here_MM_Transform = here_MM.transform;
            here_MM_Reflect_Transform = here_MM_Reflect.transform;
        }
    }

    /// <summary>
    /// Hides the reflect marker on a head disc click and then removes one subscription of itself
    /// from that button.
    /// </summary>
    private void SettingButtonTemporaryDelegate()
    {
        here_MM_Reflect.SetActive(false);
        backGroundManager.HeadDiscButton.onClick -= SettingButtonTemporaryDelegate;
    }

    /// <summary>
    /// One-shot scene-loaded handler for resumed in-game steps. It marks the load as done and
    /// starts listening for GameStart, because those steps wait for the game to begin before
    /// freezing it.
    /// </summary>
    private void OnSceneLoadGameStartDelegate()
    {
        LoadFinished = true;

        EventManager.instance.AddListener(this, Events.GameStart);

        sceneLoader.onSceneLoadedListeners -= OnSceneLoadGameStartDelegate;
    }

    /// <summary>
    /// One-shot scene-loaded handler that only marks the load as done and then removes itself.
    /// </summary>
    private void OnSceneLoadFinishDelegate()
    {
        LoadFinished = true;

        sceneLoader.onSceneLoadedListeners -= OnSceneLoadFinishDelegate;
    }

    /// <summary>
    /// One-shot scene-load-start handler that only sets StartLoad.
    /// </summary>
    private void OnSceneStartLoadDelegate()
    {
        StartLoad = true;

        sceneLoader.onSceneLoadStartedListeners -= OnSceneStartLoadDelegate;
    }

    /// <summary>
    /// Clears the per-scene flags, so the next in-game step treats its scene as not yet loaded and
    /// waits for the load event again. It runs when a stage is left or cleared.
    /// </summary>
    private void ResetFlagShip()
    {
        LoadFinished = false;
        GameStarted = false;
        EnemyAppeared = false;
        StartLoad = false;
    }

    /// <summary>
    /// Caches the shared services and restores currentState from the player's stored TutorialState,
    /// so a new controller resumes at the last saved step.
    /// </summary>
    private void Start()
    {
        player = Player.Instance;
        sceneLoader = DynamicSingleton<SceneLoader>.Instance;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        currentState = Player.Instance.TutorialState;
        scaleTransformController = gameObject.GetComponent<ScaleTransform>();
    }

    #region State Initial
    /// <summary>
    /// First step. It pins the back handler so the map buttons stay off, sends the player's sex,
    /// plays the opening dialog, then builds the backdrop and the name input panel. The coroutine
    /// ends with the name panel open. The move to PlayerNamed happens in onClickOkButtonNameInput
    /// after the name is accepted.
    /// </summary>
    private IEnumerator Initial_EnterState()
    {
        Debug.Log("Initial");

        bool finished = false;

        // This back handler only disables buttons. It does not end any wait, unlike the ones in
        // later steps.
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            backGroundManager.SetEnableSettingButton(false);
        };

        // The result is ignored, so the tutorial continues whether or not the update succeeds.
        GameServiceFactory.Get().UpdateSex(player.PlayerSex, delegate(string error) {
            // Do Nothign now!
        });

        CreateInGameTutorialEffects("UILayer");

        // Each dialog step parses its own JSON text before showing the story panel. A missing text
        // asset throws inside LoadDataFromText.
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog1"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        // Waits frame by frame on the flag set by the panel's onFinished. Every dialog in this
        // class uses the same polling pattern.
        while (!finished)
        {
            yield return null;
        }

        // Create Panel Backgrouind.
        panelBackground = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("BackgroundPanel"))) as GameObject;
        panelBackground.transform.parent = uiRoot.transform;
        panelBackground.transform.localScale = new Vector3(1f, 1f, 1f);
        backgroundTweenAlphas = panelBackground.transform.FindChild("Background").GetComponents<TweenAlpha>();

        // Create Name Input Panel.
        nameInputPanel = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("NameInputPanel"))) as GameObject;
        nameInputPanel.transform.parent = uiRoot.transform;
        nameInputPanel.transform.localScale = new Vector3(1f, 1f, 1f);
        nameInputBox = nameInputPanel.transform.FindChild("NameInputBoxAnchor").FindChild("Textbox").gameObject;
        // The OK button sends the typed name. See onClickOkButtonNameInput.
        UIEventListener.Get(nameInputBox.transform.FindChild("OkButton").gameObject).onClick += onClickOkButtonNameInput;
        nameTweenScales = nameInputBox.GetComponents<TweenScale>();
        yield break;
    }

    /// <summary>
    /// Sends the typed name once. An empty name, or a request still pending, makes the click do
    /// nothing. On success the box scales out, the status bar takes the name, the panel is
    /// destroyed and the state moves to PlayerNamed with isFromInit set. On failure a popup shows
    /// the localized status, and dismissing it unlocks the button.
    /// </summary>
    public void onClickOkButtonNameInput(GameObject okButton)
    {
        string name = nameInputBox.transform.FindChild("InputBox").gameObject.GetComponent<UILabel>().text;
        // The lock is taken before the request, so a second tap during the request is ignored.
        if (name.Length > 0 && !isButtonLock)
        {
            isButtonLock = true;
            GameServiceFactory.Get().UpdateUsername(name, delegate(string status) {
                if (status == null)
                {
                    nameTweenScales[1].PlayForward();
                    
                    // The name is applied and the panel destroyed only after the closing tween
                    // ends, then the state changes.
                    nameTweenScales[1].SetOnFinished(delegate {
                        backGroundManager.PlayerStatusBar.Username = name;
                        Destroy(nameInputPanel);
                        isFromInit = true;

                        ChangeState(State.PlayerNamed);
                    });
                }
                else
                {
                    // The popup body shows the status string the service returned, used as a
                    // localization key.
                    popUpWindow = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_ONLY, true, true, 1);
                    popUpWindow.headerLabel.text = Localization.Get("register_code_error");
                    popUpWindow.descriptionLabel.text = Localization.Get(status);
                    popUpWindow.onSelected = delegate (bool ok) {
                        isButtonLock = false;
                    };
                }
            });
        }
    }
    #endregion

    #region State Player Named
    /// <summary>
    /// Opens the account connect popup (ConnectFBManager) over the backdrop. Closing it without
    /// binding a new account keeps the player as a guest and moves to StatusGuest. Binding a new
    /// account loads the patch scene and destroys this controller, and the stored state stays
    /// PlayerNamed.
    /// </summary>
    private IEnumerator PlayerNamed_EnterState()
    {
        // The state is sent to the server and the result is ignored, as in most steps below.
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        // Destroy takes effect at the end of the frame, so after a direct hand-over this loop
        // waits until the name panel is really gone.
        while (nameInputPanel != null)
        {
            yield return null;
        }

        bool finished = false;

        backGroundManager.onBack = delegate {
            finished = true;
            backGroundManager.SetEnableAllButtonOnMap(false);
            backGroundManager.SetEnableSettingButton(false);
        };

        // When the step is resumed instead of reached from the name input, the map must report
        // onBack before the popup appears.
        if (!isFromInit)
        {
            while (!finished)
            {
                yield return null;
            }
        }

        CreateInGameTutorialEffects("UILayer");

        // Create Panel Backgrouind.
        if (panelBackground == null)
        {
            // Built here only on a resume. After a direct hand-over the backdrop from Initial is
            // reused.
            panelBackground = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("BackgroundPanel"))) as GameObject;
            panelBackground.transform.parent = uiRoot.transform;
            panelBackground.transform.localScale = new Vector3(1f, 1f, 1f);
            backgroundTweenAlphas = panelBackground.transform.FindChild("Background").GetComponents<TweenAlpha>();
        }

        // OnBindNewUser only sets a local flag. The decision is made when the popup finishes
        // closing.
        ConnectFBManager fbManager = ConnectFBManager.ShowConnectFacebook(uiRoot, true, false);
        bool isBindNewUser = false;
        fbManager.OnBindNewUser = delegate {
            isBindNewUser = true;
        };
        // The backdrop is destroyed on both branches, and the controller only on the new-account
        // branch.
        fbManager.OnCloseFinished = delegate {
            if (!isBindNewUser)
            {
                isFromPlayerName = true;
                ChangeState(State.StatusGuest);
                Destroy(panelBackground);
            } else {
                // Forcing Go to PatchScene.
                DynamicSingleton<SceneLoader>.Instance.LoadPatchScene();
                Destroy(panelBackground);
                Destroy(gameObject);
            }
        };
        yield return null;
    }
    #endregion

    #region State Three Card
    // Choose three cards of musicians
    public void OnClickOkThreeCardPanel(GameObject okButton)
    {
        // Fades the backdrop out and destroys it when the fade ends.
        backgroundTweenAlphas[1].PlayForward();
        backgroundTweenAlphas[1].SetOnFinished(delegate {
            Destroy(panelBackground);
        });
        // After the card window scales out, a loading box is created and its FadeIn is called with
        // float.MaxValue. Its onInit sets didRecieve3Cards, which releases StatusGuest_EnterState.
        threeCardTweenScales[1].PlayForward();
        threeCardTweenScales[1].SetOnFinished(delegate {
            // The loading box is kept in loadingPanel so the gacha hall step can fade it out
            // later.
            loadingPanel = backGroundManager.CreateLoadingBox();
            loadingPanel.onInit = delegate {
                didRecieve3Cards = true;
            };
            // The card window is destroyed in the same callback, after the loading box is
            // requested.
            loadingPanel.FadeIn(float.MaxValue, false, null);
            Destroy(threeCardPanel);
        });
    }

    /// <summary>
    /// Requests the starter characters. On success it shows the backdrop and the three card popup,
    /// keeps the list for the gacha hall and records ThreeCardsRecieved on the player ahead of
    /// currentState. On error, dismissing the popup calls this method again, so the request is
    /// retried with no limit.
    /// </summary>
    private void GetStartCharacter()
    {
        DynamicSingleton<DataManager>.Instance.GetStartCharacters(delegate(string error, List<Character> characters) {
            // The panels exist only on the success branch, so the OK click that ends the wait can
            // only come after a successful fetch.
            if (error == null)
            {
                panelBackground = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("BackgroundPanel"))) as GameObject;
                panelBackground.transform.parent = uiRoot.transform;
                panelBackground.transform.localScale = new Vector3(1f, 1f, 1f);
                backgroundTweenAlphas = panelBackground.transform.FindChild("Background").GetComponents<TweenAlpha>();

                threeCardPanel = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("ThreeCardPopUp"))) as GameObject;
                threeCardPanel.transform.parent = uiRoot.transform;
                threeCardPanel.transform.localScale = new Vector3(1f, 1f, 1f);
                threeCardPanel.transform.localPosition = Vector3.zero;
                threeCardPanelTexture = threeCardPanel.transform.FindChild("Window").gameObject;
                UIEventListener.Get(threeCardPanelTexture.transform.FindChild("CenterOKButton").gameObject).onClick += OnClickOkThreeCardPanel;

                threeCardTweenScales = threeCardPanelTexture.GetComponents<TweenScale>();
                // Stored ahead of currentState, which stays StatusGuest until the gacha hall
                // closes.
                player.TutorialState = State.ThreeCardsRecieved;
                startCharacters = characters;
                GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
                    // Do Nothing now!
                });
            }
            else
            {
                // The error popup only retries; it offers no other way out of this step.
                popUpWindow = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_ONLY, true, true, 1);
                popUpWindow.descriptionLabel.text = Localization.Get("get_start_character_error");
                popUpWindow.onSelected = delegate (bool ok) {
                    GetStartCharacter();
                };
            }
        });
    }

    /// <summary>
    /// Plays the second dialog, fetches and shows the three starter cards and waits for the loading
    /// box. Two seconds later it opens the gacha hall with those characters. The main sound is
    /// lowered while the hall is open and restored when it closes. The state then moves to
    /// ThreeCardsRecieved with isFromStatusGuest set.
    /// </summary>
    private IEnumerator StatusGuest_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Status Guest");

        bool finished = false;

        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableSettingButton(false);
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        // Skips the onBack wait after a direct hand-over from PlayerNamed.
        if (!isFromPlayerName)
        {
            while (!finished)
            {
                yield return null;
            }
        }

        CreateInGameTutorialEffects("UILayer");

        // The same flag is reused for the dialog wait, so it is reset first.
        finished = false;

        startCharacters = new List<Character>();

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog2"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Cleared before the fetch, so a value left from an earlier run cannot end the wait early.
        didRecieve3Cards = false;

        GetStartCharacter();

        // Ends when the loading box created by OnClickOkThreeCardPanel reports onInit.
        while (!didRecieve3Cards)
        {
            yield return null;
        }

        // A fixed two second pause between the card confirmation and the gacha hall.
        yield return new WaitForSeconds(2f);

        finished = false;

        GUIGachaHallMainPanel gachaHallMainPanel = backGroundManager.CreateGachaHallPanel();
        // The loading box from the card confirmation stays up until the hall reports it has
        // initialised.
        gachaHallMainPanel.onInitialized = delegate {
            loadingPanel.FadeOut();
        };
        // Sound is lowered before FadeIn and raised again in onCloseFinished.
        backGroundManager.SleepMainSound(_delay: 0.15f);
        gachaHallMainPanel.FadeIn(startCharacters);
        gachaHallMainPanel.onCloseFinished = delegate {
            backGroundManager.WakeUpMainSound(0.35f, 0.05f);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Lets ThreeCardsRecieved skip its own onBack wait.
        isFromStatusGuest = true;
        ChangeState(State.ThreeCardsRecieved);
    }
    #endregion

    #region State Three Card Recieved
    /// <summary>
    /// Guides filling three musician slots: the Band button, then for each of the red, green and
    /// blue slots the slot itself, item 1 in the selection list and its Select button. Afterwards
    /// it arms the deck tab to point at the setting button and moves to BandSetted without waiting
    /// for that to happen.
    /// </summary>
    private IEnumerator ThreeCardsRecieved_EnterState()
    {
        Debug.Log("Three Card Recieved");

        bool finished = false;

        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            backGroundManager.SetEnableSettingButton(false);
            finished = true;
        };

        // Skips the onBack wait after a direct hand-over from StatusGuest.
        if (!isFromStatusGuest)
        {
            while (!finished)
            {
                yield return null;
            }
        }

        CreateInGameTutorialEffects("UILayer");
        finished = false;
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog3"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Press marker 0.16 above menu button 0, the Band button that the lines below enable.
        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapMenuButtonPos(0);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.16f, tempEffectPos.z);
        finished = false;

        // Home and setting are turned off first, then only Band is enabled.
        SetEnableHomeAndSettingButton(false);
        backGroundManager.SetEnableBandButton(true);
        // Clicking Band ends the wait and hides the marker.
        backGroundManager.GetBandButton().onClicked += delegate(GUIMainShortcutIcons button) {
            finished = true;
            push.SetActive(false);
        };

        while (!finished)
        {
            yield return null;
        }

        // Each panel level is polled until it exists, because callbacks can only be attached to an
        // existing panel.
        while (backGroundManager.DeckMainPanel == null)
        {
            yield return null;
        }
        GUIDeckMainPanel deckMainPanel = backGroundManager.DeckMainPanel;

        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }

        // One pass per colour. i = 0, 1, 2 selects the red, green and blue slot and
        // GetMusicianSlot(i). The deck tab is read again on each pass, so the callbacks land on
        // the current panel.
        for(int i=0; i<3; i++)
        {
            finished = false;
            deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
            // Each pass waits for the deck tab's start, then switches all its buttons off before
            // enabling one slot.
            deckTabMainPanel.onStartFinished = delegate {
                deckTabMainPanel.SetEnableAllButtons(false);
                SetEnableHomeAndSettingButton(false);
                finished = true;
            };
            while (!finished)
            {
                yield return null;
            }

            // Exactly one coloured slot is enabled per pass, and the marker goes to the matching
            // slot position.
            if (i == 0)
            {
                deckTabMainPanel.SetEnableRedMusicianSlot(true);
                here_MM.SetActive(true);
                here_MM_Transform.position = deckTabMainPanel.GetMusicianSlot(0);
            }
            else if (i == 1)
            {
                deckTabMainPanel.SetEnableGreenMusicianSlot(true);
                here_MM.SetActive(true);
                here_MM_Transform.position = deckTabMainPanel.GetMusicianSlot(1);
            }
            else if (i == 2)
            {
                deckTabMainPanel.SetEnableBlueMusicianSlot(true);
                here_MM.SetActive(true);
                here_MM_Transform.position = deckTabMainPanel.GetMusicianSlot(2);
            }

            // The selection panel appears once the highlighted slot is tapped.
            while (deckTabMainPanel.DeckSelectMusicianPanel == null)
            {
                yield return null;
            }
            finished = false;
            here_MM.SetActive(false);
            // The marker is hidden until the list's start callback places it on item slot 1.
            GUIDeckSelectMusicianPanel deckSelectMusicianPanel = deckTabMainPanel.DeckSelectMusicianPanel;
            deckSelectMusicianPanel.onStartFinished = delegate {
                SetEnableHomeAndSettingButton(false);
                // Only item slot 1 can be chosen. Pressing and sorting are turned off.
                deckSelectMusicianPanel.SetEnableItemSlot(1, true);
                deckSelectMusicianPanel.SetEnableItemPress(false);
                deckSelectMusicianPanel.SetEnableSortButton(false);
                here_MM.SetActive(true);
                here_MM_Transform.position = deckSelectMusicianPanel.GetMusicianSlot(1);
            };
            // Every dialog button except Select is locked and the blur and info presses are
            // blocked, so Select is the only way forward.
            deckSelectMusicianPanel.onSelected = delegate(GUIMsgMainTextBox msg) {
                here_MM_Transform.position = msg.GetMsgButtonPos(GUIDialogButtonType.Select);
                msg.LockButton(GUIDialogButtonType.Profile);
                msg.LockButton(GUIDialogButtonType.Cancel);
                msg.LockButton(GUIDialogButtonType.Evolution);
                msg.btnBlur.AllowClick(false);
                msg.musicianInfo.AllowPress(false);
                msg.onSelect += delegate(bool status, GUIDialogButtonType buttonType) {
                    here_MM.SetActive(false);
                };
            };
            // Closing the list after Select ends this pass.
            deckSelectMusicianPanel.onCloseFinished = delegate {
                finished = true;
            };
            while (!finished)
            {
                yield return null;
            }
        }


        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }

        // These callbacks run later, when the deck tab opens again. The state change below happens
        // at once.
        deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        deckTabMainPanel.onStartFinished = delegate {
            backGroundManager.SetEnableSettingButton(true);
            backGroundManager.SetEnableHomeButton(false);
            deckTabMainPanel.SetEnableAllButtons(false);
            here_MM_Reflect.SetActive(true);
            here_MM_Reflect_Transform.localPosition = backGroundManager.GetSettingButtonPos();
        };
        // The reflect marker on the setting button is hidden when the deck tab closes.
        deckTabMainPanel.onCloseFinished = delegate {
            here_MM_Reflect.SetActive(false);
        };

        // BandSetted starts while the deck is still open. It waits for onBack before showing
        // anything.
        ChangeState(State.BandSetted);
    }
    #endregion

    #region State Band Set
    /// <summary>
    /// Guides the player from the map to the first stage: the Destra region button, chapter 0,
    /// stage 0 and the deck's Battle button. It then hands the stage entry to CheckSceneLoadStage1,
    /// so entering the stage is detected by the next scene load and not by the button click.
    /// </summary>
    private IEnumerator BandSetted_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Band Setted");

        // Waits for the map's background manager, then uses that instance for the rest of the
        // step.
        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
            yield return null;

        bool finished = false;

        // This back handler both disables the map buttons and ends the wait below.
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // The setting button stays off for the whole walk-through.
        backGroundManager.SetEnableSettingButton(false);

        CreateInGameTutorialEffects("UILayer");

        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog4"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        push.SetActive(true);
        // Town button 0 is the Destra entry that the next line enables.
        pushTransform.position = backGroundManager.GetMainMapTownButtonPos(0);

        backGroundManager.SetEnableDestraButton(true);
        // Clicking Destra only hides the marker. The step goes on when the region panel appears.
        backGroundManager.GetDestraButton().onClicked += delegate(GUIMainmapBackgroundRegionIcon button) {
            push.SetActive(false);
        };
        SetEnableHomeAndSettingButton(false);

        while (backGroundManager.RegionMainPanel == null)
        {
            yield return null;
        }

        // The region's music button is locked for the rest of the walk-through.
        backGroundManager.RegionMainPanel.btnMusic.Lock();
        GUIRegionChapterMenuPanel chapterMenuPanel = backGroundManager.RegionMainPanel.ChapterMenuPanel;
        // The chapter and stage callbacks put the marker on entry 0 and hide it when that entry is
        // selected.
        chapterMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = chapterMenuPanel.GetChapterButtonPos(0);
        };
        chapterMenuPanel.onSelected = delegate {
            here_MM.SetActive(false);
        };

        while (chapterMenuPanel.StagePanel == null)
        {
            yield return null;
        }

        GUIRegionStageMenuPanel stageMenuPanel = chapterMenuPanel.StagePanel;
        stageMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            // Only stage 0 is left enabled.
            stageMenuPanel.SetEnableStages(0);
            here_MM.SetActive(true);
            here_MM_Transform.position = stageMenuPanel.GetStageButtonPos(0);
        };
        stageMenuPanel.onSelected = delegate {
            here_MM.SetActive(false);
        };

        // The deck opens after the stage is chosen. Its tab gets the Battle button setup.
        while (backGroundManager.DeckMainPanel == null)
        {
            yield return null;
        }
        GUIDeckMainPanel deckMainPanel = backGroundManager.DeckMainPanel;

        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }
        deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        deckTabMainPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            deckTabMainPanel.SetEnableAllButtons(false);
            // Sets the Let button to its Battle type and enables only that button, with the press
            // marker 0.15 above it.
            deckTabMainPanel.SetLetButtonType(GUIDeckLetsButton.ButtonType.Battle);
            deckTabMainPanel.SetEnableLetButton(true);
            push.SetActive(true);
            tempEffectPos = deckTabMainPanel.GetLetButtonPos();
            pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);
        };

        // Registered last. It handles the next scene load start.
        sceneLoader.onSceneLoadStartedListeners += CheckSceneLoadStage1;
    }
    #endregion

    #region State Enter First Stage
    /// <summary>
    /// Decides the next step from the scene that starts loading after the walk-through. The Destra
    /// scene advances to EnterFirstStage. Any other scene destroys the effects and this controller,
    /// and the stored state stays BandSetted. The handler removes itself in both cases, so it runs
    /// once.
    /// </summary>
    private void CheckSceneLoadStage1()
    {
        if (sceneLoader.LoadingLevel == "SceneConfigs/Destra")
        {
            ChangeState(State.EnterFirstStage);
            sceneLoader.onSceneLoadStartedListeners -= CheckSceneLoadStage1;
        }
        else
        {
            // Removed before the controller is destroyed.
            sceneLoader.onSceneLoadStartedListeners -= CheckSceneLoadStage1;
            // remove Tutorial Effects if there's.
            if (effectParent != null)
            {
                Destroy(effectParent);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Besides resetting the flags, moves here_MM back under this kept object. Part2 parents it
    /// under the game scene's enemy timer, and it would be destroyed with that scene otherwise.
    /// </summary>
    private void ResetEnterFirstStage()
    {
        ResetFlagShip();
        if (here_MM != null)
        {
            // The marker is hidden as well as reparented.
            here_MM.transform.parent = this.transform;
            here_MM.SetActive(false);
        }
    }

    /// <summary>
    /// Active while stage 1 runs. A scene load before the stage is cleared rolls the state back to
    /// BandSetted, so the stage 1 walk-through starts again. It removes itself.
    /// </summary>
    private void OnStage1LeaveGame()
    {
        ResetEnterFirstStage();
        ChangeState(State.BandSetted);
        sceneLoader.onSceneLoadStartedListeners -= OnStage1LeaveGame;
    }

    /// <summary>
    /// Swapped in by HandleEvent when stage 1 ends cleared. The next scene load moves to
    /// FirstStageCleared_ResultPage.
    /// </summary>
    private void OnStage1NextState()
    {
        ChangeState(State.FirstStageCleared_ResultPage);
        sceneLoader.onSceneLoadStartedListeners -= OnStage1NextState;
    }

    /// <summary>
    /// Entered as the Destra scene starts loading, so LoadFinished is normally false and the step
    /// waits for the load. After the first enemy's appear animation it stops time for dialog 5. It
    /// then points at the enemy info slide bar, or at a fixed spot if that bar is missing, waits
    /// for GameStart, and freezes player control and the enemy before Part2.
    /// </summary>
    private IEnumerator EnterFirstStage_EnterState()
    {
        Debug.Log("EnterFirstStage");

        // Subscribed only when needed, so a load that was already reported does not leave a second
        // listener behind.
        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

        while (!LoadFinished)
        {
            yield return null;
        }

        // From here until the stage is cleared, any scene load rolls back to BandSetted.
        sceneLoader.onSceneLoadStartedListeners += OnStage1LeaveGame;
        // Closes the pause menu if the game was paused when the scene came up.
        if (TimeManager.Pause)
        {
            GameMenu.Hide();
            TimeManager.Pause = false;
        }

        // The flag is cleared after subscribing, so only an appearance after this point ends the
        // wait.
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
        EnemyAppeared = false;
        while (!EnemyAppeared)
        {
            yield return null;
        }

        EnemyAppeared = false;

        // Game time is stopped while dialog 5 plays and set back to 1 afterwards.
        TimeManager.timeScale = 0f;
        CreateInGameTutorialEffects("Top_UILayer");

        bool finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog5"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Time resumes before the GameStart listener is added.
        TimeManager.timeScale = 1f;

        // GameStarted is cleared below, so only a GameStart after this point ends the next wait.
        EventManager.instance.AddListener(this, Events.GameStart);

        here_MM.SetActive(true);
        // Falls back to a fixed world position when either the EnemyInfo clone or its component is
        // not found.
        GameObject enemyInfoObj = GameObject.Find("EnemyInfo(Clone)");
        if (enemyInfoObj != null)
        {
            EnemyInfo enemyInfo = enemyInfoObj.GetComponent<EnemyInfo>();
            if (enemyInfo != null)
            {
                here_MM_Transform.position = enemyInfo.slideBar.GetPos();
            }
            else
            {
                here_MM_Transform.position = new Vector3(-0.008f, -0.882f, 0f);
            }
        }
        else
        {
            here_MM_Transform.position = new Vector3(-0.008f, -0.882f, 0f);
        }
        // Cleared right before the wait, so an earlier GameStart does not count.
        GameStarted = false;
        while (!GameStarted)
        {
            yield return null;
        }
        here_MM.SetActive(false);

        // Freezes player input and the enemy for an unlimited time. Part2 restarts the enemy.
        GameController.Instance.canControl = false;
        EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);

        ChangeState(State.EnterFirstStage_Part2);
    }

    /// <summary>
    /// Teaches the enemy timer. The marker is parented to the EnemyTime UI, the enemy runs and
    /// dialog 5.5 plays. When the enemy attacks, HandleEvent freezes it again and sets
    /// s1p2EnemyAttacked, and this step then locks the dialog and records Part3 on the player. The
    /// step ends when the dialog finishes.
    /// </summary>
    private IEnumerator EnterFirstStage_Part2_EnterState()
    {
        Debug.Log("Enter First Stage Part 2");

        // Resume path. It redoes the setup EnterFirstStage did: waits for the load and, through
        // OnSceneLoadGameStartDelegate, for GameStart, then freezes the enemy.
        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadGameStartDelegate;

            while (!LoadFinished)
                yield return null;

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage1LeaveGame;
            GameStarted = false;
            while (!GameStarted)
                yield return null;
            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }

            EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);
        }

        // Set on both paths, because the resume path above does not set it.
        GameController.Instance.canControl = false;

        // Throws if no object is tagged UIRoot or if it has no EnemyTime child.
        GameObject tempUIRoot = GameObject.FindWithTag("UIRoot").transform.FindChild("EnemyTime").gameObject;
        here_MM.SetActive(true);
        here_MM_Transform.parent = tempUIRoot.transform;
        here_MM_Transform.localPosition = new Vector3(0f, 0f, 0f);

        // The enemy runs again so its cooldown counts down under the marker.
        EnemyController.Instance.SetTransientTimeScale(1f, float.PositiveInfinity);

        // Enemy_Attacked is only acted on while the state is EnterFirstStage_Part2.
        EventManager.instance.AddListener(this, Events.Enemy_Attacked);
        EnemyController enemyController = EnemyController.Instance;
        // Two one-shot switches used by the cooldown check in the loop below.
        bool isFirstUpdate = true;
        bool isFirstUpdateSetTrue = true;
        s1p2EnemyAttacked = false;
        
        bool finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog5.5"));

        // This call passes a different argument list from the other dialogs, and the panel is kept
        // so its IsControllable can be changed while it is open.
        StoryPanelNew tempStoryPanel = StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, true, 1, true);
        tempStoryPanel.onFinished = delegate {
            finished = true;
        };

        // The first frame with CoolDown at or below 2 sets IsControllable false, the next such
        // frame sets it true, and after that this block changes nothing. For example, CoolDown
        // values of 2.5, 1.9 and 1.8 give no change, false, then true.
        while (!finished)
        {
            if (enemyController.CoolDown <= 2f)
            {
                if (isFirstUpdate)
                {
                    isFirstUpdate = false;
                    tempStoryPanel.IsControllable = false;
                }
                else if (isFirstUpdateSetTrue)
                {
                    isFirstUpdateSetTrue = false;
                    tempStoryPanel.IsControllable = true;
                }
            }

            // Checked every frame until the dialog ends, so each reported attack locks the panel
            // again.
            if (s1p2EnemyAttacked)
            {
                s1p2EnemyAttacked = false;
                tempStoryPanel.IsControllable = false;
                // Recorded on the player only. currentState changes when the dialog ends.
                player.TutorialState = State.EnterFirstStage_Part3;
            }
            yield return null;
        }

        // ChangeState also saves, which the player-only write above does not.
        ChangeState(State.EnterFirstStage_Part3);
    }

    /// <summary>
    /// On a direct hand-over it only spawns the Let's Go effect, gives control back, restarts the
    /// enemy and returns the marker to this object. On a resume it first waits for the load and for
    /// GameStart and plays dialog 6. The direct path never shows dialog 6.
    /// </summary>
    private IEnumerator EnterFirstStage_Part3_EnterState()
    {
        Debug.Log("Enter First Stage Part 3");

        // LoadFinished is still true from EnterFirstStage after a direct hand-over.
        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadGameStartDelegate;

            while (!LoadFinished)
                yield return null;

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage1LeaveGame;
            GameStarted = false;
            while (!GameStarted)
                yield return null;
            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }
            EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);
            GameController.Instance.canControl = false;
            
            // Local to the resume branch; the direct path has no dialog here.
            bool finished = false;

            storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog6"));
            
            StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, true, 1, false, false).onFinished = delegate {
                finished = true;
            };

            while (!finished)
            {
                yield return null;
            }
        }
        // Spawned without a parent. The object is not kept after this line.
        GameObject letGO = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("Let's Go"))) as GameObject;

        GameController.Instance.canControl = true;
        EnemyController.Instance.SetTransientTimeScale(1f, float.PositiveInfinity);
        // Moved back under the kept controller before the game scene can unload.
        here_MM_Transform.parent = transform;
        here_MM.SetActive(false);
        // Control is released before the wait step subscribes to GameOver.
        ChangeState(State.WaitingFirstStageClear);
    }

    /// <summary>
    /// Listens for GameOver, which HandleEvent turns into the stage-clear hand-over, and sets both
    /// extra stone counts to 20 for the rest of the stage.
    /// </summary>
    private IEnumerator WaitingFirstStageClear_EnterState()
    {
        Debug.Log("Waiting First stage clear");

        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

            while (!LoadFinished)
                yield return null;

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage1LeaveGame;
        }

        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        // A cleared GameOver in this state swaps OnStage1LeaveGame for OnStage1NextState.
        EventManager.instance.AddListener(this, Events.GameOver);
        // Set on both the direct and the resume path, since this step runs either way.
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;
    }

    /// <summary>
    /// Stores FirstStageCleared on the player at once, so a restart during the result screen
    /// resumes on the map. While the result panel is up, every message popup from its player panel
    /// has Sell locked. The hook is cleared once the map's background manager exists again, and
    /// then the step moves on.
    /// </summary>
    private IEnumerator FirstStageCleared_ResultPage_EnterState()
    {
        Debug.Log("FirstStageCleared_ResultPage");

        // Written ahead of currentState. ChangeState at the end stores the same value again and
        // saves it.
        player.TutorialState = State.FirstStageCleared;
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });
        
        // Waits for the result screen's manager and then its main panel before hooking into it.
        while (!Singleton<GUIResultBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        resultManager = Singleton<GUIResultBackgroundManager>.Instance;

        while (resultManager.ResultMainPanel == null)
        {
            yield return null;
        }

        // Sell is locked in every popup the player panel opens while this hook is set.
        resultManager.ResultMainPanel.playerPanel.onMsgPopUp = delegate(GUIMsgMainTextBox msg)
        {
            msg.LockButton(GUIDialogButtonType.Sell);
        };

        // The map's manager appearing marks the end of the result screen.
        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }
        // Cleared so the Sell lock does not carry over to later result screens.
        resultManager.ResultMainPanel.playerPanel.onMsgPopUp = null;
        ChangeState(State.FirstStageCleared);
        yield return null;
    }

    /// <summary>
    /// Guides the baton slot: the Band button, the deck tab, the baton slot moved into view, item 1
    /// in the baton list and Select. It then arms the deck tab to point at the setting button and
    /// moves to BatonSetted.
    /// </summary>
    private IEnumerator FirstStageCleared_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("First Stage Cleared");

        bool finished = false;

        // The map's manager is awaited and read again, as the result screen came before it.
        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate 
        {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Setting stays off until this step points at it at the end.
        backGroundManager.SetEnableSettingButton(false);
        CreateInGameTutorialEffects("UILayer");

        finished = false;
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog7"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapMenuButtonPos(0);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.16f, tempEffectPos.z);
        finished = false;

        backGroundManager.SetEnableBandButton(true);
        SetEnableHomeAndSettingButton(false);
        // onClicked is assigned, replacing any earlier handler, and only the Band icon ends the
        // wait.
        backGroundManager.MainIconMenus.onClicked = delegate(GUIMainShortcutIcons.IconType iconType) {
            if (iconType == GUIMainShortcutIcons.IconType.Band)
            {
                finished = true;
                push.SetActive(false);
            }
        };

        while (!finished)
        {
            yield return null;
        }

        // Same polling as ThreeCardsRecieved: the deck panel first, then its tab.
        while (backGroundManager.DeckMainPanel == null)
        {
            yield return null;
        }

        GUIDeckMainPanel deckMainPanel = backGroundManager.DeckMainPanel;

        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }

        // Here the wait ends in the start callback and the buttons are switched off afterwards in
        // the coroutine.
        finished = false;
        deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        deckTabMainPanel.onStartFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        deckTabMainPanel.SetEnableAllButtons(false);
        SetEnableHomeAndSettingButton(false);

        finished = false;
        // Only the baton slot is enabled.
        deckTabMainPanel.SetEnableBatonSlot(true);
        here_MM_Reflect.SetActive(true);
        tempEffectPos = deckTabMainPanel.GetBatonSlotPos();
        // The marker starts 0.248 to the left of the baton slot. After the move it sits 0.1 above
        // the slot's new position.
        here_MM_Reflect_Transform.position = new Vector3(tempEffectPos.x - 0.248f, tempEffectPos.y, tempEffectPos.z);

        // onClickFinishMove moves the marker, but the coroutine waits on the panel status below
        // instead of on finished.
        deckTabMainPanel.onClickFinishMove = delegate {
            finished = true;
            tempEffectPos = deckTabMainPanel.GetBatonSlotPos();
            here_MM_Reflect_Transform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.1f, tempEffectPos.z);
        };

        // Waits until the baton panel reports Show.
        while (deckTabMainPanel.batonSlot.CurrentStatus != GUIDeckTabBatonPanel.Status.Show)
        {
            yield return null;
        }

        // The panel's click handler is cleared, everything else is disabled and only the slot
        // click is allowed.
        deckTabMainPanel.batonSlot.onPanelClicked = null;
        deckTabMainPanel.SetEnableAllButtons(false);
        SetEnableHomeAndSettingButton(false);
        deckTabMainPanel.batonSlot.AllowClick(true);

        // Opens once the baton slot is tapped.
        while (deckTabMainPanel.DeckSelectBatonPanel == null)
        {
            yield return null;
        }

        finished = false;
        here_MM_Reflect.SetActive(false);
        GUIDeckSelectBatonPanel deckSelectBatonPanel = deckTabMainPanel.DeckSelectBatonPanel;
        deckSelectBatonPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            // Only baton item 1 can be chosen.
            deckSelectBatonPanel.SetEnableItemSlot(1, true);
            deckSelectBatonPanel.SetEnableItemPress(false);
            deckSelectBatonPanel.SetEnableSortButton(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = deckSelectBatonPanel.GetBatonSlotPos(1);
        };
        deckSelectBatonPanel.onSelected = delegate(GUIMsgMainTextBox msg) {
            here_MM_Transform.position = msg.GetMsgButtonPos(GUIDialogButtonType.Select);
            msg.LockButton(GUIDialogButtonType.Profile);
            msg.LockButton(GUIDialogButtonType.Cancel);
            msg.LockButton(GUIDialogButtonType.Levelup);
            msg.btnBlur.AllowClick(false);
            msg.musicianInfo.AllowPress(false);
            msg.onSelect += delegate(bool status, GUIDialogButtonType buttonType) {
                here_MM.SetActive(false);
            };
        };
        deckSelectBatonPanel.onCloseFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // After the baton list closes, the deck tab is read again for the setting button hint.
        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }

        deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        // Runs on the next start of the deck tab, after this step has already changed state.
        deckTabMainPanel.onStartFinished = delegate {
            backGroundManager.SetEnableSettingButton(true);
            backGroundManager.SetEnableHomeButton(false);
            deckTabMainPanel.SetEnableAllButtons(false);
            here_MM_Reflect.SetActive(true);
            here_MM_Reflect_Transform.position = backGroundManager.GetSettingButtonPos();
        };
        deckTabMainPanel.onCloseFinished = delegate {
            here_MM_Reflect.SetActive(false);
        };

        // BatonSetted starts at once and waits for onBack before doing anything.
        ChangeState(State.BatonSetted);
    }
    #endregion

    #region State Baton Set
    /// <summary>
    /// Second walk to Destra chapter 0, stage 0, then the featuring selection. The item slots stay
    /// locked while dialog 8 explains the screen. After that, selecting a featuring slot shows the
    /// push marker and deselecting it hides the marker. Entry into stage 2 is decided by
    /// CheckSceneLoadStage2.
    /// </summary>
    private IEnumerator BatonSetted_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("BatonSetted state");

        // Polled because the step can start before the map's manager exists.
        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("UILayer");
        // Press marker 0.16 above town button 0, the Destra entry.
        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapTownButtonPos(0);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.16f, tempEffectPos.z);
        backGroundManager.SetEnableDestraButton(true);
        SetEnableHomeAndSettingButton(false);

        while (backGroundManager.RegionMainPanel == null)
        {
            yield return null;
        }

        // The region panel existing means Destra was tapped.
        push.SetActive(false);

        // Locked as in BandSetted.
        backGroundManager.RegionMainPanel.btnMusic.Lock();

        GUIRegionChapterMenuPanel chapterMenuPanel = backGroundManager.RegionMainPanel.ChapterMenuPanel;
        chapterMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = chapterMenuPanel.GetChapterButtonPos(0);
        };
        chapterMenuPanel.onSelected = delegate {
            here_MM.SetActive(false);
        };

        while (chapterMenuPanel.StagePanel == null)
        {
            yield return null;
        }

        GUIRegionStageMenuPanel stageMenuPanel = chapterMenuPanel.StagePanel;
        stageMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            stageMenuPanel.SetEnableStages(0);
            here_MM.SetActive(true);
            here_MM_Transform.position = stageMenuPanel.GetStageButtonPos(0);
        };
        stageMenuPanel.onSelected = delegate {
            here_MM.SetActive(false);
        };

        while (backGroundManager.DeckMainPanel == null)
        {
            yield return null;
        }

        GUIDeckMainPanel deckMainPanel = backGroundManager.DeckMainPanel;

        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }

        deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        deckTabMainPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            deckTabMainPanel.SetEnableAllButtons(false);
            deckTabMainPanel.SetEnableLetButton(true);
            push.SetActive(true);
            tempEffectPos = deckTabMainPanel.GetLetButtonPos();
            pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);
        };

        // The featuring panel opens after the Let button is pressed.
        while (deckTabMainPanel.DeckSelectFeaturingPanel == null)
        {
            yield return null;
        }
        push.SetActive(false);

        finished = false;
        GUIDeckSelectFeaturingPanel deckSelectFeaturingPanel = deckTabMainPanel.DeckSelectFeaturingPanel;
        // The start callback locks every slot and ends the wait, so the dialog below plays over a
        // locked screen.
        deckSelectFeaturingPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            deckSelectFeaturingPanel.SetEnableAllItemSlots(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Dialog 8 is shown with the panel's slots still locked.
        finished = false;
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog8"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, true, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // The slots are unlocked only after the dialog.
        deckSelectFeaturingPanel.SetEnableAllItemSlots(true);
        deckSelectFeaturingPanel.onSlotClickSelect = delegate {
            push.SetActive(true);
        };
        deckSelectFeaturingPanel.onSlotClickDeselect = delegate {
            push.SetActive(false);
        };
        // Each slot click switches the header buttons off again.
        deckSelectFeaturingPanel.onSlotClick = delegate {
            SetEnableHomeAndSettingButton(false);
        };
        deckSelectFeaturingPanel.onLetsButtonClick += delegate {
            push.SetActive(false);
        };
        // Entry into stage 2 is checked on the next scene load start.
        sceneLoader.onSceneLoadStartedListeners += CheckSceneLoadStage2;
    }

    /// <summary>
    /// Same rule as CheckSceneLoadStage1. The Destra scene advances to EnterSecondStage, any other
    /// scene ends this controller, and the handler runs once.
    /// </summary>
    private void CheckSceneLoadStage2()
    {
        if (sceneLoader.LoadingLevel == "SceneConfigs/Destra")
        {
            ChangeState(State.EnterSecondStage);
            sceneLoader.onSceneLoadStartedListeners -= CheckSceneLoadStage2;
        }
        else
        {
            sceneLoader.onSceneLoadStartedListeners -= CheckSceneLoadStage2;
            // remove Tutorial Effects if there's.
            if (effectParent != null)
            {
                Destroy(effectParent);
            }
            Destroy(gameObject);
        }
    }
    #endregion

    #region State Enter Second Stage
    /// <summary>
    /// Undoes what stage 2 may have created: the flags, the push and slide hints, the board effects
    /// and the featuring hint.
    /// </summary>
    private void ResetEnterSecondStageState()
    {
        ResetFlagShip();

        if (push_GamePlay != null)
        {
            Destroy(push_GamePlay);
        }

        if (slide_Tutorial_32 != null)
        {
            Destroy(slide_Tutorial_32);
        }

        if (floorMarks != null && floorMarks.Count != 0)
        {
            DestroyEffectList(floorMarks);
        }

        if (runningLights != null && runningLights.Count != 0)
        {
            DestroyEffectList(runningLights);
        }

        if (featHere != null)
        {
            Destroy(featHere);
        }

        // Sets game time back to 1, because the drag step and Part3 set it to 0 and leaving
        // mid-step would leave it there.
        TimeManager.timeScale = 1f;
    }

    /// <summary>
    /// Leaving stage 2 before it is cleared rolls back to BatonSetted and removes this handler.
    /// </summary>
    private void OnStage2LeaveGame()
    {
        ResetEnterSecondStageState();
        ChangeState(State.BatonSetted);
        sceneLoader.onSceneLoadStartedListeners -= OnStage2LeaveGame;
    }

    /// <summary>
    /// Swapped in by HandleEvent on a cleared GameOver. The next scene load moves to
    /// SecondStageCleared.
    /// </summary>
    private void OnStage2NextState()
    {
        ChangeState(State.SecondStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage2NextState;
    }

    /// <summary>
    /// After GameStart it freezes the game and plays dialog 9 with the featuring hint. It then
    /// prepares the drag: the slide hint, floor marks on (3,1), (3,2) and (3,3), a running light on
    /// (2,2), Recover stones on (3,1), (2,2) and (3,3), and a String stone on (3,2). One second
    /// later the column drag starts.
    /// </summary>
    private IEnumerator EnterSecondStage_EnterState()
    {
        Debug.Log("EnterSecond Stage");

        // Only subscribed when the load has not yet been reported.
        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;


        while (!LoadFinished)
        {
            yield return null;
        }
        
        CreateInGameTutorialEffects("Top_UILayer");
        sceneLoader.onSceneLoadStartedListeners += OnStage2LeaveGame;

        // GameStart is awaited right after the load, before anything freezes.
        EventManager.instance.AddListener(this, Events.GameStart);
        GameStarted = false;
        while (!GameStarted)
            yield return null;
        if (TimeManager.Pause)
        {
            GameMenu.Hide();
            TimeManager.Pause = false;
        }

        // Enemy and player input are both held for the dialog and the drag.
        EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);
        GameController.Instance.canControl = false;

        // Shown only during dialog 9 and destroyed right after it.
        featHere = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("Feat_Here"))) as GameObject;

        bool finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog9"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, true, 3, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        
        // Both extra stone counts are 20 during the drag.
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;

        Destroy(featHere);
        // Slide hint for the drag, shown and hidden by MovementTutorial_Update.
        slide_Tutorial_32 = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("slide_tutorial_32"))) as GameObject;

        GameController gameController = GameController.Instance;
        // Three floor marks along the 3 row of the first component, plus a running light on (2,2).
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(3, 1)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(3, 2)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(3, 3)));
        runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(2, 2)));
        // (2,2) and (3,2) both have second component 2 and lie one step apart. Moving column 2 by
        // one unit can bring the Recover stone from (2,2) between the Recover stones at (3,1) and
        // (3,3).
        gameController.ChangeSpecificStone(3, 1, StoneType.Recover, StoneLevel.First);
        gameController.ChangeSpecificStone(2, 2, StoneType.Recover, StoneLevel.First);
        gameController.ChangeSpecificStone(3, 3, StoneType.Recover, StoneLevel.First);
        gameController.ChangeSpecificStone(3, 2, StoneType.String, StoneLevel.First);
        // A short pause after the stones change before the drag begins.
        yield return new WaitForSeconds(1.0f);

        // Stored ahead of currentState, because a successful drag sets currentState directly
        // without ChangeState.
        player.TutorialState = State.EnterSecondStage_Part2;
        // Column drag (isFixedRow false, so the mouse y axis) of column 2, in the positive
        // direction, exactly 1 unit.
        MovementTutorial_EnterState(slide_Tutorial_32, State.EnterSecondStage_Part2, false, true, 2, 1);
        yield return null;
    }

    /// <summary>
    /// Runs the drag check every frame while this state is current.
    /// </summary>
    private void EnterSecondStage_Update()
    {
        MovementTutorial_Update();
    }

    private void FeaturingPointFilter(ref int val)
    {
        val = val + int.MaxValue;
        Singleton<FeaturePointController>.Instance.FeaturingPointFilters -= FeaturingPointFilter;
    }

    /// <summary>
    /// Teaches the featuring skill. On a direct hand-over it clears the drag hints, calls
    /// StartFitting on the board, grants feature points and listens for Featuring_Skill_Finished.
    /// The player is then silenced during dialog 10, a push hint appears, and the step waits for
    /// HandleEvent to report the skill finished before moving to Part3.
    /// </summary>
    private IEnumerator EnterSecondStage_Part2_EnterState()
    {
        Debug.Log("EnterStage Part 2");

        // True only when the drag step ran in this scene. A resume takes the else branch.
        if (LoadFinished)
        {
            Destroy(slide_Tutorial_32);
            // Called after the drag succeeds and before the hints go.
            GameController.Instance.StartFitting();
            DestroyEffectList(floorMarks);
            DestroyEffectList(runningLights);
            Singleton<DataInitializer>.Instance.GameContext.PlayerData.FeaturePoint += int.MaxValue;
            Singleton<FeaturePointController>.Instance.ButtonEnableAnimation();
            EventManager.instance.AddListener(this, Events.Featuring_Skill_Finished);
            // MinCombToAttack is 20 throughout this part. Part3 lowers it to 3.
            Singleton<DataInitializer>.Instance.GameContext.PlayerData.MinCombToAttack = 20;
        }
        else
        {
            // Resume path. It waits for the load and GameStart, freezes the enemy and repeats the
            // feature point and listener setup.
            sceneLoader.onSceneLoadedListeners += OnSceneLoadGameStartDelegate;

            while (!LoadFinished)
                yield return null;

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage2LeaveGame;
            GameStarted = false;
            while (!GameStarted)
                yield return null;
            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }
            EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);

            Singleton<DataInitializer>.Instance.GameContext.PlayerData.FeaturePoint += int.MaxValue;
            Singleton<FeaturePointController>.Instance.ButtonEnableAnimation();
            EventManager.instance.AddListener(this, Events.Featuring_Skill_Finished);
        }

        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        // IsSilence is on only while dialog 10 plays.
        gameContext.PlayerData.IsSilence = true;

        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;
        gameContext.PlayerData.MinCombToAttack = 20;

        GameController.Instance.canControl = false;
        bool finished = false;
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog10"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, true, 3, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        // Press hint spawned after the dialog and destroyed once the skill finishes.
        push_GamePlay = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("Push_gameplay"))) as GameObject;
        gameContext.PlayerData.IsSilence = false;
        // Cleared before the wait. HandleEvent sets it only while the state is
        // EnterSecondStage_Part2.
        s2FeaturingActivated = false;
        while (!s2FeaturingActivated)
        {
            yield return null;
        }

        // The hint goes before the state change.
        Destroy(push_GamePlay);
        ChangeState(State.EnterSecondStage_Part3);
    }

    /// <summary>
    /// Stops time for dialog 11, then sets MinCombToAttack back to 3, shows Let's Go and resumes
    /// the enemy, control and time before moving to WaitingSecondStageClear.
    /// </summary>
    private IEnumerator EnterSecondStage_Part3_EnterState()
    {
        Debug.Log("Enter Second Stage Part3");

        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadGameStartDelegate;
            while (!LoadFinished)
            {
                yield return null;
            }

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage2LeaveGame;
            GameStarted = false;
            while (!GameStarted)
            {
                yield return null;
            }
            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }
            EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);
        }

        GameController.Instance.canControl = false;
        // Both the game time and the enemy are stopped here, unlike the stage 1 parts.
        TimeManager.timeScale = 0f;

        bool finished = false;
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog11"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, true, 3, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;
        // From here on the normal minimum combo of 3 applies.
        gameContext.PlayerData.MinCombToAttack = 3;

        // The spawned effect is not kept.
        GameObject letGO = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("Let's Go"))) as GameObject;

        EnemyController.Instance.SetTransientTimeScale(1f, float.PositiveInfinity);
        GameController.Instance.canControl = true;
        TimeManager.timeScale = 1f;
        ChangeState(State.WaitingSecondStageClear);
    }

    /// <summary>
    /// Same as the stage 1 wait, and also sets MinCombToAttack to 3.
    /// </summary>
    private IEnumerator WaitingSecondStageClear_EnterState()
    {
        Debug.Log("Waiting Second Stage Clear");

        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

            while (!LoadFinished)
            {
                yield return null;
            }

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage2LeaveGame;
        }

        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        EventManager.instance.AddListener(this, Events.GameOver);
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;
        // Set again here because a resumed run skips Part3, where the value was first lowered.
        gameContext.PlayerData.MinCombToAttack = 3;
    }
    #endregion

    #region State Second Stage Cleared
    /// <summary>
    /// Plays dialog 12 on the map, then sets didMainMapLoadFinish so Part2 does not wait for
    /// another onBack.
    /// </summary>
    private IEnumerator SecondStageCleared_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("second Stage Clearded");
        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;

        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        backGroundManager.SetEnableSettingButton(false);

        CreateInGameTutorialEffects("UILayer");

        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog12"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Set only on this direct path. A resumed Part2 sets it inside its own back handler.
        didMainMapLoadFinish = true;
        ChangeState(State.SecondStageCleared_Part2);
    }

    /// <summary>
    /// Guides a baton level up: Inventory (menu button 1), the baton category (item slot 2), baton
    /// 0, Levelup in its dialog, scroll 0 and the level up button. After the level up succeeds it
    /// records BatonUpgraded, plays dialog 13, points at the setting button and waits until the
    /// inventory menu closes before moving on.
    /// </summary>
    private IEnumerator SecondStageCleared_Part2_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Second Stage Cleared Part 2");

        bool finished = false;

        // Runs only on a resume. After a direct hand-over the map is already open.
        if (!didMainMapLoadFinish)
        {
            backGroundManager.onBack = delegate
            {
                backGroundManager.SetEnableAllButtonOnMap(false);
                finished = true;
                didMainMapLoadFinish = true;
            };

            while (!finished)
            {
                yield return null;
            }
        }
        
        CreateInGameTutorialEffects("UILayer");
        // Press marker 0.15 above menu button 1, the Inventory button enabled below.
        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapMenuButtonPos(1);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);
        backGroundManager.SetEnableInventoryButton(true);
        SetEnableHomeAndSettingButton(false);

        while (backGroundManager.InventoryMainPanel == null)
        {
            yield return null;
        }
        push.SetActive(false);

        GUIInventoryMainPanel inventoryMainPanel = backGroundManager.InventoryMainPanel;
        GUIInventoryMainmenuPanel inventoryMainMenuPanel = inventoryMainPanel.InventoryMainMenuPanel;

        // Only the baton category stays enabled in the inventory menu.
        inventoryMainMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            inventoryMainMenuPanel.setAllButtonsStatus(false);
            inventoryMainMenuPanel.setEnableBatonSlot(true);
            here_MM.SetActive(true);
            here_MM_Transform.position = inventoryMainMenuPanel.GetItemSlotPos(2);
        };

        // Opens when the baton category is tapped.
        while (inventoryMainPanel.InventoryBatonItemsPanel == null)
        {
            yield return null;
        }

        here_MM.SetActive(false);
        finished = false;
        GUIInventoryBatonItemsPanel inventoryBatonItemsPanel = inventoryMainPanel.InventoryBatonItemsPanel;
        // Only baton 0 can be chosen. Pressing, selling and sorting are off.
        inventoryBatonItemsPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            inventoryBatonItemsPanel.SetEnableItemSlot(0, true);
            inventoryBatonItemsPanel.SetEnableItemPress(false);
            inventoryBatonItemsPanel.SetEnableSellBtn(false);
            inventoryBatonItemsPanel.SetEnableSortButton(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = inventoryBatonItemsPanel.GetBatonItemSlotPos(0);
        };
        // The dialog buttons are locked in the dialog's own start callback, and the marker moves
        // to Levelup.
        inventoryBatonItemsPanel.onSelectBaton = delegate(GUIMsgMainTextBox msg) {
            msg.onStartFinished = delegate {
                msg.LockButton(GUIDialogButtonType.Bookmark);
                msg.LockButton(GUIDialogButtonType.Profile);
                msg.LockButton(GUIDialogButtonType.Profile);
                msg.LockButton(GUIDialogButtonType.Cancel);
                msg.LockButton(GUIDialogButtonType.Sell);
                msg.btnBlur.AllowClick(false);
                msg.batonInfo.AllowPress(false);
                here_MM_Transform.position = msg.GetMsgButtonPos(GUIDialogButtonType.Levelup);
                msg.onSelect += delegate(bool status, GUIDialogButtonType buttonType) {
                    here_MM.SetActive(false);
                };
            };
        };
        inventoryBatonItemsPanel.onCloseFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        while (inventoryMainPanel.InventoryBatonLevelUpPanel == null)
        {
            yield return null;
        }

        finished = false;
        GUIInventoryBatonLevelupPanel inventoryBatonLevelUpPanel = inventoryMainPanel.InventoryBatonLevelUpPanel;
        // The level up panel runs in tutorial mode only until the level up succeeds.
        inventoryBatonLevelUpPanel.isIngameTutorial = true;
        inventoryBatonLevelUpPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            inventoryBatonLevelUpPanel.SetEnableItemSlot(0, true);
            inventoryBatonLevelUpPanel.setEnableLevelUpBtn(false);
            inventoryBatonLevelUpPanel.setEnableScrollSlotBtn(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = inventoryBatonLevelUpPanel.GetBatonScrollPos(0);
        };
        // After the scroll is picked, only the level up button stays active and the marker moves
        // to it.
        inventoryBatonLevelUpPanel.onScrollClick = delegate {
            SetEnableHomeAndSettingButton(false);
            inventoryBatonLevelUpPanel.setEnableAllItemSlots(false);
            inventoryBatonLevelUpPanel.setEnableLevelUpBtn(true);
            inventoryBatonLevelUpPanel.setEnableScrollSlotBtn(false);
            here_MM_Transform.position = inventoryBatonLevelUpPanel.GetBatonLevelUpButtonPos();
        };
        // After the level up click the marker is hidden and the panel stays locked.
        inventoryBatonLevelUpPanel.onLevelUpClick = delegate {
            SetEnableHomeAndSettingButton(false);
            inventoryBatonLevelUpPanel.setEnableAllItemSlots(false);
            inventoryBatonLevelUpPanel.setEnableLevelUpBtn(true);
            inventoryBatonLevelUpPanel.setEnableScrollSlotBtn(false);
            here_MM.SetActive(false);
        };
        // The success callback ends the wait and locks the panel.
        inventoryBatonLevelUpPanel.onLevelSuccessFinished = delegate (int batonLevel) {
            finished = true;
            inventoryBatonLevelUpPanel.setEnableLevelUpBtn(false);
            inventoryBatonLevelUpPanel.setEnableAllItemSlots(false);
            inventoryBatonLevelUpPanel.setEnableScrollSlotBtn(false);
        };

        while (!finished)
        {
            yield return null;
        }
        // Tutorial mode is turned off once the level up is done.
        inventoryBatonLevelUpPanel.isIngameTutorial = false;

        SetEnableHomeAndSettingButton(false);

        // Recorded ahead of currentState, because this step still has to wait for the menu to
        // close.
        player.TutorialState = State.BatonUpgraded;
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog13"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, true, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        // Points at the setting button. Its click hides the marker through
        // SettingButtonTemporaryDelegate.
        here_MM_Reflect.SetActive(true);
        here_MM_Reflect_Transform.localPosition = backGroundManager.GetSettingButtonPos();
        backGroundManager.SetEnableSettingButton(true);
        backGroundManager.HeadDiscButton.onClick += SettingButtonTemporaryDelegate;

        // Read again after the dialog, then each way back to the baton list or inventory menu sets
        // the marker and click handler up again.
        inventoryMainPanel = backGroundManager.InventoryMainPanel;
        while (inventoryMainPanel.InventoryBatonItemsPanel == null)
        {
            yield return null;
        }
        // Going back to the baton list keeps every item locked.
        inventoryMainPanel.InventoryBatonItemsPanel.onStartFinished = delegate {
            here_MM_Reflect.SetActive(true);
            backGroundManager.HeadDiscButton.onClick += SettingButtonTemporaryDelegate;
            backGroundManager.SetEnableHomeButton(false);
            inventoryMainPanel.InventoryBatonItemsPanel.SetEnableAllItemSlots(false);
            inventoryMainPanel.InventoryBatonItemsPanel.SetEnableItemPress(false);
            inventoryMainPanel.InventoryBatonItemsPanel.SetEnableSellBtn(false);
            inventoryMainPanel.InventoryBatonItemsPanel.SetEnableSortButton(false);
        };
        while (inventoryMainPanel.InventoryMainMenuPanel == null)
        {
            yield return null;
        }
        // Going back to the inventory menu keeps all its buttons off.
        inventoryMainPanel.InventoryMainMenuPanel.onStartFinished = delegate {
            here_MM_Reflect.SetActive(true);
            backGroundManager.SetEnableHomeButton(false);
            backGroundManager.HeadDiscButton.onClick += SettingButtonTemporaryDelegate;
            inventoryMainPanel.InventoryMainMenuPanel.setAllButtonsStatus(false);
        };

        finished = false;

        // The step ends when the inventory menu closes.
        inventoryMainPanel.InventoryMainMenuPanel.onCloseFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        ChangeState(State.BatonUpgraded);
    }
    #endregion

    #region State - Baton Upgraded
    /// <summary>
    /// Third walk to Destra chapter 0, stage 0 and the featuring screen. Unlike BatonSetted, the
    /// item slots are not locked and no dialog plays. Entry into stage 3 goes through
    /// CheckSceneLoadStage3.
    /// </summary>
    private IEnumerator BatonUpgraded_EnterState()
    {
        Debug.Log("Baton Upgraded");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("UILayer");
        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapTownButtonPos(0);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.16f, tempEffectPos.z);
        backGroundManager.SetEnableDestraButton(true);
        SetEnableHomeAndSettingButton(false);

        while (backGroundManager.RegionMainPanel == null)
        {
            yield return null;
        }
        push.SetActive(false);

        // Locked as in the earlier walks.
        backGroundManager.RegionMainPanel.btnMusic.Lock();

        GUIRegionChapterMenuPanel chapterMenuPanel = backGroundManager.RegionMainPanel.ChapterMenuPanel;
        chapterMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = chapterMenuPanel.GetChapterButtonPos(0);
        };
        chapterMenuPanel.onSelected = delegate {
            here_MM.SetActive(false);
        };

        while (chapterMenuPanel.StagePanel == null)
        {
            yield return null;
        }

        GUIRegionStageMenuPanel stageMenuPanel = chapterMenuPanel.StagePanel;
        stageMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            stageMenuPanel.SetEnableStages(0);
            here_MM.SetActive(true);
            here_MM_Transform.position = stageMenuPanel.GetStageButtonPos(0);
        };
        stageMenuPanel.onSelected = delegate {
            here_MM.SetActive(false);
        };

        while (backGroundManager.DeckMainPanel == null)
        {
            yield return null;
        }

        GUIDeckMainPanel deckMainPanel = backGroundManager.DeckMainPanel;

        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }
        deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        deckTabMainPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            deckTabMainPanel.SetEnableAllButtons(false);
            deckTabMainPanel.SetEnableLetButton(true);

            push.SetActive(true);
            tempEffectPos = deckTabMainPanel.GetLetButtonPos();
            pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);
        };

        while (deckTabMainPanel.DeckSelectFeaturingPanel == null)
        {
            yield return null;
        }
        push.SetActive(false);

        finished = false;
        GUIDeckSelectFeaturingPanel deckSelectFeaturingPanel = deckTabMainPanel.DeckSelectFeaturingPanel;
        // The start callback ends the wait. Unlike BatonSetted, no slot is locked.
        deckSelectFeaturingPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // The same select and deselect marker handling as in BatonSetted.
        deckSelectFeaturingPanel.onSlotClick = delegate {
            SetEnableHomeAndSettingButton(false);
        };
        deckSelectFeaturingPanel.onSlotClickSelect = delegate {
            push.SetActive(true);
        };
        deckSelectFeaturingPanel.onSlotClickDeselect = delegate {
            push.SetActive(false);
        };
        deckSelectFeaturingPanel.onLetsButtonClick += delegate {
            push.SetActive(false);
        };

        // Entry into stage 3 is checked on the next scene load start.
        sceneLoader.onSceneLoadStartedListeners += CheckSceneLoadStage3;
    }

    /// <summary>
    /// Same once-only rule. The Destra scene advances to EnterThirdStage, and any other scene
    /// destroys the effects and the controller.
    /// </summary>
    private void CheckSceneLoadStage3()
    {
        if (sceneLoader.LoadingLevel == "SceneConfigs/Destra")
        {
            ChangeState(State.EnterThirdStage);
            sceneLoader.onSceneLoadStartedListeners -= CheckSceneLoadStage3;
        }
        else
        {
            sceneLoader.onSceneLoadStartedListeners -= CheckSceneLoadStage3;
            // remove Tutorial Effects if there's.
            if (effectParent != null)
            {
                Destroy(effectParent);
            }
            Destroy(gameObject);
        }
    }
    #endregion

    #region State - Enter Third Stage
    /// <summary>
    /// Clears the flags, both slide hints and the board effects, so a new attempt at stage 3 starts
    /// with nothing left over.
    /// </summary>
    private void ResetEnterThirdStageState()
    {
        ResetFlagShip();

        if (slide_Tutorial_39 != null)
        {
            Destroy(slide_Tutorial_39);
        }

        if (slide_Tutorial_40 != null)
        {
            Destroy(slide_Tutorial_40);
        }

        if (runningLights != null && runningLights.Count != 0)
        {
            DestroyEffectList(runningLights);
        }

        if (floorMarks != null && floorMarks.Count != 0)
        {
            DestroyEffectList(floorMarks);
        }
    }

    /// <summary>
    /// Leaving stage 3 before it is cleared rolls back to BatonUpgraded.
    /// </summary>
    private void OnStage3LeaveGame()
    {
        ResetEnterThirdStageState();
        ChangeState(State.BatonUpgraded);
        sceneLoader.onSceneLoadStartedListeners -= OnStage3LeaveGame;
    }

    /// <summary>
    /// Swapped in on a cleared GameOver. The next scene load moves to ThirdStageCleared.
    /// </summary>
    private void OnStage3NextState()
    {
        ChangeState(State.ThirdStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage3NextState;
    }

    /// <summary>
    /// After GameStart it listens for the skill animation and freezes the game for dialog 14. It
    /// then lays out a fixed board and starts a two-unit drag of column 4, with both extra stone
    /// counts set to 0 for the drag.
    /// </summary>
    private IEnumerator EnterThirdStage_EnterState()
    {
        Debug.Log("DID ENTER THIRD STAGE");

        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

        while (!LoadFinished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("Top_UILayer");
        sceneLoader.onSceneLoadStartedListeners += OnStage3LeaveGame;

        EventManager.instance.AddListener(this, Events.GameStart);
        GameStarted = false;
        while (!GameStarted)
            yield return null;
        if (TimeManager.Pause)
        {
            GameMenu.Hide();
            TimeManager.Pause = false;
        }

        // The later stage 3 parts wait on this event.
        EventManager.instance.AddListener(this, Events.Skill_Activated_Animation_Finished);

        EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);
        GameController.Instance.canControl = false;

        bool finished = false;
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog14"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, true, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        GameController gameController = GameController.Instance;
        slide_Tutorial_39 = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("slide_tutorial_39"))) as GameObject;

        // Floor marks cover first components 4 and 5 at second components 3 to 5.
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(4,3)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(4,4)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(4,5)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(5,3)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(5,4)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(5,5)));
        // The running lights on (2,4) and (3,4) are in column 4, each two steps from (4,4) and
        // (5,4), which matches the two-unit drag below.
        runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(2,4)));
        runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(3,4)));

        // Every cell with indices 0 to 5 in both components is set exactly once, 36 calls with
        // delay 0, so the board is the same on every attempt.
        float delay = 0f;
        gameController.ChangeSpecificStone(4, 3, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 5, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 3, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 5, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 4, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 4, StoneType.Wind, StoneLevel.First, delay);
        // Wind is on (2,4), (3,4) and the four corners of the marked block. The block is all Wind
        // only when the two column 4 stones land on (4,4) and (5,4).
        gameController.ChangeSpecificStone(0, 0, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(0, 1, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(0, 2, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(0, 3, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(0, 4, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(0, 5, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 0, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 1, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 2, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 3, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 4, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 5, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 0, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 1, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 2, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 3, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 5, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 0, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 1, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 2, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 3, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 5, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 0, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 1, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 2, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 4, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 0, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 1, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 2, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 4, StoneType.Percussion, StoneLevel.First, delay);
        // A short pause after the layout before the drag begins.
        yield return new WaitForSeconds(1.0f);

        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;

        // Set to 0 during the drag. Part2 raises them to 20 for its dialog.
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 0;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 0;

        // Column drag of column 4 (mouse y axis), in the positive direction, exactly 2 units.
        // Success moves straight to Part2.
        MovementTutorial_EnterState(slide_Tutorial_39, State.EnterThirdStage_Part2, false, true, 4, 2);
        yield return null;
    }

    /// <summary>
    /// Runs the drag check every frame while this state is current.
    /// </summary>
    private void EnterThirdStage_Update()
    {
        MovementTutorial_Update();
    }

    #endregion

    #region State - Enter Third Stage - Part 2
    /// <summary>
    /// On a direct hand-over it clears the first drag's hints, fits the board and waits for the
    /// skill animation the match triggers. On both paths it records Part2 on the player, plays
    /// dialog 15 with extra stones at 20, waits for the board to become Idle, and lays out the
    /// second board with a two-unit drag of row 1.
    /// </summary>
    private IEnumerator EnterThirdStage_Part2_EnterState()
    {
        Debug.Log("Third Stage Part 2");

        // True only when the column drag ran in this scene.
        if (LoadFinished)
        {
            Destroy(slide_Tutorial_39);
            GameController.Instance.StartFitting();

            Singleton<DataInitializer>.Instance.GameContext.PlayerData.MinCombToAttack = 20;

            DestroyEffectList(floorMarks);
            DestroyEffectList(runningLights);
            
            // Cleared first. HandleEvent sets it only during Part2 or Part3.
            skillEffectFinished = false;
            while(!skillEffectFinished)
            {
                yield return null;
            }
        }
        else
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadGameStartDelegate;

            while (!LoadFinished)
            {
                yield return null;
            }

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage3LeaveGame;
            GameStarted = false;
            while (!GameStarted)
            {
                yield return null;
            }
            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }

            EventManager.instance.AddListener(this, Events.Skill_Activated_Animation_Finished);
            EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);
            GameController.Instance.canControl = false;
        }

        // Recorded here because the drag reached this state without ChangeState.
        player.TutorialState = State.EnterThirdStage_Part2;
        
        // Extra stones and the minimum combo are raised for the dialog, then lowered again for the
        // drag.
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;
        gameContext.PlayerData.MinCombToAttack = 20;

        bool finished = false;
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog15"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, true, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // The new layout is applied only once the board is back in Idle state, so no stone
        // changes overlap the resolution of the previous match.
        while ((GameController.State)GameController.Instance.currentState != GameController.State.Idle)
        {
            yield return null;
        }

        // Back to 0 for the second drag.
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 0;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 0;

        GameController gameController = GameController.Instance;

        slide_Tutorial_40 = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("slide_tutorial_40"))) as GameObject;

        // Floor marks on (0,2), (0,3), (1,3), (2,3) and (2,4).
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(0, 2)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(0, 3)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(1, 3)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(2, 3)));
        floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(2, 4)));
        runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(1, 1)));

        // The running light cell (1,1) and the four floor mark cells other than (1,3) get
        // second-level String stones. Every other cell gets a first-level stone.
        float delay = 0f;
        // Again all 36 cells are set exactly once with delay 0.
        gameController.ChangeSpecificStone(1, 1, StoneType.String, StoneLevel.Second, delay);
        gameController.ChangeSpecificStone(0, 2, StoneType.String, StoneLevel.Second, delay);
        gameController.ChangeSpecificStone(0, 3, StoneType.String, StoneLevel.Second, delay);
        gameController.ChangeSpecificStone(2, 3, StoneType.String, StoneLevel.Second, delay);
        gameController.ChangeSpecificStone(2, 4, StoneType.String, StoneLevel.Second, delay);
        gameController.ChangeSpecificStone(0, 0, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(0, 1, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(0, 4, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(0, 5, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 0, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 2, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 3, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 4, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(1, 5, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 0, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 1, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 2, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(2, 5, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 0, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 1, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 2, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 3, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 4, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(3, 5, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 0, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 1, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 2, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 3, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 4, StoneType.Wind, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(4, 5, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 0, StoneType.Percussion, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 1, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 2, StoneType.String, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 3, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 4, StoneType.Recover, StoneLevel.First, delay);
        gameController.ChangeSpecificStone(5, 5, StoneType.String, StoneLevel.First, delay);

        yield return new WaitForSeconds(1.0f);

        // Game data is reset after the new layout and before the drag begins.
        Singleton<DataInitializer>.Instance.GameContext.GameData.ResetData();

        // Row drag of row 1 (mouse x axis), in the positive direction, exactly 2 units. (1,1) and
        // (1,3) are two steps apart in row 1. Success moves to Part3.
        MovementTutorial_EnterState(slide_Tutorial_40, State.EnterThirdStage_Part3, true, true, 1, 2);
        yield return null;
    }

    /// <summary>
    /// Runs the drag check every frame while this state is current.
    /// </summary>
    private void EnterThirdStage_Part2_Update()
    {
        MovementTutorial_Update();
    }

    #endregion

    #region State - Enter Third Stage - Part 3
    /// <summary>
    /// On a direct hand-over it mirrors Part2: it clears the hints, fits the board and waits for
    /// the skill animation. Then dialog 16 plays, extra stones go back to 0, MinCombToAttack goes
    /// back to 3, and Let's Go releases the game for WaitingThirdStageCleared.
    /// </summary>
    private IEnumerator EnterThirdStage_Part3_EnterState()
    {
        Debug.Log("Third Stage Part 3");

        if (LoadFinished)
        {
            Destroy(slide_Tutorial_40);
            GameController.Instance.StartFitting();
            Singleton<DataInitializer>.Instance.GameContext.PlayerData.MinCombToAttack = 20;
            DestroyEffectList(floorMarks);
            DestroyEffectList(runningLights);

            // Cleared before waiting, as in Part2.
            skillEffectFinished = false;
            while (!skillEffectFinished)
            {
                yield return null;
            }
        }
        else
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadGameStartDelegate;

            while (!LoadFinished)
            {
                yield return null;
            }

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage3LeaveGame;
            GameStarted = false;
            while (!GameStarted)
            {
                yield return null;
            }
            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }

            EventManager.instance.AddListener(this, Events.Skill_Activated_Animation_Finished);
            EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);
            GameController.Instance.canControl = false;
        }

        // Recorded here because the row drag reached this state without ChangeState.
        player.TutorialState = State.EnterThirdStage_Part3;

        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;
        gameContext.PlayerData.MinCombToAttack = 20;

        bool finished = false;
        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog16"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, true, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // The extra stones from the dialog are removed before play resumes.
        gameContext.PlayerData.ExtraStonesForSkillLevel1 = 0;
        gameContext.PlayerData.ExtraStonesForSkillLevel2 = 0;

        // The normal minimum combo of 3 applies from here until the stage ends.
        Singleton<DataInitializer>.Instance.GameContext.PlayerData.MinCombToAttack = 3;
        GameObject letGO = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("Let's Go"))) as GameObject;
        EnemyController.Instance.SetTransientTimeScale(1f, float.PositiveInfinity);
        GameController.Instance.canControl = true;
        ChangeState(State.WaitingThirdStageCleared);
    }
    #endregion

    #region State - Waiting Third Stage Clear
    /// <summary>
    /// Only listens for GameOver. Unlike the earlier waits it sets no stone or combo values and
    /// does not rebuild the effects.
    /// </summary>
    private IEnumerator WaitingThirdStageCleared_EnterState()
    {
        Debug.Log("Waiting Third Stage Cleared");

        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

            while (!LoadFinished)
                yield return null;

            // After a resume, leaving stage 3 still rolls back to BatonUpgraded.
            sceneLoader.onSceneLoadStartedListeners += OnStage3LeaveGame;
        }

        // A cleared GameOver in this state swaps OnStage3LeaveGame for OnStage3NextState.
        EventManager.instance.AddListener(this, Events.GameOver);
    }
    #endregion

    #region State - Third Stage Cleared
    /// <summary>
    /// From here the map opens up: the back handler enables Band, Inventory and all map buttons.
    /// The step then watches scene loads for stage 4.
    /// </summary>
    private IEnumerator ThirdStageCleared_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Third Stage Cleared");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        // Everything is disabled first, then Band, Inventory and all map buttons are enabled.
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            backGroundManager.SetEnableBandButton(true);
            backGroundManager.SetEnableInventoryButton(true);
            backGroundManager.SetEnableAllMapButtons(true);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Check did enter stage4.
        sceneLoader.onSceneLoadStartedListeners += OnCheckDidEnterStage4;
    }

    /// <summary>
    /// Advances only for a normal stage with sequence 4 that loads the Destra scene. Unlike the
    /// earlier checks, any other load leaves the handler in place, so the player can play other
    /// stages first.
    /// </summary>
    private void OnCheckDidEnterStage4()
    {
        if (((Stage)sceneLoader.SelectedStage).StageType == StageType.Normal && 
            ((Stage)sceneLoader.SelectedStage).Sequence == 4 &&
            sceneLoader.LoadingLevel == "SceneConfigs/Destra")
        {
            ChangeState(State.EnterForthStage);
            sceneLoader.onSceneLoadStartedListeners -= OnCheckDidEnterStage4;
        }
    }

    #endregion

    #region State - Enter Forth Stage
    /// <summary>
    /// Only the flags need resetting, since stage 4 creates no board effects.
    /// </summary>
    private void ResetEnterForthStage()
    {
        ResetFlagShip();
    }

    /// <summary>
    /// Leaving stage 4 before it is cleared rolls back to ThirdStageCleared.
    /// </summary>
    private void OnStage4LeaveGame()
    {
        ResetEnterForthStage();
        ChangeState(State.ThirdStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage4LeaveGame;
    }

    /// <summary>
    /// Swapped in on a cleared GameOver. The next scene load moves to ForthStageCleared.
    /// </summary>
    private void OnStage4NextState()
    {
        ChangeState(State.ForthStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage4NextState;
    }

    /// <summary>
    /// Waits until the last enemy of the stage is current, then for its appear animation, then
    /// stops time for dialogs 17 and 17.5 with a marker at a fixed point between them. No drag or
    /// lock follows, and play resumes into WaitingForthStageCleared.
    /// </summary>
    private IEnumerator EnterForthStage_EnterState()
    {
        Debug.Log("Enter Stage4");

        // Only subscribed when the load has not yet been reported.
        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

        while (!LoadFinished)
        {
            yield return null;
        }

        sceneLoader.onSceneLoadStartedListeners += OnStage4LeaveGame;

        // Cleared before the check, so a value from an earlier attempt cannot skip the wait.
        s4Boss = false;

        // Subscribed before the enemy check, so the last enemy's appearance can be seen.
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        // The enemy counts as the last one once Sequence equals EnemiesCount. Until then
        // OnCheckEnemySequenceStage4 checks every next enemy. With EnemiesCount 3, the flag is set
        // when Sequence becomes 3.
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s4Boss = true;
        }
        else
        {
            enemyData.OnNextEnemyListeners += OnCheckEnemySequenceStage4;
        }

        // Waits until the last enemy is current.
        while (!s4Boss)
        {
            yield return null;
        }
        // Cleared after the last enemy is current, so an earlier appearance does not count.
        EnemyAppeared = false;

        while (!EnemyAppeared)
        {
            yield return null;
        }

        if (TimeManager.Pause)
        {
            GameMenu.Hide();
            TimeManager.Pause = false;
        }

        // Game time is stopped for both dialogs.
        TimeManager.timeScale = 0f;
        CreateInGameTutorialEffects("Top_UILayer");

        bool finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog17"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // The marker is placed at a fixed world position for dialog 17.5 only.
        here_MM.SetActive(true);
        here_MM_Transform.position = new Vector3(0f, -0.35f, 0f);
        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog17.5"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Time resumes and the marker is hidden before the wait step starts.
        TimeManager.timeScale = 1f;

        here_MM.SetActive(false);

        ChangeState(State.WaitingForthStageCleared);
    }

    /// <summary>
    /// Removes itself once it has seen the last enemy.
    /// </summary>
    private void OnCheckEnemySequenceStage4(Enemy enemy)
    {
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s4Boss = true;
            enemyData.OnNextEnemyListeners -= OnCheckEnemySequenceStage4;
        }
    }
    #endregion

    #region State Forth Stage Cleared
    /// <summary>
    /// Listens for GameOver. On a resume it also restores the leave handler first.
    /// </summary>
    private IEnumerator WaitingForthStageCleared_EnterState()
    {
        Debug.Log("waiting to clear stage4");

        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

            while (!LoadFinished)
                yield return null;

            sceneLoader.onSceneLoadStartedListeners += OnStage4LeaveGame;
        }

        EventManager.instance.AddListener(this, Events.GameOver);
    }

    /// <summary>
    /// Plays dialog 18 on the map, then moves to MeladianStoneRecieved without another onBack wait.
    /// </summary>
    private IEnumerator ForthStageCleared_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Forth Stage Cleared");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("UILayer");
        SetEnableHomeAndSettingButton(false);
        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog18"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Lets the next step skip its onBack wait.
        didComeFromForthStageCleared = true;
        ChangeState(State.MeladianStoneRecieved);
    }
    #endregion

    #region State Meladian Stone Recieved
    /// <summary>
    /// Guides the musician gacha in the store. A successful purchase records MusicianCardBought on
    /// the player. The step then waits for the store menu to be destroyed and rebuilt, points at
    /// the setting button on the new one, and moves to MusicianCardBought.
    /// </summary>
    private IEnumerator MeladianStoneRecieved_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Meladian Stone Recieved");

        bool finished = false;

        // Runs only on a resume.
        if (!didComeFromForthStageCleared)
        {
            backGroundManager.onBack = delegate {
                backGroundManager.SetEnableAllButtonOnMap(false);
                finished = true;
            };

            while (!finished)
            {
                yield return null;
            }
        }
        
        CreateInGameTutorialEffects("UILayer");
        here_MM_Reflect.SetActive(true);
        backGroundManager.SetEnableStoreButton(true);
        SetEnableHomeAndSettingButton(false);
        tempEffectPos = backGroundManager.GetStoreButtonPos();
        // The reflect marker is offset 0.055 left and 0.182 down from the store button, with z set
        // to 0.
        here_MM_Reflect_Transform.position = new Vector3(tempEffectPos.x - 0.055f, tempEffectPos.y - 0.182f, 0f);

        while (backGroundManager.StoreMainMenuPanel == null)
        {
            yield return null;
        }
        here_MM_Reflect.SetActive(false);

        finished = false;
        GUIStoreMainmenuPanel storeMainMenuPanel = backGroundManager.StoreMainMenuPanel;
        // Tutorial mode is on and only the musician gacha slot is enabled. The free button is
        // blocked as well.
        storeMainMenuPanel.onStartFinished = delegate {
            storeMainMenuPanel.isInGameTutorial = true;
            SetEnableHomeAndSettingButton(false);
            storeMainMenuPanel.setEnableAllMenuIcons(false);
            storeMainMenuPanel.setEnableBatonGachaSlot(false);
            storeMainMenuPanel.setEnableMusicianGachaSlot(true);
            backGroundManager.StoreMainPanel.btnFreeMS.AllowClick(false);
            here_MM_Reflect.SetActive(true);
            here_MM_Reflect_Transform.position = storeMainMenuPanel.GetMusicianGachaSlotPos();
        };

        // Tapping the musician gacha ends the first wait.
        storeMainMenuPanel.OnClickMusicianGacha = delegate {
            here_MM_Reflect.SetActive(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        finished = false;

        // The purchase callback ends the second wait and records the new state on the player.
        storeMainMenuPanel.OnSuccessBoughtGacha = delegate {
            finished = true;

            player.TutorialState = State.MusicianCardBought;
            GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
                // Do Nothing now!
            });
        };

        while (!finished)
        {
            yield return null;
        }

        // A destroyed Unity object compares equal to null, so this waits until the purchase flow
        // has removed the old menu.
        while (storeMainMenuPanel != null)
        {
            yield return null;
        }

        // Then waits for the menu that replaces it.
        while (backGroundManager.StoreMainMenuPanel == null)
        {
            yield return null;
        }

        finished = false;
        // The new menu turns tutorial mode off, disables every slot and points at the setting
        // button.
        storeMainMenuPanel = backGroundManager.StoreMainMenuPanel;
        storeMainMenuPanel.onStartFinished = delegate {
            storeMainMenuPanel.isInGameTutorial = false;
            backGroundManager.SetEnableSettingButton(true);
            here_MM_Reflect.SetActive(true);
            here_MM_Reflect_Transform.position = backGroundManager.GetSettingButtonPos();
            backGroundManager.SetEnableHomeButton(false);
            storeMainMenuPanel.setEnableAllMenuIcons(false);
            storeMainMenuPanel.setEnableBatonGachaSlot(false);
            storeMainMenuPanel.setEnableMusicianGachaSlot(false);
            backGroundManager.StoreMainPanel.btnFreeMS.AllowClick(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // The setting button click hides the marker.
        backGroundManager.HeadDiscButton.onClick += SettingButtonTemporaryDelegate;

        ChangeState(State.MusicianCardBought);
    }
    #endregion

    #region State Musician Card Bought
    /// <summary>
    /// Guides sharing a musician: Feat Friends (menu button 3), the musician slot in the friend
    /// menu, shared slot 3 and the share popup. Closing the shared panel records FeaturingChose,
    /// and the step moves on once both friend panels are destroyed. Unlike the steps around it, it
    /// does not wait for the background manager to exist and uses the cached one.
    /// </summary>
    private IEnumerator MusicianCardBought_EnterState()
    {
        Debug.Log("Musician Card Bought");

        bool finished = false;

        // The cached manager from the previous step is used as is.
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        SetEnableHomeAndSettingButton(false);
        CreateInGameTutorialEffects("UILayer");

        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog19"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Press marker 0.15 above menu button 3, the Feat Friends button enabled here.
        backGroundManager.SetEnableFeatFriendsButton(true);
        SetEnableHomeAndSettingButton(false);
        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapMenuButtonPos(3);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);
        // Clicking Feat Friends only hides the marker. The step goes on when the friend panel
        // appears.
        backGroundManager.GetFeatFriendButton().onClicked += delegate(GUIMainShortcutIcons button) {
            push.SetActive(false);
        };

        while (backGroundManager.FriendMainPanel == null)
        {
            yield return null;
        }

        GUIFriendMainPanel friendMainPanel = backGroundManager.FriendMainPanel;

        while (friendMainPanel.FriendMainMenuPanel == null)
        {
            yield return null;
        }

        finished = false;
        GUIFriendMainmenuPanel friendMainMenuPanel = friendMainPanel.FriendMainMenuPanel;
        friendMainMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            friendMainMenuPanel.setEnableAllButtons(false);
            friendMainMenuPanel.setEnableMusicianSlot(true);
            here_MM.SetActive(true);
            here_MM_Transform.localPosition = friendMainMenuPanel.GetMusicianSlotPos();
        };

        while (friendMainMenuPanel.FriendMusicianSharedPanel == null)
        {
            yield return null;
        }

        here_MM.SetActive(false);
        GUIFriendMusicianSharedPanel friendMusicianSharedPanel = friendMainMenuPanel.FriendMusicianSharedPanel;
        // Tutorial mode is set before the panel's start callback runs.
        friendMusicianSharedPanel.isInGameTutorial = true;
        friendMusicianSharedPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            friendMusicianSharedPanel.SetEnableItemSlot(3, true);
            here_MM.SetActive(true);
            here_MM_Transform.localPosition = friendMusicianSharedPanel.GetMusicianShareSlotPos(3);
        };
        // Reads the popup's OK position into tempEffectPos and hides the marker.
        friendMusicianSharedPanel.OnClickShareFeaturing = delegate(PopupWindow msg) {
            SetEnableHomeAndSettingButton(false);
            tempEffectPos = msg.okButton.transform.position;
            here_MM.SetActive(false);
        };
        // Callbacks from the panel keep the header buttons off.
        friendMusicianSharedPanel.OnCallBack = delegate {
            SetEnableHomeAndSettingButton(false);
        };
        // Closing the panel records FeaturingChose ahead of currentState.
        friendMusicianSharedPanel.onCloseFinished = delegate {
            player.TutorialState = State.FeaturingChose;
            GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
                // Do Nothing now!
            });
        };

        // Waits for the shared panel and then the friend menu to be destroyed.
        while (friendMusicianSharedPanel != null)
        {
            yield return null;
        }

        while (friendMainMenuPanel != null)
        {
            yield return null;
        }

        ChangeState(State.FeaturingChose);
    }
    #endregion

    #region State - Featuring Chose
    /// <summary>
    /// Waits for onBack without disabling any buttons, so the player plays freely until the Festa
    /// stage 4 check fires.
    /// </summary>
    private IEnumerator FeaturingChose_EnterState()
    {
        Debug.Log("Featuring Chose");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        // This back handler only ends the wait.
        backGroundManager.onBack = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Registered after onBack. It stays subscribed until a matching load.
        sceneLoader.onSceneLoadStartedListeners += OnCheckDidEnterStage8;
    }

    /// <summary>
    /// Needs a normal stage in Region Festa with sequence 4 that loads the Festa scene. Any other
    /// load keeps the handler.
    /// </summary>
    private void OnCheckDidEnterStage8()
    {
        if (((Stage)sceneLoader.SelectedStage).StageType == StageType.Normal && 
            ((Stage)sceneLoader.SelectedStage).Region == Region.Festa && 
            ((Stage)sceneLoader.SelectedStage).Sequence == 4 &&
            sceneLoader.LoadingLevel == "SceneConfigs/Festa")
        {
            ChangeState(State.EnterEighthStage);
            sceneLoader.onSceneLoadStartedListeners -= OnCheckDidEnterStage8;
        }
    }

    #endregion

    #region State - Enter Eight Stage
    private void ResetEnterEightStageState()
    {
        ResetFlagShip();
    }

    /// <summary>
    /// Leaving stage 8 before it is cleared rolls back to FeaturingChose.
    /// </summary>
    private void OnStage8LeaveGame()
    {
        ResetEnterEightStageState();
        ChangeState(State.FeaturingChose);
        sceneLoader.onSceneLoadStartedListeners -= OnStage8LeaveGame;
    }

    /// <summary>
    /// Swapped in on a cleared GameOver. The next scene load moves to EighthStageCleared.
    /// </summary>
    private void OnStage8NextState()
    {
        ChangeState(State.EighthStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage8NextState;
    }

    /// <summary>
    /// When the last enemy appears it stops time and plays dialog 20. It then shows a marker at a
    /// fixed local position during dialog 20.5, and the genre bonus panel under the UI root during
    /// dialog 20.6.
    /// </summary>
    private IEnumerator EnterEighthStage_EnterState()
    {
        Debug.Log("Enter Eight Stage");

        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

        while (!LoadFinished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("Top_UILayer");
        sceneLoader.onSceneLoadStartedListeners += OnStage8LeaveGame;

        s8Boss = false;

        // Subscribed before the enemy check, as in stage 4.
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s8Boss = true;
        }
        else
        {
            enemyData.OnNextEnemyListeners += OnCheckEnemySequenceStage8;
        }

        while (!s8Boss)
        {
            yield return null;
        }

        EnemyAppeared = false;

        while (!EnemyAppeared)
        {
            yield return null;
        }

        if (TimeManager.Pause)
        {
            GameMenu.Hide();
            TimeManager.Pause = false;
        }

        // Time stays at 0 through all three dialogs.
        TimeManager.timeScale = 0f;

        bool finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog20"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        here_MM.SetActive(true);
        // Local position, unlike stage 4's world position.
        here_MM_Transform.localPosition = new Vector3(-0.344f, -0.071f, 0f);
        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog20.5"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        here_MM.SetActive(false);

        // Parented under the UI root 80 units above its centre. This step does not destroy it.
        GameObject genreBonusPanel = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("GenreBonusPanelTutorial"))) as GameObject;
        genreBonusPanel.transform.parent = uiRoot.transform;
        genreBonusPanel.transform.localScale = Vector3.one;
        genreBonusPanel.transform.localPosition = new Vector3(0f, 80f, 0f);
        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog20.6"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Time resumes only after dialog 20.6.
        TimeManager.timeScale = 1f;

        ChangeState(State.WaitingEighthStageCleared);
    }

    /// <summary>
    /// Removes itself once it has seen the last enemy.
    /// </summary>
    private void OnCheckEnemySequenceStage8(Enemy enemy)
    {
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s8Boss = true;
            enemyData.OnNextEnemyListeners -= OnCheckEnemySequenceStage8;
        }
    }

    #endregion

    #region State -  Eighth Stage Cleared
    /// <summary>
    /// Listens for GameOver. On a resume it also restores the leave handler.
    /// </summary>
    private IEnumerator WaitingEighthStageCleared_EnterState()
    {
        Debug.Log("Waiting Enight Stage Cleared");

        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

            while (!LoadFinished)
            {
                yield return null;
            }

            sceneLoader.onSceneLoadStartedListeners += OnStage8LeaveGame;
        }

        EventManager.instance.AddListener(this, Events.GameOver);
    }

    /// <summary>
    /// Waits for onBack, then watches for Heimlich stage 4.
    /// </summary>
    private IEnumerator EighthStageCleared_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Eight Stage Cleared");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        sceneLoader.onSceneLoadStartedListeners += OnCheckDidEnterStageTwelve;
    }

    /// <summary>
    /// Same conditions as the stage 8 check, for Heimlich and its scene.
    /// </summary>
    private void OnCheckDidEnterStageTwelve()
    {
        if (((Stage)sceneLoader.SelectedStage).StageType == StageType.Normal &&
            ((Stage)sceneLoader.SelectedStage).Region == Region.Heimlich && 
            ((Stage)sceneLoader.SelectedStage).Sequence == 4 &&
            sceneLoader.LoadingLevel.Equals("SceneConfigs/Heimlich"))
        {
            ChangeState(State.EnterTwelveStage);
            sceneLoader.onSceneLoadStartedListeners -= OnCheckDidEnterStageTwelve;
        }
    }
    #endregion

    #region State - Enter Twelve stage
    private void ResetEnterTwelveStageState()
    {
        ResetFlagShip();
    }

    /// <summary>
    /// Leaving stage 12 before its scene rolls back to EighthStageCleared.
    /// </summary>
    private void OnStage12LeaveGame()
    {
        ResetEnterTwelveStageState();
        ChangeState(State.EighthStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage12LeaveGame;
    }

    /// <summary>
    /// Swapped in by Part2 after its scene. The next scene load moves to TwelveStageCleared.
    /// </summary>
    private void OnStage12NextState()
    {
        ResetFlagShip();
        ChangeState(State.TwelveStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage12NextState;
    }

    /// <summary>
    /// Waits for the last enemy, then listens for enemy deaths and for instant kill start and end.
    /// The last enemy's death, reported by HandleEvent while this state is current, leads to Part2.
    /// This stage has no GameOver listener, because Part2 swaps in the next state handler itself.
    /// </summary>
    private IEnumerator EnterTwelveStage_EnterState()
    {
        Debug.Log("Twelevestage");

        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

        while (!LoadFinished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("Top_UILayer");
        sceneLoader.onSceneLoadStartedListeners += OnStage12LeaveGame;

        // Cleared before the check, so an earlier attempt cannot skip the wait.
        s12Boss = false;
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s12Boss = true;
        }
        else
        {
            enemyData.OnNextEnemyListeners += OnCheckEnemySequenceStage12;
        }

        while (!s12Boss)
        {
            yield return null;
        }

        // Death and instant kill listeners are added only once the last enemy is current.
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.InstantKill_Activated);
        EventManager.instance.AddListener(this, Events.InstantKill_Finished);
        // Cleared before the wait, so an instant kill reported earlier cannot hold Part2.
        isWaitForInstantKill = false;
        s12BossDeath = false;

        // Ends when HandleEvent sees a death while s12Boss is true.
        while (!s12BossDeath)
        {
            yield return null;
        }

        ChangeState(State.EnterTwelveStage_Part2);
    }

    /// <summary>
    /// Removes itself once it has seen the last enemy.
    /// </summary>
    private void OnCheckEnemySequenceStage12(Enemy enemy)
    {
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s12Boss = true;
            enemyData.OnNextEnemyListeners -= OnCheckEnemySequenceStage12;
        }
    }

    /// <summary>
    /// Runs the scripted scene after the boss falls. It waits out the slow effect, stops time,
    /// blocks pausing, and waits for any running instant kill and skill animation. It then breaks
    /// the combo, swaps the enemy sprite and plays dialogs 21 and 21.5 around a spore effect.
    /// Finally it makes the next scene load advance the state and resumes time after one second.
    /// </summary>
    private IEnumerator EnterTwelveStage_Part2_EnterState()
    {
        Debug.Log("EnterTwelveStage Part 2");

        // On a resume the load is awaited and the leave handler restored.
        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

            while (!LoadFinished)
                yield return null;

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage12LeaveGame;
            EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
            // On a resume, waits for the current enemy's death.
            while (!enemyData.IsDeath)
            {
                yield return null;
            }

            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }
        }

        // In case Enemy is slow down.
        EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
        while (enemyGraphic.IsSlowEffect)
        {
            yield return null;
        }

        // Time and pausing are stopped only after the slow effect ends. The waits below then run
        // with time at 0.
        TimeManager.timeScale = 0f;
        Singleton<Settings>.Instance.pauseAllowed = false;

        // true between InstantKill_Activated and InstantKill_Finished.
        while (isWaitForInstantKill)
        {
            yield return null;
        }
        
        // In case skill effect is still playing.
        if (Singleton<SkillActivatedAnimation>.InstanceExists)
        {
            while (Singleton<SkillActivatedAnimation>.Instance.IsPlaying)
            {
                yield return null;
            }
        }
        
        // The combo is broken before the sprite swap and the dialogs.
        Singleton<DataInitializer>.Instance.GameContext.GameData.ComboBroken();

        TimeManager.timeScale = 0f;
        // The enemy graphic shows the loaded sprite for the dialogs.
        Sprite bondoneeSprite = Resources.Load<Sprite>(GetStringLoadPrefab("Bondonee"));
        Singleton<EnemyGraphic>.Instance.Sprite = bondoneeSprite;
        bool finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog21"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Spawned between the two dialogs and not kept.
        GameObject spore = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("Spore"))) as GameObject;
        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog21.5"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        // Pausing stays blocked after the dialogs.
        Singleton<Settings>.Instance.pauseAllowed = false;

        // From here on a scene load counts as clearing the stage rather than leaving it.
        sceneLoader.onSceneLoadStartedListeners -= OnStage12LeaveGame;
        sceneLoader.onSceneLoadStartedListeners += OnStage12NextState;
        // Time resumes one second after the handler swap.
        yield return new WaitForSeconds(1f);
        TimeManager.timeScale = 1f;
    }
    #endregion

    #region State Twelve Stage Cleared
    /// <summary>
    /// Waits for onBack, then watches for Glanzend stage 1.
    /// </summary>
    private IEnumerator TwelveStageCleared_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Twelve Stage Cleared");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        sceneLoader.onSceneLoadStartedListeners += OnCheckDidEnterStage13;
    }

    /// <summary>
    /// Needs a normal Glanzend stage with sequence 1 that loads the Glanzend scene. Any other load
    /// keeps the handler.
    /// </summary>
    private void OnCheckDidEnterStage13()
    {
        if (((Stage)sceneLoader.SelectedStage).StageType == StageType.Normal && 
            ((Stage)sceneLoader.SelectedStage).Region == Region.Glanzend && 
            ((Stage)sceneLoader.SelectedStage).Sequence == 1 &&
            sceneLoader.LoadingLevel == "SceneConfigs/Glanzend")
        {
            ChangeState(State.EnterThirteenStage);
            sceneLoader.onSceneLoadStartedListeners -= OnCheckDidEnterStage13;
        }
    }

    #endregion

    #region State - Enter Thirteen Stage
    private void ResetEnterThirteenStage()
    {
        ResetFlagShip();
    }

    /// <summary>
    /// Leaving stage 13 before its scene rolls back to TwelveStageCleared.
    /// </summary>
    private void OnStage13LeaveGame()
    {
        ResetEnterThirteenStage();
        ChangeState(State.TwelveStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage13LeaveGame;
    }

    /// <summary>
    /// Swapped in by Part2. The next scene load moves to ThirteenStageCleared.
    /// </summary>
    private void OnStage13NextState()
    {
        ResetFlagShip();
        ChangeState(State.ThirteenStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage13NextState;
    }

    /// <summary>
    /// After the last enemy dies and any skill animation ends, the enemy sprite is cleared, the
    /// combo broken, and the board put in NothingState with control off. Part2 then plays the
    /// appearance scene.
    /// </summary>
    private IEnumerator EnterThirteenStage_EnterState()
    {
        Debug.Log("Enter Stage 13");

        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

        while (!LoadFinished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("Top_UILayer");
        sceneLoader.onSceneLoadStartedListeners += OnStage13LeaveGame;

        // Cleared before the check, as in the other stages.
        s13LastEnemy = false;

        // Listening starts before the last enemy check.
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s13LastEnemy = true;
        }
        else
        {
            enemyData.OnNextEnemyListeners += OnCheckEnemySequenceStage13;
        }

        while (!s13LastEnemy)
        {
            yield return null;
        }

        // Cleared before the wait. HandleEvent sets it only while s13LastEnemy is true.
        s13LastEnemyDeath = false;
        while (!s13LastEnemyDeath)
        {
            yield return null;
        }
        if (Singleton<SkillActivatedAnimation>.InstanceExists)
        {
            while (Singleton<SkillActivatedAnimation>.Instance.IsPlaying)
            {
                yield return null;
            }
        }
        // The sprite is cleared before the board is stopped.
        Singleton<EnemyGraphic>.Instance.Sprite = null;
        Singleton<DataInitializer>.Instance.GameContext.GameData.ComboBroken();

        GameController gameController = GameController.Instance;
        // The controller's state and its state holder are both set. The same pair is set to
        // GameOver at the end of Part2.
        gameController.currentState = GameController.State.NothingState;
        gameController.gameControllerState.currentState = GameController.State.NothingState;
        gameController.canControl = false;

        ChangeState(State.EnterThirteenStage_Part2);
    }

    private void OnCheckEnemySequenceStage13(Enemy enemy)
    {
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s13LastEnemy = true;
            enemyData.OnNextEnemyListeners -= OnCheckEnemySequenceStage13;
        }
    }

    /// <summary>
    /// Spawns Shvi_Born, waits 7.5 seconds, shows the Shvi sprite and plays dialog 22 under that
    /// localized name. It then swaps in the next state handler, fades the sprite over 3.5 seconds
    /// alongside Shvi_Gone, clears it, restores time, and sets the board to GameOver to end the
    /// stage.
    /// </summary>
    private IEnumerator EnterThirteenStage_Part2_EnterState()
    {
        Debug.Log("Thirteen Stage Part 2");

        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

            while (!LoadFinished)
            {
                yield return null;
            }

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage13LeaveGame;

            // On a resume, waits for the current enemy's death and repeats the board stop from the
            // previous step.
            EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
            while (!enemyData.IsDeath)
            {
                yield return null;
            }

            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }

            Singleton<EnemyGraphic>.Instance.Sprite = null;
            Singleton<DataInitializer>.Instance.GameContext.GameData.ComboBroken();
            GameController gameController = GameController.Instance;
            gameController.currentState = GameController.State.NothingState;
            gameController.gameControllerState.currentState = GameController.State.NothingState;
            gameController.canControl = false;
        }

        // Time and pausing are stopped for the whole scene.
        TimeManager.timeScale = 0f;
        Singleton<Settings>.Instance.pauseAllowed = false;
        // The effect plays during the fixed 7.5 second wait below.
        GameObject shviBorn = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("Shvi_Born"))) as GameObject;
        yield return new WaitForSeconds(7.5f);

        // The sprite is shown only after the wait.
        Sprite shviSprite = Resources.Load<Sprite>(GetStringLoadPrefab("Shvi"));
        Singleton<EnemyGraphic>.Instance.Sprite = shviSprite;
        bool finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog22"));

        // Unlike the other dialogs, the name argument is the localized Shvi string instead of an
        // empty one.
        StoryPanelNew.Show(uiRoot, storyConversations, null, null, Localization.Get("Shvi"), false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        Singleton<Settings>.Instance.pauseAllowed = false;

        // From here on a scene load counts as clearing stage 13.
        sceneLoader.onSceneLoadStartedListeners -= OnStage13LeaveGame;
        sceneLoader.onSceneLoadStartedListeners += OnStage13NextState;

        // The effect and a fade of the same length as the wait below run together.
        GameObject shviGone = Instantiate(Resources.Load<GameObject>(GetStringLoadPrefab("Shvi_Gone"))) as GameObject;
        Singleton<EnemyGraphic>.Instance.StartFadeAnimation(3.5f);

        yield return new WaitForSeconds(3.5f);

        // The sprite is cleared once the fade time has passed.
        Singleton<EnemyGraphic>.Instance.Sprite = null;
        Singleton<Settings>.Instance.pauseAllowed = false;
        TimeManager.timeScale = 1f;

        // GameOver on both the controller and its state holder ends the stage. The state itself
        // advances on the next scene load.
        GameController.Instance.currentState = GameController.State.GameOver;
        GameController.Instance.gameControllerState.currentState = GameController.State.GameOver;
    }
    #endregion

    #region State - Thirteen Stage Cleared
    /// <summary>
    /// Unlocks the phantom key card once. After dialog 23 it guides the player through Glanzend
    /// (town button 2), chapter 0, stage 0, the deck's phantom key slot and item 1, and on to the
    /// featuring screen. CheckSceneLoadStage14 decides entry into the next stage.
    /// </summary>
    private IEnumerator ThirteenStageCleared_EnterState()
    {
        // Set and sent only the first time, so a resumed step does not send it again.
        if (!player.IsUnlockPhantomKeyCard)
        {
            player.IsUnlockPhantomKeyCard = true;
            GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
                // Do Nothing now!
            });
        }

        Debug.Log("Thirteen Stage Clear");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;

        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("UILayer");
        SetEnableHomeAndSettingButton(false);
        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog23"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Press marker 0.15 above town button 2, the Glanzend button enabled here.
        backGroundManager.SetEnableGlanzendButton(true);
        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapTownButtonPos(2);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);

        while (backGroundManager.RegionMainPanel == null)
        {
            yield return null;
        }
        push.SetActive(false);

        backGroundManager.RegionMainPanel.btnMusic.Lock();

        GUIRegionChapterMenuPanel chapterMenuPanel = backGroundManager.RegionMainPanel.ChapterMenuPanel;
        chapterMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = chapterMenuPanel.GetChapterButtonPos(0);
        };
        chapterMenuPanel.onSelected = delegate {
            here_MM.SetActive(false);
        };

        while (chapterMenuPanel.StagePanel == null)
        {
            yield return null;
        }

        GUIRegionStageMenuPanel stageMenuPanel = chapterMenuPanel.StagePanel;
        stageMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            stageMenuPanel.SetEnableStages(0);
            here_MM.SetActive(true);
            here_MM_Transform.position = stageMenuPanel.GetStageButtonPos(0);
        };
        stageMenuPanel.onSelected = delegate {
            here_MM.SetActive(false);
        };

        while (backGroundManager.DeckMainPanel == null)
        {
            yield return null;
        }

        GUIDeckMainPanel deckMainPanel = backGroundManager.DeckMainPanel;

        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }
        finished = false;
        deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        deckTabMainPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            deckTabMainPanel.SetEnableAllButtons(false);
            // Only the phantom key slot is enabled. The start callback also ends the wait.
            deckTabMainPanel.SetEnablePhantomKeySlot(true);
            here_MM.SetActive(true);
            here_MM_Transform.position = deckTabMainPanel.GetPhantomkeySlot();
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        while (deckTabMainPanel.DeckSelectPhantomKeyPanel == null)
        {
            yield return null;
        }
        
        here_MM.SetActive(false);
        finished = false;
        GUIDeckSelectPhantomkeyPanel deckSelectPhantomKeyPanel = deckTabMainPanel.DeckSelectPhantomKeyPanel;
        deckSelectPhantomKeyPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            // Only phantom key item 1 can be chosen.
            deckSelectPhantomKeyPanel.SetEnableItemSlot(1, true);
            deckSelectPhantomKeyPanel.SetEnableItemPress(false);
            deckSelectPhantomKeyPanel.SetEnableSortButton(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = deckSelectPhantomKeyPanel.GetPhantomkeyItemSlotPos(1);
        };
        // Every dialog button except Select is locked.
        deckSelectPhantomKeyPanel.onSelected = delegate(GUIMsgMainTextBox msg) {
            here_MM_Transform.localPosition = msg.GetMsgButtonPos(GUIDialogButtonType.Select);
            msg.LockButton(GUIDialogButtonType.Profile);
            msg.LockButton(GUIDialogButtonType.Cancel);
            msg.LockButton(GUIDialogButtonType.Consume);
            msg.btnBlur.AllowClick(false);
            msg.phantomkeyInfo.AllowPress(false);
            msg.onSelect += delegate(bool status, GUIDialogButtonType buttonType) {
                here_MM.SetActive(false);
            };
        };
        deckSelectPhantomKeyPanel.onCloseFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // After the key list closes, the deck tab is read again for the Let button.
        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }

        deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        deckTabMainPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            deckTabMainPanel.SetEnableAllButtons(false);
            deckTabMainPanel.SetEnableLetButton(true);
            push.SetActive(true);
            tempEffectPos = deckTabMainPanel.GetLetButtonPos();
            pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);
        };

        // The featuring screen follows the Let button as in the earlier walks.
        while (deckTabMainPanel.DeckSelectFeaturingPanel == null)
        {
            yield return null;
        }
        push.SetActive(false);

        finished = false;
        GUIDeckSelectFeaturingPanel deckSelectFeaturingPanel = deckTabMainPanel.DeckSelectFeaturingPanel;
        deckSelectFeaturingPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        deckSelectFeaturingPanel.onSlotClick = delegate {
            SetEnableHomeAndSettingButton(false);
        };
        deckSelectFeaturingPanel.onSlotClickSelect = delegate {
            push.SetActive(true);
        };
        deckSelectFeaturingPanel.onSlotClickDeselect = delegate {
            push.SetActive(false);
        };
        deckSelectFeaturingPanel.onLetsButtonClick += delegate {
            push.SetActive(false);
        };

        // Entry into stage 14 is checked on the next scene load start.
        sceneLoader.onSceneLoadStartedListeners += CheckSceneLoadStage14;
    }

    /// <summary>
    /// Any Glanzend scene load advances, with no check on the stage itself. Any other load ends
    /// this controller. The handler runs once.
    /// </summary>
    private void CheckSceneLoadStage14()
    {
        if (sceneLoader.LoadingLevel == "SceneConfigs/Glanzend")
        {
            ChangeState(State.EnterForteenStage);
            sceneLoader.onSceneLoadStartedListeners -= CheckSceneLoadStage14;
        }
        else
        {
            sceneLoader.onSceneLoadStartedListeners -= CheckSceneLoadStage14;
            // remove Tutorial Effects if there's.
            if (effectParent != null)
            {
                Destroy(effectParent);
            }
            Destroy(gameObject);
        }
    }

    #endregion

    #region State - Enter Forteen Stage
    private void ResetEnterForteenStageState()
    {
        ResetFlagShip();
    }

    /// <summary>
    /// Leaving stage 14 before the last enemy dies rolls back to ThirteenStageCleared.
    /// </summary>
    private void OnStage14LeaveGame()
    {
        ResetEnterForteenStageState();
        ChangeState(State.ThirteenStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= OnStage14LeaveGame;
    }

    /// <summary>
    /// Swapped in after the last enemy dies. The next scene load moves to ForteenStageCleared.
    /// </summary>
    private void onStage14NextState()
    {
        ResetFlagShip();
        ChangeState(State.ForteenStageCleared);
        sceneLoader.onSceneLoadStartedListeners -= onStage14NextState;
    }

    /// <summary>
    /// Only waits for the last enemy's death and then swaps the leave handler for the next one. The
    /// state stays EnterForteenStage until the next scene load moves it to ForteenStageCleared. A
    /// resume runs the whole wait again.
    /// </summary>
    private IEnumerator EnterForteenStage_EnterState()
    {
        Debug.Log("ENTER FORTEEN STAGE");

        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

        while (!LoadFinished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("Top_UILayer");
        sceneLoader.onSceneLoadStartedListeners += OnStage14LeaveGame;

        // Cleared before the check, so an earlier attempt cannot skip the wait.
        s14LastEnemy = false;
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;

        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s14LastEnemy = true;
        }
        else
        {
            enemyData.OnNextEnemyListeners += OnCheckEnemySequenceStage14;
        }

        while (!s14LastEnemy)
        {
            yield return null;
        }
        s14LastEnemyDeath = false;

        while (!s14LastEnemyDeath)
        {
            yield return null;
        }

        // From here on a scene load counts as clearing stage 14.
        sceneLoader.onSceneLoadStartedListeners -= OnStage14LeaveGame;
        sceneLoader.onSceneLoadStartedListeners += onStage14NextState;
    }

    /// <summary>
    /// Removes itself once it has seen the last enemy.
    /// </summary>
    private void OnCheckEnemySequenceStage14(Enemy enemy)
    {
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s14LastEnemy = true;
            enemyData.OnNextEnemyListeners -= OnCheckEnemySequenceStage14;
        }
    }
    #endregion

    #region State - Forteen Stage Cleared
    /// <summary>
    /// Plays dialog 24 on the map, then sets fromStage14Cleared and moves to
    /// SecondPhantomKeyCardRecieved.
    /// </summary>
    private IEnumerator ForteenStageCleared_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Forteen stage cleared");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("UILayer");
        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog24"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Lets the next step skip its onBack wait.
        fromStage14Cleared = true;
        ChangeState(State.SecondPhantomKeyCardRecieved);
    }
    #endregion

    #region State Second Phantomkey Card Recieved
    /// <summary>
    /// Guides consuming a phantom key: Inventory (menu button 1), the phantom key category (item
    /// slot 1), key 0 and Consume, then slot 0 and the sacrifice button in the sacrifice panel. The
    /// step moves on when onSacrificeFinished fires.
    /// </summary>
    private IEnumerator SecondPhantomKeyCardRecieved_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Second Phantomkey Card Recieved");

        bool finished = false;

        // Runs only on a resume.
        if (!fromStage14Cleared)
        {
            backGroundManager.onBack = delegate {
                backGroundManager.SetEnableAllButtonOnMap(false);
                finished = true;
            };

            while (!finished)
            {
                yield return null;
            }
        }
        
        CreateInGameTutorialEffects("UILayer");
        SetEnableHomeAndSettingButton(false);
        // Only Inventory is enabled, with the press marker 0.15 above menu button 1.
        backGroundManager.SetEnableInventoryButton(true);
        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapMenuButtonPos(1);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);

        while (backGroundManager.InventoryMainPanel == null)
        {
            yield return null;
        }
        GUIInventoryMainPanel inventoryMainPanel = backGroundManager.InventoryMainPanel;
        push.SetActive(false);

        // Only the phantom key category stays enabled in the inventory menu.
        GUIInventoryMainmenuPanel inventoryMainMenuPanel = backGroundManager.InventoryMainPanel.InventoryMainMenuPanel;
        inventoryMainMenuPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            inventoryMainMenuPanel.setAllButtonsStatus(false);
            inventoryMainMenuPanel.setEnablePhantomeKeySlot(true);
            here_MM.SetActive(true);
            here_MM_Transform.position = inventoryMainMenuPanel.GetItemSlotPos(1);
        };

        while (inventoryMainPanel.InventoryPhantomItemsPanel == null)
        {
            yield return null;
        }
        finished = false;
        here_MM.SetActive(false);
        GUIInventoryPhantomkeyItemsPanel inventoryPhantomkeyItemsPanel = inventoryMainPanel.InventoryPhantomItemsPanel;
        // Only key 0 can be chosen. Pressing, selling and sorting are off.
        inventoryPhantomkeyItemsPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            inventoryPhantomkeyItemsPanel.SetEnableItemSlot(0, true);
            inventoryPhantomkeyItemsPanel.SetEnableItemPress(false);
            inventoryPhantomkeyItemsPanel.SetEnableSellPanle(false);
            inventoryPhantomkeyItemsPanel.SetEnableSortButton(false);
            here_MM.SetActive(true);
            here_MM_Transform.position = inventoryPhantomkeyItemsPanel.GetPhantomkeyItemSlot(0);
        };
        // Every dialog button except Consume is locked, and the marker moves to Consume.
        inventoryPhantomkeyItemsPanel.onSelected = delegate(GUIMsgMainTextBox msg) {
            here_MM_Transform.position = msg.GetMsgButtonPos(GUIDialogButtonType.Consume);
            msg.LockButton(GUIDialogButtonType.Sell);
            msg.LockButton(GUIDialogButtonType.Bookmark);
            msg.LockButton(GUIDialogButtonType.Profile);
            msg.LockButton(GUIDialogButtonType.Cancel);
            msg.btnBlur.AllowClick(false);
            msg.phantomkeyInfo.AllowPress(false);
            msg.onSelect += delegate(bool status, GUIDialogButtonType buttonType) {
                here_MM.SetActive(false);
            };
        };
        inventoryPhantomkeyItemsPanel.onCloseFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // The sacrifice panel opens after Consume.
        while (inventoryMainPanel.InventorySacrificePhantomPanel == null)
        {
            yield return null;
        }

        finished = false;
        GUISacrificePhantomkeyMainPanel sacrificePhantomkeyMainPanel = inventoryMainPanel.InventorySacrificePhantomPanel;
        // Tutorial mode is on until the sacrifice finishes.
        sacrificePhantomkeyMainPanel.isInGameTutorial = true;
        sacrificePhantomkeyMainPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            sacrificePhantomkeyMainPanel.SetEnableSacrificeBtn(false);
            sacrificePhantomkeyMainPanel.SetEnableItemSlot(0, true);
            here_MM.SetActive(true);
            here_MM_Transform.position = sacrificePhantomkeyMainPanel.GetPhantomkeySlotPos(0);
        };
        // After a key is picked only the sacrifice button stays active, and the marker moves to
        // it.
        sacrificePhantomkeyMainPanel.onPhantomkeyClick = delegate {
            SetEnableHomeAndSettingButton(false);
            sacrificePhantomkeyMainPanel.SetEnableSacrificeBtn(true);
            sacrificePhantomkeyMainPanel.setEnableAllItemSlots(false);
            here_MM_Transform.position = sacrificePhantomkeyMainPanel.GetSacrificeButtonPos();
        };
        // After the sacrifice click the slots stay locked and the marker is hidden.
        sacrificePhantomkeyMainPanel.onSacrificeClick = delegate {
            SetEnableHomeAndSettingButton(false);
            sacrificePhantomkeyMainPanel.setEnableAllItemSlots(false);
            here_MM.SetActive(false);
        };
        // Added with +=, so it runs alongside any handler the panel already has. It ends the wait
        // and turns tutorial mode off.
        sacrificePhantomkeyMainPanel.onSacrificeFinished += delegate {
            finished = true;
            sacrificePhantomkeyMainPanel.isInGameTutorial = false;
        };

        while (!finished)
        {
            yield return null;
        }

        ChangeState(State.PhantomKeyCardConsumed);
    }
    #endregion

    #region State Phantom key Card Consumed
    /// <summary>
    /// Waits for onBack, then watches for Glanzend stage 4.
    /// </summary>
    private IEnumerator PhantomKeyCardConsumed_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("PhantomKeyCardConsumed");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Registered after onBack. It stays subscribed until a matching load.
        sceneLoader.onSceneLoadStartedListeners += OnCheckDidEnterStage16;
    }

    /// <summary>
    /// Needs a normal Glanzend stage with sequence 4 that loads the Glanzend scene. Any other load
    /// keeps the handler.
    /// </summary>
    private void OnCheckDidEnterStage16()
    {
        if (((Stage)sceneLoader.SelectedStage).StageType == StageType.Normal && 
            ((Stage)sceneLoader.SelectedStage).Region == Region.Glanzend && 
            ((Stage)sceneLoader.SelectedStage).Sequence == 4 &&
            sceneLoader.LoadingLevel == "SceneConfigs/Glanzend")
        {
            ChangeState(State.EnterSixteenStage);
            sceneLoader.onSceneLoadStartedListeners -= OnCheckDidEnterStage16;
        }
    }
    #endregion

    #region State - Enter Sixteen Stage
    private void ResetEnterSixteenStageState()
    {
        ResetFlagShip();
    }

    /// <summary>
    /// Leaving stage 16 before its scene rolls back to PhantomKeyCardConsumed.
    /// </summary>
    private void OnStage16LeaveGame()
    {
        ResetEnterSixteenStageState();
        ChangeState(State.PhantomKeyCardConsumed);
        sceneLoader.onSceneLoadStartedListeners -= OnStage16LeaveGame;
    }

    /// <summary>
    /// Swapped in by Part2. The next scene load moves to PurpleCardRecieved.
    /// </summary>
    private void OnStage16NextState()
    {
        ResetFlagShip();
        ChangeState(State.PurpleCardRecieved);
        sceneLoader.onSceneLoadStartedListeners -= OnStage16NextState;
    }

    /// <summary>
    /// Works like EnterTwelveStage: it waits for the last enemy, then for its death reported
    /// through HandleEvent, with the instant kill flags tracked, before moving to Part2.
    /// </summary>
    private IEnumerator EnterSixteenStage_EnterState()
    {
        Debug.Log("Enter Sixteen Stage");

        if (!LoadFinished)
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

        while (!LoadFinished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("Top_UILayer");
        sceneLoader.onSceneLoadStartedListeners += OnStage16LeaveGame;

        s16LastEnemy = false;
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s16LastEnemy = true;
        }
        else
        {
            enemyData.OnNextEnemyListeners += OnCheckEnemySequenceStage16;
        }

        while (!s16LastEnemy)
        {
            yield return null;
        }

        // Listeners are added only once the last enemy is current.
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.InstantKill_Activated);
        EventManager.instance.AddListener(this, Events.InstantKill_Finished);
        isWaitForInstantKill = false;
        s16LastEnemyDeath = false;

        while (!s16LastEnemyDeath)
        {
            yield return null;
        }

        ChangeState(State.EnterSixteenStage_Part2);
    }

    private void OnCheckEnemySequenceStage16(Enemy enemy)
    {
        EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;

        if (enemyData.Sequence == enemyData.EnemiesCount)
        {
            s16LastEnemy = true;
            enemyData.OnNextEnemyListeners -= OnCheckEnemySequenceStage16;
        }
    }

    /// <summary>
    /// Works like the stage 12 scene without the spore effect. After the slow effect, any instant
    /// kill and any skill animation, it shows the Shvi sprite, breaks the combo and plays dialog
    /// 25.5. It then swaps in the next state handler and resumes time after one second.
    /// </summary>
    private IEnumerator EnterSixteenStage_Part2_EnterState()
    {
        Debug.Log("Sixteen Stage Part 2");

        if (!LoadFinished)
        {
            sceneLoader.onSceneLoadedListeners += OnSceneLoadFinishDelegate;

            while (!LoadFinished)
            {
                yield return null;
            }

            CreateInGameTutorialEffects("Top_UILayer");
            sceneLoader.onSceneLoadStartedListeners += OnStage16LeaveGame;

            EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
            while (!enemyData.IsDeath)
            {
                yield return null;
            }

            if (TimeManager.Pause)
            {
                GameMenu.Hide();
                TimeManager.Pause = false;
            }
        }
        // In case Enemy is slow down.
        EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
        while (enemyGraphic.IsSlowEffect)
        {
            yield return null;
        }

        // Time and pausing are stopped only after the slow effect ends.
        TimeManager.timeScale = 0f;
        Singleton<Settings>.Instance.pauseAllowed = false;

        while (isWaitForInstantKill)
        {
            yield return null;
        }

        // In case skill effect is still playing.
        if (Singleton<SkillActivatedAnimation>.InstanceExists)
        {
            while (Singleton<SkillActivatedAnimation>.Instance.IsPlaying)
            {
                yield return null;
            }
        }
        // The sprite is swapped before the combo is broken and the dialog plays.
        Sprite shviSprite = Resources.Load<Sprite>(GetStringLoadPrefab("Shvi"));
        Singleton<EnemyGraphic>.Instance.Sprite = shviSprite;
        Singleton<DataInitializer>.Instance.GameContext.GameData.ComboBroken();
        TimeManager.timeScale = 0f;
        bool finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog25.5"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, false, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        Singleton<Settings>.Instance.pauseAllowed = false;

        sceneLoader.onSceneLoadStartedListeners -= OnStage16LeaveGame;
        sceneLoader.onSceneLoadStartedListeners += OnStage16NextState;
        yield return new WaitForSeconds(1f);
        TimeManager.timeScale = 1f;
    }

    #endregion

    #region State Purple Card Recieved
    /// <summary>
    /// Sets both unlock flags together if either is missing and sends the state once. It then plays
    /// dialog 26 and guides the purple musician slot, GetMusicianSlot(3). The step ends when Select
    /// is chosen in the musician dialog.
    /// </summary>
    private IEnumerator PurpleCardRecieved_EnterState()
    {
        // If either flag is still false, both are set and the state is sent. When both are already
        // set, nothing is sent here.
        if (!player.IsUnlockPurpleCard || !player.IsUnlockWorldBoss)
        {
            player.IsUnlockPurpleCard = true;
            player.IsUnlockWorldBoss = true;
            GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
                // Do Nothing now!
            });
        }

        Debug.Log("PurpleCardRecieved ");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        
        backGroundManager.onBack = delegate {
            backGroundManager.SetEnableAllButtonOnMap(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        CreateInGameTutorialEffects("UILayer");

        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog26"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        SetEnableHomeAndSettingButton(false);
        backGroundManager.SetEnableBandButton(true);
        push.SetActive(true);
        // Press marker 0.15 above menu button 0, the Band button enabled above.
        tempEffectPos = backGroundManager.GetMainMapMenuButtonPos(0);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);

        while (backGroundManager.DeckMainPanel == null)
        {
            yield return null;
        }

        GUIDeckMainPanel deckMainPanel = backGroundManager.DeckMainPanel;

        while (deckMainPanel.DeckTabMainPanel == null)
        {
            yield return null;
        }
        push.SetActive(false);

        // This local hides the field of the same name, so the field keeps the panel from an
        // earlier step.
        GUIDeckTabMainPanel deckTabMainPanel = deckMainPanel.DeckTabMainPanel;
        deckTabMainPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            deckTabMainPanel.SetEnableAllButtons(false);
            deckTabMainPanel.SetEnablePurpleMusicianSlot(true);
            here_MM.SetActive(true);
            here_MM_Transform.position = deckTabMainPanel.GetMusicianSlot(3);
        };

        while (deckTabMainPanel.DeckSelectMusicianPanel == null)
        {
            yield return null;
        }

        finished = false;

        here_MM.SetActive(false);
        GUIDeckSelectMusicianPanel deckSelectMusicianPanel = deckTabMainPanel.DeckSelectMusicianPanel;
        // No item slot is enabled or marked here, unlike the earlier selection lists.
        deckSelectMusicianPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            deckSelectMusicianPanel.SetEnableItemPress(false);
            deckSelectMusicianPanel.SetEnableSortButton(false);
        };
        // Every dialog button except Select is locked, and the marker uses a local position.
        deckSelectMusicianPanel.onSelected = delegate(GUIMsgMainTextBox msg) {
            here_MM_Transform.localPosition = msg.GetMsgButtonPos(GUIDialogButtonType.Select);
            msg.LockButton(GUIDialogButtonType.Profile);
            msg.LockButton(GUIDialogButtonType.Cancel);
            msg.LockButton(GUIDialogButtonType.Evolution);
            msg.btnBlur.AllowClick(false);
            msg.musicianInfo.AllowPress(false);
            // Choosing Select ends the step. There is no wait for the list to close.
            msg.onSelect += delegate(bool status, GUIDialogButtonType buttonType) {
                here_MM.SetActive(false);
                finished = true;
            };
        };

        while (!finished)
        {
            yield return null;
        }

        ChangeState(State.PurpleCardSetted);
    }
    #endregion
    
    #region State Purple Card Setted
    /// <summary>
    /// Plays dialog 27 with the buttons off, then turns every map button back on.
    /// fromStagePurpleCardSetted lets the world boss introduction skip its onBack wait.
    /// </summary>
    private IEnumerator PurpleCardSetted_EnterState()
    {
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });

        Debug.Log("Purple Card Setted");

        while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
        {
            yield return null;
        }

        bool finished = false;
        backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
        backGroundManager.onBack = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // All buttons are off only while the dialog plays.
        backGroundManager.SetEnableAllButtonOnMap(false);
        SetEnableHomeAndSettingButton(false);
        CreateInGameTutorialEffects("UILayer");

        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog27"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Turned back on before the hand-over, so the player can use the map while the next step
        // waits for the league.
        backGroundManager.SetEnableAllButtonOnMap(true);
        SetEnableHomeAndSettingButton(true);

        // Cleared again by IntroductionToWorldBoss right after it is used.
        fromStagePurpleCardSetted = true;
        ChangeState(State.IntroductionToWorldBoss);
    }
    #endregion

    #region State Introduction to world boss
    /// <summary>
    /// Last step. While no world boss league is in its time window, the map buttons stay enabled
    /// and the step keeps polling. If the player starts any scene other than PatchScene in the
    /// meantime, DidGoIntoGameScene moves to WaitingForWorldBoss, whose handler comes back here on
    /// the next load. Once the league is in time, dialog 27.5 leads to the leaderboard (menu button
    /// 2) and dialog 28 to the world boss battle button. When the leaderboard closes, the tutorial
    /// is marked finished and the controller is destroyed.
    /// </summary>
    private IEnumerator IntroductionToWorldBoss_EnterState()
    {
        Debug.Log("Introduction to world boss ======================================");

        // Set and sent only on the first entry. Re-entries from WaitingForWorldBoss skip it.
        if (!player.IsWaitingWorldBossTutorial)
        {
            player.IsWaitingWorldBossTutorial = true;
            GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
                // Do Nothing now!
            });
        }

        bool finished = false;

        // Runs on a resume or a re-entry from WaitingForWorldBoss. A direct hand-over from
        // PurpleCardSetted skips it.
        if (!fromStagePurpleCardSetted)
        {
            while (!Singleton<GUIServiceBackgroundManager>.InstanceExists)
            {
                yield return null;
            }

            backGroundManager = Singleton<GUIServiceBackgroundManager>.Instance;
            backGroundManager.onBack = delegate {
                finished = true;
            };

            while (!finished)
            {
                yield return null;
            }
        }

        // Cleared so that a later re-entry does wait for onBack.
        fromStagePurpleCardSetted = false;

        // The buttons go off here and are turned back on below whenever the league is not usable
        // yet.
        backGroundManager.SetEnableAllButtonOnMap(false);
        SetEnableHomeAndSettingButton(false);

        // Wait for the player go into Game Mode.
        sceneLoader.onSceneLoadStartedListeners += DidGoIntoGameScene;

        // The buttons stay usable while the data manager does not exist.
        if (!DynamicSingleton<DataManager>.InstanceExists)
        {
            backGroundManager.SetEnableAllButtonOnMap(true);
            SetEnableHomeAndSettingButton(true);
        }

        // The data manager is awaited before the league can be read.
        while (!DynamicSingleton<DataManager>.InstanceExists)
        {
            yield return null;
        }

        // Loads the league only when it is absent. An error, a null league or a league out of its
        // time window each turns the buttons back on, and the polling below keeps waiting.
        DataManager dataManager = DynamicSingleton<DataManager>.Instance;
        // When the league is already loaded but not in time, the buttons are turned back on in the
        // else branch below.
        if (dataManager.League == null)
        {
            dataManager.LoadWorldBossLeague(delegate(string error) {
                if (error != null)
                {
                    Debug.LogError("DataManager SyncData World Boss League Error");
                    backGroundManager.SetEnableAllButtonOnMap(true);
                    SetEnableHomeAndSettingButton(true);
                }
                else if (dataManager.League == null)
                {
                    backGroundManager.SetEnableAllButtonOnMap(true);
                    SetEnableHomeAndSettingButton(true);
                }
                else if (!dataManager.League.IsInTime())
                {
                    backGroundManager.SetEnableAllButtonOnMap(true);
                    SetEnableHomeAndSettingButton(true);
                }
            });
        }
        else if (!dataManager.League.IsInTime())
        {
            backGroundManager.SetEnableAllButtonOnMap(true);
            SetEnableHomeAndSettingButton(true);
        }

        // Wait for Check WorldBoss is in time.
        while (dataManager.League == null)
        {
            yield return null;
        }

        // Polled every frame, so the step goes on as soon as IsInTime turns true.
        while (!dataManager.League.IsInTime())
        {
            yield return null;
        }
        
        // The buttons are locked again once the league is in time.
        SetEnableHomeAndSettingButton(false);
        backGroundManager.SetEnableAllButtonOnMap(false);

        CreateInGameTutorialEffects("UILayer");

        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog27.5"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }

        // Only the leaderboard button is enabled, with the press marker 0.15 above menu button 2.
        backGroundManager.SetEnableLeaderBoardButton(true);
        push.SetActive(true);
        tempEffectPos = backGroundManager.GetMainMapMenuButtonPos(2);
        pushTransform.position = new Vector3(tempEffectPos.x, tempEffectPos.y + 0.15f, tempEffectPos.z);

        finished = false;

        while (backGroundManager.LeaderBoardDisplayMainPanel == null)
        {
            yield return null;
        }
        push.SetActive(false);
        GUILeaderboardMainDisplayPanel leaderBoardMainDisplayPanel = backGroundManager.LeaderBoardDisplayMainPanel;

        // The start callback switches every leaderboard button off and ends the wait, so dialog 28
        // plays over a locked panel.
        leaderBoardMainDisplayPanel.onStartFinished = delegate {
            SetEnableHomeAndSettingButton(false);
            leaderBoardMainDisplayPanel.SetEnableEveryButton(false);
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        finished = false;

        storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Chapter1_Dialog28"));

        StoryPanelNew.Show(uiRoot, storyConversations, null, null, string.Empty, true, false, 1, false, false).onFinished = delegate {
            finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        
        // Tutorial mode is on and only the world boss battle button is enabled, with the marker on
        // it.
        leaderBoardMainDisplayPanel.isInGameTutorial = true;
        leaderBoardMainDisplayPanel.SetEnableWorldBossBattleButton(true);
        here_MM.SetActive(true);
        here_MM_Transform.localPosition = leaderBoardMainDisplayPanel.GetWorldBossBattleButtonPos();
        // Clicking the battle button only hides the marker.
        leaderBoardMainDisplayPanel.GetWorldBossBattleButton().onClicked += delegate(GUILeaderboardDisplayButton button) {
            here_MM.SetActive(false);
        };
        finished = false;

        // Closing the leaderboard ends the tutorial.
        leaderBoardMainDisplayPanel.onCloseFinished = delegate {
                finished = true;
        };

        while (!finished)
        {
            yield return null;
        }
        
        // Removed here, since after the introduction no scene load should move to
        // WaitingForWorldBoss.
        sceneLoader.onSceneLoadStartedListeners -= DidGoIntoGameScene;
        // Set data to remember player finishes tutorial.
        player.IsFinishInGameTutorial = true;
        player.IsWaitingWorldBossTutorial = false;
        GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus) {
            // Do Nothing now!
        });
        // The effects are destroyed before the controller.
        if (effectParent != null)
        {
            Destroy(effectParent);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Any scene load except PatchScene parks the tutorial in WaitingForWorldBoss and removes this
    /// handler. A PatchScene load keeps it subscribed.
    /// </summary>
    private void DidGoIntoGameScene()
    {
        if (sceneLoader.LoadingLevel != "SceneConfigs/PatchScene")
        {
            ChangeState(State.WaitingForWorldBoss);
            sceneLoader.onSceneLoadStartedListeners -= DidGoIntoGameScene;
        }
    }

    #endregion

    #region State - Waiting for world boss.
    /// <summary>
    /// The next scene load after a world boss wait returns to the introduction and removes this
    /// handler.
    /// </summary>
    private void DidLeaveGameWaitingWorldBoss()
    {
        ChangeState(State.IntroductionToWorldBoss);
        sceneLoader.onSceneLoadStartedListeners -= DidLeaveGameWaitingWorldBoss;
    }

    /// <summary>
    /// Only registers the handler that returns to the introduction.
    /// </summary>
    private IEnumerator WaitingForWorldBoss_EnterState()
    {
        Debug.Log("Waiting for world bosss ++++++++++++++++++++++++++++++++++++++++");
        sceneLoader.onSceneLoadStartedListeners += DidLeaveGameWaitingWorldBoss;
        yield return null;
    }
    #endregion

    #region IEventListener
    /// <summary>
    /// Maps event names to the flags the coroutines poll, and always returns false. Most flags are
    /// set whatever the state. The stage-specific ones check currentState, so an event from another
    /// stage is ignored. A cleared GameOver in the waiting step of stage 1, 2, 3, 4 or 8 resets the
    /// scene flags and swaps that stage's leave handler for its next-state handler. Stages 12, 13,
    /// 14 and 16 do that swap in their own steps.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        // The event type is parsed from the event's name.
        Events eventType = EnumHelper.Parse<Events>(evt.GetName());
        // Read once, so every case compares against the state at the moment the event arrives.
        State tempState = (State)currentState;

        switch (eventType)
        {
            case Events.InstantKill_Activated:
                isWaitForInstantKill = true;
                break;
            case Events.InstantKill_Finished:
                isWaitForInstantKill = false;
                break;
            case Events.Enemy_Appear_Animation_Finished:
                EnemyAppeared = true;
                break;
            case Events.GameStart:
                GameStarted = true;
                break;
            case Events.Enemy_Attacked:
                // Only counts during the stage 1 enemy timer lesson.
                if (tempState == State.EnterFirstStage_Part2)
                {
                    s1p2EnemyAttacked = true;
                    // Freezes the enemy again right after its attack, with no time limit.
                    EnemyController.Instance.SetTransientTimeScale(0f, float.PositiveInfinity);
                }
                break;
            case Events.Enemy_Death:
                // Each stage's death flag is set only in that stage's state and only after its
                // last enemy is current.
                if (tempState == State.EnterTwelveStage)
                {
                    if (s12Boss)
                    {
                        s12BossDeath = true;
                    }
                }
                else if (tempState == State.EnterSixteenStage)
                {
                    if (s16LastEnemy)
                    {
                        s16LastEnemyDeath = true;
                    }
                }
                else if (tempState == State.EnterThirteenStage)
                {
                    if (s13LastEnemy)
                    {
                        s13LastEnemyDeath = true;
                    }
                }
                else if (tempState == State.EnterForteenStage)
                {
                    if (s14LastEnemy)
                    {
                        s14LastEnemyDeath = true;
                    }
                }
                break;
            case Events.Featuring_Skill_Finished:
                // Counts only during the featuring lesson.
                if (tempState == State.EnterSecondStage_Part2)
                {
                    s2FeaturingActivated = true;
                }
                break;
            case Events.Skill_Activated_Animation_Finished:
                // Counts in both later stage 3 parts, which share skillEffectFinished.
                if (tempState == State.EnterThirdStage_Part2 || tempState == State.EnterThirdStage_Part3)
                {
                    skillEffectFinished = true;
                }
                break;
            case Events.GameOver:
                // GameOver carries a bool, and true means cleared. A failed game keeps the leave
                // handler, so the next load rolls back.
                bool isCleared = (bool)evt.GetData();
                if (isCleared)
                {
                    ResetFlagShip();
                    // Any other state ignores a cleared GameOver apart from the flag reset above.
                    switch (tempState)
                    {
                        case State.WaitingFirstStageClear:
                            sceneLoader.onSceneLoadStartedListeners -= OnStage1LeaveGame;
                            sceneLoader.onSceneLoadStartedListeners += OnStage1NextState;
                            break;
                        case State.WaitingSecondStageClear:
                            sceneLoader.onSceneLoadStartedListeners -= OnStage2LeaveGame;
                            sceneLoader.onSceneLoadStartedListeners += OnStage2NextState;
                            break;
                        case State.WaitingThirdStageCleared:
                            sceneLoader.onSceneLoadStartedListeners -= OnStage3LeaveGame;
                            sceneLoader.onSceneLoadStartedListeners += OnStage3NextState;
                            break;
                        case State.WaitingForthStageCleared:
                            sceneLoader.onSceneLoadStartedListeners -= OnStage4LeaveGame;
                            sceneLoader.onSceneLoadStartedListeners += OnStage4NextState;
                            break;
                        case State.WaitingEighthStageCleared:
                            sceneLoader.onSceneLoadStartedListeners -= OnStage8LeaveGame;
                            sceneLoader.onSceneLoadStartedListeners += OnStage8NextState;
                            break;
                        default:
                            break;
                    }
                }
                break;
            default:
                break;
        }

        return false;
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Starts a scripted drag. It shows the hint, stops game time, and stores which row or column,
    /// which direction and what exact distance will count. Nothing else happens until the step's
    /// Update method calls MovementTutorial_Update.
    /// </summary>
    private void MovementTutorial_EnterState(GameObject objToActive, State nextStep, bool isFixedRow, bool isPositiveDirection, int fixedIndex, int fixedunits)
    {
        objToActive.SetActive(true);
        mObjectToActive = objToActive;
        mNextStep = nextStep;
        // Time stays at 0 until the drag succeeds.
        TimeManager.timeScale = 0f;
        mIsFixedRow = isFixedRow;
        mFixedIndex = fixedIndex;
        mIsPositiveDirection = isPositiveDirection;
        mFixedUnits = fixedunits;
        mSelected = false;
        movementStarted = true;
    }

    /// <summary>
    /// Three phases by mouse state. A press on the required row or column selects it and hides the
    /// hint. While held, movement in the required direction moves it until moveUnits reaches
    /// mFixedUnits. On release the rounded distance must equal mFixedUnits. With a target of 2,
    /// moveUnits of 1.6 rounds to 2 and succeeds, while 1.4 rounds to 1, so the board snaps back
    /// and the hint shows again.
    /// </summary>
    private void MovementTutorial_Update()
    {
        // Does nothing before a drag starts, after it succeeds, or while the game is paused.
        if (!movementStarted || TimeManager.Pause)
            return;

        // Held or just released: only reached after a valid press.
        if (mSelected)
        {
            if (Input.GetMouseButton(0))
            {
                Vector3 positionDiff = Input.mousePosition - previousPosition;

                // Movement since the last frame in screen pixels. The axis follows mIsFixedRow.
                float diff = mIsFixedRow ? positionDiff.x : positionDiff.y;

                // Movement against the required direction is skipped, so it cannot undo progress.
                if ((mIsPositiveDirection && diff > 0f) || (!mIsPositiveDirection && diff < 0f))
                {
                    // Once moveUnits reaches the target, further motion is ignored. The value
                    // MoveRow or MoveColumn returns replaces moveUnits rather than being added to
                    // it.
                    if (moveUnits < mFixedUnits)
                    {
                        if (mIsFixedRow)
                        {
                            moveUnits = GameController.Instance.MoveRow(mFixedIndex, diff);
                        }
                        else
                        {
                            moveUnits = GameController.Instance.MoveColumn(mFixedIndex, diff);
                        }
                    }
                }
                // Updated on every held frame, even when the motion was ignored, so a reversal
                // does not build up into a later delta.
                previousPosition = Input.mousePosition;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // Rounded to the nearest whole unit before the exact comparison.
                int moveUnitsInt = Mathf.RoundToInt(moveUnits);
                if (moveUnitsInt != mFixedUnits)
                {
                    // A wrong distance snaps the board back and starts the step over.
                    GameController.Instance.ResetPositions();
                    mSelected = false;
                    mObjectToActive.SetActive(true);
                }
                else
                {
                    // Time resumes only on success.
                    TimeManager.timeScale = 1f;
                    movementStarted = false;
                    // Set directly, without ChangeState, so nothing is saved here.
                    currentState = mNextStep;
                }
            }
        }
        else
        {
            // Not selected yet: a new press is checked against the required index.
            if (Input.GetMouseButtonDown(0))
            {
                int index;
                // isFixedRow means isFirstComponent. in this tutorial.
                // It gets index of the object that we touched.
                if (mIsFixedRow)
                {
                    // A press elsewhere, or on another row or column, leaves the step unselected.
                    if (GameController.Instance.TouchToRowIndex(Input.mousePosition, out index) && index == mFixedIndex)
                    {
                        previousPosition = Input.mousePosition;
                        mSelected = true;
                        moveUnits = 0.0f;
                        mObjectToActive.SetActive(false);
                    }
                }
                else
                {
                    if (GameController.Instance.TouchToColumnIndex(Input.mousePosition, out index) && index == mFixedIndex)
                    {
                        previousPosition = Input.mousePosition;
                        mSelected = true;
                        moveUnits = 0.0f;
                        mObjectToActive.SetActive(false);
                    }
                }
            }
        }
    }

    private bool IsTouched()
    {
        return Input.GetMouseButtonDown(0);
    }

	// Make new effect GameObject and move that to GamePlayScene.
	private GameObject CreateEffect(GameObject prefab, Vector3 pos)
	{
		// Instantiates without a parent, so localPosition equals world position. The effect ends
		// at the cell's x plus 6.5, the cell's y, and z 0. A cell at (1, 2, 3) gives (7.5, 2, 0).
		var go = Instantiate(prefab, pos, prefab.transform.localRotation) as GameObject;
        go.transform.localPosition = new Vector2(pos.x + 6.5f, pos.y);
		return go;
	}
    
    /// <summary>
    /// Destroys each effect and empties the list, so a second call with the same list does nothing.
    /// </summary>
    private void DestroyEffectList(List<GameObject> objs)
    {
        foreach(GameObject obj in objs)
        {
            Destroy(obj);
        }

        objs.Clear();
    }
    
    /// <summary>
    /// Returns the text asset's content. A missing asset leaves ta null, and the .text access
    /// throws.
    /// </summary>
    private string LoadDataFromText(string fileName)
    {
        TextAsset ta = Resources.Load<TextAsset>(FILE_PATH + fileName);
        return ta.text;
    }

    /// <summary>
    /// Builds story/&lt;speaker&gt;_&lt;emotion&gt; for Graven and Graven_Head, and
    /// story/&lt;speaker&gt;_&lt;sex&gt;_&lt;emotion&gt; for every other speaker, with sex taken
    /// from the player. Speaker S, sex M and emotion E give story/S_M_E.
    /// </summary>
    private string GetResourcePath(string speaker, string emotion)
    {
        if ((speaker == "Graven") || (speaker == "Graven_Head"))
            return "story/" + speaker + "_" + emotion;

        return "story/" + speaker + "_" + Player.Instance.PlayerSex.ToString() + "_" + emotion;
    }

    /// <summary>
    /// Resources.Load returns null when no texture exists at the built path.
    /// </summary>
    private Texture2D LoadImage(Speaker speaker, Emotion emotion)
    {
        string path = GetResourcePath(speaker.ToString(), emotion.ToString());
        return Resources.Load<Texture2D>(path);
    }

    /// <summary>
    /// Prepends RESOURCE_PATH, so "Spore" becomes Tutorial/Prefabs/InGameTutorial/Spore.
    /// </summary>
    private string GetStringLoadPrefab(string name)
    {
        return RESOURCE_PATH + name;
    }

    #endregion
}
