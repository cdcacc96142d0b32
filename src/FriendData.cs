/*
 * Holds one friend record whose identity is its userId alone: Equals, GetHashCode and ToString all
 * use only that field. FriendOperationResponse carries two read-only flags telling whether the
 * friend list on each side is full.
 */
using UnityEngine;

public class FriendData
{
	public string username;
	public string userId;
	public string facebookId;
	public int level;
	public Character shared;
	public bool isFriend;

	#region implemented abstract members of object
	public override bool Equals (object obj)
	{
		if (obj == this)
		{
			return true;
		}
		if (obj != null && obj is FriendData)
		{
			FriendData other = (FriendData) obj;
			// Records with the same userId are equal even when level or other fields differ;
			// other.userId must be non-null.
			return other.userId.Equals (this.userId);
		}
		return false;
	}
	public override int GetHashCode ()
	{
		// Hashing only userId keeps equal records in the same hash bucket.
		return Hash.HashObject (17, this.userId);
	}
	public override string ToString ()
	{
		return userId;
	}
	#endregion
}

public class FriendOperationResponse
{
	public FriendOperationResponse(bool myFriendIsFull, bool theirFriendIsFull)
	{
		MyFriendIsFull = myFriendIsFull;
		TheirFriendIsFull = theirFriendIsFull;
	}

	public bool MyFriendIsFull
	{
		get;
		private set;
	}
	public bool TheirFriendIsFull
	{
		get;
		private set;
	}

}
