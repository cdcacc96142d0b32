/*
 * Shows up to four leaderboard prize popups one after another: world boss rank, world boss damage,
 * spending, then max combo. Each step checks its reward data in DataManager. When the data is
 * present, the step creates a prize panel under widgetPanels and chains the next step to that
 * panel's close callback; when the data is null, it jumps straight to the next step. After the
 * last step, this panel reports that it has closed and destroys itself.
 */
using System;
using UnityEngine;

public class GUILeaderboardAnnouncedMainPanel : MonoBehaviour, GUIIFadeMainPanel
{
	public Transform widgetPanels;

	public GameObject worldbossPrizePanelPrefab;

	public GameObject worldbossDamagePrizePanelPrefab;

	/// <summary>
	/// Forwarded only from the world boss rank panel, so it is raised only when that reward exists.
	/// </summary>
	public Action onStartFinished
	{
		get;
		set;
	}

	public Action<bool> onCloseFinished
	{
		get;
		set;
	}

	public void FadeIn()
	{
		this.SetValueOnStart();
	}

	/// <summary>
	/// Reports closing and destroys this panel without walking through the remaining steps.
	/// </summary>
	public void FadeOut()
	{
		this.OnCloseFinished(true);
	}

	private void SetValueOnStart()
	{
		base.transform.gameObject.SetActive(true);
		this.OpenWorldbossPrizePanel();
	}

	private void OpenWorldbossPrizePanel()
	{
		if (DynamicSingleton<DataManager>.Instance.WorldBossRankRewarded != null)
		{
			GUIWorldBossPrizePanel guiworldBossPrizePanel = FunctionBeta.CreatePrefab<GUIWorldBossPrizePanel>(this.worldbossPrizePanelPrefab, this.widgetPanels);
			// Puts the new panel and its children on this panel's layer.
			NGUITools.SetLayer(guiworldBossPrizePanel.gameObject, base.gameObject.layer);
			guiworldBossPrizePanel.onStartFinished = new Action(this.OnStartFinished);
			guiworldBossPrizePanel.onCloseFinished = new Action(this.OpenDamagePrizePanel);
			guiworldBossPrizePanel.FadeIn(GUIWorldBossPrizePanel.PrizeType.Worldboss);
			Debug.Log("worldboss rank reward is has ");
		}
		else
		{
			Debug.Log("worldboss rank reward is null ");
			this.OpenDamagePrizePanel();
		}
	}

	private void OpenDamagePrizePanel()
	{
		if (DynamicSingleton<DataManager>.Instance.WorldBossGlobalRewarded != null)
		{
			Debug.Log("worldboss global reward has ");
			GUIWorldbossDamagePrizePanel guiworldbossDamagePrizePanel = FunctionBeta.CreatePrefab<GUIWorldbossDamagePrizePanel>(this.worldbossDamagePrizePanelPrefab, this.widgetPanels);
			NGUITools.SetLayer(guiworldbossDamagePrizePanel.gameObject, base.gameObject.layer);
			guiworldbossDamagePrizePanel.onCloseFinished = new Action(this.OpenSpendingPrizePanel);
			guiworldbossDamagePrizePanel.FadeIn();
		}
		else
		{
			Debug.Log("worldboss global reward is null ");
			this.OpenSpendingPrizePanel();
		}
	}

	private void OpenSpendingPrizePanel()
	{
		if (DynamicSingleton<DataManager>.Instance.SpentLeaderboardRewarded != null)
		{
			// The spending prize reuses the world boss prize prefab and is told apart only by its
			// PrizeType.
			GUIWorldBossPrizePanel guiworldBossPrizePanel = FunctionBeta.CreatePrefab<GUIWorldBossPrizePanel>(this.worldbossPrizePanelPrefab, this.widgetPanels);
			NGUITools.SetLayer(guiworldBossPrizePanel.gameObject, base.gameObject.layer);
			guiworldBossPrizePanel.onCloseFinished = new Action(this.OpenMaxComboPrizePanel);
			guiworldBossPrizePanel.FadeIn(GUIWorldBossPrizePanel.PrizeType.Spending);
		}
		else
		{
			this.OpenMaxComboPrizePanel();
		}
	}

	private void OpenMaxComboPrizePanel()
	{
		if (DynamicSingleton<DataManager>.Instance.ComboLeaderboardRewarded != null)
		{
			GUIWorldBossPrizePanel guiworldBossPrizePanel = FunctionBeta.CreatePrefab<GUIWorldBossPrizePanel>(this.worldbossPrizePanelPrefab, this.widgetPanels);
			NGUITools.SetLayer(guiworldBossPrizePanel.gameObject, base.gameObject.layer);
			guiworldBossPrizePanel.onCloseFinished = new Action(delegate
			{
				this.OnCloseFinished(true);
			});
			guiworldBossPrizePanel.FadeIn(GUIWorldBossPrizePanel.PrizeType.MaxCombo);
		}
		else
		{
			Debug.Log("Combo Leaderboard Reward is Null !!");
			this.OnCloseFinished(true);
		}
	}

	private void OnStartFinished()
	{
		if (this.onStartFinished != null)
		{
			this.onStartFinished();
		}
	}

	/// <summary>
	/// The flag is passed straight through to the listener; every call inside this class passes
	/// true.
	/// </summary>
	public void OnCloseFinished(bool _isTomainmap)
	{
		if (this.onCloseFinished != null)
		{
			this.onCloseFinished(_isTomainmap);
		}
		// Destroy is requested only after the listener has run.
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
