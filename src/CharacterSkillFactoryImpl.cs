/*
 * Builds character skill objects from skill configs, giving each a name and a description text.
 * Unless it is constructed for the tutorial, the constructor loads a pipe-separated table of ids,
 * default names and default descriptions. Localized names and descriptions for the same id replace
 * the defaults field by field. Get formats the description with the config's parameters, wraps the
 * parameters in a skill context and picks the skill class from the template. Without the table, as
 * in tutorial mode or after Close, every skill gets a single space as its name and description.
 */
using System.Collections.Generic;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class CharacterSkillFactoryImpl : CharacterSkillFactory {
  public const string characterSkillDetailsFilename = "fpOmFMZe20EmXt";
  public const string localizeNamesFilename         = "pr1YadWZbP";
  public const string localizeDescriptionsFilename  = "5vCDDQ4lQL";

  /// <summary>
  /// Null in tutorial mode and after Close. Get checks it to choose placeholder text.
  /// </summary>
  private Dictionary<int, Details> detailsData;

  public CharacterSkillFactoryImpl(bool isTutorial = false) {
    if (!isTutorial) {
      // Column 0 is the id, column 1 the default name and column 2 the default description. A
      // repeated id overwrites the earlier row.
      var fs = Player.ParseEncryptedFile(Keys.GetPathFilePath(characterSkillDetailsFilename), 3, '|');
      detailsData = new Dictionary<int, Details>(fs.Length);
      var nameData = Player.ParseLocalizeFile(localizeNamesFilename, '|');
      var descriptionData = Player.ParseLocalizeFile(localizeDescriptionsFilename, '|');

      foreach(var f in fs) {
        var id = f.GetInt(0);
        string name;
        string description;

        // Name and description fall back independently, so a row can get a localized name with its
        // file description, or the other way round.
        if (!nameData.TryGetValue(id, out name)) {
          name = f.GetString(1);
        }

        if (!descriptionData.TryGetValue(id, out description)) {
          description = f.GetString(2);
        }

        detailsData[id] = new Details() { name = name, description = description };
      }
    }
  }

  // IMPORTANT
  public List<CharacterSkill> GetAll(List<CharacterSkillConfig> configs) {    
    // Results follow the input list's order, and null results for unknown templates are kept. A
    // null list throws.
    var returnValue = new List<CharacterSkill>();

    foreach(var config in configs) {
      returnValue.Add(Get(config));
    }

    return returnValue;
  }

  /// <summary>
  /// With the table loaded, an id missing from it throws KeyNotFoundException. With no table, every
  /// id gets placeholder text and still reaches the template switch.
  /// </summary>
  public CharacterSkill Get(CharacterSkillConfig config) {
    string name, description;
    if (detailsData == null) {
      name = " ";
      description = " ";
    } else {
      name = detailsData[config.id].name;
      description = SkillDescriptionFormatter.Parse(detailsData[config.id].description, config.parameters);
    }

    var parameters = SkillContext.Create(config.parameters);

    switch (config.skillTemplate) {
      case CharacterSkillTemplate.EnemyTimeScaleCustomizer: return new EnemyTimeScaleCustomizer(config.id, name, description, parameters);
      case CharacterSkillTemplate.Shock: return new Shock(config.id, name, description, parameters);
      case CharacterSkillTemplate.IncreaseAttack: return new IncreaseAttack(config.id, name, description, parameters);
      // Chilling is the only template given null instead of the parameter context.
      case CharacterSkillTemplate.Chilling: return new Chilling(config.id, name, description, null);
      case CharacterSkillTemplate.LifeSteal: return new LifeSteal(config.id, name, description, parameters);
      case CharacterSkillTemplate.DirectHeal: return new DirectHeal(config.id, name, description, parameters);
      case CharacterSkillTemplate.AutoRecovery: return new AutoRecovery(config.id, name, description, parameters);
      case CharacterSkillTemplate.DefendUp: return new DefendUp(config.id, name, description, parameters);
      case CharacterSkillTemplate.DefendUpEx: return new DefendUpEx(config.id, name, description, parameters);
      case CharacterSkillTemplate.RecUp: return new RecUp(config.id, name, description, parameters);
      case CharacterSkillTemplate.SelfAttack: return new SelfAttack(config.id, name, description, parameters);
      case CharacterSkillTemplate.PhantomKeyCdPlus: return new PhantomKeyCdPlus(config.id, name, description, parameters);
      case CharacterSkillTemplate.IncreaseCriticalRateAndScale: return new IncreaseCriticalRateAndScale(config.id, name, description, parameters);
      case CharacterSkillTemplate.FeaturingPowerCollectionUp: return new FeaturingPowerCollectionUp(config.id, name, description, parameters);
      case CharacterSkillTemplate.SilencePassive: return new SilencePassive(config.id, name, description, parameters);
      case CharacterSkillTemplate.RecAndAttackUp: return new RecAndAttackUp(config.id, name, description, parameters);
      case CharacterSkillTemplate.ShockAndUnActiveSkill: return new ShockAndUnActiveSkill(config.id, name, description, parameters);
      case CharacterSkillTemplate.TurnLevel1ToHeartStone: return new TurnLevel1ToHeartStone(config.id, name, description, parameters);
      case CharacterSkillTemplate.SameGenreIncreaseAttack: return new SameGenreIncreaseAttack(config.id, name, description, parameters);
      case CharacterSkillTemplate.SelfAttackPlusExtraComboAttack: return new SelfAttackPlusExtraComboAttack(config.id, name, description, parameters);
      case CharacterSkillTemplate.TurnLevel1ToLevel3Stone: return new TurnLevel1ToLevel3Stone(config.id, name, description, parameters);
      case CharacterSkillTemplate.DamageInPercentToPhantomAndCharacter: return new DamageInPercentToPhantomAndCharacter(config.id, name, description, parameters);
      case CharacterSkillTemplate.ChangeHeartToLevel2Stone: return new ChangeHeartToLevel2Stone(config.id, name, description, parameters);
      case CharacterSkillTemplate.InstantKill: return new InstantKill(config.id, name, description, parameters);
      case CharacterSkillTemplate.DebuffAndFreeze: return new DebuffAndFreeze(config.id, name, description, parameters);
      case CharacterSkillTemplate.DebuffAndSilentPassive: return new DebuffAndSilentPassive(config.id, name, description, parameters);
      case CharacterSkillTemplate.ChangeGenre: return new ChangeGenre(config.id, name, description, parameters);
      case CharacterSkillTemplate.DurationPlusInSecond: return new DurationPlusInSecond(config.id, name, description, parameters);
      case CharacterSkillTemplate.CopyCat: return new CopyCat(config.id, name, description, parameters);
      case CharacterSkillTemplate.IncreaseComboTime: return new IncreaseComboTime(config.id, name, description, parameters);
      case CharacterSkillTemplate.AtkRecCriIncreaseSpecial : return new AtkRecCriIncreaseSpecial(config.id, name, description, parameters);
    }

    // A template with no case logs an error and yields null.
    Debug.LogError("unknown skill: " + config.skillTemplate);
    return null;
  }

  /// <summary>
  /// After Close, Get keeps working, but with placeholder text instead of throwing.
  /// </summary>
  public void Close() {
    if (detailsData != null) {
      detailsData.Clear();
    }
    detailsData = null;
  }

  /// <summary>
  /// Name and description template for one skill id.
  /// </summary>
  internal class Details {
    public string name;
    public string description;
  }
}
