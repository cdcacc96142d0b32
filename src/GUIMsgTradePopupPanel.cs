using System;
using UnityEngine;

/// <summary>
/// Popup that shows one traded item (a gift box to accept, a random shop item to buy, a lucky slot
/// win) with its choice buttons. A tap on the backdrop declines: onSelected gets false and the
/// popup closes itself.
/// </summary>
public class GUIMsgTradePopupPanel : MonoBehaviour
{
    public TweenScale mainScaler;
    public GUIScaleValue scaleVal = new GUIScaleValue();

    public UILabel headLabel;
    public UILabel descriptionLabel;
    public UI2DSprite itemImage2dSprite;

    /// <summary>
    /// The prefab's buttons, used from the first; those a popup does not need are hidden.
    /// </summary>
    public GUIMsgTradePopupButton[] buttons;

    public GUIMsgTradePopupMusicianNoteSlot musicianNoteSlot;
    public GUIMsgTradePopupBatonNoteSlot batonNoteSlot;
    public GUIMsgTradePopupPhantomkeyNoteSlot phantomkeyNoteSlot;

    public Action<bool, GUIDialogButtonType> onSelected;
    public Action onCloseFinished;

    private bool isAllowClick;
    private bool isFadeOut;

    public void FadeIn(GiftBox _giftBox, Sprite _image)
    {
        SetValueOnItem(_giftBox.Title, _giftBox.Name, _image);

        PhantomKeyGiftBox phantomKeyBox = _giftBox as PhantomKeyGiftBox;
        if (phantomKeyBox != null)
        {
            phantomkeyNoteSlot.gameObject.SetActive(true);
            phantomkeyNoteSlot.SetValueOnPhantomkeySlot(phantomKeyBox.Item, _image);
        }

        SetValueOnStart(GUIDialogButtonType.Accept, GUIDialogButtonType.Cancel);
    }

    public void FadeIn(RandomShopItem _item, Sprite _image)
    {
        SetValueOnItem(_item.Name, _item.Price.ToString("#,0"), _image);
        SetValueOnStart(GUIDialogButtonType.Buy, GUIDialogButtonType.Cancel);
    }

    /// <summary>
    /// A lucky slot win: cards are shown in their note slot, amounts as text.
    /// </summary>
    public void FadeIn(SpinResult _result, Sprite _image)
    {
        SetValueOnItem(Localization.Get(_result.Type.ToString()), string.Empty, _image);

        switch (_result.Type)
        {
            case SpinResult.ItemType.COIN:
                descriptionLabel.text = _result.coins.ToString("#,0");
                break;
            case SpinResult.ItemType.DIAMOND:
                descriptionLabel.text = _result.diamonds.ToString("#,0");
                break;
            case SpinResult.ItemType.CHIP:
                descriptionLabel.text = _result.chips.ToString("#,0");
                break;
            case SpinResult.ItemType.ITEM:
                descriptionLabel.text = _result.item.itemDetails.name;
                break;
            case SpinResult.ItemType.GiftBox:
                descriptionLabel.text = _result.giftBox.Name;
                break;
            case SpinResult.ItemType.CHARACTER:
                musicianNoteSlot.gameObject.SetActive(true);
                musicianNoteSlot.SetValueOnMusicianSlot(_result.character, _image);
                break;
            case SpinResult.ItemType.BATON:
                batonNoteSlot.gameObject.SetActive(true);
                batonNoteSlot.SetValueOnBatonSlot(_result.baton, _image);
                break;
            case SpinResult.ItemType.PHANTOM_KEY:
                phantomkeyNoteSlot.gameObject.SetActive(true);
                phantomkeyNoteSlot.SetValueOnPhantomkeySlot(_result.phantomKey, _image);
                break;
        }

        SetValueOnStart(GUIDialogButtonType.Ok);
    }

    public void FadeOut()
    {
        // Closes once, even when a caller asks again after the backdrop closed it.
        if (this == null || isFadeOut)
            return;

        isFadeOut = true;
        AllowClick(false);
        PlayScaleOnTween(false, OnCloseFinished);
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;

        foreach (GUIMsgTradePopupButton button in buttons)
        {
            button.AllowClick(_isAllow);
        }
    }

    /// <summary>
    /// Hides the card note slots; a FadeIn shows the one its item needs afterwards.
    /// </summary>
    private void SetValueOnItem(string _head, string _description, Sprite _image)
    {
        musicianNoteSlot.gameObject.SetActive(false);
        batonNoteSlot.gameObject.SetActive(false);
        phantomkeyNoteSlot.gameObject.SetActive(false);

        headLabel.text = _head;
        descriptionLabel.text = _description;
        itemImage2dSprite.sprite2D = _image;
    }

    private void SetValueOnStart(params GUIDialogButtonType[] _types)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            bool isUsed = i < _types.Length;
            buttons[i].gameObject.SetActive(isUsed);

            if (isUsed)
            {
                buttons[i].SetButton(_types[i]);
                buttons[i].onClicked = OnButtonClick;
            }
        }

        gameObject.SetActive(true);
        PlayScaleOnTween(true, delegate { AllowClick(true); });
    }

    private void OnButtonClick(GUIMsgTradePopupButton _button)
    {
        AllowClick(false);

        _button.PlayButtonScaleOnTween(delegate
        {
            if (onSelected != null)
                onSelected(true, _button.ButtonType);
        });
    }

    /// <summary>
    /// The backdrop's collider sits on the panel root.
    /// </summary>
    private void OnClick()
    {
        if (!isAllowClick)
            return;

        if (onSelected != null)
            onSelected(false, GUIDialogButtonType.Cancel);

        FadeOut();
    }

    private void OnCloseFinished()
    {
        if (onCloseFinished != null)
            onCloseFinished();

        Destroy(gameObject);
    }

    private void PlayScaleOnTween(bool _isFadeIn, Action _callback)
    {
        if (mainScaler.onFinished.Count > 0)
            mainScaler.onFinished.Clear();

        EventDelegate.Callback callback = delegate { _callback(); };

        mainScaler.enabled = true;
        mainScaler.duration = _isFadeIn ? scaleVal.durationIn : scaleVal.durationOut;
        mainScaler.delay = _isFadeIn ? scaleVal.delayIn : scaleVal.delayOut;
        mainScaler.animationCurve = _isFadeIn ? scaleVal.curveIn : scaleVal.curveOut;
        mainScaler.from = _isFadeIn ? scaleVal.start : scaleVal.end;
        mainScaler.to = _isFadeIn ? scaleVal.end : scaleVal.start;
        mainScaler.ResetToBeginning();
        mainScaler.AddOnFinished(callback);
    }
}
