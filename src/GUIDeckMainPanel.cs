/*
 * Hosts the deck-editing screen and the context it was opened with. Each FadeIn overload records a
 * MenuType, the selected deck from SceneLoader, and the stage or leaderboard with its fixed-cost
 * rule. It then calls SetValueOnStart, which registers this panel with the background manager,
 * parks the detail view and the lets button at their right-hand positions, and creates and fades
 * in the deck tab panel. Callers later slide those two widgets between five configured positions
 * with the Move methods. Callers also spawn sub-panels through the Create methods, which keep the
 * newest instance for the matching properties. OnCloseFinished destroys the panel and passes the
 * close result on.
 */
using System;
using UnityEngine;

public class GUIDeckMainPanel : MonoBehaviour, GUIIFadeMainPanel
{
	public enum MenuType
	{
		Deck,
		Band,
		Game,
		WorldBoss,
	}

	/// <summary>
	/// Each FadeIn overload sets this before SetValueOnStart, which branches on it: the
	/// parameterless overload gives Band, the stage overloads give Deck, and the leaderboard
	/// overload gives WorldBoss.
	/// </summary>
	private MenuType menuType;

	private GUIServiceBackgroundManager myManager;

	/// <summary>
	/// Index of the selected deck, taken from SceneLoader at FadeIn and writable through Deck;
	/// GetSelectBatonReputation reads it.
	/// </summary>
	private int mDeck;
	
	/// <summary>
	/// Each FadeIn assigns only the context fields its parameters supply and leaves the rest as
	/// they were.
	/// </summary>
	private Region mRegion;
	private Stage mStage;
	private WorldBossLeaderboard mWorldBoss;
	private EventStage mEventStage;
	private SideStoryStage mSideStoryStage;
	/// <summary>
	/// Copied from the stage when one is passed; Band and WorldBoss set false and 0.
	/// </summary>
	private bool isFixedCost;
	private int fixedCost;

	private GUIDetailDeckData detailDeckData;

	private GUIDeckTabMainPanel deckTabMainPanel;
	private GUIDeckSelectMusicianPanel selectMusicianPanel;
	private GUIDeckSelectBatonPanel selectBatonPanel;
	private GUIDeckSelectPhantomkeyPanel selectPhantomkeyPanel;
	private GUIDeckSelectFeaturingPanel selectFeaturingPanel;
	private GUISacrificePhantomkeyMainPanel consumePanel;
	private GUIInventoryMusicianEvolutionPanel evolutionPanel;
	private GUIInventoryBatonLevelupPanel levelupPanel;

	/// <summary>
	/// Parent transform under which every Create method places its new sub-panel.
	/// </summary>
	public Transform widgetPanels;

	public TweenPosition detailDataMoved;
	public TweenPosition btnLetsMoved;

	public GUIFiveDirectionMoveValue detailDataMoveValue;
	public GUIFiveDirectionMoveValue btnLetsMoveValue;

	public GameObject deckTabPrefab;
	public GameObject selectMusicianPanelPreab;
	public GameObject selectBatonPanelPrefab;

	public GameObject selectPhantomkeyPanelPrefab;
	public GameObject selectFeaturingPanelPrefab;
	public GameObject consumePanelPrefab;

	public GameObject evolutionPanelPrefab;
	public GameObject levelupPanelPrefab;

	public System.Action onStartFinished { get; set; }
	public System.Action<bool> onCloseFinished { get; set; }

	/// <summary>
	/// Setting the two widgets to their right positions here lets a later fade-in Move slide them
	/// from the right to the center. Deck falls through to Band, so both share the WorldBoss path
	/// of fading in the tab panel with its completion wired to OnStartFinished. Game only calls
	/// SetValueOnGameType, whose body is empty. Any other value logs and throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	private void SetValueOnStart()
	{
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		myManager.DeckMainPanel = this;

		detailDataMoved.transform.localPosition = detailDataMoveValue.right;
		btnLetsMoved.transform.localPosition = btnLetsMoveValue.right;

		GUIDeckTabMainPanel panel = CreateDeckTabMainPanel();

		transform.gameObject.SetActive(true);

		detailDeckData = GUIDetailDeckData.Init();
		
		switch (menuType)
		{
		case MenuType.Deck:

		case MenuType.Band:
			panel.onStartFinished = OnStartFinished;
			panel.FadeIn();
			break;

		case MenuType.Game:
			SetValueOnGameType();
			break;

		case MenuType.WorldBoss:
			panel.onStartFinished = OnStartFinished;
			panel.FadeIn();
			break;

		default:
			Debug.Log("gui deck main panel case not match !!");
			throw new ArgumentOutOfRangeException();
		}
	}

	private void SetValueOnGameType()
	{
	}
	
	/// <summary>
	/// Opens in Band mode, with no stage and no fixed cost.
	/// </summary>
	public void FadeIn()
	{
		menuType = MenuType.Band;

		mDeck = DynamicSingleton<SceneLoader>.Instance.SelectedDeck;
		isFixedCost = false;
		fixedCost = 0;

		SetValueOnStart();
	}
	
	/// <summary>
	/// Opens for a regular stage, taking the fixed-cost rule from it; the EventStage and
	/// SideStoryStage overloads below do the same with their own field.
	/// </summary>
	public void FadeIn(Region _region, Stage _stage)
	{
		menuType = MenuType.Deck;
		
		mRegion = _region;
		mStage = _stage;

		mDeck = DynamicSingleton<SceneLoader>.Instance.SelectedDeck;
		isFixedCost = _stage.IsFixedCost;
		fixedCost = _stage.FixedCost;

		SetValueOnStart();
	}
	
	public void FadeIn(Region _region, EventStage _stage)
	{
		menuType = MenuType.Deck;
		
		mRegion = _region;
		mEventStage = _stage;

		mDeck = DynamicSingleton<SceneLoader>.Instance.SelectedDeck;
		isFixedCost = _stage.IsFixedCost;
		fixedCost = _stage.FixedCost;

		SetValueOnStart();
	}

	public void FadeIn(Region _region, SideStoryStage _stage)
	{
		menuType = MenuType.Deck;
		
		mRegion = _region;
		mSideStoryStage = _stage;
		
		mDeck = DynamicSingleton<SceneLoader>.Instance.SelectedDeck;
		isFixedCost = _stage.IsFixedCost;
		fixedCost = _stage.FixedCost;

		SetValueOnStart();
	}
	
	/// <summary>
	/// Opens in WorldBoss mode for a leaderboard, with no fixed cost.
	/// </summary>
	public void FadeIn(WorldBossLeaderboard _leaderboard)
	{
		menuType = MenuType.WorldBoss;

		mWorldBoss = _leaderboard;

		mDeck = DynamicSingleton<SceneLoader>.Instance.SelectedDeck;
		isFixedCost = false;
		fixedCost = 0;

		SetValueOnStart();
	}
	
	/// <summary>
	/// Fade-in slides the detail view from its right position to its center with the In timing, and
	/// fade-out reverses it with the Out timing.
	/// </summary>
	public void MoveDetialDataOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback = null)
	{
		if (_isFadeIn)
		{
			MoveDetialDataOnTween(detailDataMoveValue.durationIn, detailDataMoveValue.delayIn, detailDataMoveValue.curveIn, detailDataMoveValue.right, detailDataMoveValue.center, _callback);
		}
		else
		{
			MoveDetialDataOnTween(detailDataMoveValue.durationOut, detailDataMoveValue.delayOut, detailDataMoveValue.curveOut, detailDataMoveValue.center, detailDataMoveValue.right, _callback);
		}
	}
	
	/// <summary>
	/// Resolves the direction names to positions from the detail-data table, picked by passing
	/// DetailDeckData as the selector.
	/// </summary>
	public void MoveDetialDataOnTween(float _duration, float _delay, AnimationCurve _curve, GUIDirection _from, GUIDirection _to, Action _callback = null)
	{
		var fromDirection = GetPositionDirection(_from, DetailDeckData);
		var toDirection = GetPositionDirection(_to, DetailDeckData);
		
		MoveDetialDataOnTween(_duration, _delay, _curve, fromDirection, toDirection, _callback);
	}
	
	/// <summary>
	/// Clears earlier finish listeners so only this callback fires, reactivates the object if it is
	/// hidden, and restarts the tween from _from.
	/// </summary>
	public void MoveDetialDataOnTween(float _duration, float _delay, AnimationCurve _curve, Vector3 _from, Vector3 _to, Action _callback = null)
	{
		if (detailDataMoved.onFinished.Count > 0)
		{
			detailDataMoved.onFinished.Clear();
		}
		
		EventDelegate.Callback method = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};

		if (!detailDataMoved.gameObject.activeSelf)
		{
			detailDataMoved.gameObject.SetActive(true);
		}

		detailDataMoved.enabled = true;
		
		detailDataMoved.duration = _duration;
		detailDataMoved.delay = _delay;
		
		detailDataMoved.animationCurve = _curve;
		detailDataMoved.from = _from;
		detailDataMoved.to = _to;
		
		detailDataMoved.ResetToBeginning();

		detailDataMoved.AddOnFinished(method);
	}

	/// <summary>
	/// Same right-to-center and center-to-right slides as the detail view, using the lets-button
	/// timing and positions.
	/// </summary>
	public void MoveButtonLetsOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (_isFadeIn)
		{
			MoveButtonLetsOnTween(btnLetsMoveValue.durationIn, btnLetsMoveValue.delayIn, btnLetsMoveValue.curveIn, btnLetsMoveValue.right, btnLetsMoveValue.center, _callback);
		}
		else
		{
			MoveButtonLetsOnTween(btnLetsMoveValue.durationOut, btnLetsMoveValue.delayOut, btnLetsMoveValue.curveOut, btnLetsMoveValue.center, btnLetsMoveValue.right, _callback);
		}
	}
	
	/// <summary>
	/// Passes LetsButtonDeck as the selector; any object that is not a GUIDetailDeckData selects
	/// the button table.
	/// </summary>
	public void MoveButtonLetsOnTween(float _duration, float _delay, AnimationCurve _curve, GUIDirection _from, GUIDirection _to, Action _callback = null)
	{
		var fromDirection = GetPositionDirection(_from, LetsButtonDeck);
		var toDirection = GetPositionDirection(_to, LetsButtonDeck);
		
		MoveButtonLetsOnTween(_duration, _delay, _curve, fromDirection, toDirection, _callback);
	}
	
	/// <summary>
	/// Same sequence as the detail-data tween: clear listeners, ensure the object is active,
	/// configure, restart, then attach the callback.
	/// </summary>
	public void MoveButtonLetsOnTween(float _duration, float _delay, AnimationCurve _curve, Vector3 _from, Vector3 _to, Action _callback = null)
	{
		if (btnLetsMoved.onFinished.Count > 0)
		{
			btnLetsMoved.onFinished.Clear();
		}
		
		EventDelegate.Callback method = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		if (!btnLetsMoved.gameObject.activeSelf)
		{
			btnLetsMoved.gameObject.SetActive(true);
		}
		
		btnLetsMoved.enabled = true;
		
		btnLetsMoved.duration = _duration;
		btnLetsMoved.delay = _delay;
		
		btnLetsMoved.animationCurve = _curve;
		btnLetsMoved.from = _from;
		btnLetsMoved.to = _to;
		
		btnLetsMoved.ResetToBeginning();
		
		btnLetsMoved.AddOnFinished(method);
	}

	/// <summary>
	/// The runtime type of _obj only chooses which position table to read. A null object fails the
	/// `is` test and so reads the button table. A direction outside the five named ones logs and
	/// throws ArgumentOutOfRangeException.
	/// </summary>
	private Vector3 GetPositionDirection(GUIDirection _direction, object _obj)
	{
		Vector3 position;
		
		if (_obj is GUIDetailDeckData)
		{
			switch (_direction)
			{
			case GUIDirection.Left:
				position = detailDataMoveValue.left;
				break;
			case GUIDirection.Center:
				position = detailDataMoveValue.center;
				break;
			case GUIDirection.Right:
				position = detailDataMoveValue.right;
				break;
			case GUIDirection.Top:
				position = detailDataMoveValue.top;
				break;
			case GUIDirection.Bottom:
				position = detailDataMoveValue.bottom;
				break;
			default:
				Debug.Log("case not match!!");
				throw new ArgumentOutOfRangeException();
			}
		}
		else
		{
			switch (_direction)
			{
			case GUIDirection.Left:
				position = btnLetsMoveValue.left;
				break;
			case GUIDirection.Center:
				position = btnLetsMoveValue.center;
				break;
			case GUIDirection.Right:
				position = btnLetsMoveValue.right;
				break;
			case GUIDirection.Top:
				position = btnLetsMoveValue.top;
				break;
			case GUIDirection.Bottom:
				position = btnLetsMoveValue.bottom;
				break;
			default:
				Debug.Log("case not match!!");
				throw new ArgumentOutOfRangeException();
			}
		}
		
		return position;
	}
	
	private void OnStartFinished()
	{
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	/// <summary>
	/// Unity defers Destroy to the end of the frame, so the callback below still runs on this
	/// instance; the flag is passed through unchanged.
	/// </summary>
	public void OnCloseFinished(bool _isTomainmap)
	{
		Destroy(gameObject);

		if (onCloseFinished != null)
		{
			onCloseFinished(_isTomainmap);
		}
	}

	/// <summary>
	/// Each call instantiates a new tab panel under widgetPanels, moves it to this panel's layer,
	/// and replaces the stored reference. The other Create methods below follow the same pattern
	/// for their own prefab and field.
	/// </summary>
	public GUIDeckTabMainPanel CreateDeckTabMainPanel()
	{
		deckTabMainPanel = FunctionBeta.CreatePrefab<GUIDeckTabMainPanel>(deckTabPrefab, widgetPanels);
		NGUITools.SetLayer(deckTabMainPanel.gameObject, gameObject.layer);

		return deckTabMainPanel;
	}
	
	public GUIDeckSelectMusicianPanel CreateSelectMusicianPanel()
	{
		selectMusicianPanel = FunctionBeta.CreatePrefab<GUIDeckSelectMusicianPanel>(selectMusicianPanelPreab, widgetPanels);
		NGUITools.SetLayer(selectMusicianPanel.gameObject, gameObject.layer);
		
		return selectMusicianPanel;
	}
	
	public GUIDeckSelectBatonPanel CreateSelectBatonPanel()
	{
		selectBatonPanel = FunctionBeta.CreatePrefab<GUIDeckSelectBatonPanel>(selectBatonPanelPrefab, widgetPanels);
		NGUITools.SetLayer(selectBatonPanel.gameObject, gameObject.layer);
		
		return selectBatonPanel;
	}
	
	public GUIDeckSelectPhantomkeyPanel CreateSelectPhantomkeyPanel()
	{
		selectPhantomkeyPanel = FunctionBeta.CreatePrefab<GUIDeckSelectPhantomkeyPanel>(selectPhantomkeyPanelPrefab, widgetPanels);
		NGUITools.SetLayer(selectPhantomkeyPanel.gameObject, gameObject.layer);
		
		return selectPhantomkeyPanel;
	}

	public GUIDeckSelectFeaturingPanel CreateSelectFeaturingPanel()
	{
		selectFeaturingPanel = FunctionBeta.CreatePrefab<GUIDeckSelectFeaturingPanel>(selectFeaturingPanelPrefab, widgetPanels);
		NGUITools.SetLayer(selectFeaturingPanel.gameObject, gameObject.layer);

		return selectFeaturingPanel;
	}

	public GUISacrificePhantomkeyMainPanel CreateConsumePanel()
	{
		consumePanel = FunctionBeta.CreatePrefab<GUISacrificePhantomkeyMainPanel>(consumePanelPrefab, widgetPanels);
		NGUITools.SetLayer(consumePanel.gameObject, gameObject.layer);

		return consumePanel;
	}

	public GUIInventoryMusicianEvolutionPanel CreateEvolutionPanel()
	{
		evolutionPanel = FunctionBeta.CreatePrefab<GUIInventoryMusicianEvolutionPanel>(evolutionPanelPrefab, widgetPanels);
		NGUITools.SetLayer(evolutionPanel.gameObject, gameObject.layer);

		return evolutionPanel;
	}

	public GUIInventoryBatonLevelupPanel CreateLevelupPanel()
	{
		levelupPanel = FunctionBeta.CreatePrefab<GUIInventoryBatonLevelupPanel>(levelupPanelPrefab, widgetPanels);
		NGUITools.SetLayer(levelupPanel.gameObject, gameObject.layer);
		
		return levelupPanel;
	}

	public int Deck
	{
		get { return mDeck; }
		set { mDeck = value; }
	}

	public MenuType Type
	{
		get { return menuType; }
	}

	public WorldBossLeaderboard WorldBoss
	{
		get { return mWorldBoss; }
	}

	public Region Region
	{
		get { return mRegion; }
	}
	
	public Stage Stage
	{
		get { return mStage; }
	}

	public EventStage MyEventStage
	{
		get { return mEventStage; }
	}

	public SideStoryStage MySideStoryStage
	{
		get { return mSideStoryStage; }
	}

	public bool IsFixedCost
	{
		get { return isFixedCost; }
	}

	public int FixedCost
	{
		get { return fixedCost; }
	}

	public GUIDetailDeckData DetailDeckData
	{
		get { return detailDeckData; }
	}
	
	/// <summary>
	/// Looks up the button component on the moved object on every access; it is not cached.
	/// </summary>
	public GUIDeckLetsButton LetsButtonDeck
	{
		get { return btnLetsMoved.GetComponent<GUIDeckLetsButton>(); }
	}

	/// <summary>
	/// Sums Star over the inventory items that FindByDeck returns for the current deck, for example
	/// 3, 4 and 5 give 12, and no items give 0.
	/// </summary>
	public int GetSelectBatonReputation
	{
		get
		{
			var res = 0;
			var batons = DynamicSingleton<DataManager>.Instance.Inventory.FindByDeck(Deck);

			foreach (var baton in batons)
			{
				res += baton.Star;
			}

			return res;
		}
	}

	public GUIDeckTabMainPanel DeckTabMainPanel
	{
		get { return deckTabMainPanel; }
	}
	
	public GUIDeckSelectMusicianPanel SelectMusicianPanel
	{
		get { return selectMusicianPanel; }
	}
	
	public GUIDeckSelectBatonPanel SelectBatonPanel
	{
		get { return selectBatonPanel; }
	}
	
	public GUIDeckSelectPhantomkeyPanel SelectPhantomkeyPanel
	{
		get { return selectPhantomkeyPanel; }
	}

	public GUIDeckSelectFeaturingPanel SelectFeaturingPanel
	{
		get { return selectFeaturingPanel; }
	}

	public GUISacrificePhantomkeyMainPanel ConsumePanel
	{
		get { return consumePanel; }
	}

	public GUIInventoryMusicianEvolutionPanel EvolutionPanel
	{
		get { return evolutionPanel; }
	}

	public GUIInventoryBatonLevelupPanel LevelupPanel
	{
		get { return levelupPanel; }
	}
}
