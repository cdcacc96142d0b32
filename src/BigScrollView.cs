/*
 * Lays out a vertical stack of conversation panels inside a scroll view, and pairs each panel with
 * its own add and delete buttons. Three parallel lists hold the panel, the add button and the
 * delete button of a row at the same index, and every add, delete or clear changes all three
 * together. Each row is placed relative to the row above: its panel sits 450 units lower, its
 * buttons 683 units below the previous panel, and the shared delete-all button sits 70 units below
 * the last add button. Adding inserts a row after the clicked button's row and moves every later
 * row; deleting removes a row and moves the rows from there on; delete-all goes through a confirm
 * panel whose yes and no buttons are wired here. After each layout change the scroll bars are
 * recalculated.
 */
using System.Collections.Generic;
using UnityEngine;

public class BigScrollView : MonoBehaviour
{
    /// <summary>
    /// These are the local positions of the first row's add button, delete button and panel; every
    /// later row takes its y from the row above.
    /// </summary>
    private Vector3 initialAddButtonPos = new Vector3(25f,-220f,0f);
    private Vector3 initialDeleteButtonPos = new Vector3(220f,-220f,0f);
    private Vector3 initialSmallViewPos = new Vector3(0f,13f,0f);
    private Vector3 initialDelAllButtonPos;
    private Vector3 cachedSmallViewPos;
    private Vector3 cachedAddButtonPos;
    /// <summary>
    /// Vertical offsets. A row's buttons sit 683 below the previous panel, which is 233 below their
    /// own panel: for the first row, panel y is 13 and button y is -220.
    /// </summary>
    private int gapSpaceSmallPanel = 450;
    private int gapSpaceButton = 683;
    private int gapSpaceDelAllButton = 70;
    /// <summary>
    /// Row count kept next to the lists. onCreateSmallScrollView uses it to find the previous row,
    /// while onClickAddSmallScrollView checks smallScrollViews.Count instead.
    /// </summary>
    private int totalSmallView;

    public GameObject smallScrollViewPrefab;
    public GameObject addButtonPrefab;
    public GameObject delButtonPrefab;
    public GameObject confirmPanelPrefab;
    public GameObject addButtonObj;
    public GameObject delAllButtonObj;
    public UIPopupList mainLanguagePopUpList;
    /// <summary>
    /// Parallel lists: index i in each one refers to the same row.
    /// </summary>
    private List<GameObject> smallScrollViews;
    private List<GameObject> addConversations;
    private List<GameObject> delConversations;
    private UIScrollView scrollView;

    public List<GameObject> SmallScrollViews
    {
        get { return smallScrollViews; }

        set{ smallScrollViews = value;}
    }
  
    /// <summary>
    /// Copies the main language popup's value into the language popup of every text box in every
    /// panel. Each panel object must have a child named SmallScrollView that carries that
    /// component.
    /// </summary>
    public void ChangeAllLanguageTextBox()
    {
        foreach(GameObject obj in smallScrollViews)
        {
            SmallScrollView smallScrollView = obj.transform.FindChild("SmallScrollView").GetComponent<SmallScrollView>();

            foreach(GameObject textBoxObj in smallScrollView.TextBoxes)
            {
                TextBoxInput textBoxInput = textBoxObj.GetComponent<TextBoxInput>();

                textBoxInput.languageSPUL.value = mainLanguagePopUpList.value;
            }
        }
    }

    void Awake()
    {
        smallScrollViews = new List<GameObject>();
        addConversations = new List<GameObject>();
        delConversations = new List<GameObject>();
        // Stored so the delete-all button can go back here whenever the stack becomes empty.
        initialDelAllButtonPos = delAllButtonObj.transform.localPosition;

        // This is the scene's own add button. It is not in addConversations, so IndexOf returns -1
        // for it and a click inserts the new row at the top.
        UIEventListener.Get(addButtonObj).onClick += onClickAddSmallScrollView;

        scrollView = gameObject.GetComponent<UIScrollView>();

        scrollView.UpdateScrollbars(true);
    }

    /// <summary>
    /// Appends a row at the end without moving any other row, placing it from the last row. With
    /// one row at y 13, the new panel goes to 13-450 = -437 and its buttons to 13-683 = -670.
    /// </summary>
    public void onCreateSmallScrollView()
    {
        GameObject smallViewCreated = Instantiate(smallScrollViewPrefab,initialSmallViewPos,Quaternion.identity) as GameObject;

        GameObject addButtonCreated = Instantiate(addButtonPrefab,initialAddButtonPos,Quaternion.identity) as GameObject;
        UIEventListener.Get(addButtonCreated).onClick += onClickAddSmallScrollView;

        GameObject delButtonCreated = Instantiate(delButtonPrefab,initialDeleteButtonPos,Quaternion.identity) as GameObject;
        UIEventListener.Get(delButtonCreated).onClick += onClickDeleteSmallScrollView;

        // Assigning a parent keeps the world transform, so the scale is reset to 1 and the local
        // positions are set afterwards.
        smallViewCreated.transform.parent = transform;
        smallViewCreated.transform.localScale = new Vector3(1f,1f,1f);

        addButtonCreated.transform.parent = transform;
        addButtonCreated.transform.localScale = new Vector3(1f,1f,1f);

        delButtonCreated.transform.parent = transform;
        delButtonCreated.transform.localScale = new Vector3(1f,1f,1f);

        if(totalSmallView == 0)
        {
           smallViewCreated.transform.localPosition = initialSmallViewPos;
           addButtonCreated.transform.localPosition = initialAddButtonPos;
           delButtonCreated.transform.localPosition = initialDeleteButtonPos;
        }
        else
        {
           cachedSmallViewPos = smallScrollViews[totalSmallView-1].transform.localPosition;
           smallViewCreated.transform.localPosition = new Vector3(cachedSmallViewPos.x, cachedSmallViewPos.y-gapSpaceSmallPanel, cachedSmallViewPos.z);
           addButtonCreated.transform.localPosition = new Vector3(initialAddButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z); 
           delButtonCreated.transform.localPosition = new Vector3(initialDeleteButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z);
        }
        smallScrollViews.Add(smallViewCreated);
        addConversations.Add(addButtonCreated);
        delConversations.Add(delButtonCreated);

        // The delete-all button follows the last add button: an add button at -670 puts it at
        // -740.
        cachedAddButtonPos = addConversations[addConversations.Count-1].transform.localPosition;
        
        delAllButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x,cachedAddButtonPos.y-gapSpaceDelAllButton,initialDelAllButtonPos.z);
        
        totalSmallView++;

        scrollView.UpdateScrollbars(true);
    }

    /// <summary>
    /// Handler for any add button, where obj is the button that was clicked. The new row goes
    /// directly below that button's row, or at the top when the button belongs to no row.
    /// </summary>
    public void onClickAddSmallScrollView(GameObject obj)
    {
        GameObject smallViewCreated = Instantiate(smallScrollViewPrefab,initialSmallViewPos,Quaternion.identity) as GameObject;

        GameObject addButtonCreated = Instantiate(addButtonPrefab,initialAddButtonPos,Quaternion.identity) as GameObject;
        UIEventListener.Get(addButtonCreated).onClick += onClickAddSmallScrollView;

        GameObject delButtonCreated = Instantiate(delButtonPrefab,initialDeleteButtonPos,Quaternion.identity) as GameObject;
        UIEventListener.Get(delButtonCreated).onClick += onClickDeleteSmallScrollView;

        smallViewCreated.transform.parent = transform;
        smallViewCreated.transform.localScale = new Vector3(1f,1f,1f);

        addButtonCreated.transform.parent = transform;
        addButtonCreated.transform.localScale = new Vector3(1f,1f,1f);

        delButtonCreated.transform.parent = transform;
        delButtonCreated.transform.localScale = new Vector3(1f,1f,1f);

        if(smallScrollViews.Count == 0)
        {
           smallViewCreated.transform.localPosition = initialSmallViewPos;
           addButtonCreated.transform.localPosition = initialAddButtonPos;
           delButtonCreated.transform.localPosition = initialDeleteButtonPos;
           smallScrollViews.Add(smallViewCreated);
           addConversations.Add(addButtonCreated);
           delConversations.Add(delButtonCreated);
        }
        else
        {
           // A result of -1 means obj is not a row's add button, such as the fixed add button
           // wired in Awake.
           int indexKey = addConversations.IndexOf(obj);

           if(indexKey == -1)
           {
              indexKey = 0;
              smallViewCreated.transform.localPosition = initialSmallViewPos;
              addButtonCreated.transform.localPosition = initialAddButtonPos;
              delButtonCreated.transform.localPosition = initialDeleteButtonPos;
              smallScrollViews.Insert(indexKey,smallViewCreated);
              addConversations.Insert(indexKey,addButtonCreated);
              delConversations.Insert(indexKey,delButtonCreated);

              // Moves every row below the inserted one, each from the already-moved row above it,
              // so the shift carries down the whole stack.
              for(int i = indexKey+1;i < smallScrollViews.Count; i++)
              {
                cachedSmallViewPos = smallScrollViews[i-1].transform.localPosition;
                smallScrollViews[i].transform.localPosition = new Vector3(cachedSmallViewPos.x, cachedSmallViewPos.y-gapSpaceSmallPanel, cachedSmallViewPos.z);
                addConversations[i].transform.localPosition = new Vector3(initialAddButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z); 
                delConversations[i].transform.localPosition = new Vector3(initialDeleteButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z);
              }
           }
           else
           {
              // Row k's add button places the new row at k+1 from row k's position. A panel at
              // -437 gives a new panel at -887 and buttons at -1120.
              cachedSmallViewPos = smallScrollViews[indexKey].transform.localPosition;
              smallViewCreated.transform.localPosition = new Vector3(cachedSmallViewPos.x,cachedSmallViewPos.y-gapSpaceSmallPanel,cachedSmallViewPos.z);
              addButtonCreated.transform.localPosition = new Vector3(initialAddButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z);
              delButtonCreated.transform.localPosition = new Vector3(initialDeleteButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z);
              smallScrollViews.Insert(indexKey+1,smallViewCreated);
              addConversations.Insert(indexKey+1,addButtonCreated);
              delConversations.Insert(indexKey+1,delButtonCreated);

              // Rows from k+2 on are each pushed down from the row above them.
              for(int i = indexKey+2;i < smallScrollViews.Count; i++)
              {
                cachedSmallViewPos = smallScrollViews[i-1].transform.localPosition;
                smallScrollViews[i].transform.localPosition = new Vector3(cachedSmallViewPos.x, cachedSmallViewPos.y-gapSpaceSmallPanel, cachedSmallViewPos.z);
                addConversations[i].transform.localPosition = new Vector3(initialAddButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z); 
                delConversations[i].transform.localPosition = new Vector3(initialDeleteButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z);
              }
            }
        }

        cachedAddButtonPos = addConversations[addConversations.Count-1].transform.localPosition;
        
        delAllButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x,cachedAddButtonPos.y-gapSpaceDelAllButton,initialDelAllButtonPos.z);
        
        // Incremented here as well, so onCreateSmallScrollView's index into the lists stays in
        // step with their length.
        totalSmallView++;

        scrollView.UpdateScrollbars(true);
    }

    public void onClickDeleteSmallScrollView(GameObject obj)
    {
        // obj must be a row's delete button; for any other object IndexOf returns -1 and the
        // indexing below throws.
        int indexKey = delConversations.IndexOf(obj);

        Destroy(smallScrollViews[indexKey]);
        Destroy(addConversations[indexKey]);
        Destroy(delConversations[indexKey]);

        smallScrollViews.RemoveAt(indexKey);
        addConversations.RemoveAt(indexKey);
        delConversations.RemoveAt(indexKey);

        // After the removal, indexKey holds what was the next row. If it is now row 0 it goes back
        // to the initial positions; otherwise it and every later row are placed from the row
        // above.
        for(int i = indexKey;i < smallScrollViews.Count; i++)
        {
            if(i-1 >= 0)
            {
               cachedSmallViewPos = smallScrollViews[i-1].transform.localPosition;
               smallScrollViews[i].transform.localPosition = new Vector3(cachedSmallViewPos.x, cachedSmallViewPos.y-gapSpaceSmallPanel, cachedSmallViewPos.z);
               addConversations[i].transform.localPosition = new Vector3(initialAddButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z); 
               delConversations[i].transform.localPosition = new Vector3(initialDeleteButtonPos.x,cachedSmallViewPos.y-gapSpaceButton,initialAddButtonPos.z);
            }
            else if(i == 0)
            {
               smallScrollViews[i].transform.localPosition = initialSmallViewPos;
               addConversations[i].transform.localPosition = initialAddButtonPos; 
               delConversations[i].transform.localPosition = initialDeleteButtonPos;
            }
        }

        // With no rows left, the delete-all button returns to its scene position; otherwise it
        // follows the last add button.
        if(smallScrollViews.Count == 0)
        {
           delAllButtonObj.transform.localPosition = initialDelAllButtonPos;
        }
        else
        {
           cachedAddButtonPos = addConversations[addConversations.Count-1].transform.localPosition;
        
           delAllButtonObj.transform.localPosition = new Vector3(initialDelAllButtonPos.x,cachedAddButtonPos.y-gapSpaceDelAllButton,initialDelAllButtonPos.z);
        }

        totalSmallView--;

        scrollView.UpdateScrollbars(true);
    }

    /// <summary>
    /// Yes handler of the confirm panel. It destroys every row, resets the lists, the counter and
    /// the delete-all button, and then destroys the confirm panel, which is the clicked button's
    /// parent.
    /// </summary>
    public void onClickDeleteAllSmallViewYes(GameObject obj)
    {
        if(smallScrollViews.Count > 0)
        {
           for(int i = 0; i < smallScrollViews.Count; i++)
           {
             Destroy(smallScrollViews[i]);
             Destroy(addConversations[i]);
             Destroy(delConversations[i]);
           }

           smallScrollViews.Clear();
           addConversations.Clear();
           delConversations.Clear();
        
           delAllButtonObj.transform.localPosition = initialDelAllButtonPos;

           totalSmallView = 0;
        }

        Destroy(obj.transform.parent.gameObject);

        scrollView.UpdateScrollbars(true);
    }

    public void onClickDeleteAllSmallViewNo(GameObject obj)
    {
        Destroy(obj.transform.parent.gameObject);
    }

    /// <summary>
    /// Creates the confirm panel under this object's grandparent, using the prefab's own position
    /// as its local position, and hooks its YesButton and NoButton children to the handlers above.
    /// The prefab needs children named ConfirmLabel, YesButton and NoButton.
    /// </summary>
    public void deleteAllSmallView()
    {
        GameObject confirmPanelCreated = Instantiate(confirmPanelPrefab,new Vector3(0f,0f,0f),Quaternion.identity) as GameObject;

        confirmPanelCreated.transform.parent = transform.parent.parent;
        confirmPanelCreated.transform.localPosition = confirmPanelPrefab.transform.position;
        confirmPanelCreated.transform.localScale = new Vector3(1f,1f,1f);
        
        UILabel confirmLabel = confirmPanelCreated.transform.FindChild("ConfirmLabel").gameObject.GetComponent<UILabel>();
        confirmLabel.text = "Are You Sure You Want To Delete All Conversations???";

        GameObject yesButton = confirmPanelCreated.transform.FindChild("YesButton").gameObject;
        UIEventListener.Get(yesButton).onClick += onClickDeleteAllSmallViewYes;

        GameObject noButton = confirmPanelCreated.transform.FindChild("NoButton").gameObject;
        UIEventListener.Get(noButton).onClick += onClickDeleteAllSmallViewNo;
    }

    /// <summary>
    /// Does the same clearing as the yes handler, but has no confirm panel to destroy.
    /// </summary>
    public void DeleteAllSmallVIewWithoutConfirm()
    {
        if(smallScrollViews.Count > 0)
        {
           for(int i = 0; i < smallScrollViews.Count; i++)
           {
             Destroy(smallScrollViews[i]);
             Destroy(addConversations[i]);
             Destroy(delConversations[i]);
           }

           smallScrollViews.Clear();
           addConversations.Clear();
           delConversations.Clear();
        
           delAllButtonObj.transform.localPosition = initialDelAllButtonPos;

           totalSmallView = 0;
        }

        scrollView.UpdateScrollbars(true);
    }
}
