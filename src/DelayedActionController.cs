/*
 * Runs delayed actions once their countdown ends, keeping the pending actions and their remaining
 * seconds in a state object stored in the GameContext. Countdowns are frozen from data
 * initialization until a game start, and again after enemy death.
 */
using System.Collections.Generic;

public class DelayedActionController : Singleton<DelayedActionController>, IEventListener {
	private
	const string STATE_KEY = "DelayedActionController_State";
	
	private GameContext gameContext;
	private DelayedActionControllerState state;
	private List<DelayedAction> keys;

	private void Awake () {
		EventManager.instance.AddListener (this, Events.Data_Initialized);
		EventManager.instance.AddListener (this, Events.GameStart);
		EventManager.instance.AddListener (this, Events.Enemy_Death);
		EventManager.instance.AddListener (this, Events.GameController_Initialized);
		keys = new List<DelayedAction> ();
	}

	public void SubmitAction (DelayedAction action) {
		// Resubmitting an action that is already pending restarts its countdown from its full
		// delay.
		state.actionList [action] = action.Delay;
	}

	public bool Contains (DelayedAction action) {
		return state.actionList.ContainsKey (action);
	}

	public void CancelAction (DelayedAction action) {
		state.actionList.Remove (action);
	}

	public bool HandleEvent (IEvent evt) {
		Events e = EnumHelper.Parse<Events> (evt.GetName ());
		switch (e) {
			case Events.Data_Initialized:
				gameContext = (GameContext)evt.GetData ();
				if (!gameContext.TryGetValue (STATE_KEY, out state)) {
					state = new DelayedActionControllerState ();
					state.actionList = new Dictionary<DelayedAction, float> ();
					gameContext.SetValue (STATE_KEY, state);
				}
				state.pause = true;
				break;
			case Events.GameStart:
				state.pause = false;
				break;
			case Events.Enemy_Death:
				state.pause = true;
				break;
		}
		return false;
	}

	void LateUpdate () {
		if (state == null || state.pause) {
			return;
		}
		if (gameContext == null) {
			return;
		}
		if (state.actionList.Count == 0) {
			return;
		}
		if (state.actionList.Count > 0) {
			// Copying the keys first lets an action submit or cancel actions while the loop runs,
			// and the ContainsKey check skips any removed meanwhile. For example, a delay of 2
			// with 0.5 s frames executes on the fourth unpaused frame.
			keys.Clear ();
			keys.AddRange (state.actionList.Keys);
			for (int i = 0; i < keys.Count; i++) {
				DelayedAction key = keys [i];
				if (state.actionList.ContainsKey (key)) {
					state.actionList [key] -= TimeManager.deltaTime;
					if (state.actionList [key] <= 0f) {						
						key.Execute (gameContext);
						state.actionList.Remove (key);
					}
				}
			}
		}
	}
}
