using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SimpleJSON;

/// <summary>
/// Data behind the story editor tool: every stage and side-story stage, the fixed baton boxes it
/// offers as rewards (one per baton), and the game's in-stage and after-stage story files (one JSON
/// conversation a line, encrypted like every patch file), which it loads and saves per stage.
/// </summary>
public static class StoryEditorService {
	/// <summary>
	/// Each stage's enemies, one row a stage: id, then the enemy ids of its rounds in order, comma-separated.
	/// </summary>
	public const string stageEnemiesFilename = "StageEnemies";
	public const string sideStoryStageEnemiesFilename = "SideStoryStageEnemies";

	private static List<Stage> stages;
	private static List<SideStoryStage> sideStoryStages;
	private static Dictionary<int, FixedBatonBox> fixedBatonBoxes;

	/// <summary>
	/// Loads the stage tables on the first call.
	/// </summary>
	public static bool IsInit {
		get {
			Init();
			return stages != null;
		}
	}

	public static IEnumerable<Stage> Stages {
		get {
			Init();
			return stages;
		}
	}

	public static IEnumerable<SideStoryStage> SideStoryStages {
		get {
			Init();
			return sideStoryStages;
		}
	}

	public static Dictionary<int, FixedBatonBox> FixedBatonBoxes {
		get {
			// Built once; batons added to the repository later are not picked up.
			if (fixedBatonBoxes == null) {
				fixedBatonBoxes = new Dictionary<int, FixedBatonBox>();
				foreach (BatonDetails baton in BatonDetailsRepositoryFactory.Get().FindAll()) {
					// The box id is the baton id, so the table key is both.
					fixedBatonBoxes[baton.id] = new FixedBatonBox(baton.id, baton.name, baton.id);
				}
			}
			return fixedBatonBoxes;
		}
	}

	public static void LoadInStageConversations(Stage stage, StoryEvent storyEvent, int phantomKeySequence, Action<string, List<StoryConversation>> callback) {
		Load(() => InStageStoryRepositoryFactory.Get().FindByStageAndPhantomKeySequenceAndEvent(stage, phantomKeySequence, storyEvent), callback);
	}

	public static void LoadSideStoryInStageConversations(SideStoryStage stage, StoryEvent storyEvent, int phantomKeySequence, Action<string, List<StoryConversation>> callback) {
		Load(() => InStageStoryRepositoryFactory.GetSideStory().FindByStageAndPhantomKeySequenceAndEvent(stage, phantomKeySequence, storyEvent), callback);
	}

	public static void LoadAfterStageConversations(Stage stage, Action<string, List<StoryConversation>> callback) {
		Load(() => AfterStageStoryRepositoryFactory.Get().FindByStageId(stage.Id), callback);
	}

	public static void LoadSideStoryAfterStageConversations(SideStoryStage stage, Action<string, List<StoryConversation>> callback) {
		Load(() => AfterStageStoryRepositoryFactory.GetSideStory().FindByStageId(stage.Id), callback);
	}

	public static void SaveInStageConversations(Stage stage, StoryEvent storyEvent, int phantomKeySequence, List<StoryConversation> conversations, Action<string> callback) {
		Save(InStageStoryRepositoryFactory.inStageStoryFilename, stage.Id, storyEvent, phantomKeySequence, conversations, callback);
	}

	public static void SaveSideStoryInStageConversations(SideStoryStage stage, StoryEvent storyEvent, int phantomKeySequence, List<StoryConversation> conversations, Action<string> callback) {
		Save(InStageStoryRepositoryFactory.sideStoryInStageStoryFilename, stage.Id, storyEvent, phantomKeySequence, conversations, callback);
	}

	public static void SaveAfterStageConversations(Stage stage, List<StoryConversation> conversations, Action<string> callback) {
		// After-stage saves pass NONE, so Save replaces every line of the stage, whatever its
		// event.
		Save(AfterStageStoryRepositoryFactory.afterStageStoryFilename, stage.Id, StoryEvent.NONE, 0, conversations, callback);
	}

	public static void SaveSideStoryAfterStageConversations(SideStoryStage stage, List<StoryConversation> conversations, Action<string> callback) {
		Save(AfterStageStoryRepositoryFactory.sideStoryAfterStageStoryFilename, stage.Id, StoryEvent.NONE, 0, conversations, callback);
	}

	private static void Init() {
		if (stages != null) {
			return;
		}
		StageRepository stageRepository = new FlatFileStageRepository();
		// If a load throws part way, stages stays set to the rows read so far, and Init never runs
		// again.
		stages = new List<Stage>();
		Dictionary<int, List<int>> enemies = ReadEnemies(stageEnemiesFilename);
		// Only the first field of each row, the stage id, is used; the repository supplies the
		// stage itself.
		foreach (FieldSet row in Player.ParseEncryptedFile(Keys.GetPathFilePath(FlatFileStageRepository.stageDetailsFilename), 10)) {
			Stage stage = stageRepository.FindById(row.GetInt(0));
			// A stage with no row in the enemies file throws KeyNotFoundException here.
			stage.PhantomKeys = enemies[stage.Id];
			stages.Add(stage);
		}
		SideStoryStageRepository sideStoryRepository = new FlatFileSideStoryStageRepository();
		sideStoryStages = new List<SideStoryStage>();
		enemies = ReadEnemies(sideStoryStageEnemiesFilename);
		foreach (FieldSet row in Player.ParseEncryptedFile(Keys.GetPathFilePath(FlatFileSideStoryStageRepository.sideStoryStageDetailsFilename), 8)) {
			SideStoryStage stage = sideStoryRepository.FindSideStoryStageById(row.GetInt(0));
			stage.PhantomKeys = enemies[stage.Id];
			sideStoryStages.Add(stage);
		}
	}

	private static Dictionary<int, List<int>> ReadEnemies(string filename) {
		var enemies = new Dictionary<int, List<int>>();
		foreach (FieldSet row in Player.ParseEncryptedFile(Keys.GetPathFilePath(filename), 2)) {
			// An empty or non-numeric enemy list throws FormatException in int.Parse; a repeated
			// stage id keeps its last row.
			enemies[row.GetInt(0)] = new List<int>(Array.ConvertAll(row.GetString(1).Split(','), int.Parse));
		}
		return enemies;
	}

	private static void Load(Func<List<StoryConversation>> find, Action<string, List<StoryConversation>> callback) {
		List<StoryConversation> conversations;
		try {
			// Any failure in the lookup reaches the callback as its message with an empty list; it
			// is not rethrown.
			conversations = find();
		}
		catch (Exception e) {
			callback(e.Message, new List<StoryConversation>());
			return;
		}
		// The callback is outside the try, so an exception thrown by the callback itself
		// propagates instead of being reported as a load error.
		callback(null, conversations);
	}

	/// <summary>
	/// Replaces the stage's lines (for in-stage files, those of the event and phantom key sequence)
	/// with the given conversations; the file's other lines are kept as they are.
	/// </summary>
	private static void Save(string filename, int stageId, StoryEvent storyEvent, int phantomKeySequence, List<StoryConversation> conversations, Action<string> callback) {
		string path = Keys.GetPathFilePath(filename);
		var lines = new StringBuilder();
		if (File.Exists(path)) {
			using (var reader = new StringReader(Player.DecryptFile(path))) {
				string line;
				while ((line = reader.ReadLine()) != null) {
					// Blank lines are dropped, so every save also removes them from the file.
					if (string.IsNullOrEmpty(line)) {
						continue;
					}
					JSONNode node = JSON.Parse(line);
					// A line without storyEvent counts as NONE.
					StoryEvent lineEvent = node["storyEvent"] != null ? ((string) node["storyEvent"]).Parse<StoryEvent>() : StoryEvent.NONE;
					// Lines of other stages are always kept. For an in-stage save, lines of the
					// same stage with another event or sequence are also kept. Example: saving
					// stage 5, BEFORE_ENEMY, sequence 2 keeps stage 5's AFTER_ENEMY lines.
					if (node["stageId"].AsInt != stageId || (storyEvent != StoryEvent.NONE
						&& (lineEvent != storyEvent || node["phantomKeySequence"].AsInt != phantomKeySequence))) {
						lines.Append(line).Append('\n');
					}
				}
			}
		}
		foreach (StoryConversation conversation in conversations) {
			// The given conversations are changed in place to carry this stage, event and
			// sequence.
			conversation.StageId = stageId;
			conversation.StoryEvent = storyEvent;
			conversation.PhantomKeySequence = phantomKeySequence;
			lines.Append(conversation.ToJSON().ToString()).Append('\n');
		}
		// The whole file is rewritten: kept lines stay in their old order, and the new ones come
		// at the end.
		Player.EncryptToFile(path, Encoding.UTF8.GetBytes(lines.ToString()));
		// Unlike Load, errors here are not caught; the callback is called only after the file is
		// written.
		callback("saved " + conversations.Count + " conversations to " + filename);
	}
}
