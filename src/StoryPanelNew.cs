/*
 * Plays a scripted dialogue scene on a UI parent and then removes itself. A static Show or
 * ShowForMainMap loads the panel prefab, copies its options onto the component and starts one
 * coroutine, PlayStageStory. That coroutine builds the text boxes and waits for Start and a sprite
 * provider. It indexes every message's rewards, then walks each conversation: it brings speakers
 * in or swaps them, types each message through ShowMessage, shows that message's rewards through
 * ShowReward and waits on an optional per-message callback. The skip flag cuts these loops short,
 * and rewards not yet shown are replayed in one batch before the panel calls onFinished and
 * destroys its GameObject. Game pausing is turned off from Play until the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoryPanelNew : BaseMonoBehaviour {
	/// <summary>
	/// Placeholder in message text that ShowMessage replaces with the player's username before
	/// typing starts.
	/// </summary>
	public const string USERNAME_PARAM = "{PLAYER}";
	/// <summary>
	/// Resources path of the panel prefab that both static entry points load.
	/// </summary>
	private const string RESOURCE_PATH = "Story/StoryPanelNew";
	
	/// <summary>
	/// Played once when a message finishes typing and again when the player dismisses it.
	/// </summary>
	public AudioClip Text_End;
	
	/// <summary>
	/// Parents for the left and right speaker portraits; PlayStageStory swaps in the centre pair
	/// below when isCenter is set.
	/// </summary>
	public GameObject rightSideObj;
	public GameObject leftSideObj;
	public GameObject rightSideCenterObj;
	public GameObject leftSideCenterObj;
	public GameObject textBoxPrefab;
	public GameObject textBoxCenterPrefab;
	public GameObject showItemBoxPrefab;

	/// <summary>
	/// Seconds PlayStageStory waits after setup and after Start has run, before fetching sprites
	/// and playing the first conversation.
	/// </summary>
	public float delay;
	/// <summary>
	/// Characters typed per second of real time by ShowMessage; with 20, half a second shows 10
	/// characters.
	/// </summary>
	public float messageSpeed;

	/// <summary>
	/// Found by tag in PlayStageStory; used for the anchors of all three boxes and for the raycast
	/// in IsTouched.
	/// </summary>
	private Camera cachedCamera;

	private GameObject textBox;
	private GameObject textBoxCenter;
	private GameObject showItemBox;
	private GameObject leftSpeaker;
	private GameObject rightSpeaker;

	private SpeakerManager leftSpeakerManager;
	private SpeakerManager rightSpeakerManager;
	
	private TextBox textBoxManager;
	private TextBoxCenter textBoxCenterManager;
	private ShowItemBox showItemBoxManager;

	private Transform leftRootTransform;
	private Transform rightRootTransform;

	/// <summary>
	/// Name label colours: the first for Player and Player_Head, the second for Phantom_Key, Jack
	/// and Toong, the third for Graven and Graven_Head.
	/// </summary>
	private Color32 iNameColor = new Color32 (255, 170, 17, 255);
	private Color32 phantomNameColor = new Color32 (255, 21, 171, 255);
	private Color32 gravenNameColor = new Color32 (2, 255, 46, 255);

	/// <summary>
	/// Re-activated as the very last step of PlayStageStory, if Show was given one.
	/// </summary>
	private GameObject storyEditorMenu;
	
	private UITexture phantomKeyTexture;
	
	public System.Action onFinished;

	/// <summary>
	/// Its sprite is set to enemySprite for the scene and cleared at the end, in both cases only
	/// when no DataInitializer exists.
	/// </summary>
	private EnemyGraphic enemyGraphic;
	private Sprite enemySprite;
	private string enemyName = string.Empty;
	
	/// <summary>
	/// Set by Start; PlayStageStory polls it because Show starts the coroutine before Unity has
	/// called Start on the new panel.
	/// </summary>
	private bool init;
	/// <summary>
	/// Set by OnClickSkipButton and never cleared while the panel lives; the loops in
	/// PlayStageStory, ShowMessage and ShowReward check it to end early.
	/// </summary>
	private bool didClickSkipButton;
	
	/// <summary>
	/// Receives the message's index within its own conversation, not a global index; the story
	/// polls it every frame and moves on only once it returns true.
	/// </summary>
	public delegate bool AfterMessageCallback(int messageIndex);
	public AfterMessageCallback afterMessageCallback;

	/// <summary>
	/// isCenter selects the centre anchors and centre animations; posset 3 routes text to the
	/// centre box and raises the anchors; isControllable blocks skipping and holds each message
	/// open.
	/// </summary>
	private bool isCenter;
	private int posset;
	private bool isControllable;
	private bool isScaleTransform;
	private bool isStoryEditor;

	/// <summary>
	/// Can be changed while the story runs; ShowMessage waits after every message for as long as it
	/// is true, so setting it false lets the story continue.
	/// </summary>
	public bool IsControllable {
		get {
			return isControllable;
		}
		set {
			isControllable = value;
		}
	}

	/// <summary>
	/// Loads the prefab as a child of parent on the same layer, stores the options and starts
	/// playback at once. With scaleTransform the two centre speaker anchors get a ScaleTransform
	/// here, and the text and item boxes get one later in PlayStageStory. Any object tagged
	/// Boss_Warning is destroyed before playback starts.
	/// </summary>
	public static StoryPanelNew Show(GameObject parent, List<StoryConversation> conversations, GameObject storyEditorMenu = null, Sprite enemySprite = null, string enemyName = "", bool scaleTransform = false, bool isCenter = false, int posset = 1, bool isControllable = false, bool isStoryEditor = false) {
		GameObject storyPanelPrefab = Resources.Load<GameObject> (RESOURCE_PATH);
		GameObject storyPanelObj = NGUITools.AddChild(parent, storyPanelPrefab);
		storyPanelObj.SetLayer(parent.layer);

		if (scaleTransform) {
			storyPanelObj.transform.FindChild("LeftCenterSpeakerAnchor").gameObject.AddComponent <ScaleTransform>();
			storyPanelObj.transform.FindChild("RightCenterSpeakerAnchor").gameObject.AddComponent <ScaleTransform>();
		}

		StoryPanelNew storyPanel = storyPanelObj.GetComponent<StoryPanelNew>();
		storyPanel.storyEditorMenu = storyEditorMenu;
		storyPanel.enemySprite = enemySprite;
		storyPanel.enemyName = enemyName;
		storyPanel.isCenter = isCenter;
		storyPanel.posset = posset;
		storyPanel.isControllable = isControllable;
		storyPanel.isScaleTransform = scaleTransform;
		storyPanel.isStoryEditor = isStoryEditor;
		
		// delete boss warning
		GameObject bossWarning = GameObject.FindWithTag("Boss_Warning");
		if (bossWarning != null) {
			Destroy(bossWarning);
		}

		storyPanel.Play(conversations);

		return storyPanel;
	}

	/// <summary>
	/// Same as Show, but the whole panel gets a ScaleTransform and every option keeps its field
	/// default; posset stays 0, which routes text the same way as any value other than 3.
	/// </summary>
	public static StoryPanelNew ShowForMainMap(GameObject parent, List<StoryConversation> conversations) {
		GameObject storyPanelPrefab = Resources.Load<GameObject> (RESOURCE_PATH);
		GameObject storyPanelObj = NGUITools.AddChild(parent, storyPanelPrefab);
		storyPanelObj.SetLayer(parent.layer);

		storyPanelObj.AddComponent <ScaleTransform>();

		StoryPanelNew storyPanel = storyPanelObj.GetComponent<StoryPanelNew>();

		// delete boss warning
		GameObject bossWarning = GameObject.FindWithTag("Boss_Warning");
		if (bossWarning != null) {
			Destroy(bossWarning);
		}
		storyPanel.Play(conversations);
		
		return storyPanel;
	}

	/// <summary>
	/// Turns off game pausing, if Settings exists, for the length of the story; PlayStageStory
	/// turns it back on at the end.
	/// </summary>
	private void Play(List<StoryConversation> conversations) {
		if (Settings.InstanceExists) {
			Settings.Instance.pauseAllowed = false;
		}

		StartCoroutine(PlayStageStory(conversations));
	}

	private void Awake() {
	}
	
	// Use this for initialization
	private void Start () {
		// Releases the init wait in PlayStageStory, so no conversation can start before this has
		// run.
		init = true;
		didClickSkipButton = false;
	}
	
	/// <summary>
	/// Highlights the left speaker and dims the right; either slot may be empty, so both are
	/// null-checked.
	/// </summary>
	private void LeftSideSpeaking() {
		if (leftSpeakerManager != null) {
			leftSpeakerManager.NormalColor();
		}
		
		if (rightSpeakerManager != null) {
			rightSpeakerManager.FadeColor();
		}
	}
	
	private void RightSideSpeaking() {
		if (rightSpeakerManager != null) {
			rightSpeakerManager.NormalColor();
		}
		
		if (leftSpeakerManager != null) {
			leftSpeakerManager.FadeColor();
		}
	}
	
	private void ClearDropColor() {
		if (leftSpeakerManager != null) {
			leftSpeakerManager.NormalColor();
		}
		
		if (rightSpeakerManager != null) {
			rightSpeakerManager.NormalColor();
		}
	}

	/// <summary>
	/// Dims both speakers; used when Phantom_Key talks, since it has no portrait slot.
	/// </summary>
	private void BothDropColor() {
		if (leftSpeakerManager != null) {
			leftSpeakerManager.FadeColor();
		}
		
		if (rightSpeakerManager != null) {
			rightSpeakerManager.FadeColor();
		}
	}
	
	/// <summary>
	/// Replaces whatever holds the left slot with a fresh instance for this speaker and emotion.
	/// Scale is reset to 1 after reparenting, and the panel's layer is copied so the portrait draws
	/// with the rest of the panel. The instance name ends in "(Clone)", which PlayStageStory
	/// compares against to tell speakers and emotions apart.
	/// </summary>
	private void CreateLeftSpeaker(Speaker speaker, Emotion emotion) {
		if (leftSpeaker != null) {
			Destroy(leftSpeaker);
		}

		leftSpeaker = LoadSpeaker(speaker, emotion);
		leftSpeaker.transform.parent = leftRootTransform;
		leftSpeaker.transform.localScale = new Vector3(1f, 1f, 1f);
		leftSpeakerManager = leftSpeaker.GetComponent<SpeakerManager>();
		leftSpeaker.SetLayer(gameObject.layer);
	}
	
	/// <summary>
	/// Mirror of CreateLeftSpeaker for the right slot.
	/// </summary>
	private void CreateRightSpeaker(Speaker speaker, Emotion emotion) {
		if (rightSpeaker != null) {
			Destroy(rightSpeaker);
		}

		rightSpeaker = LoadSpeaker(speaker, emotion);
		rightSpeaker.transform.parent = rightRootTransform;
		rightSpeaker.transform.localScale = new Vector3(1f, 1f, 1f);
		rightSpeakerManager = rightSpeaker.GetComponent<SpeakerManager>();
		rightSpeaker.SetLayer(gameObject.layer);
	}
	
	/// <summary>
	/// Runs the whole scene in order: setup, wait for Start and the delay, fetch the sprite
	/// provider, index rewards, play conversations, close, replay skipped rewards, tear down. The
	/// local finished flag serves as a one-shot latch: code sets it false, starts an animation
	/// whose callback sets it true, and yields until that happens.
	/// </summary>
	private IEnumerator PlayStageStory(List<StoryConversation> storyConversations) {
		// The centre anchors must replace the side ones before their transforms are cached below,
		// because CreateLeftSpeaker and CreateRightSpeaker parent to the cached transforms.
		if (isCenter == true) {
			rightSideObj = rightSideCenterObj;
			leftSideObj = leftSideCenterObj;
		}
		leftRootTransform = leftSideObj.transform;
		rightRootTransform = rightSideObj.transform;

		// A camera under the object tagged Top_UIRoot is preferred; otherwise the object tagged
		// UI_Camera supplies it.
		if (GameObject.FindWithTag ("Top_UIRoot") != null) {
			cachedCamera = GameObject.FindWithTag ("Top_UIRoot").transform.FindChild ("Camera").gameObject.GetComponent <Camera> ();
		} else {
			cachedCamera = GameObject.FindWithTag ("UI_Camera").GetComponent <Camera> ();
		}
		// All three boxes are created once and kept for the whole story; later steps only fade
		// them in and out and set their labels. The text box's skip button is wired to
		// OnClickSkipButton here.
		textBox = Instantiate (textBoxPrefab) as GameObject;
		textBox.transform.parent = this.transform;
		textBox.transform.localScale = Vector3.one;
		textBoxManager = textBox.GetComponent<TextBox>();
		textBoxManager.anchor.uiCamera = cachedCamera;
		EventDelegate.Add(textBoxManager.skipButton.onClick, () => {
			OnClickSkipButton();
		});
		textBox.SetLayer(gameObject.layer);

		textBoxCenter = Instantiate (textBoxCenterPrefab) as GameObject;
		textBoxCenter.transform.parent = this.transform;
		textBoxCenter.transform.localScale = Vector3.one;
		textBoxCenterManager = textBoxCenter.GetComponent<TextBoxCenter>();
		textBoxCenterManager.anchor.uiCamera = cachedCamera;
		textBoxCenter.SetLayer(gameObject.layer);
		
		showItemBox = Instantiate (showItemBoxPrefab) as GameObject;
		showItemBox.transform.parent = this.transform;
		showItemBox.transform.localScale = Vector3.one;
		showItemBoxManager = showItemBox.GetComponent<ShowItemBox>();
		showItemBoxManager.anchor.uiCamera = cachedCamera;
		showItemBox.SetLayer(gameObject.layer);

		if (isScaleTransform == true) {
			textBox.AddComponent <ScaleTransform>();
			showItemBox.AddComponent <ScaleTransform>();
		}

		// With centre anchors and posset 3, both speaker anchors move to a relative vertical
		// offset of 0.56.
		if (isCenter == true && posset == 3) {
			rightSideObj.GetComponent<UIAnchor>().relativeOffset = new Vector2(0, 0.56f);
			leftSideObj.GetComponent<UIAnchor>().relativeOffset = new Vector2(0, 0.56f);
		}

		enemyGraphic = EnemyGraphic.Instance;
		
		// Show calls Play before Unity has run Start, so the coroutine reaches this point first
		// and waits a frame at a time.
		while(!init) {
			yield return null;
		}
		
		yield return new WaitForSeconds(delay);
		
		// The callback may run now or on a later frame; the loop below polls until it has run.
		SpriteProvider<IReward> spriteProvider = null;
		SpriteProviderFactory.Instance.GetSpriteProvider(storyConversations, (provider) => {
			spriteProvider = provider;
		});
		
		while(spriteProvider == null) {
			yield return null;
		}
		
		if (!DataInitializer.InstanceExists && enemyGraphic != null) {
			enemyGraphic.Sprite = enemySprite;
		}
		
		// isShowTextBox becomes true if any message in any conversation has text other than empty
		// or a single space. If none does, no speakers or boxes appear, and only rewards and
		// callbacks run. isShowReward is true only while the player has not finished the in-game
		// tutorial, and false when there is no Player.
		bool isShowTextBox = false;
		bool isShowReward = false;

		if (Player.Instance != null) {
			isShowReward = !Player.Instance.IsFinishInGameTutorial;
		}
		
		// One map per reward kind. List kinds are stored only when non-empty, single kinds only
		// when number is above zero. Entries are removed as they are shown, so once skip is
		// pressed the maps hold only rewards not yet shown.
		var batonRewards = new Dictionary<string, List<BatonReward>>();
		var batonBoxRewards = new Dictionary<string, List<BatonBoxReward>>();
		var characterRewards = new Dictionary<string, List<CharacterReward>>();
		var itemRewards = new Dictionary<string, List<ItemReward>>();
		var phantomKeyRewards = new Dictionary<string, List<PhantomKeyReward>>();
		var coinRewards = new Dictionary<string, CoinReward>();
		var chipRewards = new Dictionary<string, ChipReward>();
		var diamondRewards = new Dictionary<string, DiamondReward>();
		
		for (int i = 0 ; i < storyConversations.Count ; i++) {
			for (int j = 0 ; j < storyConversations[i].Messages.Count ; j ++) {
				RewardMessage message = storyConversations[i].Messages[j];
				
				if (!string.IsNullOrEmpty(message.message) && !message.message.Equals(" ")) {
					isShowTextBox = true;
				}
				
				if (message.batonRewards != null && message.batonRewards.Count > 0) {
					// The key is the conversation index, an underscore and the message index as text, so
					// conversation 2, message 3 gives "2_3". The playback loop below rebuilds the
					// same string to find rewards for the line it has just shown.
					batonRewards.Add(i.ToString() + "_" + j.ToString(), message.batonRewards);
				}
				
				if (message.batonBoxRewards != null && message.batonBoxRewards.Count > 0) {
					batonBoxRewards.Add(i.ToString() + "_" + j.ToString(), message.batonBoxRewards);
				}
				
				if (message.characterRewards != null && message.characterRewards.Count > 0) {
					characterRewards.Add(i.ToString() + "_" + j.ToString(), message.characterRewards);
				}
				
				if (message.itemRewards != null && message.itemRewards.Count > 0) {
					itemRewards.Add(i.ToString() + "_" + j.ToString(), message.itemRewards);
				}
				
				if (message.phantomKeyRewards != null && message.phantomKeyRewards.Count > 0) {
					phantomKeyRewards.Add(i.ToString() + "_" + j.ToString(), message.phantomKeyRewards);
				}
				
				if (message.coinReward != null && message.coinReward.number > 0) {
					coinRewards.Add(i.ToString() + "_" + j.ToString(), message.coinReward);
				}
				
				if (message.chipReward != null && message.chipReward.number > 0) {
					chipRewards.Add(i.ToString() + "_" + j.ToString(), message.chipReward);
				}
				
				if (message.diamondReward != null && message.diamondReward.number > 0) {
					diamondRewards.Add(i.ToString() + "_" + j.ToString(), message.diamondReward);
				}
			}
		}
		
		bool finished = false;
		
		// Skip ends the story before the next conversation starts.
		for (int i = 0 ; i < storyConversations.Count ; i ++) {
			if (didClickSkipButton) {
				break;
			}
			
			StoryConversation conversation = storyConversations[i];
			
			// In story editor mode the raw text is shown; otherwise each conversation is localized
			// into the current language just before it plays.
			if (!isStoryEditor) {
				conversation.LocalizeMessages(Localization.language);
			}
			
			// finished is reset here and set by whichever branch runs below, either at once or
			// from an animation callback; the wait before the name switch blocks until the speaker
			// is in place.
			if (isShowTextBox) {
				finished = false;
				// Phantom_Key always uses the centre box; other speakers use it only when posset
				// is 3. A box fades in only if it is not already active, so it stays up between
				// conversations.
				if (conversation.Speaker != Speaker.Phantom_Key) {
					if (posset != 3) {
						if (!textBox.activeSelf) {
							textBoxManager.FadeIn();
						}
					} else {
						if (!textBoxCenter.activeSelf) {
							textBoxCenterManager.FadeIn();
						}
					}
				} else {
					if (!textBoxCenter.activeSelf) {
						textBoxCenterManager.FadeIn();
					}
				}
				
				string name = "Default";
				if (conversation.Speaker != Speaker.Phantom_Key) {
					// Any Side other than "Left" goes to the right slot. An empty slot gets the
					// speaker created and moved in. The same character already there is rebuilt
					// only when the emotion differs, and finished is set at once. A different
					// character is moved out first, then replaced.
					if (conversation.Side == "Left") {
						if (leftSpeaker == null) {
							CreateLeftSpeaker(conversation.Speaker, conversation.Emotion);
							
							if (isCenter == true) {
								leftSpeakerManager.LeftCenterMoveIn();
								leftSpeakerManager.onStartFinished = () => {
									finished = true;
								};
							} else {
								leftSpeakerManager.LeftSideMoveIn();
								leftSpeakerManager.onStartFinished = () => {
									finished = true;
								};
							}
							
							LeftSideSpeaking();
						}
						else if (leftSpeaker.name.Substring(0, conversation.Speaker.ToString().Length) == conversation.Speaker.ToString()) {
							if (leftSpeaker.name != conversation.Speaker.ToString() + "_" + conversation.Emotion.ToString() + "(Clone)") {
								CreateLeftSpeaker(conversation.Speaker, conversation.Emotion);
								if (isCenter == true) {
									leftSpeakerManager.LeftCenterChangeEmotion();
								} else {
									leftSpeakerManager.LeftSideChangeEmotion();
								}
								
								finished = true;
							}
							else {
								LeftSideSpeaking();
								finished = true;
							}
						}
						else {
							// The old character must finish its close animation before the new one
							// is created, so the coroutine waits here between the two animations.
							LeftSideSpeaking();
							finished = false;
							
							if (isCenter == true) {
								leftSpeakerManager.QuickMoveOutLeftCenter();
								leftSpeakerManager.onCloseFinished = () => {
									finished = true;
								};
								
								while(!finished) {
									yield return null;
								}
								finished = false;
								
								CreateLeftSpeaker(conversation.Speaker, conversation.Emotion);
								leftSpeakerManager.LeftCenterQuickMoveIn();
								leftSpeakerManager.onStartFinished = () => {
									finished = true;
								};
							} else {
								leftSpeakerManager.QuickMoveOutLeft();
								leftSpeakerManager.onCloseFinished = () => {
									finished = true;
								};
								
								while(!finished) {
									yield return null;
								}
								finished = false;
								
								CreateLeftSpeaker(conversation.Speaker, conversation.Emotion);
								leftSpeakerManager.LeftSideQuickMoveIn();
								leftSpeakerManager.onStartFinished = () => {
									finished = true;
								};
							}
						}
						
						// The other side is dimmed so only the current speaker keeps normal
						// colour.
						if (rightSpeaker != null) {
							rightSpeakerManager.FadeColor();
						}
					}
					else {
						// Right-side mirror of the left branch above, with the same three cases.
						if (rightSpeaker == null) {
							CreateRightSpeaker(conversation.Speaker, conversation.Emotion);

							if (isCenter == true) {
								rightSpeakerManager.RightCenterMoveIn();
								rightSpeakerManager.onStartFinished = () => {
									finished = true;
								};
							} else {
								rightSpeakerManager.RightSideMoveIn();
								rightSpeakerManager.onStartFinished = () => {
									finished = true;
								};
							}

							RightSideSpeaking();
						}
						else if (rightSpeaker.name.Substring(0, conversation.Speaker.ToString().Length) == conversation.Speaker.ToString()) {
							if (rightSpeaker.name != conversation.Speaker.ToString() + "_" + conversation.Emotion.ToString() + "(Clone)") {
								CreateRightSpeaker(conversation.Speaker, conversation.Emotion);
								if (isCenter == true) {
									rightSpeakerManager.RightCenterChangeEmotion();
								} else {
									rightSpeakerManager.RightSideChangeEmotion();
								}

								finished = true;
							}
							else {
								RightSideSpeaking();
								finished = true;
							}
						}
						else {
							RightSideSpeaking();
							finished = false;
							
							if (isCenter == true) {
								rightSpeakerManager.QuickMoveOutRightCenter();
								rightSpeakerManager.onCloseFinished = () => {
									finished = true;
								};
								
								while(!finished) {
									yield return null;
								}
								finished = false;
								
								CreateRightSpeaker(conversation.Speaker, conversation.Emotion);
								rightSpeakerManager.RightCenterQuickMoveIn();
								rightSpeakerManager.onStartFinished = () => {
									finished = true;
								};
							} else {
								rightSpeakerManager.QuickMoveOutRight();
								rightSpeakerManager.onCloseFinished = () => {
									finished = true;
								};
								
								while(!finished) {
									yield return null;
								}
								finished = false;
								
								CreateRightSpeaker(conversation.Speaker, conversation.Emotion);
								rightSpeakerManager.RightSideQuickMoveIn();
								rightSpeakerManager.onStartFinished = () => {
									finished = true;
								};
							}
						}
						
						if (leftSpeaker != null) {
							leftSpeakerManager.FadeColor();
						}
					}
				}
				else {
					BothDropColor();
					finished = true;
				}
				
				// Holds until the move-in, swap or close animation started above has reported
				// completion.
				while (!finished) {
					yield return null;
				}
				
				// Sets the name and its colour on both boxes. Phantom_Key only colours the centre
				// box, and the default case leaves whatever colour the previous speaker set.
				switch (conversation.Speaker) {
					case Speaker.Player:
						name = Player.Instance.Username;
						textBoxManager.characterName.color = iNameColor;
						textBoxCenterManager.characterName.color = iNameColor;	
						break;
					case Speaker.Player_Head:
						name = Player.Instance.Username;
						textBoxManager.characterName.color = iNameColor;
						textBoxCenterManager.characterName.color = iNameColor;	
						break;
					case Speaker.Graven:
						name = Localization.Get("Graven");
						textBoxManager.characterName.color = gravenNameColor;
						textBoxCenterManager.characterName.color = gravenNameColor;
						break;
					case Speaker.Graven_Head:
						name = Localization.Get("Graven");
						textBoxManager.characterName.color = gravenNameColor;
						textBoxCenterManager.characterName.color = gravenNameColor;
						break;
					case Speaker.Phantom_Key:
						// An enemyName passed to Show wins; the enemy data's name is read only
						// when DataInitializer exists and no name was passed.
						if (!DataInitializer.InstanceExists || enemyName != string.Empty) {
							name = enemyName;
						}
						else {
							name = DataInitializer.Instance.GameContext.EnemyData.Enemy.Name;
						}
						textBoxCenterManager.characterName.color = phantomNameColor;
						break;
					case Speaker.Jack:
						name = Localization.Get("Jack");
						textBoxManager.characterName.color = phantomNameColor;
						textBoxCenterManager.characterName.color = phantomNameColor;
						break;
					case Speaker.Toong:
						name = Localization.Get("Toong");
						textBoxManager.characterName.color = phantomNameColor;
						textBoxCenterManager.characterName.color = phantomNameColor;
						break;
					default:
						name = "Guest";
						break;
				}
				
				// Names longer than 8 characters keep the first 8 plus "..", so "Abcdefghij"
				// becomes "Abcdefgh..".
				if (name.Length > 8) {
					name = name.Substring(0, 8) + "..";
				}
				// Only the box in use shows the name; the other box's name label is blanked.
				if (conversation.Speaker != Speaker.Phantom_Key) {
					if (posset != 3) {
						textBoxManager.characterName.text = name;
						textBoxCenterManager.characterName.text = string.Empty;
					} else {
						textBoxCenterManager.characterName.text = name;
						textBoxManager.characterName.text = string.Empty;
					}
				} else {
					textBoxCenterManager.characterName.text = name;
					textBoxManager.characterName.text = string.Empty;
				}
				
			}
			
			for (int j = 0 ; j < conversation.Messages.Count ; j ++) {
				RewardMessage message = conversation.Messages[j];
				
				// The unused box's text is cleared, and ShowMessage types into the box chosen by
				// the same rule as the name. The coroutine waits until the player has dismissed
				// the message.
				if (isShowTextBox) {
					if (conversation.Speaker != Speaker.Phantom_Key) {
						if (posset != 3) {
							textBoxCenterManager.conversation.text = string.Empty;
							yield return StartCoroutine(ShowMessage(textBoxManager.conversation, message));
						} else {
							textBoxManager.conversation.text = string.Empty;
							yield return StartCoroutine(ShowMessage(textBoxCenterManager.conversation, message));
						}
					} else {
						textBoxManager.conversation.text = string.Empty;
						yield return StartCoroutine(ShowMessage(textBoxCenterManager.conversation, message));
					}
				}
				
				// After a skip, this message's rewards and callback are dropped along with the
				// remaining messages.
				if (didClickSkipButton) {
					break;
				}
				
				// Rewards are looked up by this message's key, e.g. "1_0" for the first message of
				// the second conversation, and shown in fixed kind order.
				if (isShowReward) {
					if (batonRewards.ContainsKey(i.ToString() + "_" + j.ToString())) {
						List<BatonReward> rewards = batonRewards[i.ToString() + "_" + j.ToString()];
						// Each reward is shown and then removed; k-- brings k back to 0, so the
						// next reward is always at the front. A skip leaves the rest in the list
						// for the batch replay.
						for (int k = 0 ; k < rewards.Count ; k++) {
							if (didClickSkipButton) {
								break;
							}
							
							showItemBoxManager.itemName.text = rewards[k].name;
							showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", rewards[k].number.ToString());
							showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(rewards[k]);
							yield return StartCoroutine(ShowReward(spriteProvider, finished));
							
							rewards.RemoveAt(k);
							k--;
						}
						
						// An emptied list loses its key; a list cut short by skip keeps its
						// remaining entries.
						if (rewards.Count > 0) {
							batonRewards[i.ToString() + "_" + j.ToString()] = rewards;
						} 
						else {
							batonRewards.Remove(i.ToString() + "_" + j.ToString());
						}
					}
					
					if (batonBoxRewards.ContainsKey(i.ToString() + "_" + j.ToString())) {
						List<BatonBoxReward> rewards = batonBoxRewards[i.ToString() + "_" + j.ToString()];
						for (int k = 0 ; k < rewards.Count ; k++) {
							if (didClickSkipButton) {
								break;
							}
							
							showItemBoxManager.itemName.text = rewards[k].name;
							showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", rewards[k].number.ToString());
							showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(rewards[k]);
							yield return StartCoroutine(ShowReward(spriteProvider, finished));
							
							rewards.RemoveAt(k);
							k--;
						}
						
						if (rewards.Count > 0) {
							batonBoxRewards[i.ToString() + "_" + j.ToString()] = rewards;
						} 
						else {
							batonBoxRewards.Remove(i.ToString() + "_" + j.ToString());
						}
					}
										
					if (characterRewards.ContainsKey(i.ToString() + "_" + j.ToString())) {
						List<CharacterReward> rewards = characterRewards[i.ToString() + "_" + j.ToString()];
						for (int k = 0 ; k < rewards.Count ; k++) {
							if (didClickSkipButton) {
								break;
							}
							
							showItemBoxManager.itemName.text = rewards[k].name;
							showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", rewards[k].number.ToString());
							showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(rewards[k]);
							yield return StartCoroutine(ShowReward(spriteProvider, finished));
							
							rewards.RemoveAt(k);
							k--;
						}
						
						if (rewards.Count > 0) {
							characterRewards[i.ToString() + "_" + j.ToString()] = rewards;
						} else {
							characterRewards.Remove(i.ToString() + "_" + j.ToString());
						}
					}
					
					if (itemRewards.ContainsKey(i.ToString() + "_" + j.ToString())) {
						List<ItemReward> rewards = itemRewards[i.ToString() + "_" + j.ToString()];
						for (int k = 0 ; k < rewards.Count ; k++) {
							if (didClickSkipButton) {
								break;
							}
							
							showItemBoxManager.itemName.text = rewards[k].name;
							showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", rewards[k].number.ToString());
							showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(rewards[k]);
							yield return StartCoroutine(ShowReward(spriteProvider, finished));
							
							rewards.RemoveAt(k);
							k--;
						}
						
						if (rewards.Count > 0) {
							itemRewards[i.ToString() + "_" + j.ToString()] = rewards;
						} else {
							itemRewards.Remove(i.ToString() + "_" + j.ToString());
						}
					}
					
					if (phantomKeyRewards.ContainsKey(i.ToString() + "_" + j.ToString())) {
						List<PhantomKeyReward> rewards = phantomKeyRewards[i.ToString() + "_" + j.ToString()];
						for (int k = 0 ; k < rewards.Count ; k++) {
							if (didClickSkipButton) {
								break;
							}
							
							showItemBoxManager.itemName.text = rewards[k].name;
							showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", rewards[k].number.ToString());
							showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(rewards[k]);
							yield return StartCoroutine(ShowReward(spriteProvider, finished));
							
							rewards.RemoveAt(k);
							k--;
						}
						
						if (rewards.Count > 0) {
							phantomKeyRewards[i.ToString() + "_" + j.ToString()] = rewards;
						} else {
							phantomKeyRewards.Remove(i.ToString() + "_" + j.ToString());
						}
					}
					
					if (coinRewards.ContainsKey(i.ToString() + "_" + j.ToString())) {
						CoinReward coinReward = coinRewards[i.ToString() + "_" + j.ToString()];
						
						// This break leaves the message loop, so this reward and any later kinds
						// stay in their maps for the replay.
						if (didClickSkipButton) {
							break;
						}
						
						showItemBoxManager.itemName.text = coinReward.name;
						// Each kind uses its own localized quantity template, with {unit} replaced
						// by the reward's number.
						showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_oz).Replace("{unit}", coinReward.number.ToString());
						showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(coinReward);
						yield return StartCoroutine(ShowReward(spriteProvider, finished));
						
						coinRewards.Remove(i.ToString() + "_" + j.ToString());
					}
					
					if (chipRewards.ContainsKey(i.ToString() + "_" + j.ToString())) {
						ChipReward chipReward = chipRewards[i.ToString() + "_" + j.ToString()];
						
						if (didClickSkipButton) {
							break;
						}
						
						showItemBoxManager.itemName.text = chipReward.name;
						showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_chip).Replace("{unit}", chipReward.number.ToString());
						showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(chipReward);
						yield return StartCoroutine(ShowReward(spriteProvider, finished));
						
						chipRewards.Remove(i.ToString() + "_" + j.ToString());
					}
					
					if (diamondRewards.ContainsKey(i.ToString() + "_" + j.ToString())) {
						DiamondReward diamondReward = diamondRewards[i.ToString() + "_" + j.ToString()];
						
						if (didClickSkipButton) {
							break;
						}
						
						showItemBoxManager.itemName.text = diamondReward.name;
						showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_ms).Replace("{unit}", diamondReward.number.ToString());
						showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(diamondReward);
						yield return StartCoroutine(ShowReward(spriteProvider, finished));
						
						diamondRewards.Remove(i.ToString() + "_" + j.ToString());
					}
				}
				
				// Runs even when rewards are hidden or there is no text box.
				if (afterMessageCallback != null) {
					while(!afterMessageCallback(j)) {
						yield return null;
					}
				}
				
				if (didClickSkipButton) {
					break;
				}
			}
		}
		
		// Speakers move out and any active box fades out. All of these callbacks set the same
		// flag, so the wait ends as soon as the first one reports closed.
		if (isShowTextBox) {
			finished = false;
			
			if (leftSpeaker != null) {
				if (isCenter == true) {
					leftSpeakerManager.MoveOutLeftCenter();
					leftSpeakerManager.onCloseFinished = () => {
						finished = true;
					};
				} else {
					leftSpeakerManager.MoveOutLeftSide();
					leftSpeakerManager.onCloseFinished = () => {
						finished = true;
					};
				}
			}
			
			if (rightSpeaker != null) {
				if (isCenter == true) {
					rightSpeakerManager.MoveOutRightCenter();
					rightSpeakerManager.onCloseFinished = () => {
						finished = true;
					};
				} else {
					rightSpeakerManager.MoveOutRightSide();
					rightSpeakerManager.onCloseFinished = () => {
						finished = true;
					};
				}
			}
			
			if (textBox.activeSelf) {
				textBoxManager.FadeOut();
				textBoxManager.OnCloseFinished = () => {
					finished = true;
				};
			}
			
			if (textBoxCenter.activeSelf) {
				textBoxCenterManager.FadeOut();
				textBoxCenterManager.OnCloseFinished = () => {
					finished = true;
				};
			}
			
			if (showItemBox.activeSelf) {
				showItemBoxManager.FadeOut(true);
				showItemBoxManager.OnCloseFinished = () => {
					finished = true;
				};
			}
			
			while (!finished) {
				yield return null;
			}
		}
		
		// Runs only after a skip while rewards are shown. The backdrop fades in once, and each
		// reward passes backdropFade false so it stays up between rewards. Each reward is
		// dismissed by any click.
		if (didClickSkipButton && isShowReward) {
			showItemBoxManager.BackDropFadeIn();
			
			foreach (List<BatonReward> rewards in batonRewards.Values) {
				foreach (BatonReward reward in rewards) {
					showItemBoxManager.itemName.text = reward.name;
					showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", reward.number.ToString());
					showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(reward);
					yield return StartCoroutine(ShowReward(spriteProvider, finished, false));
				}
			}
			
			foreach (List<BatonBoxReward> rewards in batonBoxRewards.Values) {
				foreach (BatonBoxReward reward in rewards) {
					showItemBoxManager.itemName.text = reward.name;
					showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", reward.number.ToString());
					showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(reward);
					yield return StartCoroutine(ShowReward(spriteProvider, finished, false));
				}
			}

			foreach (List<CharacterReward> rewards in characterRewards.Values) {
				foreach (CharacterReward reward in rewards) {
					showItemBoxManager.itemName.text = reward.name;
					showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", reward.number.ToString());
					showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(reward);
					yield return StartCoroutine(ShowReward(spriteProvider, finished, false));
				}
			}
			
			foreach (List<ItemReward> rewards in itemRewards.Values) {
				foreach (ItemReward reward in rewards) {
					showItemBoxManager.itemName.text = reward.name;
					showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", reward.number.ToString());
					showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(reward);
					yield return StartCoroutine(ShowReward(spriteProvider, finished, false));
				}
			}
			
			foreach (List<PhantomKeyReward> rewards in phantomKeyRewards.Values) {
				foreach (PhantomKeyReward reward in rewards) {
					showItemBoxManager.itemName.text = reward.name;
					showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", reward.number.ToString());
					showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(reward);
					yield return StartCoroutine(ShowReward(spriteProvider, finished, false));
				}
			}
			
			foreach (CoinReward coinReward in coinRewards.Values) {
				showItemBoxManager.itemName.text = coinReward.name;
				showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_oz).Replace("{unit}", coinReward.number.ToString());
				showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(coinReward);
				yield return StartCoroutine(ShowReward(spriteProvider, finished, false));
			}
			
			foreach (ChipReward chipReward in chipRewards.Values) {
				showItemBoxManager.itemName.text = chipReward.name;
				showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_chip).Replace("{unit}", chipReward.number.ToString());
				showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(chipReward);
				yield return StartCoroutine(ShowReward(spriteProvider, finished, false));
			}
			
			foreach (DiamondReward diamondReward in diamondRewards.Values) {
				showItemBoxManager.itemName.text = diamondReward.name;
				showItemBoxManager.itemQuantity.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_ms).Replace("{unit}", diamondReward.number.ToString());
				showItemBoxManager.itemSprite.sprite2D = spriteProvider.GetSprite(diamondReward);
				yield return StartCoroutine(ShowReward(spriteProvider, finished, false));
			}
			
			showItemBoxManager.BackDropFadeOut();
		}
		
		// onFinished runs while the panel still exists. Unity defers Destroy to the end of the
		// frame, so the steps after it still run.
		if (onFinished != null) {
			onFinished();
		}
		
		if (Settings.InstanceExists) {
			Settings.Instance.pauseAllowed = true;
		}
		
		if (!DataInitializer.InstanceExists && enemyGraphic != null) {
			enemyGraphic.Sprite = null;
		}

		Destroy(gameObject);
		Resources.UnloadUnusedAssets ();

		if (storyEditorMenu != null) {
			storyEditorMenu.SetActive(true);
		}
	}
	
	/// <summary>
	/// Fades the item box in, waits for a dismissing click, then fades it out and waits again.
	/// finished is a copy of the caller's flag, so the lambdas set only this copy; when it is
	/// passed in as true, the first wait ends immediately. After a skip any click dismisses;
	/// otherwise IsTouched filters clicks, and pressing skip also ends the wait.
	/// </summary>
	private IEnumerator ShowReward(SpriteProvider<IReward> spriteProvider, bool finished, bool backdropFade = true) {
		showItemBoxManager.FadeIn(backdropFade);
		showItemBoxManager.OnStartFinished = () => {
			finished = true;
		};
		
		while (!finished) {
			yield return null;
		}
		
		if (didClickSkipButton) {
			while(!isTouchedWithOutCondition()) {
				yield return null;
			}
		}
		else {
			while(!IsTouched()) {
				if (didClickSkipButton) {
					break;
				}
				yield return null;
			}
		}
		
		finished = false;
		showItemBoxManager.FadeOut(backdropFade);
		showItemBoxManager.OnCloseFinished = () => {
			finished = true;
		};
		
		while (!finished) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Ignored while the story is controllable; once set, the flag stays set for the rest of the
	/// story.
	/// </summary>
	public void OnClickSkipButton() {
		if (!isControllable) {
			didClickSkipButton = true;
		}
	}
	
	/// <summary>
	/// Builds "story/" + speaker + "_" + emotion, inserting the player's sex for Player and
	/// Player_Head. For Graven with an emotion E this gives "story/Graven_E".
	/// </summary>
	private string GetResourcePath(string speaker, string emotion) {
		if (speaker == Speaker.Player.ToString() || speaker == Speaker.Player_Head.ToString()) {
			return "story/" + speaker + "_" + Player.Instance.PlayerSex + "_" + emotion;
		}
		
		return "story/" + speaker + "_" + emotion;
	}
	
	/// <summary>
	/// Instantiate appends "(Clone)" to the prefab's name, which the speaker checks in
	/// PlayStageStory rely on.
	/// </summary>
	private GameObject LoadSpeaker(Speaker speaker, Emotion emotion) {
		return Instantiate(Resources.Load(GetResourcePath(speaker.ToString(), emotion.ToString()))) as GameObject;
	}
	
	/// <summary>
	/// Types the message into textMessage using real time, so game pause and time scale do not slow
	/// it; a click while typing shows the whole message at once. Afterwards it waits for a filtered
	/// click unless skipping or controllable, plays Text_End, and then holds for as long as
	/// IsControllable is true.
	/// </summary>
	private IEnumerator ShowMessage(UILabel textMessage, string message) {
		message = message.Replace(USERNAME_PARAM, Player.Instance.Username);
		int charCount = 0;
		float t = 0;
		int lastCharCount = 0;
		float start = Time.realtimeSinceStartup;
		bool colorCode = false;
		bool firstTimeStop = true;

		// Plays while characters appear; it is stopped once the message is complete.
		audio.Play ();
		
		while (charCount != message.Length) {
			t = (Time.realtimeSinceStartup - start) * messageSpeed;
			if (isTouchedWithOutCondition()) {
				charCount = message.Length;
			}
			else {
				// E.g. with messageSpeed 20, after 0.37 s t is 7.4, so 7 characters show.
				charCount = Mathf.FloorToInt(t);
			}
			
			if (charCount != lastCharCount) {
				// firstTimeStop makes this branch run only once, even though charCount keeps
				// equalling the full length.
				if (charCount >= message.Length) {
					if(firstTimeStop == true)
					{
						//message End
						firstTimeStop = false;
						audio.Stop ();
						audio.PlayOneShot(Text_End);
						textMessage.text = message;
					}
				}
				else {
					// charCount is at least 1 here because it differs from lastCharCount, which
					// starts at 0. A '[' as the newest character freezes the label until a ']'
					// arrives, so bracketed markup is never shown half-typed: while the text is
					// "ab[ff" the label keeps showing "ab".
					if (message.Substring(charCount - 1, 1) == "[") {
						colorCode = true;
					}
					if (message.Substring(charCount - 1, 1) == "]") {
						colorCode = false;
					}
					
					if (colorCode == false) {
						textMessage.text = message.Substring(0, charCount);
					}
				}
				
				lastCharCount = charCount;
			}
			
			yield return null;
		}
		// The click that completed the text came on a frame already yielded past, so this waits
		// for a new click; clicks on SkipButton or Setting do not count.
		while (!IsTouched()) {
			if (didClickSkipButton || isControllable) {
				break;
			}
			
			yield return null;
		}
		audio.PlayOneShot (Text_End);
		// Keeps the story on this message while IsControllable is true.
		while (isControllable) {
			yield return null;
		}

		yield return null;
	}
	
	/// <summary>
	/// Any left-button press this frame counts, unless TimeManager.Pause is set.
	/// </summary>
	private bool isTouchedWithOutCondition() {
		if (TimeManager.Pause == false) {
			return Input.GetMouseButtonDown(0);
		}
		return false;
	}
	
	/// <summary>
	/// Like isTouchedWithOutCondition, but a press whose ray, cast up to 1000 units, hits an object
	/// named SkipButton or Setting is ignored. A press that hits nothing still counts.
	/// </summary>
	private bool IsTouched() {
		if (TimeManager.Pause == false) {
			if (Input.GetMouseButtonDown(0)) {
				Ray ray = cachedCamera.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit = new RaycastHit();
				
				if (Physics.Raycast(ray, out hit, 1000f)) {
					string name = hit.collider.gameObject.name;
					
					if (name == "SkipButton") {
						return false;
					}

					if (name == "Setting") {
						return false;
					}
					
					return true;
				}

				return true;
			}
			
			return false;
		}
		
		return false;
	}
}
