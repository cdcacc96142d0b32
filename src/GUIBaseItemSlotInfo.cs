/*
 * Fills a full item slot with name, description and required versus owned counts.
 * SetValueOnItemSlot stores the item first; SetItemInfo then truncates the texts and looks up the
 * inventory group with matching details, whose number QuantityComparation compares with the
 * required number to color the label and set isItemEnough.
 */
using UnityEngine;

public class GUIBaseItemSlotInfo : MonoBehaviour 
{
    public UISprite slotSprite;
    public UI2DSprite profileImage2dSprite;
    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public UILabel requiredLabel;
    public UILabel amountLabel;

    /// <summary>
    /// Character limits passed to GUILimitText.Get for the name and description; as public fields
    /// they can be overridden in the Inspector.
    /// </summary>
    public int nameTextLength        = 15;
    public int descriptionTextLength = 68;
    private ItemGroup item;
    protected bool isItemEnough;

    protected void SetValueOnItemSlot(ItemGroup _item, Sprite _image)
    {
        item = _item;
        profileImage2dSprite.sprite2D = _image;
        SetItemInfo(_item);
    }

    protected virtual void SetItemInfo(ItemGroup _item)
    {
        nameLabel.text = GUILimitText.Get(_item.itemDetails.name, nameTextLength, 2).ToUpper();
        descriptionLabel.text = GUILimitText.Get(_item.itemDetails.description, descriptionTextLength, 2).ToUpper();

        ItemGroup ownerItem = InventoryFactory.Instance.Get().GetByItemDetails(_item.itemDetails);
        QuantityComparation(ownerItem.number);
    }

    /// <summary>
    /// Needs item set first, since it reads item.number. Equal counts are enough: owning 5 of a
    /// required 5 gives the option color and true.
    /// </summary>
    protected virtual void QuantityComparation(int _amount)
    {
        GUISpriteNameResident g = GUISpriteNameResident.Instance;
        if (_amount >= item.number)
        {
            requiredLabel.color = g.Color_Edit_Count_Option;
            isItemEnough = true;
        }
        else
        {
            requiredLabel.color = g.Color_Less; 
            isItemEnough = false;
        }
        requiredLabel.text  = "REQUIRED : " + item.number.ToString("#,0");
        amountLabel.text    = "AMOUNT : " + _amount.ToString("#,0"); 
    }

    public ItemGroup Item
    {
        get { return item; }
    }

    public Sprite Image
    {
        get { return profileImage2dSprite.sprite2D; }
    }

    public virtual bool IsItemEnough
    {
        get { return isItemEnough; }
    }
}
