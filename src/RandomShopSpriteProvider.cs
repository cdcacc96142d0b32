/*
 * Builds one sprite per distinct item details in a random shop list. Each item's details object is
 * the key: characters, phantom keys, general items and batons get a downloaded image, and baton
 * boxes get a texture loaded from Resources by box model. All textures are packed into one atlas
 * and a sprite is cut for each key. Load starts the coroutine, IsDone reports completion, and
 * GetSprite maps an item back to its key, so it needs the lookup built at the end of loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RandomShopSpriteProvider : SpriteProvider<RandomShopItem> {
	private Texture2D atlas;
	
	private Dictionary<object, Sprite> map;
	private bool isDone;
	
	private BaseMonoBehaviour behaviour;
	
	public float pixelsToUnits = 72f;
	
	public RandomShopSpriteProvider(BaseMonoBehaviour behaviour)
	{
		this.behaviour = behaviour;
	}
	
	public void Load(List<RandomShopItem> randomShopItems)
	{
		isDone = false;
		behaviour.StartCoroutine(_Load(randomShopItems));
	}
	
	public bool IsDone{
		get{
			return isDone;
		}
	}
	
	IEnumerator _Load(List<RandomShopItem> randomShopItems)
	{
		// Keyed by details, so items with the same details share one texture, and a later one
		// overwrites an earlier one.
		Dictionary<object, Texture2D> textures = new Dictionary<object, Texture2D>(randomShopItems.Count);

		for(int i=0; i<randomShopItems.Count; ++i)
		{
			RandomShopItem item = randomShopItems[i];
			string imagePath = null;

			object details = null;
			switch(item.Type)
			{
			case ShopItemType.Character:
				RandomShopCharacter character = item as RandomShopCharacter;
				details = character.CharacterDetails;
				imagePath = Keys.GetCharacterImageSmallUrl(character.CharacterDetails);
				break;
				
			case ShopItemType.PhantomKey:
				RandomShopPhatomKey phantomKey = item as RandomShopPhatomKey;
				details = phantomKey.EnemyDetails;
				imagePath = Keys.GetPhantomKeyImageSmallUrl(phantomKey.EnemyDetails);
				break;
				
			case ShopItemType.Item:
				RandomShopGeneralItem generalItem = item as RandomShopGeneralItem;
				details = generalItem.ItemDetails;
				imagePath = Keys.GetItemImageUrl(generalItem.ItemDetails);
				break;
				
			case ShopItemType.BatonBox:
				// Baton boxes leave imagePath null, which sends them to the Resources branch
				// below.
				RandomShopBatonBox batonBox = item as RandomShopBatonBox;
				details = batonBox.BatonBoxDetails;
				break;

			case ShopItemType.Baton:
				RandomShopBaton baton = item as RandomShopBaton;
				details = baton.BatonDetails;
				imagePath = Keys.GetBatonImageSmalllUrl(baton.BatonDetails);
				break;
				
			default:
				// Any item type not listed stops the load with an exception, and IsDone then stays
				// false.
				throw new ArgumentOutOfRangeException();
			}
			
			Texture2D texture = null;

			if(imagePath != null)
			{
				WWW www = new WWW(imagePath);
				yield return www;
				
				if(www.error != null)
				{
					Debug.LogError(www.error);
				}
				else{
					texture = www.texture;
				}
				
				www.Dispose();
			}
			else {
				string resource = null;
				// This branch is reached only for baton boxes, the one case that leaves the path
				// null.
				switch( (item as RandomShopBatonBox).BatonBoxDetails.BatonBoxModel)
				{
				case BatonBoxModel.COPPER_BOX:
					resource = Keys.WoodenBoxTextureResource;
					break;
				case BatonBoxModel.SILVER_BOX:
					resource = Keys.SilverBoxTextureResource;
					break;
				case BatonBoxModel.GOLD_BOX:
					resource = Keys.GoldBoxTextureResource;
					break;
				case BatonBoxModel.EPIC_BOX:
					resource = Keys.EpicBoxTextureResource;
					break;
				default:
					throw new ArgumentOutOfRangeException();
				}
				
				texture = Resources.Load<Texture2D>(resource);
			}

			// Failed downloads leave texture null and are skipped, so they get no key and
			// GetSprite returns null for them.
			if(texture != null)
			{
				textures[details] = texture;
			}
		}
		
		atlas = new Texture2D(256 , 256);
		var tempTextures = new List<Texture2D>(textures.Values);
		// Values and Keys of a Dictionary enumerate in the same order, so rects[i] matches keys[i]
		// below. The atlas is capped at 256x256 with 1 pixel of padding.
		Rect[] rects = atlas.PackTextures(tempTextures.ToArray(), 1, 256, true);
		
		map = new Dictionary<object, Sprite>(rects.Length);
		Vector2 pivot = new Vector2(0.5f, 0.5f);
		List<object> keys = new List<object>(textures.Keys);
		for(int i=0; i<keys.Count; ++i)
		{
			var key = keys[i];
			map[key] = Sprite.Create(atlas, 
			                             new Rect(rects[i].x * atlas.width, 
			         rects[i].y * atlas.height,
			         rects[i].width * atlas.width, 
			         rects[i].height * atlas.height), 
			                             pivot,
			                             pixelsToUnits);
		
		}
		
		isDone = true;
	}
	
	/// <summary>
	/// Uses the same details objects as _Load, so lookup depends on those objects' equality. An
	/// unknown type throws.
	/// </summary>
	public Sprite GetSprite(RandomShopItem obj)
	{
		object key = null;
		switch(obj.Type)
		{
		case ShopItemType.Character:
			key = (obj as RandomShopCharacter).CharacterDetails;
			break;
		case ShopItemType.PhantomKey:
			key = (obj as RandomShopPhatomKey).EnemyDetails;
			break;
		case ShopItemType.Item:
			key = (obj as RandomShopGeneralItem).ItemDetails;
			break;
		case ShopItemType.Baton:
			key = (obj as RandomShopBaton).BatonDetails;
			break;
		case ShopItemType.BatonBox:
			key = (obj as RandomShopBatonBox).BatonBoxDetails;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}

		if(map.ContainsKey(key))
		{
			return map[key];
		}
		return null;
	}

}
