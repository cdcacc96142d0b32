/*
 * Records which of four tutorial stages have been passed, keeping the flags in PlayerPrefs under
 * each stage's enum name. A single instance is found in the scene or created the first time it is
 * needed. The static helpers send every read and write through it, and PlayerPrefs is saved to
 * disk whenever the app's pause state changes.
 */
using UnityEngine;

/**
 * Tracks if the tutorial has been passed at least once.
 */
public class TutorialTracker : BaseMonoBehaviour
{
    public enum Tutorial
    {
        Tutorial_1,
        Tutorial_2,
        Tutorial_3,
        Tutorial_4
    }

    private static TutorialTracker instance;

    public static TutorialTracker Instance
    {
        get
        {
            if (instance == null)
            {
                // Reuses a tracker already in the scene before making a new GameObject to hold
                // one.
                instance = FindObjectOfType<TutorialTracker>();
                if (instance == null)
                {
                    GameObject obj = new GameObject("TutorialTracker");
                    instance = obj.AddComponent<TutorialTracker>();
                }
            }
            return instance;
        }
    }

    void OnDestroy()
    {
        // Clears the static reference, so the next access finds or creates a fresh tracker instead
        // of using a destroyed one.
        instance = null;
    }

    public static void MaskAsAllPassed()
    {
        TutorialTracker.Passed(TutorialTracker.Tutorial.Tutorial_1);
        TutorialTracker.Passed(TutorialTracker.Tutorial.Tutorial_2);
        TutorialTracker.Passed(TutorialTracker.Tutorial.Tutorial_3);
        TutorialTracker.Passed(TutorialTracker.Tutorial.Tutorial_4);
    }

    public static bool IsAllTutorialsPassed
    {
        get
        {
            return TutorialTracker.IsPassed(TutorialTracker.Tutorial.Tutorial_1) && TutorialTracker.IsPassed(TutorialTracker.Tutorial.Tutorial_2)
                && TutorialTracker.IsPassed(TutorialTracker.Tutorial.Tutorial_3) && TutorialTracker.IsPassed(TutorialTracker.Tutorial.Tutorial_4);
        }
    }

    public static bool AnyTutorialPassed
    {
        get
        {
            return TutorialTracker.IsPassed(TutorialTracker.Tutorial.Tutorial_1) || TutorialTracker.IsPassed(TutorialTracker.Tutorial.Tutorial_2)
                || TutorialTracker.IsPassed(TutorialTracker.Tutorial.Tutorial_3) || TutorialTracker.IsPassed(TutorialTracker.Tutorial.Tutorial_4);
        }
    }

    public static bool IsPassed(Tutorial tutorial)
    {
        return Instance._IsPassed(tutorial);
    }

    public static void Passed(Tutorial tutorial)
    {
        Instance._Passed(tutorial);
    }

    private bool _IsPassed(Tutorial tutorial)
    {
        // Only the presence of the key is checked, e.g. "Tutorial_2", not its stored value.
        return PlayerPrefs.HasKey(tutorial.ToString());
    }

    private void _Passed(Tutorial tutorial)
    {
        PlayerPrefs.SetInt(tutorial.ToString(), 1);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Runs on both pause and resume, saving PlayerPrefs to disk each time.
        PlayerPrefs.Save();
    }
}
