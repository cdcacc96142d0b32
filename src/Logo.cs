/*
 * Shows a named sprite from the component's atlas for a set duration, with a TweenAlpha fade near
 * the end. Update counts the duration down and hides the sprite when it runs out.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
[RequireComponent(typeof(TweenAlpha))]
public class Logo : BaseMonoBehaviour {
	
	private UISprite sprite;
	private BetterList<string> spriteNames;
	private float duration;
	private TweenAlpha tweener;
	
	void Awake() {
		sprite = GetComponent<UISprite>();
		spriteNames = sprite.atlas.GetListOfSprites();
		tweener = GetComponent<TweenAlpha>();
	}
	
	public void Show(string spriteName, float duration) {
		// Only names present in the atlas are accepted. An unknown name is logged and the current
		// state is left as it was.
		if (spriteNames.Contains(spriteName)) {
			sprite.spriteName = spriteName;
			sprite.enabled = true;
			sprite.alpha = 1.0f;
			tweener.enabled = false;
			// Re-arms the tween from its start, so every Show fades the same way even if it
			// interrupts a running fade.
			tweener.ResetToBeginning();
			this.duration = duration;
		} else {
			Debug.LogError("unknown logo: " + spriteName);
		}
	}
	
	void Update() {
		if (duration > 0) {
			duration -= TimeManager.deltaTime;
			// The tween starts once the remaining time falls below SkillLogo's animation phase.
			// For example, with 2 s shown and a 0.5 s phase, it starts after 1.5 s.
			if (!tweener.enabled && duration < Singleton<SkillLogo>.Instance.animationPhase) {
				tweener.enabled = true;
			}
			if (duration <= 0) {
				tweener.enabled = false;
				sprite.enabled = false;
			}
		}
	}
	
	public bool IsEmpty {
		// Empty means the logo has been hidden by the countdown or has never been shown.
		get { return !sprite.enabled; }
	}
	
	public string SpriteName {
		get { return sprite.spriteName; }
	}
}
