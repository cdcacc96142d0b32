/*
 * Shows the next fever level, FeverStep + 1, on a UILabel while the combo is above zero and the
 * game isn't over, and clears it otherwise. Two TweenScale components animate it: the Loop-style
 * one becomes loopEffect and the other startEffect. The start effect plays once with a pooled
 * particle on a fever increase or on the first combo after the label was cleared, then hands over
 * to the loop.
 */
using Ixrovel.SymphonicPuzzle;
using UnityEngine;
using System;

[RequireComponent(typeof(UILabel))]
public class FeverNumber : BaseMonoBehaviour, IEventListener {
	private UILabel label;
    private GameData gameData;

	private bool isGameOver;
	TweenScale startEffect;
	TweenScale loopEffect;

	public GameObject startParticle;

	private void Awake() {
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.Combo);
        EventManager.instance.AddListener(this, Events.Fever_Increased);
        EventManager.instance.AddListener(this, Events.Fever_Decreased);
		EventManager.instance.AddListener(this, Events.GameOver);

        label = GetComponent<UILabel>();
        label.text = null;

		var effects = GetComponents<TweenScale>();
		// With any count other than two, both tweens stay null.
		if(effects.Length!=2){
			Debug.LogError("must have 2 TweenScale attached");
		}else{

			for(int i=0;i<2;i++){
				if(effects[i].style.Equals(UITweener.Style.Loop)){
					loopEffect = effects[i];
				}else{
					startEffect = effects[i];
				}
			}

		}
	}

	public bool HandleEvent(IEvent evt) {

		switch ((Events)Enum.Parse(typeof(Events), evt.GetName())) {
			case Events.Data_Initialized:
				gameData = ((GameContext)evt.GetData()).GameData;
				UpdateComboLabel(false);
				break;
			case Events.GameOver:
				isGameOver = true;
				break;
            case Events.Fever_Decreased:
				UpdateComboLabel(false);
				break;
			case Events.Fever_Increased:
				UpdateComboLabel(true);
				break;
			case Events.Combo:
				// Only a combo arriving while the label is empty replays the start effect.
				if (string.IsNullOrEmpty(label.text)) {
					UpdateComboLabel(true);
				}
				break;
		}

		return false;
	}

	private void UpdateComboLabel(bool playStartEffect) {
		if (gameData.Combo > 0 && !isGameOver) {
            // E.g. FeverStep 0 shows 1.
            label.text = (gameData.FeverStep + 1).ToString();

			if(playStartEffect) 
			{
				ObjectPool.instance.GetObjectForType(startParticle.name, true);

				loopEffect.enabled=false;
				startEffect.ResetToBeginning();
				// The loop, disabled above, restarts only after the start tween finishes.
				startEffect.SetOnFinished(delegate() {
					loopEffect.PlayForward();
				});
				startEffect.PlayForward();
			}
			else
			{
				loopEffect.enabled=true;
			}
		} else {
			label.text = null;
		}
	}

}
