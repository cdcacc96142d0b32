/// <summary>
/// Orders character classes by implicit numbering, from Street at 0 to Legendary at 3.
/// </summary>
public enum CharacterClass
{
	Street,
	Pro,
	WorldClass,
	Legendary
}
