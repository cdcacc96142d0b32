using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class PlayerHpLabel: BaseMonoBehaviour, IEventListener 
{ 
	[HideInInspector]
	public float animationSpeed; 
	private UILabel label; 
	private PlayerData playerData; 
	private string HpStringType = "#,##0";
	private Vector3 position3d;
	private int hp;
	
	private void Awake()
	{
		label = this.GetComponent<UILabel>();
		EventManager.instance.AddListener(this, Events.Data_Initialized);
	}

	public bool HandleEvent (IEvent evt)
	{		
		Events evtName = EnumHelper.Parse<Events>(evt.GetName());
		switch(evtName)
		{
		case Events.Data_Initialized:
			
			playerData = ((GameContext) evt.GetData()).PlayerData;
			label.text = playerData.Hp.ToString(HpStringType);
			hp = playerData.Hp;
			break;
		}
		return false;
	}

	private void Update()
	{
		if(playerData != null && hp != playerData.Hp)
		{
			// Step is a fraction of MaxHp, e.g. speed 2 and 0.016 s gives 3% of MaxHp; truncation
			// to int can give 0 for small MaxHp, so the step is kept at least 1.
			int interpolatedValue = Mathf.Max(1, (int) Mathf.Lerp(0, playerData.MaxHp, animationSpeed * TimeManager.deltaTime));
			if(hp > playerData.Hp){
				hp -= interpolatedValue;
				if(hp < playerData.Hp){
					hp = playerData.Hp;
				}
			}
			else{
				hp += interpolatedValue;
				if(hp > playerData.Hp){
					hp = playerData.Hp;
				}
			}
			label.text = hp.ToString(HpStringType);
		}
	}
}
