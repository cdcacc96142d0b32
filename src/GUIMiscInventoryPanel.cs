using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The misc items of the inventory, one slot per item stack. A stack opens its message box, from
/// which a chosen quantity is sold.
/// </summary>
public class GUIMiscInventoryPanel : MonoBehaviour
{
	/// <summary>
	/// At most six slots slide in. The wait before the fade-in is 6 × 0.0225 = 0.135 seconds.
	/// </summary>
	private const int Fit_Move = 6;

	public TweenScale noitemScaler;
	public GUISlotScrollMoveValue moveVal = new GUISlotScrollMoveValue();
	public GUIScaleValue noitemScaleVal = new GUIScaleValue();
	public UIGrid mGrid;
	private UIScrollView mScrollView;

	public GameObject slotPrefab;

	private GUIMiscInventorySlot[] itemSlots;
	private GUIServiceBackgroundManager myManager;
	private GUIHeadDiscEvent btnHeadDisc;
	private GUIHeadTitleBarMainPanel headTitle;
	private GUIOnBackToMainmap btnMainmap;
	private GUIMainSound mySound;

	private int countItems;
	public System.Action onStartFinished;
	public System.Action onCloseFinished;
	private System.Action onInsideCloseFinished;
	private List<TweenPosition> moveSlots = new List<TweenPosition>();

	/// <summary>
	/// The numeric value 850 is the x offset that slots start from and slide back to.
	/// </summary>
	private enum Direction { Right = 850 }
	private Direction direction;

	public void FadeIn()
	{
		direction = Direction.Right;
		SetValueOnStart();
	}

	public void FadeOut()
	{
		AllowClick(false);

		moveSlots.Clear();
		for(int i=0; i<countItems; i++)
		{
			// Only slots visible in the scroll panel slide out; the others vanish when the panel
			// is destroyed.
			if(itemSlots[i].VerifyVisibility(mScrollView.panel)) moveSlots.Add(itemSlots[i].GetMoved);
		}

		PlayOnTween(false);

		if(headTitle != null) headTitle.FadeOut();

		btnHeadDisc.onClick = null;
	}

	void OnHeadDiscButtonClick()
	{
		// Clearing the handler first keeps a second click from starting another close.
		btnHeadDisc.onClick = null;

		if(myManager.InventoryMainPanel != null)
		{
			GUIInventoryMainmenuPanel mainMenu = myManager.InventoryMainPanel.CreateMainMenu();
			NGUITools.SetLayer(mainMenu.gameObject, this.gameObject.layer);

			onInsideCloseFinished = () => { mainMenu.FadeBack(); };
		}

		direction = Direction.Right;

		FadeOut();
	}

	void OnMainmapButtonClick()
	{
		btnMainmap.onClick = null;

		onInsideCloseFinished = () => { myManager.InventoryMainPanel.OnCloseFinished(true); };

		direction = Direction.Right;

		FadeOut();
	}

	public void AllowClick(bool _isAllow)
	{
		if(this == null) return;

		for(int i=0; i<countItems; i++) itemSlots[i].AllowClick(_isAllow);

		if(btnHeadDisc != null) btnHeadDisc.AllowClick(_isAllow);

		if(btnMainmap != null) btnMainmap.AllowClick(_isAllow);
	}

	private void SetValueOnStart()
	{
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		btnHeadDisc = myManager.HeadDiscButton;
		btnMainmap = myManager.MainmapButton;
		headTitle = myManager.CreateHeadTitlebar();
		mySound = Singleton<GUIMainSound>.Instance;

		// The notice starts at its start scale and grows only in the no-item case.
		noitemScaler.transform.localScale = noitemScaleVal.start;
		moveSlots.Clear();

		// Stacks with a number of zero or less get no slot.
		List<ItemGroup> items = DynamicSingleton<DataManager>.Instance.Inventory.FindAllItemSlots().FindAll(item => item.number > 0);
		countItems = items.Count;

		if(countItems > 0)
		{
			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
			itemSlots = new GUIMiscInventorySlot[countItems];

			// Slots are built when the sprites arrive, so the fade-in waits for the provider's
			// callback.
			SpriteProviderFactory.Instance.GetSpriteProvider(items, delegate(SpriteProvider<ItemGroup> images)
			{
				float posY = mGrid.transform.localPosition.y;
				float directionX = (float)direction;

				for(int i=0; i<itemSlots.Length; i++)
				{
					itemSlots[i] = FunctionBeta.CreatePrefab<GUIMiscInventorySlot>(slotPrefab, mScrollView.transform);
					itemSlots[i].transform.localPosition = new Vector3(directionX, posY, 0f);
					itemSlots[i].name = (i+1)+"_Misc Item Slot";
					itemSlots[i].SetValueOnMiscSlot(items[i], images.GetSprite(items[i]));
					itemSlots[i].onClicked = OnItemSlotClick;

					if(i < Fit_Move) moveSlots.Add(itemSlots[i].GetMoved);

					posY -= mGrid.cellHeight;
				}

				this.transform.gameObject.SetActive(true);
				StartCoroutine( WaitForDataStreaming(Fit_Move*0.0225f) );
			});
		}
		else
		{
			noitemScaler.GetComponent<UILabel>().text = "NO ITEM !";

			this.transform.gameObject.SetActive(true);
			StartCoroutine( WaitForDataStreaming(Fit_Move*0.0225f) );
		}
	}

	IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);

		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Misc, true);

		if(countItems > 0)
		{
			PlayOnTween(true);
		}
		else
		{
			PlayNoitemScaleOnTween(true);
			// With no items, the start finishes without waiting for the notice's scale tween.
			StartCoroutine(OnStartFinished());
		}
	}

	private void PlayOnTween(bool _isFadeIn)
	{
		if(_isFadeIn)
		{
			PlaySlotOnTween(true, direction, () => { StartCoroutine(OnStartFinished()); });
		}
		else
		{
			PlaySlotOnTween(false, direction, OnCloseFinished);

			// With no items, moveSlots is empty, so PlaySlotOnTween has already run
			// OnCloseFinished at once.
			if(countItems == 0) PlayNoitemScaleOnTween(false);
		}
	}

	private void PlaySlotOnTween(bool _isFadeIn, Direction _direction, System.Action _callback)
	{
		float directionX = (float)_direction;
		float start = _isFadeIn ? moveVal.delayIn : moveVal.delayOut;

		foreach(TweenPosition item in moveSlots)
		{
			Vector3 position = item.transform.localPosition;
			item.enabled = true;
			item.duration = _isFadeIn ? moveVal.durationIn : moveVal.durationOut;
			item.delay = start;
			item.animationCurve = _isFadeIn ? moveVal.curveIn : moveVal.curveOut;
			item.from = new Vector3(_isFadeIn ? directionX : 0f, position.y, position.z);
			item.to = new Vector3(_isFadeIn ? 0f : directionX, position.y, position.z);
			item.ResetToBeginning();

			start += moveVal.delaySpace;
		}

		// With nothing to animate the callback runs at once, so an empty panel still closes.
		if(moveSlots.Count > 0)
			moveSlots[moveSlots.Count-1].SetOnFinished(delegate() { _callback(); });
		else
			_callback();
	}

	private void PlayNoitemScaleOnTween(bool _isFadeIn)
	{
		noitemScaler.enabled = true;
		noitemScaler.duration = _isFadeIn ? noitemScaleVal.durationIn : noitemScaleVal.durationOut;
		noitemScaler.delay = _isFadeIn ? noitemScaleVal.delayIn : noitemScaleVal.delayOut;
		noitemScaler.animationCurve = _isFadeIn ? noitemScaleVal.curveIn : noitemScaleVal.curveOut;
		noitemScaler.from = _isFadeIn ? noitemScaleVal.start : noitemScaleVal.end;
		noitemScaler.to = _isFadeIn ? noitemScaleVal.end : noitemScaleVal.start;
		noitemScaler.ResetToBeginning();
	}

	IEnumerator OnStartFinished()
	{
		yield return new WaitForEndOfFrame();

		if(countItems > 0)
		{
			// Slots join the grid only after the slide, so Reposition does not fight the position
			// tweens.
			foreach(GUIMiscInventorySlot item in itemSlots) item.transform.parent = mGrid.transform;

			mGrid.Reposition();
			mScrollView.UpdateScrollbars(true);

			myManager.AddDragScrollView(mScrollView);
		}

		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;

		if(onStartFinished != null) onStartFinished();

		AllowClick(true);
	}

	private void OnCloseFinished()
	{
		// onCloseFinished runs before onInsideCloseFinished, and both run before Destroy.
		if(onCloseFinished != null) onCloseFinished();
		if(onInsideCloseFinished != null) onInsideCloseFinished();

		Destroy(this.gameObject);
	}

	void OnItemSlotClick(GUIMiscInventorySlot _slot)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		GUIMsgMainTextBox textBox = myManager.CreateMessageTextBoxMainPanel();
		textBox.FadeIn(_slot.Item, _slot.Image, null, 0);

		// Sell goes on to the confirmation with the quantity typed on the sell pad.
		textBox.onSelect = delegate(bool conf, GUIDialogButtonType types)
		{
			textBox.FadeOut();

			// A quantity of 0 or any other button only gives the clicks back.
			if(conf && types == GUIDialogButtonType.Sell && textBox.ItemQuantity > 0)
				textBox.onCloseFinished = delegate { OpenSellConfirmTextbox(_slot, textBox.ItemQuantity); };
			else
				textBox.onCloseFinished = delegate { AllowClick(true); };
		};
	}

	void OpenSellConfirmTextbox(GUIMiscInventorySlot _slot, int _quantity)
	{
		GUIMsgMainTextBox textBox = myManager.CreateMessageTextBoxMainPanel();
		NGUITools.SetLayer(textBox.gameObject, gameObject.layer);
		textBox.FadeIn(_slot.Item, _quantity, GUIAlertType.Sell);

		textBox.onSelect = delegate(bool conf, GUIDialogButtonType types)
		{
			textBox.FadeOut();

			// Only OK on the confirmation sends the sale; anything else gives the clicks back.
			if(conf && types == GUIDialogButtonType.Ok)
				textBox.onCloseFinished = delegate { OnSellCallback(_slot, _quantity); };
			else
				textBox.onCloseFinished = delegate { AllowClick(true); };
		};
	}

	/// <summary>
	/// On an error, OK sends the sale again and Cancel only gives the clicks back. After a sale the
	/// slot shows the stack's new count.
	/// </summary>
	void OnSellCallback(GUIMiscInventorySlot _slot, int _quantity)
	{
		myManager.SellItems(_slot.Item, _quantity, delegate(string error, int coin)
		{
			if(error != null)
			{
				PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1);
				msgPop.HeaderLabel = error;
				msgPop.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msgPop.onSelected = delegate(bool ok)
				{
					msgPop.onClosed = delegate
					{
						if(ok) OnSellCallback(_slot, _quantity);
						else AllowClick(true);
					};
				};
			}
			else
			{
				// Rebinding shows the stack's count after the sale. A stack sold down to zero is
				// hidden, and the grid is laid out again.
				_slot.SetValueOnMiscSlot(_slot.Item, _slot.Image);
				_slot.gameObject.SetActive(_slot.Item.number > 0);
				mGrid.Reposition();

				// The head title's inventory weight and the player status bar are refreshed to
				// reflect the sale.
				headTitle.UpdateInventoryWeight();
				myManager.PlayerStatusBar.UpdateValue();
				AllowClick(true);
			}
		}, true);
	}
}
