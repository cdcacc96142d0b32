/*
 * Turns a BatonOptionConfig into a concrete baton option object. Get builds a SkillContext and a
 * formatted description from the config's parameters, then picks the option class from
 * config.template and passes the same id, details id, description, parameters and context to it.
 * The description text comes from the details repository fetched once in the constructor, so Get
 * must not be called after Close.
 */
using UnityEngine;

public class BatonOptionFactoryImpl : BatonOptionFactory {

	/// <summary>
	/// Obtained from BatonOptionDetailsRepositoryFactory, so this is the shared holder instance,
	/// not a private repository.
	/// </summary>
	private BatonOptionDetailsRepository batonOptionDetailsRepository;
	
	public BatonOptionFactoryImpl() {
		batonOptionDetailsRepository = BatonOptionDetailsRepositoryFactory.Get();
	}

	public BatonOption Get(BatonOptionConfig config) {
		// The context and the description are built before the template is checked, so an unknown
		// template still triggers the repository lookup by detailsId and the Parse call.
		SkillContext c = SkillContext.Create(config.parameters);
		string description = SkillDescriptionFormatter.Parse(batonOptionDetailsRepository.FindDescriptionById(config.detailsId), config.parameters);
		switch(config.template) {
		case BatonOptionTemplate.IncreaseCritical:
			return new IncreaseCriticalOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.IncreaseAttack:
			return new IncreaseAttackOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.IncreaseHp:
			return new IncreaseHpOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.IncreaseRecover:
			return new IncreaseRecoverOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.IncreaseComboFadeTime: 
			return new IncreaseComboFadeTimeOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.StoneTypeChancesCustomizer: 
			return new StoneTypeChancesCustomizer(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.HpDrain: 
			return new HpDrain(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.BlockDamage: 
			return new BlockDamageOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.DeactivatePhantomkeyNegative: 
			return new DeactivatePhantomkeyNegativeOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.CustomGameTime: 
			return new CustomGameTime(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.CustomFeverComboStep: 
			return new CustomFeverComboStep(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.CustomGameStatusPercent: 
			return new CustomGameStatusPercent(config.id, config.detailsId, description, config.parameters, c);
		// Two templates share RandomPercentTimeOption and differ only in the SkillType argument:
		// RandomPercentTime gives Silence, and RandomPercentAtacktWillMiniShock gives MiniShock.
		case BatonOptionTemplate.RandomPercentTime: 
			return new RandomPercentTimeOption(config.id, config.detailsId, description, config.parameters, c, RandomPercentTimeOption.SkillType.Silence);
		case BatonOptionTemplate.CustomStonesForSkill: 
			return new CustomStonesForSkill(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.HeartAttackPercent: 
			return new HeartAttackPercentOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.CriticalAttackWillEffect: 
			return new CriticalAttackWillEffectOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.MultiplierDamageByCombo: 
			return new MultiplierDamageByComboOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.GenreControl: 
			return new GenreControlOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.GenreGameStatusPercent: 
			return new GenreGameStatusPercentOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.GenreMultiplierDamage: 
			return new GenreMultiplierDamageOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.MysteriesGameStatusPercent: 
			return new MysteriesGameStatusPercentOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.RandomPercentAtacktWillMiniShock: 
			return new RandomPercentTimeOption(config.id, config.detailsId, description, config.parameters, c, RandomPercentTimeOption.SkillType.MiniShock);
		// Template and class names differ here: WhenEnemyDiePlayerHpWillFull maps to
		// WhenEnemyDieOption, and WhenYouHpReduceAtkWillIncrease maps to WhenYourHpReduceOption.
		case BatonOptionTemplate.WhenEnemyDiePlayerHpWillFull: 
			return new WhenEnemyDieOption(config.id, config.detailsId, description, config.parameters, c);
		case BatonOptionTemplate.WhenYouHpReduceAtkWillIncrease: 
			return new WhenYourHpReduceOption(config.id, config.detailsId, description, config.parameters, c);
		default:
			// An unmatched template only logs an error, and the switch falls through to return
			// null, so callers must handle a null option.
			Debug.LogError("unknow baton option template:" + config.template);break;
		}
		return null;
	}
	
	public void Close(){
		// Only drops the repository reference, so a later Get would dereference null in
		// FindDescriptionById. Call this only when discarding the factory, as
		// BatonOptionFactoryHolder does in OnDestroy.
		batonOptionDetailsRepository = null;
	}
	
}
