/*
 * A plain data holder for a Facebook friend's ids, name and in-game flag.
 */
using UnityEngine;

public class FacebookFriend
{
    public FacebookFriend()
    {
        
    }

    public string UserId { get; set; }
    public string FacebookId { get; set; }
    public string FacebookName { get; set; }
    public bool IsFriendInGame { get; set; }
}
