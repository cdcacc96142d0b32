using UnityEngine;

/// <summary>
/// Main menu of the "more" screen: gift box, lucky slot, announcements and the hall of the
/// orchestra.
/// </summary>
public class GUIMoreMainMenuPanel : GUIMoreMenuPanel
{
    public enum MenuType
    {
        Gift_Box,
        Lucky_Slot,
        Announcement,
        Hall_Of_Orch
    }

    public GameObject giftBoxPanelPrefab;
    public GameObject luckySlotPanelPrefab;
    public GameObject announcePanelPrefab;

    protected override GUIHeadTitleBarMainPanel.PanelType TitleType
    {
        get { return GUIHeadTitleBarMainPanel.PanelType.More; }
    }

    /// <summary>
    /// Back from the menu leaves the "more" screen for the main map.
    /// </summary>
    protected override System.Action BackTarget()
    {
        return delegate { myManager.MoreMainPanel.OnCloseFinished(true); };
    }

    protected override void OpenPage(int _index)
    {
        // The index follows the order of menuButtons. An index with no case leaves
        // onInsideCloseFinished unchanged, so no new page opens.
        switch ((MenuType)_index)
        {
            case MenuType.Gift_Box:
                // Each page is created as a sibling of this menu, under the same parent, so it
                // remains after this menu destroys itself.
                GUIGiftBoxMorePanel giftBox = FunctionBeta.CreatePrefab<GUIGiftBoxMorePanel>(giftBoxPanelPrefab, transform.parent);
                NGUITools.SetLayer(giftBox.gameObject, gameObject.layer);
                onInsideCloseFinished = delegate { giftBox.FadeIn(); };
                break;
            case MenuType.Lucky_Slot:
                GUILuckySlotMorePanel luckySlot = FunctionBeta.CreatePrefab<GUILuckySlotMorePanel>(luckySlotPanelPrefab, transform.parent);
                NGUITools.SetLayer(luckySlot.gameObject, gameObject.layer);
                onInsideCloseFinished = delegate { luckySlot.FadeIn(); };
                break;
            case MenuType.Announcement:
                GUIMoreAnnounceMainPanel announce = FunctionBeta.CreatePrefab<GUIMoreAnnounceMainPanel>(announcePanelPrefab, transform.parent);
                NGUITools.SetLayer(announce.gameObject, gameObject.layer);
                onInsideCloseFinished = delegate { announce.FadeIn(); };
                break;
            case MenuType.Hall_Of_Orch:
                // The root creates the hall menu under widgetPanels and already gives it the
                // root's layer.
                GUIMoreHallOfOrchMenuPanel hallMenu = myManager.MoreMainPanel.CreateHallOfOrcPanel();
                onInsideCloseFinished = delegate { hallMenu.FadeIn(); };
                break;
        }
    }
}
