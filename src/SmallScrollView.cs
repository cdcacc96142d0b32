/*
 * Builds and lays out a vertical, scrollable stack of dialogue text-box editors. Each box has its
 * own insert and delete buttons beneath it, and one delete-all button sits under the last box.
 * Three lists hold the boxes, their insert buttons and their delete buttons at matching indexes,
 * and a per-language dictionary holds one string per box at that same index, so every add, insert
 * or delete must update all of them together. Positions are derived top-down: each box sits a
 * fixed gap below the button above it, and its buttons sit a further gap plus 33 units per item
 * bar below the box. Character and story-event popups drive the name label on each box and the
 * emotion choices offered, and each layout change ends by refreshing the scroll bars.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class SmallScrollView : MonoBehaviour {
	/// <summary>
	/// Top insert button above the first box. Its y is the anchor for box 0. A click on it reaches
	/// onAddTextBox with an object that is not in addTextBoxs, which that method treats as "insert
	/// at the top".
	/// </summary>
	public GameObject addTextBoxButtonObj;
	public GameObject deleteAllTextBoesButtonObj;
	public GameObject textBoxInputPrefab;
    public GameObject addTextBoxPrefab;
    public GameObject delTextBoxPrefab;
	public GameObject confirmPanelPrefab;
	public UIPopupList characterSPUL;
	public UIPopupList emotionSPUL;
    public UIPopupList sideSPUL;
	/// <summary>
	/// Maps a character popup value to the emotion names offered for that character. Filled once in
	/// Awake.
	/// </summary>
	private Dictionary<string,List<string>> emotionDicts;

	/// <summary>
	/// The x and z of these three vectors fix each column of the layout. Their y values are
	/// replaced by computed ones whenever an element is actually placed.
	/// </summary>
	private Vector3 initialTextBoxPos = new Vector3(0f,6f,0f);
	private Vector3 initialDeleteTextBoxPos = new Vector3(221f,6f,0f);
	private Vector3 initialAddTextBoxPos = new Vector3(81f,6f,0f);
	/// <summary>
	/// Entry i of textBoxes, addTextBoxs and deleteTextBoxs, and entry i of each list in
	/// lanuageLocalizations, all describe the same dialogue line, so the lists must stay the same
	/// length and in the same order.
	/// </summary>
	private List<GameObject> textBoxes;
	private List<GameObject> addTextBoxs;
	private List<GameObject> deleteTextBoxs;
	private List<string> playerEmotion;
	private List<string> gravenEmotion;
	private List<string> playerHeadEmotion;
	private List<string> gravenHeadEmotion;
	private List<string> jackEmotion;
	private List<string> toongEmotion;
	private StoryEditorMenu storyEditorMenu;
	private UIScrollView scrollView;
	/// <summary>
	/// Language name mapped to one text per box, indexed like textBoxes. It is read and written
	/// through the box's own language popup value.
	/// </summary>
	private Dictionary<string,List<string>> lanuageLocalizations;

	/// <summary>
	/// Scratch y values shared by the layout methods. Each method overwrites them before reading,
	/// except where the delete-all button reuses what the last placement left behind.
	/// </summary>
	private float cachedAddButtonPosY;
	private float cachedTextBosPosY;
	/// <summary>
	/// Example with the top button at y = 0 and a box with 2 item bars: the box goes to -150, its
	/// buttons to -150 - 150 - 66 = -366, and the delete-all button to -366 - 80 = -446.
	/// </summary>
	private float gapSpaceFromButton = 150f;
	private float gapSpaceFromTextBox = 150f;
	private float gapSpaceForDeleteAll = 80f;
	private Vector3 initialDelAllButtonPos;
	private float extraGapSpace = 33f;
	/// <summary>
	/// Item-bar offset (bar count × 33) of the box most recently placed. Later placement of the
	/// delete-all button reads it.
	/// </summary>
	private float totalExtraGapSpace;
	/// <summary>
	/// Number of boxes in the stack. onAddTextBox checks it for zero to choose the empty-stack
	/// branch, and delete-all resets it.
	/// </summary>
	private int totalConverBoxInput;

	public UIScrollView ScrollView{
		get {
			return scrollView;
		}
	}

	public StoryEditorMenu StoryEditorMenu{
		get {
			return storyEditorMenu;
		}
	}

	public Dictionary<string,List<string>> LanuageLocalizations{
		get {
			return lanuageLocalizations;
		}
		// A null assignment is ignored, so the other methods can index the dictionary without a
		// null check.
		set{
			if(value != null){
				lanuageLocalizations = value;
			}
		}
	}

	public List<GameObject> TextBoxes{
		get { 
			return textBoxes;
		}
		set { 
			textBoxes = value; 
		} 
	}

	public GameObject AddTextBoxButtonObj{
		get { 
			return addTextBoxButtonObj;
		}
		set { 
			addTextBoxButtonObj = value; 
		} 
	}

	public List<GameObject> DeleteTextBoxs{
		get { 
			return deleteTextBoxs;
		}
		set { 
			deleteTextBoxs = value; 
		} 
	}
    // Use this for initialization


	void Awake(){
        // Every collection is created here, before any click or change handler can run.
        lanuageLocalizations = new Dictionary<string, List<string>>();
		emotionDicts = new Dictionary<string,List<string>>();
		textBoxes = new List<GameObject> ();
        addTextBoxs = new List<GameObject>();
        deleteTextBoxs = new List<GameObject>();
        playerEmotion = new List<string> ();
        gravenEmotion = new List<string>();
		playerHeadEmotion = new List<string> ();
		gravenHeadEmotion = new List<string>();
		jackEmotion = new List<string>();
		toongEmotion = new List<string>();
        // Saved so the delete-all button can return to this spot when the stack becomes empty.
        initialDelAllButtonPos = deleteAllTextBoesButtonObj.transform.localPosition;
        // The top button uses the same insert handler as the per-box insert buttons.
        UIEventListener.Get(addTextBoxButtonObj).onClick += onAddTextBox;
		// The character popup offers one entry per Speaker enum name.
		Array characters = Enum.GetValues( typeof( Speaker));

        foreach (Speaker character in characters){
			characterSPUL.items.Add (character.ToString());
		}
		playerEmotion.Add ("Angry");
		playerEmotion.Add ("Challange");
		playerEmotion.Add ("Fine");
		playerEmotion.Add ("Frighten");
		playerEmotion.Add ("Laugh");
		playerEmotion.Add ("Sad");
		playerEmotion.Add ("Smile");
		playerEmotion.Add ("Think");
		playerEmotion.Add ("Shock");
		playerEmotion.Add ("Suspect");
			
		gravenEmotion.Add ("Angry");
		gravenEmotion.Add ("Challange");
		gravenEmotion.Add ("Fine");
		gravenEmotion.Add ("Frighten");
		gravenEmotion.Add ("Hurt");
		gravenEmotion.Add ("Laugh");
		gravenEmotion.Add ("Poison");
		gravenEmotion.Add ("Sad");
		gravenEmotion.Add ("Smile");
		gravenEmotion.Add ("Think");
		gravenEmotion.Add ("VeryAngry");
		gravenEmotion.Add ("Shock");
		gravenEmotion.Add ("Suspect");

		playerHeadEmotion.Add ("Challange");
		playerHeadEmotion.Add ("Fine");
		playerHeadEmotion.Add ("Sad");
		playerHeadEmotion.Add ("Think");
			
		gravenHeadEmotion.Add ("Fine");
		gravenHeadEmotion.Add ("Laugh");

		jackEmotion.Add ("Fine");
		toongEmotion.Add ("Fine");

        // These keys must equal the character popup strings exactly. A character with no key here
        // keeps whatever emotion list was shown before.
        emotionDicts.Add ("Player", playerEmotion);
		emotionDicts.Add ("Graven", gravenEmotion);
		emotionDicts.Add ("Player_Head", playerHeadEmotion);
		emotionDicts.Add ("Graven_Head", gravenHeadEmotion);
		emotionDicts.Add ("Jack", jackEmotion);
		emotionDicts.Add ("Toong", toongEmotion);
		// Emotions for "Player" are shown until another character is chosen.
		emotionSPUL.items = playerEmotion;

		// Requires a UIScrollView on the same GameObject. Every layout method below calls
		// UpdateScrollbars on it.
		scrollView = gameObject.GetComponent<UIScrollView> (); 
		scrollView.UpdateScrollbars (true);
	}

    /// <summary>
    /// "Phantom_Key" is offered as a speaker only when the story event is not "BEFORE_ENEMY". The
    /// Contains checks keep it from being removed twice or added as a duplicate.
    /// </summary>
    public void onChangeEvent(){
        if (storyEditorMenu.storyEventPopUpList.value == "BEFORE_ENEMY")
        {

            if (characterSPUL.items.Contains("Phantom_Key"))
            {
                characterSPUL.items.Remove("Phantom_Key");
            }
        }
        else if (!characterSPUL.items.Contains("Phantom_Key"))
        {
            characterSPUL.items.Add("Phantom_Key");
        }
    }

	/// <summary>
	/// The menu is looked up only if no reference is held yet. The removal below applies the same
	/// rule as onChangeEvent to the value the story event popup has at start.
	/// </summary>
	void Start () {
		if (storyEditorMenu == null) {
			storyEditorMenu = FindObjectOfType<StoryEditorMenu>();
		}
        EventDelegate.Add(storyEditorMenu.storyEventPopUpList.onChange, () =>
        {
            onChangeEvent();
        });

        if (storyEditorMenu.storyEventPopUpList.value == "BEFORE_ENEMY" && characterSPUL.items.Contains("Phantom_Key"))
        {
            characterSPUL.items.Remove("Phantom_Key");
        }
    }

    void OnDestroy(){
        EventDelegate.Remove(storyEditorMenu.storyEventPopUpList.onChange, () =>
        {
            onChangeEvent();
        });
    }

	/// <summary>
	/// Relabels every existing box with the newly chosen speaker's name, not only boxes created
	/// later, then swaps the emotion list when the speaker has an entry.
	/// </summary>
	public void onCharacterSelection(){
		// 改變全部的人物圖名稱
		foreach(GameObject textBox in textBoxes){
			TextBoxInput textBoxInput = textBox.GetComponent<TextBoxInput> ();
				textBoxInput.characterNameLabel.text = getCharacterName();
		}
		// 改變表情按鈕項目
		if (emotionDicts.ContainsKey (characterSPUL.value)) {
			emotionSPUL.items = emotionDicts[characterSPUL.value];
		}
	}

	// 新增文字框
	public void onCreateTextBox(){

        // Always appends the new box at the bottom of the stack, unlike onAddTextBox, which
        // inserts after a chosen button.
        GameObject newTextBox = Instantiate(textBoxInputPrefab, initialTextBoxPos ,Quaternion.identity) as GameObject;
		newTextBox.transform.parent = this.transform;
		newTextBox.transform.localScale = new Vector3 (1f,1f,1f);
        TextBoxInput textBoxInput = newTextBox.GetComponent<TextBoxInput>();
		textBoxInput.characterNameLabel.text = getCharacterName ();
        // 註冊上下移動文字框按鈕
        UIEventListener.Get(textBoxInput.moveObjs[0]).onClick += onClickAddItemBar;
        UIEventListener.Get(textBoxInput.moveObjs[1]).onClick += onClickDeleteItemBar;

        // 註冊文字框連接方法
        EventDelegate.Add(textBoxInput.textBoxInput.onChange, () =>
        {
            onTextBoxInputValueChange(newTextBox);
        });

        // 註冊改變語言方法
        EventDelegate.Add(textBoxInput.languageSPUL.onChange, () =>
        {
            onChangeLanuage(newTextBox);
        });

        // Appends one slot per language offered by this box's popup, seeded with the label's
        // current text, so each language list gains an entry at the new box's index.
        foreach (string language in textBoxInput.languageSPUL.items)
        {
            if (!lanuageLocalizations.ContainsKey(language))
            {
                lanuageLocalizations.Add(language, new List<string>());
            }
            lanuageLocalizations[language].Add(textBoxInput.textBoxLabel.text);
        }

        GameObject newAddButton = Instantiate(addTextBoxPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;
        GameObject newDelButton = Instantiate(delTextBoxPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;

        UIEventListener.Get(newAddButton).onClick += onAddTextBox;
        UIEventListener.Get(newDelButton).onClick += onDeleteTextBox;

        newAddButton.transform.parent = this.transform;
        newDelButton.transform.parent = this.transform;

        newAddButton.transform.localScale = new Vector3(1, 1, 1);
        newDelButton.transform.localScale = new Vector3(1, 1, 1);

        // The first box hangs under the top button; any later box hangs under the insert button of
        // the current last box.
        if (totalConverBoxInput == 0)
        {
            cachedAddButtonPosY = addTextBoxButtonObj.transform.localPosition.y;
        }
        else
        {
            cachedAddButtonPosY = addTextBoxs[(totalConverBoxInput - 1)].transform.localPosition.y;
        }

        newTextBox.transform.localPosition = new Vector3(initialTextBoxPos.x,cachedAddButtonPosY - gapSpaceFromButton,initialTextBoxPos.z);
        cachedTextBosPosY = newTextBox.transform.localPosition.y;
        // Extra offset for item bars already present on the new box, 33 units each.
        totalExtraGapSpace = newTextBox.GetComponent<TextBoxInput>().AddItemBars.Count * extraGapSpace;
        newAddButton.transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialAddTextBoxPos.z);
        newDelButton.transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialDeleteTextBoxPos.z);
        // The delete-all button always sits 80 units below the insert and delete buttons of the
        // bottom box.
        deleteAllTextBoesButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x, cachedTextBosPosY - gapSpaceFromTextBox - gapSpaceForDeleteAll - totalExtraGapSpace, initialDelAllButtonPos.z);

        addTextBoxs.Add(newAddButton);
        deleteTextBoxs.Add(newDelButton);
        textBoxes.Add(newTextBox);
        // The count is kept in step with the three lists.
        totalConverBoxInput += 1;
		scrollView.UpdateScrollbars (true);
	}

	/// <summary>
	/// Recomputes every position from the top, anchoring box 0 on the top button and each later box
	/// on the insert button above it. The loop assumes the three lists have equal length.
	/// </summary>
	public void reAllTextBoxPosition(){

		for (int i = 0; i < addTextBoxs.Count; i++) {

			if(i == 0){
				cachedAddButtonPosY = addTextBoxButtonObj.transform.localPosition.y;

                textBoxes[i].transform.localPosition = new Vector3(initialTextBoxPos.x, cachedAddButtonPosY - gapSpaceFromButton, initialTextBoxPos.z);

                totalExtraGapSpace = textBoxes[i].GetComponent<TextBoxInput>().AddItemBars.Count * extraGapSpace;
                cachedTextBosPosY = textBoxes[i].transform.localPosition.y;

                addTextBoxs[i].transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialAddTextBoxPos.z);
                deleteTextBoxs[i].transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialDeleteTextBoxPos.z);
            }
			else{
				cachedAddButtonPosY = addTextBoxs[(i - 1)].transform.localPosition.y;

                // x and z are written as 0, which matches initialTextBoxPos.
                textBoxes[i].transform.localPosition = new Vector3(0, cachedAddButtonPosY - gapSpaceFromButton, 0);

                totalExtraGapSpace = textBoxes[i].GetComponent<TextBoxInput>().AddItemBars.Count * extraGapSpace;
                cachedTextBosPosY = textBoxes[i].transform.localPosition.y;

                addTextBoxs[i].transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialAddTextBoxPos.z);
				deleteTextBoxs[i].transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialDeleteTextBoxPos.z);
			}
		}
		// After the loop, totalExtraGapSpace still holds the last box's item-bar offset, which the
		// delete-all placement uses.
		if (textBoxes.Count == 0) {
			deleteAllTextBoesButtonObj.transform.localPosition = initialDelAllButtonPos;
		} else {
			cachedTextBosPosY = textBoxes[(textBoxes.Count - 1)].transform.localPosition.y;
			deleteAllTextBoesButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x, cachedTextBosPosY - gapSpaceFromTextBox - gapSpaceForDeleteAll - totalExtraGapSpace, initialDelAllButtonPos.z);
		}
	}

	// 輸入文本改變方法,改變lanuageLocalizations文字
	public void onTextBoxInputValueChange(GameObject obj){
		// The box's current index is looked up at the moment of the change. The text is stored
		// only under the language its popup currently shows.
		int index = textBoxes.IndexOf (obj);

		TextBoxInput textBoxInput = obj.GetComponent<TextBoxInput> ();
        lanuageLocalizations[textBoxInput.languageSPUL.value][index] = textBoxInput.textBoxLabel.text;
	}

	// 改變文字語言方法,重讀對應的文字
	public void onChangeLanuage(GameObject obj){
		// Loads the text stored for the newly selected language at this box's index back into the
		// input field.
		int index = textBoxes.IndexOf (obj);
		TextBoxInput textBoxInput = obj.GetComponent<TextBoxInput> ();
		if (textBoxInput != null)
        {
            textBoxInput.textBoxInput.value = lanuageLocalizations[textBoxInput.languageSPUL.value][index];
        }
		
	}

	// 添加文字框
	public void onAddTextBox(GameObject obj){

        GameObject newTextBox = Instantiate(textBoxInputPrefab, initialTextBoxPos, Quaternion.identity) as GameObject;
		newTextBox.transform.parent = this.transform;
		newTextBox.transform.localScale = new Vector3 (1f,1f,1f);

        TextBoxInput textBoxInput = newTextBox.GetComponent<TextBoxInput>();
		textBoxInput.characterNameLabel.text = getCharacterName();
		// 註冊上下移動文字框按鈕
        UIEventListener.Get(textBoxInput.moveObjs[0]).onClick += onClickAddItemBar;
        UIEventListener.Get(textBoxInput.moveObjs[1]).onClick += onClickDeleteItemBar;

        // 註冊文字框連接方法
        EventDelegate.Add(textBoxInput.textBoxInput.onChange, () =>
        {
            onTextBoxInputValueChange(newTextBox);
        });

        // 註冊改變語言方法
        EventDelegate.Add(textBoxInput.languageSPUL.onChange, () =>
        {
            onChangeLanuage(newTextBox);
        });

        foreach (string language in textBoxInput.languageSPUL.items)
        {
            if (!lanuageLocalizations.ContainsKey(language))
            {
                lanuageLocalizations.Add(language, new List<string>());
            }
            // Runs before any list changes. IndexOf(obj) + 1 is the index the new box will take;
            // for the top button IndexOf returns -1, which gives slot 0.
            lanuageLocalizations[language].Insert(addTextBoxs.IndexOf(obj) + 1, textBoxInput.textBoxLabel.text);
        }

        GameObject newAddButton = Instantiate(addTextBoxPrefab, new Vector3(0,0,0) ,Quaternion.identity) as GameObject;
        GameObject newDelButton = Instantiate(delTextBoxPrefab, new Vector3(0, 0, 0), Quaternion.identity) as GameObject;

        UIEventListener.Get(newAddButton).onClick += onAddTextBox;
        UIEventListener.Get(newDelButton).onClick += onDeleteTextBox;

        newAddButton.transform.parent = this.transform;
        newDelButton.transform.parent = this.transform;

        newAddButton.transform.localScale = new Vector3 (1,1,1);
        newDelButton.transform.localScale = new Vector3(1, 1, 1);

        // Empty stack: the box is placed under the top button. Its buttons get no item-bar term.
        if (totalConverBoxInput == 0) {
			cachedAddButtonPosY = addTextBoxButtonObj.transform.localPosition.y;
            newTextBox.transform.localPosition = new Vector3(initialTextBoxPos.x, cachedAddButtonPosY - gapSpaceFromButton, initialTextBoxPos.z);

            textBoxes.Add(newTextBox);
            cachedTextBosPosY = textBoxes[totalConverBoxInput].transform.localPosition.y;
            newAddButton.transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox, initialAddTextBoxPos.z);
            newDelButton.transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox, initialDeleteTextBoxPos.z);
			deleteAllTextBoesButtonObj.transform.localPosition = new Vector3 (initialDelAllButtonPos.x, cachedTextBosPosY - gapSpaceFromTextBox - gapSpaceForDeleteAll, initialDelAllButtonPos.z);

            addTextBoxs.Add(newAddButton);
            deleteTextBoxs.Add(newDelButton);
            totalConverBoxInput += 1;
        }
        else {
			// An index of -1 means the clicked button is the top one.
			int addIndex = addTextBoxs.IndexOf (obj);

			// Top insert: the new box becomes index 0, and every following entry is re-stacked one
			// by one from the button above it.
			if (addIndex == -1) {
				addIndex = 0;
				cachedAddButtonPosY = addTextBoxButtonObj.transform.localPosition.y;
	            newTextBox.transform.localPosition = new Vector3(initialTextBoxPos.x, cachedAddButtonPosY - gapSpaceFromButton, initialTextBoxPos.z);

	            textBoxes.Insert(addIndex, newTextBox);
	            cachedTextBosPosY = textBoxes[addIndex].transform.localPosition.y;
			    newAddButton.transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox, initialAddTextBoxPos.z);
			    newDelButton.transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox, initialDeleteTextBoxPos.z);
				addTextBoxs.Insert(addIndex,newAddButton);
			    deleteTextBoxs.Insert(addIndex, newDelButton);

	            for (int i = (addIndex + 1); i < addTextBoxs.Count; i++)
	            {
	                cachedAddButtonPosY = addTextBoxs[(i - 1)].transform.localPosition.y;
					textBoxes[i].transform.localPosition = new Vector3(0, cachedAddButtonPosY - gapSpaceFromButton, 0);

					totalExtraGapSpace = textBoxes[i].GetComponent<TextBoxInput>().AddItemBars.Count * extraGapSpace;

	                cachedTextBosPosY = textBoxes[i].transform.localPosition.y;

	                addTextBoxs[i].transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialAddTextBoxPos.z);
	                deleteTextBoxs[i].transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialDeleteTextBoxPos.z);
	            }
			} else {
				// Example: clicking insert button 2 puts the new box at index 3 under that button,
				// and the loop re-stacks entries from index 4 down.
				cachedAddButtonPosY = addTextBoxs[addIndex].transform.localPosition.y;
	            newTextBox.transform.localPosition = new Vector3(initialTextBoxPos.x, cachedAddButtonPosY - gapSpaceFromButton, initialTextBoxPos.z);

	            textBoxes.Insert((addIndex + 1), newTextBox);
	            cachedTextBosPosY = textBoxes[(addIndex + 1)].transform.localPosition.y;
			    newAddButton.transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox, initialAddTextBoxPos.z);
			    newDelButton.transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox, initialDeleteTextBoxPos.z);

	            addTextBoxs.Insert((addIndex + 1), newAddButton);
	            deleteTextBoxs.Insert((addIndex + 1), newDelButton);

	            for (int i = (addIndex + 2); i < addTextBoxs.Count; i++)
	            {
	                cachedAddButtonPosY = addTextBoxs[(i - 1)].transform.localPosition.y;
	                textBoxes[i].transform.localPosition = new Vector3(initialTextBoxPos.x, cachedAddButtonPosY - gapSpaceFromButton, initialTextBoxPos.z);

					totalExtraGapSpace = textBoxes[i].GetComponent<TextBoxInput>().AddItemBars.Count * extraGapSpace;

				    cachedTextBosPosY = textBoxes[i].transform.localPosition.y;
	                addTextBoxs[i].transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialAddTextBoxPos.z);
	                deleteTextBoxs[i].transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialDeleteTextBoxPos.z);
	            }
			}
            totalConverBoxInput += 1;
            // Uses cachedTextBosPosY and totalExtraGapSpace exactly as the branch above left them.
            deleteAllTextBoesButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x, cachedTextBosPosY - gapSpaceFromTextBox - gapSpaceForDeleteAll - totalExtraGapSpace, initialDelAllButtonPos.z);
            
        }
		scrollView.UpdateScrollbars (true);
	}

	// 取得現在人物名稱
	private string getCharacterName(){
		string resultName = "Default";
		if (characterSPUL.value == "Player" || characterSPUL.value == "Player_Head") {
			resultName = Player.Instance.Username;
		} else if (characterSPUL.value == "Graven" || characterSPUL.value == "Graven_Head") {
			resultName = "Graven";
		} else if (characterSPUL.value == "Phantom_Key"){
			if(storyEditorMenu == null){
				storyEditorMenu = FindObjectOfType<StoryEditorMenu>();
			}
			resultName = storyEditorMenu.enemySelectionPopUpList.value;
		} else if(characterSPUL.value == "Jack"){
			resultName = "Jack";
		} else if(characterSPUL.value == "Toong"){
			resultName = "Toong";
		}
		return resultName;
	}

	// 刪除文字框
	public void onDeleteTextBox(GameObject obj){

		// obj is a per-box delete button. Its index selects the box, its insert button and itself,
		// which are destroyed and then removed from all three lists and every language list,
		// keeping the indexes aligned.
		int index = deleteTextBoxs.IndexOf (obj);
        Destroy(textBoxes[index]);
        Destroy(addTextBoxs[index]);
        Destroy(deleteTextBoxs[index]);
        textBoxes.RemoveAt(index);
        addTextBoxs.RemoveAt(index);
        deleteTextBoxs.RemoveAt(index);
        foreach (string language in lanuageLocalizations.Keys)
        {
            lanuageLocalizations[language].RemoveAt(index);
        }
			
        // Only entries from the removed index downward move. Each is re-anchored on the button
        // above it, or on the top button when it is now first.
        for (int i = index; i < textBoxes.Count; i++)
        {
            if ((i-1) >= 0){
				cachedAddButtonPosY = addTextBoxs[(i - 1)].transform.localPosition.y;
	            textBoxes[i].transform.localPosition = new Vector3(initialTextBoxPos.x, cachedAddButtonPosY - gapSpaceFromButton, initialTextBoxPos.z);

				totalExtraGapSpace = textBoxes[i].GetComponent<TextBoxInput>().AddItemBars.Count * extraGapSpace;
				cachedTextBosPosY = textBoxes[i].transform.localPosition.y;

	            addTextBoxs[i].transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialAddTextBoxPos.z);
	            deleteTextBoxs[i].transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialDeleteTextBoxPos.z);
			}
			else if(i == 0){
				cachedAddButtonPosY = addTextBoxButtonObj.transform.localPosition.y;

                textBoxes[i].transform.localPosition = new Vector3(initialTextBoxPos.x, cachedAddButtonPosY - gapSpaceFromButton, initialTextBoxPos.z);

				totalExtraGapSpace = textBoxes[i].GetComponent<TextBoxInput>().AddItemBars.Count * extraGapSpace;
				cachedTextBosPosY = textBoxes[i].transform.localPosition.y;

	            addTextBoxs[i].transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialAddTextBoxPos.z);
	            deleteTextBoxs[i].transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedTextBosPosY - gapSpaceFromTextBox - totalExtraGapSpace, initialDeleteTextBoxPos.z);
			}
        }

		// An empty stack sends the delete-all button back to its saved start. Otherwise it is
		// placed under the last box using that box's own item-bar offset.
		if (textBoxes.Count == 0) {
			deleteAllTextBoesButtonObj.transform.localPosition = initialDelAllButtonPos;
		} else {
			cachedTextBosPosY = textBoxes[(textBoxes.Count - 1)].transform.localPosition.y;
			totalExtraGapSpace = textBoxes[(textBoxes.Count - 1)].GetComponent<TextBoxInput>().AddItemBars.Count * extraGapSpace;
			deleteAllTextBoesButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x, cachedTextBosPosY - gapSpaceFromTextBox - gapSpaceForDeleteAll - totalExtraGapSpace, initialDelAllButtonPos.z);
		}
		// Kept equal to textBoxes.Count after the removal.
		totalConverBoxInput -= 1;
      
		scrollView.UpdateScrollbars (true);
	}

	// 刪除全部文字框Confirm按鈕Yes
	public void OnClickDeleteAllTextBoxesYes(GameObject obj){

		if (textBoxes.Count > 0) {
			for(int i=0;i<textBoxes.Count;i++){
				Destroy(textBoxes[i]);
	        	Destroy(addTextBoxs[i]);
	        	Destroy(deleteTextBoxs[i]);
			}
			textBoxes.Clear ();
			addTextBoxs.Clear ();
			deleteTextBoxs.Clear ();
			// All language lists are dropped, not just emptied. onCreateTextBox and onAddTextBox
			// re-create them for the next box.
			lanuageLocalizations.Clear ();
			totalConverBoxInput = 0;
			deleteAllTextBoesButtonObj.transform.localPosition = initialDelAllButtonPos;
		}

        Destroy(obj.transform.parent.gameObject);
		scrollView.UpdateScrollbars (true);
	}

	// 刪除全部文字框Confirm按鈕No
	public void OnClickDeleteAllTextBoxesNo(GameObject obj){
		// Closes the confirm panel without touching the stack.
		Destroy(obj.transform.parent.gameObject);
	}

    // 刪除全部
	public void onDeleteAllTextBoxes() {
		// Opens a confirm panel under the menu's parent. The children "ConfirmLabel", "YesButton"
		// and "NoButton" are looked up by name directly beneath the panel.
		GameObject newConfirmPanel = Instantiate(confirmPanelPrefab, new Vector3(0,0,0) ,Quaternion.identity) as GameObject;

		newConfirmPanel.transform.parent = storyEditorMenu.transform.parent;
		// The prefab's own stored position is reused as the panel's local position.
		newConfirmPanel.transform.localPosition = confirmPanelPrefab.transform.position;
		newConfirmPanel.transform.localScale = new Vector3 (1,1,1);

		UILabel confirmLabel = newConfirmPanel.transform.FindChild ("ConfirmLabel").gameObject.GetComponent<UILabel> ();
		confirmLabel.text = "Are You Sure You Want To Delete All Messages???";

		GameObject yesButton = newConfirmPanel.transform.FindChild ("YesButton").gameObject;
		UIEventListener.Get (yesButton).onClick += OnClickDeleteAllTextBoxesYes;
		GameObject noButton = newConfirmPanel.transform.FindChild ("NoButton").gameObject;
		UIEventListener.Get (noButton).onClick += OnClickDeleteAllTextBoxesNo;
	}

	// 按下新增項目列按鈕的方法,此文字框之後的按鈕與文字框往下移動一定距離
	public void onClickAddItemBar(GameObject obj ){
		// obj's parent is the box that gained a bar. Example with 3 boxes and index 1: buttons 1
		// and 2 and box 2 each move down 33 units, so everything below box 1 shifts once.
		int index = textBoxes.IndexOf (obj.transform.parent.gameObject);

		for (int i = index; i < textBoxes.Count; i++) {
			cachedAddButtonPosY = addTextBoxs[i].transform.localPosition.y;
            addTextBoxs[i].transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedAddButtonPosY - extraGapSpace, initialAddTextBoxPos.z);
			deleteTextBoxs[i].transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedAddButtonPosY - extraGapSpace, initialDeleteTextBoxPos.z);

			if((i+1) < textBoxes.Count){
				cachedTextBosPosY = textBoxes[i+1].transform.localPosition.y;
				textBoxes[i+1].transform.localPosition = new Vector3(initialTextBoxPos.x, cachedTextBosPosY - extraGapSpace, initialTextBoxPos.z);
			}
		}
		// The delete-all button moves by the same 33 units to stay below the bottom buttons.
		float deleteAllTextBoxesButtonPosY = deleteAllTextBoesButtonObj.transform.localPosition.y;
		deleteAllTextBoesButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x, deleteAllTextBoxesButtonPosY - extraGapSpace, initialDelAllButtonPos.z);
		scrollView.UpdateScrollbars (true);
	}

	/// <summary>
	/// Mirrors onClickAddItemBar in the upward direction.
	/// </summary>
	public void onClickDeleteItemBar(GameObject obj){
		int index = textBoxes.IndexOf (obj.transform.parent.gameObject);

		// Nothing moves when the box reports no item bars, so repeated removal clicks cannot pull
		// the stack above its computed layout.
		if (textBoxes [index].GetComponent<TextBoxInput> ().ItemBarCount > 0) {
			for (int i = index; i < textBoxes.Count; i++) {
				cachedAddButtonPosY = addTextBoxs[i].transform.localPosition.y;
		        addTextBoxs[i].transform.localPosition = new Vector3(initialAddTextBoxPos.x, cachedAddButtonPosY + extraGapSpace, initialAddTextBoxPos.z);
				deleteTextBoxs[i].transform.localPosition = new Vector3(initialDeleteTextBoxPos.x, cachedAddButtonPosY + extraGapSpace, initialDeleteTextBoxPos.z);

				if((i+1) < textBoxes.Count){
					cachedTextBosPosY = textBoxes[i+1].transform.localPosition.y;
					textBoxes[i+1].transform.localPosition = new Vector3(initialTextBoxPos.x, cachedTextBosPosY + extraGapSpace, initialTextBoxPos.z);
				}
			}
			float deleteAllTextBoxesButtonPosY = deleteAllTextBoesButtonObj.transform.localPosition.y;
			deleteAllTextBoesButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x, deleteAllTextBoxesButtonPosY + extraGapSpace, initialDelAllButtonPos.z);
		}
		// The scroll bars are refreshed even when nothing moved.
		scrollView.UpdateScrollbars (true);
	}
		
}
