/*
 * Declares loading a character's audio, where the AudioClip is handed to a callback instead of
 * being returned.
 */
using System;
using UnityEngine;

public interface AudioLoader {

	void LoadCharacterAudio(CharacterDetails characterDetail, Action<AudioClip> callback);
}
