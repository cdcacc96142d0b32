using UnityEngine;

/// <summary>
/// Menu of the hall of the orchestra, the collection screens of the "more" screen.
/// </summary>
public class GUIMoreHallOfOrchMenuPanel : GUIMoreMenuPanel
{
    public enum MenuType
    {
        Musician
    }

    public GameObject musicianHallPanelPrefab;

    protected override GUIHeadTitleBarMainPanel.PanelType TitleType
    {
        get { return GUIHeadTitleBarMainPanel.PanelType.Hall_Of_Orch; }
    }

    /// <summary>
    /// Back from the hall menu returns to the "more" main menu.
    /// </summary>
    protected override System.Action BackTarget()
    {
        GUIMoreMainMenuPanel mainMenu = myManager.MoreMainPanel.CreateMainmenuPanel();
        return delegate { mainMenu.FadeBack(); };
    }

    protected override void OpenPage(int _index)
    {
        myManager.ShowViewHallType = (MenuType)_index;

        GUIMoreShowViewHallMusicianPanel musicianHall = FunctionBeta.CreatePrefab<GUIMoreShowViewHallMusicianPanel>(musicianHallPanelPrefab, transform.parent);
        NGUITools.SetLayer(musicianHall.gameObject, gameObject.layer);
        onInsideCloseFinished = delegate { musicianHall.FadeIn(); };
    }
}
