/*
 * Collects a player's loadout and bonus values through settable properties, then Build turns them
 * into a new PlayerData. Build passes characters, featured friend, baton and phantom key to the
 * constructor and applies each bonus to the new object afterwards. Numeric properties left unset
 * contribute zero. Each call returns a fresh PlayerData, so one builder can be set again and
 * reused.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixrovel.SymphonicPuzzle;

public class PlayerDataBuilderImpl : PlayerDataBuilder {

    public PlayerData Build() {
        PlayerData playerData = new PlayerData(Characters, Featuring, Baton, PhantomKey, 300);
        playerData.AddExtraCritical(ExtraCri);
        playerData.AddExtraHp(ExtraHp);
        playerData.AddExtraHpPercent(ExtraHpPercent);
        playerData.AddExtraRec(ExtraRec);
        playerData.AddExtraAtk(ExtraAtk);
        playerData.AddExtraAtkPercent(ExtraAtkPercent);
        playerData.AddExtraRecoverPercent(ExtraRecPercent);
        // This adds onto the rate PlayerData already holds, whereas the assignments below replace
        // their target value outright.
        playerData.CriticalRate += ExtraCriticalRate;
        playerData.ExtraStonesForSkill = ExtraStonesForSkill;
        playerData.ExtraFeaturingPointPercent = ExtraFeaturingPointPercent;
        playerData.FeaturePoint = FeaturingPoint;
        playerData.ExtraExpPercent = ExtraExpPercent;
        playerData.ExtraCoinsPercent = ExtraCoinsPercent;
        playerData.DefendPercent = DefendPercent;
        return playerData;
    }

    public Dictionary<MusicalInstrument, Character> Characters { get; set; }

    public FriendData Featuring { get; set; }

    public Baton Baton { get; set; }

    public PhantomKey PhantomKey { get; set; }

	public bool DisablePhantomKeyNegativeBuff { get; set; }

    public float ExtraCri { get; set; }

    public int ExtraHp { get; set; }

    public int ExtraRec { get; set; }

    public int ExtraAtk { get; set; }

    public float ExtraRecPercent { get; set; }

    public float ExtraAtkPercent { get; set; }

    public float ExtraHpPercent { get; set; }

    public float ExtraCriticalRate { get; set; }

    public int ExtraStonesForSkill { get; set; }

    public float ExtraFeaturingPointPercent { get; set; }

    public float ExtraExpPercent { get; set; }

    public int FeaturingPoint { get; set; }

    public float DefendPercent { get; set; }

    public float ExtraCoinsPercent { get; set; }

	public float ExtraGenreDamagePercentDisplay { get; set; }

	public float DecreasePhantomKeySkillDurationDisplay { get; set; }

	public float ExtraSkillDurationDisplay { get; set; }
}
