/*
 * Builds sprites for a list of gift boxes. Each gift box is mapped to a texture resource path
 * according to its type, and each distinct path is loaded once: built-in images come from
 * Resources synchronously, while per-item images are downloaded with WWW and awaited. All loaded
 * textures are packed into one atlas, and a sprite is cut per path. GetSprite then resolves a gift
 * box through its path to the shared sprite. Callers poll IsDone first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GiftBoxSpriteProvider : SpriteProvider<GiftBox> {
	private Texture2D atlas;
	private Dictionary<string, Sprite> spriteMap;
	
	private Dictionary<GiftBox, string> giftBoxResourceMap;
	
	private bool isDone;
	public float pixelsToUnits = 72f;
	private BaseMonoBehaviour behaviour;
	
	public GiftBoxSpriteProvider(BaseMonoBehaviour behaviour) {
		this.behaviour = behaviour;
	}

	public void Load(List<GiftBox> giftBoxes) {
		isDone = false;
		behaviour.StartCoroutine(_Load(giftBoxes));
	}
	
	public bool IsDone {
		get { return isDone; }
	}
	
	private IEnumerator _Load(List<GiftBox> giftBoxes) {

		// Keyed by resource path, so gift boxes sharing an image share one texture and one atlas
		// slot.
		Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>(giftBoxes.Count);

		// Gift box to resource path. GetSprite goes through this, then through spriteMap.
		giftBoxResourceMap = new Dictionary<GiftBox, String>(giftBoxes.Count);

		for (int i = 0; i < giftBoxes.Count; i++) {
			GiftBox giftBox = giftBoxes[i];
			string resource = null;

			// Cases that call LoadResource load at once from Resources. Cases that await
			// LoadLocalResource fetch by URL and finish before the next gift box is processed.
			switch (giftBox.Type) {
			case GiftBoxType.STAMINA:
                    resource = Keys.StaminaTextureResource;
                    LoadResource(resource, textures);
				break;
			case GiftBoxType.LEADERBOARD_STAMINA:
				resource = Keys.YellowStaminaTextureResource;
				LoadResource(resource, textures);
				break;
                case GiftBoxType.CHARACTER:
                    // The cast assumes the Type value matches the runtime subclass. A mismatch
                    // throws InvalidCastException.
                    CharacterGiftBox characterGiftBox = (CharacterGiftBox) giftBox;
                    resource = Keys.GetCharacterImageSmallUrl(characterGiftBox.Item);
                    yield return behaviour.StartCoroutine(LoadLocalResource(resource, textures));
                    break;
                case GiftBoxType.BATON:
                    BatonGiftBox batonReward = (BatonGiftBox) giftBox;
                    resource = Keys.GetBatonImageSmalllUrl(batonReward.Item);
                    yield return behaviour.StartCoroutine(LoadLocalResource(resource, textures));
                    break;
                // Both types pick their image by the box model of the contained details.
                case GiftBoxType.BATON_BOX:
                case GiftBoxType.BATON_SET:
                    BatonBoxGiftBox batonBoxGift = (BatonBoxGiftBox) giftBox;
                    BatonBoxDetails batonBoxDetails = batonBoxGift.Item;
                    BatonBoxModel model = batonBoxDetails.BatonBoxModel;
                    switch (model) {
                        case BatonBoxModel.COPPER_BOX:
                            resource = Keys.WoodenBoxTextureResource;
                            LoadResource(resource, textures);
                            break;
                        case BatonBoxModel.SILVER_BOX:
                            resource = Keys.SilverBoxTextureResource;
                            LoadResource(resource, textures);
                            break;
                        case BatonBoxModel.GOLD_BOX:
                            resource = Keys.GoldBoxTextureResource;
                            LoadResource(resource, textures);
                            break;
					case BatonBoxModel.EPIC_BOX:
						resource = Keys.EpicBoxTextureResource;
						LoadResource(resource, textures);
						break;
                        // An unknown model leaves resource null, so the gift box gets no mapping
                        // and GetSprite returns null for it.
                        default:
                            Debug.LogWarning("unknown BatonBoxModel:" + model);
                            break;
                    }
                    break;
                case GiftBoxType.PHANTOM_KEY:
                    PhantomKeyGiftBox phantomKeyReward = (PhantomKeyGiftBox) giftBox;
                    resource = Keys.GetPhantomKeyImageSmallUrl(phantomKeyReward.Item);
                    yield return behaviour.StartCoroutine(LoadLocalResource(resource, textures));
                    break;
                case GiftBoxType.ITEM:
                    ItemGiftBox itemGiftBox = (ItemGiftBox) giftBox;
                    resource = Keys.GetItemImageUrl(itemGiftBox.Item);
                    yield return behaviour.StartCoroutine(LoadLocalResource(resource, textures));
                    break;
                case GiftBoxType.COINS:
                    resource = Keys.CoinTextureResource;
                    LoadResource(resource, textures);
                    break;
                case GiftBoxType.CHIPS:
                    resource = Keys.ChipTextureResource;
                    LoadResource(resource, textures);
                    break;
                case GiftBoxType.DIAMONDS:
                    resource = Keys.DiamondTextureResource;
                    LoadResource(resource, textures);
                    break;
				case GiftBoxType.ALTERNATIVE_BGM:
					resource = Keys.DiscTextureResource;
					LoadResource(resource, textures);
					break;
				case GiftBoxType.CHARACTER_SET:
					resource = Keys.CharacterSetTextureResource;
					LoadResource(resource, textures);
					break;
                case GiftBoxType.PHANTOM_KEY_SET:
                    // This type reuses the character-set image and logs the chosen path.
                    Debug.Log("resurce: " + (resource = Keys.CharacterSetTextureResource));
                    LoadResource(resource, textures);
                    break;
                default:
                    Debug.LogWarning("unknown GiftBoxType:" + giftBox.Type);
				break;
			}
			
			// The path is recorded even if its download failed. GetSprite's spriteMap check then
			// yields null for it.
			if (resource != null) {
				// Add throws on a duplicate key, so the list must not hold the same gift box twice
				// by its equality.
				giftBoxResourceMap.Add(giftBox, resource);
			}
		}

		atlas = new Texture2D(512, 512);
		// Dictionary Keys and Values enumerate in matching order. That is why rects[i] belongs to
		// resources[i] below.
		Rect[] rects = atlas.PackTextures(new List<Texture2D>(textures.Values).ToArray(), 1, 512, true);

		spriteMap = new Dictionary<string, Sprite>(rects.Length);
		
		Vector2 pivot = new Vector2(.5f, .5f);
		
		List<string> resources = new List<string>(textures.Keys);
		for (int i = 0; i < resources.Count; i++) {
			spriteMap[resources[i]] = Sprite.Create(atlas, new Rect(rects[i].x * atlas.width, rects[i].y * atlas.height, rects[i].width * atlas.width, rects[i].height * atlas.height), pivot, pixelsToUnits);
		}
		
		isDone = true;
	}

	private IEnumerator LoadLocalResource(string path, Dictionary<string, Texture2D> textures) {
		// An already loaded path is skipped. A failed download adds nothing, so a later gift box
		// with the same path tries again.
		if (!textures.ContainsKey(path)) {
			WWW www = new WWW(path);
			yield return www;
			if (www.error != null) {
					Debug.LogError(www.error);
			} else {
					Texture2D texture = www.texture;
					textures.Add(path, texture);
			}
			www.Dispose();
		}
	}

	private void LoadResource(string path, Dictionary<string, Texture2D> textures){
		if (!textures.ContainsKey(path)) {
			textures.Add(path, Resources.Load<Texture2D>(path));
		}
	}
	
	public Sprite GetSprite(GiftBox giftBox) {
		// Returns null when the gift box was never mapped or its texture never loaded.
		if (giftBoxResourceMap.ContainsKey(giftBox) && spriteMap.ContainsKey(giftBoxResourceMap[giftBox])) {
			return spriteMap[giftBoxResourceMap[giftBox]];
		} else {
			return null;
		}
	}
}
