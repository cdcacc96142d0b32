/*
 * Grows and shrinks a stack of item bars inside the conversation box. Each add click instantiates
 * a bar one gap below the previous bar and moves every button down by that gap. Each remove click
 * destroys the newest bar and moves the buttons back up. Button positions are copied into a reused
 * list before each shift.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConversationBoxInput : MonoBehaviour
{
    public List<GameObject> buttonGameObjs;
    public GameObject conversationBox;
    public GameObject addItemBarPrefab;

    List<GameObject> addItemBars;
    public UILabel conversationLabel;
    public UILabel characterName;
    /// <summary>
    /// Vertical spacing in local units between stacked bars, and also the distance the buttons move
    /// on each add or remove.
    /// </summary>
    float gapSpace = 33.0f;

    List<Vector3> cachedAllButtonPosition;
    int totalAddItemBar = 0;
    Vector3 initialAddItemBarPos = new Vector3(0f, 0f, 0f);

    public UIPopupList lanSelectionPopUpList;
    public UIPopupList itemBarTypePopUpList;
    public UIPopupList itemBarItemPopUpList;

    void Awake ()
    {

    }

    void Start()
    {
        addItemBars = new List<GameObject>();
        
        cachedAllButtonPosition = new List<Vector3>();

        // One slot per button so that cachedAllButtonPos can assign by index, which requires
        // buttonGameObjs to keep the count it had at Start.
        for (int i = 0; i < buttonGameObjs.Count; i++)
        {
            cachedAllButtonPosition.Add(new Vector3());
        }
    }

    void cachedAllButtonPos(List<GameObject> objs)
    {
        for (int i = 0; i < objs.Count; i++)
        {
            cachedAllButtonPosition[i] = objs[i].transform.localPosition;
        }
    }

    void setAllObjNewPosMinus(List<Vector3> poses)
    {
        for (int i = 0; i < poses.Count; i++)
        {
            buttonGameObjs[i].transform.localPosition = new Vector3(poses[i].x, poses[i].y - gapSpace, poses[i].z);
        }
    }

    void setAllObjNewPosPlus(List<Vector3> poses)
    {
        for (int i = 0; i < poses.Count; i++)
        {
            buttonGameObjs[i].transform.localPosition = new Vector3(poses[i].x, poses[i].y + gapSpace, poses[i].z);
        }
    }

    public void onClickAddItemBarButton()
    {
        GameObject newObj = Instantiate(addItemBarPrefab, initialAddItemBarPos, Quaternion.identity) as GameObject;
        newObj.transform.parent = conversationBox.transform;
        newObj.transform.localScale = new Vector3(1, 1, 1);
        // Bars stack downward from initialAddItemBarPos: with two bars already present, the new
        // bar lands at y = 0 - 33 * 2 = -66.
        newObj.transform.localPosition = new Vector3(initialAddItemBarPos.x, initialAddItemBarPos.y - gapSpace * totalAddItemBar, initialAddItemBarPos.z );

        addItemBars.Add(newObj);
        totalAddItemBar++;

        cachedAllButtonPos(buttonGameObjs);

        setAllObjNewPosMinus(cachedAllButtonPosition);
    }

    public void onClickMinusItemBarButton()
    {
        if (addItemBars.Count > 0)
        {
            // Decrementing first turns the count into the index of the newest bar, which keeps
            // totalAddItemBar equal to addItemBars.Count.
            totalAddItemBar--;

            Destroy(addItemBars[totalAddItemBar]);
            addItemBars.RemoveAt(totalAddItemBar);

            cachedAllButtonPos(buttonGameObjs);

            setAllObjNewPosPlus(cachedAllButtonPosition);
        }
    }






}
