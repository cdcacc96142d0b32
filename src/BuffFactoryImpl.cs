/*
 * Builds buff objects from buff configs, using a description table loaded once when the factory is
 * constructed. The constructor parses a pipe-separated data file of ids and default descriptions.
 * A localized text for the same id replaces the default. Get formats the stored description with
 * the config's parameters, wraps those parameters in a skill context and picks the buff class from
 * the config's template. Close empties and drops the table, so Get must not be called after it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffFactoryImpl : BuffFactory {
  public const string buffDetailsFilename = "trSPUk2SDtH45j";

  private Dictionary<int, string> descriptions;

  public BuffFactoryImpl() {
    // Each row holds the id in column 0 and the default description in column 1. A later row with
    // the same id overwrites an earlier one.
    var fs = Player.ParseEncryptedFile(Keys.GetPathFilePath(buffDetailsFilename), 2, '|');
    var localizeData = Player.ParseLocalizeFile(buffDetailsFilename, '|');
    descriptions = new Dictionary<int, string>(fs.Length);
    foreach(var f in fs) {
      var id = f.GetInt(0);
      string description;

      // The localized text wins when present, so the file's own text is only a fallback for ids
      // the localization lacks.
      if (!localizeData.TryGetValue(id, out description)) {
        description = f.GetString(1);
      }

      descriptions[id] = description;
    }
  }

  public void Close() {
    descriptions.Clear();
    descriptions = null;
  }

  /// <summary>
  /// Returns null for a null config. An id missing from the table throws KeyNotFoundException at
  /// the description lookup, and a template with no case logs an error and returns null.
  /// </summary>
  public Buff Get(BuffConfig config, int phantomKeyLevel) {
    if (config == null) {
      return null;
    }

    // IMPORTANT
    config.phantomKeyLevel = phantomKeyLevel;
    // The phantom key level is written into the caller's config before the context is built, so
    // the config keeps this value after the call.
    var parameters = SkillContext.Create(config.parameters);
    // The text is built here, before any case below forces a context entry, so forced values never
    // appear in the description.
    var description = SkillDescriptionFormatter.Parse(descriptions[config.id], config.parameters);

    switch (config.template) {
      case BuffTemplate.CustomGameStatusPercent: return new CustomGameStatusPercent(config.id, description, parameters);
      case BuffTemplate.CustomGameTime: return new CustomGameTime(config.id, description, parameters);
      case BuffTemplate.StoneTypeChancesCustomizer: return new StoneTypeChancesCustomizer(config.id, description, parameters);
      case BuffTemplate.RecoveryForFever: return new RecoveryForFever(config.id, description, parameters);
      case BuffTemplate.CustomStonesForSkill: return new CustomStonesForSkill(config.id, description, parameters);
      case BuffTemplate.CustomFeverBrokenStep: return new CustomFeverBrokenStep(config.id, description, parameters);
      case BuffTemplate.CustomFeverComboStep: return new CustomFeverComboStep(config.id, description, parameters);
      case BuffTemplate.AttackPercentAfterCombo: return new AttackPercentAfterCombo(config.id, description, parameters);
      case BuffTemplate.AttackPercentBeforeCombo: return new AttackPercentBeforeCombo(config.id, description, parameters);
      // These cases overwrite one context entry before construction, so any configured value for
      // that key is ignored. For example, an HpDrain buff always gets chance 1, and
      // ExtraFeaturingPoint reuses CustomGameStatusPercent with status FeaturingPoint.
      case BuffTemplate.HpDrain:
        parameters["chance"] = 1f;
        return new HpDrain(config.id, description, parameters);
      case BuffTemplate.AutoRecovery:
        parameters["duration"] = 0f;
        return new AutoRecovery(config.id, null, description, parameters);
      case BuffTemplate.DeathProtection: return new DeathProtection(config.id, description, parameters);
      // Several templates share one buff class and differ only in the skill type or drop type
      // passed in, such as HardLock, UnPass, Gooey and Gum for DecreaseRangeEnemySkill.
      case BuffTemplate.DecreaseRangeEnemySkill: return new DecreaseRangeEnemySkill(config.id, description, parameters, DecreaseRangeEnemySkill.SkillType.HardLock);
      case BuffTemplate.DecreasePercentEnemySkill: return new DecreasePercentEnemySkill(config.id, description, parameters, DecreasePercentEnemySkill.SkillType.Poison);
      case BuffTemplate.IncreasePlayerSkill: return new IncreasePlayerSkill(config.id, description, parameters);
      case BuffTemplate.SilencePercentEnemySkill: return new DecreasePercentEnemySkill(config.id, description, parameters, DecreasePercentEnemySkill.SkillType.Silence);
      case BuffTemplate.DecreaseUnPassEnemySkill: return new DecreaseRangeEnemySkill(config.id, description, parameters, DecreaseRangeEnemySkill.SkillType.UnPass);
      case BuffTemplate.ReflectEnemyDamage: return new ReflectEnemyDamage(config.id, description, parameters);
      case BuffTemplate.FeverDecreased: return new FeverDecreased(config.id, description, parameters, FeverDecreased.SkillType.Immune);
      case BuffTemplate.ExtraFeaturingPoint:
        parameters["status"] = "FeaturingPoint";
        return new CustomGameStatusPercent(config.id, description, parameters);
      case BuffTemplate.FeverDecreasedWillBack:
        parameters["sec"] = 0f;
        return new FeverDecreased(config.id, description, parameters, FeverDecreased.SkillType.WillBack);
      case BuffTemplate.DeathProtectionForFever: return new DeathProtectionForFever(config.id, description, parameters);
      case BuffTemplate.FullCriticalPlayer: return new FullCriticalPlayer(config.id, description, parameters);
      case BuffTemplate.FeverDecreaseByLevel:
        parameters["isFeverDecreaseByLevel"] = true;
        return new CustomFeverBrokenStep(config.id, description, parameters);
      case BuffTemplate.DecreaseGooeyEnemySkill: return new DecreaseRangeEnemySkill(config.id, description, parameters, DecreaseRangeEnemySkill.SkillType.Gooey);      
      case BuffTemplate.DecreaseGumEnemySkill: return new DecreaseRangeEnemySkill(config.id, description, parameters, DecreaseRangeEnemySkill.SkillType.Gum);
      case BuffTemplate.ExtraDropPhantomKey: return new ExtraDropPercent(config.id, description, ExtraDropType.PhantomKey, parameters);
      case BuffTemplate.ExtraDropItem: return new ExtraDropPercent(config.id, description, ExtraDropType.Item, parameters);
      case BuffTemplate.ExtraDropBaton: return new ExtraDropPercent(config.id, description, ExtraDropType.Baton, parameters);
    }

    // should not go here.
    Debug.LogError("Unknown BuffTempate:" + config.template);
    return null;
  }
}
