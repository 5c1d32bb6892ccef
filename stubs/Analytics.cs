// Stand-ins for the analytics SDKs (Facebook.Unity, Firebase.Analytics, GameAnalyticsSDK): each
// call logs its event; FB.Init calls back initialized.
using System;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Action onInitComplete)
		{
			IsInitialized = true;
			onInitComplete();
		}

		public static void ActivateApp()
		{
			Debug.Log("[FB] activate app");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null)
		{
			Debug.Log("[FB] " + logEvent + (valueToSum.HasValue ? " " + valueToSum : ""));
		}
	}
}

namespace Firebase.Analytics
{
	public static class FirebaseAnalytics
	{
		/// <summary>
		/// Only prints the name, whereas Firebase's own LogEvent records the event for Google
		/// Analytics.
		/// </summary>
		public static void LogEvent(string name)
		{
			Debug.Log("[Firebase] " + name);
		}
	}
}

namespace GameAnalyticsSDK
{
	public enum GAProgressionStatus
	{
		Start,
		Complete
	}

	public static class GameAnalytics
	{
		public static void Initialize()
		{
			Debug.Log("[GameAnalytics] initialize");
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
		{
			Debug.Log("[GameAnalytics] " + progressionStatus + " " + progression01);
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Debug.Log("[GameAnalytics] " + eventName + " " + eventValue);
		}
	}
}
