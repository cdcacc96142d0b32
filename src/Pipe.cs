/*
 * Plays a scale tween while the fever step is above zero. It listens for fever increase, fever
 * decrease and data initialization events and reads the current step from each. A positive step
 * restarts the tween from its beginning, and any other step disables it.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class Pipe : BaseMonoBehaviour, IEventListener {
	private TweenScale tweenScale;

	// Use this for initialization
	void Awake () {
		tweenScale = this.GetComponent<TweenScale>();

		EventManager.instance.AddListener(this, Events.Fever_Increased);
		EventManager.instance.AddListener(this, Events.Fever_Decreased);
		EventManager.instance.AddListener(this, Events.Data_Initialized);
	}
	
	public bool HandleEvent (IEvent evt)
	{
		int feverStep = 0;
		
		Events evtType = EnumHelper.Parse<Events>(evt.GetName());
		switch(evtType)
		{
		case Events.Fever_Increased:
		case Events.Fever_Decreased:
			feverStep = (int)(evt.GetData());
			break;

		case Events.Data_Initialized:
			feverStep = (evt.GetData() as GameContext).GameData.FeverStep;
			break;
		}
		
		if(feverStep > 0)
		{
			tweenScale.ResetToBeginning();
			tweenScale.enabled = true;
		}
		else
		{
			tweenScale.enabled = false;
		}

		return false;
	}
}
