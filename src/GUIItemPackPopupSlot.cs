/*
 * Fills one reward slot in the item pack popup with an image, an upper-cased name shortened by
 * GUILimitText, and a localized quantity line. The panel calls one of three setters for each slot.
 * Product slots keep their reward and hide the badge texture. The reputation and daily stone slots
 * load fixed images from Resources, clear the reward and show a badge.
 */
using UnityEngine;

public class GUIItemPackPopupSlot : MonoBehaviour
{
    public const string EXTRA_REPUTATION_IMAGE_PATH = "GUI/Reward/REP item";
    public const string RELEASE_BLUE = "GUI/Store/Images/release_Blue";
    public const string RELEASE_GOLD = "GUI/Store/Images/release_Black";

    public UIWidget slotWidget = null;
    public UI2DSprite profileImage2dSprite = null;
    public UILabel nameLabel = null;
    public UILabel quantityLabel = null;
    public UITexture releaseTexture;

    /// <summary>
    /// Null for reputation and daily stone slots, so Item returns null for them.
    /// </summary>
    private IReward mItem = null;
    public int maxNameTextLength = 18;

    public void SetValueOnProductPackSlot(IReward _item, Sprite _image)
    {
        this.mItem = _item;
        this.profileImage2dSprite.sprite2D = _image;
        this.nameLabel.text = GUILimitText.Get(_item.name, maxNameTextLength, 3).ToUpper();

        // Each listed type picks a localized template and replaces {unit} with the count in "#,0"
        // format, which adds group separators: 12500 becomes 12,500 in an English culture. Both
        // stamina types reuse the piece template. Any other type hides the quantity line.
        switch (_item.GiftBoxType)
        {
            case GiftBoxType.ITEM:
                this.quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", _item.number.ToString("#,0"));
                this.quantityLabel.gameObject.SetActive(true);
                break;
            case GiftBoxType.COINS:
                this.quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_oz).Replace("{unit}", _item.number.ToString("#,0"));
                this.quantityLabel.gameObject.SetActive(true);
                break;
            case GiftBoxType.CHIPS:
                this.quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_chip).Replace("{unit}", _item.number.ToString("#,0"));
                this.quantityLabel.gameObject.SetActive(true);
                break;
            case GiftBoxType.DIAMONDS:
                this.quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_ms).Replace("{unit}", _item.number.ToString("#,0"));
                this.quantityLabel.gameObject.SetActive(true);
                break;
            case GiftBoxType.STAMINA:
            case GiftBoxType.LEADERBOARD_STAMINA:
                this.quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", _item.number.ToString("#,0"));
                this.quantityLabel.gameObject.SetActive(true);
                break;
            default:
                this.quantityLabel.gameObject.SetActive(false);
                break;
        }
        // Product slots never show the badge; only the two special setters turn it on.
        this.releaseTexture.gameObject.SetActive(false);
    }
    public void SetValueOnExtraReputationSlot(int _quantity)
    {
        this.mItem = null;
        this.profileImage2dSprite.sprite2D = Resources.Load<Sprite>(EXTRA_REPUTATION_IMAGE_PATH);
        string _title = Localization.Get("reputation");
        this.nameLabel.text = GUILimitText.Get(_title, maxNameTextLength, 3).ToUpper();
        this.quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_none).Replace("{unit}", _quantity.ToString("#,0"));
        // The special slots also overwrite the badge's texture, so a reused slot shows the badge
        // for whichever setter ran last.
        this.releaseTexture.mainTexture = Resources.Load(RELEASE_GOLD) as Texture2D;
        this.releaseTexture.gameObject.SetActive(true);
    }
    public void SetValueOnDailyMelodianStoneSlot(int _quantity)
    {
        this.mItem = null;
        this.profileImage2dSprite.sprite2D = Resources.Load<Sprite>(Keys.DiamondTextureResource);
        string _title = Localization.Get("daily_ms_name");
        this.nameLabel.text = GUILimitText.Get(_title, maxNameTextLength, 3).ToUpper();
        this.quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_ms_daily).Replace("{unit}", _quantity.ToString("#,0"));
        this.releaseTexture.mainTexture = Resources.Load(RELEASE_BLUE) as Texture2D;
        this.releaseTexture.gameObject.SetActive(true);
    }

    public IReward Item
    {
        get { return mItem; }
    }
    public Sprite Image
    {
        get { return profileImage2dSprite.sprite2D; }
    }
}
