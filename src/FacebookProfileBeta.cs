/*
 * Holds a friend's profile picture, display name and friend status; picture and name are fixed at
 * construction, while SaveNewStatus replaces the status that Status reads back.
 */
using UnityEngine;

public class FacebookProfileBeta
{
    private Sprite image;
    private string fbName;
    private FacebookFriendStatusBeta status;

    public FacebookProfileBeta(Sprite _image, string _name, FacebookFriendStatusBeta _status)
    {
        image = _image;
        fbName = _name;
        status = _status;
    }

    public void SaveNewStatus(FacebookFriendStatusBeta _status)
    {
        status = _status;
    }

    public Sprite ProfileImage
    {
        get { return image; }
    }

    public string ProfileName
    {
        get { return fbName; }
    }

    public FacebookFriendStatusBeta Status
    {
        get { return status; }
    }
}
