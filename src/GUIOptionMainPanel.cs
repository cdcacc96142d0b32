using UnityEngine;

/// <summary>
/// Root of the options screen: builds the option menu on fade-in under widgetPanels and registers
/// itself with the background manager while open, so the option pages can close the screen.
/// </summary>
public class GUIOptionMainPanel : MonoBehaviour, GUIIFadeMainPanel {
	public Transform widgetPanels;
	public GameObject mainmenuPanelPrefab;

	public System.Action onStartFinished { get; set; }
	public System.Action<bool> onCloseFinished { get; set; }

	public void FadeIn()
	{
		Singleton<GUIServiceBackgroundManager>.Instance.OptionMainPanel = this;

		GUIOptionMenuPanel mainMenu = FunctionBeta.CreatePrefab<GUIOptionMenuPanel>(mainmenuPanelPrefab, widgetPanels);
		NGUITools.SetLayer(mainMenu.gameObject, gameObject.layer);

		gameObject.SetActive(true);
		mainMenu.FadeIn();
	}

	/// <summary>
	/// Closing the options always returns to the main map.
	/// </summary>
	public void FadeOut()
	{
		OnCloseFinished(true);
	}

	/// <summary>
	/// Called by the option menu once it has first faded in.
	/// </summary>
	public void OnStartFinished()
	{
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	private void OnCloseFinished(bool _isTomainmap)
	{
		Destroy(gameObject);
		Singleton<GUIServiceBackgroundManager>.Instance.OptionMainPanel = null;

		if (onCloseFinished != null)
		{
			onCloseFinished(_isTomainmap);
		}
		else if (_isTomainmap)
		{
			Singleton<GUIServiceBackgroundManager>.Instance.BackToBeginning();
		}
	}
}
