using UnityEngine;

/// <summary>
/// One board tab of the leaderboard screen: the selected tab shows its top sprite, and a locked
/// tab is grayed.
/// </summary>
public class GUILeaderboardDisplayTabButton : GUILeaderboardDisplayButton {

    public override void Lock()
    {
        isLocked = true;
        buttonSprite.color = Color.gray;
    }

    public override void UnLocked()
    {
        isLocked = false;
        buttonSprite.color = Color.white;
    }

    public override void Select()
    {
        isOnSelecting = true;
        topButtonSprite.enabled = true;
    }

    public override void CancelSelected()
    {
        isOnSelecting = false;
        topButtonSprite.enabled = false;
    }
}
