/*
 * Animates the enemy HP bar and label from game events. Data_Initialized stores the enemy data and
 * either fills the bar at once or, for a world boss, swaps to the boss bar and shows total damage
 * instead. It must arrive before the damage, cure, death and appear events, which read that data.
 * For normal enemies those events set a flag that Update uses to slide the fill toward HpPercent,
 * timed by the GameController from GameController_Initialized.
 */
using System;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class EnemyHealth : Singleton<EnemyHealth>, IEventListener {
    public GameObject enemyHealthBar;
    public GameObject worldBossHealthBar;

	public float animationSpeed;

	public UISprite hpBar;
	public UILabel hpLabel;
	public TweenScale hpLabelTweenScale;
	public Color worldBossHealthColor;

	/// <summary>
	/// Group separators and no decimals: 12345 shows as 12,345 in a culture that groups with
	/// commas.
	/// </summary>
	string HpStringType = "#,##0";

	EnemyData enemyData;
	bool isPlaying;

	private GameController gameController;

	/// <summary>
	/// Projects the bar's position through the UI camera to the screen, then into world space at
	/// the main camera's |z| distance.
	/// </summary>
	public Vector3 HpPosition3D {
		get {
			var screenPos = UICamera.mainCamera.WorldToScreenPoint(hpBar.cachedTransform.position);
			screenPos.z = Mathf.Abs(Camera.main.transform.position.z);
			return Camera.main.ScreenToWorldPoint(screenPos);
		}
	}

	private void Awake() {
		EventManager.instance.AddListener (this, Events.GameController_Initialized);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.EnemyController_Initialized);
        EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
        EventManager.instance.AddListener(this, Events.Enemy_Cure);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.Enemy_Appear_Animation_Finished);
    }

    #region IEventListener implementation

    public bool HandleEvent(IEvent evt) {
		switch ((Events)Enum.Parse(typeof(Events), evt.GetName())) {
            case Events.Data_Initialized:	
				var data = evt.GetData() as GameContext;
				enemyData = data.EnemyData;

				if (!enemyData.IsWorldBoss)
				{
					// Data that isn't ready leaves the bar and label as they are.
					if (enemyData.IsReady)
					{
						hpBar.fillAmount = enemyData.HpPercent;
						hpLabel.text = enemyData.Hp.ToString(HpStringType);
					}
				}
				else
				{
					hpLabel.color = worldBossHealthColor;
					hpLabel.text = LeaderboardScoreManager.GetTotalDamage().ToString(HpStringType);
                    enemyHealthBar.SetActive(false);
                    worldBossHealthBar.SetActive(true);
				}
				break;
			case Events.Enemy_Appear_Animation_Finished:
			case Events.Enemy_TakeDamage:
			case Events.Enemy_Cure:
			case Events.Enemy_Death:
				if (!enemyData.IsWorldBoss) {
					UpdateHealth ();
				} else {
					hpLabelTweenScale.ResetToBeginning();
					hpLabelTweenScale.enabled = true;
					hpLabel.text = LeaderboardScoreManager.GetTotalDamage().ToString(HpStringType);
				}
				break;
			case Events.GameController_Initialized:
				gameController = evt.GetData() as GameController;
				break;
		}

		return false;
	}

	#endregion

	private void UpdateHealth() {
		isPlaying = true;
	}

	/// <summary>
	/// Fill moves animationSpeed per second of game time and is clamped at the target, so the
	/// equality test ends the animation. E.g. fill 0.8, target 0.5, speed 2 and 0.1 s frames give
	/// 0.6, then 0.4 clamped to 0.5. The label shows MaxHp scaled by fill and floored (600 for
	/// MaxHp 1000 at 0.6); the exact Hp replaces it at the end.
	/// </summary>
	void Update() {
		if (isPlaying) {
			var targetFillAmount = enemyData.HpPercent;
			var fillAmount = hpBar.fillAmount;
			if (fillAmount != targetFillAmount) {
				if (fillAmount > targetFillAmount) {
					fillAmount -= gameController.Timer.deltaTime * animationSpeed;
					if (fillAmount < targetFillAmount) {
						fillAmount = targetFillAmount;
					}
				} else {
					fillAmount += gameController.Timer.deltaTime * animationSpeed;
					if (fillAmount > targetFillAmount) {
						fillAmount = targetFillAmount;
					}
				}
				hpBar.fillAmount = fillAmount;
				hpLabel.text = Mathf.FloorToInt(Mathf.Lerp(0, enemyData.MaxHp, fillAmount)).ToString(HpStringType);
			} else {
				isPlaying = false;
				hpLabel.text = enemyData.Hp.ToString(HpStringType);
			}
		}
	}

}
