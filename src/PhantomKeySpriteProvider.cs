/*
 * Builds one sprite per distinct enemy details in a list of phantom keys by downloading each small
 * image, packing the downloads into one atlas and cutting a sprite from each packed region. Load
 * starts the work as a coroutine on the given behaviour. IsDone turns true once the atlas and
 * lookup exist, and GetSprite needs that, because the lookup is only created at the end of
 * loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhantomKeySpriteProvider : SpriteProvider<PhantomKey> {
	private Texture2D atlas;

	private Dictionary<EnemyDetails, Sprite> map;
	private bool isDone;

	private BaseMonoBehaviour behaviour;

	public float pixelsToUnits = 72f;


	public PhantomKeySpriteProvider(BaseMonoBehaviour behaviour)
	{
		this.behaviour = behaviour;
	}
	
	public void Load(List<PhantomKey> items)
	{
		isDone = false;
		behaviour.StartCoroutine(_Load(items));
	}

	public bool IsDone{
		get{
			return isDone;
		}
	}

	IEnumerator _Load(List<PhantomKey> items)
	{
		// The set merges keys that share the same details, so each image is fetched only once.
		HashSet<EnemyDetails> enemiesDetails = new HashSet<EnemyDetails>();
		for(int i=0; i<items.Count; ++i)
		{
			enemiesDetails.Add(items[i].Details);
		}
		
		List<Texture2D> allTextures = new List<Texture2D>(enemiesDetails.Count);

		// Loops over a copy because failed downloads are removed from the original set inside the
		// loop.
		HashSet<EnemyDetails> tempEnemyDetails = new HashSet<EnemyDetails>(enemiesDetails);
		foreach(var details in tempEnemyDetails)
		{
			string imagePath = Keys.GetPhantomKeyImageSmallUrl(details);
			WWW www = new WWW(imagePath);
			yield return www;
			
			if(www.error != null)
			{
				enemiesDetails.Remove(details);
				Debug.LogWarning(www.error);
			}
			else
			{
				Texture2D texture = www.texture;
				allTextures.Add(texture);
			}
			
			www.Dispose();
		}
		
		atlas = new Texture2D(1024 , 1024);
		// Packs with 1 pixel of padding into at most 1024x1024 and returns each rect as a fraction
		// of the atlas size.
		Rect[] rects = atlas.PackTextures(allTextures.ToArray(), 1, 1024, true);
		
		map = new Dictionary<EnemyDetails, Sprite>(enemiesDetails.Count);
		int index = 0;
		Vector2 pivot = new Vector2(0.5f, 0.5f);
		foreach(var details in enemiesDetails)
		{
			// Converts the fractional rect to pixels, e.g. x 0.25 on a 1024-wide atlas gives 256.
			map[details] = Sprite.Create(atlas, 
			                             new Rect(rects[index].x * atlas.width, 
			         rects[index].y * atlas.height,
			         rects[index].width * atlas.width, 
			         rects[index].height * atlas.height), 
			                             pivot,
			                             pixelsToUnits);
			index++;
		}
		
		isDone = true;
	}

	public Sprite GetSprite(PhantomKey obj)
	{
		if(!map.ContainsKey(obj.Details))
		{
			return null;
		}

		return map[obj.Details];
	}
}
