/*
 * Shows the iOS button only on iPhone players and the Android button only on Android, hiding both
 * on any other platform; unassigned fields are skipped.
 */
using UnityEngine;
using InGame;

public class SocialGamesButton : MonoBehaviour
{
	public GameObject button_iOS;
	public GameObject button_Android;

	void Start()
	{
		if(button_iOS)
		   button_iOS.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);
		if(button_Android)
		   button_Android.SetActive(Application.platform == RuntimePlatform.Android);
	}
}
