/*
 * Drives the deck-editing tab inside the deck menu: it fills four musician slots, a phantom key
 * slot and a baton slot from the selected deck, and it routes their clicks to the picker panels
 * and to the Let's button checks. Opening runs SetValueOnStart, then an async sprite load, then a
 * short delay, then the slide-in tween and the head title. Only after that do the buttons get
 * handlers and clicks turn on. Closing disables clicks, slides every part out, runs the stored
 * close callbacks and destroys the object. The isForward and isBackward flags decide whether the
 * shared detail data and the Let's button move together with this panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class GUIDeckTabMainPanel : GUIBaseFadePanel, GUIIReduceReputation
{
    /// <summary>
    /// Tween that slides the whole panel between the off-screen positions and the centre position
    /// in moveVal.
    /// </summary>
    public TweenPosition mainMoved;
    public GUIMultiDirectionMoveValue moveVal;
    /// <summary>
    /// The per-colour helpers below treat indexes 0 to 3 as red, green, blue and purple. Slot
    /// lookup by instrument uses musicianType instead.
    /// </summary>
    public GUIDeckTabMusicianSlot[] musiciansSlot;
    public GUIDeckTabPhantomkeySlot phantomkeySlot;
	public GUIDeckTabBatonPanel batonSlot;
    public GUIDeckTabIconTabPanel tabIconPanel;
    private GUIDetailDeckData detailData;
    private GUIDeckLetsButton btnLets;

	[Obsolete("Use GUIServiceBackgroundManager.Instance.DeckMainPanel.SelectPhantomkeyPanel")]
	public GUIDeckSelectPhantomkeyPanel DeckSelectPhantomKeyPanel
	{
		get { return GUIServiceBackgroundManager.Instance.DeckMainPanel.SelectPhantomkeyPanel; }
		
	}
	
	[Obsolete("Use GUIServiceBackgroundManager.Instance.DeckMainPanel.SelectFeaturingPanel")]
	public GUIDeckSelectFeaturingPanel DeckSelectFeaturingPanel
	{
		get { return GUIServiceBackgroundManager.Instance.DeckMainPanel.SelectFeaturingPanel; }
		
	}
	
	[Obsolete("Use GUIServiceBackgroundManager.Instance.DeckMainPanel.SelectBatonPanel")]
	public GUIDeckSelectBatonPanel DeckSelectBatonPanel
	{
		get { return GUIServiceBackgroundManager.Instance.DeckMainPanel.SelectBatonPanel; }
		
	}

	[Obsolete("Use GUIServiceBackgroundManager.Instance.DeckMainPanel.SelectMusicianPanel")]
	public GUIDeckSelectMusicianPanel DeckSelectMusicianPanel
	{
		get { return GUIServiceBackgroundManager.Instance.DeckMainPanel.SelectMusicianPanel; }
		
	}

    /// <summary>
    /// Runs after a baton panel show or hide tween has finished and clicks are back on.
    /// </summary>
    public System.Action onClickFinishMove;

    /// <summary>
    /// True when the detail data and the Let's button slide in with this panel. When false on
    /// fade-in, the Let's button only folds in.
    /// </summary>
    private bool isForward;
	/// <summary>
	/// True when the detail data and the Let's button slide out with this panel. When false on
	/// fade-out, the Let's button only folds out.
	/// </summary>
	private bool isBackward;
    private DecksSpriteProvider myDeckSpriteProvider;
	private PlayerStatusCalculator mPlayerCal;
    private Inventory invent;
    /// <summary>
    /// Side the panel enters from and leaves to. It is mapped to a moveVal position by
    /// GetPositionDirection.
    /// </summary>
    private GUIDirection mDirection;

    public Vector3 GetMusicianSlot(int index)
    { return musiciansSlot[index].transform.position; }

    public Vector3 GetPhantomkeySlot()
    { return phantomkeySlot.transform.position; }

    public Vector3 GetBatonSlotPos()
    { return batonSlot.slotMover.transform.position; }

    public Vector3 GetLetButtonPos()
    { return btnLets.transform.position; }

    public Vector3 GetTabButtonPos()
    { return tabIconPanel.transform.position; }

    /// <summary>
    /// Turns all five kinds of controls on or off. Unlike AllowClick, it leaves the head disc and
    /// main map buttons alone.
    /// </summary>
    public void SetEnableAllButtons(bool status)
    {
        SetEnableAllMusicianSlots(status);
        SetEnablePhantomKeySlot(status);
        SetEnableBatonSlot(status);
        SetEnableTabSlot(status);
        SetEnableLetButton(status);
    }

    public void SetEnableAllMusicianSlots(bool status)
    {
        foreach (GUIDeckTabMusicianSlot slot in musiciansSlot)
        {
            slot.AllowClick(status);
        }
    }

    public void SetEnableRedMusicianSlot(bool status)
    { musiciansSlot[0].AllowClick(status); }

    public void SetEnableGreenMusicianSlot(bool status)
    { musiciansSlot[1].AllowClick(status); }

    public void SetEnableBlueMusicianSlot(bool status)
    { musiciansSlot[2].AllowClick(status); }

    public void SetEnablePurpleMusicianSlot(bool status)
    { musiciansSlot[3].AllowClick(status); }

    public void SetEnablePhantomKeySlot(bool status)
    {
        phantomkeySlot.AlllowClick(status);
    }

    public void SetEnableBatonSlot(bool status)
    {
        batonSlot.AllowClick(status);
    }

    public void SetEnableTabSlot(bool status)
    { tabIconPanel.AllowClick(status); }

    public void SetEnableLetButton(bool status)
    { btnLets.AllowClick(status); }

    /// <summary>
    /// Entering fresh: the panel comes in from the right with the shared widgets. The FadeBack
    /// overloads come in from the left instead, for returns from a picker panel.
    /// </summary>
    public void FadeIn()
    {
        mDirection = GUIDirection.Right;
		isForward = true;
		SetValueOnStart();
    }

    public void FadeBack()
    {
        mDirection = GUIDirection.Left;
        isForward = false;
		SetValueOnStart();
    }

    public void FadeBack(bool _isForward)
    {
        mDirection = GUIDirection.Left;
        isForward = _isForward;
		SetValueOnStart();
    }

    /// <summary>
    /// Clicks are cut first, so nothing can be pressed while the parts slide out. Destruction
    /// follows in OnCloseFinished.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
    }

	protected override string FadeIn(string _msg)
	{
		PlayOnTween(true);
		return _msg;
	}

    /// <summary>
    /// The handler is removed at once so a second tap cannot start a second close. It is restored
    /// only by a new open.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;
        isBackward = true;

        // Runs from OnCloseFinished, after the slide-out has ended, so the next panel opens only
        // once this one is gone.
        onInsideCloseFinished = () => VerifyBackTypeOfDeck();

        mDirection = GUIDirection.Right;
        FadeOut();
    }

    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;
        isBackward = true;

        // The order differs by menu type. Deck returns to the start before the deck menu is
        // closed, and WorldBoss returns only after.
        onInsideCloseFinished = () =>
        {
			if(myManager.DeckMainPanel.Type == GUIDeckMainPanel.MenuType.Deck)
			{
				myManager.BackToBeginning();
			}
			
			myManager.DeckMainPanel.OnCloseFinished(true);

			if(myManager.DeckMainPanel.Type == GUIDeckMainPanel.MenuType.WorldBoss)
			{
				myManager.BackToBeginning();
			}
        };

        mDirection = GUIDirection.Right;
        FadeOut();
    }

    /// <summary>
    /// Chooses where to go back to. Deck builds the region panel at the event stage (Tomb), the
    /// side story stage (Side_Story) or the stage's chapter. WorldBoss reopens the leaderboard.
    /// Band only closes the deck menu. Game does nothing here.
    /// </summary>
    private void VerifyBackTypeOfDeck()
    {
        if (myManager.DeckMainPanel.Type == GUIDeckMainPanel.MenuType.Deck)
        {
            var mainRegion = myManager.CreateRegionMainPanel();

            if (myManager.DeckMainPanel.Region == Region.Tomb)
            { mainRegion.FadeBack(myManager.DeckMainPanel.Region, myManager.DeckMainPanel.MyEventStage); }
            else
                if (myManager.DeckMainPanel.Region == Region.Side_Story)
            { mainRegion.FadeBack(myManager.DeckMainPanel.Region, myManager.DeckMainPanel.MySideStoryStage); }
            else
            { mainRegion.FadeBack(myManager.DeckMainPanel.Region, myManager.DeckMainPanel.Stage.Chapter); }

            myManager.DeckMainPanel.OnCloseFinished(true);
        }

        if (myManager.DeckMainPanel.Type == GUIDeckMainPanel.MenuType.WorldBoss)
        {
			var backWorldBoss = myManager.CreateLeaderboardMainPanel();
			
			backWorldBoss.FadeBack();

            myManager.DeckMainPanel.OnCloseFinished(false);
        }

		if(myManager.DeckMainPanel.Type == GUIDeckMainPanel.MenuType.Band)
		{
			myManager.DeckMainPanel.OnCloseFinished(true);
		}
    }

    /// <summary>
    /// Unity's overloaded equality makes a destroyed object compare equal to null. This stops calls
    /// that come from callbacks after Destroy. Slots and the tab panel are assumed present; the
    /// three buttons may be missing.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
		if (this == null) {
			return;
		}
        foreach (GUIDeckTabMusicianSlot slot in musiciansSlot)
        {
            slot.AllowClick(_isAllow);
        }

        phantomkeySlot.AlllowClick(_isAllow);
        batonSlot.AllowClick(_isAllow);

        if (btnHeadDisc != null) btnHeadDisc.AllowClick(_isAllow);
        if (btnMainmap != null) btnMainmap.AllowClick(_isAllow);
        if (btnLets != null) btnLets.AllowClick(_isAllow);

        tabIconPanel.AllowClick(_isAllow);
    }

	/// <summary>
	/// Setup order matters. btnLets and detailData must be cached before InitSetValueOnLetsButton
	/// and SetMyDeckOnWidgets use them. The panel is also placed off-screen on the mDirection side
	/// before it slides in.
	/// </summary>
	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();

        // Registers this panel as the source that the head title reads Reputation from.
        myManager.ReduceReputation = this;

        invent = DynamicSingleton<DataManager>.Instance.Inventory;
        mainMoved.transform.localPosition = GetPositionDirection(mDirection);
        btnLets = myManager.DeckMainPanel.LetsButtonDeck;
        detailData = myManager.DeckMainPanel.DetailDeckData;
        tabIconPanel.InitSet();

		InitSetValueOnLetsButton();
		// Slots are filled and handlers wired only once the deck sprites are ready, because
		// SetMyDeckOnWidgets reads them from myDeckSpriteProvider. The deck count passed back is
		// not used.
		InitialLoadDecks ((int deckCount) => {
			mPlayerCal = new PlayerStatusCalculator();
			batonSlot.InitSet();
			SetMyDeckOnWidgets(myManager.DeckMainPanel.Deck);
			
			foreach (GUIDeckTabMusicianSlot slot in musiciansSlot) 
			{
				slot.onClicked = OnMusicianSlotClick;
				slot.onPressed = OpenProfile;
			}
			
			phantomkeySlot.onClicked = OnPhantomkeySlotClick;
			phantomkeySlot.onPressed = OpenProfile;
			
			batonSlot.onClicked = OnBatonSlotClick;
			batonSlot.onPanelClicked = OnBatonPanelClick;
			batonSlot.onPressed = OpenProfile;
			
			tabIconPanel.onClicked = OnTabIconClick;
			
			gameObject.SetActive(true);
			// The 0.135-second wait passes before the slide-in starts.
			StartCoroutine( WaitForDataStreaming(0.135f) );
		});
	}
	
	/// <summary>
	/// Once the wait ends, the string overload of FadeIn starts the in-tween. The text passed to it
	/// is only returned.
	/// </summary>
	protected override IEnumerator WaitForDataStreaming (float _time)
	{
		yield return new WaitForSeconds(_time);
		FadeIn("edit...25/11/58");
	}

	/// <summary>
	/// Asks for one sprite provider that covers every character, phantom key and baton placed in
	/// any deck. Switching tabs can then reuse it without a new load.
	/// </summary>
	private void InitialLoadDecks(Action<int> _callback) {
		var charList = invent.FindAllCharactersInAnyDecks();
		var phantomKeyList = invent.FindAllPhantomKeysInAnyDecks();
		var batonList = invent.FindBatonsInAnyDecks();
		SpriteProviderFactory.Instance.GetSpriteProvider(charList, phantomKeyList, batonList, (DecksSpriteProvider p_dk) =>{
			myDeckSpriteProvider = p_dk;
			_callback(Player.Instance.Decks.Count);
		});
	}

    /// <summary>
    /// First clears all musician slots and sets the keyboard slot's lock from the purple-card
    /// unlock. It then fills the slots that the deck has, and applies the lock again after the
    /// value is set. Afterwards it recalculates powers and refreshes the head title's reputation.
    /// </summary>
    private void SetMyDeckOnWidgets(int _deck)
    {
		var characters = invent.FindCharactersByDeck(_deck);
		var phantomKey = invent.FindPhantomKeyByDeck(_deck);
		var baton = invent.FindBatonByDeck(_deck);

        foreach (GUIDeckTabMusicianSlot slot in musiciansSlot)
        {
            slot.SetValueOnMusicianSlot(null, null);
			if(slot.musicianType == MusicalInstrument.Keyboard)
			{
				if(Player.Instance.IsUnlockPurpleCard)
				{
					slot.UnLocked();
				}else
				{
					slot.Lock();
				}
			}
        }

		// Each entry's key is the instrument that picks the slot, and its value is the card shown
		// there.
		if (characters.Count > 0) {
			foreach (var ins in characters) {
				GUIDeckTabMusicianSlot slot = GetDeckTabMusicianSlot (ins.Key);
				slot.SetValueOnMusicianSlot (ins.Value, myDeckSpriteProvider.GetSprite (ins.Value));

				if(slot.musicianType == MusicalInstrument.Keyboard)
				{
					if(Player.Instance.IsUnlockPurpleCard)
					{
						slot.UnLocked();
					}else
					{
						slot.Lock();
					}
				}
			}
		}

		if (phantomKey != null) {
			phantomkeySlot.SetValueOnPhantomkeySlot (phantomKey, myDeckSpriteProvider.GetSprite(phantomKey));
		} else {
			phantomkeySlot.SetValueOnPhantomkeySlot(null, null);
		}

		// The phantom key slot's lock follows the unlock flag whether or not a key is equipped.
		if(Player.Instance.IsUnlockPhantomKeyCard)
		{
			phantomkeySlot.UnLocked();
		}else
		{
			phantomkeySlot.Lock();
		}

		if (baton != null) {
			batonSlot.SetValueOnBatonSlot (baton, myDeckSpriteProvider.GetSprite (baton));
		} else {
			batonSlot.SetValueOnBatonSlot (null, null);
		}
		// The calculator gets this deck's cards, and the detail panel shows the resulting powers.
		// IsPowerStatEmpty later reads that state.
		mPlayerCal.SetDeck (characters);
		mPlayerCal.Baton = baton;
		mPlayerCal.PhantomKey = phantomKey;
		mPlayerCal.Inventory = DynamicSingleton<DataManager>.Instance.Inventory;
		detailData.SetPowers(mPlayerCal);

		if (headTitle != null) headTitle.OnReputationChange(this);
    }

    /// <summary>
    /// If no slot has the instrument, it falls back to the first slot rather than returning null.
    /// </summary>
    private GUIDeckTabMusicianSlot GetDeckTabMusicianSlot(MusicalInstrument _type)
    {

        GUIDeckTabMusicianSlot result = musiciansSlot[0];

        foreach (GUIDeckTabMusicianSlot ins in musiciansSlot)
        {
            if (ins.musicianType == _type)
            {
                result = ins;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// On fade-in, the side parts and the head title start only after the main slide ends. The head
    /// title's start callback then leads to OnStartFinished. On fade-out, the main slide waits for
    /// the baton panel's close callback, and its end calls OnCloseFinished.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlayMainWidgetOnTween(true, mDirection, () =>
            {
                if (!isForward) btnLets.FoldIn();
                batonSlot.FadeIn();
                tabIconPanel.FadeIn();
				headTitle.onStartFinished = OnStartFinished;
				headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Band, false);
            });
        }
        else
        {
            batonSlot.onCloseFinished = () =>
            {
                PlayMainWidgetOnTween(false, mDirection, OnCloseFinished);
            };

            if (!isBackward) btnLets.FoldOut();
            batonSlot.FadeOut();
            tabIconPanel.FadeOut();
			headTitle.onStartFinished = null;
			headTitle.FadeOut();
        }
    }

    private void PlayMainWidgetOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback)
    {
        // Clears leftover callbacks from an earlier run, so each tween end fires only the callback
        // set here.
        if (mainMoved.onFinished.Count > 0) mainMoved.onFinished.Clear();

        EventDelegate.Callback test = () =>
        {
            _callback();
        };

        Vector3 mDirectionValue = GetPositionDirection(_direction);

        if (_isFadeIn)
        {
            mainMoved.enabled = true;
            mainMoved.duration = moveVal.durationIn;
            mainMoved.delay = moveVal.delayIn;
            mainMoved.animationCurve = moveVal.curveIn;
            mainMoved.from = mDirectionValue;
            mainMoved.to = moveVal.center;
            // ResetToBeginning restarts the tween from 'from', so the panel jumps to its start
            // point even mid-move.
            mainMoved.ResetToBeginning();

            // The detail data and Let's button move with the panel from the same side, using the
            // same timing, only when the panel is opened forward.
            if (isForward)
            {
                myManager.DeckMainPanel.MoveDetialDataOnTween(moveVal.durationIn, moveVal.delayIn, moveVal.curveIn, _direction, GUIDirection.Center);
                myManager.DeckMainPanel.MoveButtonLetsOnTween(moveVal.durationIn, moveVal.delayIn, moveVal.curveIn, _direction, GUIDirection.Center);
            }
        }
        else
        {
            mainMoved.enabled = true;
            mainMoved.duration = moveVal.durationIn;
            mainMoved.delay = moveVal.delayIn;
            mainMoved.animationCurve = moveVal.curveIn;
            mainMoved.from = moveVal.center;
            mainMoved.to = mDirectionValue;
            mainMoved.ResetToBeginning();

            // The detail data and Let's button go off-screen too only on a backward exit, such as
            // to a picker panel or back out of the menu.
            if (isBackward)
            {
                myManager.DeckMainPanel.MoveDetialDataOnTween(moveVal.durationOut, moveVal.delayOut, moveVal.curveOut, GUIDirection.Center, _direction);
                myManager.DeckMainPanel.MoveButtonLetsOnTween(moveVal.durationOut, moveVal.delayOut, moveVal.curveOut, GUIDirection.Center, _direction);
            }
        }

        mainMoved.AddOnFinished(test);
    }

    /// <summary>
    /// Left, Center and Right map to the matching moveVal positions. Any other value is logged and
    /// throws.
    /// </summary>
    private Vector3 GetPositionDirection(GUIDirection _direction)
    {
        switch (_direction)
        {
            case GUIDirection.Left:
                return moveVal.left;
            case GUIDirection.Center:
                return moveVal.center;
            case GUIDirection.Right:
                return moveVal.right;
            default:
                Debug.Log("case not match!!");
                throw new ArgumentOutOfRangeException();
        }
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits one frame after the head title finishes, then connects the buttons, flushes the
    /// inventory and enables clicks. Until now every button was inert.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
		yield return new WaitForEndOfFrame();
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;

		btnLets.onClicked = OnLetsButtonClick;
		btnLets.UnLocked();

		DynamicSingleton<DataManager>.Instance.Inventory.Flush();
        AllowClick(true);

        if (onStartFinished != null) onStartFinished();
    }

    /// <summary>
    /// Outside listeners run before the internal follow-up, and the panel is destroyed last. A
    /// follow-up such as opening a picker therefore runs while this object still exists.
    /// </summary>
    protected override void OnCloseFinished()
	{
		if(onCloseFinished != null) onCloseFinished();
        if(onInsideCloseFinished != null) onInsideCloseFinished();

        Destroy(gameObject);
    }

	/// <summary>
	/// Sets the Let's button mode from the menu type: Deck and WorldBoss use Feat, Band uses Reset,
	/// Game uses Back. Other types throw.
	/// </summary>
	private void InitSetValueOnLetsButton()
	{
		switch(myManager.DeckMainPanel.Type)
		{
		case GUIDeckMainPanel.MenuType.Deck:
			btnLets.SetValueOnLetsButton(GUIDeckLetsButton.ButtonType.Feat);
			break;
		case GUIDeckMainPanel.MenuType.Band:
			btnLets.SetValueOnLetsButton(GUIDeckLetsButton.ButtonType.Reset);
			break;
		case GUIDeckMainPanel.MenuType.Game:
			btnLets.SetValueOnLetsButton(GUIDeckLetsButton.ButtonType.Back);
			break;
		case GUIDeckMainPanel.MenuType.WorldBoss:
			btnLets.SetValueOnLetsButton(GUIDeckLetsButton.ButtonType.Feat);
			break;
		default:
			Debug.Log ("case not match!!");
			throw new ArgumentOutOfRangeException ();
		}
	}

	#region On Click Functions ----------------------------

	/// <summary>
	/// A locked slot only plays the deny sound and a bounce, then gives clicks back. An unlocked
	/// slot creates the musician picker, slides this panel out to the left, and opens the picker
	/// after the close.
	/// </summary>
	private void OnMusicianSlotClick(GUIDeckTabMusicianSlot _slot)
	{
		AllowClick(false);
		
		if(_slot.IsLocked)
		{
			mySound.DiscPlaySound(true);
			_slot.PlayScaleOnTween(() => { AllowClick(true); });
		}else
		{
			mySound.OkPlaySound(true);
			_slot.PlayScaleOnTween(() =>
			                       {
				GUIDeckSelectMusicianPanel panel = myManager.DeckMainPanel.CreateSelectMusicianPanel();
				onInsideCloseFinished = () => panel.FadeIn(_slot.musicianType, _slot.Value);
				
				isBackward = true;
				mDirection = GUIDirection.Left;
				FadeOut();
			});
		}
	}

	/// <summary>
	/// Same flow as the musician slot. The picker is opened with the key currently in the slot.
	/// </summary>
	private void OnPhantomkeySlotClick(GUIDeckTabPhantomkeySlot _slot)
	{
		AllowClick(false);
		
		if(_slot.IsLocked)
		{
			mySound.DiscPlaySound(true);
			_slot.PlayScaleOnTween(() => { AllowClick(true); });
		}else
		{
			mySound.OkPlaySound(true);
			_slot.PlayScaleOnTween(() =>
			                       {
				GUIDeckSelectPhantomkeyPanel panel = myManager.DeckMainPanel.CreateSelectPhantomkeyPanel();
				onInsideCloseFinished = () => panel.FadeIn(_slot.Value);
				
				isBackward = true;
				mDirection = GUIDirection.Left;
				FadeOut();
			});
		}
	}

	/// <summary>
	/// The baton slot has no locked state, so a click always leads to the baton picker.
	/// </summary>
	private void OnBatonSlotClick(GUIDeckTabBatonPanel _batonSlot)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		GUIDeckSelectBatonPanel panel = myManager.DeckMainPanel.CreateSelectBatonPanel();
		onInsideCloseFinished = () => panel.FadeIn(_batonSlot.Baton);

		isBackward = true;
		mDirection = GUIDirection.Left;
		FadeOut();
	}

	/// <summary>
	/// A panel in Show is tweened to Hide, and one in Hide to Show. Either way, clicks come back
	/// and onClickFinishMove runs once the tween ends.
	/// </summary>
	private void OnBatonPanelClick(GUIDeckTabBatonPanel _batonPanel)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		if(_batonPanel.CurrentStatus == GUIDeckTabBatonPanel.Status.Show)
		{
			_batonPanel.FadeSlotOnTween(GUIDeckTabBatonPanel.Status.Hide,
				() => {
				AllowClick(true);
				if(onClickFinishMove != null) onClickFinishMove();
			});
		}

		if(_batonPanel.CurrentStatus == GUIDeckTabBatonPanel.Status.Hide)
		{
			_batonPanel.FadeSlotOnTween(GUIDeckTabBatonPanel.Status.Show,
				() => {
				AllowClick(true);
				if(onClickFinishMove != null) onClickFinishMove();
			});
		}
	}

	/// <summary>
	/// Switching tabs is synchronous. The deck index is stored in the scene loader and in the deck
	/// menu, and the slots are redrawn from the cached sprite provider.
	/// </summary>
	private void OnTabIconClick(int _deck)
	{
		AllowClick(false);
		
		DynamicSingleton<SceneLoader>.Instance.SelectedDeck = _deck;
		myManager.DeckMainPanel.Deck = _deck;
		SetMyDeckOnWidgets(_deck);

		Debug.Log("change deck to " + _deck);

		AllowClick(true);
	}

	#endregion

	/// <summary>
	/// The full card panel is put on this panel's layer, so it is drawn with it. Clicks return when
	/// the card closes. The two overloads below do the same for a phantom key and a baton.
	/// </summary>
	public void OpenProfile(Character _character)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);
		
		GUIFullCardMainPanel panel = myManager.CreateFullcard();
		NGUITools.SetLayer(panel.gameObject, gameObject.layer);
		panel.onCloseFinished = () => AllowClick(true);
		panel.FadeIn(_character);
	}

	public void OpenProfile(PhantomKey _phantomkey)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		GUIFullCardMainPanel panel = myManager.CreateFullcard();
		NGUITools.SetLayer(panel.gameObject, gameObject.layer);
		panel.onCloseFinished = () => AllowClick(true);
		panel.FadeIn(_phantomkey);
	}

	public void OpenProfile(Baton _baton)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		GUIFullCardMainPanel panel = myManager.CreateFullcard();
		NGUITools.SetLayer(panel.gameObject, gameObject.layer);
		panel.onCloseFinished = () => AllowClick(true);
		panel.FadeIn(_baton);
	}

	/// <summary>
	/// Changes the button mode and makes the icon scale end slide this panel out to the right. This
	/// replaces any handler set by OnLetsButtonClick.
	/// </summary>
	public void SetLetButtonType(GUIDeckLetsButton.ButtonType buttonType)
	{
		btnLets.SetValueOnLetsButton(buttonType);
		btnLets.onIconScaleFinished = () => {
			mDirection = GUIDirection.Right;
			FadeOut();
		};
	}

	/// <summary>
	/// The action waits for the button's icon scale animation, and then depends on its current
	/// type. Back does nothing here, so clicks stay off unless another handler acts.
	/// </summary>
	private void OnLetsButtonClick(GUIDeckLetsButton _button)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		_button.onIconScaleFinished = () => 
		{
			switch(btnLets.Type)
			{
			case GUIDeckLetsButton.ButtonType.Feat:
				OnFeatVerifying();
				break;
			case GUIDeckLetsButton.ButtonType.Back:
				break;
			case GUIDeckLetsButton.ButtonType.Reset:
				OnResetVerifying();
				break;
			case GUIDeckLetsButton.ButtonType.Battle:
				OnBattleVerifying();
				break;
			default:
				Debug.Log ("case not match!!");
				throw new ArgumentOutOfRangeException ();
			}
		};
	}

	/// <summary>
	/// Checks run in order: empty powers, then reputation over limit, then a worn-out phantom key.
	/// A worn-out key only asks for confirmation, and the featuring panel opens on OK.
	/// </summary>
	private void OnFeatVerifying()
	{
		if(IsPowerStatEmpty)
		{
			OpenDeckEmptyDialog();
		}else
		if(IsReputationOver)
		{
			OpenReputationOverDialog();
		}else
		if(IsDurabilityEmpty)
		{
			OpenDurabilityEmptyDialog((ok) => {
				if (ok)
				{
					OpenFeaturingPanel();
				}
				else
				{
					AllowClick(true);
				}
			});
		}else
		{
			OpenFeaturingPanel();
		}
	}

	/// <summary>
	/// Asks for confirmation only if something is equipped. Otherwise it just gives clicks back.
	/// </summary>
	private void OnResetVerifying()
	{

		if(!IsDeckEmpty)
		{
			OpenResetDeckConfirmDialog();
		}else
		{
			AllowClick(true);
		}
	}

	/// <summary>
	/// Stamina is taken before the game scene loads. The deck menu is then closed without returning
	/// to the start.
	/// </summary>
	private void OnBattleVerifying()
	{
		DynamicSingleton<SceneLoader>.Instance.SelectedStage = myManager.DeckMainPanel.Stage;
		Player.Instance.Stamina -= myManager.DeckMainPanel.Stage.Stamina;
		DynamicSingleton<SceneLoader>.Instance.LoadGameScene();
		myManager.DeckMainPanel.OnCloseFinished(false);
	}

	/// <summary>
	/// isBackward is false, so on fade-out the detail data stays in place and the Let's button
	/// folds out. The power digits play their animation before the panel leaves.
	/// </summary>
	private void OpenFeaturingPanel()
	{
		AllowClick(false);

        GUIDeckSelectFeaturingPanel panel = myManager.DeckMainPanel.CreateSelectFeaturingPanel();
		onInsideCloseFinished = () => panel.FadeIn();

		isBackward = false;
		mDirection = GUIDirection.Left;

        PlayDigitAnimation();
		FadeOut();
	}

    private void PlayDigitAnimation()
    {
        detailData.PlayPowersAnimation();
        detailData.PlayExtraPowersAnimation();
    }

    /// <summary>
    /// Every choice, including dismissing without confirming, closes the dialog and re-enables
    /// clicks after it closes.
    /// </summary>
    private void OpenDeckEmptyDialog()
	{
		AllowClick(false);

		var msg = myManager.CreateMessageTextBoxMainPanel();
		msg.FadeIn(myManager.DeckMainPanel.Deck, GUIAlertType.Empty_Stat);
        msg.onSelect = (conf, types) =>
        {
            if (conf)
            {
                if (types == GUIDialogButtonType.Ok)
                {
                    msg.onCloseFinished = () =>
                    {
                        AllowClick(true);
                    };
                }

                if (types == GUIDialogButtonType.Cancel)
                {
                    msg.onCloseFinished = () =>
                    {
                        AllowClick(true);
                    };
                }

                msg.FadeOut();
            }
            else
            {
                msg.onCloseFinished = () =>
                {
                    AllowClick(true);
                }; msg.FadeOut();
            }
        };
	}

	private void OpenReputationOverDialog()
	{

        var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
        msg.HeaderLabel = Localization.Get("rep_over_header");
		msg.DescriptionLabel = Localization.Get("rep_over_text");
        msg.onClosed = () =>
        {
            AllowClick(true);
        };
	}

	/// <summary>
	/// The answer is held until the popup has fully closed. The callback then gets true for OK and
	/// false otherwise.
	/// </summary>
	private void OpenDurabilityEmptyDialog(Action<bool> _callback)
	{

        var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
        msg.HeaderLabel = Localization.Get("no_soul_head");
		msg.DescriptionLabel = Localization.Get("no_soul_text");
        msg.onSelected = (ok) => {
            msg.onClosed = () => {
                _callback(ok);
            };
        };
	}

	/// <summary>
	/// Only a confirmed OK clears the deck. Every path closes the dialog and re-enables clicks
	/// after it closes.
	/// </summary>
	private void OpenResetDeckConfirmDialog()
	{

		AllowClick(false);
		var msg = myManager.CreateMessageTextBoxMainPanel();
		msg.FadeIn(GUIAlertType.Reset_Band);
        msg.onSelect = (conf, types) =>
        {
            if (conf)
            {
                if (types == GUIDialogButtonType.Ok)
                {
                    ResetAllDataValue();
                    msg.FadeOut();
                    msg.onCloseFinished = () =>
                    {
                        AllowClick(true);
                    };
                }

                if (types == GUIDialogButtonType.Cancel)
                {
                    msg.FadeOut();
                    msg.onCloseFinished = () =>
                    {
                        AllowClick(true);
                    };
                }
            }
            else
            {
                msg.FadeOut();
                msg.onCloseFinished = () =>
                {
                    AllowClick(true);
                };
            }
        };

	}

    /// <summary>
    /// invent is loaded here if SetValueOnStart has not set it yet. Cards are copied to a list
    /// first, so the removals do not run while iterating the inventory's own result. The slots are
    /// then redrawn from the now empty deck.
    /// </summary>
    private void ResetAllDataValue()
    {
        List<Character> list = new List<Character>();
        int deck = myManager.DeckMainPanel.Deck;
		if (invent == null) {
			invent = DynamicSingleton<DataManager>.Instance.Inventory;
		}
		var characters = invent.FindCharactersByDeck(deck);

        foreach (var ins in characters)
        {
            list.Add(ins.Value);
        }

        Baton mBaton = invent.FindBatonByDeck(deck);
        PhantomKey mPhantomKey = invent.FindPhantomKeyByDeck(deck);

        foreach (Character ins in list)
        {
			invent.RemoveFromDeck(deck, ins);
        }

        if (mBaton != null)
        {
			invent.RemoveBatonFromDeck(deck);
        }

        if (mPhantomKey != null)
        {
			invent.RemovePhantomKeyFromDeck(deck);
        }

        SetMyDeckOnWidgets(deck);
    }

    /// <summary>
    /// Reads the deck from the deck menu, or from the scene loader when there is none. The value is
    /// the stars of the deck's cards plus the baton's stars. For example, cards of 4, 5 and 3 stars
    /// with a 2-star baton give 14.
    /// </summary>
    public int Reputation
    {
        get
        {
            int deck = myManager.DeckMainPanel != null ? myManager.DeckMainPanel.Deck : DynamicSingleton<SceneLoader>.Instance.SelectedDeck;
            int value = 0;

            List<Character> list = DynamicSingleton<DataManager>.Instance.Inventory.FindByDeck(deck);
            foreach (Character ins in list)
            {
                value += ins.Star;
            }

            Baton aBaton = DynamicSingleton<DataManager>.Instance.Inventory.FindBatonByDeck(deck);
            if (aBaton != null)
            {
                value += aBaton.Stars;
            }

            return value;
        }
    }

    /// <summary>
    /// True only when every musician slot, the baton slot and the phantom key slot are all empty.
    /// One filled slot breaks the loop as false. An empty slot array also gives false.
    /// </summary>
    public bool IsDeckEmpty
    {
        get
        {
            bool result = false;

            foreach (GUIDeckTabMusicianSlot slot in musiciansSlot)
            {
				if(slot.Value == null)
				{
					result = true;
				}else
				{
					result = false;
					break;
				}
            }

			if(batonSlot.Baton == null && phantomkeySlot.Value == null && result)
			{
				result = true;
			}else
			{
				result = false;
			}

            return result;
        }
    }

    /// <summary>
    /// The limit is the player's total reputation, or the menu's fixed cost when set. For example,
    /// Reputation 14 against a fixed cost of 12 gives true.
    /// </summary>
    public bool IsReputationOver
    {
        get
        {
            int reputation = Player.Instance.TotalReputation;

            if(myManager.DeckMainPanel.IsFixedCost){
                reputation = myManager.DeckMainPanel.FixedCost;
            }

            return Reputation > reputation;
        }
    }

    /// <summary>
    /// Gives false when there is no detail data, so the Feat check moves on to the next test.
    /// </summary>
    public bool IsPowerStatEmpty
    {
        get
        {
			bool result = false;

			if (detailData != null)
			{
				result = detailData.IsEmptyPowerState;
			}

			return result;
        }
    }

    /// <summary>
    /// Gives false when no phantom key is equipped. Only an equipped key can trigger the durability
    /// dialog.
    /// </summary>
    public bool IsDurabilityEmpty
    {
        get
        {
            bool result = false;

            if (phantomkeySlot.Value != null)
            {
				result = phantomkeySlot.Value.IsDurabilityEmpty;
            }

            return result;
        }
    }
}
