/*
 * Shows a promotion pack's rewards and price, then asks the player to confirm or cancel.
 * FadeIn(PromotionPack) fills in the text and passes the rewards, extra reputation and daily
 * stones on to the base FadeIn. The SetOkButton override puts a confirm button and a cancel button
 * in place of the single OK. Each button greys while pressed and ignores input while the list is
 * being dragged. Releasing it disables clicks, plays a tween, reports the choice through onSelect
 * and fades out.
 */
#region

using System;
using UnityEngine;

#endregion

public class GUIPromotionPackPopupPanel : GUIItemPackPopupPanel
{
	public UILabel bottomDescLabel;
	public GUIOnMouse2dArea btnConfirm;
	public GUIOnMouse2dArea btnCancel;

	/// <summary>
	/// Receives true for confirm and false for cancel, and runs before FadeOut.
	/// </summary>
	public Action<bool> onSelect;

	public void FadeIn(PromotionPack _pack)
	{
		descriptionLabel.text = _pack.Description;
		bottomDescLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.purchase_conf_promo_desc).Replace("{price}", _pack.Price);

		Debug.Log("promotion extra reputation : " + _pack.ExtraReputation + " have ms " + _pack.HaveDailyMelodianStones + " amt: " + _pack.DailyMelodianStones);

		// When the pack has no daily stones, 0 is passed so that none are shown.
		int dailyMs = _pack.HaveDailyMelodianStones ? _pack.DailyMelodianStones : 0;

		FadeIn(_pack.ItemPack.rewards, _pack.Description, _pack.ExtraReputation, dailyMs);
	}

	public override void AllowClick(bool _isAllow)
	{
		if (this == null) {return;}

		btnConfirm.AllowClick(_isAllow);
		btnCancel.AllowClick(_isAllow);
	}

	protected override void SetOkButton()
	{
		SetConfirmButton();
		SetCancelButton();
	}

	private void SetConfirmButton()
	{
		UIWidget btnOkWidget = btnConfirm.GetComponent<UIWidget>();
		
		// Every handler returns early while isDragingScroll is set, so dragging the reward list
		// cannot press or trigger the button.
		btnConfirm.onMouseDownInArea = () =>
		{
			if (isDragingScroll) {return;}
			
			btnOkWidget.color = Color.gray;
		};
		btnConfirm.onMouseDownOutSideArea = () =>
		{
			if (isDragingScroll) {return;}
			
			btnOkWidget.color = Color.white;
		};
		btnConfirm.onMouseUp = () =>
		{
			if (isDragingScroll) {return;}
			
			btnOkWidget.color = Color.white;
		};
		btnConfirm.onMouseUpInArea = () =>
		{
			if (isDragingScroll) {return;}

			OnConfirmButtonClick();
		};

		btnConfirm.gameObject.SetActive(true);
	}

	private void SetCancelButton()
	{
		UIWidget btnOkWidget = btnCancel.GetComponent<UIWidget>();
		
		btnCancel.onMouseDownInArea = () =>
		{
			if (isDragingScroll) {return;}
			
			btnOkWidget.color = Color.gray;
		};
		btnCancel.onMouseDownOutSideArea = () =>
		{
			if (isDragingScroll) {return;}
			
			btnOkWidget.color = Color.white;
		};
		btnCancel.onMouseUp = () =>
		{
			if (isDragingScroll) {return;}
			
			btnOkWidget.color = Color.white;
		};
		btnCancel.onMouseUpInArea = () =>
		{
			if (isDragingScroll) {return;}
			
			OnCancelButtonClick();
		};

		btnCancel.gameObject.SetActive(true);
	}

	private void OnConfirmButtonClick()
	{
		AllowClick(false);
		
		mySound.OkPlaySound(true);

		PlayOKButtonScaleOnTween(btnConfirm, () =>
		{
			if (onSelect != null) {onSelect(true);}

			FadeOut();
		});
	}

	private void OnCancelButtonClick()
	{
		AllowClick(false);
		
		mySound.OkPlaySound(true);

		PlayOKButtonScaleOnTween(btnCancel, () =>
		{
			if (onSelect != null) {onSelect(false);}

			FadeOut();
		});
	}
}
