/*
 * Runs the reflect buff at runtime. On Data_Initialized it fetches the shared trigger effect set
 * to the phantom key's image. On each Enemy_Attacked it may install a one-shot damage filter that
 * forwards the incoming damage to the enemy, zeroes the player's damage, plays the effect and
 * removes itself.
 */
using UnityEngine;
using System;

[SerializeAll]
class ReflectBuffAction : IDeserialized, IEventListener
{	
	private float percent;

	[DoNotSerialize]
	private TriggerEffectController triggerFX;
	
	protected ReflectBuffAction()
	{
	}
	
	internal ReflectBuffAction(float _percent, float _take)
	{
		this.percent = _percent;
	}

	public bool HandleEvent (IEvent evt)
	{
		
		Events eventName = evt.GetName().Parse<Events>();
		switch(eventName)
		{
			case Events.Data_Initialized:{
				triggerFX = TriggerEffectController.Instance.Set(DataInitializer.Instance.GameContext.PlayerData.PhantomKey.Details);
				break;
			}
			case Events.Enemy_Attacked:{
				BuffAction();
				break;
			}
		}
		return false;
	}
	
	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.Enemy_Attacked);
	}
	
	private void BuffAction(){
		// Random.value lies in 0..1, so a percent of 0.3 arms the filter on about 30 percent of
		// enemy attacks.
		if(RandomBuffActiveByPercent(percent)){
			DataInitializer.Instance.GameContext.PlayerData.ReplaceDamageFilter = PlayerTakeDamage;
		}
	}
	
	private void PlayerTakeDamage(ref Damage _damage, bool _prediction = false){
		EnemyTakeDamage(_damage);
		// The damage is forwarded to the enemy first and only then zeroed for the player.
		_damage = (Damage)0;
		triggerFX.Play();
		// Clearing the filter means only the next hit is reflected.
		DataInitializer.Instance.GameContext.PlayerData.ReplaceDamageFilter = null;
	}
	
	private void EnemyTakeDamage(Damage _damage){
		DataInitializer.Instance.GameContext.EnemyData.TakeDamage(_damage);
	}
	
	private bool RandomBuffActiveByPercent(float _percent){
		float random = UnityEngine.Random.value;
		
		if(random<_percent){
			return true;
		}
		
		return false;
		
	}
}
