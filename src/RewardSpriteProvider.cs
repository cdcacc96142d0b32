/*
 * Builds one sprite per distinct reward image and packs them all into a shared atlas. Load starts
 * a coroutine on the supplied behaviour. That coroutine picks an image source from each reward's
 * gift box type: a built-in Resources texture, a local WWW path or a remote URL fetched through
 * RequestExecutor. Images are keyed by path, so rewards that share an image also share its texture
 * and sprite, and each reward is mapped to its key. After every load finishes, the textures are
 * packed, IsDone turns true, and GetSprite resolves a reward through its key to a sprite.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public class RewardSpriteProvider: SpriteProvider<IReward>
{
	Texture2D atlas;
	
	/// <summary>
	/// Maps an image key (a resource path or URL) to the sprite cut from the atlas; stays null
	/// until the first load completes.
	/// </summary>
	Dictionary<string, Sprite> spriteMap;
	
	/// <summary>
	/// Maps a reward to the key of its image; a reward is absent when no image source was chosen
	/// for it.
	/// </summary>
	Dictionary<IReward, string> rewardResourceMap;
	
	private bool isDone;

	/// <summary>
	/// Pixels per world unit passed to Sprite.Create; it is read when the atlas is cut, so change
	/// it before a load ends.
	/// </summary>
	public float pixelsToUnits = 72;

	private BaseMonoBehaviour behaviour;
	
	public RewardSpriteProvider(BaseMonoBehaviour behaviour)
	{
		this.behaviour = behaviour;
	}
	
	/// <summary>
	/// Resets IsDone and runs the load asynchronously. Wait for IsDone before calling GetSprite,
	/// because spriteMap is only assigned at the very end of the load.
	/// </summary>
	public void Load(List<IReward> rewards)
	{
		isDone = false;
		behaviour.StartCoroutine(_Load(rewards));
	}

	public bool IsDone
	{
		get
		{
			return isDone;
		}
	}
	
	private IEnumerator _Load(List<IReward> rewards)
	{
		// Keyed by image path, so a path already loaded for an earlier reward is reused rather
		// than fetched again.
		Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>(rewards.Count);
		rewardResourceMap = new Dictionary<IReward, string>(rewards.Count);
		// prepare resource
		for (int i = 0; i < rewards.Count; i++)
		{
			IReward reward = rewards[i];
			string resource = null;
			switch(reward.GiftBoxType)
			{
				case GiftBoxType.STAMINA:
					LoadResource(resource = Keys.StaminaTextureResource, textures);
					break;
				case GiftBoxType.LEADERBOARD_STAMINA:
					LoadResource(resource = Keys.YellowStaminaTextureResource, textures);
					break;
				case GiftBoxType.CHARACTER:
					if (reward is CharacterRewardUnit)
					{
						CharacterRewardUnit characterReward = (CharacterRewardUnit) reward;
						// Each yield waits for the nested load coroutine to finish, so local and
						// remote images are fetched one after another, in reward order.
						yield return behaviour.StartCoroutine(LoadLocalResource(resource = Keys.GetCharacterImageSmallUrl(characterReward.item), textures));
					}
					else if (reward is CharacterReward)
					{
						CharacterReward characterReward = (CharacterReward) reward;
						yield return behaviour.StartCoroutine(LoadLocalResource(resource = Keys.GetCharacterImageSmallUrl(characterReward.characterDetails), textures));
					}
					else
					{
						Debug.LogWarning("unknow reward type:" + reward.GetType());
					}
					break;
				case GiftBoxType.BATON:
					if (reward is BatonRewardUnit)
					{
						BatonRewardUnit batonReward = (BatonRewardUnit) reward;
						yield return behaviour.StartCoroutine(LoadLocalResource(resource = Keys.GetBatonImageSmalllUrl(batonReward.item), textures));
					}
					else if (reward is BatonReward)
					{
						BatonReward batonReward = (BatonReward) reward;
						yield return behaviour.StartCoroutine(LoadLocalResource(resource = Keys.GetBatonImageSmalllUrl(batonReward.batonDetails), textures));
					}
					else
					{
						Debug.LogWarning("unknow reward type:" + reward.GetType());
					}
					break;
				case GiftBoxType.BATON_BOX:
					// Falls back to the copper model when the reward is neither box class, so it
					// still gets the wooden box image.
					BatonBoxModel model = BatonBoxModel.COPPER_BOX;
					if (reward is BatonBoxRewardUnit)
					{
						BatonBoxRewardUnit batonBoxReward = (BatonBoxRewardUnit) reward;
						model = batonBoxReward.item.BatonBoxModel; 
					}
					else if (reward is BatonBoxReward)
					{
						BatonBoxReward batonBoxReward = (BatonBoxReward) reward;
						model = batonBoxReward.batonBoxDetails.BatonBoxModel; 
					}
					else
					{
						Debug.LogWarning("unknow reward type:" + reward.GetType());
					}
					
					switch(model)
					{
						case BatonBoxModel.COPPER_BOX:
							LoadResource(resource = Keys.WoodenBoxTextureResource, textures);
							break;
						case BatonBoxModel.SILVER_BOX:
							LoadResource(resource = Keys.SilverBoxTextureResource, textures);
							break;
						case BatonBoxModel.GOLD_BOX:
							LoadResource(resource = Keys.GoldBoxTextureResource, textures);
							break;
						case BatonBoxModel.EPIC_BOX:
							LoadResource(resource = Keys.EpicBoxTextureResource, textures);
							break;
						default:
							Debug.LogWarning("unknown BatonBoxModel:"+model);
							break;
					}
					break;
				case GiftBoxType.PHANTOM_KEY:
					if (reward is PhantomKeyRewardUnit)
					{
						PhantomKeyRewardUnit phantomKeyReward = (PhantomKeyRewardUnit) reward;
						yield return behaviour.StartCoroutine(LoadLocalResource(resource = Keys.GetPhantomKeyImageSmallUrl(phantomKeyReward.item), textures));
					}
					else if (reward is PhantomKeyReward)
					{
						PhantomKeyReward phantomKeyReward = (PhantomKeyReward) reward;
						yield return behaviour.StartCoroutine(LoadLocalResource(resource = Keys.GetPhantomKeyImageSmallUrl(phantomKeyReward.enemyDetails), textures));
					}
					else
					{
						Debug.LogWarning("unknow reward type:" + reward.GetType());
					}
					break;
				case GiftBoxType.ITEM:
					if (reward is ItemRewardUnit)
					{
						ItemRewardUnit itemReward = (ItemRewardUnit) reward;
						yield return behaviour.StartCoroutine(LoadLocalResource(resource = Keys.GetItemImageUrl(itemReward.item), textures));
					}
					else if (reward is ItemReward)
					{
						ItemReward itemReward = (ItemReward) reward;
						yield return behaviour.StartCoroutine(LoadLocalResource(resource = Keys.GetItemImageUrl(itemReward.itemDetails), textures));
					}
					else
					{
						Debug.LogWarning("unknow reward type:" + reward.GetType());
					}
					break;
				case GiftBoxType.COINS:
					LoadResource(resource = Keys.CoinTextureResource, textures);
					break;
				case GiftBoxType.CHIPS:
					LoadResource(resource = Keys.ChipTextureResource, textures);
					break;
				case GiftBoxType.DIAMONDS:
					LoadResource(resource = Keys.DiamondTextureResource, textures);
					break;
				case GiftBoxType.ALTERNATIVE_BGM:
					LoadResource(resource = Keys.DiscTextureResource, textures);
					break;
				case GiftBoxType.CHARACTER_SET:
				case GiftBoxType.BATON_SET:
				case GiftBoxType.PHANTOM_KEY_SET:
					// The image of a set reward comes from its URL; a null URL leaves resource
					// null, so that reward gets no mapping.
					RewardSet rewardSet = (RewardSet) reward;
					yield return behaviour.StartCoroutine(LoadExternalResource(resource = rewardSet.imageUrl, textures));
					break;
				
				default:
					Debug.LogWarning("unknown GiftBoxType:" + reward.GiftBoxType);
					break;
			}
			// A reward of unknown type stays unmapped. A mapped reward whose load failed has a key
			// with no texture, so GetSprite warns and returns null for it.
			if(resource != null)
			{
				rewardResourceMap.Add(reward, resource);
			}
		}
		
		// generate atlas
		atlas = new Texture2D(512, 512);
		// PackTextures returns one rect per input, in input order and in normalised 0..1
		// coordinates, with padding 1 and a maximum size of 512.
		Rect[] rects = atlas.PackTextures(new List<Texture2D>(textures.Values).ToArray(), 1, 512, true);
		
		spriteMap = new Dictionary<string, Sprite>(rects.Length);
		Vector2 pivot = new Vector2(0.5f, 0.5f);
		// Keys and Values of one dictionary enumerate in matching order, so resources[i] lines up
		// with rects[i].
		List<string> resources = new List<string>(textures.Keys);
		for(int i = 0; i < resources.Count; i++)
		{
			// Scales the normalised rect back to pixels using the atlas size after packing; for
			// example, x 0.5 on a 512-wide atlas is pixel 256.
			spriteMap[resources[i]] = Sprite.Create(atlas, new Rect(rects[i].x * atlas.width, rects[i].y * atlas.height, rects[i].width * atlas.width, rects[i].height * atlas.height), pivot, pixelsToUnits);
		}
		isDone = true;
	}
	
	private IEnumerator LoadLocalResource(string path, Dictionary<string, Texture2D> textures)
	{
		if(!textures.ContainsKey(path))
		{
			WWW www = new WWW(path);
			yield return www;
			// On error the path gets no texture entry.
			if (www.error != null)
			{
				Debug.LogError(www.error);
			}
			else
			{
				Texture2D texture = www.texture;
				textures.Add(path, texture);
			}
			www.Dispose();
		}
	}
	
	private IEnumerator LoadExternalResource(string path, Dictionary<string, Texture2D> textures)
	{
		if(path!=null && !textures.ContainsKey(path))
		{
			// Local flag, separate from the field of the same name, set by the callback; the loop
			// below polls it each frame.
			bool isDone = false;
			RequestExecutor.GetImage(path, (string error, Texture2D tex) =>
					{
						if(!string.IsNullOrEmpty(error))
						{
							Debug.LogError(error);
						}
						else
						{
							textures.Add(path, tex);
						}
						isDone = true;
					}, 10);
			
			while(!isDone)
			{
				yield return null;
			}
		}
	}
	
	private void LoadResource(string path, Dictionary<string, Texture2D> textures)
	{
		if(!textures.ContainsKey(path))
		{
			textures.Add(path, Resources.Load<Texture2D>(path));
		}
	}

	/// <summary>
	/// Returns null with a warning when the reward was not mapped or its image never loaded.
	/// </summary>
	public Sprite GetSprite(IReward reward)
	{
		if (rewardResourceMap.ContainsKey(reward) && spriteMap.ContainsKey(rewardResourceMap[reward]))
		{
			return spriteMap [rewardResourceMap [reward]];
		}
		Debug.LogWarning("no image found for: " + reward.name);
		return null;
	}
}
