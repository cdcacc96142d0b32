/*
 * Extra part of the gentleman skill. Execute attaches a damage filter that scales the caster's
 * genre damage by the current combo. It then submits the action to the delayed-action controller,
 * so that Execute(GameContext) detaches the filter after totalDelay, and schedules one
 * DelayEffectAction per hit with a random, non-repeating path type. Equality and hashing use only
 * the hit count, so any two instances with the same count compare equal. The filter subscription
 * and skill are not restored with the saved fields, so after a restore Deserialized waits for
 * GameStart and HandleEvent attaches the filter again.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[SerializeAll]
public partial class SelfAttackPlusExtraComboAttackAction : CharacterAction, DelayedAction, SkillCharacterAction, IEventListener, IDeserialized
{
	#region Field
	
	private int number;
	private float defaultDelay = 0.35f;
	private float totalDelay = 0;
	
	private int characterID;
	
	[DoNotSerialize]
	private CharacterSkill skill;
	
	#endregion
	
	#region Constructor
	
	protected SelfAttackPlusExtraComboAttackAction()
	{
	}
	
	public SelfAttackPlusExtraComboAttackAction(int number, CharacterSkill skill, int characterID)
	{
		this.number = number;
		// The buff lasts 0.35 s per hit, so 5 hits give 1.75 s.
		this.totalDelay = this.defaultDelay * number;
		this.skill = skill;
		this.characterID = characterID;
	}
	
	#endregion
	
	#region Overridden Method

	public override int GetHashCode()
	{
		return Hash.HashValue(Hash.HashObject(17,GetType()), number);
	}
	
	public override bool Equals(object obj)
	{
		if(this == obj)
		{
			return true;
		}
		if(obj != null && obj is SelfAttackPlusExtraComboAttackAction)
		{
			var action = (SelfAttackPlusExtraComboAttackAction)obj;
			return action.number == number;
		}
		
		return false;
	}
	
	#endregion
	#region Property
	
	public CharacterSkill Skill
	{
		get
		{
			return skill;
		}
	}
	
	#endregion
	
	#region Method
	
	public void Execute (Vector3 combinedPosition)
	{
		// The filter is attached only when the controller reports this action absent; the action
		// is submitted either way.
		if (!Singleton<DelayedActionController>.Instance.Contains(this))
		{
			Singleton<DataInitializer>.Instance.GameContext.EnemyData.DamageFilters += AttackDamageFilter;
		}

		Singleton<DelayedActionController>.Instance.SubmitAction (this);

		int targetEnemyId = Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.Id;

		// Candidate path types run from 1 to number, and each pick removes one, so types do not
		// repeat within a cast.
		List<int> gameGroundPosList = new List<int> ();
		for (int i = 1; i <= number; i++) 
		{
			gameGroundPosList.Add(i);
		}

		for (int i = 0; i < number; i++) {

			// Number 3 might pick 2, then 3, then 1, at delays 0, 0.33 and 0.66 s. Counts above 5
			// produce types that CreateGentlemanWay wraps.
			int index = UnityEngine.Random.Range(0,gameGroundPosList.Count);
			Singleton<DelayedActionController>.Instance.SubmitAction(new DelayEffectAction(i * 0.33f, targetEnemyId, gameGroundPosList[index]));

			gameGroundPosList.RemoveAt(index);
		}
	}
	
	public void Execute (GameContext gameContext)
	{
		// Removes the filter from the live context once totalDelay has passed.
		Singleton<DataInitializer>.Instance.GameContext.EnemyData.DamageFilters -= AttackDamageFilter;
	}
	
	public float Delay
	{
		get
		{
			return totalDelay;
		}
	}
	#endregion
	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.GameStart);
	}
	
	public bool HandleEvent(IEvent evt)
	{
		Singleton<DataInitializer>.Instance.GameContext.EnemyData.DamageFilters += AttackDamageFilter;
		EventManager.instance.DetachListener(this, Events.GameStart);
		return false;
	}

	/// <summary>
	/// Resolves the caster by id, first among all characters and then the featuring character, and
	/// returns null when neither matches. The filter calls it on every damage, since the Character
	/// object itself is not stored.
	/// </summary>
	private Character GetCharacter()
	{
		PlayerData data = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
		Dictionary<MusicalInstrument,Character> allCharacters = data.GetAllCharacters();
		foreach (var item in allCharacters.Values) {
		
			if(item.Id == characterID)
				return item;
		}

		if(data.FeaturingCharacter.Id == characterID)
		{
			return data.FeaturingCharacter;
		}
		
		return null;
	}

	/// <summary>
	/// While the hits last, damage of the caster's genre gains 1 % per combo, floored: 100 at
	/// combo 20 gives 120.
	/// </summary>
	private void AttackDamageFilter(ref Damage damage, bool prediction)
	{
		Character character = GetCharacter();
		// The prediction flag is ignored, so predicted damage includes the combo bonus too.
		if (character != null && damage.Genre == character.Genre)
		{
			int combo = Singleton<DataInitializer>.Instance.GameContext.GameData.Combo;
			damage = new Damage(damage.Value + Mathf.FloorToInt(damage.Value * combo / 100f), damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
		}
	}
}
