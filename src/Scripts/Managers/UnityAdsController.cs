/*
 * Wraps Unity Ads for rewarded video. Initialize sets up the SDK with the Android or iOS game id
 * when ads are supported. PlayAd shows the rewardedVideo placement if it is ready, and the result
 * callback passes only finished views on to AdsController.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdsController : MonoBehaviour {
	
	private string gameID_android = "YOUR_ANDROID_GAME_ID";
	private string gameID_iOS = "YOUR_IOS_GAME_ID";
    public bool IsInitialized { get; private set; }

    public void Initialize()
    {
        if (UnityEngine.Advertisements.Advertisement.isSupported)
        {
            // IsInitialized becomes true whenever ads are supported, even on platforms that are
            // neither Android nor iOS, where no Initialize call is made.
            IsInitialized = true;
            Debug.Log("***** UnityAds supported ************");
            if (Application.platform == RuntimePlatform.Android) {
                Debug.Log("***** UnityAds: RuntimePlatform.Android");
                Advertisement.Initialize(gameID_android, true);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                Debug.Log("***** UnityAds: RuntimePlatform.IPhonePlayer");
                Advertisement.Initialize(gameID_iOS, true);
            }
        }
        else
        {
            Debug.Log("***** UnityAds: Platform not supported for Advertisment");
        }
    }

	public bool isAdvertAvailable() {
        return UnityEngine.Advertisements.Advertisement.IsReady();
	}
	
	public void PlayAd(string user_id, string hero_id) {
		
		Debug.Log ("************ UnityAdsController.playAd UnityAds: "+user_id+", "+hero_id);
		
		// Every platform other than iPhone is labelled Android.
		string platform = (Application.platform == RuntimePlatform.IPhonePlayer) ? "iOS" : "Android"; 
		
		ShowOptions options = new ShowOptions();
		options.resultCallback = AdCallbackhandler;
		// gamerSid joins user, platform and hero with underscores, so u1, iOS and h7 give
		// u1_iOS_h7.
		options.gamerSid = user_id+"_"+platform+"_"+hero_id;
		
		// If the placement isn't ready, nothing is shown and no callback fires.
		if (Advertisement.IsReady("rewardedVideo"))
		{
			Advertisement.Show("rewardedVideo", options);
		}
	}
	
	void AdCallbackhandler (ShowResult result) {
		switch (result) {
		case ShowResult.Finished:
			Debug.Log("**** UnityAds: AdCallbackhandler Finished");
            AdsController.instance.onAdFinishedEvent();
			break;
		case ShowResult.Skipped:
			Debug.Log("**** UnityAds: AdCallbackhandler skipped");
			break;
		case ShowResult.Failed:
			Debug.Log("**** UnityAds: AdCallbackhandler failed");
			break;
		}
	}

}
