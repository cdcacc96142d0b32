/*
 * Hosts the friend feature's sub-panels and controls how the whole feature opens and closes.
 * FadeIn registers this panel with the background manager, creates the main menu under
 * widgetPanels, activates this object and fades the menu in. Each Create method instantiates one
 * prefab under widgetPanels, copies this object's layer onto it, and keeps the new instance for
 * the matching getter. FadeOut plays nothing: it destroys this object and then either hands the
 * result to onCloseFinished or, with no handler, returns to the beginning.
 */
using UnityEngine;
using System;



public class GUIFriendMainPanel : MonoBehaviour, GUIIFadeMainPanel {
	//Work Panel
	public Transform widgetPanels;
	//Mainmenu prefab panel
	public GameObject mainmenuPanelPrefab;
	//Musician Share panel
	public GameObject musicianSharePanelPrefab;
	//Search ID panel
	public GameObject searchIDPanelPrefab;
	//Friend list Game panel
	public GameObject friendListPanelPrefab;
	//Friend Facebook panel
	public GameObject facebookFriendPanelPrefab;
	//Friend Request panel
	public GameObject requestFriendPanelPrefab;
	//Friend Message Request panel
	public GameObject msgFriendPanelPrefab;
	
	/// <summary>
	/// Each field holds the instance most recently made by the matching Create method and stays
	/// null until that method runs.
	/// </summary>
	private GUIFriendMainmenuPanel 		friendMainMenuPanel;
	private GUIFriendMusicianSharedPanel musicianSharePanel;
	private GUIFriendSearchIDPanel		searchIDPanel;
	private GUIFriendGameFriendListPanel friendListPanel;
	private GUIFriendFacebookFriendListPanel facebookFriendPanel;
	private GUIFriendRequestFriendListPanel requestFriendPanel;
	private GUIFriendMsgDisplayPanel	msgFriendPanel;
	
	/// <summary>
	/// Raises the start finished event.
	/// </summary>
	public System.Action 	onStartFinished { get; set; }
	/// <summary>
	/// Raises the close finished event.
	/// </summary>
	public System.Action<bool>	onCloseFinished { get; set; }

	/// <summary>
	/// Registration comes first so the manager can reach this panel while the menu is built. The
	/// object is activated before FadeIn so the new child menu is active in the hierarchy when its
	/// fade starts.
	/// </summary>
	private void SetValueOnStart() {
		Singleton<GUIServiceBackgroundManager>.Instance.FriendMainPanel = this;
		GUIFriendMainmenuPanel mainMenu = CreateMainmenuPanel();
		gameObject.SetActive(true);
		mainMenu.FadeIn();
	}

	#region Fade Action
	public void FadeIn()
	{
		SetValueOnStart();
	}

	/// <summary>
	/// No closing animation runs; closing is immediate and always passes true, meaning go back to
	/// the main map.
	/// </summary>
	public void FadeOut()
	{
		OnCloseFinished(true);
	}
	#endregion


	/// <summary>
	/// Safe to call with no handler assigned; it then does nothing.
	/// </summary>
	public void OnStartFinished() {
		if(onStartFinished != null) {
			onStartFinished();
		}
	}
	
	/// <summary>
	/// Unity defers Destroy to the end of the frame, so the callback below still runs. With no
	/// handler, true returns to the beginning and false only destroys the panel.
	/// </summary>
	public void OnCloseFinished(bool _isTomainmap) {
		Destroy(gameObject);
		if( onCloseFinished != null ) {
			onCloseFinished(_isTomainmap);
		} else {
			if (_isTomainmap == true) {
				Singleton<GUIServiceBackgroundManager>.Instance.BackToBeginning();
			}
		}
	}

	#region PanelCreator
	/// <summary>
	/// Every Create method follows the same pattern. NGUITools.SetLayer applies the layer to the
	/// whole instantiated hierarchy so the same camera draws it. Calling a Create method again
	/// makes another instance and replaces the stored reference.
	/// </summary>
	public GUIFriendMainmenuPanel CreateMainmenuPanel() {
		friendMainMenuPanel = FunctionBeta.CreatePrefab<GUIFriendMainmenuPanel>(mainmenuPanelPrefab, widgetPanels);
		NGUITools.SetLayer(friendMainMenuPanel.gameObject, gameObject.layer);
		return friendMainMenuPanel;
	}
	
	public GUIFriendMusicianSharedPanel CreateMusicianSharePanel() {
		musicianSharePanel = FunctionBeta.CreatePrefab<GUIFriendMusicianSharedPanel>(musicianSharePanelPrefab, widgetPanels);
		NGUITools.SetLayer(musicianSharePanel.gameObject, gameObject.layer);
		return musicianSharePanel;
	}
	
	public GUIFriendSearchIDPanel CreateSearchIDPanel() {
		searchIDPanel = FunctionBeta.CreatePrefab<GUIFriendSearchIDPanel>(searchIDPanelPrefab, widgetPanels);
		NGUITools.SetLayer(searchIDPanel.gameObject, gameObject.layer);
		return searchIDPanel;
	}
	
	public GUIFriendGameFriendListPanel CreateFriendListPanel() {
		friendListPanel = FunctionBeta.CreatePrefab<GUIFriendGameFriendListPanel>(friendListPanelPrefab, widgetPanels);
		NGUITools.SetLayer(friendListPanel.gameObject, gameObject.layer);
		return friendListPanel;
	}

	public GUIFriendFacebookFriendListPanel CreateFacebookFriendPanel() {
		facebookFriendPanel = FunctionBeta.CreatePrefab<GUIFriendFacebookFriendListPanel>(facebookFriendPanelPrefab, widgetPanels);
		NGUITools.SetLayer(facebookFriendPanel.gameObject, gameObject.layer);
		return facebookFriendPanel;
	}

	public GUIFriendRequestFriendListPanel CreateRequestFriendPanel() {
		requestFriendPanel = FunctionBeta.CreatePrefab<GUIFriendRequestFriendListPanel>(requestFriendPanelPrefab, widgetPanels);
		NGUITools.SetLayer(requestFriendPanel.gameObject, gameObject.layer);
		return requestFriendPanel;
	}

	public GUIFriendMsgDisplayPanel CreateMsgFriendPanel() {
		msgFriendPanel = FunctionBeta.CreatePrefab<GUIFriendMsgDisplayPanel>(msgFriendPanelPrefab, widgetPanels);
		NGUITools.SetLayer(msgFriendPanel.gameObject, gameObject.layer);
		return msgFriendPanel;
	}
	#endregion
	#region Get Set Value
	/// <summary>
	/// These getters return null until the matching Create method has been called.
	/// </summary>
	public GUIFriendMainmenuPanel FriendMainMenuPanel {
		get { return friendMainMenuPanel; }
	}
	
	public GUIFriendMusicianSharedPanel MusicianSharePanel {
		get { return musicianSharePanel; }
	}
	
	public GUIFriendSearchIDPanel SearchIDPanel {
		get { return searchIDPanel; }
	}
	
	public GUIFriendGameFriendListPanel FriendListPanel {
		get { return friendListPanel; }
	}

	public GUIFriendFacebookFriendListPanel FacebookFriendPanel {
		get { return facebookFriendPanel; }
	}

	public GUIFriendRequestFriendListPanel RequestFriendPanel {
		get { return requestFriendPanel; }
	}

	public GUIFriendMsgDisplayPanel MsgFriendPanel {
		get { return msgFriendPanel; }
	}
	#endregion
}
