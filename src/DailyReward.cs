/*
 * Holds one daily reward whose kind is tracked by the single type field. Each public setter stores
 * its value and then overwrites that field, so the last setter called decides what Type reports.
 * Earlier values stay stored: setting coins to 50 and then diamonds to 3 leaves coins at 50 while
 * Type reads DIAMOND. Until any setter runs, Type reads STAMINA, the enum's first member and
 * default value.
 */
using System;

public class DailyReward
{
    public enum RewardType
    {
        STAMINA,
        LEADERBOARD_STAMINA,
        CHIP,
        ITEM,
        DIAMOND,
        PHANTOM_KEY,
        COIN,
        BATON,
        CHARACTER
    }

    private int _coins;
    private RewardType type;
    private int _diamonds;
    private int _chips;
    private bool _stamina;
    private bool _leaderBoardStamina;
    private ItemGroup _item;
    private PhantomKey _phantomKey;
    private GiftBox _giftBox;
    private Baton _baton;
    private Character _character;
    public Character character
    {
        get
        {
            return _character;
        }
        set
        {
            _character = value;
            type = DailyReward.RewardType.CHARACTER;
        }
    }

    public Baton baton
    {
        get
        {
            return _baton;
        }
        set
        {
            _baton = value;
            type = DailyReward.RewardType.BATON;
        }
    }
    /// <summary>
    /// The type comes from the box's own GiftBoxType, not from a stored reward field. A BATON_BOX
    /// box therefore reports BATON while the baton property stays unset.
    /// </summary>
    public GiftBox giftBox
    {
        get
        {
            return _giftBox;
        }
        set
        {
            _giftBox = value;
            // A null box is still stored, but the previous type stays in place.
            if (value != null)
                switch (value.Type)
                {
                    case GiftBoxType.STAMINA:
                        type = RewardType.STAMINA;
                        break;
                    case GiftBoxType.LEADERBOARD_STAMINA:
                        type = RewardType.LEADERBOARD_STAMINA;
                        break;
                    case GiftBoxType.CHARACTER:
                        type = RewardType.CHARACTER;
                        break;
                    case GiftBoxType.BATON_BOX:
                        type = RewardType.BATON;
                        break;
                    case GiftBoxType.PHANTOM_KEY:
                        type = RewardType.PHANTOM_KEY;
                        break;
                    case GiftBoxType.ITEM:
                        type = RewardType.ITEM;
                        break;
                    default:
                        // The box is already stored when this throws, and type keeps its earlier
                        // value.
                        throw new ArgumentOutOfRangeException();
                }
        }
    }
    
    public int coins
    {
        get
        {
            return _coins;
        }
        set
        {
            _coins = value;
            // The value is stored as given, including zero or a negative number, and still marks
            // the reward as COIN.
            type = RewardType.COIN;
        }
    }
    public int diamonds
    {
        get
        {
            return _diamonds;
        }
        set
        {
            _diamonds = value;
            type = RewardType.DIAMOND;
        }
    }
    public int chips
    {
        get
        {
            return _chips;
        }
        set
        {
            _chips = value;
            type = RewardType.CHIP;
        }
    }
    public ItemGroup item
    {
        get
        {
            return _item;
        }
        set
        {
            _item = value;
            type = RewardType.ITEM;
        }
    }

    public PhantomKey phantomKey
    {
        get
        {
            return _phantomKey;
        }
        set
        {
            _phantomKey = value;
            type = RewardType.PHANTOM_KEY;
        }
    }

    /// <summary>
    /// Read-only; the only way to change it is through one of the value setters above.
    /// </summary>
    public RewardType Type
    {
        get
        {
            return type;
        }
    }
}
