using UnityEngine;

/// <summary>
/// Option page for the game's language: the choice is sent to the server and applied to the
/// localization once accepted.
/// </summary>
public class GUIOptionLanguageSettingPanel : GUIOptionPagePanel {

	/// <summary>
	/// Localization language names, one per button in the same order.
	/// </summary>
	public string[] languages = { "English", "Thai" };
	public GUIOnMouse2dArea[] languageButtons;

	protected override GUIHeadTitleBarMainPanel.PanelType TitleType {
		get { return GUIHeadTitleBarMainPanel.PanelType.Language; }
	}

	protected override void SetPageOnStart(){
		for(int i = 0; i < languageButtons.Length; i++){
			string language = languages[i];
			languageButtons[i].onMouseUpInArea = delegate() { OnLanguageClick(language); };
		}
	}

	protected override void AllowPageClick(bool _isAllow){
		foreach(GUIOnMouse2dArea button in languageButtons){
			button.AllowClick(_isAllow);
		}
	}

	/// <summary>
	/// Choosing the language already in use only returns to the option menu.
	/// </summary>
	void OnLanguageClick(string _language){
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);

		if(_language == Localization.language){
			OnHeadDiscButtonClick();
			return;
		}

		RequestUpdateLanguage(_language);
	}

	void RequestUpdateLanguage(string _language){
		GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
		loadBox.FadeIn(float.MaxValue, false, null);

		DynamicSingleton<DataManager>.Instance.UpdateLanguage(SelectLanguage.GetLanguageCode(_language), delegate(string error) {
			loadBox.FadeOut();

			if(error != null){
				ShowRetryPopup(error, delegate() { RequestUpdateLanguage(_language); });
			}
			else{
				Localization.language = _language;
				EventManager.instance.TriggerEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.ChangeLanguage));
				OnHeadDiscButtonClick();
			}
		});
	}
}
