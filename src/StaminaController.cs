/*
 * Regenerates the player's regular and leaderboard stamina over time and keeps local notifications
 * that fire when each would be full. While the app runs, Update counts down every frame. On pause,
 * OnApplicationPause saves the pause time and schedules the notifications; on resume it credits
 * the whole intervals that have passed and cancels all notifications. All stamina state lives on
 * Player.Instance; this class keeps only the pause flag and the ids of the last scheduled
 * notifications.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class StaminaController : DynamicSingleton<StaminaController>
{
	private ObscuredFloat durationCheck;

	private Player player;
	
	private bool pauseStatus;
	
	private int lastStaminaNotificationId;
	private int lastLeaderboardStaminaNotificationId;
	
	protected override void OnAwake ()
	{
		// Keeps this object and the notification controllers alive across scene loads; the
		// platform notification manager is kept only on Android and iOS.
		SceneLoader.DontDestroyOnLoad(gameObject);
		SceneLoader.DontDestroyOnLoad(SA_Singleton<UM_NotificationController>.instance.gameObject);
		
		//Add Only When Android and Iphone
		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				SceneLoader.DontDestroyOnLoad(SA_Singleton<AndroidNotificationManager>.instance.gameObject);
				break;
			case RuntimePlatform.IPhonePlayer:
				SceneLoader.DontDestroyOnLoad(ISN_Singleton<IOSNotificationController>.instance.gameObject);
				break;
		}
	}
	
	// Use this for initialization
	private void Start ()
	{
		player = Player.Instance;
		
		//For initialized if Player Stamina is full.
		if (player.IsStaminaFull)
		{
			// When stamina is full, the countdown is reset to a whole interval so regeneration
			// starts fresh once stamina is spent.
			player.RemainingSeconds = player.SecondsPerStamina;
		}
		
		if (player.IsLeaderboardStaminaFull)
		{
			player.RemainingLeaderboardSeconds = player.SecondsPerLeaderboardStamina;
		}
	}
	
    void OnApplicationPause(bool pauseStatus)
	{
		this.pauseStatus = pauseStatus;
		
		// This guard keeps the division by SecondsPerStamina on resume from ever seeing zero.
		if (Player.Instance.SecondsPerStamina > 0)
		{
			//Save Current Time For Elapsed
			if (pauseStatus)
			{
				ObscuredPrefs.SetLong(Keys.LastApplicationPauseTimeKey, DateTime.Now.Ticks);
				
				//이벤트 돌리는 시간은 최대 절전모드가 6시간하여, app 끈 시간(혹은 천천히 몰래 잠자는 시간)을 지속적으로 계산되도록 도와주기 위한 이벤트
				StaminaLocalNotification();
			}
			//Add Stamina if has Elapsed Time
			else
			{
				long currentTime = DateTime.Now.Ticks;
				// Defaults to the current time, so when no pause time was saved the elapsed time
				// is zero and nothing is added.
				long lastApplicationPauseTime = ObscuredPrefs.GetLong(Keys.LastApplicationPauseTimeKey, currentTime);
				
				TimeSpan lastTimeElapsed = TimeSpan.FromTicks(currentTime - lastApplicationPauseTime);
				
				// Whole intervals become stamina, and only the remainder is taken off the
				// countdown. For example, with a 300 s interval and 1000 s away, 3 stamina are
				// added and RemainingSeconds drops by 100; a countdown of 80 becomes -20, which
				// Update turns into one more stamina on the next frame.
				int staminaToAdd = Mathf.FloorToInt((float) lastTimeElapsed.TotalSeconds / Player.Instance.SecondsPerStamina);
				int leaderboardStaminaToAdd = Mathf.FloorToInt((float) lastTimeElapsed.TotalSeconds / Player.Instance.SecondsPerLeaderboardStamina);
				
				Player.Instance.RemainingSeconds -= (float) lastTimeElapsed.TotalSeconds - staminaToAdd * Player.Instance.SecondsPerStamina;
				Player.Instance.RemainingLeaderboardSeconds -= (float) lastTimeElapsed.TotalSeconds - leaderboardStaminaToAdd * Player.Instance.SecondsPerLeaderboardStamina;
				
				Player.Instance.Stamina += staminaToAdd;
				Player.Instance.LeaderboardStamina += leaderboardStaminaToAdd;
				
				CancelAllNotifications();
			}
		}
	}
	
	// Update is called once per frame
	private void Update ()
	{
		// No counting happens while paused; the paused span is credited on resume instead.
		if (pauseStatus) return;
		
		if (!player.IsStaminaFull)
		{
			//Counter down Stamina duration
			player.RemainingSeconds -= Time.deltaTime;
			
			//Add new Stamina
			if (player.RemainingSeconds <= 0)
			{
				player.Stamina++;
				
				// Any overshoot below zero is dropped when the countdown is reset to a full
				// interval.
				player.RemainingSeconds = player.SecondsPerStamina;
			}
		}
		
		if (!player.IsLeaderboardStaminaFull)
		{
			player.RemainingLeaderboardSeconds -= Time.deltaTime;
			
			if (player.RemainingLeaderboardSeconds <= 0)
			{
				player.LeaderboardStamina++;
				
				player.RemainingLeaderboardSeconds = player.SecondsPerLeaderboardStamina;
			}
		}
	}
	
	public void StaminaLocalNotification ()
	{
		if (player == null) player = Player.Instance;
		
		// Seconds until full are the current countdown plus one interval for each further missing
		// unit, e.g. max 10, stamina 7, interval 300 and remaining 120 give 120 + 300 × 2 = 720.
		float seconds = player.RemainingSeconds + player.SecondsPerStamina * (player.MaxStamina - (player.Stamina + 1));
		float leaderboardSeconds = player.RemainingLeaderboardSeconds + player.SecondsPerLeaderboardStamina * (player.MaxLeaderboardStamina - (player.LeaderboardStamina + 1));
		
		int x = Mathf.CeilToInt(seconds);
		int y = Mathf.CeilToInt(leaderboardSeconds);

		Debug.Log("Current Stamina: " + player.Stamina + " Max Stamina: " + player.MaxStamina + " persecond:" + player.SecondsPerStamina + " remaining: " + player.RemainingSeconds);
		
		// Schedules only when stamina is not full and the time is positive, and cancels the
		// previous notification first so that only one is pending for each kind.
		if (!player.IsStaminaFull && x > 0)
		{
			//Cancel Last Time Local Notification
			if (SA_Singleton<UM_NotificationController>.HasInstance)
			{
				SA_Singleton<UM_NotificationController>.instance.CancelLocalNotification(lastStaminaNotificationId);
			}
		
			// The returned id is stored so the next call can cancel this notification.
			lastStaminaNotificationId = SA_Singleton<UM_NotificationController>.instance.ScheduleLocalNotification("Symphonic Puzzle", "Stamina is Full", x);
		}
		
		if (!player.IsLeaderboardStaminaFull && y > 0)
		{
			if (SA_Singleton<UM_NotificationController>.HasInstance)
			{
				SA_Singleton<UM_NotificationController>.instance.CancelLocalNotification(lastLeaderboardStaminaNotificationId);
			}
			
			lastLeaderboardStaminaNotificationId = SA_Singleton<UM_NotificationController>.instance.ScheduleLocalNotification("Symphonic Puzzle", "Leaderboard Stamina is Full", y);
		}
		
		Debug.Log("Stamina Local Notification ::>> Stamina Remaining Second: " + x + " ID: " + lastStaminaNotificationId + " Leaderboard Stamina Remaining Second: " + y + " ID: " + lastLeaderboardStaminaNotificationId);
    }

    public void CancelAllNotifications()
    {
        if (SA_Singleton<UM_NotificationController>.HasInstance)
        {
		    // Cancels every pending local notification, not just the stored ids, which are left
		    // unchanged.
		    SA_Singleton<UM_NotificationController>.instance.CancelAllLocalNotifications();
		    
			Debug.Log("Cancel all notifications be called ::>> Current Stamina ID: " + lastStaminaNotificationId + " Current Leaderboard ID: " + lastLeaderboardStaminaNotificationId);
		}
    }
}
