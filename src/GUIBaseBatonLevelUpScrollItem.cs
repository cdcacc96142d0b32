/*
 * Holds one baton level-up scroll for a mini slot: the protected setter stores the scroll, shows
 * its image and prints its number with grouped digits, for example 1234 as "1,234".
 */
using UnityEngine;

public class GUIBaseBatonLevelupScrollItem : MonoBehaviour 
{
    public UI2DSprite item2dSprite;
    public UILabel quantityLabel;
    private BatonLevelUpScroll scroll;

    protected virtual void SetValueOnBatonLevelupScrollMiniSlot(BatonLevelUpScroll _item, Sprite _image)
    {
        scroll = _item;
        item2dSprite.sprite2D = _image;
        quantityLabel.text    = _item.number.ToString("#,0");
    }

    public BatonLevelUpScroll Scroll
    {
        get { return scroll; }
    }

    public Sprite Image
    {
        get { return item2dSprite.sprite2D; }
    }
}
