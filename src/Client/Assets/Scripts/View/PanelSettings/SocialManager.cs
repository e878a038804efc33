using UnityEngine;

public class SocialManager : MonoBehaviour
{
	public static bool LoginInProgress { get; private set; }

	public static bool FacebookLoggedIn { get; private set; }
}
