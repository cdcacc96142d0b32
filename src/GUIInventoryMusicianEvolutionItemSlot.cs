/*
 * Adds SetValueOnRequiredItemSlot, which passes the item group and its sprite straight to the
 * inherited SetValueOnItemSlot and does nothing else.
 */
using UnityEngine;
using UnityEngine.UI;


public class GUIInventoryMusicianEvolutionItemSlot : GUIBaseItemSlotInfo
{
    //===============================================================================
    //Functional: >------------------------------------------------------------------
    //===============================================================================
    public void SetValueOnRequiredItemSlot(ItemGroup _item, Sprite _image)
    {
        SetValueOnItemSlot(_item, _image);
    }
}
