/*
 * Shows one inventory item group in a small slot: the setter keeps the group, sets its sprite and
 * prints its count with grouped digits, and the properties read both back.
 */
using UnityEngine;

public class GUIBaseItemMiniSlotInfo : MonoBehaviour 
{
    public UI2DSprite item2dSprite;
    public UILabel quantityLabel;
    private ItemGroup item;

    protected virtual void SetValueOnItemMiniSlot(ItemGroup _item, Sprite _image)
    {
        item = _item;
        item2dSprite.sprite2D = _image;
        quantityLabel.text    = _item.number.ToString("#,0");
    }

    public ItemGroup Item
    {
        get { return item; }
    }

    public Sprite Image
    {
        get { return item2dSprite.sprite2D; }
    }
}
