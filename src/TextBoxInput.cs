/*
 * An editor row for a story text box that lets the user add and remove extra item bars beneath it.
 * Each added bar is parented to this object and placed one gap below the previous one, and every
 * object in moveObjs is pushed down by the same gap. Deleting removes the newest bar and moves
 * those objects back up. The add and delete buttons are hidden while the StoryEditorMenu popup on
 * the parent SmallScrollView reads "In". This is kept in sync by an onChange handler registered in
 * Start and removed in OnDestroy, and each add or delete refreshes the scroll view's scrollbars.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextBoxInput : MonoBehaviour
{
	[HideInInspector]
	public int index;
	
	// use to setup caching 
	public List<GameObject> moveObjs;
	public GameObject addItemBarPrefab;

	private List<GameObject> addItemBars;
	private List<Vector3> cachedMoveObjPositions;
	
	// add & delete buttons
	public GameObject addItemBarButtonObj;
	public GameObject deleteItemBarButtonObj;

	// setup input and label position
	public UIInput textBoxInput;
	public UILabel textBoxLabel;
	public UILabel characterNameLabel;
    public UIPopupList languageSPUL;

	private int addItemBarAmount;
	private int itemBarCount;
	/// <summary>
	/// The vertical step, in local units, applied both to new bars and to the shifted moveObjs.
	/// </summary>
	private float gapSpace = 33;
	private Vector3 iniAddItemBarPos = new Vector3(0, 0, 0);
	
	private SmallScrollView smallScrollView;

	public SmallScrollView SmallScrollView
	{
		get 
		{
			return smallScrollView;
		}
	}
	
	public int ItemBarCount
	{
		get
		{
			return itemBarCount;
		}
	}

	/// <summary>
	/// This returns itemBarCount, which only onClickDeleteItemBarButton updates, and then to the
	/// count before the removal.
	/// </summary>
	public int getItemBarAmount()
	{
		return itemBarCount;
	}

	public float getGapSpace()
	{
		return gapSpace;
	}

	public List<GameObject> AddItemBars
	{
		set
		{
			addItemBars = value;
		}
		get
		{
			return addItemBars;
		}
	}

	void Awake()
	{
		addItemBars = new List<GameObject>();
		cachedMoveObjPositions = new List<Vector3>();
		
		// One slot is made per moveObjs entry, so cachedAllButtonPos can index by i; moveObjs must
		// not grow after Awake.
		for (int i = 0; i < moveObjs.Count; i++)
		{
			cachedMoveObjPositions.Add(new Vector3(0, 0, 0));
		}
	}

	// Use this for initialization
	void Start () 
	{
		smallScrollView = transform.parent.gameObject.GetComponent<SmallScrollView>();
		
		// The handler keeps button visibility tracking later popup changes; the check below covers
		// the value at start.
		EventDelegate.Add(smallScrollView.StoryEditorMenu.inOrAfterSelectionPopUpList.onChange, onInOrAfterStateChange);

		if (smallScrollView.StoryEditorMenu.inOrAfterSelectionPopUpList.value == "In")
		{
			addItemBarButtonObj.SetActive(false);
			deleteItemBarButtonObj.SetActive(false);
		}
	}

	void OnDestroy()
	{
		// smallScrollView is assigned in Start, so this removal relies on Start having run.
		EventDelegate.Remove(smallScrollView.StoryEditorMenu.inOrAfterSelectionPopUpList.onChange, onInOrAfterStateChange);
	}

	public void onInOrAfterStateChange()
	{
		if (smallScrollView.StoryEditorMenu.inOrAfterSelectionPopUpList.value == "In") 
		{
			if (addItemBarButtonObj != null && deleteItemBarButtonObj != null)
			{
				addItemBarButtonObj.SetActive(false);
				deleteItemBarButtonObj.SetActive(false);
			}
		}
		else
		{
			if (addItemBarButtonObj != null && deleteItemBarButtonObj != null)
			{
				addItemBarButtonObj.SetActive(true);
				deleteItemBarButtonObj.SetActive(true);
			}
		}
	}

	public void onCharacterNameChange()
	{
		// For example, a 10-character name becomes its first 8 characters plus "..", which is 10
		// characters again and trims to the same text if handled again.
		if (characterNameLabel.text.Length > 8)
		{
			characterNameLabel.text = characterNameLabel.text.Substring(0, 8) + "..";
		}
	}

	void cachedAllButtonPos(List<GameObject> objs)
	{
		for (int i = 0; i < objs.Count; i++)
		{
			cachedMoveObjPositions[i] = objs[i].transform.localPosition;
		}
	}
	
	void setAllObjNewPosMinus(List<Vector3> poses)
	{
		for (int i = 0; i < poses.Count; i++)
		{
			// The new y is measured from the snapshot, not from the live position, so each call
			// moves every object down exactly one gap.
			moveObjs[i].transform.localPosition = new Vector3(poses[i].x, poses[i].y - gapSpace, poses[i].z);
		}
	}

	void setAllObjNewPosPlus(List<Vector3> poses)
	{
		for (int i = 0; i < poses.Count; i++)
		{
			moveObjs[i].transform.localPosition = new Vector3(poses[i].x, poses[i].y + gapSpace, poses[i].z);
		}
	}

	public void onClickAddItemBarButton()
	{
		GameObject itemBarObjInstance = Instantiate(addItemBarPrefab, iniAddItemBarPos, Quaternion.identity) as GameObject;
		itemBarObjInstance.transform.parent = this.transform;
		itemBarObjInstance.transform.localScale = new Vector3(1f, 1f, 1f);
		// Bars stack downward from the initial position; for example, the third bar
		// (addItemBarAmount 2) sits at y = -66.
		itemBarObjInstance.transform.localPosition = new Vector3(iniAddItemBarPos.x, iniAddItemBarPos.y - gapSpace * addItemBarAmount, iniAddItemBarPos.z);

		addItemBars.Add(itemBarObjInstance);
		// addItemBarAmount equals the number of bars and is the index that the next delete will
		// remove.
		addItemBarAmount++;

		// Snapshotting first and then shifting makes the offsets add up, so after n adds the
		// moveObjs sit n gaps lower.
		cachedAllButtonPos(moveObjs);
		setAllObjNewPosMinus(cachedMoveObjPositions);
		
		// The lookup is repeated here in case a click arrives before Start has assigned the field.
		if (smallScrollView == null)
		{
			smallScrollView = transform.parent.gameObject.GetComponent<SmallScrollView>();
		}

		smallScrollView.ScrollView.UpdateScrollbars(true);
	}

	public void onClickDeleteItemBarButton()
	{
		// The count is recorded before removal, so after deleting from 3 bars it reads 3; with no
		// bars it reads 0 and nothing else happens.
		itemBarCount = addItemBars.Count;

		if (addItemBars.Count > 0)
		{
			addItemBarAmount--;
			// Bars are removed last-in first-out, matching the index that add recorded.
			Destroy(addItemBars[addItemBarAmount]);
			addItemBars.RemoveAt(addItemBarAmount);
			
			cachedAllButtonPos(moveObjs);
			// This moves the objects back up by one gap, undoing a single add.
			setAllObjNewPosPlus(cachedMoveObjPositions);
			
			if (smallScrollView == null)
			{
				smallScrollView = transform.parent.gameObject.GetComponent<SmallScrollView>();
			}
			
			smallScrollView.ScrollView.UpdateScrollbars(true);
		}
	}
}
