/*
 * Drives a row of combo light sprites, the children of this object, as a gauge of the remaining
 * combo time held in GameData. A combo fades the lights in one after another through a coroutine.
 * Update then turns them off from the top down as the combo time percentage drops. A warning hides
 * them all, and its end relights them from the current percentage, as does a game start that
 * resumes a running combo. lightIndex points at the light being changed and is clamped back into
 * range before use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class ComboLightController : BaseMonoBehaviour, IEventListener {
	public float maxAlpha;
	public float timeForAllLightToAppear;

	private List<UISprite> lightUISprites;
	private GameData gameData;
	private float timerToAppearOneLight;
	private float timeForOneLigthToAppear;
	private float initialComboTimePercentTimer;
	/// <summary>
	/// Fraction of the full combo time already shown as drained; a light goes out when the
	/// remaining percentage reaches one minus this value.
	/// </summary>
	private float comboTimePercentTimer;
	private bool isDuringCombo;
	private int lightIndex;
	private int totalLights;
	private float fullComboTimePercentLocal = 1f;
	private float timeForOneLightToDisappear;
	private float timeForAllLightToDisappear;
	private float timerToDisappearOneLight;
	private bool isWarning;
	private GameObject cachedGameobject;
	
	private void Awake () {
		EventManager.instance.AddListener (this, Events.Data_Initialized);
		EventManager.instance.AddListener (this, Events.GameStart);
		EventManager.instance.AddListener (this, Events.GamePause);
		EventManager.instance.AddListener (this, Events.Combo);
		EventManager.instance.AddListener (this, Events.Combo_Broken);
		EventManager.instance.AddListener (this, Events.Warning_Sound);
		EventManager.instance.AddListener (this, Events.GameOver);
		cachedGameobject = gameObject;
	}

	private void resetAllTimer () {
		comboTimePercentTimer = initialComboTimePercentTimer;
		timerToAppearOneLight = 0f;
	}

	public void  ChangeComboLightBlue () {
		for (int i = 0; i < lightUISprites.Count; i++) {
			lightUISprites[i].spriteName = "ComboLight_blue";
		}
	}

	public void ChangeComboLightNormal () {
		for (int i = 0; i < lightUISprites.Count; i++) {
			lightUISprites[i].spriteName = "ComboLight_Revised2";
		}
	}

	private void Start () {
		lightUISprites = new List<UISprite> ();
		foreach (Transform lightUISprite in this.transform) {
			lightUISprites.Add (lightUISprite.gameObject.GetComponent<UISprite> ());
			lightUISprite.gameObject.GetComponent<UISprite> ().alpha = 0f;
		}

		totalLights = lightUISprites.Count;
		// With 5 child lights and timeForAllLightToAppear 1, each light fades in over 0.2 s and
		// stands for a 0.2 slice of the combo time.
		timeForOneLigthToAppear = timeForAllLightToAppear / totalLights;
		initialComboTimePercentTimer = fullComboTimePercentLocal / totalLights;
		comboTimePercentTimer = initialComboTimePercentTimer;
	}

	public bool HandleEvent (IEvent evt) {
		Events e = EnumHelper.Parse<Events> (evt.GetName ());
		switch (e) {
			case Events.Data_Initialized:
				gameData = ((GameContext)evt.GetData ()).GameData;
				break;

			case Events.GameStart:
				if (gameData.ComboTimePercent > 0f && !isWarning) {	//when rejoining game
					lightIndex = 0;
					// Dividing the remaining countdown by the remaining fraction recovers the full
					// combo duration, which is split evenly among the lights.
					timeForAllLightToDisappear = gameData.ComboTimeCountDown / gameData.ComboTimePercent;
					timeForOneLightToDisappear = timeForAllLightToDisappear / totalLights;
					timerToDisappearOneLight = timeForOneLightToDisappear;
					// Lights one sprite per slice covered by the remaining percentage: with 5
					// lights, a timer of 0.2 and percentage 0.5, lights 0 and 1 come on and the
					// timer ends at 0.6.
					while (comboTimePercentTimer <= gameData.ComboTimePercent && lightIndex < totalLights && lightIndex >= 0 && !isWarning) {
						comboTimePercentTimer += initialComboTimePercentTimer;
						lightUISprites[lightIndex].alpha = maxAlpha;
						++lightIndex;
					}
					comboTimePercentTimer = fullComboTimePercentLocal - comboTimePercentTimer;
					isDuringCombo = true;
				}
				break;

			case Events.Combo:
				if (cachedGameobject == null) {
					cachedGameobject = gameObject;
				}
				if (cachedGameobject.activeSelf) {
					StartCoroutine (AppearAllLights ());
				}
				break;

			case Events.Combo_Broken:
				if (cachedGameobject == null) {
					cachedGameobject = gameObject;
				}
				if (cachedGameobject.activeSelf) {
					lightUISprites[0].alpha = 0f;
					lightIndex = 0;
					isDuringCombo = false;
					if (gameData.FeverStep > 0) {
						StartCoroutine (AppearAllLights ());
					}
				}
				break;

			case Events.Warning_Sound:
				isWarning = (bool)evt.GetData ();
				if (isWarning) {
					// Hides every light and leaves lightIndex at -1, which the fill coroutine and
					// Update reset to 0.
					lightIndex = totalLights - 1;
					while (lightIndex >= 0) {
						lightUISprites[lightIndex].alpha = 0f;
						--lightIndex;
					}
				} else {
					if (gameData.ComboTimePercent > 0f) {
						lightIndex = 0;
						comboTimePercentTimer = initialComboTimePercentTimer;
						while (comboTimePercentTimer <= gameData.ComboTimePercent && lightIndex < totalLights) {
							comboTimePercentTimer += initialComboTimePercentTimer;
							lightUISprites[lightIndex].alpha = maxAlpha;
							++lightIndex;
						}
						comboTimePercentTimer = fullComboTimePercentLocal - comboTimePercentTimer;
					}
				}
				break;

			case Events.GamePause:
				if (gameData != null && gameData.ComboTimePercent > 0f) {
					isDuringCombo = true;
				}
				break;
			case Events.GameOver:
				isDuringCombo = false;
				break;
		}

		return false;
	}

	private IEnumerator AppearAllLights () {
		// Stops Update's draining while filling, and gives each light an equal share of the
		// current countdown to fade out; starting from a full row steps back to refill the top
		// light.
		isDuringCombo = false;
		timeForAllLightToDisappear = gameData.ComboTimeCountDown;
		timeForOneLightToDisappear = timeForAllLightToDisappear / totalLights;
		timerToDisappearOneLight = timeForOneLightToDisappear;
		if (lightIndex < 0) {
			lightIndex = 0;
		} else if (lightIndex == totalLights) {
			--lightIndex;
		}
		while (lightIndex < totalLights) {
			timerToAppearOneLight += Time.deltaTime;
			if (!isWarning) {
				lightUISprites [lightIndex].alpha = (timerToAppearOneLight / timeForOneLigthToAppear) * maxAlpha;
			}
			if (timerToAppearOneLight >= timeForOneLigthToAppear) {
				timerToAppearOneLight = 0;
				if (!isWarning) {
					lightUISprites [lightIndex].alpha = maxAlpha;
				}
				lightIndex++;
			}
			yield return null;
		}
		// After the last light, waits the full fill time again before draining starts with reset
		// timers.
		yield return new WaitForSeconds (timeForAllLightToAppear);
		isDuringCombo = true;
		resetAllTimer ();
	}

	private void Update () {
		if (isDuringCombo && !TimeManager.Pause) {
			if (lightIndex == totalLights) {
				lightIndex = totalLights - 1;
			} else if (lightIndex < 0) {
				lightIndex = 0;
			}
			timerToDisappearOneLight -= Time.deltaTime;
			if (!isWarning) {
				lightUISprites [lightIndex].alpha = (timerToDisappearOneLight / timeForOneLightToDisappear) * maxAlpha;
			}
			// Example after a fill with 5 lights: the reset timer is 0.2, so the top light goes
			// out when the percentage reaches 0.8, the index drops to 3 and the next threshold
			// becomes 0.6.
			if (gameData.ComboTimePercent <= (fullComboTimePercentLocal - comboTimePercentTimer)) {
				timerToDisappearOneLight = timeForOneLightToDisappear;
				if (!isWarning) {
					lightUISprites [lightIndex].alpha = 0;
				}
				lightIndex--;
				comboTimePercentTimer += initialComboTimePercentTimer;
			}
		}
	}
}
