/*
 * Supplies a fixed IStage for the game tutorial: id -3, one round, no stamina or cost, a localized
 * title and chapter name, and the tutorial scene name taken from the SceneLoader singleton.
 */
using UnityEngine;

public class GameTutorialStage : IStage {
    public GameTutorialStage() {}

    public int Id {
        get {
            return -3;
        }
    }

    public string Name {
        get {
            return Localization.Get("game_tutorial_title");
        }
    }

    public int Rounds {
        get {
            return 1;
        }
    }

    public int Stamina {
        get {
            return 0;
        }
    }

    public string ChapterName {
        get {
            return Localization.Get("game_tutorial_chapter_name");
        }
    }

    public string ConfigResource {
        get {
            return DynamicSingleton<SceneLoader>.Instance.gameTutorialScene;
        }
    }

    public StageType StageType {
        get {
            return StageType.GameTutorial;
        }
    }

    public ExcludeType ExcludeType {
        get {
            return ExcludeType.None;
        }
    }

    /// <summary>
    /// Never reported as current, whatever the progress.
    /// </summary>
    public bool IsCurrentStage(UserProgress userProgress) {
        return false;
    }

    public int FixedCost {
        get {
            return 0;
        }
    }

    /// <summary>
    /// Reports no fixed cost, with FixedCost left at 0.
    /// </summary>
    public bool IsFixedCost {
        get {
            return false;
        }
    }
}
