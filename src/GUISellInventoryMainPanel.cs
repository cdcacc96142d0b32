using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sell bar under the musician, baton and phantom key lists. Its button opens sell mode; the
/// items picked there are stocked, and pressing it again asks to confirm the sale and hands the
/// stocked items to the list panel, which sends them to the server.
/// </summary>
public class GUISellInventoryMainPanel : MonoBehaviour
{
    /// <summary>
    /// The button's states are Quit (sell mode closed) and Execute (open). onClicked reports Quit
    /// when the closed bar is pressed and Cancel when the open bar is pressed with nothing chosen.
    /// </summary>
    public enum ProcessType
    {
        Quit,
        Cancel,
        Execute
    }

    public TweenPosition mainMoved;
    public GUIMoveValue mainMoveVal = new GUIMoveValue();
    public GUIButtonSellInventory sellButton;

    private List<Character> musicianStocked = new List<Character>();
    private List<Baton> batonStocked = new List<Baton>();
    private List<PhantomKey> phantomkeyStocked = new List<PhantomKey>();

    public Action onStartFinished;
    public Action<ProcessType> onClicked;
    public Action onButtonMoveFinished;
    public Action<bool, List<Character>> onMusicianSellConfirm;
    public Action<bool, List<Baton>> onBatonSellConfirm;
    public Action<bool, List<PhantomKey>> onPhantomkeySellConfirm;

    public List<Character> MusicianStocked { get { return musicianStocked; } }

    private int StockedCount
    {
        get { return musicianStocked.Count + batonStocked.Count + phantomkeyStocked.Count; }
    }

    public void FadeIn()
    {
        gameObject.SetActive(true);

        sellButton.InitSet(ProcessType.Quit);
        sellButton.onClicked = OnSellButtonClick;
        sellButton.onMoveFinished = OnButtonMoveFinished;

        PlayMainMoveOnTween(true, OnStartFinished);
    }

    public void FadeOut()
    {
        AllowClick(false);
        PlayMainMoveOnTween(false, OnCloseFinished);
    }

    public void AllowClick(bool _isAllow)
    {
        // The list panel may call this after the bar was destroyed with it.
        if (this == null)
            return;

        sellButton.AllowClick(_isAllow);
    }

    public void AddToSell(Character _character) { musicianStocked.Add(_character); }
    public void AddToSell(Baton _baton) { batonStocked.Add(_baton); }
    public void AddToSell(PhantomKey _phantomkey) { phantomkeyStocked.Add(_phantomkey); }

    public void RemoveToSell(Character _character) { musicianStocked.Remove(_character); }
    public void RemoveToSell(Baton _baton) { batonStocked.Remove(_baton); }
    public void RemoveToSell(PhantomKey _phantomkey) { phantomkeyStocked.Remove(_phantomkey); }

    /// <summary>
    /// Drops every stocked item; sell mode stays as it is.
    /// </summary>
    public void CancelItemsSell()
    {
        musicianStocked.Clear();
        batonStocked.Clear();
        phantomkeyStocked.Clear();
    }

    /// <summary>
    /// Back to the closed state after a sale: the stock is dropped and the button moves back,
    /// raising onButtonMoveFinished.
    /// </summary>
    public void ResetToBeginning()
    {
        CancelItemsSell();
        sellButton.FadeTo(ProcessType.Quit);
    }

    private void OnSellButtonClick(GUIButtonSellInventory _button)
    {
        AllowClick(false);

        if (_button.ProcessType == ProcessType.Quit)
        {
            // The list panel sets onButtonMoveFinished in this call, before the move ends.
            if (onClicked != null)
                onClicked(ProcessType.Quit);

            sellButton.FadeTo(ProcessType.Execute);
        }
        else if (StockedCount == 0)
        {
            if (onClicked != null)
                onClicked(ProcessType.Cancel);

            sellButton.FadeTo(ProcessType.Quit);
        }
        else
        {
            OpenSellConfirm();
        }
    }

    private void OpenSellConfirm()
    {
        LocalizeRuntimeMenu keys = LocalizeRuntimeMenu.Instance;
        string head = keys.sell_musician_conf_head;
        int total = 0;

        musicianStocked.ForEach(delegate(Character c) { total += c.Sell; });
        batonStocked.ForEach(delegate(Baton b) { total += b.Sell; });
        phantomkeyStocked.ForEach(delegate(PhantomKey p) { total += p.Sell; });

        if (batonStocked.Count > 0)
            head = keys.sell_baton_conf_head;
        if (phantomkeyStocked.Count > 0)
            head = keys.sell_phantonkey_conf_head;

        PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1);
        msgPop.HeaderLabel = Localization.Get(head);
        msgPop.DescriptionLabel = Localization.Get(keys.sell_conf_desc).Replace("{unit}", StockedCount.ToString("#,0")).Replace("{price}", total.ToString("#,0"));

        // The answer is acted on once the popup has closed.
        msgPop.onSelected = delegate(bool ok)
        {
            msgPop.onClosed = delegate
            {
                OnSellConfirm(ok);
            };
        };
    }

    /// <summary>
    /// Hands copies of the stock to the list panel. On a refusal the stock is dropped and the
    /// button moves back here; after a sale the list panel calls ResetToBeginning.
    /// </summary>
    private void OnSellConfirm(bool _isConfirm)
    {
        if (musicianStocked.Count > 0 && onMusicianSellConfirm != null)
            onMusicianSellConfirm(_isConfirm, new List<Character>(musicianStocked));

        if (batonStocked.Count > 0 && onBatonSellConfirm != null)
            onBatonSellConfirm(_isConfirm, new List<Baton>(batonStocked));

        if (phantomkeyStocked.Count > 0 && onPhantomkeySellConfirm != null)
            onPhantomkeySellConfirm(_isConfirm, new List<PhantomKey>(phantomkeyStocked));

        if (!_isConfirm)
        {
            CancelItemsSell();
            sellButton.FadeTo(ProcessType.Quit);
        }
    }

    private void OnButtonMoveFinished()
    {
        // The list panel's handler gives the clicks back, the bar's included.
        if (onButtonMoveFinished != null)
            onButtonMoveFinished();
    }

    private void OnStartFinished()
    {
        if (onStartFinished != null)
            onStartFinished();
    }

    private void OnCloseFinished()
    {
        Destroy(gameObject);
    }

    private void PlayMainMoveOnTween(bool _isFadeIn, Action _callback)
    {
        if (mainMoved.onFinished.Count > 0)
            mainMoved.onFinished.Clear();

        EventDelegate.Callback callback = delegate { _callback(); };

        mainMoved.enabled = true;
        mainMoved.duration = _isFadeIn ? mainMoveVal.durationIn : mainMoveVal.durationOut;
        mainMoved.delay = _isFadeIn ? mainMoveVal.delayIn : mainMoveVal.delayOut;
        mainMoved.animationCurve = _isFadeIn ? mainMoveVal.curveIn : mainMoveVal.curveOut;
        mainMoved.from = _isFadeIn ? mainMoveVal.start : mainMoveVal.end;
        mainMoved.to = _isFadeIn ? mainMoveVal.end : mainMoveVal.start;
        mainMoved.ResetToBeginning();
        mainMoved.AddOnFinished(callback);
    }
}
