using UnityEngine;

public class LoadingPanelController : MonoBehaviour 
{
	public GameObject loadingPanel;
	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start () 
	{
		// Subscribed in Start, so a countdown broadcast before this object's Start is missed.
		Messenger.AddListener(MessengerEventsEnum.GAME_START_COUNTDOWN, OnGameStartCountDown);
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy ()
	{
		Messenger.RemoveListener(MessengerEventsEnum.GAME_START_COUNTDOWN, OnGameStartCountDown);
	}

	private void OnGameStartCountDown()
	{
		loadingPanel.SetActive(false);
	}
}
