/*
 * Wraps the Vungle SDK for incentivized ads. Initialize subscribes to its finish event and starts
 * the SDK with both platform app ids. Every finished ad is logged and passed to AdsController,
 * whether or not it was fully watched, and pause and resume are forwarded while initialized.
 */
using UnityEngine;
using System.Collections.Generic;

public class VungleController : MonoBehaviour
{

    private string androidAppId = "YOUR_VUNGLE_ANDROID_APP_ID";
    private string iosAppId = "YOUR_VUNGLE_IOS_APP_ID";
    public bool IsInitialized { get; private set; }

    public void Initialize()
    {
        // Set here so that OnDestroy and the pause handling know the event handler was attached.
        IsInitialized = true;
        Vungle.onAdFinishedEvent += onAdFinishedEvent;
        Vungle.init(androidAppId, iosAppId, "");
    }

    void OnDestroy()
    {
        if (IsInitialized)
        {
            Vungle.onAdFinishedEvent -= onAdFinishedEvent;
        }
    }

    void onAdFinishedEvent(AdFinishedEventArgs arg)
    {
        Debug.Log("******* VungleController: onAdFinishedEvent. watched: " + arg.TimeWatched + ", length: " + arg.TotalDuration + ", isCompletedView: " + arg.IsCompletedView);
        AdsController.instance.onAdFinishedEvent();
    }

    public void PlayAd(string user_id, string hero_id)
    {
        Debug.Log("******* VungleController.playAd Vungle: " + user_id + ", " + hero_id);
        string platform = (Application.platform == RuntimePlatform.IPhonePlayer) ? "iOS" : "Android";
        Dictionary<string, object> options = new Dictionary<string, object>();
        options["incentivized"] = true;
        // userTag uses colons, so u1, Android and h7 give u1:Android:h7, unlike the underscore
        // form used for Unity Ads.
        options["userTag"] = user_id + ":" + platform + ":" + hero_id;
        Vungle.playAdWithOptions(options);
    }

    public bool isAdvertAvailable()
    {
        return Vungle.isAdvertAvailable();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (IsInitialized)
        {
            if (pauseStatus)
            {
                Vungle.onPause();
            }
            else
            {
                Vungle.onResume();
            }
        }
    }
}
