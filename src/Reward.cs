/*
 * Models gift rewards as a count plus a details object. Each subclass wraps one kind of details
 * and derives name, itemId and GiftBoxType from it. The base ToJSON writes number and itemId.
 * BatonReward overrides it because its details may be absent or may come from a fixed baton box.
 */
using SimpleJSON;

public abstract class Reward : IReward {
    /// <summary>
    /// Set only by subclass constructors.
    /// </summary>
    public int number { get; protected set; }
    public abstract int itemId { get; }
    public abstract string name { get; }
    public abstract GiftBoxType GiftBoxType { get; }

    /// <summary>
    /// Reads itemId, so the wrapped details must be set before serializing.
    /// </summary>
    public virtual JSONNode ToJSON()
    {
        JSONClass jClass = new JSONClass();

        jClass["number"].AsInt = number;
        jClass["itemId"].AsInt = itemId;

        return jClass;
    }
}

public class CharacterReward : Reward {
    public CharacterReward(CharacterDetails characterDetails, int number) {
        this.characterDetails = characterDetails;
        this.number = number;
    }

	public CharacterDetails characterDetails { get; private set; }

    public override GiftBoxType GiftBoxType {
        get {
            return GiftBoxType.CHARACTER;
        }
    }

    public override string name {
        get {
            return characterDetails.name;
        }
    }

    public override int itemId {
        get {
            return characterDetails.id;
        }
    }
}

public class BatonBoxReward : Reward {
    public BatonBoxReward(BatonBoxDetails batonBoxDetails, int number) {
        this.batonBoxDetails = batonBoxDetails;
        this.number = number;
    }

    public BatonBoxDetails batonBoxDetails { get; private set; }
    public override GiftBoxType GiftBoxType {
        get {
         return GiftBoxType.BATON_BOX;
        }
    }

    public override string name {
        get {
            return batonBoxDetails.Name;
        }
    }

    public override int itemId {
        get {
            return batonBoxDetails.Id;
        }
    }
}

public class BatonReward : Reward {
    /// <summary>
    /// Assigning through the fixedBatonBox property, rather than the field, also resolves
    /// batonDetails from the box's ItemId.
    /// </summary>
    public BatonReward(FixedBatonBox fixedBatonBox, int number) {
        this.number = number;
        this.fixedBatonBox = fixedBatonBox;
    }

    public BatonReward(BatonDetails batonDetails, int number) {
        this.batonDetails = batonDetails;
        this.number = number;
    }

    private FixedBatonBox _fixedBatonBox;
    public FixedBatonBox fixedBatonBox {
        get {
            return _fixedBatonBox;
        }
        // A null box leaves batonDetails as it was.
        set {
            _fixedBatonBox = value;
            if (_fixedBatonBox != null) {
                // Asks BatonDetailsRepositoryFactory for a repository on every non-null
                // assignment.
                this.batonDetails = BatonDetailsRepositoryFactory.Get().FindById(_fixedBatonBox.ItemId);
            }
        }
    }

    public BatonDetails batonDetails { get; private set; }

    public override GiftBoxType GiftBoxType {
        get {
            return GiftBoxType.BATON;
        }
    }

    /// <summary>
    /// Both name and itemId dereference batonDetails, so they require it to be set.
    /// </summary>
    public override string name {
        get {
            return batonDetails.name;
        }
    }

    public override int itemId {
        get {
            return batonDetails.id;
        }
    }

    public override JSONNode ToJSON()
    {
        JSONClass jClass = new JSONClass();


        jClass["number"].AsInt = number;

        // itemId is written only when batonDetails exists, because reading it otherwise would
        // throw.
        if (batonDetails != null) {
            jClass["itemId"].AsInt = itemId;
        }

        // fixedBatonBoxId records the box itself, not just the item it resolves to.
        if (fixedBatonBox != null) {
            jClass["fixedBatonBoxId"].AsInt = fixedBatonBox.Id;
        }
    
        return jClass;
    }
}

public class PhantomKeyReward : Reward {
    public PhantomKeyReward(EnemyDetails enemyDetails, int number) {
        this.enemyDetails = enemyDetails;
        this.number = number;
    }
        
	public EnemyDetails enemyDetails { get; private set; }

    public override GiftBoxType GiftBoxType {
        get {
            return GiftBoxType.PHANTOM_KEY;
        }
    }

    public override string name {
        get {
            return enemyDetails.name;
        }
    }

    public override int itemId {
        get {
            return enemyDetails.id;
        }
    }
}

public class ItemReward : Reward {
    public ItemReward(ItemDetails itemDetails, int number) {
        this.itemDetails = itemDetails;
        this.number = number;
    }

	public ItemDetails itemDetails { get; private set; }

    public override GiftBoxType GiftBoxType {
        get {
            return GiftBoxType.ITEM;
        }
    }

    public override string name {
        get {
            return itemDetails.name;
        }
    }

    public override int itemId {
        get {
            return itemDetails.id;
        }
    }
}
