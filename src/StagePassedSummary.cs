/*
 * Holds the results shown after a stage is passed: experience, coins, combo, level-up details and
 * dropped items. ItemDrops also offers static IsNew checks against the inventory and the player.
 */
using System.Collections.Generic;

public class StagePassedSummary {
    public Dictionary<int, List<CharacterLevelUpInfo>> characterLevelUpInfos;
    public List<UserLevelUpInfo> userLevelUpInfos;
    public ItemDrops itemDrops;
    public int exp;
    public int coins;
    public int highestCombo;
    public bool isComboNewHigh;
    public List<WillDropItem> willDropItems;
}

public class ItemDrops {
    public List<ItemDetails> items = new List<ItemDetails>();
    public List<Baton> batons = new List<Baton>();
    public List<PhantomKey> phantomKeys = new List<PhantomKey>();
    public List<ItemGroup> itemSlots = new List<ItemGroup>();

    /// <summary>
    /// Counts items, batons and phantom keys; itemSlots is not included.
    /// </summary>
    public int Count {
        get {
            return items.Count + batons.Count + phantomKeys.Count;
        }
    }

    public static bool IsNew(ItemDetails itemDetails) {
        Inventory inventory = InventoryFactory.Instance.Get();
        ItemGroup itemGroup = inventory.GetByItemDetails(itemDetails);
        // Any held quantity above zero means the item is not new; otherwise the result is whatever
        // Player.IsKnownItem returns.
        if (itemGroup.number > 0)
            return false;

        return Player.Instance.IsKnownItem(itemDetails);
    }

    public static bool IsNew(Baton baton) {
        // Batons are always reported as new.
        return true;
    }

    public static bool IsNew(PhantomKey phantomKey) {
        Inventory inventory = InventoryFactory.Instance.Get();
        // Returns whether the key's details exist in the inventory gallery.
        return inventory.GalleryExists(phantomKey.Details);
    }
}

public class CharacterLevelUpInfo {
    public int level;
    public int oldExp;
    public int exp;
    public int nextLevelExp;
    public int hp;
    public int atk;
    public int rec;
    public float critical;

    public override string ToString() {
        // P0 prints critical as a whole percentage, so 0.25 becomes 25 % with culture-dependent
        // spacing; oldExp is not printed.
        return string.Format("level:{0} exp:{1} nextLevelExp:{2} hp:{3} atk:{4} rec:{5}, critical:{6:P0}", level, exp, nextLevelExp, hp, atk, rec, critical);
    }
}

public class UserLevelUpInfo {
    public int level;
    public int exp;
    public int nextLevelExp;
    public int stamina;
    public int reputation;

    public override string ToString() {
        return string.Format("level:{0} exp:{1} nextLevelExp{2} stamina:{3} reputation:{4}", level, exp, nextLevelExp, stamina, reputation);
    }
}
