/*
 * Plays a rising series of connect sounds for consecutive stone combinations, starting over after
 * a period with no combination. The step counter and idle timer live in a state object stored in
 * the GameContext under STATE_KEY, so an existing context hands back its earlier state. Update
 * drains the idle time each frame, and the state's setter resets the step when the time runs out.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))]
public class ConnectSoundEffectController : Singleton<ConnectSoundEffectController>, IEventListener {
	public
	const string STATE_KEY = "ConnectSoundEffectController_State";

	public AudioClip[] connectSounds;
	public float limitIdleTime;

	private ConnectSoundEffectControllerState state;

	private AudioSource cachedAudioSource;

	private void Awake () {
		cachedAudioSource = audio;
		cachedAudioSource.volume = SoundSettingManager.SFXVolume;

		EventManager.instance.AddListener (this, Events.Data_Initialized);
		EventManager.instance.AddListener (this, Events.Stones_Combined);
		EventManager.instance.AddListener (this, Events.SFX_Volume_Change);
	}

	private void Start () {}


	public bool HandleEvent (IEvent evt) {
		Events e = (Events)System.Enum.Parse (typeof(Events), evt.GetName ());
		switch (e) {
			case Events.Stones_Combined:
				state.RemainingIdleTime = limitIdleTime;
				// Steps beyond the clip list repeat the last clip: with 3 clips, steps 0, 1, 2, 3
				// play clips 0, 1, 2, 2.
				int index = state.connectSoundStep < connectSounds.Length ? state.connectSoundStep : connectSounds.Length - 1;
				cachedAudioSource.PlayOneShot (connectSounds [index]);
				state.connectSoundStep ++;
				break;
			case Events.Data_Initialized:
				GameContext gameContext = evt.GetData () as GameContext;
				if (!gameContext.ContainsKey (STATE_KEY)) {
					state = new ConnectSoundEffectControllerState ();
					gameContext.SetValue (STATE_KEY, state);
				} else {
					state = gameContext.GetValue<ConnectSoundEffectControllerState> (STATE_KEY, null);
				}
				break;
			case Events.SFX_Volume_Change:
				cachedAudioSource.volume = (float)evt.GetData ();
				break;
		}
		return false;
	}

	void Update () {
		if (state != null) {
			state.RemainingIdleTime -= TimeManager.deltaTime;
		}
	}
	
}


[SerializeAll]
internal class ConnectSoundEffectControllerState {
	private float remainingIdleTime;
	internal int connectSoundStep;

	public ConnectSoundEffectControllerState () {}

	/// <summary>
	/// Any value at or below zero is stored as zero and restarts the sound sequence from step 0.
	/// </summary>
	internal float RemainingIdleTime {
		get {
			return remainingIdleTime;
		}
		set {
			remainingIdleTime = value;
			if (remainingIdleTime <= 0) {
				remainingIdleTime = 0;
				connectSoundStep = 0;
			}
		}
	}
}
