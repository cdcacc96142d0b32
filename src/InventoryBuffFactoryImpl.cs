/*
 * Holds a table of localized buff descriptions by id and builds the Buff subclass chosen by a
 * config's template, with the config's parameters expanded into its description.
 */
using System.Collections.Generic;

public class InventoryBuffFactoryImpl : InventoryBuffFactory {
	public const string inventoryBuffDetailsFilename = "VW047F1s4E";

	Dictionary<int, string> detailsData;

    public InventoryBuffFactoryImpl()
    {
        // Each record has two fields, id and fallback description; localized text replaces the
        // fallback when present, and a repeated id keeps its last value.
        var fieldSets = Player.ParseEncryptedFile(Keys.GetPathFilePath(inventoryBuffDetailsFilename), 2, '|');
        detailsData = new Dictionary<int, string>(fieldSets.Length);
        var localizeData = Player.ParseLocalizeFile(inventoryBuffDetailsFilename, '|');
        foreach(var fieldSet in fieldSets)
        {
            var id = fieldSet.GetInt(0);
            string localizeDescription;
            if(!localizeData.TryGetValue(id, out localizeDescription))
            {
                localizeDescription = fieldSet.GetString(1);
            }
            detailsData[id] = localizeDescription;
        }
    }

	public Buff Get(InventoryBuffConfig config) {
		var context = SkillContext.Create(config.parameters);
		// The indexer throws KeyNotFoundException when the id has no description, so config ids
		// must exist in the table; this lookup happens before the template is checked.
		var description = SkillDescriptionFormatter.Parse(detailsData[config.id], config.parameters);
		switch (config.skillTemplate) {
		case InventoryBuffTemplate.CustomGameStatusPercent:
			return new CustomGameStatusPercent(config.id, description, context);
		case InventoryBuffTemplate.ExtraDrop:
			return new ExtraDropBuffImpl(config.id, description, context);
		case InventoryBuffTemplate.GenreBonusDamage:
			return new GenreBonusDamage(config.id, description, context);
		case InventoryBuffTemplate.CustomGameTime:
			return new CustomGameTime(config.id, description, context);
		case InventoryBuffTemplate.CustomFeverComboStep:
			return new CustomFeverComboStep(config.id, description, context);
		// Unknown templates are logged and yield null.
		default:
			UnityEngine.Debug.LogError("unknown inventory buff template:" + config.skillTemplate);
			return null;
		}
	}

	public void Close() {
		detailsData.Clear();
		detailsData = null;
	}
}
