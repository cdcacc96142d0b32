/*
 * Shows one stone as a sprite and runs its fade-in, fade-out and move-to-combine animations. Both
 * the fade-out and the move end by firing OnPooledListeners and returning the GameObject to
 * ObjectPool. OnDisable restores full opacity so a reused object starts visible. Clone takes a
 * pooled stone prefab instance and copies this stone's sprite, type, level and effects onto it.
 */
using UnityEngine;
using System.Collections;

[RequireComponent( typeof(SpriteRenderer) )]
public class StoneBehaviour : BaseMonoBehaviour {
	
	private SpriteRenderer spriteRenderer;
	private Transform trans;
	
	public StoneLevel Level { get; set; }
	public StoneType Type { get; set; }
	public GameObject Effect { get; set; }
    public GameObject EffectCenter { get; set; }
	
	private void Awake() {
		spriteRenderer = GetComponent<SpriteRenderer>();
		trans = transform;
	}
	
	public bool IsFilling { get; set; } // indicated there will be a stone filled in this position
	public bool isHead { get; set; }
	
	private void OnDisable() {
		
		FullAppear();
	}
	
	public Transform cachedTransfrom {
		get {
			return trans;
		}
	}
	
	public Sprite Sprite {
		set {
			spriteRenderer.sprite = value;
		}
	}
	
	public float AppearPercent {
		
		set {
			// Only values above 1 are clamped; the appear loop can overshoot, for example reaching
			// 0.35 s of a 0.3 s fade.
			Alpha = value > 1 ? 1 : value;
		}
	}
	
	public float Alpha {
		
		set {
			
			Color color = new Color(1, 1, 1, value);
            spriteRenderer.color = color;
		}
	}
	
	public event System.Action OnPooledListeners;
	
	public void FullAppear() {
		
		AppearPercent = 1;
	}
	
	public void AppearAnimation(float duration) {

		AppearPercent = 0;
		StartCoroutine(_AppearAnimation(duration));
	}
	
	public void DisappearAnimation(float duration) {
		
		// Unity cannot start a coroutine on an inactive GameObject, so an inactive stone is
		// neither faded nor pooled here.
		if(gameObject.activeSelf)
			StartCoroutine(_DisappearAnimation(duration));
	}
	
	public void MoveToCombine(Vector3 position, float duration) {
		
		// iTween calls FinishMove by name on this GameObject when the move ends, which is why a
		// private method works here.
		iTween.MoveTo(gameObject, iTween.Hash("time", duration, "position", position, "oncomplete", "FinishMove"));
	}
	
	private void FinishMove() {
		
		if(OnPooledListeners != null)
			OnPooledListeners();
		
		ObjectPool.instance.PoolObject(gameObject);
	}
	
	public StoneBehaviour Clone(Vector3 position, Vector3 scale) {
		
		GameObject newObj = ObjectPool.instance.GetObjectForType(Singleton<StoneBehaviourFactory>.Instance.stonePrefab.name, false, position);
		StoneBehaviour behaviour = Singleton<ComponentCache>.Instance.GetComponentAndCache<StoneBehaviour>(newObj);
		behaviour.Sprite = spriteRenderer.sprite;
		behaviour.Type = Type;
		behaviour.Level = Level;
		behaviour.cachedTransfrom.localScale = scale;
        // Effect and EffectCenter are copied only when Effect is set. Subscribers to
        // OnPooledListeners are not copied to the clone.
        if (Effect != null)
        {
            behaviour.Effect = Effect;
            behaviour.EffectCenter = EffectCenter;
        }

		return behaviour;
	}
	
	private IEnumerator _AppearAnimation(float duration) {
		
		float seconds = 0;
		while(seconds < duration) {

            // Advances by GameController's timer rather than Time; 0.1 s steps over a 0.3 s fade
            // give 0.33, 0.67 and 1.
            seconds += GameController.Instance.Timer.deltaTime;
			AppearPercent = seconds / duration;
			yield return null;
		}
	}
	
	private IEnumerator _DisappearAnimation(float duration) {
		
		float seconds = 0;
		while(seconds < duration) {
            seconds += GameController.Instance.Timer.deltaTime;
			AppearPercent = 1 - seconds / duration;
			yield return null;
		}
		
		if(OnPooledListeners != null)
			OnPooledListeners();
			
		ObjectPool.instance.PoolObject(gameObject);
	}
}
