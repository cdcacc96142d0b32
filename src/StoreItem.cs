/*
 * Wraps shop entries of four kinds behind an ItemType tag and an Item returned as System.Object,
 * which callers cast according to the type. The obsolete Character and PhantomKey properties are
 * virtual auto-properties in the base. Only the character and phantom key subclasses override them
 * to read and write their own wrapped field. For the other subclasses, IsCharacter and
 * IsPhantomKey are therefore false unless those properties are set.
 */
using System;

public abstract class StoreItem {
    public abstract ShopItemType ItemType { get; }
    /// <summary>
    /// Object resolves to System.Object here, as only System is imported.
    /// </summary>
    public abstract Object Item { get; }

    [ObsoleteAttribute]
    public virtual Character Character { get; set; }

    [ObsoleteAttribute]
    public virtual PhantomKey PhantomKey { get; set; }

    [ObsoleteAttribute]
    public bool IsCharacter {
        get {
            return Character != null;
        }
    }

    [ObsoleteAttribute]
    public bool IsPhantomKey {
        get {
            return PhantomKey != null;
        }
    }
}

public class CharacterStoreItem : StoreItem {
	private Character character;

	public CharacterStoreItem(Character character) {
		this.character = character;
	}


	public override Object Item {
		get {
			return character;
		}
	}

    public override ShopItemType ItemType {
        get {
            return ShopItemType.Character;
        }
    }

    /// <summary>
    /// Shares the field behind Item, so setting Character also changes what Item returns.
    /// </summary>
    [ObsoleteAttribute]
    public override Character Character {
        get {
            return character;
        }
        set {
            character = value;
        }
    }
}

public class BatonStoreItem : StoreItem {
	private Baton baton;

	public BatonStoreItem(Baton baton) {
		this.baton = baton;
	}

    public override ShopItemType ItemType {
        get {
            return ShopItemType.Baton;
        }
    }
	public override Object Item {
		get {
			return baton;
		}
	}
}


public class PhantomKeyStoreItem : StoreItem {
	private PhantomKey phantomKey;

	public PhantomKeyStoreItem(PhantomKey phantomKey) {
		this.phantomKey = phantomKey;
	}

	public override Object Item {
		get {
			return phantomKey;
		}
	}

    public override ShopItemType ItemType {
        get {
            return ShopItemType.PhantomKey;
        }
    }

    /// <summary>
    /// Shares the field behind Item, so setting PhantomKey also changes what Item returns.
    /// </summary>
    [ObsoleteAttribute]
    public override PhantomKey PhantomKey {
        get {
            return phantomKey;
        }
        set {
            phantomKey = value;
        }
    }
}

public class ItemGroupStoreItem : StoreItem {
    private ItemGroup itemGroup;

    public ItemGroupStoreItem(ItemGroup itemGroup) {
        this.itemGroup = itemGroup;
    }

    public override Object Item {
        get {
            return itemGroup;
        }
    }

    public override ShopItemType ItemType {
        get {
            return ShopItemType.Item;
        }
    }
}
