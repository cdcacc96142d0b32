/// <summary>
/// Passive skill that copies another character's skill. Execute stores a CopyCatState in
/// GameContext under STATE_KEY plus the character id and subscribes it to Data_Initialized.
/// GetAction builds a CopyCatAction that reads the state under that same key. The stack cap starts
/// at 2 and the duration at 0.
/// </summary>
public class CopyCat : BaseCharacterSkill , CharacterPassiveSkill 
{
	public const string STATE_KEY = "CopyCat";
    internal float duration = 0;
    private int stack = 2;
	
    public CopyCat(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
    }

    public override SkillCharacterAction GetAction() {
		return new CopyCatAction (Character.Id, this, STATE_KEY+Character.Id.ToString()); 
	}

    public void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        string stateKey = STATE_KEY + Character.Id.ToString();
        CopyCatState newState = new CopyCatState(stateKey, Character.Skill.Name, Character.Id, stack);
        EventManager.instance.AddListener(newState, Events.Data_Initialized);
        gameContext.SetValue(stateKey, newState);
        
    }
}
