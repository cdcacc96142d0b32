// Plain stand-in for the game's server (not the real service): finding users, friend requests (send,
// accept, reject, reject all, list), removing friends, and the featurings a sync offers for a battle.
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    private const int FeaturingsOffered = 5;

    private void AddFriendRoutes()
    {
        Route("findUser", FindUser);
        Route("sendFriendRequest", SendFriendRequest);
        Route("acceptFriendRequest", AcceptFriendRequest);
        Route("rejectFriendRequest", r => WithUser(r, u =>
        {
            u.FriendRequests.Remove(r.Field("senderId"));
            return FriendAnswer(u, false, false);
        }));
        Route("rejectAllFriendRequests", r => WithUser(r, u =>
        {
            u.FriendRequests.Clear();
            return FriendAnswer(u, false, false);
        }));
        Route("getFriendRequests", r => WithUser(r, u => Reply.Json(new JsonObject
        {
            ["friendRequests"] = new JsonArray(u.FriendRequests.Where(users.ContainsKey).Select(id => (JsonNode)users[id].FriendJson(false)).ToArray())
        })));
        Route("removeFriend", RemoveFriend);
    }

    /// <summary>An unknown id answers with an empty body, which the client reads as "no such user".</summary>
    private Reply FindUser(Request request)
    {
        return WithUser(request, user =>
        {
            UserState found;
            if (!users.TryGetValue(request.Field("userid") ?? "", out found))
            {
                return Reply.Empty();
            }
            return Reply.Json(found.FriendJson(user.Friends.Contains(found.UserId)));
        });
    }

    /// <summary>A request to someone who already asked this user makes them friends at once; a full friend
    /// list on either side stops it.</summary>
    private Reply SendFriendRequest(Request request)
    {
        return WithUser(request, user =>
        {
            string friendId = request.Field("friendId");
            UserState friend;
            if (friendId == user.UserId)
            {
                return Reply.Error("SELF_FRIEND_REQUEST");
            }
            if (friendId == null || !users.TryGetValue(friendId, out friend))
            {
                return Reply.Error("USER_DOES_NOT_EXISTS");
            }
            if (user.Friends.Contains(friendId))
            {
                return FriendAnswer(user, false, false);
            }
            bool mineFull = user.Friends.Count >= user.FriendsLimit;
            bool theirsFull = friend.Friends.Count >= friend.FriendsLimit;
            if (mineFull || theirsFull)
            {
                return FriendAnswer(user, mineFull, theirsFull);
            }
            if (user.FriendRequests.Contains(friendId))
            {
                MakeFriends(user, friend);
            }
            else if (!friend.FriendRequests.Contains(user.UserId))
            {
                friend.FriendRequests.Add(user.UserId);
            }
            return FriendAnswer(user, false, false);
        });
    }

    private Reply AcceptFriendRequest(Request request)
    {
        return WithUser(request, user =>
        {
            string senderId = request.Field("senderId");
            UserState sender;
            if (senderId == null || !user.FriendRequests.Contains(senderId) || !users.TryGetValue(senderId, out sender))
            {
                return Reply.Error("USER_DOES_NOT_EXISTS");
            }
            bool mineFull = user.Friends.Count >= user.FriendsLimit;
            bool theirsFull = sender.Friends.Count >= sender.FriendsLimit;
            if (!mineFull && !theirsFull)
            {
                MakeFriends(user, sender);
            }
            return FriendAnswer(user, mineFull, theirsFull);
        });
    }

    private Reply RemoveFriend(Request request)
    {
        return WithUser(request, user =>
        {
            string friendId = request.Field("friendId");
            if (friendId == null || !user.Friends.Remove(friendId))
            {
                return Reply.Error("USER_DOES_NOT_EXISTS");
            }
            users[friendId].Friends.Remove(user.UserId);
            return FriendAnswer(user, false, false);
        });
    }

    private static void MakeFriends(UserState a, UserState b)
    {
        a.Friends.Add(b.UserId);
        b.Friends.Add(a.UserId);
        a.FriendRequests.Remove(b.UserId);
        b.FriendRequests.Remove(a.UserId);
    }

    private static Reply FriendAnswer(UserState user, bool mineFull, bool theirsFull)
    {
        return Reply.Json(new JsonObject
        {
            ["myFriendIsFull"] = mineFull, ["theirFriendIsFull"] = theirsFull,
            ["friendsCount"] = user.Friends.Count, ["friendRequestsCount"] = user.FriendRequests.Count
        });
    }

    /// <summary>Friends with a character to lend, and a few other users who have one.</summary>
    private void AddFeaturings(JsonObject data, UserState user)
    {
        PutEncrypted(data, "friendFeaturings", user.UserId, new JsonArray(user.Friends.Select(id => users[id])
            .Where(f => f.SharedCharacter() != null).Select(f => (JsonNode)f.FriendJson(true)).ToArray()));
        PutEncrypted(data, "featurings", user.UserId, new JsonArray(users.Values
            .Where(o => o != user && !user.Friends.Contains(o.UserId) && o.SharedCharacter() != null)
            .Take(FeaturingsOffered).Select(o => (JsonNode)o.FriendJson(false)).ToArray()));
    }
}
