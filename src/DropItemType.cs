/*
 * Lists drop item kinds, with None at 0 ahead of key cards, the baton boxes and ItemBag.
 */
using UnityEngine;

public enum DropItemType
{
	None,
	PhantomKeyCard,
	EpicBatonBox,
	GoldenBatonBox,
	SilverBatonBox,
	CopperBatonBox,
    ItemBag
}
