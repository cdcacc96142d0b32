// Plain stand-in for the game's server (not the real service): the rows of the plain data files the rules
// need (characters, enemies, batons, items, stages, events, products), read with the same columns as the
// client's FlatFile repositories, and the server's own tables (ServerTables.json: starting values, prices,
// rewards, which events run, enemy skills, store packs, announcements, the world boss league, the leaderboards).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

public sealed class CharacterRow
{
    public int Id;
    public string Instrument;
    public int MaxLevel;
    public int ParentId;
    public int Sell;
    public int EvolvePrice;
    public bool CardDrop;
}

public sealed class EnemyRow
{
    public int Id;
    public int Sell;
    public int Durability;
    public int MaxLevel;
    public bool CardDrop;
}

public sealed class BatonRow
{
    public int Id;
    public int Stars;
    public int UpgradeLevelId;
}

public sealed class ItemRow
{
    public int Sell;
}

/// <summary>A stage of any kind: its stamina, enemy count and place in the play order.</summary>
public sealed class StageRow
{
    public int Id;
    public int Sequence;
    public int Stamina;
    public int Rounds;
    public int GlobalSequence;
    /// <summary>The side story of a side-story stage.</summary>
    public int Owner;
    /// <summary>The enemy of each round, from the stage enemy tables; null for stages they don't list.</summary>
    public List<int> Enemies;
    public string ConfigResource;
}

/// <summary>An event the server runs (daily, season, one-time) or that a stage unlocks, with its stages.</summary>
public sealed class EventRow
{
    public int Id;
    public string Kind;
    public int Days;
    public int UnlockStageId;
    public List<StageRow> Stages = new List<StageRow>();
}

public sealed class GameTables
{
    private readonly string folder;

    public readonly Dictionary<int, CharacterRow> Characters = new Dictionary<int, CharacterRow>();
    public readonly Dictionary<int, EnemyRow> Enemies = new Dictionary<int, EnemyRow>();
    public readonly Dictionary<int, BatonRow> Batons = new Dictionary<int, BatonRow>();
    public readonly Dictionary<int, JsonNode> BatonUpgradeLevels = new Dictionary<int, JsonNode>();
    public readonly Dictionary<int, ItemRow> Items = new Dictionary<int, ItemRow>();
    /// <summary>Baton level-up scroll level to its item id.</summary>
    public readonly Dictionary<int, int> Scrolls = new Dictionary<int, int>();
    /// <summary>Character details id to the items (id, number) its evolution takes.</summary>
    public readonly Dictionary<int, List<int[]>> Evolutions = new Dictionary<int, List<int[]>>();
    public readonly Dictionary<int, string> BatonBoxes = new Dictionary<int, string>();
    public readonly Dictionary<int, StageRow> Stages = new Dictionary<int, StageRow>();
    public readonly Dictionary<int, StageRow> SideStoryStages = new Dictionary<int, StageRow>();
    public readonly Dictionary<int, StageRow> EventStages = new Dictionary<int, StageRow>();
    public readonly Dictionary<int, EventRow> Events = new Dictionary<int, EventRow>();
    public readonly HashSet<int> ProductDetails = new HashSet<int>();
    public readonly HashSet<int> AlternativeBgms = new HashSet<int>();
    /// <summary>The after-stage stories, one a line; their messages name what a stage's first pass gives.</summary>
    public readonly List<JsonNode> AfterStageStories = new List<JsonNode>();
    /// <summary>ServerTables.json.</summary>
    public readonly JsonObject Server;

    public GameTables(string folder)
    {
        this.folder = folder;
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ServerTables.json"))
        using (StreamReader reader = new StreamReader(stream))
        {
            Server = JsonNode.Parse(reader.ReadToEnd(), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
        }
        foreach (string[] row in Rows(FlatFileCharacterDetailsRepository.filename))
        {
            Characters[Int(row[0])] = new CharacterRow
            {
                Id = Int(row[0]), Instrument = row[3], MaxLevel = Int(row[5]), ParentId = Int(row[7]),
                Sell = Int(row[8]), EvolvePrice = Int(row[9]), CardDrop = Int(row[1]) <= 9999
            };
        }
        foreach (string[] row in Rows(FlatFileEnemyDetailsRepository.filename))
        {
            Enemies[Int(row[0])] = new EnemyRow
            {
                Id = Int(row[0]), Sell = Int(row[3]), Durability = Int(row[11]), MaxLevel = Int(row[12]), CardDrop = Int(row[1]) <= 10000
            };
        }
        foreach (string line in Lines(FlatFileBatonDetailsRepository.batonUpgradeLevelDetailsFilename))
        {
            JsonNode level = JsonNode.Parse(line);
            BatonUpgradeLevels[(int)level["id"]] = level;
        }
        foreach (string[] row in Rows(FlatFileBatonDetailsRepository.filename))
        {
            Batons[Int(row[0])] = new BatonRow { Id = Int(row[0]), Stars = Int(row[3]), UpgradeLevelId = Int(row[9]) };
        }
        foreach (string[] row in Rows(FlatFileItemDetailsRepository.filename))
        {
            Items[Int(row[0])] = new ItemRow { Sell = Int(row[5]) };
        }
        foreach (string[] row in Rows(InMemoryInventory.BATON_LEVEL_UP_SCROLL_DETAILS_FILE))
        {
            Scrolls[Int(row[1])] = Int(row[0]);
        }
        foreach (string[] row in Rows(FlatFileEvolutionItemRepository.evolutionItemFilename))
        {
            List<int[]> list;
            if (!Evolutions.TryGetValue(Int(row[0]), out list))
            {
                list = new List<int[]>();
                Evolutions[Int(row[0])] = list;
            }
            list.Add(new[] { Int(row[1]), Int(row[2]) });
        }
        foreach (string[] row in Rows(FlatFileBatonBoxDetailsRepository.filename))
        {
            BatonBoxes[Int(row[0])] = row[2];
        }
        foreach (string[] row in Rows(FlatFileInAppProductDetailRepository.filename))
        {
            ProductDetails.Add(Int(row[0]));
        }
        foreach (string[] row in Rows(FlatFileAlternativeBgmRepository.filename))
        {
            AlternativeBgms.Add(Int(row[0]));
        }
        AfterStageStories.AddRange(Lines(AfterStageStoryRepositoryFactory.afterStageStoryFilename).Select(line => JsonNode.Parse(line)));
        ReadStages();
        ReadSideStoryStages();
        ReadEvents();
    }

    /// <summary>Play order as FlatFileStageRepository builds it: chapters by sequence, regions in the
    /// order of the region file, stages by sequence.</summary>
    private void ReadStages()
    {
        Dictionary<int, int> chapterSequence = new Dictionary<int, int>();
        foreach (string[] row in Rows(FlatFileStageRepository.chapterDetailsFilename))
        {
            chapterSequence[Int(row[0])] = Int(row[2]);
        }
        List<KeyValuePair<string[], StageRow>> stages = new List<KeyValuePair<string[], StageRow>>();
        foreach (string[] row in Rows(FlatFileStageRepository.stageDetailsFilename))
        {
            StageRow stage = new StageRow { Id = Int(row[0]), Sequence = Int(row[2]), Stamina = Int(row[3]), Rounds = Int(row[7]), ConfigResource = row[8] };
            Stages[stage.Id] = stage;
            stages.Add(new KeyValuePair<string[], StageRow>(row, stage));
        }
        ReadEnemies(StoryEditorService.stageEnemiesFilename, Stages);
        List<int[]> regions = new List<int[]>();
        foreach (string[] row in Rows(FlatFileStageRepository.regionSequenceFilename))
        {
            if (chapterSequence.ContainsKey(Int(row[0])))
            {
                regions.Add(new[] { chapterSequence[Int(row[0])], Int(row[2]), Int(row[1]), Int(row[0]) });
            }
        }
        int seq = 0;
        foreach (int[] region in regions.OrderBy(r => r[0]).ThenBy(r => r[1]))
        {
            foreach (KeyValuePair<string[], StageRow> stage in stages.Where(s => Int(s.Key[4]) == region[2] && chapterSequence[Int(s.Key[5])] == region[0]).OrderBy(s => s.Value.Sequence))
            {
                stage.Value.GlobalSequence = ++seq;
            }
        }
    }

    private void ReadSideStoryStages()
    {
        Dictionary<int, int[]> chapters = new Dictionary<int, int[]>();
        foreach (string[] row in Rows(FlatFileSideStoryStageRepository.chapterDetailsFilename))
        {
            chapters[Int(row[0])] = new[] { Int(row[2]), Int(row[3]) };
        }
        foreach (string[] row in Rows(FlatFileSideStoryStageRepository.sideStoryStageDetailsFilename))
        {
            int[] chapter = chapters[Int(row[4])];
            SideStoryStages[Int(row[0])] = new StageRow
            {
                Id = Int(row[0]), Sequence = Int(row[2]), Stamina = Int(row[3]), Rounds = Int(row[6]), Owner = chapter[1],
                GlobalSequence = chapter[0] * 100 + Int(row[2])
            };
        }
        ReadEnemies(StoryEditorService.sideStoryStageEnemiesFilename, SideStoryStages);
    }

    private void ReadEnemies(string name, Dictionary<int, StageRow> stages)
    {
        foreach (string[] row in Rows(name))
        {
            stages[Int(row[0])].Enemies = row[1].Split(',').Select(Int).ToList();
        }
    }

    private void ReadEvents()
    {
        foreach (string[] row in Rows(EventStageFactoryImpl.EVENT_STAGE_DETAILS_FILENAME))
        {
            EventStages[Int(row[0])] = new StageRow { Id = Int(row[0]), Stamina = Int(row[2]), Rounds = Int(row[4]) };
        }
        Dictionary<int, string> resources = new Dictionary<int, string>();
        foreach (string[] row in Rows(EventDetailsFactoryImpl.EVENT_DETAILS_FILENAME))
        {
            resources[Int(row[0])] = row[2];
        }
        foreach (JsonNode node in Server["events"].AsArray())
        {
            EventRow row = new EventRow { Id = (int)node["id"], Kind = (string)node["kind"], Days = node["days"] != null ? (int)node["days"] : 1 };
            int sequence = 0;
            foreach (JsonNode stage in node["stages"].AsArray())
            {
                row.Stages.Add(EventStage((int)stage, ++sequence, resources[row.Id]));
            }
            Events[row.Id] = row;
        }
        foreach (string[] unlock in Rows(FlatFileUnlockableEventRepository.EVENT_DETAILS_FILENAME))
        {
            Events[Int(unlock[0])] = new EventRow { Id = Int(unlock[0]), Kind = "unlockable", UnlockStageId = Int(unlock[1]) };
        }
        foreach (string[] row in Rows(FlatFileUnlockableEventRepository.EVENT_STAGE_DETAILS_FILENAME))
        {
            EventRow owner;
            if (Events.TryGetValue(Int(row[2]), out owner))
            {
                owner.Stages.Add(EventStage(Int(row[0]), Int(row[1]), resources[owner.Id]));
                owner.Stages.Sort((a, b) => a.Sequence - b.Sequence);
            }
        }
    }

    private StageRow EventStage(int id, int sequence, string configResource)
    {
        StageRow details = EventStages[id];
        return new StageRow { Id = id, Sequence = sequence, Stamina = details.Stamina, Rounds = details.Rounds, ConfigResource = configResource };
    }

    public int ServerInt(string section, string name)
    {
        return (int)Server[section][name];
    }

    /// <summary>Non-empty lines of a plain data file.</summary>
    public IEnumerable<string> Lines(string name)
    {
        foreach (string line in File.ReadAllLines(System.IO.Path.Combine(folder, name)))
        {
            if (line.Length > 0)
            {
                yield return line;
            }
        }
    }

    private IEnumerable<string[]> Rows(string name)
    {
        return Lines(name).Select(line => line.Split('|'));
    }

    private static int Int(string text)
    {
        return int.Parse(text, CultureInfo.InvariantCulture);
    }
}
