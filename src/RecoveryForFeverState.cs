/*
 * Adds a recovery filter to the CharacterActionFactory once game data is initialized. The filter
 * scales each cure amount by the multiplier for the current fever step. Deserialized
 * re-subscribes, since the event registration is not part of the saved object.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
class RecoveryForFeverState : IDeserialized, IEventListener
{
	private Dictionary<int, float> recovery;
	
	internal RecoveryForFeverState(string stateKey, Dictionary<int, float> recovery)
	{
		this.recovery = recovery;
	}
	
	protected RecoveryForFeverState()
	{
	}


	
	public bool HandleEvent(IEvent evt)
	{
		Events eventName = evt.GetName().Parse<Events>();
		switch(eventName)
		{
			case Events.Data_Initialized:
			{
				CharacterActionFactory factory = FactoryFactory.Get<CharacterActionFactory>();
				factory.recoveryFilters += this.RecoveryFilter;
				
				break;
			}
		}
		
		return false;
	}
	
	private void RecoveryFilter(ref int cure) {
		int feverStep = ComboController.Instance.FeverStep;
		// FeverStep is matched directly against the 0-based keys, and steps with no entry leave
		// cure unchanged.
		if (recovery.ContainsKey(feverStep)) {
			// cure 40 with multiplier 0.5 becomes 40 + floor(20) = 60. A multiplier of -1.5 gives
			// -20, which the check below raises to 0.
			cure += Mathf.FloorToInt(cure * recovery[feverStep]);
			Debug.Log("FeverStep: " + feverStep + " cure filter to: " + cure);
			if (cure < 0) {
				cure = 0;
			}
		}
	}
	
	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.Data_Initialized);
	}
}
