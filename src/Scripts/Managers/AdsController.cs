/*
 * Forwards ad calls to the provider chosen by the static AdSource, though both providers are added
 * and initialized. PlayAd does nothing without an available ad; otherwise IsPlaying stays true
 * until onAdFinishedEvent clears it and broadcasts VIDEO_AD_WATCHED.
 */
using UnityEngine;

public class AdsController : MonoBehaviour
{
	public enum AdSources
	{
		UNITY_ADS,
		VUNGLE
	}

	public static AdsController instance;

	public static AdSources AdSource = AdSources.UNITY_ADS;

	public static bool IsPlaying { get; private set; }

	public bool isAdAvailable;

	UnityAdsController unityAds;
	VungleController vungle;

	void Awake()
	{
		instance = this;
		// AddMissingComponent reuses a provider already on the object.
		unityAds = gameObject.AddMissingComponent<UnityAdsController>();
		vungle = gameObject.AddMissingComponent<VungleController>();
	}

	void Start()
	{
		unityAds.Initialize();
		vungle.Initialize();
	}

	public bool isAdvertAvailable()
	{
		return AdSource == AdSources.VUNGLE ? vungle.isAdvertAvailable() : unityAds.isAdvertAvailable();
	}

	public void PlayAd(string user_id, string hero_id)
	{
		if (!isAdvertAvailable())
			return;
		IsPlaying = true;
		if (AdSource == AdSources.VUNGLE)
			vungle.PlayAd(user_id, hero_id);
		else
			unityAds.PlayAd(user_id, hero_id);
	}

	public void onAdFinishedEvent()
	{
		IsPlaying = false;
		Messenger.Broadcast(MessengerEventsEnum.VIDEO_AD_WATCHED);
	}
}
