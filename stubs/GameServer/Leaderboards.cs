// Plain stand-in for the game's server (not the real service): the daily, season and one-time events,
// announcements, the world boss league and its leaderboard, the combo and spent leaderboards with their
// seasons, and images (a blank placeholder; there is no art).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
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
        Route("comboLeaderboardSeason", r => WithUser(r, u => Reply.Json(Season(7))));
        Route("spentLeaderboardSeason", r => WithUser(r, u => Reply.Json(Season(7))));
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

    /// <summary>A season of the given days that started on the last Monday.</summary>
    private static JsonObject Season(int days)
    {
        DateTime start = DateTime.UtcNow.Date.AddDays(-(((int)DateTime.UtcNow.DayOfWeek + 6) % 7));
        return new JsonObject
        {
            ["startTime"] = new DateTimeOffset(start).ToUnixTimeMilliseconds(),
            ["endTime"] = new DateTimeOffset(start.AddDays(days)).ToUnixTimeMilliseconds()
        };
    }

    private JsonObject League()
    {
        JsonNode league = tables.Server["league"];
        JsonObject json = Season(7);
        foreach (string name in new[] { "seasonId", "configResource", "name", "lowerLevel", "upperLevel", "nextLowerLevel", "nextUpperLevel", "rankRewards", "globalReward" })
        {
            json[name] = league[name].DeepClone();
        }
        json["coverImageUrl"] = BaseUrl + "/image/league";
        return json;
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
    private JsonArray Ranks(UserState viewer, Func<UserState, int> score)
    {
        JsonArray ranks = new JsonArray();
        int rank = 0;
        foreach (UserState user in users.Values.Where(u => score(u) > 0).OrderByDescending(score).ThenBy(u => u.UserId, StringComparer.Ordinal))
        {
            ranks.Add(new JsonObject { ["user"] = user.FriendJson(viewer.Friends.Contains(user.UserId)), ["rank"] = ++rank, ["score"] = score(user) });
        }
        return ranks;
    }
}
