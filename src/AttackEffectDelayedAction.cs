/*
 * Plays the visual for one delayed hit. When its delay expires and the targeted enemy is still
 * current, Execute spawns the attack effect under the stored UI root, colored by the character's
 * instrument, or in the featuring style when the character is the current featuring one. The UI
 * root and tween-path objects are not serialized, so after a restore Deserialized registers for
 * Data_Initialized and HandleEvent looks them up again, creating the tween path if none exists.
 */
using UnityEngine;

[SerializeAll]
public class AttackEffectDelayedAction : DelayedAction, IDeserialized, IEventListener
{
	private float delay;
	private int enemyId;
	private int characterId;

	[DoNotSerialize]
	private GameObject root;

	[DoNotSerialize]
	private GameObject tweenPath;
	
	#region Constructor
	
	protected AttackEffectDelayedAction()
	{
	}
	
	public AttackEffectDelayedAction(int enemyId, float delay, int characterId, GameObject root, GameObject tweenPath)
	{
		this.delay = delay;
		this.enemyId = enemyId;
		this.characterId = characterId;
		this.root = root;
		this.tweenPath = tweenPath;
	}
	
	#endregion
	
	#region Execution

	public void Execute (GameContext gameContext)
	{
		if (enemyId == gameContext.EnemyData.Enemy.Id)
		{
			MusicalInstrument index = gameContext.PlayerData.GetMusicianTypeFromCharacter(characterId);
			// With no featuring character the effect always uses the non-featuring style.
			if(gameContext.PlayerData.Featuring != null)
			{
				if(characterId != gameContext.PlayerData.Featuring.shared.Id)
				{
					SelfAttack.CreateAtkEffect(root,index,false);
				}
				else
				{
					SelfAttack.CreateAtkEffect(root,index,true);
				}
			}
			else
			{
				SelfAttack.CreateAtkEffect(root,index,false);
			}
		}
	}
	
	public float Delay
	{
		get
		{
			return delay;
		}
	}
	
	public bool HandleEvent(IEvent evt)	
	{
		root = GameObject.FindWithTag("Top_UIRoot");
		 
		tweenPath = GameObject.Find ("ItweenPathCollection(Clone)");
		if (tweenPath != null) {
			if(!tweenPath.activeSelf)
			{
				tweenPath.SetActive(true);
			}
		} else {
			tweenPath = SelfAttack.CreateTweenPath ();
		}
		// Detaching makes the lookup run once per restore.
		EventManager.instance.DetachListener(this, Events.Data_Initialized);
		return false;
	}
	
	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.Data_Initialized);
	}
	
	#endregion
}
