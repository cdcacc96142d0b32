/*
 * Per-friend record built from a FacebookFriend: ids and name are copied once, and the status
 * starts as Friend when IsFriendInGame is true, otherwise Add_Friend. GUIFacebookFriendNoteSlot
 * writes later changes back through Status.
 */
using UnityEngine;

public class GUI_Facebook
{
    private string userId;
    private string facebookId;
    private string username = "Guest On Facebook";
    private GUI_Facebook_Status status = GUI_Facebook_Status.Add_Friend;

    public GUI_Facebook(FacebookFriend friend)
    {
        userId = friend.UserId;
        facebookId = friend.FacebookId;
        username = friend.FacebookName;

        status = friend.IsFriendInGame ? GUI_Facebook_Status.Friend : GUI_Facebook_Status.Add_Friend;
    }

    public string UserId
    {
        get { return userId; }
    }

    public string FacebookId
    {
        get { return facebookId; }
    }

    public string Username
    {
        get { return username; }
    }

    public GUI_Facebook_Status Status
    {
        get { return status; }
        set { status = value; }
    }
}
