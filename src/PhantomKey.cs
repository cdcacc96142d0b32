/*
 * Represents one owned phantom key tied to an enemy's details, with a level, deck memberships,
 * bookmark and new flags, and a clamped durability. The details and both buffs are excluded from
 * serialization; after loading, Deserialized looks the details up by the saved id and then calls
 * Init, which builds the buffs from the details' buff ids. Equality rests on the key's id alone.
 */
using System.Collections.Generic;


[SerializeAll]
public class PhantomKey : IDeserialized
{

    private int id;

    [DoNotSerialize]
    private EnemyDetails enemyDetails;

    private int enemyDetailsId;

    private int level;

    [DoNotSerialize]
    private Buff negativeBuff;

    [DoNotSerialize]
    private Buff positiveBuff;

    private List<int> decks;

    private bool isBookmark;

    private long createdDate;

    /// <summary>
    /// Durability is held as an ObscuredInt, and this field names ObscuredTypeSpecialist as its
    /// serializer.
    /// </summary>
    [Serialization.Specialist(typeof(ObscuredTypeSpecialist))]
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt durability;

    /// <summary>
    /// Leaves every field at its default, so enemyDetails stays null until Deserialized sets it.
    /// </summary>
    protected PhantomKey() { }

    public PhantomKey(int id, EnemyDetails enemyDetails, HashSet<int> decks, long createdDate, int level, bool isBookmark = false, bool isNew = true)
        : this (id, enemyDetails, decks, createdDate, level, isBookmark, isNew, null, null) { }

    /// <summary>
    /// Init builds buffs only when neither buff is supplied: the public constructor passes none,
    /// while Clone passes the existing ones so they are shared. enemyDetails must not be null,
    /// because its id is read.
    /// </summary>
    private PhantomKey(int id, EnemyDetails enemyDetails, HashSet<int> decks, long createdDate, int level, bool isBookmark, bool isNew, Buff positiveBuff, Buff negativeBuff)
    {
        this.id = id;
        this.enemyDetails = enemyDetails;
        this.positiveBuff = positiveBuff;
        this.negativeBuff = negativeBuff;
        enemyDetailsId = enemyDetails.id;
        // A null deck set becomes empty so that the Decks getter never copies from null.
        if (decks != null)
        {
            Decks = decks;
        }
        else
        {
            Decks = new HashSet<int>();
        }
        this.createdDate = createdDate;
        this.level = level;
        this.isBookmark = isBookmark;
        this.IsNew = isNew;

        if (positiveBuff == null && negativeBuff == null)
        {
            Init();
        }
    }

    [DoNotSerialize]
    public int Durability
    {
        get
        {
            return (int)durability;
        }
        set
        {
            durability = (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)value;

            // Clamps to the range 0 to enemyDetails.durability: with a maximum of 10, setting 15
            // stores 10 and setting -3 stores 0.
            if ((int)durability < 0)
            {
                durability = (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)0;
            }

            if ((int)durability > enemyDetails.durability)
            {
                durability = (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)enemyDetails.durability;
            }
        }
    }

    public bool IsLevelMax
    {
        // Compares against the same maxLevel that MaxLevel returns.
        get { return level >= Details.maxLevel; }
    }

    public int MaxDurability
    {
        get { return enemyDetails.durability; }
    }

    public int MaxLevel
    {
        get { return enemyDetails.maxLevel; }
    }

    public bool IsDurabilityEmpty
    {
        get { return (int)durability <= 0; }
    }

    public bool IsDurabilityMax
    {
        get { return (int)durability >= Details.durability; }
    }

    [DoNotSerialize]
    public int Level
    {
        get
        {
            return level;
        }
        set
        {
            level = value;
        }
    }

    public bool IsNew
    {
        get;
        set;
    }

    public long CreatedDate
    {
        get
        {
            return createdDate;
        }
    }

    public virtual bool IsBookmark
    {
        get
        {
            return isBookmark;
        }
        set
        {
            this.isBookmark = value;
        }
    }

    [DoNotSerialize]
    public HashSet<int> Decks
    {
        // Both directions copy, so changing the returned set does not change the key; assign Decks
        // to update it, and duplicates were already dropped by the HashSet.
        get { return new HashSet<int>(decks); }
        set { decks = new List<int>(value); }
    }

    public EnemyDetails Details
    {
        get { return enemyDetails; }
    }

    private void Init()
    {
        var buffFactory = BuffFactoryFactory.Get();
        var buffConfigRepository = BuffConfigRepositoryFactory.Get();
        
        // A buff id of 0 or below means no buff of that kind is created, and that buff field keeps
        // its current value.
        if (enemyDetails != null && enemyDetails.positiveBuffId > 0)
        {
            var positiveBuffConfig = buffConfigRepository.FindById(enemyDetails.positiveBuffId);
            this.positiveBuff = buffFactory.Get(positiveBuffConfig, 1);
        }
        if (enemyDetails != null && enemyDetails.negativeBuffId > 0)
        {
            var negativeBuffConfig = buffConfigRepository.FindById(enemyDetails.negativeBuffId);
            // The positive buff is always built at level 1, while the negative one follows the
            // key's level; for example, a level-3 key gets a level-3 negative buff.
            this.negativeBuff = buffFactory.Get(negativeBuffConfig, this.Level);
        }
    }

    public void Deserialized()
    {
        EnemyDetailsRepository edRepo = EnemyDetailsRepositoryFactory.Get();
        // The details must be restored before Init runs, because Init reads their buff ids.
        this.enemyDetails = edRepo.FindById(enemyDetailsId);

        Init();
    }

    public PhantomKey Clone()
    {
        // The clone shares the details and buff objects; Durability is set through the setter, so
        // it is clamped again.
        return new PhantomKey(id, enemyDetails, Decks, createdDate, level, isBookmark, IsNew, positiveBuff, negativeBuff)
        {
            Durability = this.Durability
        };
    }

    public int Id
    {
        get { return id; }
    }

    public string EnemyUid
    {
        get { return enemyDetails.uid; }
    }


    public string Name
    {
        get { return enemyDetails.name; }
    }

    public int Sell
    {
        get { return enemyDetails.sell; }
    }

    public int Weight
    {
        get { return enemyDetails.weight; }
    }

    public Buff NegativeBuff
    {
        get { return negativeBuff; }
        set { negativeBuff = value; }
    }

    public Buff PositiveBuff
    {
        get { return positiveBuff; }
        set { positiveBuff = value; }
    }

    public override bool Equals(object obj)
    {
        if (this == obj) return true;
        if (obj != null && obj is PhantomKey)
        {
            PhantomKey o = ((PhantomKey)obj);
            // Only the ids are compared; level, durability, decks and details are ignored.
            return id == o.Id;
        }
        return false;
    }

    public override int GetHashCode()
    {
        // The hash combines id with enemyDetailsId, starting from 17.
        return Hash.HashValue(Hash.HashValue(17, id), enemyDetailsId);
    }
}
