/*
 * Represents one owned baton. It stores base stats, level, options and deck membership, and
 * derives its current stats from a BatonDetails record found by detailsId. The constructor and
 * Deserialized both end in CalculateExtras, where each IncreaseStatusOption among the fixed and
 * extra options adds to the Extra* fields. Those fields are not serialized, so they are rebuilt
 * after every load. Details is not serialized either: Deserialized looks it up again, and Atk,
 * Stars, LevelUpPrice and Name read it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections.Generic;
using Serialization;

[SerializeAll]
public class Baton : IDeserialized
{
    int id;
    [Specialist(typeof(ObscuredTypeSpecialist))]
    ObscuredInt atk;
    /// <summary>
    /// Serialized key used by Deserialized to fetch details from BatonDetailsRepository.
    /// </summary>
    int detailsId;//database

    [Specialist(typeof(ObscuredTypeSpecialist))]
    ObscuredInt rec;

    [Specialist(typeof(ObscuredTypeSpecialist))]
    ObscuredInt hp;

    [Specialist(typeof(ObscuredTypeSpecialist))]
    ObscuredInt level = 1;

    [Specialist(typeof(ObscuredTypeSpecialist))]
    ObscuredFloat critical;

    int sell;
    [DoNotSerialize]
    BatonDetails details;
    BatonOption fixedOption;
    BatonOption[] options;

    /// <summary>
    /// Deck ids are kept as a list for saving; the Decks property exposes them as a set.
    /// </summary>
    List<int> decks;
    bool isBookmark;
    long createdDate;

    /// <summary>
    /// Bonuses summed by CalculateExtras. Atk, Rec, Hp and Critical never add them, so callers read
    /// them separately.
    /// </summary>
    [DoNotSerialize]
    ObscuredInt extraAtk;
    [DoNotSerialize]
    ObscuredInt extraHp;
    [DoNotSerialize]
    ObscuredInt extraRec;
    [DoNotSerialize]
    ObscuredFloat extraCritical;

    protected Baton ()
    {
    }
    
    public Baton (int id,
        BatonDetails details,
        int startAtk,
        int startRec, 
        int startHp, 
        int level, 
        int sell,
        float startCritical, 
        BatonOption fixedOption, 
        BatonOption[] options,
        HashSet<int> decks,
        long createdDate,
        bool isBookmark = false,
        bool isNew = true)
    {
        this.id = id;

        this.details = details;
        this.detailsId = details.id;
        this.atk = startAtk;
        this.rec = startRec;
        this.hp = startHp;
        this.sell = sell;
        this.level = level;
        this.critical = startCritical;
        this.options = options;        
        this.fixedOption = fixedOption;
        // A null deck set becomes empty, so the Decks getter always has a list to copy.
        if (decks == null)
            this.Decks = new HashSet<int>();
        else
            this.Decks = decks;

        this.createdDate = createdDate;
        this.isBookmark = isBookmark;
        this.IsNew = isNew;
        // Runs after every field is set, so ApplyBonus sees the final options; the Extra* fields
        // start at zero on a new instance.
        CalculateExtras();
    }

    public float ExtraCritical {
        get {
            return extraCritical;
        }
        set {
            extraCritical = value;
        }
    }

    public int ExtraAtk {
        get {
            return extraAtk;
        }
        set {
            extraAtk = value;
        }
    }

    public int ExtraHp {
        get {
            return extraHp;
        }
        set {
            extraHp = value;
        }
    }

    public int ExtraRec {
        get {
            return extraRec;
        }
        set {
            extraRec = value;
        }
    }

    public bool IsLevelMax {
        get {
            return level >= Server.BatonMaxLevel;
        }
    }

    /// <summary>
    /// Growth is linear below maxLevel: start + (level - 1) * maxInscrease / (maxLevel + 1), so
    /// level 1 gives start. Example with maxLevel 10, start 100 and maxInscrease 22: level 5 gives
    /// 100 + 4 * 2 = 108. At or above maxLevel the whole 22 is added, giving 122.
    /// </summary>
    static float GetStatus (int level, int maxLevel, float start, float maxInscrease) {
        if (level < maxLevel) {
            int a = maxLevel + 1;
            int b = level - 1;
            float c = b * (maxInscrease / a);
            return start + c;
        } else {
            return start + maxInscrease;
        }
    }

    public bool IsNew {
        get ;
        set ;
    }
    
    public int StartAtk {
        get {
            return atk;
        }
    }

    public int StartRec {
        get {
            return rec;
        }
    }

    public int StartHp {
        get {
            return hp;
        }
    }

    public float StartCritical {
        get {
            return critical;
        }
    }

    public virtual bool IsBookmark {
        get {
            return isBookmark;
        }
        set {
            isBookmark = value;
        }
    }

    /// <summary>
    /// Cost of reaching level + 1, taken from the first Costs entry with that Level; 0 at max level
    /// or when no entry matches.
    /// </summary>
    public int LevelUpPrice {
        get {
            if(!IsLevelMax) {
                int nextLevel = level + 1;
                for(int i=0; i<details.batonUpgradeLevel.Costs.Count; i++) {
                    if(nextLevel == details.batonUpgradeLevel.Costs[i].Level) {
                        return details.batonUpgradeLevel.Costs[i].Cost;
                    }
                }
            }

            return 0;
        }
    }

    public BatonOption FixedOption {
        get {
            return fixedOption;
        }
        set {
            fixedOption = value;
        }
    }

    public int Sell {
        get {
            return sell;
        }
    }

    public long CreatedDate {
        get {
            return createdDate;
        }
    }

    /// <summary>
    /// Only options that implement IncreaseStatusOption contribute. The Extra* values are added to
    /// and never reset, so this relies on running once per instance.
    /// </summary>
    void CalculateExtras() {
        if(HasFixedOption) {
            var opt = fixedOption as IncreaseStatusOption;
            if(opt != null) {
                opt.ApplyBonus(this);
            }
        }

        if (options != null && options.Length > 0) {
            for(int i=0; i<options.Length; i++) {
                var opt = options[i] as IncreaseStatusOption;
                if (opt != null) {
                    opt.ApplyBonus(this);
                }
            }
        }
    }

    /// <summary>
    /// Goes through the main constructor, so details and option objects are shared with the
    /// original, while decks get a new set and extras are recomputed.
    /// </summary>
    public Baton Clone() {
        return new Baton(id, details, StartAtk, StartRec, StartHp, level, 
            sell, StartCritical, fixedOption, options, Decks, createdDate, isBookmark, IsNew);
    }
        
    public bool HasFixedOption {
        get {
            return fixedOption != null;
        }
    }

    public BatonDetails Details {
        get {
            return details;
        }
    }

    /// <summary>
    /// The getter returns a fresh copy, so editing the returned set does not change the baton;
    /// assign the property instead. The decks list is what gets saved.
    /// </summary>
    [DoNotSerialize]
    public HashSet<int> Decks {
        get {
            return new HashSet<int>(this.decks);
        }
        set {
            this.decks = new List<int>(value);
        }
    }

    public BatonOption[] Options {
        get {
            return options;
        }
        set {
            options = value;
        }
    }

    public void Deserialized () {
        BatonDetailsRepository repo = BatonDetailsRepositoryFactory.Get ();
        this.details = repo.FindById (detailsId);
        CalculateExtras();
    }

    public int Id {
        get {
            return id;
        }
    }

    /// <summary>
    /// The float from GetStatus is truncated to int.
    /// </summary>
    public int Atk {
        get {
            return (int)GetStatus (level, Server.BatonMaxLevel, StartAtk, details.increaseAtk);
        }
    }

    public int Rec {
        get {
            return (int)GetStatus (level, Server.BatonMaxLevel, StartRec, details.increaseRec);
        }
    }

    public int Hp {
        get {
            return (int)GetStatus (level, Server.BatonMaxLevel, StartHp, details.increaseHp);
        }
    }

    public float Critical {
        get {
            return GetStatus (level, Server.BatonMaxLevel, StartCritical, details.increaseCritical);
        }
    }

    public int Level {
        get {
            return level;
        }
    }

    public int Weight {
        get {
            return details.weight;
        }
    }

    /// <summary>
    /// Adds one star per three options, counting the fixed option: base 3 with a fixed option and 2
    /// extra options gives 3 + 3 / 3 = 4, while 2 options in all still give 3.
    /// </summary>
    public int Stars {
        get {
            int extraStars = HasFixedOption? 1 : 0;
            extraStars += options != null? options.Length : 0;
            return details.stars + extraStars / 3;
        }
    }

    public string Name {
        get {
            return details.name;
        }
    }
    
    /// <summary>
    /// Equality and the hash use only id, so clones and levelled-up copies equal the original.
    /// </summary>
    public override bool Equals (object obj)
    {
        if (this == obj) return true;

        if (obj != null && obj is Baton) {
            var t = (Baton)obj;
            return this.id == t.Id;
        } else return false;
    }

    public override int GetHashCode ()
    {
        return 35 + id.GetHashCode ();
    }

    public Sprite ImageSmall {
        get {
            return null;
        }
    }

    public Texture2D ImageLarge {
        get {
            return null;
        }
    }
}
