/*
 * Sets up a passive skill that, on Execute, shifts one stone type's entry in the builder's chance
 * map by percent. An entry that drops to zero or below is removed from the map. Like HpDrain, it
 * also carries a details id and config parameters, and it resets its description through
 * BaseBatonOption after deserialization.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class StoneTypeChancesCustomizer : BaseBuff, IDeserialized, BatonOption, PassiveSkill {

	private StoneType stoneType;
	private float percent;
	private List<ConfigParameter> configParameters;
	private int detailsId;

	protected StoneTypeChancesCustomizer (){
	}
	public StoneTypeChancesCustomizer (int id, int detailsId, string description, List<ConfigParameter> configParameters, SkillContext skillContext):base(id, description){
		this.detailsId = detailsId;
		this.configParameters = configParameters;
		
		string stoneTypeString;
		if(skillContext.TryGet("stoneType", out stoneTypeString)){
			// If stoneType is missing, it keeps its enum default and only a log is written.
			this.stoneType = stoneTypeString.Parse<StoneType>();
		} else {
			SkillContext.LogParameterMissing("stoneType");
		}
		if(!skillContext.TryGet("percent", out percent)){
			SkillContext.LogParameterMissing("percent");
		}
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="StoneTypeChancesCustomizer"/> class.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="description">Description.</param>
	/// <param name="skillContext">Skill context.</param>
	public StoneTypeChancesCustomizer (int id, string description, SkillContext skillContext): this(id, 0, description, null, skillContext){
		
	}
	
	string BatonOption.Description
	{
		get
		{
			return Description;
		}
		set
		{
			description = value;
		}
	}
	
	public List<ConfigParameter> ConfigParameters
	{
		get
		{
			return configParameters;
		}
	}
	
	public int DetailsId
	{
		get
		{
			return detailsId;
		}
	}
	
	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext){
		if (gameDataBuilder != null) {
			Dictionary<StoneType, float> chances = gameDataBuilder.Chances;
			// Stone types that are not already in the map are never added.
			if (chances.ContainsKey(stoneType)) {
				// A chance of 0.3 with percent 0.1 becomes 0.4. With percent -0.4 it reaches -0.1,
				// and the type is removed.
				float newChance = chances[stoneType] + percent;
				if (newChance > 0) {
					chances[stoneType] = newChance;
				} else {
					chances.Remove(stoneType);
				}
			}
		}
	}
	
	public void Deserialized()
	{
		BaseBatonOption.SetDescription(this);
	}
}
