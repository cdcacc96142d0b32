/*
 * Manages one shared trigger effect object, created on first use from a pooled prefab path and
 * cleared when destroyed so that the next access rebuilds it. Set loads the phantom key image
 * once. Play activates the object, Update deactivates it once the particles end, and Stop resets
 * the child tweens so that the next Play starts them from the beginning.
 */
using UnityEngine;

public class TriggerEffectController : MonoBehaviour {

	public ParticleSystem triggerParticle;
	public SpriteRenderer spriteRender;
	public AudioSource audioSource;

	private GameObject cachedGameObject;
	private UITweener[] cachedTweens;

	private Sprite cachedImage; //for optimize

	private static TriggerEffectController instance;
	public static string Effect_Name = "Trigger_Fx";

	public static TriggerEffectController Instance {
		get {
			if (instance == null) {
				// CreateEffect returns the object inactive, so the component must sit on the
				// prefab's root.
				instance = CreateEffect().GetComponent<TriggerEffectController>();
			}
			return instance;
		}
	}

	public TriggerEffectController Set(EnemyDetails _phantomkey){
		// The image is requested only while none is cached, so later calls ignore their argument.
		// The sprite is set whenever the loader's callback delivers a non-null image.
		if (cachedImage == null) {
			cachedGameObject = this.gameObject;
			DefaultImageLoader.Instance.LoadPhantomkeyTriggerImage(_phantomkey, (Sprite _image) => {
					if(_image != null){
						cachedImage = _image;
						spriteRender.sprite = _image;
					}
			});
		}
		
	
		return Instance;
	}
	
	private void OnDestroy(){
		instance = null;
	}
	
	private void Start(){
		// Start runs only when the object first becomes active, so the tweens are collected on the
		// first Play.
		if (cachedGameObject == null) {
			cachedGameObject = this.gameObject;
		}
		cachedTweens = cachedGameObject.GetComponentsInChildren<UITweener>();
	}

	private void Update(){
		// Update runs only while the object is active, so this stops the effect once its particles
		// finish.
		if (!triggerParticle.IsAlive()) {
			Stop();
		}
	}

	private void ResetTweens(){
		foreach(UITweener tween in cachedTweens){
			tween.ResetToBeginning();
			tween.enabled = true;
		}
	}

	public void Play() {
		// A still-running effect is stopped first, so that its tweens are reset before it is shown
		// again.
		if(IsAlive)
		{
			Stop();
		}
		
		cachedGameObject.SetActive(true);
	}
	
	public void Stop() {
		cachedGameObject.SetActive(false);
		ResetTweens();
	}
	
	public Sprite Image {
		set {
			spriteRender.sprite = value;
		}
		get {
			return spriteRender.sprite;
		}
	}
	
	public AudioClip Sound {
		set {
			audioSource.clip = value;
		}
		get {
			return audioSource.clip;
		}
	}

	public bool IsAlive {
		get {
			return triggerParticle.IsAlive();
		}
	}

	public static GameObject CreateEffect() {
		GameObject gameObject = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath (Effect_Name));
		gameObject.SetActive(false);
		return gameObject;
	}
}
