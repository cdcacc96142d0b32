/// <summary>
/// Numbers Facebook friend statuses explicitly, from Friend at 0 to Invited at 5.
/// </summary>
public enum FacebookFriendStatusBeta
{
    Friend = 0,
    AddFriend = 1,
    SendRequest = 2,
    Accept = 3,
    Invite = 4,
    Invited = 5
}
