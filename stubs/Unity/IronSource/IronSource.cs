// Stand-in for the IronSource ads SDK: a rewarded video is always available and never capped;
// showing it fires opened, started, ended, rewarded (placement reward: 10 "Coin") and closed, one
// a frame from the next frame on.
using System;
using UnityEngine;
using UnityEngine.StandIn;

public class IronSource
{
	static readonly IronSource agent = new IronSource();
	public static IronSource Agent { get { return agent; } }

	public void init(string appKey) { Debug.Log("[IronSource] init"); }
	public void shouldTrackNetworkState(bool track) { }
	public void validateIntegration() { }
	public void onApplicationPause(bool isPaused) { }
	/// <summary>
	/// Always available here, and never capped (next line), unlike the SDK, where availability
	/// depends on a loaded ad and capping on the placement's settings.
	/// </summary>
	public bool isRewardedVideoAvailable() { return true; }
	public bool isRewardedVideoPlacementCapped(string placementName) { return false; }

	public void showRewardedVideo(string placementName)
	{
		Debug.Log("[IronSource] showRewardedVideo " + placementName);
		// Always reports a reward of 10 "Coin" whatever the placement, where the SDK takes the
		// reward from the placement's settings.
		IronSourceEvents.Show(new IronSourcePlacement(placementName, "Coin", 10));
	}
}

public class IronSourceEvents
{
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdClickedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

	internal static void Show(IronSourcePlacement placement)
	{
		SdkLater.Chain(
			() => onRewardedVideoAdOpenedEvent?.Invoke(),
			() => onRewardedVideoAdStartedEvent?.Invoke(),
			() => onRewardedVideoAdEndedEvent?.Invoke(),
			() => onRewardedVideoAdRewardedEvent?.Invoke(placement),
			() => onRewardedVideoAdClosedEvent?.Invoke());
	}
}

public class IronSourceError
{
	readonly int code;
	readonly string description;
	public IronSourceError(int errorCode, string errorDescription) { code = errorCode; description = errorDescription; }
	public int getCode() { return code; }
	public string getDescription() { return description; }
	public override string ToString() { return code + " : " + description; }
}

public class IronSourcePlacement
{
	readonly string name, rewardName;
	readonly int rewardAmount;
	public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
	{
		name = placementName;
		this.rewardName = rewardName;
		this.rewardAmount = rewardAmount;
	}
	public string getPlacementName() { return name; }
	public string getRewardName() { return rewardName; }
	public int getRewardAmount() { return rewardAmount; }
	public override string ToString() { return name + " : " + rewardName + " : " + rewardAmount; }
}
