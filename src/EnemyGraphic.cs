/*
 * Plays the on-screen life of the current enemy sprite. Appear, death, flee and fade coroutines
 * drive the sprite's alpha or a shader _Height value. It also handles item-drop visuals on death,
 * a slow-motion effect and a damage shake. Start caches the transform, renderer, shaders, UI
 * anchors and two projected world positions, so the animations must run after it. The three
 * Start...Animation calls set isPlaying, and their coroutines clear it and queue
 * Enemy_Appear_Animation_Finished or Enemy_Death_Animation_Finished. Enemy and drop data come from
 * the DataInitializer game context, and the shader choice comes from
 * SoundSettingManager.ShaderStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class EnemyGraphic : Singleton<EnemyGraphic>, IEventListener {
	/// <summary>
	/// Name passed to Keys.GetPhantomKeyEffectPrefabPath for the appear effect when the enemy's
	/// details name none of their own.
	/// </summary>
	public string appearEffectPrefab;
	public GameObject disappearPrefab;
	public GameObject yeahPrefab;
	public string tweenPathPrefab;
	//Prefab of treasure chest
	public string copperBoxPrefab;
	public string silverBoxPrefab;
	public string goldBoxPrefab;
	public string epicBoxPrefab;
	public string itemBagPrefab;
	public string cardDropPrefab;
	/// <summary>
	/// Light-trail prefab names: epic boxes use epicLightPrefab, card drops use phantomLightPrefab,
	/// and every other drop type uses normalLightPrefab. DeathAnimation tweens the light from the
	/// drop toward the treasure counter.
	/// </summary>
	public string normalLightPrefab;
	public string epicLightPrefab;
	public string phantomLightPrefab;

	/// <summary>
	/// Distance from the main camera at which Start places position3d, where the disappear effect
	/// spawns.
	/// </summary>
	public float deepIn3d;

    public _2dxFX_Jelly fxJelly;
    public Material defaultMaterial;
	private Vector3 position3d;
	private Vector3 position3dAtZero;
	private Transform trans;

    //Monster shake when taking a critical damage.
	public Vector3 criticalShake;
	public float criticalShakeDuration;

	public float appearAnimationTime;
    public float suddenAppearAnimationTime;
	public float deathAnimationTime;

	public float slowEffectTimeScale;

	public Transform cachedTransform {
		get { return trans; }
	}

	public Vector3 Position3d {
		get { return position3d; }
	}

	public Vector3 Position3dAtZero {
		get { return position3dAtZero; }
	}

	/// <summary>
	/// True from a StartAppearAnimation, StartDeathAnimation or StartFleeAnimation call until that
	/// coroutine ends; fade and slow effects leave it alone.
	/// </summary>
	private bool isPlaying;
	private SpriteRenderer spriteRenderer;
	/// <summary>
	/// Set while SlowEffect runs, so PlaySlowEffect won't start a second one.
	/// </summary>
	private bool isSlowEffect;

	public bool IsSlowEffect {
		get { return isSlowEffect; }
	}

	Vector3 screenPos;

	private GameObject aura;

    /// <summary>
    /// Read by AppearAnimation: true plays the appear effect, honours its delay and uses
    /// appearAnimationTime; false skips the effect and uses suddenAppearAnimationTime.
    /// </summary>
    [HideInInspector]
    public bool nextPlayAppearEffect;

	/// <summary>
	/// Looked up by name once in Start; AppearAnimation switches to the fading shader and, in the
	/// non-jelly cases, back to the default.
	/// </summary>
	private Shader spriteFading;
	private Shader spriteDefault;

	/// <summary>
	/// Found by tag in Start and looked up again in DeathAnimation while still null.
	/// </summary>
	GameObject topUIRoot;
	GameObject treasuresCount;
	Transform treasureTransform;

    void Start()
    {
        EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
		EventManager.instance.AddListener(this, Events.Shader_Status_Change);
        trans=transform;
		
        Camera cam = Keys.FindGameCamera();
        // Projects the sprite through the game camera to screen space, then back through the main
        // camera at depth deepIn3d for position3d.
        screenPos= cam.WorldToScreenPoint(trans.position);
        position3d = Camera.main.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, deepIn3d));

        // A depth equal to the main camera's |z| puts this point on the z = 0 plane when the
        // camera looks straight along the z axis.
        position3dAtZero = Camera.main.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, Mathf.Abs(
         Camera.main.transform.position.z)));

		
        // Null if the renderer isn't a SpriteRenderer; the Sprite setter and every animation
        // depend on it.
        spriteRenderer = renderer as SpriteRenderer;

		spriteFading = Shader.Find("Sprites/Fading");
		spriteDefault = Shader.Find("Sprites/Default");
		topUIRoot = GameObject.FindWithTag ("Top_UIRoot");
		treasuresCount = GameObject.FindWithTag ("TreasuresCount");
		if (treasuresCount != null) {
			treasureTransform = treasuresCount.transform;
		}

    }
	/// <summary>
	/// Also restores alpha to 1, since the death, flee and fade coroutines leave the sprite
	/// transparent.
	/// </summary>
	public Sprite Sprite {
        set {
			spriteRenderer.sprite = value;
			var color = spriteRenderer.color;
			color.a = 1;
			spriteRenderer.color = color;
		}
	}

	public GameObject Aura {
		get { return aura; }
		set { aura = value; }
	}

	public bool IsPlaying {
		get { return isPlaying; }
	}

	#region Animations

	/// <summary>
	/// isPlaying is set before the coroutine starts so callers see it at once; the coroutine clears
	/// it at its end.
	/// </summary>
	public void StartAppearAnimation() {
		isPlaying = true;
		StartCoroutine(AppearAnimation());
	}

	public void StartDeathAnimation() {
		isPlaying = true;
		StartCoroutine(DeathAnimation());
	}

	public void StartFleeAnimation() {
		isPlaying = true;
		StartCoroutine(FleeAnimation());
	}

	/// <summary>
	/// Fades alpha over time seconds without touching isPlaying or sending any event.
	/// </summary>
	public void StartFadeAnimation(float time) {
		StartCoroutine(FadeAnimation(time));
	}

	IEnumerator AppearAnimation() {
		var enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
		var enemy = enemyData.Enemy;

		// The default effect comes from appearEffectPrefab; an enemy whose details name an
		// appearEffect overrides it and supplies the delay.
		var effectPrefab = Keys.GetPhantomKeyEffectPrefabPath(appearEffectPrefab);
		var delay = 0f;
		if (!string.IsNullOrEmpty(enemy.Details.appearEffect)) {
			effectPrefab = Keys.GetPhantomKeyEffectPrefabPath(enemy.Details.appearEffect);
			delay = enemy.Details.appearEffectDelay;
		}

		float t = 0.0f;

		spriteRenderer.material.shader = spriteFading;
		var timer = GameController.Instance.Timer;
        // With the effect on, the sprite starts hidden (_Height 0) and waits delay seconds of game
        // time before revealing.
        if (nextPlayAppearEffect)
        {
			var prefab = Resources.Load<GameObject>(effectPrefab);
			if (prefab != null) {
				Instantiate(prefab);
			}
			spriteRenderer.material.SetFloat("_Height",0);
			if (delay > 0) {
				t = 0;
				while (t < delay) {
					t += timer.deltaTime;
					yield return null;
				}
			}
		
        }

		// Shader status 1 enables the jelly effect, but only for enemies that are neither a boss
		// nor a world boss; otherwise the default material is put back.
		bool isShaderOn = false;;
		if (SoundSettingManager.ShaderStatus == 1)
		{
			isShaderOn = true;
		}

		if (!enemyData.IsBoss && !enemyData.IsWorldBoss && isShaderOn)
		{
            fxJelly.enabled = true;
		}
		else
		{
			fxJelly.enabled = false;
			spriteRenderer.material = defaultMaterial;
        }
		
		// Without a delay the reveal ramps t from 0 to 1. A nonzero delay shows the enemy fully at
		// once, even when nextPlayAppearEffect was false and no wait happened.
		if (delay == 0)
        {
			t = 0;
			while (t < 1) {
				if (nextPlayAppearEffect)
				{
					// E.g. appearAnimationTime 0.5 with 0.1 s frames gives t = 0.2, 0.4 … 1.0,
					// five frames.
					t+= GameController.Instance.Timer.deltaTime / appearAnimationTime;
				}
				else
				{
					t += GameController.Instance.Timer.deltaTime / suddenAppearAnimationTime;
				}
				if (!enemyData.IsBoss && !enemyData.IsWorldBoss && isShaderOn)
				{
					// Jelly alpha is clamped at 1; the _Height branch passes t unclamped, so its
					// last value can slightly exceed 1.
					if (t >= 1f)
					{
						fxJelly._Alpha = 1f;
					}
					else
					{
						fxJelly._Alpha = t;
					}
				}
				else
				{
					spriteRenderer.material.SetFloat("_Height",t);
				}
				
				yield return null;
			}
        } else {

			if (!enemyData.IsBoss && !enemyData.IsWorldBoss && isShaderOn)
			{
				fxJelly._Alpha= 1f;
				
			}
			else
			{
				spriteRenderer.material.SetFloat("_Height",1);
			}
        }

		// Same condition as the non-jelly branch: those cases end on the default shader, while the
		// jelly case keeps the fading one.
		if (enemyData.IsBoss == true || enemyData.IsWorldBoss == true || isShaderOn == false)
		{
			spriteRenderer.material.shader = spriteDefault;
		}

		// The aura is taken from ResourcesObjectPool and kept in aura so the death and flee
		// animations can deactivate it.
		if (!string.IsNullOrEmpty(enemyData.Enemy.AuraEffectName)) {
			aura = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(enemyData.Enemy.AuraEffectName));
		}
	

		// Queued with this component as data; EnemyHealth and EnemyTime both listen for it.
		EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Appear_Animation_Finished, this));

		isPlaying = false;
    }

	/// <summary>
	/// Same fade as DeathAnimation without any item drop or extra wait; it still queues
	/// Enemy_Death_Animation_Finished with null data.
	/// </summary>
	IEnumerator FleeAnimation() {

		if (aura != null) {
			aura.SetActive(false);
		}

        // The disappear effect is fetched from ObjectPool by the prefab's name at position3d.
        if (disappearPrefab != null)
			ObjectPool.instance.GetObjectForType(disappearPrefab.name, false,position3d);
		

		float t = 0f;
		while (t < 1) {
			// Alpha falls as 1 - t over deathAnimationTime seconds of game time; e.g. 0.5 s with
			// 0.1 s frames reaches 0 after five frames.
			t += GameController.Instance.Timer.deltaTime / deathAnimationTime;
			var color = spriteRenderer.color;
			color.a = 1 - t;
			spriteRenderer.color = color;
			yield return null;
		}

		// Once the sprite is invisible, the renderer goes back to defaultMaterial with jelly off.
		fxJelly.enabled = false;
		spriteRenderer.material = defaultMaterial;

		EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Death_Animation_Finished, null));

		isPlaying = false;
	}

	/// <summary>
	/// A time of zero makes t infinite on the first frame, so the loop ends after one step.
	/// </summary>
	IEnumerator FadeAnimation(float time) {

		float t = 0f;
		while (t < 1) {
			t += GameController.Instance.Timer.deltaTime / time;
			var color = spriteRenderer.color;
			color.a = 1 - t;
			spriteRenderer.color = color;
			yield return null;
		}
	}

	/// <summary>
	/// Shows the current enemy's drop first, then the disappear effect and the fade. It waits extra
	/// only if a drop is still showing, then queues the finished event.
	/// </summary>
	IEnumerator DeathAnimation() {

		if (aura != null) {
			aura.SetActive(false);
		}
		GameObject itemDrop = null;
		GameObject lightItemDrop = null;
		var gameContext = Singleton<DataInitializer>.Instance.GameContext;
		// Only the first WillDropItems entry whose Sequence equals the current enemy's is used,
		// because of the break below; each matched drop adds one to Treasures.
		if (gameContext.WillDropItems.Count > 0) {
			foreach (var willDropItem in gameContext.WillDropItems) {
				if (willDropItem.Sequence == gameContext.EnemyData.Sequence) {
					string itemDropEffectName = null;
					string lightItemDropName = null;

					switch (willDropItem.ItemType) {
						case DropItemType.PhantomKeyCard:
							itemDropEffectName = cardDropPrefab;
							lightItemDropName = phantomLightPrefab;
							gameContext.Treasures += 1;
							break;
						case DropItemType.GoldenBatonBox:
							itemDropEffectName = goldBoxPrefab;
							lightItemDropName = normalLightPrefab;
							gameContext.Treasures += 1;
							break;
						case DropItemType.SilverBatonBox:
							itemDropEffectName = silverBoxPrefab;
							lightItemDropName = normalLightPrefab;
							gameContext.Treasures += 1;
							break;
						case DropItemType.CopperBatonBox:
							itemDropEffectName = copperBoxPrefab;
							lightItemDropName = normalLightPrefab;
							gameContext.Treasures += 1;
							break;
						case DropItemType.EpicBatonBox:
							itemDropEffectName = epicBoxPrefab;
							lightItemDropName = epicLightPrefab;
							gameContext.Treasures += 1;
							break;
						case DropItemType.ItemBag:
							itemDropEffectName = itemBagPrefab;
							lightItemDropName = normalLightPrefab;
							gameContext.Treasures += 1;
							break;
						// Any other DropItemType throws ArgumentOutOfRangeException, and none of
						// the steps after it run.
						default:
							throw new ArgumentOutOfRangeException();
					}

					if (topUIRoot==null) {
						topUIRoot = GameObject.FindWithTag ("Top_UIRoot");
					}

					if (treasuresCount==null) {
						treasuresCount = GameObject.FindWithTag ("TreasuresCount");
						if (treasuresCount != null) {
							treasureTransform = treasuresCount.transform;
						}
					}


					if (itemDropEffectName != null) {

						// The drop visual is parented under the top UI root; the light effect then
						// tweens from the drop's position to the treasure counter's.
						itemDrop = ResourcesObjectPool.GetObjectOnPath(Keys.GetItemDropEffectPrefabPath(itemDropEffectName));

						itemDrop.transform.parent = topUIRoot.transform;

						lightItemDrop = ResourcesObjectPool.GetObjectOnPath (Keys.GetItemDropEffectPrefabPath (lightItemDropName));

						TweenPathPalyer tweenPathPlayer = lightItemDrop.GetComponent<TweenPathPalyer> ();
						tweenPathPlayer.StartTweenMoveWithStartAndEndPos (lightItemDropName, itemDrop.transform.position, treasureTransform.position);

						// The bag shake runs on its own coroutine and fires 2.5 s later,
						// independent of this fade.
						StartCoroutine (PlayBagShakeEffect ());
						
					}

					break;
				}
			}
		}

        if (disappearPrefab != null)
		{
            ObjectPool.instance.GetObjectForType(disappearPrefab.name, false, position3d);
		}

		float t = 0f;
		while (t < 1) {
			t += GameController.Instance.Timer.deltaTime / deathAnimationTime;
			var color = spriteRenderer.color;
			color.a = 1 - t;
			spriteRenderer.color = color;
			yield return null;
		}

		fxJelly.enabled = false;
		spriteRenderer.material = defaultMaterial;

		t = 0;
		// If the drop visual is still active after the fade, waits another 1.7 s of game time
		// before queuing the finished event.
		if (itemDrop != null && itemDrop.activeSelf) {
			while (t < 1.7f) {
				t += GameController.Instance.Timer.deltaTime;
				yield return null;
			}
		}

        EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Death_Animation_Finished, null));

		isPlaying = false;
	}

	/// <summary>
	/// Does nothing without an object named Bag. WaitForSeconds runs on scaled time, so an active
	/// slow effect stretches the 2.5 s wait.
	/// </summary>
	IEnumerator PlayBagShakeEffect() {
		var bagObj = GameObject.Find ("Bag");
		if (bagObj != null) {
			
			TweenScale bagTweenScale = bagObj.GetComponent<TweenScale>();

			yield return new WaitForSeconds (2.5f);

			bagTweenScale.PlayForward ();
			// Resetting on finish returns the tween to its start, so the next PlayForward repeats
			// the same shake.
			bagTweenScale.SetOnFinished (delegate {
				bagTweenScale.ResetToBeginning();
			});
		}
	}

	#endregion

	#region Slow Effect

	/// <summary>
	/// Ignored while a slow effect runs, so calls never overlap or stack.
	/// </summary>
	public void PlaySlowEffect() {
		if (!isSlowEffect) {
			isSlowEffect = true;
			StartCoroutine(SlowEffect());
		}
	}

	/// <summary>
	/// Timing uses realtimeSinceStartup, which the time-scale changes don't slow. Lerp clamps t * 3
	/// to 1, so the scale drops from 0.5 to 0.3 over the first third of a second (0.44 at t = 0.1).
	/// It holds at 0.3 until 2 s, then both time scales return to 1.
	/// </summary>
	IEnumerator SlowEffect() {
		ObjectPool.instance.GetObjectForType(yeahPrefab.name, true);
		
		var time = Time.realtimeSinceStartup;
		var t = 0f;
		while (t < 2) {
			t = Time.realtimeSinceStartup - time;
			TimeManager.timeScale = Mathf.Lerp(0.5f, 0.3f, t * 3);
			Time.timeScale = Mathf.Lerp(0.5f, 0.3f, t * 3);
			yield return null;
		}
		TimeManager.timeScale = 1;
		Time.timeScale = 1;
		isSlowEffect = false;
	}

	#endregion

	#region IEventListener implementation

	/// <summary>
	/// Event names are parsed into Events; Enum.Parse throws for a name that isn't a member. Always
	/// returns false.
	/// </summary>
	public bool HandleEvent(IEvent evt) {
		switch ((Events)Enum.Parse(typeof(Events), evt.GetName())) {
			case Events.Enemy_TakeDamage:
				// Every Enemy_TakeDamage event shakes the object by criticalShake over
				// criticalShakeDuration.
				iTween.ShakePosition(gameObject, criticalShake, criticalShakeDuration);
				break;
			case Events.Shader_Status_Change:
				// Ignored until a DataInitializer exists. With enemy data, jelly is on only for
				// shader status 1 and a non-boss enemy; without enemy data, status alone decides.
				// Turning jelly off also restores the default shader.
				if(Singleton<DataInitializer>.InstanceExists){
					var gameContext = Singleton<DataInitializer>.instance.GameContext;
					if (gameContext != null)
					{
						var enemyData = gameContext.EnemyData;
						if (enemyData != null)
						{
							if (SoundSettingManager.ShaderStatus == 1)
							{
								if(!enemyData.IsBoss && !enemyData.IsWorldBoss){
									fxJelly.enabled = true;
                                    fxJelly._Alpha = 1f;
								}else{
									fxJelly.enabled = false;
									spriteRenderer.material.shader = spriteDefault;
								}
								
							}
							else
							{
								fxJelly.enabled = false;
								spriteRenderer.material.shader = spriteDefault;
							}
						}
						else
						{
							if (SoundSettingManager.ShaderStatus == 1)
							{
								fxJelly.enabled = true;
                                fxJelly._Alpha = 1f;
							}
							else
							{
								fxJelly.enabled = false;
								spriteRenderer.material.shader = spriteDefault;
							}
						}
					}
				}
				break;
		}

		return false;
	}

	#endregion
}
