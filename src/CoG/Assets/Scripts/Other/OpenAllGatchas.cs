/*
 * After a click, waits for the gacha answer. The first answer that arrives while bClicked is set
 * resets the click flag and the throw count, then destroys the object if destroyWhenDone is set.
 */
using UnityEngine;

public class OpenAllGatchas : MonoBehaviour
{
	public bool bClicked;
	public int throws;
	public bool destroyWhenDone;

	void Start()
	{
		Lanes.ClientSession.instance.OnMessage += OnServerMessage;
	}

	void OnDestroy()
	{
		if (Lanes.ClientSession.instance != null)
			Lanes.ClientSession.instance.OnMessage -= OnServerMessage;
	}

	void OnServerMessage(ServiceMessages.Message m)
	{
		if (!bClicked || m.Type != Model.Gacha.ANSWER)
			return;
		bClicked = false;
		throws = 0;
		if (destroyWhenDone)
			Destroy(gameObject);
	}
}
