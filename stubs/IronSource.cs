// Stand-in for the ironSource ads SDK and its packer (IRONSOURCE_PACKER): ad calls log, and a
// rewarded video counts as watched to its end, so the packer reports the reward.
using System;
using UnityEngine;
using IRONSOURCE_PACKER;

public class IronSourcePlacement
{
}

public class IronSource
{
	public static IronSource Agent { get; } = new IronSource();

	public void displayBanner()
	{
		Debug.Log("[ironSource] display banner");
	}

	public void hideBanner()
	{
		Debug.Log("[ironSource] hide banner");
	}

	public void showInterstitial()
	{
		Debug.Log("[ironSource] interstitial");
	}

	public void showRewardedVideo()
	{
		Debug.Log("[ironSource] rewarded video");
		Singleton_Template<IronSourceEventHandler>.Instance.onRewardAds?.Invoke(new IronSourcePlacement());
	}
}

namespace IRONSOURCE_PACKER
{
	public class Singleton_Template<T> where T : class, new()
	{
		static T s_instance;

		public static T Instance
		{
			get { return s_instance ??= new T(); }
		}
	}

	public class IronSourceEventHandler
	{
		public Action<IronSourcePlacement> onRewardAds;

		public void InitAds()
		{
			Debug.Log("[ironSource] init");
		}
	}
}
