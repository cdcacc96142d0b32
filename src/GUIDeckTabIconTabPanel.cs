/*
 * Builds one tab icon per player deck, sorted in ascending order, inside a grid, and selects the
 * deck that the scene loader reports. The selected icon keeps layer 1 while the others are layered
 * in order, and the grid is shifted to account for unused tab slots. FadeIn and FadeOut slide the
 * whole column between two set positions and then raise callbacks. Clicking a different tab raises
 * onClicked with its deck number, moves the selection and recomputes the layers. Clicks are
 * disabled while a click is being handled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIDeckTabIconTabPanel : MonoBehaviour
{
	public const int MAX_LAYER_DEPTH = 12;
	public const int DEPTH_PER_LAYER = 2;
	public const int MAX_TAB = 6;
	public TweenPosition mainMover;
	public GUIMoveValue mainMoveVal;

	public UIGrid mGrid;

	public UIAnchor leftAnchor;
	public GameObject iconPrefab;
	private GUIDeckTabIconTabIcon[] tabIcons;
	private int countItem;
	private int deckSelecting;
	private List<int> decks;
	public Action onStartFinished;
	public Action onCloseFinished;
	public Action<int> onClicked;
	/// <summary>
	/// Vertical offset per unused tab slot: 4 decks leave 2 empty slots, giving y = -45.
	/// </summary>
	public float average = -22.5f;

	public void InitSet()
	{
		this.SetValueOnStart();
	}
	
	public void FadeIn()
	{
		this.mainMover.gameObject.SetActive(true);
		this.mGrid.Reposition();
		this.PlayOnTween(true);
	}
	
	public void FadeOut()
	{
		this.PlayOnTween(false);
	}
	
	/// <summary>
	/// Unity's overloaded equality makes this true for a destroyed component. The count check skips
	/// the loop before InitSet, when tabIcons has not yet been created.
	/// </summary>
	public void AllowClick(bool _isAllow)
	{
		if(this == null)
		{
			return;
		}
		
		if(this.countItem > 0)
		{
			for (int i = 0; i < this.tabIcons.Length; i++)
			{
				GUIDeckTabIconTabIcon item = this.tabIcons[i];
				item.AllowClick(_isAllow);
			}
		}
	}
	
	private void SetValueOnStart()
	{
		this.leftAnchor.uiCamera = UICamera.mainCamera;
		this.mainMover.gameObject.SetActive(false);
		this.mainMover.transform.localPosition = this.mainMoveVal.start;
		// If no deck matches this value, no tab is selected.
		this.deckSelecting = DynamicSingleton<SceneLoader>.Instance.SelectedDeck;
		this.decks = this.GetInitSort(Player.Instance.Decks);
		this.countItem = this.decks.Count;
		
		this.tabIcons = new GUIDeckTabIconTabIcon[this.decks.Count];
		for (int i = 0; i < this.tabIcons.Length; i++)
		{
			this.tabIcons[i] = FunctionBeta.CreatePrefab<GUIDeckTabIconTabIcon>(this.iconPrefab, this.mGrid.transform);
			// Names are numbered from 1, in sorted deck order.
			this.tabIcons[i].name = i + 1 + "_Tab Icon";
			this.tabIcons[i].InitSet(this.decks[i]);
			this.tabIcons[i].onClicked = new Action<GUIDeckTabIconTabIcon>(this.OnTabIconClick);
		}
		
		this.VerifyTabSelected(this.deckSelecting);
		this.SetTabIconLayers();
		this.PreferedGridPosition();
	}

	/// <summary>
	/// The HashSet holds no duplicates, and the result is ascending: {3, 1, 2} becomes [1, 2, 3].
	/// </summary>
	private List<int> GetInitSort(HashSet<int> _decks)
	{
		List<int> list = new List<int>(_decks);

		list.Sort(delegate(int x, int y)
		{
			if (x == y)
			{
				return 0;
			}
			
			return x.CompareTo(y);
		});
		return list;
	}
	
	private void VerifyTabSelected(int _deck)
	{
		if(this.countItem > 0)
		{
			foreach(GUIDeckTabIconTabIcon tabIcon in tabIcons)
			{
				if(tabIcon.Deck == _deck)
				{
					tabIcon.Select();
				}
				else
				{
					tabIcon.CancelSelected();
				}
			}
		}
	}
	
	/// <summary>
	/// The selected icon already holds layer 1 from Select. With 4 tabs and index 1 selected,
	/// indices 0, 2 and 3 get layers 2, 3 and 4, which are light depths 10, 8 and 6.
	/// </summary>
	private void SetTabIconLayers()
	{
		int layer = 2;
		for (int i = 0; i < this.tabIcons.Length; i++)
		{
			if (!this.tabIcons[i].IsOnSelecting)
			{
				this.tabIcons[i].SetLayer(layer);
				layer++;
			}
		}
	}
	
	private void PreferedGridPosition()
	{
		// With more than MAX_TAB decks this count goes negative, which moves the grid the opposite
		// way.
		int emptyTabs = MAX_TAB - this.decks.Count;
		float y = (float)emptyTabs * this.average;
		this.mGrid.transform.localPosition = new Vector3(0f, y, 0f);
	}
	
	private void PlayOnTween(bool _isFadeIn)
	{
		if(_isFadeIn)
		{
			this.PlayMainMoveOnTween(true, new Action(this.OnStartFinished));
		}
		else
		{
			this.PlayMainMoveOnTween(false, new Action(this.OnCloseFinished));
		}
	}
	
	/// <summary>
	/// Fading in runs from start to end with the In timing, and fading out runs from end to start
	/// with the Out timing. Both restart from fixed endpoints rather than the current position.
	/// </summary>
	private void PlayMainMoveOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (this.mainMover.onFinished.Count > 0)
		{
			this.mainMover.onFinished.Clear();
		}
		
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		if(_isFadeIn)
		{
			this.mainMover.enabled = true;
			this.mainMover.duration = this.mainMoveVal.durationIn;
			this.mainMover.delay = this.mainMoveVal.delayIn;
			this.mainMover.animationCurve = this.mainMoveVal.curveIn;
			this.mainMover.from = this.mainMoveVal.start;
			this.mainMover.to = this.mainMoveVal.end;
			this.mainMover.ResetToBeginning();
		}
		else
		{
			this.mainMover.enabled = true;
			this.mainMover.duration = this.mainMoveVal.durationOut;
			this.mainMover.delay = this.mainMoveVal.delayOut;
			this.mainMover.animationCurve = this.mainMoveVal.curveOut;
			this.mainMover.from = this.mainMoveVal.end;
			this.mainMover.to = this.mainMoveVal.start;
			this.mainMover.ResetToBeginning();
		}
		
		this.mainMover.AddOnFinished(callback);
	}
	
	private void OnStartFinished()
	{
		if (this.onStartFinished != null)
		{
			this.onStartFinished();
		}
	}
	
	private void OnCloseFinished()
	{
		if (this.onCloseFinished != null)
		{
			this.onCloseFinished();
		}
		
		// Deactivated only after onCloseFinished has run.
		this.mainMover.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Clicking the tab already selected only re-enables clicks. For a new deck, onClicked is
	/// raised before the visuals change, then the selection, the stored deck and the layers are
	/// updated.
	/// </summary>
	private void OnTabIconClick(GUIDeckTabIconTabIcon _icon)
	{
		this.AllowClick(false);
		if (_icon.Deck == this.deckSelecting)
		{
			this.AllowClick(true);
		}
		else
		{
			Singleton<GUIMainSound>.Instance.OkPlaySound(true);
			if (this.onClicked != null)
			{
				this.onClicked(_icon.Deck);
			}
			
			this.ResetGoodTabIcon();
			_icon.Select();
			this.deckSelecting = _icon.Deck;
			this.ResetTabIconLayers();
			this.AllowClick(true);
		}
	}
	
	private void ResetGoodTabIcon()
	{
		foreach(GUIDeckTabIconTabIcon tabIcon in this.tabIcons)
		{
			if(tabIcon.IsOnSelecting)
			{
				tabIcon.CancelSelected();
			}
		}
	}
	
	private void ResetTabIconLayers()
	{
		this.SetTabIconLayers();
	}
}
