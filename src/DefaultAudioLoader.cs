/*
 * Loads a character's audio clip on a coroutine and hands it to a callback. Instance returns the
 * loader already in the scene, or creates a GameObject carrying one. OnDestroy clears the cached
 * reference, so the next access finds or creates a new loader.
 */
using UnityEngine;
using System.Collections;

public class DefaultAudioLoader : BaseMonoBehaviour, Factory<AudioLoader>, AudioLoader
{
    private static DefaultAudioLoader instance;
    public static DefaultAudioLoader Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<DefaultAudioLoader>();
                if (instance == null)
                {
                    GameObject go = new GameObject("DefaultAudioLoader");
                    instance = go.AddComponent<DefaultAudioLoader>();
                }
            }
            return instance;
        }
    }

    void OnDestroy()
    {
        instance = null;
    }

    private IEnumerator _LoadAudio(CharacterDetails characterDetails, System.Action<AudioClip> callback)
    {
        var www = new WWW(Keys.GetAudioFilePath(characterDetails));
        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            // On failure the callback still runs, with null, so callers must handle a missing
            // clip.
            callback(null);
        }
        else
        {
            // Requests a non-3D, non-streamed clip, then waits one frame at a time until it
            // reports ready before the callback sees it.
            AudioClip clip = www.GetAudioClip(false, false);
            while (!clip.isReadyToPlay)
                yield return null;
            callback(clip);
        }

        www.Dispose();
    }

    public void LoadCharacterAudio(CharacterDetails characterDetail, System.Action<AudioClip> callback)
    {
        StartCoroutine(_LoadAudio(characterDetail, callback));
    }

    #region Factory implementation
    public AudioLoader Get()
    {
        return this;
    }
    #endregion
}
