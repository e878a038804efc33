/*
 * On click, starts a casual battle through the scene's war lobby panel.
 */
using UnityEngine;

public class OnClickLaunchBattle : MonoBehaviour
{
	void OnClick()
	{
		FindObjectOfType<PanelWarLobbyManager>().OnButtonCasualPressed();
	}
}
