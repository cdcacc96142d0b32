/*
 * Builds character sprites for a player's roster. Load starts a coroutine on the supplied
 * behaviour that downloads one image per distinct character details. It then packs the downloaded
 * images into one atlas texture and cuts a sprite per details. Callers poll IsDone before calling
 * GetSprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameSpriteProvider : SpriteProvider<Character> {
	private Texture2D atlas;
	private Dictionary<CharacterDetails, Sprite> map;
	private bool isDone;
	public float pixelsToUnits = 72f;
	private BaseMonoBehaviour behaviour;

	public GameSpriteProvider(BaseMonoBehaviour behaviour) {
		this.behaviour = behaviour;
	}

	public void Load(PlayerData playerData) {
		isDone = false;
		behaviour.StartCoroutine(_Load(playerData));
	}

	public bool IsDone {
		get { return isDone; }
	}

	private IEnumerator _Load(PlayerData playerData) {
		// Characters sharing equal details collapse to one entry here, so each image is fetched
		// once.
		HashSet<CharacterDetails> charactersDetails = new HashSet<CharacterDetails>();

		foreach (Character character in playerData) {
			charactersDetails.Add(character.Details);
		}

		List<Texture2D> allTextures = new List<Texture2D>(charactersDetails.Count);
		List<CharacterDetails> loadedDetails = new List<CharacterDetails>(charactersDetails.Count);

		foreach (CharacterDetails details in charactersDetails) {
			string imagePath = Keys.GetCharacterImageGameUrl(details);
			WWW www = new WWW(imagePath);
			// Downloads run one after another, each awaited before the next starts.
			yield return www;
			if (www.error != null) {
				Debug.LogError(www.error);
			} else {
				Texture2D texture = www.texture;
				allTextures.Add(texture);
				// Only successful downloads are kept, in step with allTextures, so the packed rect
				// at a given index belongs to the details at the same index.
				loadedDetails.Add(details);
			}
			www.Dispose();
		}

		atlas = new Texture2D(512, 512);
		// The packed rects come back normalized to 0..1. Multiplying by the atlas size gives
		// pixels. For example, x 0.5 on a 512-wide atlas is pixel 256.
		Rect[] rects = atlas.PackTextures(allTextures.ToArray(), 1, 512, true);

		map = new Dictionary<CharacterDetails, Sprite>(charactersDetails.Count);

		int index = 0;
		Vector2 pivot = new Vector2(.5f, .5f);
		foreach (CharacterDetails details in loadedDetails) {
			map[details] = Sprite.Create(atlas, new Rect(rects[index].x * atlas.width, rects[index].y * atlas.height, rects[index].width * atlas.width, rects[index].height * atlas.height), pivot, pixelsToUnits);
			index++;
		}

		isDone = true;
	}

	public Sprite GetSprite(Character obj) {
		// Valid only after IsDone. A character whose image failed to download has no entry, and
		// the dictionary indexer then throws.
		return map[obj.Details];
	}
}
