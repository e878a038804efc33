using UnityEngine;

public class AdsController : MonoBehaviour
{
	public static bool IsPlaying { get; private set; }
}
