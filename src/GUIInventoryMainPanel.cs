/*
 * Acts as the root of the inventory screen: it builds each sub-panel from a prefab under
 * widgetPanels and keeps the latest instance of each. FadeIn registers this panel with the
 * GUIServiceBackgroundManager singleton, activates it, then creates and fades in the main menu,
 * relaying that menu's start-finished event as its own onStartFinished. FadeOut closes through
 * OnCloseFinished(true). That method hands the close to onCloseFinished if one is set, otherwise
 * sends the manager back to its beginning, and then destroys this panel and clears the manager's
 * reference. myManager is set only in FadeIn, so the close path needs FadeIn to have run.
 */
using System;
using UnityEngine;

public class GUIInventoryMainPanel : MonoBehaviour, GUIIFadeMainPanel
{
	#region widgetRelated

	public Transform widgetPanels;

	public GameObject mainMenuInventPrefab;
	public GameObject musicianItemsPanelPrefab;
	public GameObject phantomkeyItemsPanelPrefab;
	public GameObject batonItemsPanelPrefab;
	public GameObject miscItemsPanelPrefab;
	public GameObject questItemPanelPrefab;
	public GameObject levelupPanelPrefab;
	public GameObject consumePanelPrefab;
	public GameObject evolutionPanelPrefab;
	#endregion

	#region Variables

	private GUIServiceBackgroundManager myManager;

	
	private GUIInventoryMainmenuPanel inventoryMainMenuPanel;
	private GUIInventoryBatonItemsPanel inventoryBatonItemsPanel;
	private GUIInventoryBatonLevelupPanel inventoryBatonLevelUpPanel;
	private GUIInventoryMusicianItemsPanel inventoryMusicianItemsPanel;
	private GUIInventoryMusicianEvolutionPanel inventoryMusicianEvoPanel;
	private GUIInventoryPhantomkeyItemsPanel inventoryPhantomItemsPanel;
	private GUIQuestInventoryPanel inventoryQuestItemPanel;
	private GUISacrificePhantomkeyMainPanel inventorySacrificePhantomPanel;
	private GUIMiscInventoryPanel inventoryMiscPanel;

	#region 악보 / 곡 KEY 용 생성자

	public GUIQuestInventoryPanel InventoryQuestItemPanel { get { return inventoryQuestItemPanel; } }

	#endregion

	public GUIInventoryMainmenuPanel InventoryMainMenuPanel { get { return this.inventoryMainMenuPanel; } }
	public GUIInventoryBatonItemsPanel InventoryBatonItemsPanel { get { return this.inventoryBatonItemsPanel; } }
	public GUIInventoryBatonLevelupPanel InventoryBatonLevelUpPanel { get { return this.inventoryBatonLevelUpPanel; } }
	public GUIInventoryMusicianItemsPanel InventoryMusicianItemsPanel { get { return this.inventoryMusicianItemsPanel; } }
	public GUIInventoryMusicianEvolutionPanel InventoryMusicianEvoPanel { get { return this.inventoryMusicianEvoPanel; } }
	public GUIInventoryPhantomkeyItemsPanel InventoryPhantomItemsPanel { get { return this.inventoryPhantomItemsPanel; } }
	public GUISacrificePhantomkeyMainPanel InventorySacrificePhantomPanel { get { return this.inventorySacrificePhantomPanel; } }
	public GUIMiscInventoryPanel InventoryMiscPanel { get { return this.inventoryMiscPanel; } }

	#endregion

	#region AllPanel Create
	/// <summary>
	/// Each Create method instantiates a fresh copy, moves it onto this panel's layer and
	/// overwrites the stored reference. None of them remove an instance made earlier.
	/// </summary>
	public GUIInventoryMainmenuPanel CreateMainMenu()
	{
		this.inventoryMainMenuPanel = FunctionBeta.CreatePrefab<GUIInventoryMainmenuPanel>(this.mainMenuInventPrefab, this.widgetPanels);
		// NGUITools.SetLayer applies the layer to the object and all its children, so the whole
		// sub-panel is drawn by whichever camera renders this panel.
		NGUITools.SetLayer(this.inventoryMainMenuPanel.gameObject, this.gameObject.layer);

		return this.inventoryMainMenuPanel;
	}
	public GUIInventoryBatonItemsPanel CreateInvectoryBatonItemPanel()
	{
		this.inventoryBatonItemsPanel = FunctionBeta.CreatePrefab<GUIInventoryBatonItemsPanel>(this.batonItemsPanelPrefab, this.widgetPanels);
		NGUITools.SetLayer(this.inventoryBatonItemsPanel.gameObject, this.gameObject.layer);

		return this.inventoryBatonItemsPanel;
	}
	public GUIInventoryBatonLevelupPanel CreateInventoryBatonLevelUpPanel()
	{
		this.inventoryBatonLevelUpPanel = FunctionBeta.CreatePrefab<GUIInventoryBatonLevelupPanel>(this.levelupPanelPrefab, this.widgetPanels);
		NGUITools.SetLayer(this.inventoryBatonLevelUpPanel.gameObject, this.gameObject.layer);

		return this.inventoryBatonLevelUpPanel;
	}
	public GUIInventoryMusicianItemsPanel CreateInventoryMusicianItemPanel()
	{
		this.inventoryMusicianItemsPanel = FunctionBeta.CreatePrefab<GUIInventoryMusicianItemsPanel>(this.musicianItemsPanelPrefab, this.widgetPanels);
		NGUITools.SetLayer(this.inventoryMusicianItemsPanel.gameObject, this.gameObject.layer);

		return this.inventoryMusicianItemsPanel;
	}
	public GUIInventoryMusicianEvolutionPanel CreateInventoryMusicianEvoPanel()
	{
		this.inventoryMusicianEvoPanel = FunctionBeta.CreatePrefab<GUIInventoryMusicianEvolutionPanel>(this.evolutionPanelPrefab, this.widgetPanels);
		NGUITools.SetLayer(this.inventoryMusicianEvoPanel.gameObject, this.gameObject.layer);

		return this.inventoryMusicianEvoPanel;
	}
	public GUIInventoryPhantomkeyItemsPanel CreateInventoryPhantomItemPanel()
	{
		this.inventoryPhantomItemsPanel = FunctionBeta.CreatePrefab<GUIInventoryPhantomkeyItemsPanel>(this.phantomkeyItemsPanelPrefab, this.widgetPanels);
		NGUITools.SetLayer(this.inventoryPhantomItemsPanel.gameObject, this.gameObject.layer);

		return this.inventoryPhantomItemsPanel;
	}
	public GUISacrificePhantomkeyMainPanel CreateInventorySacrificePhantomPanel()
	{
		this.inventorySacrificePhantomPanel = FunctionBeta.CreatePrefab<GUISacrificePhantomkeyMainPanel>(this.consumePanelPrefab, this.widgetPanels);
		NGUITools.SetLayer(this.inventorySacrificePhantomPanel.gameObject, this.gameObject.layer);

		return this.inventorySacrificePhantomPanel;
	}
	public GUIMiscInventoryPanel CreateInventoryMiscPanel()
	{
		this.inventoryMiscPanel = FunctionBeta.CreatePrefab<GUIMiscInventoryPanel>(this.miscItemsPanelPrefab, this.widgetPanels);
		NGUITools.SetLayer(this.inventoryMiscPanel.gameObject, this.gameObject.layer);

		return this.inventoryMiscPanel;
	}
	public GUIQuestInventoryPanel CreateInventoryQuestPanel()
	{
		this.inventoryQuestItemPanel = FunctionBeta.CreatePrefab<GUIQuestInventoryPanel>(this.questItemPanelPrefab, this.widgetPanels);
		NGUITools.SetLayer(this.inventoryQuestItemPanel.gameObject, this.gameObject.layer);

		return this.inventoryQuestItemPanel;
	}

	#endregion

	#region Start, Update, LateUpdate, OnDestroy

	public void FadeIn()
	{
		SetValueOnStart();
	}

	public void FadeOut()
	{
		this.OnCloseFinished(true);
	}

	private void SetValueOnStart()
	{
		// The manager keeps a back-reference to this panel until OnCloseFinished clears it.
		this.myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		this.myManager.InventoryMainPanel = this;

		transform.gameObject.SetActive(true);

		OpenMainmenuPanel();
    }

	void OpenMainmenuPanel()
	{
		// A new main menu is created on every FadeIn, and its fade-in completion is what raises
		// this panel's onStartFinished.
		inventoryMainMenuPanel = CreateMainMenu();
		inventoryMainMenuPanel.onStartFinished = OnStartFinished;
		inventoryMainMenuPanel.FadeIn();
	}

	void OnStartFinished()
	{
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	public System.Action onStartFinished { get; set; }

	public void OnCloseFinished(bool _isToMainmap)
	{
		// An assigned onCloseFinished takes over the whole decision, including where to go next.
		// The manager's BackToBeginning runs only when no handler is set and _isToMainmap is true.
		// With false and no handler, the panel simply closes.
		if (onCloseFinished != null)
		{
			onCloseFinished(_isToMainmap);
		}
		else if (_isToMainmap)
		{
			myManager.BackToBeginning();
		}

		// Destroy takes effect at the end of the frame, so the line below still runs and the
		// manager's reference is cleared.
		Destroy(gameObject);

		myManager.InventoryMainPanel = null;
	}

	/// <summary>
	/// Receives the flag passed to OnCloseFinished; FadeOut always passes true.
	/// </summary>
	public Action<bool> onCloseFinished { get; set; }


	#endregion
}
