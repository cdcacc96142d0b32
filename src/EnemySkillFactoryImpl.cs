/*
 * Builds enemy skill objects from a skill config, using a table of skill names and descriptions
 * loaded once at construction. The constructor reads the encrypted details file and two
 * localization tables, and prefers the localized text for each id. Get then looks up the config's
 * id, expands the description template with the config's parameters, and picks a concrete skill
 * class from the config's template. Close empties and drops the table, so Get cannot be used after
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySkillFactoryImpl : EnemySkillFactory {
	/// <summary>
	/// The details file name is resolved through Keys.GetPathFilePath, while the two localization
	/// names go straight to ParseLocalizeFile.
	/// </summary>
	public const string enemySkillDetailsFilename = "gLUUPphk7FvFT7";
	public const string skillNameLocalizationFilename = "XlO21Rf76V";
	public const string skillDescriptionLocalizationFilename = "0d98dq8h95";

	/// <summary>
	/// Maps a skill id to its display name and unexpanded description template; null after Close.
	/// </summary>
	private Dictionary<int, Details> detailsData;

    public EnemySkillFactoryImpl()
    {
        // Each record has three '|'-separated fields: id, fallback name and fallback description.
        var fieldSets = Player.ParseEncryptedFile(Keys.GetPathFilePath(enemySkillDetailsFilename), 3, '|');
        detailsData = new Dictionary<int, Details>(fieldSets.Length);
        var localizeNameData = Player.ParseLocalizeFile(skillNameLocalizationFilename, '|');
        var localizeDescrptionData = Player.ParseLocalizeFile(skillDescriptionLocalizationFilename, '|');
        foreach(var fieldSet in fieldSets)
        {
            var id = fieldSet.GetInt(0);
            string localizeName;
            // A localized entry for the id wins, and the record's own text is used only when the
            // table lacks it; for example, if id 7 is missing from the name table, its name comes
            // from field 1.
            if(!localizeNameData.TryGetValue(id, out localizeName))
            {
                localizeName = fieldSet.GetString(1);
            }
            string localizeDescription;
            if(!localizeDescrptionData.TryGetValue(id, out localizeDescription))
            {
                localizeDescription = fieldSet.GetString(2);
            }
            // The indexer is used rather than Add, so a repeated id keeps the last record instead
            // of throwing.
            detailsData[fieldSet.GetInt(0)] = new Details { name = localizeName, description=localizeDescription};
        }
    }

	public EnemySkill Get(EnemySkillConfig config) {
		Details details;
		string name = null; 
		string description = null;

		// An unknown id is logged but does not stop the call: name and description stay null and a
		// skill is still built.
		if (detailsData.TryGetValue(config.id, out details)) {
			name = details.name;
			string source = details.description;
			// Parameters are substituted into the description template here, before any per-skill
			// formatting.
			description = SkillDescriptionFormatter.Parse(source, config.parameters);
		} else {
			Debug.LogError("Enemy skill details not found, id:" + config.id);
		}

		// The same parameters also become the context that the built skill receives.
		var context = SkillContext.Create(config.parameters);

		switch (config.skillTemplate) {
		// Only Shield and Angry format the description a second time, using named values from the
		// context dictionary.
		case EnemySkillTemplate.Shield:
			return new Shield(config.id, name, description.FormatNamed(context.ToDict()), context);
		case EnemySkillTemplate.Angry:
			return new Angry(config.id, name, description.FormatNamed(context.ToDict()), context);
		case EnemySkillTemplate.ReduceRecoverPercent:
			return new ReduceRecoverPercent(config.id, name, description, context);
		case EnemySkillTemplate.ReduceSkillDurationPercent:
			return new ReduceSkillDurationPercent(config.id, name, description, context);
		case EnemySkillTemplate.Poison:
			return new Poison(config.id, name, description, context);
		case EnemySkillTemplate.FeverDrop:
			return new FeverDrop(config.id, name, description, context);
		case EnemySkillTemplate.FeverBeat:
			return new FeverBeat(config.id, name, description, context);
		case EnemySkillTemplate.HardLock:
			return new HardLock(config.id, name, description, context);
		// GravityReverse is the one template built without a context.
		case EnemySkillTemplate.GravityReverse:
			return new GravityReverse(config.id, name, description);
		// From here on, several template names differ from their class names, such as Silent
		// building LastWord and Stun building ShockWave.
		case EnemySkillTemplate.Silent:
			return new LastWord(config.id, name, description, context);
		case EnemySkillTemplate.Stun:
			return new ShockWave(config.id, name, description, context);
		case EnemySkillTemplate.Unpass:
			return new TheUnpass(config.id, name, description, context);
		case EnemySkillTemplate.RubbishStone:
			return new Noise(config.id, name, description, context);
		case EnemySkillTemplate.MinimumStoneCombine:
			return new Puzzelato(config.id, name, description, context);
		case EnemySkillTemplate.DegradedStone:
			return new Degraded(config.id, name, description, context);
		case EnemySkillTemplate.ReturnDamage:
			return new EchoSound(config.id, name, description, context);
		case EnemySkillTemplate.PhantomMask1:
			return new PhantomMask1(config.id, name, description, context);
		case EnemySkillTemplate.PhantomMask2:
			return new PhantomMask2(config.id, name, description, context);
		case EnemySkillTemplate.PhantomMask3:
			return new PhantomMask3(config.id, name, description, context);
		case EnemySkillTemplate.DamageInPercent:
			return new PiercingSound(config.id, name, description, context);
		case EnemySkillTemplate.DecreaseComboDuration:
			return new RushHour(config.id, name, description, context);
		case EnemySkillTemplate.RandomAttackCoolDownTime:
			return new RandomTime(config.id, name, description, context);
		case EnemySkillTemplate.ReverseMovement:
			return new Reverse(config.id, name, description, context);
		case EnemySkillTemplate.PhantomTouch:
			return new PhantomTouch(config.id, name, description, context);
		case EnemySkillTemplate.SnowObstacle:
			return new WinterIsComing(config.id, name, description, context);
		case EnemySkillTemplate.LoveIsTruePower:
			return new LoveIsTruePower(config.id, name, description, context);
		case EnemySkillTemplate.HeartAttack:
			return new HeartAttack(config.id, name, description, context);
		case EnemySkillTemplate.StickyStones:
			return new Gooey(config.id, name, description, context);
		case EnemySkillTemplate.StickyGum:
			return new Gum(config.id, name, description, context);
		case EnemySkillTemplate.RunAway:
			return new Flee(config.id, name, description, context);
		case EnemySkillTemplate.MultipleAttacks:
			return new MultipleAttacks(config.id, name, description, context);
		case EnemySkillTemplate.SuddentAttack:
			return new SuddentAttack(config.id, name, description, context);
		case EnemySkillTemplate.DamageIncreaseEachAttack:
			return new DamageIncreaseEachAttack(config.id, name, description, context);
		case EnemySkillTemplate.DamagePerSecond:
			return new DamagePerSecond(config.id, name, description, context);
		case EnemySkillTemplate.OverRecAttackOnly:
			return new OverRecAttackOnly(config.id, name, description, context);
		case EnemySkillTemplate.OnlyLv3StoneCanAttack:
			return new OnlyLv3StoneCanAttack(config.id, name, description, context);
		case EnemySkillTemplate.RandomGenre:
			return new RandomGenre(config.id, name, description, context);
		case EnemySkillTemplate.HealInSecond:
			return new HealInSecond(config.id, name, description, context);
		// An unmatched template is logged and falls through to the null return.
		default:
			Debug.LogError("unknown enemy skill: " + config.skillTemplate);
			break;
		}
		return null;
	}

	/// <summary>
	/// After this, Get would dereference a null table, so Close must be the last call.
	/// </summary>
	public void Close() {
		detailsData.Clear();
		detailsData = null;
	}

	/// <summary>
	/// Holds one skill's resolved name and its description template.
	/// </summary>
	internal class Details {
		public string name;
		public string description;
	}
}
