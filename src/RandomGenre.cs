/*
 * Sets up an enemy passive by reading its options from the skill context and handing them, with
 * the enemy id, to a RandomGenreState stored in the GameContext. Execute subscribes that state to
 * death, game start, silence, Enemy_Attacked and Enemy_Appear_Animation_Finished.
 */
using UnityEngine;
using System.Collections.Generic;
public class RandomGenre :BaseEnemyPassvieSkill
{

	public const string STATE_KEY = "RandomGenre";
	/// <summary>
	/// Static, so a skillLogo parameter given to any RandomGenre changes SkillLogo for every
	/// instance and for states created afterwards.
	/// </summary>
	internal static string SKILLLOGO = "Paradox";
	protected RandomGenre()
	{
		
	}


	bool isSpecial = false;
	/// <summary>
	/// Default effect names. effectName can be replaced from the context, but effectNameExplode is
	/// not read from it.
	/// </summary>
	string effectName = "Paradox_Fx";
	string effectNameExplode = "Paradox_Explode";
	public override string SkillLogo
	{
		get{return SKILLLOGO;}
	}

	public RandomGenre(int id,string name, string description,SkillContext context) : base(id, name, description)
	{


		bool immuneToSilent;
		if(context.TryGet ("immuneToSilent", out immuneToSilent))
		{
			this.ImmuneToSilent = immuneToSilent;
		}
		string effectName;
		// A missing or empty value keeps the default.
		if(context.TryGet ("effectName", out effectName) && !string.IsNullOrEmpty(effectName))
		{
			this.effectName = effectName;
		}
		string skillLogo;
		if(context.TryGet ("skillLogo", out skillLogo) && !string.IsNullOrEmpty(skillLogo))
		{
			SKILLLOGO = skillLogo;
		}
		isSpecial = false;
		// A missing isSpecial is logged, but construction continues.
		if(!context.TryGet("isSpecial", out isSpecial)) 
		{
			SkillContext.LogParameterMissing("isSpecial");
		}
	}

	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		// The current static SKILLLOGO is passed in, so the state gets whatever value the most
		// recent constructor left.
		RandomGenreState state = new RandomGenreState (this.Enemy.Id,isSpecial,ImmuneToSilent,effectName,effectNameExplode,SKILLLOGO);
		EventManager.instance.AddListener(state,Events.Enemy_Death);
		EventManager.instance.AddListener(state,Events.GameStart);
		EventManager.instance.AddListener(state,Events.SilencePassiveSkillActive);
		EventManager.instance.AddListener(state,Events.SilencePassiveSkillInActive);
		EventManager.instance.AddListener(state,Events.Enemy_Attacked);
		EventManager.instance.AddListener(state, Events.Enemy_Appear_Animation_Finished);
		gameContext.SetValue (STATE_KEY+this.Enemy.Id.ToString(), state);
	}
}



public class RandomGenre2 {
}
