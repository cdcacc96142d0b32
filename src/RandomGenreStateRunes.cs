/// <summary>
/// Per-enemy state that re-rolls stone types from the enemy's basic runes at start, appearance and
/// after attacks.
/// </summary>
[SerializeAll]
class RandomGenreState:IDeserialized,IEventListener
{
	protected RandomGenreState()
	{

	}
	int enemyId;
	bool isSpecial;
	bool immuneToSilent;
	string effectName;
	string effectNameExplode;
	string skillLogo;
	internal RandomGenreState(int enemyId,bool isSpecial,bool immuneToSilent,string effectName,string effectNameExplode,string skillLogo)
	{
		
		this.enemyId = enemyId;
		this.isSpecial = isSpecial;
		this.immuneToSilent = immuneToSilent;
		this.effectName = effectName;
		this.effectNameExplode = effectNameExplode;
		this.skillLogo = skillLogo;
	}
	public void Deserialized ()
	{
		EventManager.instance.AddListener(this,Events.GameStart);
		EventManager.instance.AddListener(this,Events.Enemy_Death);
		EventManager.instance.AddListener(this,Events.SilencePassiveSkillActive);
		EventManager.instance.AddListener(this,Events.SilencePassiveSkillInActive);
		EventManager.instance.AddListener(this,Events.Enemy_Attacked);
		EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
	}
	bool isSkillSilence;
	/// <summary>
	/// Recover and Random stones are always re-rolled; other typed stones only when isSpecial is
	/// false. A sprite changes only if the type changes.
	/// </summary>
	void ReCreateElements()
	{

				Debug.Log("ReCreateElements Enemy_Attacked " +isSkillSilence);
				if(bladeEffect!=null)
				{
					bladeEffect.SetActive(false);
					bladeEffect = null;
				}
				var context = Singleton<DataInitializer>.Instance.GameContext;
				var factory = Singleton<StoneBehaviourFactory>.Instance;
				foreach(Stone stone in context.GameData.EnumerateAllStones())
				{

					StoneBehaviour behavior;
					if(GameController.Instance.TryGetStone(stone.RowIndex,stone.ColumnIndex,out behavior))
					{
						if(stone.Type==StoneType.Recover 
						   || stone.Type == StoneType.Random 
						   ||(!isSpecial && stone.Type !=StoneType.None ))
						{
							Rune rune = context.EnemyData.BasicRunes.GetRandomItem();
							if(stone.Type !=rune.Type)
							{
								stone.Type = rune.Type;
								behavior.Sprite = factory.NormalStoneSprite(stone.Type,stone.Level);
							}
						}

					}

				
			}
		
	}

	GameObject bladeEffect;
	bool IEventListener.HandleEvent (IEvent evt)
	{
		var eventEnum = evt.GetName().Parse<Events>();
		switch (eventEnum) 
		{
		case Events.Enemy_Death:
			if (Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.Id == enemyId)
			{
				isSkillSilence = true;
				if(bladeEffect!=null)
				{
					bladeEffect.SetActive(false);
					bladeEffect = null;
				}
				EventManager.instance.DetachListener(this,Events.GameStart);
				EventManager.instance.DetachListener(this,Events.Enemy_Death);
				EventManager.instance.DetachListener(this,Events.SilencePassiveSkillActive);
				EventManager.instance.DetachListener(this,Events.SilencePassiveSkillInActive);
				EventManager.instance.DetachListener(this,Events.Enemy_Attacked);
				EventManager.instance.DetachListener(this, Events.Enemy_Appear_Animation_Finished);
				Singleton<DataInitializer>.Instance.GameContext.Remove(RandomGenre.STATE_KEY+enemyId.ToString());
			}
			break;
		case Events.GameStart:
			
			if (Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.Id == enemyId)
			{
				Debug.LogError("GameStart "+evt.GetData());
				ReCreateElements();
				Debug.Log(GameController.Instance.InitialCIndex+" Column "+ GameController.Instance.InitialRIndex);
				// Null or Direction.None data places the idle effect at the touch cell; other data
				// plays the explode effect once instead.
				if(evt.GetData()==null || (Direction)evt.GetData()== Direction.None)
				{
					if(bladeEffect!=null)
					{
						bladeEffect.SetActive(false);
						bladeEffect = null;
					}
					bladeEffect = CreateEffect(effectName);
					if(bladeEffect!=null)
					{
						bladeEffect.transform.localPosition = GameController.Instance.GetPosition3d(GameController.Instance.InitialRIndex,GameController.Instance.InitialCIndex);
					}
				}
				else
				{
					if(bladeEffect!=null)
					{
						bladeEffect.SetActive(false);
						
						bladeEffect = CreateEffect(effectNameExplode);
						if(bladeEffect!=null)
						{
							bladeEffect.transform.localPosition = GameController.Instance.GetPosition3d(GameController.Instance.InitialRIndex,GameController.Instance.InitialCIndex);
						}
						// The explode effect is not kept, so later events do not hide it.
						bladeEffect = null;
					}

				}
				if(Singleton<DataInitializer>.Instance.GameContext.IsBossBattle)
					isSkillSilence = false;

			}
			break;
		case Events.SilencePassiveSkillActive:
			if (Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.Id == enemyId)
			{
				// Immune skills stay active when silence comes; silence only applies while this
				// enemy is current.
				isSkillSilence = !immuneToSilent;
			}
			break;
		case Events.SilencePassiveSkillInActive:
			if (Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.Id == enemyId)
			{
				isSkillSilence = false;
			}
			break;
		case Events.Enemy_Attacked:
			if (Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.Id == enemyId)
			{
				if(bladeEffect!=null)
				{
					bladeEffect.SetActive(false);

					bladeEffect = CreateEffect(skillLogo + "_ReUse");
					if(bladeEffect!=null)
					{
						bladeEffect.transform.localPosition = GameController.Instance.GetPosition3d(GameController.Instance.InitialRIndex,GameController.Instance.InitialCIndex);

					}
				}

				// The dialog shows on every attack, even while silenced; only the re-roll is
				// suppressed.
				adpter.ShowDialog(skillLogo, 1, null, 2f);
				if(!isSkillSilence)
				{

					Debug.Log("ReCreateElements Enemy_Attacked " +isSkillSilence);
					ReCreateElements();
				}


			}
			break;
			
		// Runs without an enemy id check, so any enemy's appearance re-rolls stones while this
		// state is subscribed.
		case Events.Enemy_Appear_Animation_Finished:

				ReCreateElements();
				if(Singleton<DataInitializer>.Instance.GameContext.IsBossBattle)
					isSkillSilence = false;


			break;

		}

	
		return false;
	}
	


}
