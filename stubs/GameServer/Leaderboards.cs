// Plain stand-in for the game's server (not the real service): the daily, season and one-time events,
// announcements, the world boss league and its leaderboard, the combo and spent leaderboards with their
// seasons, the end of a season with its rewards, and images (a blank placeholder; there is no art).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    /// <summary>The gift box type of each part of a reward (league, leaderboard) as the tables write it.</summary>
    private static readonly Dictionary<string, string> RewardParts = new Dictionary<string, string>
    {
        ["coins"] = "COINS", ["chips"] = "CHIPS", ["diamonds"] = "DIAMONDS", ["items"] = "ITEM"
    };

    /// <summary>The running season began on the last Monday, or when the one before it ended.</summary>
    private DateTime seasonStart = DateTime.UtcNow.Date.AddDays(-(((int)DateTime.UtcNow.DayOfWeek + 6) % 7));
    private int seasonsEnded;

    /// <summary>A 1x1 transparent PNG.</summary>
    private static readonly byte[] BlankImage = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=");

    private void AddLeaderboardRoutes()
    {
        Route("getDailyEvent", r => WithUser(r, u => Reply.Json(EventsOf("daily").Select(EventJson).FirstOrDefault() ?? new JsonObject())));
        Route("getSeasonEvents", r => WithUser(r, u => Reply.Json(new JsonArray(EventsOf("season").Select(e => (JsonNode)EventJson(e)).ToArray()))));
        Route("getOneTimeEvents", r => WithUser(r, u => Reply.Json(new JsonArray(EventsOf("oneTime").Where(e => !u.OneTimeEventCompleted.Contains(e.Id)).Select(e => (JsonNode)EventJson(e)).ToArray()))));
        Route("getAnnouncements", r => WithUser(r, u => Reply.Json(Announcements())));
        Route("getWorldBossLeague", r => WithUser(r, u => Reply.Json(League())));
        Route("worldBossLeaderboard", r => WithUser(r, u => Reply.Json(WorldBossLeaderboard(u))));
        Route("comboLeaderboard", r => WithUser(r, u => Reply.Json(new JsonObject { ["ranks"] = Ranks(u, o => o.HighestCombo) })));
        Route("spentLeaderboard", r => WithUser(r, u => Reply.Json(new JsonObject { ["ranks"] = Ranks(u, o => o.DiamondsSpent) })));
        Route("comboLeaderboardSeason", r => WithUser(r, u => Reply.Json(Season("comboLeaderboard"))));
        Route("spentLeaderboardSeason", r => WithUser(r, u => Reply.Json(Season("spentLeaderboard"))));
        Route("image", r => Reply.Bytes(BlankImage, "image/png"));
    }

    /// <summary>The event lists a sync asks for with the (old) event and league flags, announcements and the
    /// world boss leaderboard.</summary>
    private void AddEvents(JsonObject data, UserState user, int flags)
    {
        if ((flags & 0x0040) != 0)
        {
            EventRow daily = EventsOf("daily").FirstOrDefault();
            if (daily != null)
            {
                data["dailyEvent"] = EventJson(daily);
            }
        }
        if ((flags & 0x0080) != 0)
        {
            data["seasonEvents"] = new JsonArray(EventsOf("season").Select(e => (JsonNode)EventJson(e)).ToArray());
        }
        if ((flags & 0x0100) != 0)
        {
            data["oneTimeEvents"] = new JsonArray(EventsOf("oneTime").Where(e => !user.OneTimeEventCompleted.Contains(e.Id)).Select(e => (JsonNode)EventJson(e)).ToArray());
        }
        if ((flags & 0x0400) != 0)
        {
            data["league"] = League();
        }
        if ((flags & 0x0800) != 0)
        {
            data["worldBossLeaderboard"] = WorldBossLeaderboard(user);
        }
        if ((flags & 0x2000) != 0)
        {
            data["announcements"] = Announcements();
        }
    }

    private IEnumerable<EventRow> EventsOf(string kind)
    {
        return tables.Events.Values.Where(e => e.Kind == kind).OrderBy(e => e.Id);
    }

    /// <summary>Every event starts today and lasts its days; the client adds one day to endTime, so it is
    /// the start of the event's last day.</summary>
    private static JsonObject EventJson(EventRow row)
    {
        return new JsonObject
        {
            ["id"] = row.Id,
            ["endTime"] = new DateTimeOffset(DateTime.UtcNow.Date.AddDays(row.Days - 1)).ToUnixTimeMilliseconds(),
            ["stages"] = new JsonArray(row.Stages.Select(s => (JsonNode)new JsonObject { ["id"] = s.Id, ["sequence"] = s.Sequence }).ToArray())
        };
    }

    private JsonArray Announcements()
    {
        return new JsonArray(tables.Server["announcements"].AsArray().Select(a => (JsonNode)new JsonObject
        {
            ["title"] = a["title"].DeepClone(), ["message"] = a["message"].DeepClone(), ["imageUrl"] = BaseUrl + "/image/" + (string)a["image"]
        }).ToArray());
    }

    /// <summary>The running season of a board (the league or a leaderboard) of the server's tables, with its
    /// rank rewards.</summary>
    private JsonObject Season(string board)
    {
        return new JsonObject
        {
            ["startTime"] = new DateTimeOffset(seasonStart).ToUnixTimeMilliseconds(),
            ["endTime"] = new DateTimeOffset(seasonStart + settings.SeasonLength).ToUnixTimeMilliseconds(),
            ["rankRewards"] = tables.Server[board]["rankRewards"].DeepClone()
        };
    }

    private JsonObject League()
    {
        JsonNode league = tables.Server["league"];
        JsonObject json = Season("league");
        foreach (string name in new[] { "configResource", "name", "lowerLevel", "upperLevel", "nextLowerLevel", "nextUpperLevel", "globalReward" })
        {
            json[name] = league[name].DeepClone();
        }
        json["seasonId"] = (int)league["seasonId"] + seasonsEnded;
        json["coverImageUrl"] = BaseUrl + "/image/league";
        return json;
    }

    /// <summary>
    /// When the running season is over: the users of each board are ranked and matched to its rank rewards,
    /// and those who hit the world boss get the league's global reward if their damage together reached the
    /// goal. The rewards become gift boxes, and each user's *Rewarded answers wait for their next sync. Then
    /// the scores reset and the next season starts.
    /// </summary>
    private void EndSeasonIfDue()
    {
        if (DateTime.UtcNow < seasonStart + settings.SeasonLength)
        {
            return;
        }
        JsonNode league = tables.Server["league"];
        RankRewarded("worldBossRankRewarded", "league", u => u.WorldBossScore);
        RankRewarded("comboLeaderboardRewarded", "comboLeaderboard", u => u.HighestCombo);
        RankRewarded("spentLeaderboardRewarded", "spentLeaderboard", u => u.DiamondsSpent);
        List<UserState> hitters = users.Values.Where(u => u.WorldBossDamage > 0).ToList();
        bool reached = hitters.Sum(u => (long)u.WorldBossDamage) >= (int)league["damageGoal"];
        foreach (UserState user in hitters)
        {
            user.Rewarded["worldBossGlobalRewarded"] = Rewarded(user, new JsonObject { ["damageGoal"] = league["damageGoal"].DeepClone() }, reached ? league["globalReward"] : null);
        }
        foreach (UserState user in users.Values)
        {
            user.WorldBossScore = user.WorldBossDamage = user.HighestCombo = user.DiamondsSpent = 0;
        }
        seasonStart = DateTime.UtcNow;
        seasonsEnded++;
    }

    /// <summary>Each ranked user's place on the board, with the rank reward whose ranks hold it, if any.</summary>
    private void RankRewarded(string name, string board, Func<UserState, int> score)
    {
        int rank = 0;
        foreach (UserState user in Ranked(score))
        {
            rank++;
            JsonNode reward = tables.Server[board]["rankRewards"].AsArray().FirstOrDefault(r => (int)r["upperRank"] <= rank && rank <= (int)r["lowerRank"]);
            JsonObject rewarded = new JsonObject { ["rank"] = rank, ["rewardLevel"] = "Stone" };
            if (reward != null)
            {
                foreach (string field in new[] { "rewardLevel", "upperRank", "lowerRank" })
                {
                    rewarded[field] = reward[field].DeepClone();
                }
            }
            user.Rewarded[name] = Rewarded(user, rewarded, reward);
        }
    }

    /// <summary>The reward's coins, chips, diamonds and items given to the user as gift boxes, and listed as
    /// the answer's rewardedRows.</summary>
    private JsonObject Rewarded(UserState user, JsonObject rewarded, JsonNode reward)
    {
        JsonArray rows = new JsonArray();
        foreach (KeyValuePair<string, string> part in RewardParts)
        {
            JsonNode node = reward == null ? null : reward[part.Key];
            JsonNode[] entries = node == null ? new JsonNode[0] : node is JsonArray ? node.AsArray().ToArray() : new[] { node };
            foreach (JsonNode row in entries)
            {
                int itemId = row["itemId"] == null ? 0 : (int)row["itemId"];
                AddGiftBox(user, part.Value, itemId, (int)row["number"]);
                rows.Add(new JsonObject { ["giftBoxType"] = part.Value, ["rewardId"] = row["rewardId"].DeepClone(), ["number"] = row["number"].DeepClone(), ["itemId"] = itemId });
            }
        }
        rewarded["rewardedRows"] = rows;
        return rewarded;
    }

    private JsonObject WorldBossLeaderboard(UserState user)
    {
        return new JsonObject
        {
            ["damageGoal"] = (int)tables.Server["league"]["damageGoal"], ["ranks"] = Ranks(user, o => o.WorldBossScore),
            ["bonus"] = (float)tables.Server["league"]["bonus"], ["bonusRemainingSeconds"] = 0
        };
    }

    /// <summary>Every user with a score above zero, best first.</summary>
    private IEnumerable<UserState> Ranked(Func<UserState, int> score)
    {
        return users.Values.Where(u => score(u) > 0).OrderByDescending(score).ThenBy(u => u.UserId, StringComparer.Ordinal);
    }

    private JsonArray Ranks(UserState viewer, Func<UserState, int> score)
    {
        JsonArray ranks = new JsonArray();
        int rank = 0;
        foreach (UserState user in Ranked(score))
        {
            ranks.Add(new JsonObject { ["user"] = user.FriendJson(viewer.Friends.Contains(user.UserId)), ["rank"] = ++rank, ["score"] = score(user) });
        }
        return ranks;
    }
}
