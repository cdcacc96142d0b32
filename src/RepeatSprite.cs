/*
 * Fills a grid of sizeX by sizeY child sprite tiles from one sprite, laid out edge to edge. It
 * also runs in the editor. The Sprite setter swaps the sprite on every tile already captured.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RepeatSprite : MonoBehaviour {

	[SerializeField]
	private Sprite sprite;

	public int sizeX;
	public int sizeY;
	private int tilesCount;

	public Sprite Sprite
	{
		set
		{
			sprite = value;
			if(renderers != null)
			{
				for(int i=0; i<renderers.Length; ++i)
				{
					renderers[i].sprite = sprite;
				}
			}
		}

		get
		{
			return sprite;
		}
	}

	private SpriteRenderer[] renderers;

	void Awake()
	{
		// Captured before DoRepeat runs, and captured again in Start once the tiles exist.
		renderers = GetComponentsInChildren<SpriteRenderer>();
	}

	// Use this for initialization
	void Start () {
		DoRepeat();
		renderers = GetComponentsInChildren<SpriteRenderer>();
	}

	void DoRepeat()
	{
		var cacheTransform = transform;

		// Skips the work when there are already enough children, which stops duplicate tiles when
		// Start runs again in edit mode or after the tiles were saved.
		if(sprite == null || base.transform.childCount >= sizeX * sizeY)
			return;
		
		Vector2 spriteSize = sprite.bounds.size;
		for(int i=0; i<sizeY; ++i)
		{
			for(int j=0; j<sizeX; ++j)
			{
				var go = new GameObject(string.Format("tile_{0}_{1}", i, j));
				go.transform.parent = cacheTransform;
				go.layer = base.gameObject.layer;
				// Column j moves along x and row i along y, each by one sprite's world size.
				go.transform.localPosition = new Vector3(j*spriteSize.x, i*spriteSize.y, 0);
				go.transform.localScale = Vector3.one;
				var spriteRenderer = go.AddComponent<SpriteRenderer>();
				spriteRenderer.sprite = sprite;
			}
		}
	}
}
