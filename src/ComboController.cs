/*
 * Counts combos from stone events into the shared GameData and drains the combo timer each frame
 * while a battle runs. GameData arrives with the data-initialized event, after which this
 * controller queues its own initialized event. The timer stays paused from creation until a game
 * start with a living enemy, and pauses again on enemy death. The current fever step is also
 * turned into a bonus here.
 */
using System.Collections.Generic;
using Ixrovel.SymphonicPuzzle;
using UnityEngine;

public class ComboController : Singleton<ComboController>, IEventListener {
	
	public float[] feverStepsBonus;
	private GameData gameData;

	private bool pause = true;

	private void Awake () {
		EventManager.instance.AddListener (this, Events.Stones_Combined);
		EventManager.instance.AddListener (this, Events.Stones_Destroyed);
		EventManager.instance.AddListener (this, Events.Data_Initialized);
		EventManager.instance.AddListener (this, Events.Enemy_Death);
		EventManager.instance.AddListener (this, Events.GameStart);
	}

	public bool HandleEvent (IEvent evt) {
		Events e = EnumHelper.Parse<Events> (evt.GetName ());
		switch (e) {
			case Events.Stones_Combined:
				gameData.IncreaseCombo (((List<CombinationInfo>)evt.GetData ()).Count);
				break;

			case Events.Stones_Destroyed:
				gameData.IncreaseCombo (((List<StoneGroup>)evt.GetData ()).Count);
				break;

			case Events.Data_Initialized:
				gameData = ((GameContext)evt.GetData ()).GameData;
				EventManager.instance.QueueEvent (new BaseEvent (Events.ComboController_Initialized, this));
				break;

			case Events.Enemy_Death:
				pause = true;
				break;

			case Events.GameStart:
				if (!Singleton<DataInitializer>.instance.GameContext.EnemyData.IsDeath) {
					pause = false;
				}
				break;
		}

		return false;
	}

	public int FeverStep {
		get {
			return gameData.FeverStep;
		}
	}

	public float FeverStepBonus {
		get {
			int step = gameData.FeverStep;
			// Steps past the end of the table reuse its last entry, and the result never drops
			// below zero: with bonuses {0, 0.1, 0.2}, step 5 and extra -0.3 gives 0.2 - 0.3,
			// clamped to 0.
			float feverStepBonus = this.feverStepsBonus [step < this.feverStepsBonus.Length ? step : this.feverStepsBonus.Length - 1];
			feverStepBonus += gameData.ExtraFeverComboBonus;
			feverStepBonus = feverStepBonus < 0f ? 0f : feverStepBonus;
			return feverStepBonus;
		}
	}

	private void Update () {
		// Counts down only while a combo is running; gameData stays null until data is
		// initialized.
		if (!pause && gameData != null && gameData.Combo > 0) {
			gameData.ComboTimeCountDown -= TimeManager.deltaTime;
			if (gameData.ComboTimeCountDown == 0) {
				gameData.ComboBroken ();
			}
		}
	}
}
