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

	void Awake()
	{
		instance = this;
	}

	public bool isAdvertAvailable()
	{
		return false;
	}
}
