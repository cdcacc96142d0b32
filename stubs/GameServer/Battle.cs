// Plain stand-in for the game's server (not the real service): play (every stage type and the world boss),
// stage passed (every variant), revive, the combo statistics and the tester's test stage. A play checks that
// the stage is open, the stamina and the client's stage token, and opens a session with the enemies and drops;
// stage passed checks the session and the client's StagePassedTokenGenerator token and hands out the rewards.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    private const long SessionMillis = 7200000;
    private static readonly string[] Genres = { "Rock", "Jazz", "Classic", "Country" };

    private void AddBattleRoutes()
    {
        Route("stageDetails", r => Play(r, "Normal"));
        Route("sideStoryStageDetails", r => Play(r, "SideStory"));
        Route("dailyEventStageDetails", r => Play(r, "DailyEvent"));
        Route("seasonEventStageDetails", r => Play(r, "SeasonEvent"));
        Route("unlockableEventStageDetails", r => Play(r, "UnlockableEvent"));
        Route("oneTimeEventStageDetails", r => Play(r, "OneTimeEvent"));
        Route("worldBoss", r => Play(r, "WorldBoss"));
        Route("stagePassed", r => StagePassed(r, "Normal"));
        Route("sideStoryStagePassed", r => StagePassed(r, "SideStory"));
        Route("dailyEventStagePassed", r => StagePassed(r, "DailyEvent"));
        Route("seasonEventStagePassed", r => StagePassed(r, "SeasonEvent"));
        Route("unlockableEventStagePassed", r => StagePassed(r, "UnlockableEvent"));
        Route("oneTimeEventStagePassed", r => StagePassed(r, "OneTimeEvent"));
        Route("worldBossStagePassed", WorldBossStagePassed);
        Route("revive", Revive);
        Route("comboPerMinute", r => WithUser(r, u => { u.ComboPerMinute = r.Int("comboPerMinute"); return Reply.Empty(); }));
        Route("testStage", TestStage);
    }

    /// <summary>The stage a play asks for, if the user may play it now; null otherwise.</summary>
    private StageRow OpenStage(UserState user, Request request, string kind, out int eventId)
    {
        eventId = 0;
        if (kind == "Normal")
        {
            StageRow stage;
            return tables.Stages.TryGetValue(request.PathInt(), out stage) && stage.GlobalSequence <= user.LastPassedStageGlobalSequence + 1 ? stage : null;
        }
        if (kind == "SideStory")
        {
            StageRow stage;
            if (!tables.SideStoryStages.TryGetValue(request.PathInt(), out stage))
            {
                return null;
            }
            int passed;
            int last = user.SideStoryProgress.TryGetValue(stage.Owner, out passed) ? tables.SideStoryStages[passed].GlobalSequence : 0;
            StageRow next = tables.SideStoryStages.Values.Where(s => s.Owner == stage.Owner && s.GlobalSequence > last).OrderBy(s => s.GlobalSequence).FirstOrDefault();
            return next == null || stage.GlobalSequence <= next.GlobalSequence ? stage : null;
        }
        EventRow row = OpenEvent(user, request.PathInt(), kind);
        if (row == null)
        {
            return null;
        }
        eventId = row.Id;
        if (kind == "OneTimeEvent")
        {
            return user.OneTimeEventCompleted.Contains(row.Id) ? null : row.Stages.FirstOrDefault();
        }
        int progress;
        EventProgress(user, kind).TryGetValue(row.Id, out progress);
        int stageId = request.Int("stage");
        return row.Stages.FirstOrDefault(s => s.Id == stageId && s.Sequence <= progress + 1);
    }

    /// <summary>An event of the kind that runs now: the server's events always, an unlockable one once its
    /// unlock stage is passed.</summary>
    private EventRow OpenEvent(UserState user, int eventId, string kind)
    {
        EventRow row;
        if (!tables.Events.TryGetValue(eventId, out row) || !string.Equals(row.Kind + "Event", kind, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        if (row.Kind == "unlockable")
        {
            StageRow unlock;
            if (!tables.Stages.TryGetValue(row.UnlockStageId, out unlock) || unlock.GlobalSequence > user.LastPassedStageGlobalSequence)
            {
                return null;
            }
        }
        return row;
    }

    private static Dictionary<int, int> EventProgress(UserState user, string kind)
    {
        switch (kind)
        {
            case "DailyEvent":
                return user.DailyEventProgress;
            case "SeasonEvent":
                return user.SeasonEventProgress;
            default:
                return user.UnlockableEventProgress;
        }
    }

    private Reply Play(Request request, string kind)
    {
        return WithUser(request, user =>
        {
            int eventId = 0;
            StageRow stage = kind == "WorldBoss" ? WorldBossStage() : OpenStage(user, request, kind, out eventId);
            if (stage == null)
            {
                return Reply.Error("STAGE_UNAVAILABLE");
            }
            if (kind == "WorldBoss" ? user.LeaderboardStamina < 1 : user.Stamina < stage.Stamina)
            {
                return Reply.Error("NOT_ENOUGH_STAMINA");
            }
            string featuringId = request.Field("featuringId");
            ExtraDrops extraDrops = new ExtraDrops
            {
                PhantomKeyCard = request.Float("extraDrops.phantomKeyCard"), Baton = request.Float("extraDrops.baton"), Item = request.Float("extraDrops.item")
            };
            FriendData featuring = featuringId == null ? null : new FriendData { userId = featuringId };
            if (request.Field("token") != StageSelectedTokenGenerator.Generate(user.UserId, UserSalt(user.UserId), extraDrops, featuring, request.Long("expires")))
            {
                return Reply.Error("INVALID_HASH");
            }
            if (kind == "WorldBoss")
            {
                user.LeaderboardStamina--;
            }
            else
            {
                user.Stamina -= stage.Stamina;
            }
            Session session = new Session
            {
                Kind = kind, Stage = stage, EventId = eventId, Secret = Guid.NewGuid().ToString("N"), Expires = Now() + SessionMillis,
                FeaturingId = featuringId, Deck = request.Int("deck")
            };
            JsonArray enemies = Enemies(stage, kind == "WorldBoss" ? user.Level : Math.Max(1, stage.GlobalSequence), kind == "WorldBoss");
            session.EnemyDetails.AddRange(enemies.Select(e => (int)e["detailId"]));
            RollDrops(session, stage, extraDrops, kind == "WorldBoss");
            user.Session = session;
            JsonObject data = new JsonObject { ["expires"] = session.Expires, ["secret"] = session.Secret };
            if (kind == "WorldBoss")
            {
                data["damageGoal"] = (int)tables.Server["league"]["damageGoal"];
            }
            OwnedPhantomKey key = user.PhantomKeys.Values.FirstOrDefault(k => k.Decks.Contains(session.Deck));
            if (key != null)
            {
                key.Durability = Math.Max(0, key.Durability - 1);
                data["phantomKeyDurability"] = key.Durability;
            }
            PutEncrypted(data, "phantomKeys", user.UserId, enemies);
            PutEncrypted(data, "dropItems", user.UserId, new JsonArray(session.Drops.Select(d => (JsonNode)new JsonObject { ["sequence"] = d[0], ["itemType"] = d[1] }).ToArray()));
            return Reply.Json(data);
        });
    }

    private StageRow WorldBossStage()
    {
        return new StageRow { Id = (int)tables.Server["league"]["boss"], Rounds = 1, ConfigResource = (string)tables.Server["league"]["configResource"] };
    }

    /// <summary>
    /// One enemy a round, as the stage enemy tables list it (else taken in turn from the card-drop enemies
    /// starting at the stage id); the last round is the boss. Hit points and attack grow with the stage's place
    /// in the play order and with the round. The world boss is the league's boss enemy.
    /// </summary>
    private JsonArray Enemies(StageRow stage, int level, bool worldBoss)
    {
        List<EnemyRow> pool = tables.Enemies.Values.Where(e => e.CardDrop).OrderBy(e => e.Id).ToList();
        JsonArray enemies = new JsonArray();
        for (int round = 1; round <= Math.Max(1, stage.Rounds); round++)
        {
            int detailId = worldBoss ? stage.Id : stage.Enemies != null ? stage.Enemies[round - 1] : pool[(stage.Id - 1 + round - 1) % pool.Count].Id;
            JsonObject behaviour = new JsonObject { ["atk"] = 10 * level + 5 * round, ["cd"] = round == stage.Rounds ? 2.5 : 3.0 };
            JsonNode skill = tables.Server["enemySkills"].AsArray().FirstOrDefault(s => (int)s["enemy"] == detailId);
            if (skill != null)
            {
                behaviour["skill"] = new JsonObject { ["id"] = skill["id"].DeepClone(), ["skillTemplate"] = skill["skillTemplate"].DeepClone(), ["parameters"] = skill["parameters"].DeepClone() };
            }
            JsonObject enemy = new JsonObject
            {
                ["id"] = round, ["detailId"] = detailId, ["genre"] = Genres[(detailId - 1) % Genres.Length],
                ["behaviours"] = new JsonArray(behaviour)
            };
            if (worldBoss)
            {
                enemy["worldBoss"] = true;
                enemy["atkIncreaseTurns"] = 3;
                enemy["atkIncreaseRate"] = 0.1;
            }
            else
            {
                enemy["hp"] = 150 * level * round;
                enemy["boss"] = round == stage.Rounds;
            }
            enemies.Add(enemy);
        }
        return enemies;
    }

    /// <summary>The boss drops its phantom key card; the first round may drop an item bag (half the time,
    /// plus the item bonus) and a copper baton box (the baton bonus).</summary>
    private void RollDrops(Session session, StageRow stage, ExtraDrops extraDrops, bool worldBoss)
    {
        if (worldBoss)
        {
            return;
        }
        if (random.NextDouble() < 0.5 + extraDrops.Item)
        {
            session.Drops.Add(new[] { 1, (int)DropItemType.ItemBag });
        }
        if (random.NextDouble() < extraDrops.Baton)
        {
            session.Drops.Add(new[] { 1, (int)DropItemType.CopperBatonBox });
        }
        session.Drops.Add(new[] { Math.Max(1, stage.Rounds), (int)DropItemType.PhantomKeyCard });
    }

    private Session OpenSession(UserState user, string kind)
    {
        Session session = user.Session;
        return session != null && session.Kind == kind && session.Expires > Now() ? session : null;
    }

    /// <summary>
    /// Rewards: coins and exp from the stage's stamina, raised by the extra percents; the exp goes to the user
    /// and to each character of the deck; the session's drops come into the inventory; a first pass moves the
    /// progress on and pays the stage's rewards; the featuring user earns a featuring point.
    /// </summary>
    private Reply StagePassed(Request request, string kind)
    {
        return WithInventory(request, user =>
        {
            Session session = OpenSession(user, kind);
            if (session == null)
            {
                return Reply.Error("GAME_SESSION_DOES_NOT_EXISTS");
            }
            int combo = request.Int("combo");
            double extraExp = Player.RoundPercent(request.Float("extraExp"));
            double extraCoins = Player.RoundPercent(request.Float("extraCoins"));
            string token = StagePassedTokenGenerator.Generate(user.UserId, session.FeaturingId, session.Secret, UserSalt(user.UserId), combo, request.Int("current") == 1, extraExp, extraCoins);
            if (request.Field("token") != token)
            {
                return Reply.Error("INVALID_HASH");
            }
            user.Session = null;
            StageRow stage = session.Stage;
            int coins = (int)(stage.Stamina * 25 * (1 + extraCoins));
            int exp = (int)(stage.Stamina * 10 * (1 + extraExp));
            user.Coins += coins;
            user.HighestCombo = Math.Max(user.HighestCombo, combo);
            JsonArray userLevelUps = UserExp(user, exp);
            JsonObject characterLevelUps = new JsonObject();
            foreach (OwnedCharacter character in user.Characters.Values.Where(c => c.DeckPositions.Any(p => p[0] == session.Deck)))
            {
                characterLevelUps[character.Id.ToString()] = CharacterExp(character, exp);
            }
            bool firstPass = session.Kind == "Normal" && stage.GlobalSequence > user.LastPassedStageGlobalSequence;
            AdvanceProgress(user, session);
            UserState featuring;
            if (session.FeaturingId != null && users.TryGetValue(session.FeaturingId, out featuring))
            {
                featuring.PendingFeaturingPoint += tables.ServerInt("rewards", "featuringPoint");
            }
            JsonObject data = new JsonObject
            {
                ["coins"] = coins, ["exp"] = exp, ["userProgressHash"] = (string)user.ProgressJson()["hash"], ["stageRewards"] = new JsonArray()
            };
            PutEncrypted(data, "characterLevelUpInfos", user.UserId, characterLevelUps);
            PutEncrypted(data, "userLevelUpInfos", user.UserId, userLevelUps);
            PutEncrypted(data, "itemDrops", user.UserId, DropItems(user, session));
            if (firstPass)
            {
                JsonArray items = new JsonArray();
                AddStageRewards(data, user, stage.Id, items);
                StoryRewards(data, user, stage.Id, items);
                data["itemRewards"] = items;
            }
            return Reply.Json(data);
        });
    }

    /// <summary>The stage's rows of the stage reward table: coins, chips and diamonds go to the balances, items
    /// into the inventory (listed in items); all rows are sent as stageRewards for the prize panel.</summary>
    private void AddStageRewards(JsonObject data, UserState user, int stageId, JsonArray items)
    {
        JsonNode rows = tables.Server["stageRewards"][stageId.ToString()];
        if (rows == null)
        {
            return;
        }
        foreach (JsonNode row in rows.AsArray())
        {
            int number = (int)row["number"];
            if (!user.AddCurrency((string)row["giftBoxType"], number))
            {
                items.Add(AddItem(user, (int)row["itemId"], number).ToJson());
            }
        }
        data["stageRewards"] = rows.DeepClone();
    }

    /// <summary>What the stage's after-stage story hands the player on its first pass (the story shows it); its
    /// items are listed in items.</summary>
    private void StoryRewards(JsonObject data, UserState user, int stageId, JsonArray items)
    {
        JsonArray characters = new JsonArray(), keys = new JsonArray(), batons = new JsonArray();
        foreach (JsonNode message in tables.AfterStageStories.Where(s => (int)s["stageId"] == stageId).SelectMany(s => s["messages"].AsArray()))
        {
            foreach (JsonNode reward in Rewards(message, "characterRewards")) characters.Add(AddCharacter(user, (int)reward["itemId"]).ToJson());
            foreach (JsonNode reward in Rewards(message, "phantomKeyRewards")) keys.Add(AddPhantomKey(user, (int)reward["itemId"]).ToJson());
            foreach (JsonNode reward in Rewards(message, "batonRewards")) batons.Add(AddBaton(user, (int)reward["itemId"]).ToJson());
            foreach (JsonNode reward in message["itemRewards"]?.AsArray() ?? new JsonArray()) items.Add(AddItem(user, (int)reward["itemId"], (int)reward["number"]).ToJson());
            user.Diamonds += (int?)message["diamondReward"] ?? 0;
        }
        PutEncrypted(data, "characterRewards", user.UserId, characters);
        PutEncrypted(data, "phantomKeyRewards", user.UserId, keys);
        PutEncrypted(data, "batonRewards", user.UserId, batons);
    }

    /// <summary>Each reward of the kind, once per its number.</summary>
    private static IEnumerable<JsonNode> Rewards(JsonNode message, string kind)
    {
        return (message[kind]?.AsArray() ?? new JsonArray()).SelectMany(reward => Enumerable.Repeat(reward, (int)reward["number"]));
    }

    private void AdvanceProgress(UserState user, Session session)
    {
        StageRow stage = session.Stage;
        switch (session.Kind)
        {
            case "Normal":
                if (stage.GlobalSequence > user.LastPassedStageGlobalSequence)
                {
                    user.LastPassedStageId = stage.Id;
                    user.LastPassedStageGlobalSequence = stage.GlobalSequence;
                }
                break;
            case "SideStory":
                int passed;
                if (!user.SideStoryProgress.TryGetValue(stage.Owner, out passed) || tables.SideStoryStages[passed].GlobalSequence < stage.GlobalSequence)
                {
                    user.SideStoryProgress[stage.Owner] = stage.Id;
                }
                break;
            case "OneTimeEvent":
                user.OneTimeEventCompleted.Add(session.EventId);
                break;
            default:
                Dictionary<int, int> progress = EventProgress(user, session.Kind);
                int done;
                progress.TryGetValue(session.EventId, out done);
                progress[session.EventId] = Math.Max(done, stage.Sequence);
                break;
        }
    }

    /// <summary>One entry per level the exp fills, then the level reached with the exp left (the result screen
    /// counts up through them). Each level reached refills the stamina and raises its maximum and the reputation.</summary>
    private JsonArray UserExp(UserState user, int exp)
    {
        JsonArray levelUps = new JsonArray();
        user.Exp += exp;
        while (user.Exp >= user.NextLevelExp)
        {
            levelUps.Add(UserLevel(user, user.NextLevelExp));
            user.Exp -= user.NextLevelExp;
            user.Level++;
            user.NextLevelExp = 100 * user.Level;
            user.MaxStamina++;
            user.Stamina = Math.Max(user.Stamina, user.MaxStamina);
            user.MaxReputation++;
        }
        levelUps.Add(UserLevel(user, user.Exp));
        return levelUps;
    }

    private static JsonObject UserLevel(UserState user, int exp)
    {
        return new JsonObject
        {
            ["level"] = user.Level, ["exp"] = exp, ["nextLevelExp"] = user.NextLevelExp, ["stamina"] = user.MaxStamina, ["reputation"] = user.MaxReputation
        };
    }

    /// <summary>One entry per level the exp fills, the last one holding the level reached and the exp left; at
    /// the details' max level the exp stops.</summary>
    private JsonArray CharacterExp(OwnedCharacter character, int exp)
    {
        int maxLevel = tables.Characters[character.DetailId].MaxLevel;
        JsonArray steps = new JsonArray();
        character.Exp += exp;
        while (character.Level < maxLevel && character.Exp >= character.NextLevelExp)
        {
            steps.Add(new JsonObject { ["level"] = character.Level, ["exp"] = character.NextLevelExp, ["nextLevelExp"] = character.NextLevelExp });
            character.Exp -= character.NextLevelExp;
            character.Level++;
            character.NextLevelExp = CharacterNextLevelExp(character.Level);
        }
        if (character.Level >= maxLevel)
        {
            character.Exp = 0;
        }
        steps.Add(new JsonObject { ["level"] = character.Level, ["exp"] = character.Exp, ["nextLevelExp"] = character.NextLevelExp });
        return steps;
    }

    /// <summary>What the session's drops turn into: the boss's key card, a random item from the bag, a
    /// copper-box baton.</summary>
    private JsonObject DropItems(UserState user, Session session)
    {
        JsonArray keys = new JsonArray();
        JsonArray items = new JsonArray();
        JsonArray slots = new JsonArray();
        JsonArray batons = new JsonArray();
        foreach (int[] drop in session.Drops)
        {
            switch ((DropItemType)drop[1])
            {
                case DropItemType.PhantomKeyCard:
                    keys.Add(AddPhantomKey(user, session.EnemyDetails[drop[0] - 1]).ToJson());
                    break;
                case DropItemType.ItemBag:
                    int itemId = tables.Items.Keys.OrderBy(id => id).ElementAt(random.Next(tables.Items.Count));
                    items.Add(itemId);
                    slots.Add(AddItem(user, itemId, 1).ToJson());
                    break;
                default:
                    int batonId = tables.Batons.Values.Where(b => b.Stars == 1).Select(b => b.Id).DefaultIfEmpty(tables.Batons.Keys.Min()).First();
                    batons.Add(AddBaton(user, batonId).ToJson());
                    break;
            }
        }
        return new JsonObject { ["phantomKeyCards"] = keys, ["items"] = items, ["itemSlots"] = slots, ["batons"] = batons };
    }

    /// <summary>The score counts with the league's bonus; the token is the client's WorldBossScoreTokenGenerator
    /// over score + damage with the session secret and the server salt.</summary>
    private Reply WorldBossStagePassed(Request request)
    {
        return WithUser(request, user =>
        {
            Session session = OpenSession(user, "WorldBoss");
            if (session == null)
            {
                return Reply.Error("GAME_SESSION_DOES_NOT_EXISTS");
            }
            int score = request.Int("score");
            int damage = request.Int("damage");
            if (request.Field("token") != WorldBossScoreTokenGenerator.Generate(user.UserId, session.Secret, settings.Salt, score + damage))
            {
                return Reply.Error("INVALID_HASH");
            }
            user.Session = null;
            float bonusPercent = (float)tables.Server["league"]["bonus"];
            int bonusScore = (int)(score * bonusPercent);
            user.WorldBossScore += score + bonusScore;
            user.WorldBossDamage += damage;
            return Reply.Json(new JsonObject { ["stageScore"] = score, ["bonusScore"] = bonusScore, ["bonusPercent"] = bonusPercent, ["totalScore"] = user.WorldBossScore });
        });
    }

    private Reply Revive(Request request)
    {
        return WithUser(request, user =>
        {
            if (user.Session == null || user.Session.Expires <= Now())
            {
                return Reply.Error("GAME_SESSION_DOES_NOT_EXISTS");
            }
            return Spend(user, tables.ServerInt("prices", "buyBackPrice"), () => Reply.Json(new JsonObject { ["diamonds"] = user.Diamonds }));
        });
    }

    /// <summary>Diamonds paid for something; NOT_ENOUGH_MELODIAN_STONE when short.</summary>
    private Reply Spend(UserState user, int diamonds, Func<Reply> then)
    {
        if (user.Diamonds < diamonds)
        {
            return Reply.Error("NOT_ENOUGH_MELODIAN_STONE");
        }
        user.Diamonds -= diamonds;
        user.DiamondsSpent += diamonds;
        return then();
    }

    private Reply RegisterTester(Request request)
    {
        testers.Add(request.Field("testerId"));
        UserState player;
        if (request.UserId != null && users.TryGetValue(request.UserId, out player))
        {
            testers.Add(player.UserId);
        }
        return Reply.Empty();
    }

    /// <summary>The tester's test stage: the first stage's enemies against the start characters, in the
    /// plain form RestfulTesterService reads.</summary>
    private Reply TestStage(Request request)
    {
        if (request.UserId == null || !testers.Contains(request.UserId))
        {
            return Reply.Error("USER_DOES_NOT_EXISTS");
        }
        StageRow stage = tables.Stages.Values.OrderBy(s => s.GlobalSequence).First();
        JsonObject deck = new JsonObject();
        foreach (CharacterRow row in tables.Characters.Values.Where(c => c.ParentId == 0).OrderBy(c => c.Id).GroupBy(c => c.Instrument).Select(g => g.First()))
        {
            deck[row.Instrument] = new OwnedCharacter { DetailId = row.Id, NextLevelExp = CharacterNextLevelExp(1), CreatedDate = Now() }.ToJson();
        }
        return Reply.Json(new JsonObject
        {
            ["deckCharacters"] = deck, ["phantomKeys"] = Enemies(stage, 1, false), ["dropItems"] = new JsonArray(), ["configResource"] = stage.ConfigResource,
            ["expires"] = Now() + SessionMillis, ["damageGoal"] = 0
        });
    }
}
