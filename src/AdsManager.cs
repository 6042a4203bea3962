using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows interstitial and reward video ads through the ad service, and tells who listens whether
/// a reward video was watched to the end.
/// </summary>
public class AdsManager : MonoBehaviour {
	public string interstitialPlacement = "video";
	public string rewardVideoPlacement = "rewardedVideo";

	public Action VideoShownHandlers;
	public Action VideoShowFailedHandlers;

	public bool InterstitialAvailable {
		get { return Advertisement.IsReady(interstitialPlacement); }
	}

	public bool RewardVideoAvailable {
		get { return Advertisement.IsReady(rewardVideoPlacement); }
	}

	public void ShowInterstitial() {
		Advertisement.Show(interstitialPlacement);
	}

	public void ShowRewardVideo() {
		Advertisement.Show(rewardVideoPlacement, new ShowOptions { resultCallback = OnRewardVideoResult });
	}

	void OnRewardVideoResult(ShowResult result) {
		Action handlers = result == ShowResult.Finished ? VideoShownHandlers : VideoShowFailedHandlers;
		if (handlers != null) {
			handlers();
		}
	}
}
