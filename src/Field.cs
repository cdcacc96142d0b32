/*
 * Drives a grayscale effect on every field sprite's material in response to warning-sound and
 * game-over events. HandleEvent picks a fade direction and resumes from the current amount. Update
 * then steps a normalized 0..1 fade value each frame and maps it onto 0..maxGrayscaleValue.
 */
using UnityEngine;

public class Field : BaseMonoBehaviour, IEventListener {
	public SpriteRenderer[] fields;
	public float grayscaleFadeSpeed;
	public float maxGrayscaleValue;

	float fadeValue;
	bool isFading = false;
	float fadeDirection;
	PlayerData playerData;

	void Start() {
		EventManager.instance.AddListener(this, Events.Warning_Sound);
		EventManager.instance.AddListener(this, Events.GameOver);
	}

	void Update() {
		if(isFading) {
			fadeValue += TimeManager.deltaTime * fadeDirection * grayscaleFadeSpeed;
			// Fading stops as soon as the stepped value leaves the 0..1 range in the current
			// direction.
			if((fadeDirection > 0 && fadeValue <= 1f) || (fadeDirection < 0 && fadeValue >= 0f)) {
				foreach(SpriteRenderer sr in fields) {
					sr.material.SetFloat("_EffectAmount", Mathf.Lerp(0f, maxGrayscaleValue, fadeValue));
				}
			} else {
				isFading = false;
			}
		}
	}

	public bool HandleEvent(IEvent evt) {
		bool active = (bool) evt.GetData();
		// On game over, true data fades back toward color (-1). On a warning, true fades toward
		// gray (+1). False data reverses each.
		fadeDirection = evt.GetName().Equals(Events.GameOver.ToString()) ? (active ? -1 : 1) : (active ? 1 : -1);
		isFading = true;
		// Resumes from the live amount. For example, 0.4 with a max of 0.8 gives a fade value of
		// 0.5.
		fadeValue = fields[0].material.GetFloat("_EffectAmount") / maxGrayscaleValue;
		return false;
	}
}
