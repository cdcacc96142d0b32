/*
 * Edits story conversations in a Unity menu. It moves them between the on-screen editor
 * (BigScrollView, then SmallScrollView, then TextBoxInput, then AddItemBar) and StoryConversation
 * lists, and loads or saves them through StoryEditorService, JSON text files, or CSV files. Start
 * launches a coroutine that waits for StoryEditorService to initialise, then fills the stage
 * dictionaries and name lists that every later selection reads. The popups choose which service
 * call runs: event Normal or Side, stage, In or After, story event and enemy. Each action opens a
 * confirm panel whose Yes handler does the work and destroys the panel. File panels share the
 * confirmFileManager field, so each Yes handler reads the panel that was opened most recently.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using Ideafixxxer.CsvParser;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;

public class StoryEditorMenu : BaseMonoBehaviour{

	/// <summary>
	/// Empty until Start runs. File handlers append a bare file name to it, and call Replace on the
	/// full paths from Directory.GetFiles to remove it again, leaving just the name for the popup.
	/// </summary>
	private string SAVE_DIR = string.Empty;  

	/// <summary>
	/// Folder used for CSV import and export, set in Start; export writes here under the name typed
	/// in the panel's input box.
	/// </summary>
	private string CSV_DIR_TO_IMPORT = string.Empty;  

	public GameObject ParentPanel;

	public GameObject BigPanelPrefab;

	public GameObject confirmPanelPrefab;

	public GameObject confirmToFilePanelPrefab;

	public GameObject battleOrEnemyObj;

	public GameObject enemySelectionObj;

	public UIPopupList stageSelectionPopUpList;

	public UIPopupList enemySelectionPopUpList;

	public UIPopupList storyEventPopUpList;

	public UIPopupList eventSelectionPopUpList; 

	public UIPopupList inOrAfterSelectionPopUpList;

	public UILabel stageSelectionLabel;

	public UILabel eventSelectionLabel;

	public UIScrollView scrollView;

	public UILabel currentFileOpen;

	/// <summary>
	/// Created the first time Enter or Edit File is confirmed and reused afterwards.
	/// CreateStoryConversationList and the test button use bigScrollView, so they need one of those
	/// flows to have run first.
	/// </summary>
	private GameObject bigPanelObj = null;

	private GameObject bigScrollViewObj = null;

	private BigScrollView bigScrollView;

	/// <summary>
	/// Keyed by stage Name, which is the text shown in the stage popup, so a popup value looks up
	/// its Stage directly; Dictionary.Add throws if two stages share a name.
	/// </summary>
	private Dictionary<string,Stage> normalStages;

	private Dictionary<string,SideStoryStage> sideStages;

	/// <summary>
	/// Maps each enemy popup label, written as "name - n", to its 1-based position n in the
	/// selected stage's PhantomKeys; cleared and rebuilt by onSelectionStage.
	/// </summary>
	private Dictionary<string,int> phantomKeyOrders;

	private List<string> phantomKeyNames;

	/// <summary>
	/// Enemy ids of the selected stage in stage order; a popup label's order minus one indexes this
	/// list.
	/// </summary>
	private List<int> phantomKeyIds;

	private List<string> normalStageNames;

	private List<string> sideStageNames;

	/// <summary>
	/// Overwritten each time a file panel opens; the Yes handlers read the selected file, language
	/// and typed name from it.
	/// </summary>
	private ConfirmToFileManager confirmFileManager;

	/// <summary>
	/// Creates the collections so they exist before the coroutine started in Start adds to them.
	/// </summary>
	private void Awake()
	{
		phantomKeyNames = new List<string>();
		phantomKeyIds = new List<int>();
		phantomKeyOrders = new Dictionary<string, int> ();
		normalStages = new Dictionary<string, Stage> ();
		sideStages = new Dictionary<string, SideStoryStage> ();
		normalStageNames = new List<string> ();
		sideStageNames = new List<string> ();
	}

	private void Start(){
		// Application.dataPath is the project's Assets folder when running in the editor, so both
		// folders sit under the project.
		SAVE_DIR = Application.dataPath+"/Resources/Tutorial/Texts/";
		CSV_DIR_TO_IMPORT = Application.dataPath+"/Editor/TutorialStoryCsv/";	
		StartCoroutine (LoadStages());
	}

	/// <summary>
	/// Checks StoryEditorService.IsInit once per frame; on the first frame it is true it copies
	/// both stage lists and breaks out, ending the coroutine. Only normal stage names go into the
	/// popup at first; side names wait for onSelectEvent. items[0] throws if the service has no
	/// normal stages.
	/// </summary>
	IEnumerator LoadStages()
	{
		while(true)
		{
			if(StoryEditorService.IsInit)
			{
				foreach (Stage data in StoryEditorService.Stages) {
					normalStageNames.Add (data.Name);
					normalStages.Add(data.Name,data);
				}
				
				stageSelectionPopUpList.items = new List<string> (normalStageNames);
				stageSelectionPopUpList.value = stageSelectionPopUpList.items[0];
				
				foreach (SideStoryStage data in StoryEditorService.SideStoryStages) {
					sideStageNames.Add (data.Name);
					sideStages.Add(data.Name,data);
				}
				
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Rebuilds the editor from conversations, including reward rows. Index i takes the view that
	/// onCreateSmallScrollView just added, which matches only if the big view started empty; both
	/// callers clear it or create a fresh panel first. The same holds for TextBoxes[idx] in each
	/// new small view.
	/// </summary>
	void CreateLoadFromAfterStage(List<StoryConversation> conversations)
	{
		for (int i = 0; i < conversations.Count; i++) {
			bigScrollView.onCreateSmallScrollView();
			SmallScrollView smallScrollView = bigScrollView.SmallScrollViews[i].transform.FindChild("SmallScrollView").gameObject.GetComponent<SmallScrollView>();
			smallScrollView.characterSPUL.value = conversations[i].Speaker.ToString();
			smallScrollView.emotionSPUL.value = conversations[i].Emotion.ToString();
			smallScrollView.sideSPUL.value = conversations[i].Side;
			smallScrollView.LanuageLocalizations = conversations[i].Localizations;

			for(int idx = 0; idx < conversations[i].Messages.Count; idx++)
			{
				RewardMessage reward = conversations[i].Messages[idx];
				smallScrollView.onCreateTextBox();
				TextBoxInput textBox = smallScrollView.TextBoxes[idx].GetComponent<TextBoxInput>();
				textBox.textBoxInput.value = reward.message;
				// Index of the next reward row in this text box, shared across every reward type.
				// Example: two baton box rewards and a coin fill rows 0 and 1 as BATON_BOX and row
				// 2 as COIN. Types are always added in this order: baton box, baton, character,
				// item, phantom key, coin, chip, diamond.
				int addItemBarCount = 0;

				if(reward.batonBoxRewards != null)
				{
					for (int j = 0; j < reward.batonBoxRewards.Count; j++) {
						textBox.onClickAddItemBarButton();
						AddItemBar addItemBar = textBox.AddItemBars[addItemBarCount].GetComponent<AddItemBar>();
						addItemBar.rewardTypeSelection.value = "BATON_BOX";
						addItemBar.rewardItemSelection.value = reward.batonBoxRewards[j].name;
						addItemBar.rewardQuantityInput.text = reward.batonBoxRewards[j].number.ToString();
						addItemBarCount++;
					}
				}

				if(reward.batonRewards != null)
				{
					for (int j = 0; j < reward.batonRewards.Count; j++) {
						textBox.onClickAddItemBarButton();
						AddItemBar addItemBar = textBox.AddItemBars[addItemBarCount].GetComponent<AddItemBar>();
						addItemBar.rewardTypeSelection.value = "BATON";
						addItemBar.rewardItemSelection.value = reward.batonRewards[j].name;
						addItemBar.rewardQuantityInput.text = reward.batonRewards[j].number.ToString();
						addItemBarCount++;
					}
				}
				
				if(reward.characterRewards != null)
				{
					for (int j = 0; j < reward.characterRewards.Count; j++) {
						textBox.onClickAddItemBarButton();
						AddItemBar addItemBar = textBox.AddItemBars[addItemBarCount].GetComponent<AddItemBar>();
						addItemBar.rewardTypeSelection.value = "CHARACTER";
						addItemBar.rewardItemSelection.value = reward.characterRewards[j].name;
						addItemBar.rewardQuantityInput.text = reward.characterRewards[j].number.ToString();
						addItemBarCount++;
					}
				}
				
				if(reward.itemRewards != null)
				{
					for (int j = 0; j < reward.itemRewards.Count; j++) {
						textBox.onClickAddItemBarButton();
						AddItemBar addItemBar = textBox.AddItemBars[addItemBarCount].GetComponent<AddItemBar>();
						addItemBar.rewardTypeSelection.value = "ITEM";
						addItemBar.rewardItemSelection.value = reward.itemRewards[j].name;
						addItemBar.rewardQuantityInput.text = reward.itemRewards[j].number.ToString();
						addItemBarCount++;
					}
				}
				
				if(reward.phantomKeyRewards != null)
				{
					for (int j = 0; j < reward.phantomKeyRewards.Count; j++) {
						textBox.onClickAddItemBarButton();
						AddItemBar addItemBar = textBox.AddItemBars[addItemBarCount].GetComponent<AddItemBar>();
						addItemBar.rewardTypeSelection.value = "PHANTOM_KEY";
						addItemBar.rewardItemSelection.value = reward.phantomKeyRewards[j].name;
						addItemBar.rewardQuantityInput.text = reward.phantomKeyRewards[j].number.ToString();
						addItemBarCount++;
					}
				}
				
				// Coin, chip and diamond are single rewards rather than lists, so each adds at
				// most one row.
				if(reward.coinReward != null)
				{
					textBox.onClickAddItemBarButton();
					AddItemBar addItemBar = textBox.AddItemBars[addItemBarCount].GetComponent<AddItemBar>();
					addItemBar.rewardTypeSelection.value = "COIN";
					addItemBar.rewardItemSelection.value = reward.coinReward.name;
					addItemBar.rewardQuantityInput.text = reward.coinReward.number.ToString();
					addItemBarCount++;
				}

				if(reward.chipReward != null)
				{
					textBox.onClickAddItemBarButton();
					AddItemBar addItemBar = textBox.AddItemBars[addItemBarCount].GetComponent<AddItemBar>();
					addItemBar.rewardTypeSelection.value = "CHIP";
					addItemBar.rewardItemSelection.value = reward.chipReward.name;
					addItemBar.rewardQuantityInput.text = reward.chipReward.number.ToString();
					addItemBarCount++;
				}
				
				// Diamond is the last type added, so the counter is not advanced after it.
				if(reward.diamondReward != null)
				{
					textBox.onClickAddItemBarButton();
					AddItemBar addItemBar = textBox.AddItemBars[addItemBarCount].GetComponent<AddItemBar>();
					addItemBar.rewardTypeSelection.value = "DIAMOND";
					addItemBar.rewardItemSelection.value = reward.diamondReward.name;
					addItemBar.rewardQuantityInput.text = reward.diamondReward.number.ToString();
				}
			}

			// Runs once, after every text box and row of this conversation exists, so the boxes
			// are laid out with their final sizes.
			smallScrollView.reAllTextBoxPosition();
		}
	}

	/// <summary>
	/// Rebuilds in-stage conversations with speaker, emotion, side, localizations and message text
	/// only; no reward rows are created and the text boxes are not repositioned.
	/// </summary>
	void CreateLoadFromInStage(List<StoryConversation> conversations)
	{
		for (int i = 0; i < conversations.Count; i++) {
			bigScrollView.onCreateSmallScrollView();
			SmallScrollView smallScrollView = bigScrollView.SmallScrollViews[i].transform.FindChild("SmallScrollView").gameObject.GetComponent<SmallScrollView>();
			smallScrollView.characterSPUL.value = conversations[i].Speaker.ToString();
			smallScrollView.emotionSPUL.value = conversations[i].Emotion.ToString();
			smallScrollView.sideSPUL.value = conversations[i].Side;
			smallScrollView.LanuageLocalizations = conversations[i].Localizations;
			for(int idx = 0; idx < conversations[i].Messages.Count; idx++)
			{
				RewardMessage reward = conversations[i].Messages[idx];
				smallScrollView.onCreateTextBox();
				TextBoxInput textBox = smallScrollView.TextBoxes[idx].GetComponent<TextBoxInput>();
				textBox.textBoxInput.value = reward.message;
			}
		}
	}

	/// <summary>
	/// Yes handler for Enter: gets an empty editor panel, resets its language to the first entry,
	/// then loads from the service using the four popups. In-stage loads parse the story event from
	/// its popup text with Enum.Parse, which throws if the text is not a StoryEvent member. They
	/// look up the enemy order, which throws KeyNotFoundException for a label not built by
	/// onSelectionStage. The error string in each callback is ignored.
	/// </summary>
	public void onClickEnterButtonYes(GameObject obj)
	{
		if (bigPanelObj == null) {
			bigPanelObj = Instantiate (BigPanelPrefab,BigPanelPrefab.transform.position,Quaternion.identity) as GameObject;
			bigPanelObj.transform.parent = ParentPanel.transform;
			bigPanelObj.transform.localScale = new Vector3(1,1,1);
			
			bigScrollViewObj = bigPanelObj.transform.FindChild ("BigScrollView").gameObject;
			bigScrollView = bigScrollViewObj.GetComponent<BigScrollView> ();
			bigScrollView.mainLanguagePopUpList.value = bigScrollView.mainLanguagePopUpList.items [0];
		} else {
			bigScrollView.DeleteAllSmallVIewWithoutConfirm();
			bigScrollView.mainLanguagePopUpList.value = bigScrollView.mainLanguagePopUpList.items [0];
		}

		// Loaded service data is not tied to a file, so the label is reset here;
		// onClickEditFileButtonYes sets it to the file name instead.
		currentFileOpen.text = "No File Open";

		if (eventSelectionPopUpList.value == "Normal") {
			if (inOrAfterSelectionPopUpList.value == "In") {
				StoryEditorService.LoadInStageConversations(normalStages[stageSelectionPopUpList.value],(StoryEvent)Enum.Parse(typeof(StoryEvent),storyEventPopUpList.value),phantomKeyOrders[enemySelectionPopUpList.value],
				                                            (string error,List<StoryConversation> conversations) => {
					CreateLoadFromInStage(conversations);
				});
			}
			else if(inOrAfterSelectionPopUpList.value == "After")
			{
				StoryEditorService.LoadAfterStageConversations(normalStages[stageSelectionPopUpList.value],
				                                               (string error,List<StoryConversation> conversations) => {
					CreateLoadFromAfterStage(conversations);
				});
			}
		} 
		else if (eventSelectionPopUpList.value == "Side") {
			if (inOrAfterSelectionPopUpList.value == "In") {
				StoryEditorService.LoadSideStoryInStageConversations(sideStages[stageSelectionPopUpList.value],(StoryEvent)Enum.Parse(typeof(StoryEvent),storyEventPopUpList.value),phantomKeyOrders[enemySelectionPopUpList.value],
				                                            (string error,List<StoryConversation> conversations) => {
					CreateLoadFromInStage(conversations);
				});
			}
			else if(inOrAfterSelectionPopUpList.value == "After")
			{
				StoryEditorService.LoadSideStoryAfterStageConversations(sideStages[stageSelectionPopUpList.value],
				                                               (string error,List<StoryConversation> conversations) => {
					CreateLoadFromAfterStage(conversations);
				});
			}
		}
		
		// The clicked button is a direct child of the confirm panel, so its parent is the panel.
		// The panel is destroyed whether or not the load succeeded.
		Destroy (obj.transform.parent.gameObject);
	}
	
	public void onClickEnterButtonNo(GameObject obj)
	{
		Destroy (obj.transform.parent.gameObject);
	}

	/// <summary>
	/// Builds the confirm panel for loading from the server. The prefab's position is used as the
	/// local position under ParentPanel. The Yes and No buttons are found by child name and receive
	/// their own GameObject in the handlers.
	/// </summary>
	public void onClickEnterButton()
	{
		GameObject confirmPanel = Instantiate (confirmPanelPrefab,new Vector3(0f,0f,0f),Quaternion.identity) as GameObject;
		confirmPanel.transform.parent = ParentPanel.transform;
		confirmPanel.transform.localPosition = confirmPanelPrefab.transform.position;
		confirmPanel.transform.localScale = new Vector3(1,1,1);

		UILabel label = confirmPanel.transform.FindChild ("ConfirmLabel").gameObject.GetComponent<UILabel> ();
		label.text = "Ok Button Clicked To Load New Data From Server, You Sure?";

		GameObject yesObj = confirmPanel.transform.FindChild ("YesButton").gameObject;
		UIEventListener.Get (yesObj).onClick += onClickEnterButtonYes;

		GameObject noObj = confirmPanel.transform.FindChild ("NoButton").gameObject;
		UIEventListener.Get (noObj).onClick += onClickEnterButtonNo;
	}

	/// <summary>
	/// Reads the editor back into conversations, one per small view in display order. The message
	/// object for text box j is the j-th entry of the "Thai" localization list, cast to
	/// RewardMessage. The text box supplies only its reward rows. This throws if "Thai" is missing
	/// or has fewer entries than there are text boxes.
	/// </summary>
	List<StoryConversation> CreateStoryConversationList()
	{
		List<StoryConversation> storyConversations = new List<StoryConversation> ();
		for (int i = 0; i < bigScrollView.SmallScrollViews.Count; i++) {
			StoryConversation conversation = new StoryConversation();
			conversation.Messages = new List<RewardMessage>();
			SmallScrollView smallScrollView = bigScrollView.SmallScrollViews[i].transform.FindChild("SmallScrollView").gameObject.GetComponent<SmallScrollView>();
			conversation.Speaker = (Speaker)Enum.Parse(typeof(Speaker),smallScrollView.characterSPUL.value);
			conversation.Emotion = (Emotion)Enum.Parse(typeof(Emotion),smallScrollView.emotionSPUL.value);
			conversation.Side = smallScrollView.sideSPUL.value;
			conversation.Localizations = smallScrollView.LanuageLocalizations;
			for(int j = 0; j < smallScrollView.TextBoxes.Count; j++)
			{
				TextBoxInput textBox = smallScrollView.TextBoxes[j].GetComponent<TextBoxInput>();
				conversation.Messages.Add((RewardMessage)smallScrollView.LanuageLocalizations["Thai"][j]);
				// Reward lists are replaced with empty ones, so the rows on screen are the only
				// list rewards saved. Coin, chip and diamond are not reset, so without a row of
				// that type the value already on the message stays.
				conversation.Messages[j].batonBoxRewards = new List<BatonBoxReward>();
				conversation.Messages[j].characterRewards = new List<CharacterReward>();
				conversation.Messages[j].itemRewards = new List<ItemReward>();
				conversation.Messages[j].phantomKeyRewards = new List<PhantomKeyReward>();
				conversation.Messages[j].batonRewards = new List<BatonReward>();
				// A row of an unknown type is skipped. int.Parse throws on an empty or non-numeric
				// quantity. Example: rows BATON with 3 and COIN with 100 give one batonRewards
				// entry of 3 and coinReward 100. A second COIN row would overwrite the first.
				for(int k = 0; k < textBox.AddItemBars.Count; k++)
				{
					AddItemBar addItemBar = textBox.AddItemBars[k].GetComponent<AddItemBar>();
					
					if(addItemBar.rewardTypeSelection.value == "BATON_BOX")
					{
						BatonBoxDetails batonBox = addItemBar.getBatonBoxDetail(addItemBar.rewardItemSelection.value);
						BatonBoxReward batonBoxReward = new BatonBoxReward(batonBox,int.Parse(addItemBar.rewardQuantityInput.text));
						conversation.Messages[j].batonBoxRewards.Add(batonBoxReward);
					}
					else if(addItemBar.rewardTypeSelection.value == "CHARACTER")
					{
						CharacterDetails character = addItemBar.getCharacterDetail(addItemBar.rewardItemSelection.value);
						CharacterReward characterReward = new CharacterReward(character,int.Parse(addItemBar.rewardQuantityInput.text));
						conversation.Messages[j].characterRewards.Add(characterReward);
					}
					else if(addItemBar.rewardTypeSelection.value == "ITEM")
					{
						ItemDetails item = addItemBar.getItemDetail(addItemBar.rewardItemSelection.value);
						ItemReward itemReward = new ItemReward(item,int.Parse(addItemBar.rewardQuantityInput.text));
						conversation.Messages[j].itemRewards.Add(itemReward);
					}
					else if(addItemBar.rewardTypeSelection.value == "PHANTOM_KEY")
					{
						EnemyDetails enemy = addItemBar.getEnemyDetail(addItemBar.rewardItemSelection.value);
						PhantomKeyReward phantomKeyReward = new PhantomKeyReward(enemy,int.Parse(addItemBar.rewardQuantityInput.text));
						conversation.Messages[j].phantomKeyRewards.Add(phantomKeyReward);
					}	
					else if(addItemBar.rewardTypeSelection.value == "BATON")
					{
						FixedBatonBox baton = addItemBar.getBatonDetail(addItemBar.rewardItemSelection.value);
						BatonReward batonReward = new BatonReward(baton,int.Parse(addItemBar.rewardQuantityInput.text));
						conversation.Messages[j].batonRewards.Add(batonReward);
					}
					else if(addItemBar.rewardTypeSelection.value == "COIN")
					{
						CoinReward coinReward = new CoinReward(null,int.Parse(addItemBar.rewardQuantityInput.text));
						conversation.Messages[j].coinReward = coinReward;
					}	
					else if(addItemBar.rewardTypeSelection.value == "CHIP")
					{
						ChipReward chipReward = new ChipReward(null,int.Parse(addItemBar.rewardQuantityInput.text));
						conversation.Messages[j].chipReward = chipReward;
					}
					else if(addItemBar.rewardTypeSelection.value == "DIAMOND")
					{
						DiamondReward diamondReward = new DiamondReward(null,int.Parse(addItemBar.rewardQuantityInput.text));
						conversation.Messages[j].diamondReward = diamondReward;
					}
				}
			}
			storyConversations.Add(conversation);
		}
		return storyConversations;
	}

	/// <summary>
	/// Previews the editor contents: hides this menu's parent object, localizes each conversation
	/// to the main language, and shows StoryPanelNew under the object tagged Top_UIRoot. Outside
	/// BEFORE_ENEMY, the enemy comes from the selected label's order. Example: "name - 2" gives
	/// order 2, which reads phantomKeyIds[1]. The panel opens only once the enemy sprite has
	/// loaded.
	/// </summary>
	public void onClickTestButton()
	{
		gameObject.transform.parent.gameObject.SetActive (false);
		List<StoryConversation> storyConversations = CreateStoryConversationList ();
		foreach(StoryConversation c in storyConversations)
		{
			c.LocalizaMessagesNoClearMemory(bigScrollView.mainLanguagePopUpList.value);
		}
		
		Sprite enemySprite = null;
		string enemyName = string.Empty;
		if (storyEventPopUpList.value != "BEFORE_ENEMY") {
			EnemyDetails enemy = EnemyDetailsRepositoryFactory.Get()
				.FindById(this.phantomKeyIds[this.phantomKeyOrders[enemySelectionPopUpList.value] - 1]);
			enemyName = enemy.name;
			DefaultImageLoader.Instance.LoadPhantomKeyMedium(enemy,(Sprite sprite) => {
				enemySprite = sprite;
				StoryPanelNew.Show(GameObject.FindWithTag("Top_UIRoot"),storyConversations,gameObject.transform.parent.gameObject,enemySprite,enemyName,false,false,1,false,true);
			});
		} else {
			StoryPanelNew.Show(GameObject.FindWithTag("Top_UIRoot"),storyConversations,gameObject.transform.parent.gameObject,null,string.Empty,false,false,1,false,true);
		}
	}

	/// <summary>
	/// Yes handler for Save: mirrors the dispatch in onClickEnterButtonYes but sends the
	/// conversations read from the editor. The returned status is only logged, and the panel is
	/// destroyed right away.
	/// </summary>
	public void onClickSaveButtonYes(GameObject obj)
	{
		List<StoryConversation> storyConversations = CreateStoryConversationList ();

		if (eventSelectionPopUpList.value == "Normal") {
			if (inOrAfterSelectionPopUpList.value == "In") {
				StoryEditorService.SaveInStageConversations(normalStages[stageSelectionPopUpList.value],(StoryEvent)Enum.Parse(typeof(StoryEvent),storyEventPopUpList.value),phantomKeyOrders[enemySelectionPopUpList.value],storyConversations,(string status) => {
						Debug.Log(status);
				});
			}
			else if(inOrAfterSelectionPopUpList.value == "After")
			{
				StoryEditorService.SaveAfterStageConversations(normalStages[stageSelectionPopUpList.value],storyConversations,(string status) => {
					Debug.Log(status);
				});
			}
		} 
		else if (eventSelectionPopUpList.value == "Side") {
			if (inOrAfterSelectionPopUpList.value == "In") {
				StoryEditorService.SaveSideStoryInStageConversations(sideStages[stageSelectionPopUpList.value],(StoryEvent)Enum.Parse(typeof(StoryEvent),storyEventPopUpList.value),phantomKeyOrders[enemySelectionPopUpList.value],storyConversations,(string status) => {
					Debug.Log(status);
				});
			}
			else if(inOrAfterSelectionPopUpList.value == "After")
			{
				StoryEditorService.SaveSideStoryAfterStageConversations(sideStages[stageSelectionPopUpList.value],storyConversations,(string status) => {
					Debug.Log(status);
				});
			}
		}

		Destroy (obj.transform.parent.gameObject);
	}

	public void onClickSaveButtonNo(GameObject obj)
	{
		Destroy (obj.transform.parent.gameObject);
	}

	/// <summary>
	/// Builds the confirm panel for saving to the server, wiring the save handlers.
	/// </summary>
	public void onClickSaveButton()
	{
		GameObject confirmPanel = Instantiate (confirmPanelPrefab,new Vector3(0f,0f,0f),Quaternion.identity) as GameObject;
		confirmPanel.transform.parent = ParentPanel.transform;
		confirmPanel.transform.localPosition = confirmPanelPrefab.transform.position;
		confirmPanel.transform.localScale = new Vector3(1,1,1);
		
		UILabel label = confirmPanel.transform.FindChild ("ConfirmLabel").gameObject.GetComponent<UILabel> ();
		label.text = "Save Button Clicked To Save New Data To Server, You Sure?";
		
		GameObject yesObj = confirmPanel.transform.FindChild ("YesButton").gameObject;
		UIEventListener.Get (yesObj).onClick += onClickSaveButtonYes;
		
		GameObject noObj = confirmPanel.transform.FindChild ("NoButton").gameObject;
		UIEventListener.Get (noObj).onClick += onClickSaveButtonNo;
	}

	/// <summary>
	/// Opens the file panel for saving to an existing text file. The input box is hidden because
	/// only files already in SAVE_DIR can be chosen. "None" and the file names are appended to
	/// whatever items the prefab's popup already holds.
	/// </summary>
	public void onClickSaveToFileButton()
	{
		GameObject confirmPanel = Instantiate (confirmToFilePanelPrefab,new Vector3(0f,0f,0f),Quaternion.identity) as GameObject;
		confirmPanel.transform.parent = ParentPanel.transform;
		confirmPanel.transform.localPosition = confirmToFilePanelPrefab.transform.position;
		confirmPanel.transform.localScale = new Vector3(1,1,1);

		confirmFileManager = confirmPanel.GetComponent<ConfirmToFileManager> ();

		UIEventListener.Get (confirmFileManager.yesButtonObj).onClick += onClickSaveToFileButtonYes;
		UIEventListener.Get (confirmFileManager.noButtonObj).onClick += onClickSaveToFileButtonNo;
		confirmFileManager.inputBoxObj.SetActive (false);

		// add text files
		string[] allFilesPaths = Directory.GetFiles(SAVE_DIR, "*.txt");
		confirmFileManager.popUpList.items.Add ("None");

		foreach(string filePath in allFilesPaths)
		{
			confirmFileManager.popUpList.items.Add(filePath.Replace(SAVE_DIR,string.Empty));
		}

	}

	/// <summary>
	/// Serializes the editor contents to JSON and overwrites the chosen file. The conversations are
	/// built before the "None" check, so an editor error still throws when no file is chosen. With
	/// "None" the panel stays open.
	/// </summary>
	public void onClickSaveToFileButtonYes(GameObject obj)
	{
		List<StoryConversation> storyConversations = CreateStoryConversationList ();
		
		// Save to file
		
		string json = StoryConversation.ToJSON(storyConversations);
		if (confirmFileManager.popUpList.value != "None") {
			string filePath = SAVE_DIR + confirmFileManager.popUpList.value;		
			File.WriteAllText (filePath, json);
			// The buttons sit three levels below the file panel root, so their third ancestor is
			// removed; every file-panel handler uses the same depth.
			Destroy (obj.transform.parent.parent.parent.gameObject);
		}
	}
	
	public void onClickSaveToFileButtonNo(GameObject obj)
	{
		Destroy (obj.transform.parent.parent.parent.gameObject);
	}

	/// <summary>
	/// Opens the file panel for loading a text file into the editor, with the same file list as
	/// onClickSaveToFileButton.
	/// </summary>
	public void onClickEditFileButton()
	{
		GameObject confirmPanel = Instantiate (confirmToFilePanelPrefab,new Vector3(0f,0f,0f),Quaternion.identity) as GameObject;
		confirmPanel.transform.parent = ParentPanel.transform;
		confirmPanel.transform.localPosition = confirmToFilePanelPrefab.transform.position;
		confirmPanel.transform.localScale = new Vector3(1,1,1);

		confirmFileManager = confirmPanel.GetComponent<ConfirmToFileManager> ();
		
		UIEventListener.Get (confirmFileManager.yesButtonObj).onClick += onClickEditFileButtonYes;
		UIEventListener.Get (confirmFileManager.noButtonObj).onClick += onClickEditFileButtonNo;
		confirmFileManager.inputBoxObj.SetActive (false);
		
		// add text files
		string[] allFilesPaths = Directory.GetFiles(SAVE_DIR, "*.txt");
		confirmFileManager.popUpList.items.Add ("None");
		
		foreach(string filePath in allFilesPaths)
		{
			confirmFileManager.popUpList.items.Add(filePath.Replace(SAVE_DIR,string.Empty));
		}
	}

	/// <summary>
	/// Clears or creates the editor before reading the file. If the selection, such as "None",
	/// names no existing file, or the file is empty, nothing is loaded and the panel stays open,
	/// but the editor has already been emptied. Files always load through CreateLoadFromAfterStage,
	/// so their reward rows are rebuilt.
	/// </summary>
	public void onClickEditFileButtonYes(GameObject obj)
	{
		if (bigPanelObj == null) {
			bigPanelObj = Instantiate (BigPanelPrefab,BigPanelPrefab.transform.position,Quaternion.identity) as GameObject;
			bigPanelObj.transform.parent = ParentPanel.transform;
			bigPanelObj.transform.localScale = new Vector3(1,1,1);
			
			bigScrollViewObj = bigPanelObj.transform.FindChild ("BigScrollView").gameObject;
			bigScrollView = bigScrollViewObj.GetComponent<BigScrollView> ();
			bigScrollView.mainLanguagePopUpList.value = bigScrollView.mainLanguagePopUpList.items [0];
		} else {
			bigScrollView.DeleteAllSmallVIewWithoutConfirm();
			bigScrollView.mainLanguagePopUpList.value = bigScrollView.mainLanguagePopUpList.items [0];
		}

		string tmpJsonString = string.Empty;
		if (File.Exists (SAVE_DIR + confirmFileManager.popUpList.value)) {
			tmpJsonString = File.ReadAllText (SAVE_DIR + confirmFileManager.popUpList.value);
			currentFileOpen.text = confirmFileManager.popUpList.value;
		}

		if (tmpJsonString != string.Empty) {
			List<StoryConversation> conversations = StoryConversation.FromJSONArray(tmpJsonString,StoryEditorService.FixedBatonBoxes);
			CreateLoadFromAfterStage(conversations);
			Destroy (obj.transform.parent.parent.parent.gameObject);
		}
	}

	public void onClickEditFileButtonNo(GameObject obj)
	{
		Destroy (obj.transform.parent.parent.parent.gameObject);
	}

	// import csv to result
	public void OnClickImportFileToText()
	{
		GameObject confirmPanel = Instantiate (confirmToFilePanelPrefab,new Vector3(0f,0f,0f),Quaternion.identity) as GameObject;
		confirmPanel.transform.parent = ParentPanel.transform;
		confirmPanel.transform.localPosition = confirmToFilePanelPrefab.transform.position;
		confirmPanel.transform.localScale = new Vector3(1,1,1);

		confirmFileManager = confirmPanel.GetComponent<ConfirmToFileManager>();
		
		UIEventListener.Get (confirmFileManager.yesButtonObj).onClick += OnClickImportFileToTextYes;
		UIEventListener.Get (confirmFileManager.noButtonObj).onClick += OnClickImportFileToTextNo;
		confirmFileManager.languageObj.SetActive (true);
		confirmFileManager.inputBoxObj.SetActive (false);

		string[] allCsvFilePaths = Directory.GetFiles(CSV_DIR_TO_IMPORT, "*.csv");
		confirmFileManager.popUpList.items.Add ("None");
		
		foreach(string filePath in allCsvFilePaths)
		{
			confirmFileManager.popUpList.items.Add(filePath.Replace(CSV_DIR_TO_IMPORT,string.Empty));
		}
	}

	/// <summary>
	/// Import expects rows in the export layout: column 0 names a text file in SAVE_DIR, and column
	/// 2 holds the translated message. Column 1 is read by nothing. A row with fewer than three
	/// fields whose first field matches a file name throws at csvs[i][2].
	/// </summary>
	public void OnClickImportFileToTextYes(GameObject obj)
	{
		if (confirmFileManager.popUpList.value != "None") {
			// parse csv to string
			CsvParser csvParser = new CsvParser ();
			TextReader txtreadr = File.OpenText(CSV_DIR_TO_IMPORT+confirmFileManager.popUpList.value);
			string[][] csvs = csvParser.Parse (txtreadr);
			
			Dictionary<string,List<string>> csvResultContents = new Dictionary<string, List<string>> ();
			List<string> fileNamesOfCsv = new List<string> ();
			// Collects distinct, non-empty file names in order of first appearance. Rows with no
			// fields, such as the blank lines export writes between files, are skipped.
			for (int i = 0; i < csvs.Length; i++) {
				if (csvs[i].Length > 0 && !fileNamesOfCsv.Contains (csvs [i] [0]) && !string.IsNullOrEmpty(csvs [i] [0])) {
					fileNamesOfCsv.Add (csvs [i] [0]);
				}
			}
			
			// Collects each file's column-2 texts in row order, ready to be consumed one per
			// message.
			foreach (string fileNameOfCsv in fileNamesOfCsv) {
				List<string> texts = new List<string>();
				for(int i = 0 ; i < csvs.Length; i++)
				{
					if(csvs[i].Length > 0 && csvs[i][0] == fileNameOfCsv)
					{
						texts.Add(csvs[i][2]);
					}
				}
				csvResultContents.Add(fileNameOfCsv,texts);
			}

			string languageToImport = confirmFileManager.languageList.value;
			foreach(string fileNameOfCsv in fileNamesOfCsv)
			{
				string tmpJsonString = File.ReadAllText (SAVE_DIR + fileNameOfCsv);
				List<StoryConversation> conversations = StoryConversation.FromJSONArray(tmpJsonString,StoryEditorService.FixedBatonBoxes);
				// conversationMessageOrder is not reset between conversations, so texts are used
				// in sequence across the whole file. Example: conversations with 2 and 3 messages
				// take texts 0–1 and 2–4. A file with more messages than rows throws
				// ArgumentOutOfRangeException.
				int conversationOrder = 0;
				int conversationMessageOrder = 0;
				foreach(StoryConversation conversation in conversations)
				{
					if(!conversation.Localizations.ContainsKey(languageToImport))
					{
						List<string> messages = new List<string>();
						conversation.Localizations.Add(languageToImport,messages);
					}
					// Clearing makes the import replace the language's previous text rather than
					// append to it.
					conversation.Localizations[languageToImport].Clear();
					conversationOrder++;
					for(int i = 0; i < conversation.Messages.Count; i++)
					{
						// A null message becomes an empty string before the file is serialized
						// again; only the chosen language's list receives the CSV text.
						if(conversation.Messages[i].message == null)
						{
							conversation.Messages[i].message = string.Empty;
						}

						conversation.Localizations[languageToImport].Add(csvResultContents[fileNameOfCsv][conversationMessageOrder]);
						conversationMessageOrder++;
					}
				
				}
				// The whole file, other languages included, is rewritten in place with the updated
				// localizations.
				string oriJsonString = StoryConversation.ToJSON(conversations);
				File.WriteAllText (SAVE_DIR + fileNameOfCsv, oriJsonString);
			}

			Destroy (obj.transform.parent.parent.parent.gameObject);
		}
	}

	public void OnClickImportFileToTextNo(GameObject obj)
	{
		Destroy (obj.transform.parent.parent.parent.gameObject);
	}

	// export result to csv
	public void OnClickExportFileToCSV()
	{
		GameObject confirmPanel = Instantiate (confirmToFilePanelPrefab,new Vector3(0f,0f,0f),Quaternion.identity) as GameObject;
		confirmPanel.transform.parent = ParentPanel.transform;
		confirmPanel.transform.localPosition = confirmToFilePanelPrefab.transform.position;
		confirmPanel.transform.localScale = new Vector3(1,1,1);
		
		confirmFileManager = confirmPanel.GetComponent<ConfirmToFileManager>();
		
		UIEventListener.Get (confirmFileManager.yesButtonObj).onClick += OnClickExportFileToCsvYes;
		UIEventListener.Get (confirmFileManager.noButtonObj).onClick += OnClickExportFileToCsvNo;
		confirmFileManager.languageObj.SetActive (true);
		
		// add text files
		string[] allFilesPaths = Directory.GetFiles(SAVE_DIR, "*.txt");
		confirmFileManager.popUpList.items.Add ("All");
		
		foreach(string filePath in allFilesPaths)
		{
			confirmFileManager.popUpList.items.Add(filePath.Replace(SAVE_DIR,string.Empty));
		}
	}

	/// <summary>
	/// Writes one row per message as file name, Speaker_Emotion, then text, after localizing each
	/// conversation to the chosen language. This is the layout that import reads back. Nothing
	/// happens and the panel stays open when no output name is typed or the chosen file does not
	/// exist. Encoding.UTF8 writes a byte-order mark at the start of the file.
	/// </summary>
	public void OnClickExportFileToCsvYes(GameObject obj)
	{
		if (confirmFileManager.popUpList.value == "All") {
			if (!string.IsNullOrEmpty(confirmFileManager.inputBox.value)) {
				string gatherAllCsvToString = string.Empty;
				string[] allFilesPaths = Directory.GetFiles (SAVE_DIR, "*.txt");
				List<string> allCsvFileNames = new List<string> ();
				for (int i = 0; i < allFilesPaths.Length; i++) {
					// The name is added before the existence check, so allCsvFileNames[i] always
					// lines up with allFilesPaths[i].
					allCsvFileNames.Add (allFilesPaths [i].Replace (SAVE_DIR, string.Empty));
					if (File.Exists (allFilesPaths [i])) {
						string asset = File.ReadAllText (allFilesPaths [i]);
						List<StoryConversation> conversations = StoryConversation.FromJSONArray (asset, StoryEditorService.FixedBatonBoxes);
						foreach (StoryConversation conversation in conversations) {
							conversation.LocalizeMessages (confirmFileManager.languageList.value);
							foreach (RewardMessage message in conversation.Messages) {
								message.message = ConvertToCsvFormat (message.message);
								gatherAllCsvToString += allCsvFileNames [i] + "," + conversation.Speaker.ToString () + "_" + conversation.Emotion.ToString () + "," + message.message + "\n";
							}
						}
						// Each file is followed by a blank line; import skips it as a row without
						// a usable name.
						gatherAllCsvToString += "\n";
					}
				}
				File.WriteAllText (CSV_DIR_TO_IMPORT + confirmFileManager.inputBox.value, gatherAllCsvToString, Encoding.UTF8);
				Destroy (obj.transform.parent.parent.parent.gameObject);
			}
		} else {
			if(File.Exists (SAVE_DIR + confirmFileManager.popUpList.value))
			{
				if (!string.IsNullOrEmpty(confirmFileManager.inputBox.value)) {
					string gatherCsvToString = string.Empty;
					string asset = File.ReadAllText (SAVE_DIR + confirmFileManager.popUpList.value);
					List<StoryConversation> conversations = StoryConversation.FromJSONArray (asset, StoryEditorService.FixedBatonBoxes);
					foreach (StoryConversation conversation in conversations) {
						conversation.LocalizeMessages (confirmFileManager.languageList.value);
						foreach (RewardMessage message in conversation.Messages) {
							message.message = ConvertToCsvFormat (message.message);
							gatherCsvToString += confirmFileManager.popUpList.value + "," + conversation.Speaker.ToString () + "_" + conversation.Emotion.ToString () + "," + message.message + "\n";
						}
					}
					File.WriteAllText (CSV_DIR_TO_IMPORT + confirmFileManager.inputBox.value, gatherCsvToString, Encoding.UTF8);
					Destroy (obj.transform.parent.parent.parent.gameObject);
				}
			}
		}
	}
	public void OnClickExportFileToCsvNo(GameObject obj)
	{
		Destroy (obj.transform.parent.parent.parent.gameObject);
	}

	/// <summary>
	/// Escapes a message as a single CSV field. Null becomes empty, each quote is doubled, and the
	/// field is wrapped in quotes if it contains a comma, an escaped quote, or a character matched
	/// by the regex class, which covers '\n', '\r' and also '|'. Example: say "hi", ok becomes "say
	/// ""hi"", ok". Plain text is returned unchanged.
	/// </summary>
	string ConvertToCsvFormat(string message)
	{
		if (message == null) {
			message = string.Empty;
		}
		message = message.Replace ("\"", "\"\"");
		int checkCommaIndex = message.IndexOf (",");
		int checkEscapeQuoteIndex = message.IndexOf ("\"\"");
		if (checkCommaIndex >= 0 || Regex.IsMatch (message, "[\n|\r|\r\n]") || checkEscapeQuoteIndex >= 0) {
			message = "\"" + message + "\"";
		}
		return message;
	}

	/// <summary>
	/// Only in-stage loads and saves use the story event and enemy, so their selectors are hidden
	/// for After.
	/// </summary>
	public void onSelectInOrAfterStage()
	{
		if (inOrAfterSelectionPopUpList.value == "In") {
			battleOrEnemyObj.SetActive(true);
			enemySelectionObj.SetActive(true);
		} else if (inOrAfterSelectionPopUpList.value == "After") {
			battleOrEnemyObj.SetActive(false);
			enemySelectionObj.SetActive(false);
		}
	}

	/// <summary>
	/// Swaps the stage popup between normal and side stage names. If the chosen kind has no stages,
	/// the previous items stay, and later dictionary lookups for that kind fail.
	/// </summary>
	public void onSelectEvent()
	{
		eventSelectionLabel.text = eventSelectionPopUpList.value;
		if (eventSelectionPopUpList.value == "Normal") {
			if (normalStageNames.Count > 0) {
				stageSelectionPopUpList.items = new List<string> (normalStageNames);
				stageSelectionPopUpList.value = stageSelectionPopUpList.items [0];
			}
		} else if (eventSelectionPopUpList.value == "Side") {
			if (sideStageNames.Count > 0) {
				stageSelectionPopUpList.items = new List<string> (sideStageNames);
				stageSelectionPopUpList.value = stageSelectionPopUpList.items [0];
			}
		}
	}

	/// <summary>
	/// Rebuilds the enemy choices for the selected stage. The lookup uses the dictionary matching
	/// the event popup, so the stage must belong to that kind. Labels carry a 1-based position, so
	/// repeated enemies stay distinct. Example: ids 7, 7, 9 give "name - 1", "name - 2", "other -
	/// 3", mapped to 1, 2, 3. items[0] throws for a stage without phantom keys.
	/// </summary>
	public void onSelectionStage()
	{
		stageSelectionLabel.text = stageSelectionPopUpList.value;
		if (eventSelectionPopUpList.value == "Normal") {
			phantomKeyIds = new List<int>(normalStages [stageSelectionPopUpList.value].PhantomKeys);
		} else if (eventSelectionPopUpList.value == "Side") {
			phantomKeyIds = new List<int>(sideStages [stageSelectionPopUpList.value].PhantomKeys);
		}

		phantomKeyNames.Clear ();
		phantomKeyOrders.Clear ();
		int order = 0;
		foreach (int enemy in phantomKeyIds) {
			order ++;
			phantomKeyNames.Add (EnemyDetailsRepositoryFactory.Get ().FindById (enemy).name + " - " + order.ToString ());
		}

		for (int i = 1; i <= phantomKeyNames.Count; i++) {
			phantomKeyOrders.Add (phantomKeyNames [i - 1], i);
		}

		enemySelectionPopUpList.items = new List<string> (phantomKeyNames);
		enemySelectionPopUpList.value = enemySelectionPopUpList.items [0];
	}

	public void OnClickStage()
	{
		StartCoroutine (DelayToUpdateScrollView ());
	}

	public void OnClickEnemy()
	{
		StartCoroutine (DelayToUpdateScrollView ());
	}

	/// <summary>
	/// Refreshes the scrollbars half a second after a stage or enemy click rather than in the same
	/// frame.
	/// </summary>
	IEnumerator DelayToUpdateScrollView()
	{
		yield return new WaitForSeconds (0.5f);
		scrollView.UpdateScrollbars (true);
	}
}
