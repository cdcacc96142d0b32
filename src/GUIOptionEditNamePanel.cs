using UnityEngine;

/// <summary>
/// Option page for changing the player's name: the new name is sent to the server and shown on
/// the status bar once accepted.
/// </summary>
public class GUIOptionEditNamePanel : GUIOptionPagePanel {

	public UIInput nameInput;
	public GUIOnMouse2dArea btnOk;

	protected override GUIHeadTitleBarMainPanel.PanelType TitleType {
		get { return GUIHeadTitleBarMainPanel.PanelType.Edit_Name; }
	}

	protected override void SetPageOnStart(){
		nameInput.value = Player.Instance.Username;
		btnOk.onMouseUpInArea = OnOkButtonClick;
	}

	protected override void AllowPageClick(bool _isAllow){
		btnOk.AllowClick(_isAllow);
	}

	/// <summary>
	/// An empty name, or the current one, only returns to the option menu.
	/// </summary>
	void OnOkButtonClick(){
		AllowClick(false);
		myManager.GUIMainSound.OkPlaySound(true);

		string name = nameInput.value.Trim();
		if(name.Length == 0 || name == Player.Instance.Username){
			OnHeadDiscButtonClick();
			return;
		}

		RequestUpdateUsername(name);
	}

	void RequestUpdateUsername(string _name){
		GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
		loadBox.FadeIn(float.MaxValue, false, null);

		GameServiceFactory.Get().UpdateUsername(_name, delegate(string error) {
			loadBox.FadeOut();

			if(error != null){
				ShowRetryPopup(error, delegate() { RequestUpdateUsername(_name); });
			}
			else{
				myManager.PlayerStatusBar.Username = _name;
				OnHeadDiscButtonClick();
			}
		});
	}
}
