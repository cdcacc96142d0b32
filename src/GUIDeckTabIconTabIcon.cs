/*
 * A tab button for one deck number. Its layer sets the drawing depths, and Select raises it to
 * layer 1 with inverted colors. Clicks go out through onClicked only when clicks are allowed and
 * the tab is not locked.
 */
using System;
using UnityEngine;

public class GUIDeckTabIconTabIcon : MonoBehaviour
{
	public UISprite backgroundSprite;
	public UISprite lightSprite;

	public UILabel nameLabel;
	private int deck;
	private int currentLayer;
	private bool isAllowClick;
	private bool isLocked;
	private bool isOnSelecting;
	public Action<GUIDeckTabIconTabIcon> onClicked;

	
	
	public void InitSet(int _deck)
	{
		this.nameLabel.text = _deck.ToString("#,0");
		this.deck = _deck;
	}
	
	/// <summary>
	/// Depth is 12 - (layer - 1) * 2: layer 1 gives the light 12 and the background 11, and layer 3
	/// gives 8 and 7. Higher layers therefore draw beneath lower ones.
	/// </summary>
	public void SetLayer(int _layer)
	{
		int maxDepth = 12;
		int depthPerLayer = 2;
		int depth = maxDepth - (_layer - 1) * depthPerLayer;
		this.lightSprite.depth = depth;
		this.backgroundSprite.depth = depth - 1;
		this.currentLayer = _layer;
	}
	
	private void OnClick()
	{
		if (this.isLocked)
		{
			return;
		}
		
		if (this.isAllowClick && this.onClicked != null)
		{
			this.onClicked(this);
		}
	}
	
	public void AllowClick(bool _isAllow)
	{
		this.isAllowClick = _isAllow;
	}
	
	public void Select()
	{
		this.SetLayer(1);
		this.ChangeColor(true);
		this.isOnSelecting = true;
	}
	
	/// <summary>
	/// The layer is left unchanged; the owning panel reassigns layers afterwards.
	/// </summary>
	public void CancelSelected()
	{
		this.isOnSelecting = false;
		this.ChangeColor(false);
	}
	
	public void Lock()
	{
		if (!this.isLocked)
		{
			this.isLocked = true;
		}
	}
	
	public void UnLock()
	{
		if (this.isLocked)
		{
			this.isLocked = false;
		}
	}
	
	private void ChangeColor(bool _isSelect)
	{
		if (_isSelect)
		{
			this.lightSprite.color = Color.white;
			this.nameLabel.color = Color.black;
		}
		else
		{
			this.lightSprite.color = Color.black;
			this.nameLabel.color = Color.white;
		}
	}
	
	public int Deck
	{
		get
		{
			return this.deck;
		}
	}
	
	public int CurrentLayer
	{
		get
		{
			return this.currentLayer;
		}
	}
	
	public bool IsOnSelecting
	{
		get
		{
			return this.isOnSelecting;
		}
	}
}
