/*
 * Builds item sprites from a list of item details, or from item groups reduced to their details.
 * Each item image is downloaded by URL in turn through a coroutine on the supplied behaviour. The
 * images are packed into one 1024-pixel atlas and a sprite is cut per details. Callers poll IsDone
 * before calling either GetSprite overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemSpriteProvider : SpriteProvider<ItemDetails>, SpriteProvider<ItemGroup> {
	private Texture2D atlas;
	private Dictionary<ItemDetails, Sprite> map;
	private bool isDone;
	public float pixelsToUnits = 72f;
	private BaseMonoBehaviour behaviour;
	
	public ItemSpriteProvider(BaseMonoBehaviour behaviour) {
		this.behaviour = behaviour;
	}
	
	/// <summary>
	/// Both Load overloads reset IsDone and start a coroutine. Only the details overload's
	/// coroutine sets it true again.
	/// </summary>
	public void Load(List<ItemGroup> items) {
		isDone = false;
		behaviour.StartCoroutine(_Load(items));
	}

	public void Load(List<ItemDetails> itemDetailses) {
		isDone = false;
		behaviour.StartCoroutine(_Load(itemDetailses));
	}
	
	public bool IsDone {
		get { return isDone; }
	}
	
	private IEnumerator _Load(List<ItemGroup> items) {
		List<ItemDetails> itemsDetails = new List<ItemDetails>();

		for (int i = 0; i < items.Count; i++) {
			itemsDetails.Add(items[i].itemDetails);
		}

		// Waits for the details loader, which does the downloading, packing and completion flag.
		yield return behaviour.StartCoroutine(_Load(itemsDetails));
	}

	private IEnumerator _Load(List<ItemDetails> itemsDetails) {
		List<Texture2D> allTextures = new List<Texture2D>(itemsDetails.Count);
		List<ItemDetails> loadedDetails = new List<ItemDetails>(itemsDetails.Count);

		// Details are not de-duplicated. Equal entries are downloaded again, and the later sprite
		// overwrites the earlier one in map.
		foreach (ItemDetails details in itemsDetails) {
			string imagePath = Keys.GetItemImageUrl(details);
			WWW www = new WWW(imagePath);
			yield return www;
			if (www.error != null) {
				Debug.LogError(www.error);
			} else {
				Texture2D texture = www.texture;
				allTextures.Add(texture);
				// Failed downloads are left out of both lists, keeping the indices aligned with
				// the packed rects.
				loadedDetails.Add(details);
			}
			www.Dispose();
		}
		
		atlas = new Texture2D(1024, 1024);
		Rect[] rects = atlas.PackTextures(allTextures.ToArray(), 1, 1024, true);
		
		map = new Dictionary<ItemDetails, Sprite>(itemsDetails.Count);
		
		int index = 0;
		Vector2 pivot = new Vector2(.5f, .5f);
		foreach (ItemDetails details in loadedDetails) {
			map[details] = Sprite.Create(atlas, new Rect(rects[index].x * atlas.width, rects[index].y * atlas.height, rects[index].width * atlas.width, rects[index].height * atlas.height), pivot, pixelsToUnits);
			index++;
		}
		
		isDone = true;
	}

	public Sprite GetSprite(ItemGroup obj) {
		return GetSprite(obj.itemDetails);
	}
	
	public Sprite GetSprite(ItemDetails obj) {
		// Valid only after IsDone. Items whose image failed to load have no entry, and the indexer
		// throws.
		return map[obj];
	}
}
