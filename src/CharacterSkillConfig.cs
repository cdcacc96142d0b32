/*
 * Serializable record pairing a skill id with its template and parameter list.
 */
using System.Collections.Generic;

[System.Serializable]
public class CharacterSkillConfig
{
	public int id;
	public CharacterSkillTemplate skillTemplate;
	public List<ConfigParameter> parameters;
}
