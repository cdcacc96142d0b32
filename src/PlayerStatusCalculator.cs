/*
 * Computes the stats shown for a deck, a featured character, a baton and an inventory without
 * starting a real game. Setters mark the state dirty, and every stat getter recalculates first
 * when needed; Calculate sums raw attack per instrument plus Hp and Rec, runs the baton's options
 * on a separate builder for flat extras, then builds a PlayerData through
 * SceneLoader.InitializeGame over a context that stores nothing. Raw figures come from the sums,
 * final ones from that PlayerData, and extras are their difference. Listeners are told after each
 * recalculation.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;


public class PlayerStatusCalculator
{
    private Character featuring;
    private Baton baton;
    private PhantomKey phantomKey;
    private PlayerData playerData;
    /// <summary>
    /// Raw attack per instrument; Calculate refills exactly the four non-Mystery instruments, so no
    /// other key is present.
    /// </summary>
    private Dictionary<MusicalInstrument, int> originalPowers;
    private int originalRec;
    private int originalHp;
    private Dictionary<MusicalInstrument, Character> deck;
    private Inventory inventory;
    private PlayerDataBuilder playerDataBuilder;
    private EnemyDataBuilder enemyDataBuilder;
    private GameDataBuilder gameDataBuilder;
    private PlayerDataBuilder playerBatonExtraBuider;
    /// <summary>
    /// Starts false, so a setter, SetDeck, AddToDeck or Clear must run before the first stat
    /// getter, which otherwise reads builders that Calculate has not created.
    /// </summary>
    private bool isDirty = false;

    #region Observer

    /// <summary>
    /// Handlers receive this calculator after every recalculation.
    /// </summary>
    public event System.Action<PlayerStatusCalculator> onChangedListeners;

    #endregion Observer

    public void SetDeck(Dictionary<MusicalInstrument, Character> deck)
    {
        // The caller's dictionary is kept by reference, so later edits made to it outside this
        // class are seen but do not mark the stats dirty.
        this.deck = deck;
        this.isDirty = true;
    }

    public void AddToDeck(MusicalInstrument type, Character character)
    {
        // Mystery is not a slot; a Mystery character may fill any other slot, while other
        // characters must match the slot's instrument. The deck must already be set.
        if (type.Equals(MusicalInstrument.Mystery))
        {
            throw new System.ArgumentOutOfRangeException();
        }

        if (!character.MusicianType.Equals(MusicalInstrument.Mystery) &&
            !character.MusicianType.Equals(type))
        {
            throw new System.ArgumentException();
        }

        this.deck[type] = character;
        this.isDirty = true;
    }

    public void RemoveFromDeck(MusicalInstrument type)
    {
        // Needs a deck; only an actual removal forces a recalculation.
        if (this.deck.Remove(type))
        {
            this.isDirty = true;
        }
    }

    /// <summary>
    /// Inventory is kept, and the cleared deck, baton and featuring leave the next calculation's
    /// raw sums at zero.
    /// </summary>
    public void Clear()
    {
        deck = null;
        baton = null;
        featuring = null;
        phantomKey = null;

        if (this.originalPowers != null)
        {
            this.originalPowers.Clear();
        }

        isDirty = true;
    }

    #region Property Method

    public Character Featuring
    {
        get { return featuring; }
        set { featuring = value; isDirty = true; }
    }

    public Inventory Inventory
    {
        get { return inventory; }
        set { inventory = value; isDirty = true; }
    }

    public Baton Baton
    {
        get { return baton; }
        set { baton = value; isDirty = true; }
    }

    public PhantomKey PhantomKey
    {
        get { return phantomKey; }
        set { phantomKey = value; isDirty = true; }
    }

    #region おちない

    public int GetPower(MusicalInstrument type)
    {
        if (isDirty) Calculate();

        // Only the four instruments filled by Calculate are valid keys. Baton extras go only to
        // instruments with power; e.g. raw 0 stays 0, while raw 120 with ExtraAtk 15 gives 135.
        int newic = this.originalPowers[type];
        if (this.originalPowers[type] > 0) newic = this.originalPowers[type] + playerBatonExtraBuider.ExtraAtk;

        return newic;
    }

    public int Rec
    {
        get { if (isDirty) Calculate(); return originalRec + playerBatonExtraBuider.ExtraRec; }
    }

    public int Hp
    {
        get { if (isDirty) Calculate(); return originalHp + playerBatonExtraBuider.ExtraHp; }
    }

    public int ExtraHp
    {
        // Final minus raw-plus-baton Hp; e.g. final 1500 and Hp 1200 give 300.
        get { if (isDirty) Calculate(); return playerData.Hp - Hp; }
    }

    public int ExtraRec
    {
        get { if (isDirty) Calculate(); return playerData.Recover - Rec; }
    }

    #endregion おちない

    public int FinalHp
    {
        get { if (isDirty) Calculate(); return playerData.Hp; }
    }

    public int FinalRec
    {
        get { if (isDirty) Calculate(); return playerData.Recover; }
    }

    public int GetFinalPower(MusicalInstrument type)
    {
        if (isDirty) Calculate();
        return playerData.GetAttackPower(type, 3);
    }

    [System.Obsolete]
    public int ExtraAtk
    {
        get { return 0; }
    }

    public int GetExtraPower(MusicalInstrument type)
    {
        if (isDirty) Calculate();

        // Same pattern as ExtraHp: final attack minus GetPower.
        return playerData.GetAttackPower(type, 3) - GetPower(type);
    }

    #endregion
    
    /// <summary>
    /// A Mystery character's Atk goes to every instrument, e.g. Atk 100 adds 100 to all four, while
    /// its Hp and Rec still count once.
    /// </summary>
    private void AddOriginalPower(
        Character character,
        MusicalInstrument[] types,
        ref int hp,
        ref int rec)
    {
        if(character.MusicianType.Equals(MusicalInstrument.Mystery))
        {
            for (int i = 0; i < types.Length; i++)
            {
                this.originalPowers[types[i]] += character.Atk;
            }
        }
        else
        {
            this.originalPowers[character.MusicianType] += character.Atk;
        }
        hp += character.Hp;
        rec += character.Rec;
    }

    private void Calculate()
    {
        MusicalInstrument[] types = new MusicalInstrument[] {
                                    MusicalInstrument.Keyboard,
                                    MusicalInstrument.Percussion,
                                    MusicalInstrument.String,
                                    MusicalInstrument.Wind
                                };

        if (originalPowers == null)
        {
            // Created on the first calculation and then reused, with every entry reset to zero
            // below.
            originalPowers = new Dictionary<MusicalInstrument, int>(types.Length);
        }
        for (int i = 0; i < types.Length; i++)
        {
            originalPowers[types[i]] = 0;
        }

        // Fresh builders each time, so no option effect from a previous calculation carries into
        // the Bonus properties.
        playerDataBuilder = new PlayerDataBuilderImpl();
        gameDataBuilder = new GameDataBuilderImpl();
        enemyDataBuilder = new EnemyDataBuilderImpl();

        originalHp = 0;
        originalRec = 0;
        if (deck != null)
        {
            foreach (MusicalInstrument key in deck.Keys)
            {
                AddOriginalPower(deck[key], types, ref originalHp, ref originalRec);
            }

            // Set deck to player data builder
            playerDataBuilder.Characters = deck;
        }

        if (featuring != null)
        {
            AddOriginalPower(featuring, types, ref originalHp, ref originalRec);

            // Set featuring to player data builder
			FriendData feature = new FriendData();
			feature.shared = this.featuring;
			playerDataBuilder.Featuring = feature;
        }


        // Without a deck, the baton adds only its Hp and Rec to the raw figures.
        if (baton != null)
        {
            originalHp += baton.Hp;
            originalRec += baton.Rec;
            // A slot holding a Mystery character gets a quarter of the baton Atk, floored, once
            // per Mystery character in the deck; e.g. Atk 100 with two Mystery characters gives 25
            // × 2 = 50 to each such slot, and other filled slots get the full 100.
            int countMystery = 0;
            List<MusicalInstrument> lstMusicalInstrument = new List<MusicalInstrument>(originalPowers.Keys);
            if (deck != null)
            foreach (var ch in deck.Values)
            {
                if (ch.MusicianType== MusicalInstrument.Mystery)
                {
                    countMystery++;
                }

            }
            for (int i = 0; i < lstMusicalInstrument.Count; i++)
            {
                // Instruments without a deck entry get no baton attack.
                if(deck != null && deck.ContainsKey(lstMusicalInstrument[i]))
                {
                    if (deck[lstMusicalInstrument[i]].MusicianType != MusicalInstrument.Mystery)
                    {
                        originalPowers[lstMusicalInstrument[i]] += baton.Atk;
                    }
                    else
                    {
                        originalPowers[lstMusicalInstrument[i]] += (Mathf.FloorToInt(baton.Atk / 4)) * countMystery;
                    }
                }
              
            }
            // Set baton to player data builder
            playerDataBuilder.Baton = baton;
        }

        //Baton extra增加到totalPower上
        playerBatonExtraBuider = new PlayerDataBuilderImpl();
        // A separate builder holding only the baton gathers the flat ExtraAtk, ExtraHp and
        // ExtraRec read by GetPower, Hp and Rec.
        playerBatonExtraBuider.Baton = playerDataBuilder.Baton;
        if (null !=playerBatonExtraBuider.Baton) {
            GameContext gameContext = new CalculatorGameContext();
            // The fixed option applies only when the baton has one and is at maximum level; every
            // regular option runs regardless.
            if (playerBatonExtraBuider.Baton.HasFixedOption && playerBatonExtraBuider.Baton.IsLevelMax)
            {
                playerBatonExtraBuider.Baton.FixedOption.Execute(gameDataBuilder, playerBatonExtraBuider, enemyDataBuilder, gameContext);
            }
			foreach (var option in playerBatonExtraBuider.Baton.Options)
            {
                option.Execute(gameDataBuilder, playerBatonExtraBuider, enemyDataBuilder, gameContext);
            }
        }

        enemyDataBuilder.Enemies = new List<Enemy>(0);

        // initialize playerData

        // If there's no character, an empty dictionary will be set.
        if (playerDataBuilder.Characters == null)
        {
            playerDataBuilder.Characters = new Dictionary<MusicalInstrument, Character>(0);
        }

        // The resulting context's PlayerData supplies every final figure.
        GameContext gameCtx = SceneLoader.InitializeGame(new CalculatorGameContext(),
                                                         playerDataBuilder,
                                                         gameDataBuilder,
                                                         enemyDataBuilder,
                                                         this.inventory,
                                                         null, false);

        this.playerData = gameCtx.PlayerData;

        this.isDirty = false;

        #region Observer

        // Clearing isDirty first lets handlers read the getters without starting another
        // calculation.
        if (onChangedListeners != null)
        {
            onChangedListeners.Invoke(this);
        }

        #endregion Observer
    }

    public List<Character> GetCharacters
    {
        get
        {
            // Returns a copy of the deck's characters and requires a deck to be set.
            List<Character> lstCharacter = new List<Character>();

            foreach (Character ch in deck.Values)
            {
                lstCharacter.Add(ch);
            }

            return lstCharacter;
        }
    }

    public Dictionary<MusicalInstrument, Character> Deck
    {
        // The live dictionary, not a copy; changes made through it bypass the dirty flag.
        get { return deck; }
    }

    #region Bonus Properties

    public float BonusHpPercent
    {
        // Bonus values are read from the builders of the last calculation.
        get { if(isDirty) Calculate(); return playerDataBuilder.ExtraHpPercent; }
    }

    public float BonusRecPercent
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraRecPercent; }
    }

    public float BonusAtkPercent
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraAtkPercent; }
    }
    public float BonusCriticalPercent
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraCri; }
    }

    public float BonusComboTime
    {
        get { if (isDirty) Calculate(); return gameDataBuilder.ExtraComboFadeTime; }
    }

    public float BonusFever
    {
        get { if (isDirty) Calculate(); return gameDataBuilder.ExtraFeverComboBonus; }
    }
    public float BonusCriticalDamage
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraCriticalRate; }
    }

    public float BonusGenreDamage
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraGenreDamagePercentDisplay; }
    }

    public float BonusDamageReduce
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.DefendPercent; }
    }

    public float BonusFeaturingPointPercent
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraFeaturingPointPercent; }
    }

    public float BonusPhantomkeyCooldown
    {
        get { if (isDirty) Calculate(); return enemyDataBuilder.ExtraCd; }
    }

    public float BonusDecreasePhantomkeySkillDuration
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.DecreasePhantomKeySkillDurationDisplay; }
    }

    public float BonusMusicianSkillDuration
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraSkillDurationDisplay; }
    }

    public float BonusExp
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraExpPercent; }
    }

    public float BonusMoney
    {
        get { if (isDirty) Calculate(); return playerDataBuilder.ExtraCoinsPercent; }
    }

    #endregion Bonus Properties
}

/// <summary>
/// A GameContext that keeps nothing: SetValue and Remove discard, and lookups return the given
/// default or false. Only the data properties hold values.
/// </summary>
internal class CalculatorGameContext : GameContext
{
    public void SetValue(string key, object value) { }
    public bool Remove(string key) { return false; }
    public T GetValue<T>(string key, [Optional] T defaultValue) { return defaultValue; }
    public bool ContainsKey(string key) { return false; }
    public bool TryGetValue<T>(string key, out T value) { value = default(T); return false; }
    public void SaveToFile(string filename) {}
    public int Treasures { get; set; }
    public List<WillDropItem> WillDropItems { get; set; }
    public GameData GameData { get; set; }
    public PlayerData PlayerData { get; set; }
    public EnemyData EnemyData { get; set; }
}
