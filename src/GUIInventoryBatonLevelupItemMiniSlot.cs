/*
 * A level-up scroll mini slot that can be selected, locked and clicked. Clicks reach onClicked
 * only after AllowClick(true). Select and CancelSelected toggle the selected background and do
 * nothing if the slot is already in that state. Locking tints every widget in the slot gray, and
 * unlocking restores white.
 */
using System;
using UnityEngine;

public class GUIInventoryBatonLevelupItemMiniSlot : GUIBaseBatonLevelupScrollItem, GUIIButton
{
	public UISprite	selectedBgSprite;
	public  Action<GUIInventoryBatonLevelupItemMiniSlot>	onClicked;

	private bool isAllowClick;
	private bool isOnSelecting;
	private bool isLocked;

	public void SetValueOnLevelupItemMiniSlot(BatonLevelUpScroll _item, Sprite _image)
	{
		selectedBgSprite.gameObject.SetActive(false);

		SetValueOnBatonLevelupScrollMiniSlot(_item, _image);
	}
	
	/// <summary>
	/// NGUI sends OnClick when the object is clicked.
	/// </summary>
	private void OnClick()
	{
		if(isAllowClick && onClicked != null)
		{
			onClicked(this);
		}
	}

	public void AllowClick(bool _isAllow)
	{
		isAllowClick = _isAllow;
	}

	public void Select()
	{
		if(!isOnSelecting)
		{
			isOnSelecting = true;
			selectedBgSprite.gameObject.SetActive(true);
		}
	}
	
	public void CancelSelected()
	{
		if(isOnSelecting)
		{
			selectedBgSprite.gameObject.SetActive(false);
			isOnSelecting = false;
		}
	}

	/// <summary>
	/// Null returns false. A quantity of zero or less locks the slot and returns true; for example,
	/// 0 locks it, while 3 returns false.
	/// </summary>
	public bool VerifyQuantityEmpty(ItemGroup _item)
	{
		if(null != _item)
		{
			if(_item.number <= 0)
			{
				Lock ();
				return true;
			}
		}
		else
		{
			return false;
		}

		return false;
	}

	public void Lock()
	{
		isLocked = true;
		DropItem(true);
	}
	
	public void UnLocked()
	{
		isLocked = false;
		DropItem(false);
	}

	public bool IsLocked
	{
		get { return isLocked; }
	}

  private void DropItem(bool _isDrop)
  {
		Color color = _isDrop ? Color.gray : Color.white;
		DropRecursive (transform, color);
  }
	
	/// <summary>
	/// Walks all children so every nested widget takes the color.
	/// </summary>
	private void DropRecursive(Transform _parent, Color _color)
	{
		UIWidget widget = _parent.gameObject.GetComponent<UIWidget>();
		if (widget != null)
			widget.color = _color;
		
		for (int i = 0; i < _parent.childCount; i++) 
		{
			DropRecursive(_parent.GetChild(i), _color);
		}
	}
	

	public bool IsOnSelecting
	{
		get { return isOnSelecting; }
	}
	
	public bool IsQuantityEmpty
	{
		get { return Scroll.number <= 0; }
	}
}
