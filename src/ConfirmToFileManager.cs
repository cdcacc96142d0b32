/*
 * Holds references to a confirm-to-file dialog's controls; when a popup list is clicked, a
 * coroutine waits 0.5 s of scaled time and then recalculates the dialog's scroll view bars.
 */
using UnityEngine;

public class ConfirmToFileManager : MonoBehaviour
{
    public UIScrollView scrollView;
    public UIPopupList popUpList;
    public UIPopupList popUpList2;
    public UIPopupList languageList;
    public UIInput inputBox;
    public GameObject languageObj;
    public GameObject popUpList2Obj;
    public GameObject inputBoxObj;
    public GameObject yesButtonObj;
    public GameObject noButtonObj;
    
    public void OnClickPopUpList()
    {
        StartCoroutine(DelayToUpdateConfirmFileScrollBar());
    }

    System.Collections.IEnumerator DelayToUpdateConfirmFileScrollBar()
    {
        yield return new WaitForSeconds(0.5f);
        scrollView.UpdateScrollbars();
    }
}
