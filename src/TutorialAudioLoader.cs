/*
 * Loads tutorial voice clips from Resources under a fixed folder, keyed by character name. It
 * works through a singleton component that is found in the scene or created on first use, and Get
 * returns that same component.
 */
using UnityEngine;
using System.Collections;

public class TutorialAudioLoader : BaseMonoBehaviour, Factory<AudioLoader>, AudioLoader {

	private static TutorialAudioLoader instance;

	public static TutorialAudioLoader Instance {
		get {
			if (instance == null) {
                instance = GameObject.FindObjectOfType<TutorialAudioLoader>();
                if(instance == null) {
                    GameObject gameObject = new GameObject("TutorialAudioLoader");
                    instance = gameObject.AddComponent<TutorialAudioLoader>();
                }
			}
			return instance;
		}
	}
	
	/// <summary>
	/// Clearing the static reference makes the next Instance access find or create a live component
	/// instead of returning the destroyed one.
	/// </summary>
	void OnDestroy() {
		instance = null;
	}

    /// <summary>
    /// The load is synchronous, so the callback fires during StartCoroutine's first step, before
    /// LoadCharacterAudio returns; a missing clip logs an error and passes null.
    /// </summary>
    private IEnumerator _LoadAudio(CharacterDetails characterDetails, System.Action<AudioClip> callback) {

        AudioClip audio = Resources.Load<AudioClip>("Tutorial/Prefabs/PatchTutorial/" + characterDetails.name);
        
        if (audio == null) {
            Debug.LogError("Didn't find the audio");
            callback(null);
        } else {
            callback(audio);
        }

        yield return null;
    }


    public void LoadCharacterAudio(CharacterDetails characterDetail, System.Action<AudioClip> callback) {
        StartCoroutine(_LoadAudio(characterDetail, callback));
    }

    // 工厂模式
    public AudioLoader Get() {
        return this;
    }
}
