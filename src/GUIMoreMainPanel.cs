using System;
using UnityEngine;

/// <summary>
/// Root of the "more" screen: builds its main menu on fade-in and creates the menus the pages go
/// back to, under widgetPanels.
/// </summary>
public class GUIMoreMainPanel : MonoBehaviour
{
    public Transform widgetPanels;
    public GameObject mainmenuPanelPrefab;
    public GameObject hallOfOrchPanelPrefab;

    public Action<bool> onCloseFinished;

    public void FadeIn()
    {
        GUIMoreMainMenuPanel mainMenu = CreateMainmenuPanel();
        gameObject.SetActive(true);
        mainMenu.FadeIn();
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the callback still runs on a live object.
    /// With no listener, a true flag sends the game back to the beginning.
    /// </summary>
    public void OnCloseFinished(bool _isTomainmap)
    {
        GUIServiceBackgroundManager myManager = Singleton<GUIServiceBackgroundManager>.Instance;

        Destroy(gameObject);
        myManager.MoreMainPanel = null;

        if (onCloseFinished != null)
        {
            onCloseFinished(_isTomainmap);
        }
        else if (_isTomainmap)
        {
            myManager.BackToBeginning();
        }
    }

    public GUIMoreMainMenuPanel CreateMainmenuPanel()
    {
        GUIMoreMainMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIMoreMainMenuPanel>(mainmenuPanelPrefab, widgetPanels);
        NGUITools.SetLayer(mainMenu.gameObject, gameObject.layer);
        return mainMenu;
    }

    public GUIMoreHallOfOrchMenuPanel CreateHallOfOrcPanel()
    {
        GUIMoreHallOfOrchMenuPanel hallMenu = FunctionBeta.CreatePrefab<GUIMoreHallOfOrchMenuPanel>(hallOfOrchPanelPrefab, widgetPanels);
        NGUITools.SetLayer(hallMenu.gameObject, gameObject.layer);
        return hallMenu;
    }
}
