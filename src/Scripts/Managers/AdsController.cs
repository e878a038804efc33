using UnityEngine;

public class AdsController : MonoBehaviour
{
	public static AdsController instance;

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
