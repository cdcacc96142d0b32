/*
 * Drives a sort menu overlay. One of the FadeIn overloads stores the list to sort, the current
 * sort type, the filter flags and a PanelType, then calls SetValueOnStart. That builds a column of
 * sort-choice buttons, adds musician-type and genre ball panels for some types, and starts the
 * slide-in after a short coroutine delay. When the last button's slide-in tween finishes,
 * OnStartFinished takes over the shared head disc button and enables input. Each public NotifyOn
 * handler sorts the stored list through GUISortFunction, reports a GUISortResultData through
 * onSortCallback and calls FadeOut; the head disc and confirm buttons re-filter only when the ball
 * flags changed. OnCloseFinished then reports an empty result if nothing was chosen, destroys the
 * object and raises onCloseFinished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This class manage sort main panel.
/// Like create and delete TweenAlpha items or TweenPosition items.
/// </summary>
public class GUISortMainPanel : MonoBehaviour
{
	/// <summary>
	/// The type of the panel.
	/// 0: Musicain
	/// 1: Baton
	/// 2: Phantomkey
	/// 3: Friend
	/// 4: HallOfOrch
	/// </summary>
	public enum PanelType
	{
		/// <summary>
		/// The numeric values match the order in the summary above; SetValueOnStart and every
		/// NotifyOn handler branch on these values to pick which stored list they sort.
		/// </summary>
		Musician = 0,
		Baton = 1,
		Phantomkey = 2,
		Friend = 3,
		HallOfOrch = 4,
	}
	// Panel type.
	PanelType panelType;

	// Blur alpha for tweener.
	public TweenAlpha blurAlpha;
	// Alpha value.
	public GUIAlphaValue alphaVal;

	// Move in and Move out tweener.
	public GUISlotScrollMoveValue menuMoveVal;
	// Head disk button.
	GUIHeadDiscEvent btnHeadDisc;
	/// <summary>
	/// Cap on how many buttons get a slide tween registered in itemsMover. The longest button list
	/// built here has eleven entries, so every button built by the shown lists is tweened.
	/// </summary>
	private const int MAX_MOVER = 11;

	// UIGrid of sort menu panel.
	public UIGrid menuGrid;
	/// <summary>
	/// The top transform ball panel.
	/// Module text of the top transform ball panel.
	/// </summary>
	public Transform topBallMarkPanels;
	/// <summary>
	/// The bottom ball panel.
	/// Module text of the bottom ball panel.
	/// </summary>
	public Transform bottomBallMarkPanels;
	/// <summary>
	/// The button for button blur event.
	/// </summary>
	public GUIOnButtonItemSelected btnBlurBg;
	/// <summary>
	/// The button for confirm sort button.
	/// </summary>
	public GUISortConfirmButton btnConfirm;
	/// <summary>
	/// The sort menu choice button prefab.
	/// </summary>
	public GameObject sortMenuChoiceButtonPrefab;
	// TweenPosition items list.
	List<TweenPosition> itemsMover = new List<TweenPosition>();
	// Musician sort current type balls.
	GUISortTypeBallPanel sortMusicianBallTypesPanel;
	// Genre of Music type balls
	GUISortTypeBallPanel sortGenreBallTypesPanel;
	/// <summary>
	/// The sort ball panel prefab.
	/// </summary>
	public GameObject sortBallPanelPrefab;
	// All select menu choice buttons.
	GUISortMenuChoiceButton[] btnMenuChoice;
	// Main sound.
	GUIMainSound guiSound;
	// Old head disk event delegate.
	System.Action oldBtnHeadDiscMethod;
	/// <summary>
	/// Get and set the sort type.
	/// Use in cash current sort type.
	/// </summary>
	GUISortFilterTypes mSortType;
	/// <summary>
	/// 0: Top deck characters.
	/// 1: Bottom deck characters.
	/// </summary>
	int deck;
	/// <summary>
	/// Get and set the musican types.
	/// Use in cash current music types.
	/// </summary>
	MusicalInstrument mMusicainTypes;
	/// <summary>
	/// Genre filter flags cached when the panel opens. The head disc handler compares the genre
	/// ball panel's current flags against this value to decide whether the filter changed.
	/// </summary>
	Genre mGenres;
	// Get and set the characters.
	List<Character> characters;
	// Get and set the batons.
	List<Baton> batons;
	// Get and set the phantomkeys.
	List<PhantomKey> phantomkeys;
	// Get and set the friends.
	List<FriendData> friends;
	// If is selected sort data then return true, otherwise return false.
	bool isSelectedSort;
	// The data which was selected sort.
	GUISortResultData resultData;

	#region Public Callback Methods
	/// <summary>
	/// Raised from OnStartFinished once the slide-in has ended and input is enabled.
	/// </summary>
	public Action onStartFinished;
	/// <summary>
	/// This action only be used to destroy this object.
	/// </summary>
	public Action<bool> onCloseFinished;
	/// <summary>
	/// Receives every sort result. It is also called with an empty GUISortResultData from
	/// OnCloseFinished when the panel closes without a selection, so the caller hears back on
	/// either path as long as this is set.
	/// </summary>
	public Action<GUISortResultData> onSortCallback;
	#endregion

	#region Fade In and Fade Out

	/// <summary>
	/// Called only from the WaitForDataStreaming coroutine, after the delay. It starts the fade-in
	/// tweens and hands back its argument unchanged; the caller ignores the returned string.
	/// </summary>
	private string FadeIn(string _trueFade)
	{
		PlayOnTween(true);
		return _trueFade;
	}

	/// <summary>
	/// Fade in and set the friends which will be used.
	/// </summary>
	/// <param name="_friends"></param>
	public void FadeIn(List<FriendData> _friends, GUISortFilterTypes _sort,
		MusicalInstrument _musicianTypes, Genre _genres)
	{
		// The friend overload keeps all four inputs, so this panel type later gets both ball
		// panels and the confirm button.
		friends = _friends;
		mSortType = _sort;
		mMusicainTypes = _musicianTypes;
		mGenres = _genres;
		panelType = PanelType.Friend;
		SetValueOnStart();
	}
	/// <summary>
	/// Fade in and set the characters which will be used in musician type.
	/// </summary>
	/// <param name="_characters"></param>
	public void FadeIn(List<Character> _characters, GUISortFilterTypes _sort,
		MusicalInstrument _musicianTypes, Genre _genres, int _deck)
	{
		// The deck value chooses the button list and where the genre panel sits: 0 gives the
		// eleven-entry list with both ball panels, any other value gives nine entries with the
		// genre panel on top.
		characters = _characters;
		mSortType = _sort;
		mMusicainTypes = _musicianTypes;
		mGenres = _genres;
		deck = _deck;
		panelType = PanelType.Musician;
		SetValueOnStart();
	}
	/// <summary>
	/// Fade in and set the characters which will be used.
	/// </summary>
	/// <param name="_characters"></param>
	public void FadeIn(List<Character> _characters, GUISortFilterTypes _sort,
		MusicalInstrument _musicianTypes)
	{
		characters = _characters;
		mSortType = _sort;
		mMusicainTypes = _musicianTypes;
		// Hall of orchestra has no genre ball panel. The genre filter is set to all four listed
		// genres so that sorts which pass mGenres do not narrow by genre.
		mGenres = Genre.Rock | Genre.Jazz | Genre.Classic | Genre.Country;
		panelType = PanelType.HallOfOrch;
		SetValueOnStart();
	}
	/// <summary>
	/// Fade in and set the batons which will be used.
	/// </summary>
	/// <param name="_input"></param>
	/// <param name="_oldSortType"></param>
	public void FadeIn(List<Baton> _input, GUISortFilterTypes _oldSortType, int _deck)
	{
		// Batons take no musician or genre flags. Because batons becomes non-null, PlayOnTween
		// skips the confirm button for this panel.
		batons = _input;
		mSortType = _oldSortType;
		deck = _deck;
		panelType = PanelType.Baton;
		SetValueOnStart();
	}
	/// <summary>
	/// Fade in and set the phantomkeys which will be used.
	/// </summary>
	/// <param name="_phantomkeys"></param>
	/// <param name="_oldSortType"></param>
	public void FadeIn(List<PhantomKey> _phantomkeys, GUISortFilterTypes _oldSortType,
		int _deck, bool _isHallOfOrch)
	{
		phantomkeys = _phantomkeys;
		mSortType = _oldSortType;
		deck = _deck;
		// The same phantom key list can open either as a plain phantom key panel with four
		// choices, or as a hall of orchestra panel with First and Last.
		if (_isHallOfOrch)
		{
			panelType = PanelType.HallOfOrch;
		}
		else
		{
			panelType = PanelType.Phantomkey;
		}
		SetValueOnStart();
	}
	/// <summary>
	/// Fade out.
	/// </summary>
	public void FadeOut()
	{
		// Input is cut first, so no button can start a second sort while the panel is sliding out.
		AllowClick(false);

		// The saved handler exists only after OnStartFinished has run. If the panel closes before
		// its slide-in finishes, the head disc button keeps its handler untouched.
		if (oldBtnHeadDiscMethod != null)
		{
			btnHeadDisc.onClick = oldBtnHeadDiscMethod;
		}
		// Sliding out ends in OnCloseFinished, which destroys this object.
		PlayOnTween(false);
	}
	#endregion
	/// <summary>
	/// Allows the button item sound.
	/// </summary>
	/// <param name="_isAllow">If set to <c>true</c> is allow.</param>
	public void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null. This
		// returns early in that case, so a late call after OnCloseFinished touches no destroyed
		// objects.
		if (this == null)
		{
			return;
		}
		if (btnMenuChoice != null)
		{
			foreach (GUISortMenuChoiceButton item in btnMenuChoice)
			{
				item.AllowClick(_isAllow);
			}
		}

		if (btnHeadDisc != null)
		{
			btnHeadDisc.AllowClick(_isAllow);
		}
		// The blur and confirm buttons are serialized references and are used without a null
		// check, so they must be assigned on the prefab.
		btnBlurBg.AllowClick(_isAllow);
		btnConfirm.AllowClick(_isAllow);

		if (sortMusicianBallTypesPanel != null)
		{
			sortMusicianBallTypesPanel.AllowClick(_isAllow);
		}
		if (sortGenreBallTypesPanel != null)
		{
			sortGenreBallTypesPanel.AllowClick(_isAllow);
		}
		// The panel's own collider is set to the opposite of the buttons' state: it is enabled
		// while clicks are disallowed and disabled while they are allowed.
		this.collider.enabled = !_isAllow;
	}
	#region Set Value On Star

	/// <summary>
	/// Sets the value on start.
	/// Creates the menu buttons for the panel type and
	/// starts the fade in after a short delay.
	/// </summary>
	public void SetValueOnStart()
	{
		// Reads the head disc button and the sound singleton here instead of in a Unity start
		// method, so both are in place before any handler that uses them can run.
		GUIServiceBackgroundManager srvBG;
		srvBG = GUIServiceBackgroundManager.Instance;
		btnHeadDisc = srvBG.HeadDiscButton;
		guiSound = GUIMainSound.Instance;
		// Starts the blur texture fully transparent, so the first frame before the alpha tween
		// begins does not show it.
		blurAlpha.GetComponent<UITexture>().alpha = 0.0f;
		// Each build starts from an empty mover list; PlayMenusMovedOnTween reads the last entry
		// of this list as the one that carries the finish callback.
		itemsMover.Clear();
		if (panelType == PanelType.Musician)
		{
			SetValueOnMusiciantType();
		}
		if (panelType == PanelType.Baton)
		{
			SetValueOnBatonType();
		}
		if (panelType == PanelType.Phantomkey)
		{
			SetValueOnPhantomkeyType();
		}
		if (panelType == PanelType.Friend)
		{
			SetValueOnFriendType();
		}
		if (panelType == PanelType.HallOfOrch)
		{
			SetValueOnHallOfOrchType();
		}
		// The object must be active before StartCoroutine, because Unity refuses to start a
		// coroutine on an inactive GameObject.
		this.gameObject.SetActive(true);
		// Waits 0.035 seconds before the fade-in, giving the newly built buttons and ball panels a
		// short time to exist before their tweens start.
		StartCoroutine(WaitForDataStreaming(0.035f));
	}

	/// <summary>
	/// Set the MusicianType sort menu choice button and to create musician type panel.
	/// </summary>
	void SetValueOnMusiciantType()
	{
		// A non-zero deck gets nine choices without Type or Evolution, and only a genre panel,
		// placed on the top mark panel because CreateGenreBallsPanel puts it there when deck is
		// non-zero.
		if (deck != 0)
		{
			float localY = 0f;
			float space = menuGrid.cellHeight;
			GUISortFilterTypes[] type = {
				GUISortFilterTypes.Times,
				GUISortFilterTypes.Bookmark,
				GUISortFilterTypes.Genre,
				GUISortFilterTypes.Reputation,
				GUISortFilterTypes.Level,
				GUISortFilterTypes.Hp,
				GUISortFilterTypes.Rec,
				GUISortFilterTypes.Atk,
				GUISortFilterTypes.Cri };
			// One button per sort type. Array index i matches type[i], and the same index order is
			// used for the GameObject names and the mover list.
			btnMenuChoice = new GUISortMenuChoiceButton[type.Length];
			for (int i = 0; i < btnMenuChoice.Length; i++)
			{
				var go = FunctionBeta.CreatePrefab<GUISortMenuChoiceButton>(sortMenuChoiceButtonPrefab, menuGrid.transform);
				// Every button starts at x = 750, to the right of the grid. The slide-in tween
				// moves it to x = 0 while keeping its y.
				go.transform.localPosition = new Vector3(750f, localY, 0f);
				btnMenuChoice[i] = go;
				// Stacks buttons downward by one grid cell. With a cellHeight of 40 the y values
				// are 0, -40, -80 and so on.
				localY -= space;
				string name = btnMenuChoice[i].SetNameType(this, type[i]);
				btnMenuChoice[i].name = (i + 1) + "_" + name;
				// The button for the sort already in use is locked, so picking the same sort again
				// is not offered.
				if (type[i] == mSortType)
				{
					btnMenuChoice[i].LockButton();
				}
				// Only the first MAX_MOVER buttons take part in the slide tweens and the finish
				// callback.
				if (i < GUISortMainPanel.MAX_MOVER)
				{
					itemsMover.Add(btnMenuChoice[i].GetMoved);
				}
			}
			if (!string.IsNullOrEmpty(mGenres.ToString()))
			{
				// The musician-type panel is not built for this deck, so
				// sortMusicianBallTypesPanel stays null and the handlers keep the cached musician
				// flags.
				CreateGenreBallsPanel();
			}
		}
		else
		{
			GUISortFilterTypes[] type = {
				GUISortFilterTypes.Times,
				GUISortFilterTypes.Bookmark,
				GUISortFilterTypes.Type,
				GUISortFilterTypes.Genre,
				GUISortFilterTypes.Reputation,
				GUISortFilterTypes.Level,
				GUISortFilterTypes.Hp,
				GUISortFilterTypes.Rec,
				GUISortFilterTypes.Atk,
				GUISortFilterTypes.Cri,
				GUISortFilterTypes.Evolution
			};
			// Places the grid for the eleven-entry list; the other panel types set their own grid
			// positions for their shorter lists.
			menuGrid.transform.localPosition = new Vector3(198f, 264.5f, 0f);
			float localY = 0f;
			float space = menuGrid.cellHeight;
			btnMenuChoice = new GUISortMenuChoiceButton[type.Length];
			for (int i = 0; i < btnMenuChoice.Length; i++)
			{
				var go = FunctionBeta.CreatePrefab<GUISortMenuChoiceButton>(sortMenuChoiceButtonPrefab, menuGrid.transform);
				go.transform.localPosition = new Vector3(750f, localY, 0f);
				btnMenuChoice[i] = go;
				localY -= space;
				string name = btnMenuChoice[i].SetNameType(this, type[i]);
				btnMenuChoice[i].name = (i + 1) + "_" + name;
				if (type[i] == mSortType)
				{
					btnMenuChoice[i].LockButton();
				}
				if (i < GUISortMainPanel.MAX_MOVER)
				{
					itemsMover.Add(btnMenuChoice[i].GetMoved);
				}
			}
			// This deck builds both ball panels. CreateGenreBallsPanel puts the genre panel on the
			// bottom mark panel because deck is 0 here.
			CreateMusicianTypeBallsPanel();
			CreateGenreBallsPanel();
		}
	}

	/// <summary>
	/// Set the Phantomkey sort menu choice button.
	/// </summary>
	void SetValueOnPhantomkeyType()
	{
		// Phantom keys get four choices and no ball panels. Their sort handlers pass only the list
		// and the deck, with no flags.
		menuGrid.transform.localPosition = new Vector3(198f, 225f, 0f);
		float localY = 0f;
		float space = menuGrid.cellHeight;
		GUISortFilterTypes[] type = {
			GUISortFilterTypes.Times,
			GUISortFilterTypes.Bookmark,
			GUISortFilterTypes.Level,
			GUISortFilterTypes.Soul
		};
		btnMenuChoice = new GUISortMenuChoiceButton[type.Length];
		for (int i = 0; i < btnMenuChoice.Length; i++)
		{
			var go = FunctionBeta.CreatePrefab<GUISortMenuChoiceButton>(sortMenuChoiceButtonPrefab, menuGrid.transform);
			go.transform.localPosition = new Vector3(750f, localY, 0f);
			btnMenuChoice[i] = go;
			localY -= space;
			string name = btnMenuChoice[i].SetNameType(this, type[i]);
			btnMenuChoice[i].name = (i + 1) + "_" + name;
			if (type[i] == mSortType)
			{
				btnMenuChoice[i].LockButton();
			}
			if (i < GUISortMainPanel.MAX_MOVER)
			{
				itemsMover.Add(btnMenuChoice[i].GetMoved);
			}
		}        
	}

	/// <summary>
	/// Set the BatonType sort menu choice button and to create batonType panel.
	/// </summary>
	void SetValueOnBatonType()
	{
		// Both deck branches build the same nine sort types; neither branch creates ball panels or
		// moves the grid.
		if (deck == 0)
		{
			float localY = 0f;
			float space = menuGrid.cellHeight;
			GUISortFilterTypes[] type = {
				GUISortFilterTypes.Times,
				GUISortFilterTypes.Bookmark,
				GUISortFilterTypes.Reputation,
				GUISortFilterTypes.Level,
				GUISortFilterTypes.Option,
				GUISortFilterTypes.Hp,
				GUISortFilterTypes.Rec,
				GUISortFilterTypes.Atk,
				GUISortFilterTypes.Cri };
			btnMenuChoice = new GUISortMenuChoiceButton[type.Length];
			for (int i = 0; i < btnMenuChoice.Length; i++)
			{
				var go = FunctionBeta.CreatePrefab<GUISortMenuChoiceButton>(sortMenuChoiceButtonPrefab, menuGrid.transform);
				go.transform.localPosition = new Vector3(750f, localY, 0f);
				btnMenuChoice[i] = go;
				localY -= space;
				string name = btnMenuChoice[i].SetNameType(this, type[i]);
				btnMenuChoice[i].name = (i + 1) + "_" + name;
				if (type[i] == mSortType)
				{
					btnMenuChoice[i].LockButton();
				}
				if (i < GUISortMainPanel.MAX_MOVER)
				{
					itemsMover.Add(btnMenuChoice[i].GetMoved);
				}
			}
		}
		else
		{
			// Same list and button layout as the deck 0 branch above.
			float localY = 0f;
			float space = menuGrid.cellHeight;
			GUISortFilterTypes[] type = {
				GUISortFilterTypes.Times,
				GUISortFilterTypes.Bookmark,
				GUISortFilterTypes.Reputation,
				GUISortFilterTypes.Level,
				GUISortFilterTypes.Option,
				GUISortFilterTypes.Hp,
				GUISortFilterTypes.Rec,
				GUISortFilterTypes.Atk,
				GUISortFilterTypes.Cri };
			btnMenuChoice = new GUISortMenuChoiceButton[type.Length];
			for (int i = 0; i < btnMenuChoice.Length; i++)
			{
				var go = FunctionBeta.CreatePrefab<GUISortMenuChoiceButton>(sortMenuChoiceButtonPrefab, menuGrid.transform);
				go.transform.localPosition = new Vector3(750f, localY, 0f);
				btnMenuChoice[i] = go;
				localY -= space;
				string name = btnMenuChoice[i].SetNameType(this, type[i]);
				btnMenuChoice[i].name = (i + 1) + "_" + name;
				if (type[i] == mSortType)
				{
					btnMenuChoice[i].LockButton();
				}
				if (i < GUISortMainPanel.MAX_MOVER)
				{
					itemsMover.Add(btnMenuChoice[i].GetMoved);
				}
			}
		}
	}

	/// <summary>
	/// Set the FriendData sort menu choice button and to create musician type panel.
	/// </summary>
	void SetValueOnFriendType()
	{
		// Friends get Facebook as their first choice instead of Times and Bookmark, followed by
		// the shared stat sorts.
		menuGrid.transform.localPosition = new Vector3(198f, 180f, 0f);
		float localY = 0f;
		float space = menuGrid.cellHeight;
		GUISortFilterTypes[] type = {
			GUISortFilterTypes.Facebook,
			GUISortFilterTypes.Type,
			GUISortFilterTypes.Genre,
			GUISortFilterTypes.Reputation,
			GUISortFilterTypes.Level,
			GUISortFilterTypes.Hp,
			GUISortFilterTypes.Rec,
			GUISortFilterTypes.Atk,
			GUISortFilterTypes.Cri };
		btnMenuChoice = new GUISortMenuChoiceButton[type.Length];
		for (int i = 0; i < btnMenuChoice.Length; i++)
		{
			var go = FunctionBeta.CreatePrefab<GUISortMenuChoiceButton>(sortMenuChoiceButtonPrefab, menuGrid.transform);
			go.transform.localPosition = new Vector3(750f, localY, 0f);
			btnMenuChoice[i] = go;
			localY -= space;
			string name = btnMenuChoice[i].SetNameType(this, type[i]);
			btnMenuChoice[i].name = (i + 1) + "_" + name;
			if (type[i] == mSortType)
			{
				btnMenuChoice[i].LockButton();
			}
			if (i < GUISortMainPanel.MAX_MOVER)
			{
				itemsMover.Add(btnMenuChoice[i].GetMoved);
			}
		}
		// Both ball panels are built. Since this panel type does not set deck, the genre panel's
		// parent depends on whatever deck value this component already holds.
		CreateMusicianTypeBallsPanel();
		CreateGenreBallsPanel();
	}

	/// <summary>
	/// Set the Hall of orchestra sort menu choice button.
	/// </summary>
	void SetValueOnHallOfOrchType()
	{
		// The character path gets First and Last buttons plus a musician-type ball panel. The
		// mGenres value set by the hall of orchestra overload covers the genre side.
		if (characters != null && characters.Count > 0)
		{
			float localY = 0f;
			float space = menuGrid.cellHeight;
			// Buttons are built first and typed afterwards, in a second loop; type[0] and type[1]
			// match btnMenuChoice[0] and btnMenuChoice[1].
			btnMenuChoice = new GUISortMenuChoiceButton[2];
			for (int i = 0; i < btnMenuChoice.Length; i++)
			{
				var go = FunctionBeta.CreatePrefab<GUISortMenuChoiceButton>(sortMenuChoiceButtonPrefab, menuGrid.transform);
				go.transform.localPosition = new Vector3(750f, localY, 0f);
				btnMenuChoice[i] = go;
				localY -= space;
			}
			// Sized from the button array, so it holds exactly the two entries assigned below.
			GUISortFilterTypes[] type = new GUISortFilterTypes[btnMenuChoice.Length];
			type[0] = GUISortFilterTypes.First;
			type[1] = GUISortFilterTypes.Last;
			for (int i = 0; i < type.Length; i++)
			{
				string name = btnMenuChoice[i].SetNameType(this, type[i]);
				btnMenuChoice[i].name = (i + 1) + "_" + name;
				if (type[i] == mSortType)
				{
					btnMenuChoice[i].LockButton();
				}
				if (i < GUISortMainPanel.MAX_MOVER)
				{
					itemsMover.Add(btnMenuChoice[i].GetMoved);
				}
			}
			CreateMusicianTypeBallsPanel();
		}
		// The phantom key path builds the same two buttons but no ball panel, so the confirm
		// button is skipped for it in PlayOnTween.
		if (phantomkeys != null && phantomkeys.Count > 0)
		{
			float localY = 0f;
			float space = menuGrid.cellHeight;
			btnMenuChoice = new GUISortMenuChoiceButton[2];
			for (int i = 0; i < btnMenuChoice.Length; i++)
			{
				var go = FunctionBeta.CreatePrefab<GUISortMenuChoiceButton>(sortMenuChoiceButtonPrefab, menuGrid.transform);
				go.transform.localPosition = new Vector3(750f, localY, 0f);
				btnMenuChoice[i] = go;
				localY -= space;
			}
			GUISortFilterTypes[] type = new GUISortFilterTypes[btnMenuChoice.Length];
			type[0] = GUISortFilterTypes.First;
			type[1] = GUISortFilterTypes.Last;
			for (int i = 0; i < type.Length; i++)
			{
				string name = btnMenuChoice[i].SetNameType(this, type[i]);
				btnMenuChoice[i].name = (i + 1) + "_" + name;
				if (type[i] == mSortType)
				{
					btnMenuChoice[i].LockButton();
				}
				if (i < GUISortMainPanel.MAX_MOVER)
				{
					itemsMover.Add(btnMenuChoice[i].GetMoved);
				}
			}
		}
	}
	/// <summary>
	/// Create ball panel which is belong top deck.
	/// Musician types.
	/// </summary>
	void CreateMusicianTypeBallsPanel()
	{
		// The musician ball panel always goes under the top mark panel, whatever the deck.
		sortMusicianBallTypesPanel = FunctionBeta.CreatePrefab<GUISortTypeBallPanel>(
			sortBallPanelPrefab,
			topBallMarkPanels);
		// Copies this panel's layer onto the new ball panel and its children, so the same camera
		// that draws the menu also renders and raycasts it.
		NGUITools.SetLayer(sortMusicianBallTypesPanel.gameObject, gameObject.layer);
		sortMusicianBallTypesPanel.CreatPanel(mMusicainTypes);
	}
	/// <summary>
	/// Create ball panel which is belone to top or bottom deck.
	/// Genre of music types.
	/// </summary>
	void CreateGenreBallsPanel()
	{
		Transform panel = null;
		// The genre panel goes on top when deck is non-zero and on the bottom when deck is 0. With
		// deck 0 the musician panel already sits on top.
		if (deck != 0)
		{
			panel = topBallMarkPanels;
		}
		else
		{
			panel = bottomBallMarkPanels;
		}
		sortGenreBallTypesPanel = FunctionBeta.CreatePrefab<GUISortTypeBallPanel>(
			sortBallPanelPrefab, panel);
		NGUITools.SetLayer(sortGenreBallTypesPanel.gameObject, gameObject.layer);
		sortGenreBallTypesPanel.CreatPanel(mGenres);
	}

	#endregion
	#region Enumator
	/// <summary>
	/// Waits for the given time and then fades in.
	/// </summary>
	/// <returns>The for data streaming.</returns>
	/// <param name="_time">Time.</param>
	IEnumerator WaitForDataStreaming(float _time)
	{
		// The delay passed in from SetValueOnStart is 0.035 seconds.
		yield return new WaitForSeconds(_time);
		FadeIn("Sort Main Panel");
	}
	/// <summary>
	/// Excute when fade in and fade out.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			PlayMenusMovedOnTween(true, OnStartFinished);
			PlayBlurAlphaOnTween(true);

			if (sortMusicianBallTypesPanel != null)
			{
				sortMusicianBallTypesPanel.FadeIn();
			}
			if (sortGenreBallTypesPanel != null)
			{
				sortGenreBallTypesPanel.FadeIn();
			}
			// The confirm button is faded only when neither batons nor phantom keys were given,
			// which covers the musician, friend and character hall of orchestra panels.
			if (phantomkeys == null && batons == null)
			{
				btnConfirm.FadeIn(panelType, sortMusicianBallTypesPanel, sortGenreBallTypesPanel);
			}
		}
		else
		{
			// OnCloseFinished runs when the last mover finishes, so destruction waits for the
			// slide-out.
			PlayMenusMovedOnTween(false, OnCloseFinished);
			PlayBlurAlphaOnTween(false);
			if (sortMusicianBallTypesPanel != null)
			{
				sortMusicianBallTypesPanel.FadeOut();
			}
			if (sortGenreBallTypesPanel != null)
			{
				sortGenreBallTypesPanel.FadeOut();
			}
			if (phantomkeys == null && batons == null)
			{
				btnConfirm.FadeOut();
			}
		}
	}
	/// <summary>
	/// Excute close function.
	/// Because ress FadeOut so the The last TweenPosition must handle this call back.
	/// The second call back in the first one.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	void PlayMenusMovedOnTween(bool _isFadeIn, Action _callback = null)
	{
		// Needs at least one mover, because the last entry is read directly. Clearing its old
		// finish list stops the fade-in callback from firing again at the end of the fade-out.
		if (itemsMover[itemsMover.Count - 1].onFinished.Count > 0)
		{
			itemsMover[itemsMover.Count - 1].onFinished.Clear();
		}
		// Wraps the optional Action in NGUI's callback type and skips the call when it is null.
		EventDelegate.Callback cb = delegate()
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			// Delays are staggered: with delayIn 0.1 and delaySpace 0.05, the first three movers
			// start at 0.1, 0.15 and 0.2 seconds.
			float delay = menuMoveVal.delayIn;
			foreach (TweenPosition mover in itemsMover)
			{
				mover.enabled = true;
				mover.duration = menuMoveVal.durationIn;
				mover.delay = delay;
				mover.animationCurve = menuMoveVal.curveIn;
				mover.from = mover.transform.localPosition;
				// The start point is wherever the button is now, so a fade-in interrupting a
				// fade-out does not jump. Only x changes, toward 0.
				mover.to = new Vector3(0f, mover.transform.localPosition.y, mover.transform.localPosition.z);
				mover.ResetToBeginning();
				// The next mover waits one more delaySpace, so the last mover has the largest
				// delay.
				delay += menuMoveVal.delaySpace;
			}
		}
		else
		{
			float delay = menuMoveVal.delayOut;
			foreach (TweenPosition mover in itemsMover)
			{
				mover.enabled = true;
				mover.duration = menuMoveVal.durationOut;
				mover.delay = delay;
				mover.animationCurve = menuMoveVal.curveOut;
				mover.from = mover.transform.localPosition;
				// The slide-out targets x = 450, moving buttons off to the right from their
				// current position.
				mover.to = new Vector3(450f, mover.transform.localPosition.y, mover.transform.localPosition.z);
				mover.ResetToBeginning();
				delay += menuMoveVal.delaySpace;
			}
		}
		// The callback is attached only to the last mover, the one with the longest delay, so it
		// marks the end of the staggered sequence.
		itemsMover[itemsMover.Count - 1].AddOnFinished(cb);
	}

	/// <summary>
	/// Plas the blur alpha on tween.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	void PlayBlurAlphaOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			blurAlpha.enabled = true;
			blurAlpha.duration = alphaVal.durationIn;
			blurAlpha.delay = alphaVal.delayIn;
			blurAlpha.animationCurve = alphaVal.curveIn;
			// Fade-in runs from start to end and fade-out from end to start, so both directions
			// use the same pair of values from alphaVal.
			blurAlpha.from = alphaVal.start;
			blurAlpha.to = alphaVal.end;
			blurAlpha.ResetToBeginning();
		}
		else
		{
			blurAlpha.enabled = true;
			blurAlpha.duration = alphaVal.durationOut;
			blurAlpha.delay = alphaVal.delayOut;
			blurAlpha.animationCurve = alphaVal.curveOut;
			// Swapped relative to the fade-in branch so the blur returns to its starting alpha.
			blurAlpha.from = alphaVal.end;
			blurAlpha.to = alphaVal.start;
			blurAlpha.ResetToBeginning();
		}
	}

	/// <summary>
	/// Plays the type of the musician ball on tween.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	void PlayMusicianBallOnTween(bool _isFadeIn)
	{
		// Unlike PlayOnTween, this calls the ball panel without a null check, so it needs
		// sortMusicianBallTypesPanel to have been built.
		if (_isFadeIn)
		{
			sortMusicianBallTypesPanel.FadeIn();
		}
		else
		{
			sortMusicianBallTypesPanel.FadeOut();
		}
	}
	/// <summary>
	/// Plays the type of the genre on tween.
	/// </summary>
	/// <param name="_isFadeIn">If set to <c>true</c> is fade in.</param>
	void PlayGenreOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			sortGenreBallTypesPanel.FadeIn();
		}
		else
		{
			sortGenreBallTypesPanel.FadeOut();
		}
	}
	#endregion
	#region Callback Methods
	/// <summary>
	/// Raises the fade in finished event.
	/// If move in ressults complete then move items attach to grid.
	/// </summary>
	void OnStartFinished()
	{
		// Makes the grid transform the parent of every button once the slide-in ends.
		foreach (GUISortMenuChoiceButton item in btnMenuChoice)
		{
			item.transform.parent = menuGrid.transform; ;
		}
		// Saves the head disc's current handler before replacing it; FadeOut puts it back. If this
		// ran twice without a fade-out, the saved handler would already be this panel's own.
		oldBtnHeadDiscMethod = btnHeadDisc.onClick;
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnConfirm.onClicked = OnConfirmButtonClick;
		// Input is enabled only after the slide-in, so no sort can fire while buttons are still
		// moving.
		AllowClick(true);
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}
	/// <summary>
	/// Raises the fade out finished event.
	/// If Fade in and fade out results complete then destroy this object.
	/// </summary>
	void OnCloseFinished()
	{
		// A close with no selection still reports back, with an empty result, so the caller can
		// tell a cancel apart from a chosen sort.
		if (!isSelectedSort && onSortCallback != null)
		{
			resultData = new GUISortResultData();
			onSortCallback(resultData);
		}
		// Unity delays the actual destruction until the end of the frame, so the onCloseFinished
		// call below still runs.
		Destroy(this.gameObject);
		if (onCloseFinished != null)
		{
			// Passes whether a sort was chosen, so the caller can decide whether to refresh.
			onCloseFinished(isSelectedSort);
		}
	}

	/// <summary>
	/// Raises the button blur event.
	/// Close menu.
	/// </summary>
	void OnButtonBlurClicked()
	{
		// The blur tap is the cancel path: it plays the cancel sound and marks the close as having
		// no selection, so OnCloseFinished sends the empty result.
		guiSound.CancelPlaySound(true);
		isSelectedSort = false;
		FadeOut();
	}
	/// <summary>
	/// Raises the head disk button click event.
	/// If sort type is MusicianSort mode then check this panel ball type value, 
	/// If it's diffe then to notify the new ball value, otherwise return SortType.Normal.
	/// Close menu.
	/// </summary>
	void OnHeadDiscButtonClick()
	{
		if (panelType == PanelType.Musician)
		{
			// Starts from the flags cached at open. A missing ball panel leaves its flag unchanged
			// and so cannot trigger a re-sort.
			MusicalInstrument mi = mMusicainTypes;
			Genre gtype = mGenres;
			if (sortMusicianBallTypesPanel != null)
			{
				mi = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				gtype = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			// Re-sorts only when a filter changed. For example, if the panel opened with Rock |
			// Jazz and the genre panel now reports Rock, the sort type is kept and the list is
			// filtered again.
			if (mMusicainTypes != mi || mGenres != gtype)
			{
				isSelectedSort = true;
				// GetInitSort reapplies the sort type the panel opened with, now under the new
				// filters.
				List<Character> input =
					GUISortFunction.GetInitSort(characters, mSortType, mi, gtype, deck);
				if (onSortCallback != null)
				{
					resultData = new GUISortResultData(input, mSortType, mi, gtype);
					onSortCallback(resultData);
				}
			}
		}
		if (panelType == PanelType.Friend)
		{
			MusicalInstrument mi = mMusicainTypes;
			Genre gtype = mGenres;
			if (sortMusicianBallTypesPanel != null)
			{
				mi = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				gtype = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			if (mMusicainTypes != mi || mGenres != gtype)
			{
				isSelectedSort = true;
				List<FriendData> input =
					GUISortFunction.GetInitSort(friends, mSortType, mi, gtype);
				if (onSortCallback != null)
				{
					resultData = new GUISortResultData(input, mSortType, mi, gtype);
					onSortCallback(resultData);
				}
			}
		}
		// The phantom key hall of orchestra panel has no ball panel, so it falls through to
		// FadeOut without a result here.
		if (panelType == PanelType.HallOfOrch &&
		    characters != null && characters.Count > 0)
		{
			MusicalInstrument mi = mMusicainTypes;
			if (sortMusicianBallTypesPanel != null)
			{
				mi = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (mMusicainTypes != mi)
			{
				isSelectedSort = true;
				List<Character> input =
					GUISortFunction.GetInitSort(characters, mSortType, mi, mGenres, deck);
				if (onSortCallback != null)
				{
					resultData = new GUISortResultData(input, mSortType, mi, mGenres);
					onSortCallback(resultData);
				}
			}
			else
			{
				// An unchanged filter counts as no selection, so OnCloseFinished sends the empty
				// result.
				isSelectedSort = false;
			}
		}
		// Every panel type ends by sliding out, whether or not a result was sent.
		FadeOut();
	}

	/// <summary>
	/// Raises the confirm button click event.
	/// </summary>
	/// <param name="_button">_button.</param>
	void OnConfirmButtonClick(GUISortConfirmButton _button)
	{
		// Input is cut before the shared head disc path runs, so a second tap cannot start another
		// sort.
		AllowClick(false);
		GUIMainSound.Instance.OkPlaySound(true);
		// The confirm button does not sort by itself: it reuses the head disc logic and only
		// re-filters when the ball flags differ from the ones at open.
		OnHeadDiscButtonClick();
	}
	#endregion
	#region Notify On Sort Button Clieck Event
	/// <summary>
	/// Raises the bookmark button click event.
	/// </summary>
	public void NotifyOnBookmarkButton()
	{
		// Each NotifyOn handler follows the same order: cut input, set the new sort type, mark a
		// selection, play the ok sound, sort, report, slide out.
		AllowClick(false);
		mSortType = GUISortFilterTypes.Bookmark;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);

		// The musician branch first reads the current ball panel flags into the cached fields, so
		// the result carries both the new sort and the current filters.
		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByBookmark(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		// Batons and phantom keys are sorted by deck alone, with no flags, and their results carry
		// only the list and the sort type.
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByBookmark(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Phantomkey)
		{
			List<PhantomKey> result =
				GUISortFunction.ByBookmark(phantomkeys, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		// For a panel type with no branch here, no result is sent. isSelectedSort is already true,
		// so OnCloseFinished sends no empty result either.
		FadeOut();
	}
	/// <summary>
	/// Raises the aptitude button click event.
	/// </summary>
	public void NotifyOnAptitudeButton()
	{
		AllowClick(false);
		mSortType = GUISortFilterTypes.Type;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByAptitude(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		// Friend sorts take no deck argument.
		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByAptitude(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the level button click event.
	/// </summary>
	public void NotifyOnLevelButton()
	{
		AllowClick(false);
		mSortType = GUISortFilterTypes.Level;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByLevel(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByLevel(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Phantomkey)
		{
			List<PhantomKey> result =
				GUISortFunction.ByLevel(phantomkeys, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByLevel(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the times button click event.
	/// </summary>
	public void NotifyOnTimesButton()
	{
		// Times has branches for musicians, batons and phantom keys, matching the panel types
		// whose button lists include it.
		AllowClick(false);
		mSortType = GUISortFilterTypes.Times;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByTimes(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		// The baton list also carries the deck value into the sort.
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByTimes(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Phantomkey)
		{
			List<PhantomKey> result =
				GUISortFunction.ByTimes(phantomkeys, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the reputation button click event.
	/// </summary>
	public void NotifyOnReputationButton()
	{
		AllowClick(false);
		isSelectedSort = true;
		mSortType = GUISortFilterTypes.Reputation;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByReputation(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByReputation(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByReputation(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the attack button click event.
	/// </summary>
	public void NotifyOnAttackButton()
	{
		AllowClick(false);
		isSelectedSort = true;
		mSortType = GUISortFilterTypes.Atk;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByAtk(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByAtk(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByAtk(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the critical button click event.
	/// </summary>
	public void NotifyOnCriticalButton()
	{
		AllowClick(false);
		isSelectedSort = true;
		mSortType = GUISortFilterTypes.Cri;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByCri(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByCri(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByCri(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the hit point button click event.
	/// </summary>
	public void NotifyOnHitpointButton()
	{
		AllowClick(false);
		mSortType = GUISortFilterTypes.Hp;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByHp(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByHp(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByHp(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the recovery button click event.
	/// </summary>
	public void NotifyOnRecoveryButton()
	{
		AllowClick(false);
		isSelectedSort = true;
		mSortType = GUISortFilterTypes.Rec;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByRec(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByRec(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByRec(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the genre button click event.
	/// </summary>
	public void NotifyOnGenreButton()
	{
		// Genre sorting applies to musicians and friends, the panel types that show a genre ball
		// panel.
		AllowClick(false);
		isSelectedSort = true;
		mSortType = GUISortFilterTypes.Genre;
		guiSound.OkPlaySound(true);
		// Unlike the other handlers, the flags are read before the panel type check, so the cached
		// fields update for any panel type.
		if (sortMusicianBallTypesPanel != null)
		{
			mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
		}
		if (sortGenreBallTypesPanel != null)
		{
			mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
		}

		if (panelType == PanelType.Musician)
		{
			List<Character> result =
				GUISortFunction.ByGenre(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		if (panelType == PanelType.Friend)
		{
			List<FriendData> result =
				GUISortFunction.ByGenre(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the evolution button click event.
	/// </summary>
	public void NotifyOnEvolutionButton()
	{
		AllowClick(false);
		mSortType = GUISortFilterTypes.Evolution;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);
		if (panelType == PanelType.Musician)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<Character> result =
				GUISortFunction.ByEvolution(characters, mMusicainTypes, mGenres, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the option button click event.
	/// </summary>
	public void NotifyOnOptionButton()
	{
		// Option appears only in the baton button list, so only the baton branch exists.
		AllowClick(false);
		mSortType = GUISortFilterTypes.Option;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByOption(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the level of up button click event.
	/// </summary>
	public void NotifyOnLevelUpButton()
	{
		// Only the baton branch exists; none of the button lists built here include LevelUp.
		AllowClick(false);
		mSortType = GUISortFilterTypes.LevelUp;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);
		if (panelType == PanelType.Baton)
		{
			List<Baton> result =
				GUISortFunction.ByLevelUp(batons, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the soul button click event.
	/// </summary>
	public void NotifyOnSoulButton()
	{
		AllowClick(false);
		mSortType = GUISortFilterTypes.Soul;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);
		if (panelType == PanelType.Phantomkey)
		{
			List<PhantomKey> result =
				GUISortFunction.BySoul(phantomkeys, deck);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the facebook button click event.
	/// </summary>
	public void NotifyOnFacebookButton()
	{
		AllowClick(false);
		guiSound.OkPlaySound(true);

		// This handler sets neither mSortType nor isSelectedSort; it only refreshes the flags and
		// runs the Facebook sort for friend panels.
		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByFacebook(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the level player button click event.
	/// </summary>
	public void NotifyOnLevelPlayerButton()
	{
		AllowClick(false);
		isSelectedSort = true;
		mSortType = GUISortFilterTypes.LevelPlayer;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.Friend)
		{
			if (sortMusicianBallTypesPanel != null)
			{
				mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
			}
			if (sortGenreBallTypesPanel != null)
			{
				mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
			}
			List<FriendData> result =
				GUISortFunction.ByLevelPlayer(friends, mMusicainTypes, mGenres);
			if (onSortCallback != null)
			{
				resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
				onSortCallback(resultData);
			}
		}
		FadeOut();
	}

	/// <summary>
	/// Raises the first button click event.
	/// </summary>
	public void NotifyOnFirstButton()
	{
		AllowClick(false);
		mSortType = GUISortFilterTypes.First;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);

		// First and Last belong to the hall of orchestra panel. The character and phantom key
		// checks are separate, so each list that is present and non-empty gets its own result.
		if (panelType == PanelType.HallOfOrch)
		{
			if (characters != null && characters.Count > 0)
			{
				if (sortMusicianBallTypesPanel != null)
				{
					mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
				}
				if (sortGenreBallTypesPanel != null)
				{
					mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
				}
				List<Character> result =
					GUISortFunction.ByFirst(characters, mMusicainTypes, mGenres, deck);
				if (onSortCallback != null)
				{
					resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
					onSortCallback(resultData);
				}
			}
			// Phantom keys are ordered with no deck or filter arguments.
			if (phantomkeys != null && phantomkeys.Count > 0)
			{
				List<PhantomKey> result =
						GUISortFunction.ByFirst(phantomkeys);
				if (onSortCallback != null)
				{
					resultData = new GUISortResultData(result, mSortType);
					onSortCallback(resultData);
				}
			}
		}
		FadeOut();
	}
	/// <summary>
	/// Raises the last button click event.
	/// </summary>
	public void NotifyOnLastButton()
	{
		AllowClick(false);
		mSortType = GUISortFilterTypes.Last;
		isSelectedSort = true;
		guiSound.OkPlaySound(true);

		if (panelType == PanelType.HallOfOrch)
		{
			if (characters != null && characters.Count > 0)
			{
				if (sortMusicianBallTypesPanel != null)
				{
					mMusicainTypes = sortMusicianBallTypesPanel.FlagsOfMusician;
				}
				if (sortGenreBallTypesPanel != null)
				{
					mGenres = sortGenreBallTypesPanel.FlagsOfGenre;
				}
				List<Character> result =
					GUISortFunction.ByLast(characters, mMusicainTypes, mGenres, deck);
				if (onSortCallback != null)
				{
					resultData = new GUISortResultData(result, mSortType, mMusicainTypes, mGenres);
					onSortCallback(resultData);
				}
			}
			// Mirrors NotifyOnFirstButton, reporting the phantom key list under the Last sort
			// type.
			if (phantomkeys != null && phantomkeys.Count > 0)
			{
				List<PhantomKey> result =
						GUISortFunction.ByLast(phantomkeys);
				if (onSortCallback != null)
				{
					resultData = new GUISortResultData(result, mSortType);
					onSortCallback(resultData);
				}
			}
		}
		FadeOut();
	}
	#endregion

}
