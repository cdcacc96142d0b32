/*
 * Platform layer for OneSignal push notifications: log levels, registration, and sending, reading
 * and deleting tags. It also forwards the app's pause state, requests ids, and raises a
 * received-notification event from a JSON string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface OneSignalPlatform
{
	void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel);

	void RegisterForPushNotifications();

	void SendTag(string tagName, string tagValue);

	void SendTags(IDictionary<string, string> tags);

	void GetTags();

	void DeleteTag(string key);

	void DeleteTags(IList<string> keys);

	void OnApplicationPause(bool paused);

	void IdsAvailable();

	void FireNotificationReceivedEvent(String jsonString, OneSignal.NotificationReceived notificationReceived);
}
