/*
 * Drives fever visuals from fever events. Each fever step lights its own particle set, a
 * warning-sound flag creates or destroys a warning object, and Data_Initialized restores a saved
 * step. Increases and decreases also go to SendStateMessage with the step. The Idle, Flash and Run
 * handlers below move between states, and Flash returns to Run after flashDuration.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System;
using Ixrovel.SymphonicPuzzle;

public class FeverFx : StateMachineBehaviourEx, IEventListener {
	
    public GameObject warningEffectPrefab;

    public ParticleSystem feverFlash;
    public ParticleSystem[] feverFxs;
    public ParticleSystem[] feverFloors;
    public float flashDuration;

	bool isWarning = false;

	GameObject warningEffect = null;
	void Start () {
		EventManager.instance.AddListener(this, Events.Fever_Increased);
		EventManager.instance.AddListener(this, Events.Fever_Decreased);
		EventManager.instance.AddListener(this, Events.Warning_Sound);
        EventManager.instance.AddListener(this, Events.Data_Initialized);

        currentState = State.Idle;
	}

    #region IEventListener implementation

    public bool HandleEvent(IEvent evt) {
		switch ((Events)Enum.Parse(typeof(Events), evt.GetName())) {
			case Events.Fever_Decreased:
				var step = (int)(evt.GetData());
				OnFeverDecreased(step);
				break;
			case Events.Fever_Increased:
				feverFlash.Play();
				var fever = (int)(evt.GetData());
				OnFeverIncreased(fever);
				break;
			case Events.Warning_Sound:
				//播放警告特效
				isWarning = (bool)(evt.GetData());
				if(isWarning)
				{
					// Each true flag instantiates a new warning object; false destroys only the
					// one last stored.
					warningEffect = Instantiate(warningEffectPrefab) as GameObject;
				}
				else
				{
					Debug.Log("Destroy warning: " + warningEffect);
					if (warningEffect != null)
					{
						GameObject.Destroy(warningEffect);
						warningEffect = null;
					}
				}
				
				OnWarning();
				break;
            case Events.Data_Initialized:
                var gameData = (evt.GetData() as GameContext).GameData;
                
                int feverStep = gameData.FeverStep;
                // A saved step above zero restores its effects and starts in Run, skipping Flash.
                if (feverStep > 0)
                {
                    PlayFeverEffects(feverStep);
                    currentState = State.Run;
                }
                
                break;
        }

		return false;
	}
   
	#endregion

	void OnFeverDecreased(int feverStep)
	{
		PlayFeverEffects(feverStep);
		SendStateMessage(feverStep);
	}

	void OnWarning()
	{
		SendStateMessage();
	}

    /// <summary>
    /// Step N plays index N - 1 of feverFxs and feverFloors and stops every other feverFxs entry;
    /// e.g. step 2 plays index 1. Steps of 0 or below, or beyond the array, stop them all. Floors
    /// are never stopped here, and feverFloors needs an entry for every feverFxs index.
    /// </summary>
    void PlayFeverEffects(int fever)
    {
        for (int i = 0; i < feverFxs.Length; i++)
        {
            if (fever - 1 == i)
            {
                feverFlash.Play();
                feverFxs[i].Play();
                feverFloors[i].Play();
            }
            else
            {
                feverFxs[i].Stop();
            }
        }
    }

    #region Fever State

    void OnFeverIncreased(int fever) {
        // A step of 0 or less is ignored here; HandleEvent has already played the flash.
        if (fever > 0)
        {
            PlayFeverEffects(fever);
            SendStateMessage(fever);
        }
	}
	
	enum State {
		Idle,
		Flash,
		Run
	}

	void Idle_OnFeverIncreased(int fever) {
		currentState = State.Flash;
	}

	/// <summary>
	/// Waits flashDuration through TimeManager.WaitForSeconds before moving on to Run.
	/// </summary>
	IEnumerator Flash_EnterState() {
		yield return StartCoroutine(TimeManager.WaitForSeconds(flashDuration));
		currentState = State.Run;
	}

	void Run_OnFeverDecreased(int feverStep) {
		// Run drops back to Idle only when the step reaches 0 or below.
		if (feverStep <= 0) {
			currentState = State.Idle;
		}
	}

	void Run_OnFeverIncreased(int fever) {
		currentState = State.Flash;
	}

	#endregion

}
