/*
 * Numbers three Facebook statuses, a shorter set than FacebookFriendStatusBeta.
 */
using UnityEngine;

public enum GUI_Facebook_Status
{
    Friend = 0,
    Add_Friend = 1,
    Request_Sent = 2
}
