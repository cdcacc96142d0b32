/*
 * Runs a scripted tutorial as a state machine. Each State value has a coroutine ending in
 * _EnterState, and the drag steps also have an _Update method; a step ends by assigning the next
 * value to currentState. Startup is chained: OnAwake subscribes to Data_Initialized, HandleEvent
 * creates the GameController and starts WaitForGameControllerInit, and that coroutine sets init,
 * which First_Intro_EnterState waits on. Dialogue is read from JSON text resources and typed out
 * by ShowMessage next to portraits built by the Create*Speaker helpers. Drag steps freeze time
 * through MovementTutorial_EnterState and let MovementTutorial_Update check that the player slides
 * one row or column by an exact number of units.
 */
using Ixrovel.SymphonicPuzzle;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Receives events through HandleEvent. OnAwake registers only for Data_Initialized, and that is
/// the only event the switch acts on.
/// </summary>
public class TutorialController : StateMachineBehaviourEx, IEventListener
{
    /// <summary>
    /// Start sets BeforeGameStart and then First_Intro. Each later value is set either at the end
    /// of the previous enter coroutine or by MovementTutorial_Update after a correct drag.
    /// Boss_State is the last step and ends by loading another scene.
    /// </summary>
    public enum State
    {
        BeforeGameStart,
        First_Intro,
        First_EnemyAppear_Part1,
        First_EnemyAppear_Part2,
        First_EnemyAppear_Part3,
        First_EnemyAppear_Part4,
        Boss_State
    }

    /// <summary>
    /// ShowMessage replaces this placeholder with the player's username in every message before
    /// typing it out.
    /// </summary>
    public const string USERNAME_PARAM = "{PLAYER}";

    /// <summary>
    /// Resources path of the GameController prefab. HandleEvent loads and instantiates it when
    /// Data_Initialized arrives.
    /// </summary>
    public string GameControllerPath;

    /// <summary>
    /// Played as a one-shot during the intro. While isGrassSound is true, ShowMessage neither
    /// starts nor stops the typing sound on the shared AudioSource.
    /// </summary>
    public AudioClip grassSound;
    /// <summary>
    /// One-shot played when a message finishes typing and again when the player taps past it.
    /// </summary>
    public AudioClip textStop;
    /// <summary>
    /// Sprite given to enemyGraphic when the enemy first appears in the intro. bossPhantomKeySprite
    /// replaces it during the boss birth effect.
    /// </summary>
    public Sprite phantomKeySprite;
    public Sprite bossPhantomKeySprite;
    /// <summary>
    /// Start hides these three combo objects. They are shown only for the free combine segment in
    /// Boss_State.
    /// </summary>
    public GameObject combo_BackDrop;
    public GameObject comboLightleft;
    public GameObject comboLightRight;
    /// <summary>
    /// Instances from this prefab and floorMarkPrefab go into runningLights and floorMarks. Later
    /// steps move and reuse them with ActivateAndSetNewPos instead of creating new ones.
    /// </summary>
    public GameObject runningLightPrefab;
    public GameObject floorMarkPrefab;
    /// <summary>
    /// Each slide prefab is instantiated once and passed to MovementTutorial_EnterState as the
    /// hint. The hint stays shown until the player grabs the target line.
    /// </summary>
    public GameObject slideRightPrefab;
    public GameObject slideDownPrefab;
    public GameObject slideUpPrefab;
    public GameObject herePrefab;
    public GameObject characterLightPrefab;
    public GameObject allCharacterLightPrefab;
    public GameObject arrowPrefab;
    public GameObject bossAttackPrefab;
    public GameObject bossBornPrefab;
    public GameObject bossDiePrefab;
    public GameObject sordini_Aura;
    /// <summary>
    /// Instantiated once in Boss_State when the player is given free control against the boss.
    /// </summary>
    public GameObject letGO;
    /// <summary>
    /// The bottom dialogue box uses textMessage and characterName. textBoxCenter uses
    /// textMessageCenter and characterNameCenter.
    /// </summary>
    public GameObject textBox;
    public GameObject textBoxCenter;
    public GameObject fingerObj;
    public GameObject tutorialCombineObj;

    public UILabel textMessage;
    public UILabel characterName;
    public UILabel textMessageCenter;
    public UILabel characterNameCenter;

    /// <summary>
    /// Characters revealed per real-time second by ShowMessage. At 20, a 10-character message is
    /// fully typed after 0.5 s unless the player taps first.
    /// </summary>
    public float messageSpeed;

    /// <summary>
    /// Parent transforms for portraits. The plain roots sit beside the bottom box and the Center
    /// roots beside the center box. Boss_State re-anchors the center roots to the bottom corners.
    /// </summary>
    public GameObject rightSpeakerRoot;
    public GameObject leftSpeakerRoot;
    public GameObject rightCenterRoot;
    public GameObject leftCenterRoot;

    /// <summary>
    /// Faded in by backDropAlpha at the very end of Boss_State. The fade's finish callback loads
    /// the next scene.
    /// </summary>
    public GameObject backDrop;
    public TweenAlpha backDropAlpha;

    /// <summary>
    /// Found by the Top_UIRoot tag in Start. Dialogue UI, lights and the finger sprite are
    /// re-parented under it.
    /// </summary>
    private GameObject topUIRoot;
    private Transform thisTransfrom;

    private GameContext gameContext;
    private GameObject gameControllerObj;
    private GameController gameController;

    private FieldWalkAnimation fieldWalkAnimation;

    /// <summary>
    /// Index 0 plays the show animation of the center box and index 1 the hide animation. After
    /// each hide, all four tweens are reset so index 0 can play from the start again.
    /// </summary>
    private TweenScale[] textBoxCenterTweenScales;
    private TweenAlpha[] textBoxCenterTweenAlphas;

    /// <summary>
    /// Folder under Resources that holds the JSON dialogue scripts, one text asset per step name.
    /// </summary>
    private string FILE_PATH = "Tutorial/Texts/";

    /// <summary>
    /// Five hero sprites keyed by colour name. They are hidden in Start and enabled once the board
    /// is built in First_EnemyAppear_Part1.
    /// </summary>
    private Dictionary<string, UI2DSprite> heroSprites;

    private List<GameObject> runningLights;
    private List<GameObject> floorMarks;

    /// <summary>
    /// Slide hints, created during the steps and destroyed in OnDestroy. slide_tutorial_Down is
    /// shared by Part3 and Part4.
    /// </summary>
    private GameObject slide_tutorial_Down;
    private GameObject slide_tutorial_Right;
    private GameObject slide_tutorial_Up;
    /// <summary>
    /// "Here" marker shown and moved during conversation 8 of Boss_State, then destroyed.
    /// </summary>
    private GameObject hereObj;
    private GameObject characterLight;
    private GameObject allCharacterLight;

    private EnemyGraphic enemyGraphic;

    private TutorialEnemyBuilder tutorialEnemyBuilder;

    /// <summary>
    /// Set by WaitForGameControllerInit once the GameController is wired up. First_Intro_EnterState
    /// spins on it before using gameController or fieldWalkAnimation.
    /// </summary>
    private bool init;
    private bool isGrassSound = false;

    /// <summary>
    /// Current portrait on each side. The Create*Speaker methods destroy and replace it, so these
    /// references and the matching managers always point to the latest instance.
    /// </summary>
    private GameObject leftSpeaker;
    private GameObject rightSpeaker;

    private SpeakerManager leftSpeakerManager;
    private SpeakerManager rightSpeakerManager;

    private Transform leftRootTransform;
    private Transform rightRootTransform;
    private Transform leftCenterRootTransform;
    private Transform rightCenterRootTransform;

    /// <summary>
    /// Index 0 slides the bottom text box in and index 1 slides it out. Index 1 is reset after use
    /// so it can play again.
    /// </summary>
    private TweenPosition[] textBoxTweenPos;

    private Color32 normalColor = new Color32(255, 255, 255, 255);

    private Color32 dropColor = new Color32(43, 43, 43, 255);

    /// <summary>
    /// Name label color for the player. gravenNameColor is used for every other speaker label set
    /// here.
    /// </summary>
    private Color32 iNameColor = new Color32(255, 170, 17, 255);

    private Color32 phantomNameColor = new Color32(255, 21, 171, 255);

    private Color32 gravenNameColor = new Color32(2, 255, 46, 255);

    /// <summary>
    /// Camera of the top UI root. IsTouched raycasts from it, and re-parented UIAnchors are pointed
    /// at it.
    /// </summary>
    private Camera cachedCamera;

    /// <summary>
    /// Stops the PlayWalkEffect loop. It is set true after the first intro conversation and reset
    /// to false in Boss_State before the walk is restarted.
    /// </summary>
    private bool isFinishTalking = false;

    /// <summary>
    /// Set by TutorialMoveStones once a tap has been seen and the current demo cycle has finished.
    /// The message-3 segment of Part1 waits on it.
    /// </summary>
    private bool stoneMoveFinish = false;

    /// <summary>
    /// The subscription is made here so that HandleEvent can build the GameController when the data
    /// layer reports it is ready.
    /// </summary>
    protected override void OnAwake()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    /// <summary>
    /// Collects scene references, hides combo and hero visuals, and moves the dialogue UI under the
    /// top UI root. It finishes by entering First_Intro, whose coroutine still waits for init
    /// before doing anything.
    /// </summary>
    void Start()
    {
        currentState = State.BeforeGameStart;

        thisTransfrom = transform;

        enemyGraphic = Singleton<EnemyGraphic>.Instance;

        runningLights = new List<GameObject>();
        floorMarks = new List<GameObject>();

        // FindChild returns null for a missing child, so each of these lookups throws if the named
        // child is absent.
        tutorialEnemyBuilder = thisTransfrom.FindChild("TutorialDataBuilder").GetComponent<TutorialEnemyBuilder>();
        combo_BackDrop.SetActive(false);
        comboLightleft.SetActive(false);
        comboLightRight.SetActive(false);

        // Dictionary.Add throws on a duplicate key, so each colour name may appear only once.
        heroSprites = new Dictionary<string, UI2DSprite>(5);
        Transform herosTransfrom = thisTransfrom.FindChild("Heros");
        heroSprites.Add("Red", herosTransfrom.FindChild("Red").FindChild("Sprite").gameObject.GetComponent<UI2DSprite>());
        heroSprites.Add("Green", herosTransfrom.FindChild("Green").FindChild("Sprite").gameObject.GetComponent<UI2DSprite>());
        heroSprites.Add("Featuring", herosTransfrom.FindChild("Featuring").FindChild("Sprite").gameObject.GetComponent<UI2DSprite>());
        heroSprites.Add("Blue", herosTransfrom.FindChild("Blue").FindChild("Sprite").gameObject.GetComponent<UI2DSprite>());
        heroSprites.Add("Violet", herosTransfrom.FindChild("Violet").FindChild("Sprite").gameObject.GetComponent<UI2DSprite>());

        foreach (UI2DSprite sprite in heroSprites.Values)
        {
            sprite.enabled = false;
        }
        // Both arrays come from the same child. Their component order decides which tween is show
        // (0) and which is hide (1).
        textBoxCenterTweenScales = textBoxCenter.transform.FindChild("TextBoxCenterScale").GetComponents<TweenScale>();
        textBoxCenterTweenAlphas = textBoxCenter.transform.FindChild("TextBoxCenterScale").GetComponents<TweenAlpha>();

        // Needs an object tagged Top_UIRoot with a child named "Camera"; otherwise the next lines
        // throw.
        topUIRoot = GameObject.FindGameObjectWithTag("Top_UIRoot");
        Transform uiRootTransform = topUIRoot.transform;
        cachedCamera = uiRootTransform.FindChild("Camera").GetComponent<Camera>();
        ChangeObjLayerToTopUiRoot(textBox, uiRootTransform, cachedCamera);
        ChangeObjLayerToTopUiRoot(rightSpeakerRoot, uiRootTransform, cachedCamera);
        ChangeObjLayerToTopUiRoot(leftSpeakerRoot, uiRootTransform, cachedCamera);
        ChangeObjLayerToTopUiRoot(textBoxCenter, uiRootTransform, cachedCamera);
        ChangeObjLayerToTopUiRoot(rightCenterRoot, uiRootTransform, cachedCamera);
        ChangeObjLayerToTopUiRoot(leftCenterRoot, uiRootTransform, cachedCamera);
        ChangeObjLayerToTopUiRoot(tutorialCombineObj, uiRootTransform, cachedCamera);
        ChangeObjLayerToTopUiRoot(backDrop, uiRootTransform, cachedCamera);

        leftRootTransform = leftSpeakerRoot.transform;
        rightRootTransform = rightSpeakerRoot.transform;
        leftCenterRootTransform = leftCenterRoot.transform;
        rightCenterRootTransform = rightCenterRoot.transform;

        textBoxTweenPos = textBox.transform.FindChild("TweenPos").GetComponents<TweenPosition>();

        // Assigned last, so the intro coroutine only starts after every reference above is set.
        currentState = State.First_Intro;
    }

    /// <summary>
    /// Spawned lights, floor marks and slide hints are created without a parent, so they outlive
    /// this object unless destroyed here.
    /// </summary>
    void OnDestroy()
    {
        if (runningLights != null && runningLights.Count > 0)
        {
            for (int i = 0; i < runningLights.Count; i++)
            {
                // Unity's bool conversion is false for destroyed objects, so entries already
                // destroyed elsewhere are skipped.
                if (runningLights[i])
                {
                    Destroy(runningLights[i]);
                }
            }
        }

        if (floorMarks != null && floorMarks.Count > 0)
        {
            for (int i = 0; i < floorMarks.Count; i++)
            {
                if (floorMarks[i])
                {
                    Destroy(floorMarks[i]);
                }
            }
        }

        if (slide_tutorial_Up)
        {
            Destroy(slide_tutorial_Up);
        }

        if (slide_tutorial_Down)
        {
            Destroy(slide_tutorial_Down);
        }

        if (slide_tutorial_Right)
        {
            Destroy(slide_tutorial_Right);
        }
    }

    /// <summary>
    /// Setting transform.parent keeps the world scale, so localScale is reset to one afterwards.
    /// The object and its children go on Top_UILayer, and any UIAnchor is pointed at the top UI
    /// camera and switched on so it positions against that camera.
    /// </summary>
    private void ChangeObjLayerToTopUiRoot(GameObject obj, Transform uiRootTransform, Camera camera)
    {
        obj.transform.parent = uiRootTransform;
        NGUITools.SetLayer(obj, LayerMask.NameToLayer("Top_UILayer"));
        obj.transform.localScale = Vector3.one;
        if (obj.GetComponent<UIAnchor>() != null)
        {
            obj.GetComponent<UIAnchor>().uiCamera = camera;
            obj.GetComponent<UIAnchor>().enabled = true;
        }
    }

    /// <summary>
    /// Highlights the left portrait and dims the right one. Either manager may still be null before
    /// that side's first portrait exists, hence the checks.
    /// </summary>
    private void LeftSideSpeaking()
    {
        if (leftSpeakerManager != null)
        {
            leftSpeakerManager.NormalColor();
        }
        if (rightSpeakerManager != null)
        {
            rightSpeakerManager.FadeColor();
        }
    }

    private void RightSideSpeaking()
    {
        if (rightSpeakerManager != null)
        {
            rightSpeakerManager.NormalColor();
        }
        if (leftSpeakerManager != null)
        {
            leftSpeakerManager.FadeColor();
        }
    }

    /// <summary>
    /// Restores both portraits to full color, as between intro phases and after Part1's portraits
    /// leave.
    /// </summary>
    private void ClearDropColor()
    {
        if (leftSpeakerManager != null)
        {
            leftSpeakerManager.NormalColor();
        }
        if (rightSpeakerManager != null)
        {
            rightSpeakerManager.NormalColor();
        }
    }

    /// <summary>
    /// Dims both portraits. Boss_State uses this when a speaker other than the player or Graven
    /// variants is talking.
    /// </summary>
    private void BothDropColor()
    {
        if (leftSpeakerManager != null)
        {
            leftSpeakerManager.FadeColor();
        }
        if (rightSpeakerManager != null)
        {
            rightSpeakerManager.FadeColor();
        }
    }

    /// <summary>
    /// Instantiate names a copy after its prefab plus "(Clone)". When the current left instance's
    /// name differs from speaker and emotion joined with that suffix, the portrait is rebuilt and
    /// plays the emotion-change animation instead of a move-in. Nothing happens while the side has
    /// no portrait yet.
    /// </summary>
    private void CheckLeftSpeakerChangeEmotion(Speaker speaker, Emotion emotion)
    {
        if (leftSpeaker != null && leftSpeaker.name != speaker + emotion.ToString() + "(Clone)")
        {
            CreateLeftSpeaker(speaker, emotion);
            leftSpeakerManager.LeftSideChangeEmotion();
        }
    }
    private void CheckRightSpeakerChangeEmotion(Speaker speaker, Emotion emotion)
    {
        if (rightSpeaker != null && rightSpeaker.name != speaker + emotion.ToString() + "(Clone)")
        {
            CreateRightSpeaker(speaker, emotion);
            rightSpeakerManager.RightSideChangeEmotion();
        }
    }
    /// <summary>
    /// Same check as the right-side version, but a rebuilt portrait is placed under the right
    /// center root for the center dialogue box.
    /// </summary>
    private void CheckCenterRightSpeakerChangeEmotion(Speaker speaker, Emotion emotion)
    {
        if (rightSpeaker != null && rightSpeaker.name != speaker + emotion.ToString() + "(Clone)")
        {
            CreateRightCenterSpeaker(speaker, emotion);
            rightSpeakerManager.RightSideChangeEmotion();
        }
    }
    private void CheckCenterLeftSpeakerChangeEmotion(Speaker speaker, Emotion emotion)
    {
        if (leftSpeaker != null && leftSpeaker.name != speaker + emotion.ToString() + "(Clone)")
        {
            CreateLeftCenterSpeaker(speaker, emotion);
            leftSpeakerManager.LeftSideChangeEmotion();
        }
    }

    /// <summary>
    /// Destroys the current left portrait, loads a new one under the left root at unit scale, and
    /// rebinds leftSpeakerManager. Callbacks assigned to the old manager do not carry over, so
    /// callers set onStartFinished after this call.
    /// </summary>
    private void CreateLeftSpeaker(Speaker speaker, Emotion emotion)
    {
        if (leftSpeaker != null)
        {
            Destroy(leftSpeaker);
        }
        leftSpeaker = LoadSpeaker(speaker, emotion);
        leftSpeaker.transform.parent = leftRootTransform;
        leftSpeaker.transform.localScale = new Vector3(1f, 1f, 1f);
        leftSpeakerManager = leftSpeaker.GetComponent<SpeakerManager>();
    }

    private void CreateRightSpeaker(Speaker speaker, Emotion emotion)
    {
        if (rightSpeaker != null)
        {
            Destroy(rightSpeaker);
        }
        rightSpeaker = LoadSpeaker(speaker, emotion);
        rightSpeaker.transform.parent = rightRootTransform;
        rightSpeaker.transform.localScale = new Vector3(1f, 1f, 1f);
        rightSpeakerManager = rightSpeaker.GetComponent<SpeakerManager>();
    }

    private void CreateLeftCenterSpeaker(Speaker speaker, Emotion emotion)
    {
        if (leftSpeaker != null)
        {
            Destroy(leftSpeaker);
        }
        leftSpeaker = LoadSpeaker(speaker, emotion);
        leftSpeaker.transform.parent = leftCenterRootTransform;
        leftSpeaker.transform.localScale = new Vector3(1f, 1f, 1f);
        leftSpeakerManager = leftSpeaker.GetComponent<SpeakerManager>();
    }

    private void CreateRightCenterSpeaker(Speaker speaker, Emotion emotion)
    {
        if (rightSpeaker != null)
        {
            Destroy(rightSpeaker);
        }
        rightSpeaker = LoadSpeaker(speaker, emotion);
        rightSpeaker.transform.parent = rightCenterRootTransform;
        rightSpeaker.transform.localScale = new Vector3(1f, 1f, 1f);
        rightSpeakerManager = rightSpeaker.GetComponent<SpeakerManager>();
    }

    /// <summary>
    /// Restarts the field walk animation whenever it has stopped, checking once per frame until
    /// isFinishTalking is set. fieldWalkAnimation is assigned in WaitForGameControllerInit, so this
    /// must only start after init.
    /// </summary>
    IEnumerator PlayWalkEffect()
    {
        while (!isFinishTalking)
        {
            if (!fieldWalkAnimation.IsPlaying)
            {
                fieldWalkAnimation.Play();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Plays the First_Intro script in three phases: conversation 0 as the player, the next eight
    /// with the other speaker appearing, and the rest with the phantom key appearing. Ends in
    /// First_EnemyAppear_Part1.
    /// </summary>
    IEnumerator First_Intro_EnterState()
    {
        while (!init)
        {
            yield return null;
        }

        bool finished = false;

        // Pausing is allowed for the whole tutorial and switched off again near the end of
        // Boss_State.
        if (Singleton<Settings>.InstanceExists)
        {
            Singleton<Settings>.Instance.pauseAllowed = true;
        }

        List<StoryConversation> storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("First_Intro"));
        // The menu colliders stay off until the final backdrop fade in Boss_State turns them back
        // on.
        Singleton<GameMenu>.Instance.SetLeaveBoxCollider(false);
        Singleton<GameMenu>.Instance.SetBandBoxCollider(false);
        Singleton<GameMenu>.Instance.SetPhantomKeyBoxCollider(false);

        // The walk loop runs until isFinishTalking is set right after conversation 0.
        StartCoroutine(PlayWalkEffect());
        StoryConversation conversation = storyConversations[0];
        conversation.LocalizeMessages(Localization.language);
        textBox.SetActive(true);

        CreateLeftSpeaker(conversation.Speaker, conversation.Emotion);
        leftSpeakerManager.LeftSideMoveIn();
        // The loop below waits until the move-in animation reports it has finished.
        leftSpeakerManager.onStartFinished = () =>
        {
            finished = true;
        };
        while (!finished)
        {
            yield return null;
        }

        // Conversation 0 is always labelled with the player's name and color, whatever its Speaker
        // value.
        characterName.text = Player.Instance.Username;
        characterName.color = iNameColor;
        // 0
        for (int i = 0; i < conversation.Messages.Count; i++)
        {
            yield return StartCoroutine(ShowMessage(textMessage, conversation.Messages[i]));
        }
        isFinishTalking = true;
        // Removing the finished conversation lets the next loop read the current one at index 0
        // each pass. The script therefore needs at least nine conversations before the final
        // phase.
        storyConversations.RemoveAt(0);
        // 1
        for (int i = 0; i < 8; i++)
        {
            conversation = storyConversations[0];
            conversation.LocalizeMessages(Localization.language);

            // For i 0 to 4 the other speaker is unnamed ("??????"), and its portrait is only
            // swapped once it exists; it first moves in at i 3, message 1. From i 5 on, the name
            // is Graven's localized name.
            if (i < 5)
            {
                if (conversation.Speaker == Speaker.Player)
                {
                    characterName.text = Player.Instance.Username;
                    characterName.color = iNameColor;
                    CheckLeftSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                    LeftSideSpeaking();
                }
                else
                {
                    characterName.text = "??????";
                    characterName.color = gravenNameColor;
                    if (rightSpeaker != null)
                    {
                        CheckRightSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                    }
                    RightSideSpeaking();
                }
            }
            else if (i >= 5)
            {
                if (conversation.Speaker == Speaker.Player)
                {
                    characterName.text = Player.Instance.Username;
                    characterName.color = iNameColor;
                    CheckLeftSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                    LeftSideSpeaking();
                }
                else
                {
                    characterName.text = Localization.Get(Speaker.Graven.ToString());
                    characterName.color = gravenNameColor;
                    CheckRightSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                    RightSideSpeaking();
                }
            }

            // Per-message sound cues. Grass starts at the first message of step 1, stops at step
            // 2, starts again at step 3, and stops on step 3's second message while the right
            // portrait moves in.
            for (int j = 0; j < conversation.Messages.Count; j++)
            {
                if (i == 1 && j == 0)
                {
                    // isGrassSound is set before PlayOneShot so the following ShowMessage call
                    // leaves the AudioSource alone while the grass clip plays.
                    isGrassSound = true;
                    audio.PlayOneShot(grassSound);
                }
                else if (i == 2 && j == 0)
                {
                    isGrassSound = false;
                    audio.Stop();
                }
                else if (i == 3 && j == 0)
                {
                    isGrassSound = true;
                    audio.PlayOneShot(grassSound);
                }
                else if (i == 3 && j == 1)
                {
                    isGrassSound = false;
                    audio.Stop();
                    // finished is reused from the first move-in, so it is cleared before waiting
                    // on the new portrait.
                    finished = false;
                    CreateRightSpeaker(conversation.Speaker, conversation.Emotion);
                    rightSpeakerManager.RightSideMoveIn();
                    rightSpeakerManager.onStartFinished = () =>
                    {
                        finished = true;
                    };
                    while (!finished)
                    {
                        yield return null;
                    }
                }

                yield return StartCoroutine(ShowMessage(textMessage, conversation.Messages[j]));
            }

            storyConversations.RemoveAt(0);
        }
        // Both portraits return to full color before the last phase.
        ClearDropColor();
        // 9
        for (int i = 0; i < storyConversations.Count; i++)
        {
            conversation = storyConversations[i];
            conversation.LocalizeMessages(Localization.language);

            if (conversation.Speaker == Speaker.Player)
            {
                characterName.text = Player.Instance.Username;
                characterName.color = iNameColor;
                CheckLeftSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                LeftSideSpeaking();
            }
            else
            {
                characterName.text = Localization.Get(Speaker.Graven.ToString());
                characterName.color = gravenNameColor;
                CheckRightSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                RightSideSpeaking();
            }

            for (int j = 0; j < conversation.Messages.Count; j++)
            {
                if (i == 1 && j == 0)
                {
                    enemyGraphic.nextPlayAppearEffect = true;
                    enemyGraphic.Sprite = phantomKeySprite;
                    enemyGraphic.StartAppearAnimation();
                    while (enemyGraphic.IsPlaying)
                    {
                        yield return null;
                    }

                }

                yield return StartCoroutine(ShowMessage(textMessage, conversation.Messages[j]));
            }
        }
        // The list is cleared after use; nothing else holds it.
        storyConversations.Clear();

        currentState = State.First_EnemyAppear_Part1;
    }

    /// <summary>
    /// Sends the intro portraits and bottom box away and queues GameStart. It then builds the board
    /// and, in the center box, walks through light hints, an automatic stone demo and floor marks.
    /// It ends by arming the drag check for row 3, positive direction, 2 units.
    /// </summary>
    IEnumerator First_EnemyAppear_Part1_EnterState()
    {
        // Three callbacks share this flag, so the wait ends as soon as any one of the two
        // portraits or the text box finishes leaving.
        bool finished = false;
        leftSpeakerManager.MoveOutLeftSide();
        leftSpeakerManager.onCloseFinished = () =>
        {
            leftSpeaker.SetActive(false);
            finished = true;
        };
        rightSpeakerManager.MoveOutRightSide();
        rightSpeakerManager.onCloseFinished = () =>
        {
            rightSpeaker.SetActive(false);
            finished = true;
        };
        // The slide-out tween hides the bottom box when it ends.
        textBoxTweenPos[1].PlayForward();
        textBoxTweenPos[1].SetOnFinished(delegate
        {
            finished = true;
            textBox.SetActive(false);
        });

        while (!finished)
        {
            yield return null;
        }

        ClearDropColor();
        // GameStart is queued only after the intro UI has started leaving.
        EventManager.instance.QueueEvent(new BaseEvent(Events.GameStart));

        List<StoryConversation> storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("First_EnemyAppear_Part1"));

        finished = false;
        textBoxCenter.SetActive(true);
        textBoxCenterTweenScales[0].PlayForward();
        textBoxCenterTweenAlphas[0].PlayForward();
        // The center portrait is built from conversation 0 before the loop, so the loop's emotion
        // check rebuilds it only on a mismatch.
        CreateRightCenterSpeaker(storyConversations[0].Speaker, storyConversations[0].Emotion);
        rightSpeakerManager.RightSideMoveIn();
        rightSpeakerManager.onStartFinished = () =>
        {
            finished = true;
        };
        while (!finished)
        {
            yield return null;
        }

        RightSideSpeaking();

        // The board is initialized and its stones created here. Only after this do the hint
        // effects ask GetPosition for cell positions.
        gameController.Init();
        gameController.CreateStones();
        foreach (UI2DSprite sprite in heroSprites.Values)
        {
            sprite.enabled = true;
        }
        // 0
        for (int i = 0; i < storyConversations.Count; i++)
        {
            StoryConversation conversation = storyConversations[i];
            conversation.LocalizeMessages(Localization.language);
            characterNameCenter.text = Localization.Get(conversation.Speaker.ToString());
            characterNameCenter.color = gravenNameColor;
            CheckCenterRightSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);

            // Message cues in this step: message 1 shows the all-character light, message 2 swaps
            // it for a single light plus six running lights, message 3 runs the demo, and message
            // 4 places three floor marks and the right-slide hint.
            for (int j = 0; j < conversation.Messages.Count; j++)
            {
                if (j == 1)
                {
                    // Placed under the top UI root on Top_UILayer so it renders with the dialogue
                    // UI.
                    allCharacterLight = CreateEffectWithoutPos(allCharacterLightPrefab);
                    allCharacterLight.transform.parent = topUIRoot.transform;
                    NGUITools.SetLayer(allCharacterLight, LayerMask.NameToLayer("Top_UILayer"));
                    allCharacterLight.transform.localPosition = new Vector3(-1.4415f, -473.773f, 0f);
                    allCharacterLight.transform.localScale = new Vector3(480.5f, 480.5f, 480.5f);
                }

                if (j == 2)
                {
                    allCharacterLight.SetActive(false);
                    characterLight = CreateEffectWithoutPos(characterLightPrefab);
                    characterLight.transform.parent = topUIRoot.transform;
                    NGUITools.SetLayer(characterLight, LayerMask.NameToLayer("Top_UILayer"));
                    characterLight.transform.localPosition = new Vector3(-259.0856f, -473.773f, 0f);
                    characterLight.transform.localScale = new Vector3(480.5f, 480.5f, 480.5f);
                    // Of these six lights, only runningLights[0] is reused later; Part2 and Part4
                    // move it, and Part3 and Boss_State hide it.
                    runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(2, 0)));
                    runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(1, 1)));
                    runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(0, 2)));
                    runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(0, 3)));
                    runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(2, 3)));
                    runningLights.Add(CreateEffect(runningLightPrefab, gameController.GetPosition(2, 4)));
                }

                if (j == 4)
                {
                    // These three marks are moved and reactivated by Part2 and Part3 instead of
                    // being created again.
                    floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(3, 3)));
                    floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(2, 3)));
                    floorMarks.Add(CreateEffect(floorMarkPrefab, gameController.GetPosition(2, 4)));
                    slide_tutorial_Right = CreateEffectWithoutPos(slideRightPrefab);
                }

                // The demo coroutine runs alongside the typed message. The step waits for a tap
                // past the message and then for stoneMoveFinish, so the arrow is destroyed only
                // after the demo has stopped.
                if (j == 3)
                {
                    characterLight.SetActive(false);
                    InActiveEffectList(runningLights);
                    GameObject arrow = CreateEffectWithoutPos(arrowPrefab);
                    StartCoroutine(TutorialMoveStones());
                    yield return StartCoroutine(ShowMessage(textMessageCenter, conversation.Messages[j]));

                    while (!stoneMoveFinish)
                    {
                        yield return null;
                    }

                    Destroy(arrow);
                }
                else
                {
                    yield return StartCoroutine(ShowMessage(textMessageCenter, conversation.Messages[j]));
                }
            }
        }

        // Hide tweens run with the portrait's exit. Resetting all four tweens in the callback lets
        // the next step replay index 0 from the start.
        finished = false;
        textBoxCenterTweenScales[1].PlayForward();
        textBoxCenterTweenAlphas[1].PlayForward();
        rightSpeakerManager.MoveOutRightSide();
        rightSpeakerManager.onCloseFinished = () =>
        {
            finished = true;
            rightSpeaker.SetActive(false);
            textBoxCenter.SetActive(false);
            textBoxCenterTweenScales[0].ResetToBeginning();
            textBoxCenterTweenScales[1].ResetToBeginning();
            textBoxCenterTweenAlphas[0].ResetToBeginning();
            textBoxCenterTweenAlphas[1].ResetToBeginning();
        };
        while (!finished)
        {
            yield return null;
        }

        // Moving row 3 by 2 units in the positive direction (rightward on screen) unlocks Part2.
        MovementTutorial_EnterState(slide_tutorial_Right, State.First_EnemyAppear_Part2, true, true, 3, 2);
    }

    /// <summary>
    /// Called every frame while in this state. It does nothing until MovementTutorial_EnterState
    /// sets movementStarted at the end of the enter coroutine.
    /// </summary>
    void First_EnemyAppear_Part1_Update()
    {
        MovementTutorial_Update();
    }

    private void moveObjVertical(Transform transform, float distance)
    {

    }

    /// <summary>
    /// Demo loop. Column 1 moves up 2 units, down 5 and up 3; row 3 then moves left 1, right 5 and
    /// left 4. Each group nets zero, so the board ends where it started. The finger sprite moves
    /// matching pixel distances at 96 per unit (192, 480, 288, 96, 480, 384). Cycles repeat until a
    /// tap has been seen, then the current cycle finishes and the demo stops.
    /// </summary>
    IEnumerator TutorialMoveStones()
    {
        bool repeat = true;
        bool finished = false;
        // Half the sum of five vertical and five horizontal units per second. If both unit sizes
        // were 96, this gives (960 + 960) / 4 = 480, the same as fingerVelocity.
        float velocity = (gameController.ScreenVerticalMoveUnitSize * 10 + gameController.ScreenHorizontalMoveUnitSize * 10) / 4;
        float fingerVelocity = 480;
        float moveDistancePerRound = velocity * TimeManager.deltaTime;
        float fingerMoveDistancePerRound = fingerVelocity * TimeManager.deltaTime;

        float iniFirstMoveUp = gameController.ScreenVerticalMoveUnitSize * 2;
        float iniMoveDown = gameController.ScreenVerticalMoveUnitSize * 5;
        float iniSecondMoveUp = gameController.ScreenVerticalMoveUnitSize * 3;
        float iniFirstMoveLeft = gameController.ScreenHorizontalMoveUnitSize * 1;
        float iniMoveRight = gameController.ScreenHorizontalMoveUnitSize * 5;
        float iniSecondMoveLeft = gameController.ScreenHorizontalMoveUnitSize * 4;
        float firstMoveUp = iniFirstMoveUp;
        float moveDown = iniMoveDown;
        float secondMoveUp = iniSecondMoveUp;
        float firstMoveLeft = iniFirstMoveLeft;
        float moveRight = iniMoveRight;
        float secondMoveLeft = iniSecondMoveLeft;

        float initFingerFirstMoveUp = 192.0f;
        float initFingerMoveDown = 480.0f;
        float initFingerSecondMoveUp = 288.0f;
        float initFingerFirstMoveLeft = 96.0f;
        float initFingerMoveRight = 480.0f;
        float initFingerSecondMoveLeft = 384.0f;
        float fingerFirstMoveUp = initFingerFirstMoveUp;
        float fingerMoveDown = initFingerMoveDown;
        float fingerSecondMoveUp = initFingerSecondMoveUp;
        float fingerFirstMoveLeft = initFingerFirstMoveLeft;
        float fingerMoveRight = initFingerMoveRight;
        float fingerSecondMoveLeft = initFingerSecondMoveLeft;
        Transform fingerTransform = fingerObj.transform;
        // The finger is moved under the top UI root so its pixel offsets share the dialogue UI's
        // coordinate space.
        fingerTransform.parent = GameObject.FindGameObjectWithTag("Top_UIRoot").transform;
        NGUITools.SetLayer(fingerObj, LayerMask.NameToLayer("Top_UILayer"));
        fingerObj.SetActive(true);

        while (true)
        {
            // Step sizes are taken from the delta time at the start of each leg and kept for the
            // whole leg.
            moveDistancePerRound = velocity * TimeManager.deltaTime;
            fingerMoveDistancePerRound = fingerVelocity * TimeManager.deltaTime;

            while (true)
            {
                if (!TimeManager.Pause)
                {
                    // When a step would overshoot, the last step is exactly the remaining distance
                    // and the finger moves its remaining pixels. Zeroing the remainder ends the
                    // leg. For example, 10 remaining with a step of 12 moves 10 and stops.
                    if (moveDistancePerRound > firstMoveUp)
                    {
                        moveDistancePerRound = firstMoveUp;
                        fingerMoveDistancePerRound = fingerFirstMoveUp;
                        firstMoveUp = 0;
                    }
                    else
                    {
                        firstMoveUp -= moveDistancePerRound;
                        fingerFirstMoveUp -= fingerMoveDistancePerRound;
                    }

                    gameController.MoveColumn(1, moveDistancePerRound);
                    Vector3 tempFingerPos = fingerTransform.localPosition;
                    fingerTransform.localPosition = new Vector3(tempFingerPos.x, tempFingerPos.y + fingerMoveDistancePerRound, tempFingerPos.z);

                    // Budgets are restored so the next cycle repeats the same distances.
                    if (firstMoveUp == 0)
                    {
                        firstMoveUp = iniFirstMoveUp;
                        fingerFirstMoveUp = initFingerFirstMoveUp;
                        break;
                    }

                    // A tap only clears repeat; the cycle still runs to its end before the demo
                    // stops.
                    if (IsTouched())
                    {
                        repeat = false;
                    }
                }

                yield return null;
            }

            // Downward legs use negative steps and compare against the negated remainder. moveDown
            // grows toward zero as steps are added.
            moveDistancePerRound = velocity * TimeManager.deltaTime * -1;
            fingerMoveDistancePerRound = fingerVelocity * TimeManager.deltaTime;

            while (true)
            {
                if (!TimeManager.Pause)
                {
                    if (moveDistancePerRound < (moveDown * -1))
                    {
                        moveDistancePerRound = moveDown * -1;
                        fingerMoveDistancePerRound = fingerMoveDown;
                        moveDown = 0;
                    }
                    else
                    {
                        moveDown += moveDistancePerRound;
                        fingerMoveDown -= fingerMoveDistancePerRound;
                    }

                    gameController.MoveColumn(1, moveDistancePerRound);
                    Vector3 tempFingerPos = fingerTransform.localPosition;
                    fingerTransform.localPosition = new Vector3(tempFingerPos.x, tempFingerPos.y - fingerMoveDistancePerRound, tempFingerPos.z);

                    if (moveDown == 0)
                    {
                        moveDown = iniMoveDown;
                        fingerMoveDown = initFingerMoveDown;
                        break;
                    }

                    if (IsTouched())
                    {
                        repeat = false;
                    }
                }

                yield return null;
            }

            moveDistancePerRound = velocity * TimeManager.deltaTime;
            fingerMoveDistancePerRound = fingerVelocity * TimeManager.deltaTime;

            while (true)
            {
                if (!TimeManager.Pause)
                {
                    if (moveDistancePerRound > secondMoveUp)
                    {
                        moveDistancePerRound = secondMoveUp;
                        fingerMoveDistancePerRound = fingerSecondMoveUp;
                        secondMoveUp = 0;
                    }
                    else
                    {
                        secondMoveUp -= moveDistancePerRound;
                        fingerSecondMoveUp -= fingerMoveDistancePerRound;
                    }

                    gameController.MoveColumn(1, moveDistancePerRound);
                    Vector3 tempFingerPos = fingerTransform.localPosition;
                    fingerTransform.localPosition = new Vector3(tempFingerPos.x, tempFingerPos.y + fingerMoveDistancePerRound, tempFingerPos.z);

                    if (secondMoveUp == 0)
                    {
                        secondMoveUp = iniSecondMoveUp;
                        fingerSecondMoveUp = initFingerSecondMoveUp;
                        break;
                    }

                    if (IsTouched())
                    {
                        repeat = false;
                    }
                }

                yield return null;
            }

            moveDistancePerRound = velocity * TimeManager.deltaTime * -1;
            fingerMoveDistancePerRound = fingerVelocity * TimeManager.deltaTime;

            while (true)
            {
                if (!TimeManager.Pause)
                {
                    if (moveDistancePerRound < (firstMoveLeft * -1))
                    {
                        moveDistancePerRound = firstMoveLeft * -1;
                        fingerMoveDistancePerRound = fingerFirstMoveLeft;
                        firstMoveLeft = 0;
                    }
                    else
                    {
                        firstMoveLeft += moveDistancePerRound;
                        fingerFirstMoveLeft -= fingerMoveDistancePerRound;
                    }

                    // Horizontal legs drive row 3 through MoveRow, with negative steps for
                    // leftward moves, while the finger moves along x.
                    gameController.MoveRow(3, moveDistancePerRound);
                    Vector3 tempFingerPos = fingerTransform.localPosition;
                    fingerTransform.localPosition = new Vector3(tempFingerPos.x - fingerMoveDistancePerRound, tempFingerPos.y, tempFingerPos.z);

                    if (firstMoveLeft == 0)
                    {
                        firstMoveLeft = iniFirstMoveLeft;
                        fingerFirstMoveLeft = initFingerFirstMoveLeft;
                        break;
                    }

                    if (IsTouched())
                    {
                        repeat = false;
                    }
                }

                yield return null;
            }

            moveDistancePerRound = velocity * TimeManager.deltaTime;
            fingerMoveDistancePerRound = fingerVelocity * TimeManager.deltaTime;

            while (true)
            {
                if (!TimeManager.Pause)
                {
                    if (moveDistancePerRound > moveRight)
                    {
                        moveDistancePerRound = moveRight;
                        fingerMoveDistancePerRound = fingerMoveRight;
                        moveRight = 0;
                    }
                    else
                    {
                        moveRight -= moveDistancePerRound;
                        fingerMoveRight -= fingerMoveDistancePerRound;
                    }

                    gameController.MoveRow(3, moveDistancePerRound);
                    Vector3 tempFingerPos = fingerTransform.localPosition;
                    fingerTransform.localPosition = new Vector3(tempFingerPos.x + fingerMoveDistancePerRound, tempFingerPos.y, tempFingerPos.z);

                    if (moveRight == 0)
                    {
                        moveRight = iniMoveRight;
                        fingerMoveRight = initFingerMoveRight;
                        break;
                    }

                    if (IsTouched())
                    {
                        repeat = false;
                    }
                }

                yield return null;
            }

            moveDistancePerRound = velocity * TimeManager.deltaTime * -1;
            fingerMoveDistancePerRound = fingerVelocity * TimeManager.deltaTime;

            while (true)
            {
                if (!TimeManager.Pause)
                {
                    if (moveDistancePerRound < (secondMoveLeft * -1))
                    {
                        moveDistancePerRound = secondMoveLeft * -1;
                        fingerMoveDistancePerRound = fingerSecondMoveLeft;
                        secondMoveLeft = 0;
                    }
                    else
                    {
                        secondMoveLeft += moveDistancePerRound;
                        fingerSecondMoveLeft -= fingerMoveDistancePerRound;
                    }

                    gameController.MoveRow(3, moveDistancePerRound);
                    Vector3 tempFingerPos = fingerTransform.localPosition;
                    fingerTransform.localPosition = new Vector3(tempFingerPos.x - fingerMoveDistancePerRound, tempFingerPos.y, tempFingerPos.z);

                    if (secondMoveLeft == 0)
                    {
                        secondMoveLeft = iniSecondMoveLeft;
                        fingerSecondMoveLeft = initFingerSecondMoveLeft;
                        break;
                    }

                    if (IsTouched())
                    {
                        repeat = false;
                    }
                }

                yield return null;
            }

            // A tap on the frame after the last leg also counts. Without any tap, the whole cycle
            // runs again.
            if (IsTouched())
            {
                repeat = false;
            }
            finished = true;
            if (finished && !repeat)
            {
                stoneMoveFinish = true;
                fingerObj.SetActive(false);
                break;
            }

            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Starts board fitting, hides the floor marks, and after a second brings back the center box
    /// with the same right portrait. It marks a cell with the first running light, shows the
    /// combine panel on message 3, and places the up-slide hint and marks on message 4. Ends by
    /// arming column 3, positive direction (upward), 2 units.
    /// </summary>
    IEnumerator First_EnemyAppear_Part2_EnterState()
    {
        gameController.StartFitting();
        InActiveEffectList(floorMarks);
        yield return new WaitForSeconds(1);
        bool finished = false;

        textBoxCenter.SetActive(true);
        textBoxCenterTweenScales[0].PlayForward();
        textBoxCenterTweenAlphas[0].PlayForward();
        // The portrait hidden at the end of Part1 is the same instance, so it is reactivated
        // rather than rebuilt.
        rightSpeaker.SetActive(true);
        rightSpeakerManager.RightSideMoveIn();
        rightSpeakerManager.onStartFinished = () =>
        {
            finished = true;
        };
        while (!finished)
        {
            yield return null;
        }

        RightSideSpeaking();
        // Reuses the first running light from Part1 at a new cell.
        ActivateAndSetNewPos(runningLights[0], gameController.GetPosition(2, 3));

        List<StoryConversation> storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("First_EnemyAppear_Part2"));
        for (int i = 0; i < storyConversations.Count; i++)
        {
            StoryConversation conversation = storyConversations[i];
            conversation.LocalizeMessages(Localization.language);
            characterNameCenter.text = Localization.Get(conversation.Speaker.ToString());
            characterNameCenter.color = gravenNameColor;
            CheckCenterRightSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);

            for (int j = 0; j < conversation.Messages.Count; j++)
            {
                if (j == 3)
                {
                    tutorialCombineObj.SetActive(true);
                }

                if (j == 4)
                {
                    tutorialCombineObj.SetActive(false);
                    slide_tutorial_Up = CreateEffectWithoutPos(slideUpPrefab);
                    // ActivateAndSetNewPos adds the same 6.5 x offset as CreateEffect, so moved
                    // marks line up as freshly created ones would.
                    ActivateAndSetNewPos(floorMarks[0], gameController.GetPosition(4, 2));
                    ActivateAndSetNewPos(floorMarks[1], gameController.GetPosition(4, 3));
                    ActivateAndSetNewPos(floorMarks[2], gameController.GetPosition(4, 4));
                }

                yield return StartCoroutine(ShowMessage(textMessageCenter, conversation.Messages[j]));
            }
        }

        finished = false;
        textBoxCenterTweenScales[1].PlayForward();
        textBoxCenterTweenAlphas[1].PlayForward();
        rightSpeakerManager.MoveOutRightSide();
        rightSpeakerManager.onCloseFinished = () =>
        {
            finished = true;
            rightSpeaker.SetActive(true);
            textBoxCenter.SetActive(false);
            textBoxCenterTweenScales[0].ResetToBeginning();
            textBoxCenterTweenScales[1].ResetToBeginning();
            textBoxCenterTweenAlphas[0].ResetToBeginning();
            textBoxCenterTweenAlphas[1].ResetToBeginning();
        };
        while (!finished)
        {
            yield return null;
        }

        // Moving column 3 upward by 2 units unlocks Part3.
        MovementTutorial_EnterState(slide_tutorial_Up, State.First_EnemyAppear_Part3, false, true, 3, 2);
        yield return null;
    }

    void First_EnemyAppear_Part2_Update()
    {
        MovementTutorial_Update();
    }

    /// <summary>
    /// Starts fitting, hides the running light, and reopens the center box. A Player_Head
    /// conversation brings a new left portrait in; conversation 2 sends it back out. After
    /// conversation 2's first message two stones change and the marks hide, and its third message
    /// shows the down-slide hint. Ends by arming column 3 downward, 1 unit.
    /// </summary>
    IEnumerator First_EnemyAppear_Part3_EnterState()
    {
        gameController.StartFitting();
        runningLights[0].SetActive(false);
        bool finished = false;

        textBoxCenter.SetActive(true);
        textBoxCenterTweenScales[0].PlayForward();
        textBoxCenterTweenAlphas[0].PlayForward();
        rightSpeaker.SetActive(true);
        rightSpeakerManager.RightSideMoveIn();
        rightSpeakerManager.onStartFinished = () =>
        {
            finished = true;
        };
        while (!finished)
        {
            yield return null;
        }

        List<StoryConversation> storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("First_EnemyAppear_Part3"));
        for (int i = 0; i < storyConversations.Count; i++)
        {
            StoryConversation conversation = storyConversations[i];
            conversation.LocalizeMessages(Localization.language);

            // Every Player_Head conversation builds a new left center portrait and waits for its
            // move-in before typing.
            if (conversation.Speaker == Speaker.Player_Head)
            {
                finished = false;
                CreateLeftCenterSpeaker(conversation.Speaker, conversation.Emotion);
                leftSpeakerManager.LeftSideMoveIn();
                leftSpeakerManager.onStartFinished = () =>
                {
                    finished = true;
                };
                while (!finished)
                {
                    yield return null;
                }

                characterName.text = Player.Instance.Username;
                characterName.color = iNameColor;
                LeftSideSpeaking();
            }
            else
            {
                // In conversation 2, the current left portrait is sent out first, and its close
                // callback hides it.
                if (i == 2)
                {
                    finished = false;
                    leftSpeakerManager.MoveOutLeftSide();
                    leftSpeakerManager.onCloseFinished = () =>
                    {
                        finished = true;
                        leftSpeaker.SetActive(false);
                    };
                    while (!finished)
                    {
                        yield return null;
                    }
                }

                characterName.text = Localization.Get(Speaker.Graven.ToString());
                characterName.color = gravenNameColor;
                CheckCenterRightSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                RightSideSpeaking();
            }

            for (int j = 0; j < conversation.Messages.Count; j++)
            {
                // This runs before the message is typed, while the stone change below runs after
                // its message, so marks hidden at message 0 reappear at new cells for message 2.
                if (i == 2 && j == 2)
                {
                    slide_tutorial_Down = CreateEffectWithoutPos(slideDownPrefab);
                    ActivateAndSetNewPos(floorMarks[0], gameController.GetPosition(3, 3));
                    ActivateAndSetNewPos(floorMarks[1], gameController.GetPosition(3, 4));
                    ActivateAndSetNewPos(floorMarks[2], gameController.GetPosition(3, 5));
                }

                yield return StartCoroutine(ShowMessage(textMessageCenter, conversation.Messages[j]));

                if (i == 2 && j == 0)
                {
                    // Both cells are set to String stones at level Second. The marks are hidden
                    // because the cells they pointed to have now changed.
                    gameController.ChangeSpecificStone(3, 4, StoneType.String, StoneLevel.Second);
                    gameController.ChangeSpecificStone(3, 5, StoneType.String, StoneLevel.Second);
                    InActiveEffectList(floorMarks);
                }
            }
        }

        finished = false;
        textBoxCenterTweenScales[1].PlayForward();
        textBoxCenterTweenAlphas[1].PlayForward();
        rightSpeakerManager.MoveOutRightSide();
        rightSpeakerManager.onCloseFinished = () =>
        {
            finished = true;
            rightSpeaker.SetActive(false);
            textBoxCenter.SetActive(false);
            textBoxCenterTweenScales[0].ResetToBeginning();
            textBoxCenterTweenScales[1].ResetToBeginning();
            textBoxCenterTweenAlphas[0].ResetToBeginning();
            textBoxCenterTweenAlphas[1].ResetToBeginning();
        };
        while (!finished)
        {
            yield return null;
        }

        // Moving column 3 downward by 1 unit unlocks Part4.
        MovementTutorial_EnterState(slide_tutorial_Down, State.First_EnemyAppear_Part4, false, false, 3, 1);
        yield return null;
    }

    void First_EnemyAppear_Part3_Update()
    {
        MovementTutorial_Update();
    }

    /// <summary>
    /// Same flow as Part3, but the right portrait is rebuilt from conversation 0 and names go to
    /// the center label. At conversation 2, message 1, the down hint reappears at a fixed spot and
    /// two stones become String level Third. Ends with another one-unit downward drag of column 3
    /// that leads to Boss_State.
    /// </summary>
    IEnumerator First_EnemyAppear_Part4_EnterState()
    {
        gameController.StartFitting();
        InActiveEffectList(floorMarks);
        ActivateAndSetNewPos(runningLights[0], gameController.GetPosition(3, 3));
        List<StoryConversation> storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("First_EnemyAppear_Part4"));
        bool finished = false;

        textBoxCenter.SetActive(true);
        textBoxCenterTweenScales[0].PlayForward();
        textBoxCenterTweenAlphas[0].PlayForward();
        rightSpeaker.SetActive(true);
        CreateRightCenterSpeaker(storyConversations[0].Speaker, storyConversations[0].Emotion);
        rightSpeakerManager.RightSideMoveIn();
        rightSpeakerManager.onStartFinished = () =>
        {
            finished = true;
        };
        while (!finished)
        {
            yield return null;
        }

        for (int i = 0; i < storyConversations.Count; i++)
        {
            StoryConversation conversation = storyConversations[i];
            conversation.LocalizeMessages(Localization.language);

            if (conversation.Speaker == Speaker.Player_Head)
            {
                finished = false;
                CreateLeftCenterSpeaker(conversation.Speaker, conversation.Emotion);
                leftSpeakerManager.LeftSideMoveIn();
                leftSpeakerManager.onStartFinished = () =>
                {
                    finished = true;
                };
                while (!finished)
                {
                    yield return null;
                }

                characterNameCenter.text = Player.Instance.Username;
                characterNameCenter.color = iNameColor;
                LeftSideSpeaking();
            }
            else
            {
                if (i == 2)
                {
                    finished = false;
                    leftSpeakerManager.MoveOutLeftSide();
                    leftSpeakerManager.onCloseFinished = () =>
                    {
                        finished = true;
                        leftSpeaker.SetActive(false);
                    };
                    while (!finished)
                    {
                        yield return null;
                    }
                }

                characterNameCenter.text = Localization.Get(conversation.Speaker.ToString());
                characterNameCenter.color = gravenNameColor;
                CheckCenterRightSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                RightSideSpeaking();
            }

            for (int j = 0; j < conversation.Messages.Count; j++)
            {
                if (i == 2 && j == 1)
                {
                    // With the 6.5 offset, the hint's local position becomes (425, 355, 0). The
                    // hint was hidden when the player grabbed the column in Part3.
                    ActivateAndSetNewPos(slide_tutorial_Down, new Vector3(418.5f, 355, 0));
                    gameController.ChangeSpecificStone(2, 4, StoneType.String, StoneLevel.Third);
                    gameController.ChangeSpecificStone(2, 5, StoneType.String, StoneLevel.Third);
                }

                yield return StartCoroutine(ShowMessage(textMessageCenter, conversation.Messages[j]));
            }
        }

        finished = false;
        textBoxCenterTweenScales[1].PlayForward();
        textBoxCenterTweenAlphas[1].PlayForward();
        rightSpeakerManager.MoveOutRightSide();
        rightSpeakerManager.onCloseFinished = () =>
        {
            finished = true;
            textBoxCenter.SetActive(false);
            textBoxCenterTweenScales[0].ResetToBeginning();
            textBoxCenterTweenScales[1].ResetToBeginning();
            textBoxCenterTweenAlphas[0].ResetToBeginning();
            textBoxCenterTweenAlphas[1].ResetToBeginning();
            rightSpeaker.SetActive(false);
        };
        while (!finished)
        {
            yield return null;
        }

        // The same hint and target as Part3 are reused. Only the next state differs.
        MovementTutorial_EnterState(slide_tutorial_Down, State.Boss_State, false, false, 3, 1);
        yield return null;
    }

    void First_EnemyAppear_Part4_Update()
    {
        MovementTutorial_Update();
    }

    /// <summary>
    /// Finishes the tutorial enemy, then runs the Boss_State script. Cues are keyed by conversation
    /// and message: boss birth and music at (2,0), boss attack at (4,1), portraits back at (4,2), a
    /// "here" marker across (8,2) to (8,4), free combine at (8,1), free battle at (10,0), boss
    /// death at (11,0). Ends with a fade and a scene load.
    /// </summary>
    IEnumerator Boss_State_EnterState()
    {
        gameController.StartFitting();
        runningLights[0].SetActive(false);
        // A single 1000-point hit goes to the current enemy, the one WaitForGameControllerInit
        // advanced to. The death animation follows after a 3-second wait.
        Damage damage = new Damage(1000, Genre.Rock, false, 1, true, StoneType.None, StoneLevel.First);
        gameContext.EnemyData.TakeDamage(damage);
        // Created at (2,0) and destroyed during the boss death at (11,0).
        GameObject soridiniAura = null;
        yield return new WaitForSeconds(3f);
        enemyGraphic.PlaySlowEffect();
        enemyGraphic.StartDeathAnimation();
        while (enemyGraphic.IsPlaying)
        {
            yield return null;
        }

        // Advances EnemyData past the defeated enemy before the boss dialogue starts.
        gameContext.EnemyData.Next();
        UIAnchor textBoxCenterAnchor = textBoxCenter.GetComponent<UIAnchor>();
        UIAnchor rightCenterAnchor = rightCenterRoot.GetComponent<UIAnchor>();
        UIAnchor leftCenterAnchor = leftCenterRoot.GetComponent<UIAnchor>();

        // From here on the center box sits lower, and both center portrait roots are anchored to
        // the bottom corners.
        textBoxCenterAnchor.relativeOffset = new Vector2(0, -0.36f);

        rightCenterAnchor.side = UIAnchor.Side.BottomRight;
        rightCenterAnchor.relativeOffset = new Vector2(0, 0.13f);
        rightCenterAnchor.enabled = true;

        leftCenterAnchor.side = UIAnchor.Side.BottomLeft;
        leftCenterAnchor.relativeOffset = new Vector2(0, 0.13f);
        leftCenterAnchor.enabled = true;

        List<StoryConversation> storyConversations = StoryConversation.FromJSONArray(LoadDataFromText("Boss_State"));
        textMessage.text = @" ";
        characterName.text = @" ";
        textMessageCenter.text = @" ";
        characterNameCenter.text = @" ";
        bool finished = false;

        textBox.SetActive(true);
        textBoxTweenPos[0].PlayForward();

        // The right portrait comes from conversation 1 and the left from conversation 0. Both
        // move-ins share finished, so the wait ends when either reports done.
        CreateRightCenterSpeaker(storyConversations[1].Speaker, storyConversations[1].Emotion);
        rightSpeakerManager.RightSideMoveIn();
        rightSpeakerManager.onStartFinished = () =>
        {
            finished = true;
        };

        CreateLeftCenterSpeaker(storyConversations[0].Speaker, storyConversations[0].Emotion);
        leftSpeakerManager.LeftSideMoveIn();
        leftSpeakerManager.onStartFinished = () =>
        {
            finished = true;
        };
        while (!finished)
        {
            yield return null;
        }

        bool didCombine = false;
        isFinishTalking = false;
        for (int i = 0; i < storyConversations.Count; i++)
        {
            StoryConversation conversation = storyConversations[i];
            conversation.LocalizeMessages(Localization.language);

            // The walk restarts for conversation 1. Setting isFinishTalking at conversation 2
            // stops it on its next frame check.
            if (i == 1)
            {
                StartCoroutine(PlayWalkEffect());
            }
            if (i == 2)
            {
                isFinishTalking = true;
            }

            for (int j = 0; j < conversation.Messages.Count; j++)
            {
                // Name and highlight are set before every message. A speaker other than the player
                // or Graven variants writes "??????" to the center name label and dims both
                // portraits.
                if (conversation.Speaker == Speaker.Player_Head || conversation.Speaker == Speaker.Player)
                {
                    characterName.text = Player.Instance.Username;
                    characterName.color = iNameColor;
                    CheckCenterLeftSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                    LeftSideSpeaking();
                }
                else if (conversation.Speaker == Speaker.Graven_Head || conversation.Speaker == Speaker.Graven)
                {
                    characterName.text = Localization.Get(conversation.Speaker.ToString());
                    characterName.color = gravenNameColor;
                    CheckCenterRightSpeakerChangeEmotion(conversation.Speaker, conversation.Emotion);
                    RightSideSpeaking();
                }
                else
                {
                    characterNameCenter.text = @"??????";
                    BothDropColor();
                }

                // Brings back the portraits sent out during the boss attack at (4,1), before
                // message 2 is typed.
                if (i == 4 && j == 2)
                {
                    finished = false;
                    rightSpeaker.SetActive(true);
                    rightSpeakerManager.RightSideMoveIn();
                    rightSpeakerManager.onStartFinished = () =>
                    {
                        finished = true;
                    };
                    leftSpeaker.SetActive(true);
                    leftSpeakerManager.LeftSideMoveIn();
                    leftSpeakerManager.onStartFinished = () =>
                    {
                        finished = true;
                    };
                    while (!finished)
                    {
                        yield return null;
                    }
                }

                if (i == 8 && j == 2)
                {
                    // CreateEffect adds 6.5 to x, so the marker sits at local x 189.5. It is moved
                    // at message 3 and destroyed at message 4.
                    hereObj = CreateEffect(herePrefab, new Vector3(183, 263));
                }

                if (i == 8 && j == 3)
                {
                    ActivateAndSetNewPos(hereObj, new Vector3(361.5f, 607));
                }

                if (i == 8 && j == 4)
                {
                    Destroy(hereObj);
                }

                // Conversation 11 message 0 goes to the center label. The center box was reopened
                // at the end of the (10,0) segment.
                if (i == 11 && j == 0)
                {
                    yield return StartCoroutine(ShowMessage(textMessageCenter, conversation.Messages[j]));
                }
                else
                {
                    yield return StartCoroutine(ShowMessage(textMessage, conversation.Messages[j]));
                }

                // After that message, the center box hides itself when its scale tween ends.
                // Meanwhile the boss death effect plays and, each pass while its particles run,
                // the aura is hidden, the sprite cleared and the sordini aura destroyed.
                if (i == 11 && j == 0)
                {
                    textBoxCenterTweenScales[1].PlayForward();
                    textBoxCenterTweenAlphas[1].PlayForward();
                    textBoxCenterTweenScales[1].SetOnFinished(delegate
                                                              {
                                                                  textBoxCenter.SetActive(false);
                                                                  textBoxCenterTweenScales[0].ResetToBeginning();
                                                                  textBoxCenterTweenScales[1].ResetToBeginning();
                                                                  textBoxCenterTweenAlphas[0].ResetToBeginning();
                                                                  textBoxCenterTweenAlphas[1].ResetToBeginning();
                                                                  textMessageCenter.text = " ";
                                                              });
                    GameObject bossDieEffect = Instantiate(bossDiePrefab) as GameObject;
                    while (bossDieEffect.particleSystem.isPlaying)
                    {
                        enemyGraphic.Aura.SetActive(false);
                        yield return new WaitForSeconds(1);
                        enemyGraphic.Sprite = null;
                        Destroy(soridiniAura);
                        yield return null;
                    }
                }

                // Free battle. Dialogue is hidden, control is given with MinCombToAttack 0 and 20
                // extra stones per skill level, and time resumes after the freeze from (8,1). Once
                // the enemy's HP reaches 0, control and extra stones are taken back and, after 2
                // s, both boxes and portraits return.
                if (i == 10 && j == 0)
                {
                    finished = false;
                    textBoxTweenPos[1].PlayForward();
                    leftSpeakerManager.MoveOutLeftSide();
                    rightSpeakerManager.MoveOutRightSide();
                    rightSpeakerManager.onCloseFinished = () =>
                    {
                        finished = true;
                        textBox.SetActive(false);
                        textBoxTweenPos[1].ResetToBeginning();
                        textMessage.text = " ";
                        characterName.text = " ";
                        leftSpeaker.SetActive(false);
                        rightSpeaker.SetActive(false);
                    };
                    while (!finished)
                    {
                        yield return null;
                    }

                    GameObject letgo = Instantiate(letGO) as GameObject;
                    Singleton<DataInitializer>.Instance.GameContext.PlayerData.MinCombToAttack = 0;
                    gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
                    gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;
                    gameController.canControl = true;

                    TimeManager.timeScale = 1;
                    while (gameContext.EnemyData.Hp > 0)
                    {
                        yield return null;
                    }

                    enemyGraphic.PlaySlowEffect();
                    gameController.canControl = false;

                    gameContext.PlayerData.ExtraStonesForSkillLevel1 = 0;
                    gameContext.PlayerData.ExtraStonesForSkillLevel2 = 0;

                    yield return new WaitForSeconds(2);

                    finished = false;
                    textBoxCenter.SetActive(true);
                    textBoxCenterTweenScales[0].PlayForward();
                    textBoxCenterTweenAlphas[0].PlayForward();
                    textBox.SetActive(true);
                    textBoxTweenPos[0].PlayForward();
                    leftSpeaker.SetActive(true);
                    rightSpeakerManager.RightSideMoveIn();
                    rightSpeakerManager.onStartFinished = () =>
                    {
                        finished = true;
                    };
                    rightSpeaker.SetActive(true);
                    leftSpeakerManager.LeftSideMoveIn();
                    leftSpeakerManager.onStartFinished = () =>
                    {
                        finished = true;
                    };
                    while (!finished)
                    {
                        yield return null;
                    }
                }

                // The aura is hidden while the boss attack particles play. Every 3 seconds both
                // portraits are sent out; they come back at (4,2).
                if (i == 4 && j == 1)
                {
                    enemyGraphic.Aura.SetActive(false);
                    GameObject bossAttack = Instantiate(bossAttackPrefab) as GameObject;
                    bool firstTime = true;
                    while (bossAttack.particleSystem.isPlaying)
                    {
                        yield return new WaitForSeconds(3);
                        if (firstTime)
                        {
                            leftSpeakerManager.MoveOutLeftSide();
                            rightSpeakerManager.MoveOutRightSide();
                            rightSpeakerManager.onCloseFinished = () =>
                            {
                                leftSpeaker.SetActive(false);
                                rightSpeaker.SetActive(false);
                            };
                        }
                        yield return null;
                    }
                    enemyGraphic.Aura.SetActive(true);
                }

                // Conversation 8, line 1 is the combine segment. Input is on until the controller
                // enters WaitingCombineAndDestroyAnimation and then goes back to Idle.
                // MinCombToAttack is then raised to 20 and time is frozen for the dialogue that
                // follows.
                if (i == 8 && j == 1)
                {
                    // Dialogue and portraits leave before the player gets control for the combine.
                    finished = false;
                    textBoxTweenPos[1].PlayForward();
                    leftSpeakerManager.MoveOutLeftSide();
                    rightSpeakerManager.MoveOutRightSide();
                    rightSpeakerManager.onCloseFinished = () =>
                    {
                        finished = true;
                        leftSpeaker.SetActive(false);
                        rightSpeaker.SetActive(false);
                        textBox.SetActive(false);
                        textBoxTweenPos[1].ResetToBeginning();
                    };
                    while (!finished)
                    {
                        yield return null;
                    }
                    gameController.canControl = true;
                    combo_BackDrop.SetActive(true);
                    comboLightleft.SetActive(true);
                    comboLightRight.SetActive(true);

                    gameContext.PlayerData.ExtraStonesForSkillLevel1 = 20;
                    gameContext.PlayerData.ExtraStonesForSkillLevel2 = 20;

                    // Watching for WaitingCombineAndDestroyAnimation first and then Idle makes sure
                    // the whole combine attack has finished before the dialogue takes over again.
                    while (!didCombine)
                    {
                        if ((GameController.State)gameController.currentState == GameController.State.WaitingCombineAndDestroyAnimation)
                        {
                            didCombine = true;
                        }
                        yield return null;
                    }

                    Singleton<DataInitializer>.Instance.GameContext.PlayerData.MinCombToAttack = 20;

                    bool backToIdle = false;
                    while (!backToIdle)
                    {
                        if ((GameController.State)gameController.currentState == GameController.State.Idle)
                        {
                            backToIdle = true;
                        }
                        yield return null;
                    }

                    gameController.canControl = false;

                    finished = false;
                    TimeManager.timeScale = 0;
                    textBox.SetActive(true);
                    textBoxTweenPos[0].PlayForward();
                    leftSpeaker.SetActive(true);
                    leftSpeakerManager.LeftSideMoveIn();
                    leftSpeakerManager.onStartFinished = () =>
                    {
                        finished = true;
                    };
                    rightSpeaker.SetActive(true);
                    rightSpeakerManager.RightSideMoveIn();
                    rightSpeakerManager.onStartFinished = () =>
                    {
                        finished = true;
                    };
                    while (!finished)
                    {
                        yield return null;
                    }
                }

                // Creates the sordini aura and the boss birth effect. If a boss theme exists, its
                // tracks replace the alternative BGM list, after the current music fades out if it
                // is playing. 1.65 s into the birth effect, the enemy switches to the boss sprite
                // and aura.
                if (i == 2 && j == 0)
                {
                    soridiniAura = Instantiate(sordini_Aura) as GameObject;
                    GameObject bossBornEffect = Instantiate(bossBornPrefab) as GameObject;
                    bool firstTime = true;
                    finished = false;
                    if (Singleton<BossThemeProvider>.InstanceExists && Singleton<BossThemeProvider>.Instance.HasBossTheme)
                    {
                        if (Singleton<BgmController>.Instance.isBgmPlaying)
                        {
                            Singleton<BgmController>.Instance.FadeOutBgm(() =>
                            {
                                Singleton<BgmController>.Instance.AlternativeBgms = Singleton<BossThemeProvider>.Instance.Bgms;
                                finished = true;
                            });
                        }
                        else
                        {
                            Singleton<BgmController>.Instance.AlternativeBgms = Singleton<BossThemeProvider>.Instance.Bgms;
                            finished = true;
                        }
                    }
                    else
                    {
                        finished = true;
                    }
                    while (bossBornEffect.particleSystem.isPlaying)
                    {
                        yield return new WaitForSeconds(1.65f);
                        if (firstTime)
                        {
                            firstTime = false;
                            enemyGraphic.Sprite = bossPhantomKeySprite;
                            // The boss aura is fetched from the object pool by the current enemy's
                            // AuraEffectName.
                            enemyGraphic.Aura = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.AuraEffectName));
                        }
                        yield return null;
                    }
                    Destroy(bossBornEffect);

                    // Without a boss theme there is nothing to wait for; with one, this waits
                    // until the music has faded out and the boss tracks are set.
                    while (!finished)
                    {
                        yield return null;
                    }

                    // Music that is stopped, as after the fade-out above, is faded back in;
                    // otherwise it is returned to full volume.
                    if (!Singleton<BgmController>.Instance.isBgmPlaying)
                    {
                        Singleton<BgmController>.Instance.FadeInBgm();
                    }
                    else
                    {
                        Singleton<BgmController>.Instance.SetBgmVolume(1.0f);
                    }
                }
            }
        }

        // After the last conversation, the labels are cleared and both portraits and the bottom
        // box leave together.
        textMessage.text = string.Empty;
        characterName.text = string.Empty;

        finished = false;
        textBoxTweenPos[1].PlayForward();
        leftSpeakerManager.MoveOutLeftSide();
        rightSpeakerManager.MoveOutRightSide();
        rightSpeakerManager.onCloseFinished = () =>
        {
            finished = true;
            leftSpeaker.SetActive(false);
            rightSpeaker.SetActive(false);
            textBox.SetActive(false);
            textBoxTweenPos[1].ResetToBeginning();

        };
        while (!finished)
        {
            yield return null;
        }

        // Pausing was allowed for the whole tutorial; it is turned off before the final fade.
        if (Singleton<Settings>.InstanceExists)
        {
            Singleton<Settings>.Instance.pauseAllowed = false;
        }

        // Finds the pause menu effect by its instance name and hides it if present.
        GameObject pauseParticle = GameObject.Find("PauseMenuEffect(Clone)");
        if (pauseParticle != null)
        {
            pauseParticle.SetActive(false);
        }

        // When the backdrop fade ends, the menu colliders are re-enabled, the tutorial is marked
        // passed on the player, the state is sent to the game service, and the patch scene loads
        // right after that request without waiting for its callback.
        backDropAlpha.PlayForward();
        backDropAlpha.SetOnFinished(delegate
        {
            Singleton<GameMenu>.Instance.SetLeaveBoxCollider(true);
            Singleton<GameMenu>.Instance.SetBandBoxCollider(true);
            Singleton<GameMenu>.Instance.SetPhantomKeyBoxCollider(true);
            Player.Instance.IsPassTutorial = true;
            GameServiceFactory.Get().UpdateTutorialState(delegate (string errorStatus)
            {

            });

            DynamicSingleton<SceneLoader>.Instance.LoadPatchScene();
        });
    }

    /// <summary>
    /// Waits until the GameController exposes its FieldWalkAnimation, then wires it to the shared
    /// context and timer. A GameControllerState stored under "GameController_State" is reused;
    /// otherwise a new one is stored and the controller starts in Idle. Player control is disabled
    /// and the controller stops hearing enemy death events, and Boss_State applies the death and
    /// advances EnemyData itself. Setting init last releases First_Intro_EnterState.
    /// </summary>
    IEnumerator WaitForGameControllerInit()
    {
        while (gameController.FieldWalkAnimation == null)
        {
            yield return null;
        }

        // Moves EnemyData to its first enemy. Boss_State's TakeDamage hits this one.
        gameContext.EnemyData.Next();
        fieldWalkAnimation = gameController.FieldWalkAnimation;
        gameController.GameContext = gameContext;
        gameController.Timer = TimeManager.Timer;
        gameController.gameControllerState = gameContext.GetValue<GameControllerState>("GameController_State", null);
        if (gameController.gameControllerState == null)
        {
            gameController.gameControllerState = new GameControllerState();
            gameController.GameContext.SetValue("GameController_State", gameController.gameControllerState);
            gameController.currentState = GameController.State.Idle;
        }
        gameController.canControl = false;
        // Detached so that enemy death events do not reach the controller during the tutorial.
        EventManager.instance.DetachListener(gameController, Events.Enemy_Death);
        EventManager.instance.DetachListener(gameController, Events.Enemy_Death_Animation_Finished);
        EventManager.instance.QueueEvent(new BaseEvent(Events.GameController_Initialized, gameController));
        init = true;
    }

    #region FuncEvent

    /// <summary>
    /// Turns the event name into an Events value. On Data_Initialized it keeps the context,
    /// instantiates the GameController at the prefab's position, caps the frame rate at 60, and
    /// starts WaitForGameControllerInit. It always returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        Events eventType = evt.GetName().Parse<Events>();
        switch (eventType)
        {
            case Events.Data_Initialized:
                GameObject gameControllerPrefab;
                gameContext = evt.GetData() as GameContext;

                gameControllerPrefab = Resources.Load<GameObject>(GameControllerPath);
                gameControllerObj = Instantiate(gameControllerPrefab, gameControllerPrefab.transform.position, Quaternion.identity) as GameObject;
                gameController = gameControllerObj.GetComponent<GameController>();

                Application.targetFrameRate = 60;
                StartCoroutine(WaitForGameControllerInit());
                break;
        }

        return false;
    }

    #endregion

    #region Movement Tutorial

    /// <summary>
    /// Index of the row or column that must be dragged. mIsFixedRow says which of the two it is.
    /// </summary>
    private int mFixedIndex;

    private bool mIsFixedRow;

    /// <summary>
    /// True while the player holds a press that began on the target line.
    /// </summary>
    private bool mSelected;

    /// <summary>
    /// Holds the value last returned by MoveRow or MoveColumn during the current drag. It is reset
    /// to 0 on each new press.
    /// </summary>
    private float moveUnits;

    /// <summary>
    /// Mouse position on the previous held frame, used to compute per-frame drag deltas.
    /// </summary>
    private Vector3 previousPosition;

    private bool mIsPositiveDirection;

    /// <summary>
    /// Units the drag must round to on release for the step to pass.
    /// </summary>
    private int mFixedUnits;

    private GameObject mObjectToActive;

    private State mNextStep;

    /// <summary>
    /// Gates MovementTutorial_Update. It is set by MovementTutorial_EnterState and cleared when a
    /// drag passes.
    /// </summary>
    private bool movementStarted;

    /// <summary>
    /// Shows the hint, records the target line, direction, units and next state, and freezes
    /// TimeManager time until the drag passes. It is called at the end of an enter coroutine; the
    /// state's _Update method then runs the check each frame.
    /// </summary>
    private void MovementTutorial_EnterState(GameObject objToActive, State nextStep, bool isFixedRow, bool isPositiveDirection, int fixedIndex, int fixedunits)
    {
        objToActive.SetActive(true);
        mObjectToActive = objToActive;
        mNextStep = nextStep;
        TimeManager.timeScale = 0f;
        mIsFixedRow = isFixedRow;
        mFixedIndex = fixedIndex;
        mIsPositiveDirection = isPositiveDirection;
        mFixedUnits = fixedunits;
        mSelected = false;
        movementStarted = true;
    }

    /// <summary>
    /// A press on the target line selects it and hides the hint. While held, motion in the required
    /// direction is passed to the controller until moveUnits reaches mFixedUnits, and motion the
    /// other way is ignored. On release, moveUnits is rounded: an exact match resumes time and
    /// moves to mNextStep, anything else resets the board and shows the hint again. With a target
    /// of 2, a drag of 1.6 passes and 1.4 resets.
    /// </summary>
    private void MovementTutorial_Update()
    {
        if (!movementStarted || TimeManager.Pause)
        {
            return;
        }

        if (mSelected)
        {
            if (Input.GetMouseButton(0))
            {
                Vector3 deltaPosition = Input.mousePosition - previousPosition;
                // Screen-space delta: x for a row and y for a column, so positive means rightward
                // or upward.
                float deltaSlide = mIsFixedRow ? deltaPosition.x : deltaPosition.y;
                // Enter the correct direction
                if ((mIsPositiveDirection && deltaSlide > 0)
                    || (!mIsPositiveDirection && deltaSlide < 0))
                {
                    // Moving
                    if (moveUnits < mFixedUnits)
                    {
                        if (mIsFixedRow)
                        {
                            moveUnits = gameController.MoveRow(mFixedIndex, deltaSlide);
                        }
                        else
                        {
                            moveUnits = gameController.MoveColumn(mFixedIndex, deltaSlide);
                        }
                    }
                }
                // Updated on every held frame, including wrong-direction frames, so backward
                // motion is skipped rather than saved up.
                previousPosition = Input.mousePosition;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // Rounding lets a drag that stops near the target still pass. For example, 2.4
                // rounds to 2.
                int roundUnits = Mathf.RoundToInt(moveUnits);
                if (roundUnits != mFixedUnits)
                {
                    gameController.ResetPositions();
                    mSelected = false;
                    mObjectToActive.SetActive(true);
                }
                else
                {
                    TimeManager.timeScale = 1f;
                    movementStarted = false;
                    currentState = mNextStep;
                }
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            int index;
            if (mIsFixedRow)
            {
                if (gameController.TouchToRowIndex(Input.mousePosition, out index) && index == mFixedIndex)
                {
                    previousPosition = Input.mousePosition;
                    mSelected = true;
                    moveUnits = 0;
                    mObjectToActive.SetActive(false);
                }
            }
            else
            {
                if (gameController.TouchToColumnIndex(Input.mousePosition, out index) && index == mFixedIndex)
                {
                    previousPosition = Input.mousePosition;
                    mSelected = true;
                    moveUnits = 0;
                    mObjectToActive.SetActive(false);
                }
            }
        }
    }

    #endregion

    #region CoroutineFunc

    /// <summary>
    /// Typewriter display. After the placeholder is replaced, floor(real seconds elapsed ×
    /// messageSpeed) characters are shown; real time keeps typing going while TimeManager time is
    /// frozen. A press shows the rest at once. Afterwards it waits for an IsTouched tap and plays
    /// textStop. An empty message skips typing and goes straight to waiting for the tap.
    /// </summary>
    private IEnumerator ShowMessage(UILabel textMessage, string message)
    {
        message = message.Replace(USERNAME_PARAM, Player.Instance.Username);
        int charCount = 0;
        float t = 0;
        int lastCharCount = 0;
        float start = Time.realtimeSinceStartup;
        bool colorCode = false;
        bool firstTimeStop = true;

        if (!isGrassSound)
        {
            audio.Play();
        }
        while (charCount != message.Length)
        {
            // Uses real time since the message began. With messageSpeed 20, after 0.25 s t is 5
            // and five characters are shown.
            t = (Time.realtimeSinceStartup - start) * messageSpeed;

            if (isTouchedWithOutCondition())
            {
                charCount = message.Length;
            }
            else
            {
                charCount = Mathf.FloorToInt(t);
            }


            if (charCount != lastCharCount)
            {
                if (charCount >= message.Length)
                {
                    if (firstTimeStop)
                    {
                        firstTimeStop = false;
                        if (!isGrassSound)
                        {
                            audio.Stop();
                            audio.PlayOneShot(textStop);
                        }
                        textMessage.text = message;
                    }
                }
                else
                {
                    // charCount is at least 1 here because it differs from lastCharCount, which
                    // starts at 0, so index charCount-1 is the newest revealed character.
                    if (message.Substring(charCount - 1, 1) == "[")
                    {
                        colorCode = true;
                    }

                    if (message.Substring(charCount - 1, 1) == "]")
                    {
                        colorCode = false;
                    }

                    // The label is not updated while a bracket tag is partly revealed. For
                    // example, with "[ff0000]Hi" nothing new shows until all eight tag characters
                    // are revealed, so NGUI never sees half a color code.
                    if (!colorCode)
                    {
                        textMessage.text = message.Substring(0, charCount);
                    }
                }

                lastCharCount = charCount;
            }

            yield return null;
        }

        // The press that completed the typing was on an earlier frame, so a fresh tap is needed
        // here to move on.
        while (!IsTouched())
        {
            yield return null;
        }

        audio.PlayOneShot(textStop);

        yield return null;
    }

    #endregion

    #region FuncPublic

    /// <summary>
    /// Any left-button press counts, with no raycast filter, unless TimeManager is paused.
    /// </summary>
    private bool isTouchedWithOutCondition()
    {
        if (!TimeManager.Pause)
        {
            return Input.GetMouseButtonDown(0);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// A press counts unless TimeManager is paused or the top UI camera's ray, up to 1000 units,
    /// hits an object named "Settings". A ray that hits nothing still counts, so only that button
    /// is excluded.
    /// </summary>
    private bool IsTouched()
    {
        if (!TimeManager.Pause)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = cachedCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                hit = new RaycastHit();

                if (Physics.Raycast(ray, out hit, 1000f))
                {
                    string hitTargetName = hit.collider.gameObject.name;
                    if (hitTargetName == "Settings")
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Reads Tutorial/Texts/&lt;fileName&gt; from Resources. A missing asset makes textAsset null
    /// and the next line throws.
    /// </summary>
    private string LoadDataFromText(string fileName)
    {
        TextAsset textAsset = Resources.Load<TextAsset>(FILE_PATH + fileName);
        return textAsset.text;
    }

    /// <summary>
    /// Graven and Graven_Head paths are story/&lt;speaker&gt;_&lt;emotion&gt;. Every other speaker
    /// also gets the player's PlayerSex value, as
    /// story/&lt;speaker&gt;_&lt;sex&gt;_&lt;emotion&gt;.
    /// </summary>
    private string GetResourcePath(string speaker, string emotion)
    {
        if (speaker == "Graven" || speaker == "Graven_Head")
        {
            return @"story/" + speaker + "_" + emotion;
        }

        return @"story/" + speaker + "_" + Player.Instance.PlayerSex.ToString() + "_" + emotion;
    }

    private GameObject LoadSpeaker(Speaker speaker, Emotion emotion)
    {
        // Instantiates the loaded prefab; the copy's name is the prefab name plus "(Clone)".
        return Instantiate(Resources.Load(GetResourcePath(speaker.ToString(), emotion.ToString()))) as GameObject;
    }

    /// <summary>
    /// With no parent given, the prefab's local position and rotation become the copy's world pose.
    /// </summary>
    private GameObject CreateEffectWithoutPos(GameObject prefab)
    {
        GameObject instantiateObj = Instantiate(prefab, prefab.transform.localPosition, prefab.transform.localRotation) as GameObject;
        return instantiateObj;
    }

    /// <summary>
    /// Instantiates at pos, then sets localPosition to pos with 6.5 added to x and z set to 0,
    /// because the Vector2 converts with z 0. For example, (100, 50, 7) becomes (106.5, 50, 0).
    /// </summary>
    private GameObject CreateEffect(GameObject prefab, Vector3 pos)
    {
        GameObject instantiateObj = Instantiate(prefab, pos, prefab.transform.localRotation) as GameObject;
        instantiateObj.transform.localPosition = new Vector2(pos.x + 6.5f, pos.y);
        return instantiateObj;
    }

    /// <summary>
    /// Instantiates at the prefab's own pose, then sets the parent. The parent setter keeps the
    /// world pose.
    /// </summary>
    private GameObject CreateTopUiLayerEffect(GameObject parent, GameObject prefab)
    {
        GameObject instantiateObj = Instantiate(prefab, prefab.transform.localPosition, prefab.transform.localRotation) as GameObject;
        instantiateObj.transform.parent = parent.transform;
        return instantiateObj;
    }

    /// <summary>
    /// Applies the same 6.5 x offset and zero z as CreateEffect, then activates the object, so
    /// reused effects line up with new ones.
    /// </summary>
    private void ActivateAndSetNewPos(GameObject obj, Vector3 pos)
    {
        obj.transform.localPosition = new Vector2(pos.x + 6.5f, pos.y);
        obj.SetActive(true);
    }

    /// <summary>
    /// Deactivates every entry but keeps them in the list so later steps can move and show them
    /// again.
    /// </summary>
    private void InActiveEffectList(List<GameObject> objs)
    {
        foreach (GameObject obj in objs)
        {
            obj.SetActive(false);
        }
    }

    #endregion
}
