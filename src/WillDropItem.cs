/// <summary>
/// Pairs a sequence number with a DropItemType, set by the public constructor and exposed
/// read-only; the protected parameterless constructor leaves both at their defaults.
/// </summary>
[SerializeAll]
public class WillDropItem {
    private int sequence;
    private DropItemType itemType;

    protected WillDropItem() {

    }

    public WillDropItem(int sequence, DropItemType itemType) {
        this.sequence = sequence;
        this.itemType = itemType;
    }

    public int Sequence {
        get {
            return sequence;
        }
    }

    public DropItemType ItemType {
        get {
            return this.itemType;
        }
    }
}
