using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

/// <summary>
/// The band in battle, built by PlayerDataBuilderImpl: its characters, featuring guest, baton and
/// phantom key, with the HP, recover, attack and critical figures that skills, buffs and options
/// change through the filters. Enumerating it yields the band's characters, then the guest.
/// </summary>
[SerializeAll]
public class PlayerData : IEnumerable<Character>
{
    public delegate void ValueFilter(ref int value);
    public delegate void RateFilter(ref float rate);
    public delegate void CureFilter(ref int cure, bool isFromStone);

    /// <summary>
    /// Critical hits add this fraction of the damage before any bonus, e.g. 100 becomes 150.
    /// </summary>
    public const float DEFAULT_CRITICAL_RATE = 0.5f;

    private Dictionary<MusicalInstrument, Character> characters;
    private FriendData featuring;
    private Baton baton;
    private PhantomKey phantomKey;

    private int hp;
    private int extraHp;
    private float extraHpPercent;
    private int extraRec;
    private float extraRecPercent;
    private int extraAtk;
    private float extraAtkPercent;
    private float extraCritical;
    private float criticalRate = DEFAULT_CRITICAL_RATE;
    private Dictionary<MusicalInstrument, float> characterExtraAttackPercents = new Dictionary<MusicalInstrument, float>();

    private long featurePoint;
    private int maxFeaturePoint;

    [field: DoNotSerialize] public event ValueFilter AttackPowerFilters;
    [field: DoNotSerialize] public event ValueFilter RecFilters;
    [field: DoNotSerialize] public event RateFilter CriticalRateFilters;
    [field: DoNotSerialize] public event RateFilter CriticalChanceFilters;
    [field: DoNotSerialize] public event RateFilter DurationFilters;
    [field: DoNotSerialize] public event CureFilter CureFilters;
    [field: DoNotSerialize] public event EnemyData.DamageFilter DamageFilters;
    [field: DoNotSerialize] public event EnemyData.DamageFilter AttackDamageFilters;

    /// <summary>
    /// Runs after every other filter on damage taken; a single slot, so the last setter wins.
    /// </summary>
    [DoNotSerialize]
    public EnemyData.DamageFilter finalDamageFilter;

    /// <summary>
    /// Runs first on damage taken, before the defence and the other filters.
    /// </summary>
    [DoNotSerialize]
    public EnemyData.DamageFilter ReplaceDamageFilter;

    protected PlayerData()
    {
    }

    public PlayerData(Dictionary<MusicalInstrument, Character> characters, FriendData featuring, Baton baton, PhantomKey phantomKey, int maxFeaturePoint)
    {
        this.characters = characters ?? new Dictionary<MusicalInstrument, Character>(0);
        this.featuring = featuring;
        this.baton = baton;
        this.phantomKey = phantomKey;
        this.maxFeaturePoint = maxFeaturePoint;
        hp = MaxHp;
    }

    #region parts
    public Dictionary<MusicalInstrument, Character> Characters
    {
        get { return characters; }
    }

    public Dictionary<MusicalInstrument, Character> GetAllCharacters()
    {
        return characters;
    }

    public int CharactersCount
    {
        get { return characters.Count; }
    }

    public FriendData Featuring
    {
        get { return featuring; }
    }

    public Character FeaturingCharacter
    {
        get { return featuring != null ? featuring.shared : null; }
    }

    public bool HasFeaturingSkill
    {
        get { return FeaturingCharacter != null && FeaturingCharacter.HasSkill; }
    }

    public Baton Baton
    {
        get { return baton; }
    }

    public PhantomKey PhantomKey
    {
        get { return phantomKey; }
    }

    public bool IsPhantomKeyBuffActive { get; set; }

    /// <summary>
    /// While set, no character skill is activated by stones.
    /// </summary>
    public bool IsSilence { get; set; }

    /// <summary>
    /// The slot a band member plays in, or the guest's own instrument.
    /// </summary>
    public MusicalInstrument GetMusicianTypeFromCharacter(int characterId)
    {
        foreach (var pair in characters)
        {
            if (pair.Value.Id == characterId)
            {
                return pair.Key;
            }
        }
        return FeaturingCharacter != null ? FeaturingCharacter.MusicianType : MusicalInstrument.Mystery;
    }

    public IEnumerator<Character> GetEnumerator()
    {
        foreach (Character character in characters.Values)
        {
            yield return character;
        }
        if (FeaturingCharacter != null)
        {
            yield return FeaturingCharacter;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    #endregion

    #region stats
    public int ExtraStonesForSkill { get; set; }
    public int ExtraStonesForSkillLevel1 { get; set; }
    public int ExtraStonesForSkillLevel2 { get; set; }
    /// <summary>
    /// Groups of fewer stones deal no damage; 0 lifts the rule.
    /// </summary>
    public int MinCombToAttack { get; set; }
    public float ExtraFeaturingPointPercent { get; set; }
    public float ExtraExpPercent { get; set; }
    public float ExtraCoinsPercent { get; set; }
    /// <summary>
    /// Fraction cut from every damage taken that is not direct.
    /// </summary>
    public float DefendPercent { get; set; }

    public int MaxFeaturePoint
    {
        get { return maxFeaturePoint; }
    }

    /// <summary>
    /// Kept between 0 and MaxFeaturePoint; a long, so adding int.MaxValue fills the gauge.
    /// </summary>
    public long FeaturePoint
    {
        get { return featurePoint; }
        set { featurePoint = value < 0 ? 0 : value > maxFeaturePoint ? maxFeaturePoint : value; }
    }

    public int Hp
    {
        get { return hp; }
    }

    /// <summary>
    /// Band, guest and baton HP plus the flat extra, then raised by the extra percent (floored).
    /// </summary>
    public int MaxHp
    {
        get
        {
            int total = extraHp + (baton != null ? baton.Hp : 0);
            foreach (Character character in this)
            {
                total += character.Hp;
            }
            return total + Mathf.FloorToInt(total * extraHpPercent);
        }
    }

    public float HpPercent
    {
        get { return MaxHp > 0 ? (float)hp / MaxHp : 0f; }
    }

    public bool IsDeath
    {
        get { return hp <= 0; }
    }

    /// <summary>
    /// Worked out like MaxHp from the recover values, then passed through RecFilters.
    /// </summary>
    public int Recover
    {
        get
        {
            int total = extraRec + (baton != null ? baton.Rec : 0);
            foreach (Character character in this)
            {
                total += character.Rec;
            }
            total += Mathf.FloorToInt(total * extraRecPercent);
            if (RecFilters != null)
            {
                RecFilters(ref total);
            }
            return total;
        }
    }

    /// <summary>
    /// Fraction a critical hit adds to its damage, read through CriticalRateFilters.
    /// </summary>
    public float CriticalRate
    {
        get
        {
            float rate = criticalRate;
            if (CriticalRateFilters != null)
            {
                CriticalRateFilters(ref rate);
            }
            return rate;
        }
        set { criticalRate = value; }
    }

    public void AddExtraAtk(int atk)
    {
        extraAtk += atk;
    }

    public void AddExtraAtkPercent(float percent)
    {
        extraAtkPercent += percent;
    }

    public void AddExtraCritical(float critical)
    {
        extraCritical += critical;
    }

    public void AddExtraHp(int extra)
    {
        extraHp += extra;
        hp = MaxHp;
    }

    public void AddExtraHpPercent(float percent)
    {
        extraHpPercent += percent;
        hp = MaxHp;
    }

    public void AddExtraRec(int rec)
    {
        extraRec += rec;
    }

    public void AddExtraRecoverPercent(float percent)
    {
        extraRecPercent += percent;
    }

    /// <summary>
    /// Extra attack percent for the characters of one instrument (Mystery for the mystery ones).
    /// </summary>
    public void setCharacterExtraAttackPower(MusicalInstrument type, float percent)
    {
        characterExtraAttackPercents[type] = percent;
    }
    #endregion

    #region damage and cure
    public void TakeDamage(Damage damage)
    {
        if (IsDeath)
        {
            return;
        }
        if (ReplaceDamageFilter != null)
        {
            ReplaceDamageFilter(ref damage, false);
        }
        FilterDamage(ref damage, false);
        hp = Mathf.Max(0, hp - damage.Value);

        EventManager.instance.QueueEvent(new BaseEvent(Events.Player_TakeDamage, damage));
        if (IsDeath)
        {
            EventManager.instance.QueueEvent(new BaseEvent(Events.Player_Death, damage));
        }
    }

    /// <summary>
    /// True when an attack of atk would kill; the filters run with prediction set.
    /// </summary>
    public bool PredictDeath(int atk)
    {
        Damage damage = atk;
        FilterDamage(ref damage, true);
        return damage.Value >= hp;
    }

    /// <summary>
    /// Direct damage skips the defence and DamageFilters; finalDamageFilter always runs.
    /// </summary>
    private void FilterDamage(ref Damage damage, bool prediction)
    {
        if (!damage.DirectDamage)
        {
            int value = damage.Value - Mathf.CeilToInt(DefendPercent * damage.Value);
            damage = new Damage(value, damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
            if (DamageFilters != null)
            {
                DamageFilters(ref damage, prediction);
            }
        }
        if (finalDamageFilter != null)
        {
            finalDamageFilter(ref damage, prediction);
        }
    }

    public void Cure(int cure, bool isFromStone)
    {
        if (IsDeath)
        {
            return;
        }
        if (CureFilters != null)
        {
            CureFilters(ref cure, isFromStone);
        }
        if (cure <= 0)
        {
            return;
        }
        hp = Mathf.Min(MaxHp, hp + cure);
        EventManager.instance.QueueEvent(new BaseEvent(Events.Player_Cure, cure));
    }

    public void FullHp()
    {
        int cure = MaxHp - hp;
        hp = MaxHp;
        EventManager.instance.QueueEvent(new BaseEvent(Events.Player_Cure, cure));
    }
    #endregion

    #region attack
    /// <summary>
    /// Band members of the stone's instrument or Mystery ones, then the guest on the same rule;
    /// each one is one hit. Recover and None stones have none.
    /// </summary>
    private List<Character> GetAttackers(StoneType type)
    {
        List<Character> attackers = new List<Character>();
        if (StoneTypeConverter.CanConvert(type))
        {
            MusicalInstrument instrument = StoneTypeConverter.Convert(type);
            foreach (Character character in this)
            {
                if (character.MusicianType == instrument || character.MusicianType == MusicalInstrument.Mystery)
                {
                    attackers.Add(character);
                }
            }
        }
        return attackers;
    }

    private static StoneType ToStoneType(MusicalInstrument type)
    {
        return EnumHelper.Parse<StoneType>(type.ToString());
    }

    /// <summary>
    /// One hit's attack before the filters: the character's attack, its baton share (the
    /// baton's attack in its own slot, a quarter per Mystery member in a Mystery slot), the flat
    /// extra on the first hit only, then the extra percents (floored).
    /// </summary>
    private int GetHitAttack(Character character, MusicalInstrument instrument, bool firstHit)
    {
        int atk = character.Atk + (firstHit ? extraAtk : 0);
        if (baton != null && characters.ContainsKey(instrument) && characters[instrument] == character)
        {
            if (character.MusicianType != MusicalInstrument.Mystery)
            {
                atk += baton.Atk;
            }
            else
            {
                int mysteries = 0;
                foreach (Character member in characters.Values)
                {
                    if (member.MusicianType == MusicalInstrument.Mystery)
                    {
                        mysteries++;
                    }
                }
                atk += Mathf.FloorToInt(baton.Atk / 4) * mysteries;
            }
        }
        float percent = extraAtkPercent;
        float characterPercent;
        if (characterExtraAttackPercents.TryGetValue(character.MusicianType, out characterPercent))
        {
            percent += characterPercent;
        }
        return atk + Mathf.FloorToInt(atk * percent);
    }

    public void ApplyAttackPowerFilter(out int result, int value)
    {
        result = value;
        if (AttackPowerFilters != null)
        {
            AttackPowerFilters(ref result);
        }
    }

    public int GetHitAmount(StoneType type)
    {
        return GetAttackers(type).Count;
    }

    public int GetTotalAttackWithNoFilter(MusicalInstrument type)
    {
        int total = 0;
        List<Character> attackers = GetAttackers(ToStoneType(type));
        for (int i = 0; i < attackers.Count; i++)
        {
            total += GetHitAttack(attackers[i], type, i == 0);
        }
        return total;
    }

    /// <summary>
    /// Sum of the filtered hits of one instrument for a group of stonesCount stones.
    /// </summary>
    public int GetAttackPower(MusicalInstrument type, int stonesCount)
    {
        int total = 0;
        foreach (Damage damage in GetAllDamages(ToStoneType(type), GetHitAmount(ToStoneType(type)), stonesCount, StoneLevel.First))
        {
            total += damage.Value;
        }
        return total;
    }

    /// <summary>
    /// One damage per hit, with the attacker's genre, through AttackPowerFilters and then
    /// AttackDamageFilters. Groups smaller than MinCombToAttack deal 0.
    /// </summary>
    public Damage[] GetAllDamages(StoneType type, int hits, int stonesCount, StoneLevel level)
    {
        List<Character> attackers = GetAttackers(type);
        Damage[] damages = new Damage[hits];
        for (int i = 0; i < hits && i < attackers.Count; i++)
        {
            int value = 0;
            if (stonesCount >= MinCombToAttack)
            {
                ApplyAttackPowerFilter(out value, GetHitAttack(attackers[i], StoneTypeConverter.Convert(type), i == 0));
            }
            damages[i] = new Damage(value, attackers[i].Genre, false, 1, false, type, level);
            if (AttackDamageFilters != null)
            {
                AttackDamageFilters(ref damages[i], false);
            }
        }
        return damages;
    }

    public MusicalInstrument[] GetAllAttackTypes(StoneType type, int hits)
    {
        MusicalInstrument[] types = new MusicalInstrument[hits];
        for (int i = 0; i < hits; i++)
        {
            types[i] = StoneTypeConverter.Convert(type);
        }
        return types;
    }

    /// <summary>
    /// One chance per hit: the attacker's critical, the baton's and the extra, through
    /// CriticalChanceFilters.
    /// </summary>
    public List<float> GetCriticalChances(StoneType type)
    {
        List<float> chances = new List<float>();
        foreach (Character attacker in GetAttackers(type))
        {
            float chance = attacker.Critical + extraCritical + (baton != null ? baton.Critical : 0f);
            if (CriticalChanceFilters != null)
            {
                CriticalChanceFilters(ref chance);
            }
            chances.Add(chance);
        }
        return chances;
    }

    /// <summary>
    /// The first band member of the group's instrument (or Mystery) whose active skill the group
    /// activates. A group needs 6, 5 or 3 stones by level, plus ExtraStonesForSkill and, for the
    /// first two levels, ExtraStonesForSkillLevel1/2.
    /// </summary>
    public bool TryGetActivatedSkill(CombinationInfo info, out CharacterSkill skill)
    {
        skill = null;
        if (IsSilence || !StoneTypeConverter.CanConvert(info.stoneGroup.Type))
        {
            return false;
        }
        int needed = ExtraStonesForSkill;
        switch (info.stoneGroup.Level)
        {
            case StoneLevel.First:
                needed += 6 + ExtraStonesForSkillLevel1;
                break;
            case StoneLevel.Second:
                needed += 5 + ExtraStonesForSkillLevel2;
                break;
            default:
                needed += 3;
                break;
        }
        if (info.stoneGroup.Count < needed)
        {
            return false;
        }

        MusicalInstrument instrument = StoneTypeConverter.Convert(info.stoneGroup.Type);
        foreach (Character character in characters.Values)
        {
            CharacterSkill candidate = character.Skill;
            if ((character.MusicianType != instrument && character.MusicianType != MusicalInstrument.Mystery) ||
                candidate == null)
            {
                continue;
            }
            BaseCharacterSkill baseSkill = candidate as BaseCharacterSkill;
            if (baseSkill == null || baseSkill.IsActivate(info))
            {
                skill = candidate;
                if (candidate is DurationSkill && DurationFilters != null)
                {
                    // The activated skill runs with its duration passed through DurationFilters.
                    float duration = ((DurationSkill)candidate).Duration;
                    DurationFilters(ref duration);
                    skill = new DurationSkillDecorator(candidate, duration);
                }
                return true;
            }
        }
        return false;
    }
    #endregion
}
