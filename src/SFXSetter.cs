/*
 * Keeps this object's AudioSource at the saved SFX volume. The volume is applied on enable and
 * then follows SFX_Volume_Change events while the object lives.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class SFXSetter : BaseMonoBehaviour, IEventListener {
	
	private void OnEnable() {
		
		if(audio != null) {
			
			audio.volume = SoundSettingManager.SFXVolume;
			EventManager.instance.AddListener(this, Events.SFX_Volume_Change);
		}
	}
	
	public bool HandleEvent(IEvent evt) {
		
		Events eventType = EnumHelper.Parse<Events>(evt.GetName());
		switch(eventType) {
		case Events.SFX_Volume_Change:
			
			float newVolume = (float) evt.GetData();
			audio.volume = newVolume;
			break;
		}
		
		return false;
	}
	
	private void OnDestroy() {
		
		// Mirrors the audio check in OnEnable, and skips detaching once the EventManager no longer
		// exists.
		if(audio != null && EventManager.InstanceExists) {
			
			EventManager.instance.DetachListener(this, Events.SFX_Volume_Change);
		}
	}
}
