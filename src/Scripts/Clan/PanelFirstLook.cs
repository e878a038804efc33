/*
 * Shows the suggested-clans container on enable and reveals the create-clan container on
 * ClickCreate. It hides that container again when a non-empty clan name is broadcast for creation.
 */
using UnityEngine;
using ServiceMessages;

public class PanelFirstLook : MonoBehaviour
{
    public GameObject containerSuggested;
    public GameObject containerCreated;

	void OnEnable()
    {

        containerSuggested.SetActive(true);
        containerCreated.SetActive(false);
		Messenger<string>.AddListener(MessengerEventsEnum.CLAN_CREATE_NAME, closethis);
	}

	void OnDisable()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_CREATE_NAME, closethis);
	}

    public void ClickCreate()
    {
        containerCreated.SetActive(true);
    }

	void closethis(string t)
	{
        // An empty or null name leaves the create container open.
        if (!string.IsNullOrEmpty(t))
        {
            containerCreated.SetActive(false);
        }

	}

}
