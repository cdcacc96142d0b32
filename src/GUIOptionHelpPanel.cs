using UnityEngine;

/// <summary>
/// Option page listing the help topics; a topic opens the rules panel, which comes back here.
/// </summary>
public class GUIOptionHelpPanel : GUIOptionPagePanel {
	/// <summary>
	/// The help pages; each opens the rules panel with its own text.
	/// </summary>
	public enum MenuType
	{
		Battle_Rules
	}

	/// <summary>
	/// One button per MenuType, in its order.
	/// </summary>
	public GUIOnMouse2dArea[] menuButtons;
	public GameObject rulesPanelPrefab;

	protected override GUIHeadTitleBarMainPanel.PanelType TitleType {
		get { return GUIHeadTitleBarMainPanel.PanelType.Help_; }
	}

	public void FadeBack(){
		SetValueOnStart();
	}

	protected override void SetPageOnStart(){
		for(int i = 0; i < menuButtons.Length; i++){
			MenuType type = (MenuType)i;
			menuButtons[i].onMouseUpInArea = delegate() { OnMenuClick(type); };
		}
	}

	protected override void AllowPageClick(bool _isAllow){
		foreach(GUIOnMouse2dArea button in menuButtons){
			button.AllowClick(_isAllow);
		}
	}

	/// <summary>
	/// The topic's text is the localized value keyed by its lower-case name.
	/// </summary>
	void OnMenuClick(MenuType _type){
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);

		GUIOptionRulesHelpPanel rules = FunctionBeta.CreatePrefab<GUIOptionRulesHelpPanel>(rulesPanelPrefab, transform.parent);
		NGUITools.SetLayer(rules.gameObject, gameObject.layer);
		rules.tContentValue = Localization.Get(_type.ToString().ToLower());

		onInsideCloseFinished = delegate() { rules.FadeIn(_type); };

		FadeOut();
	}
}
