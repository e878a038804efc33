/*
 * Fills the header and member panels once per clan data and keeps the chat panel active only while
 * this panel is. On enable, a coroutine waits for a connection, profile data and a loaded clan,
 * then calls initPanels. A CLAN_DATA_LOADED broadcast clears isInitialized so the next initPanels
 * rebuilds. That happens at once if enabled, otherwise on the next enable.
 */
using ServiceMessages;
using System.Collections;
using UnityEngine;

public class PanelMyClanManager2 : MonoBehaviour
{
    public SlotHeaderClanInfo panelHeaderClan;
    public PanelClanChat panelChat;
    public PanelClanMembers panelClanMembers;
    private bool isInitialized;
    private bool isStarted;
    private bool isEnabled;

    void Awake()
    {
        isInitialized = false;

		if (panelChat)
		{
			// The chat panel stays inactive until clan data is ready, so its own enable logic runs
			// only with a loaded clan.
			panelChat.gameObject.SetActive(false);
		}

        // Marks that the Awake listener was added. Because it is added in Awake, reloads while the
        // panel is disabled still mark it for rebuilding.
        isStarted = true;
        Messenger.AddListener(MessengerEventsEnum.CLAN_DATA_LOADED, refreshPanels);
    }

    void OnEnable()
    {
        isEnabled = true;
        StartCoroutine(init());
    }

	void OnDisable()
	{
        isEnabled = false;

		if (panelChat)
		{
			panelChat.gameObject.SetActive(false);
		}

    }

    void OnDestroy()
    {
        if (isStarted)
        {
            Messenger.RemoveListener(MessengerEventsEnum.CLAN_DATA_LOADED, refreshPanels);
        }
    }

    // Wait the data from the clan
    IEnumerator init()
    {

        while (!Lanes.ClientSession.IsConnected || PlayerProfile.Instance.data == null || !ClanManager.Instance.clan_loaded)
        {
            yield return null;
        }

        initPanels();
    }

    void initPanels()
    {
        ServiceMessages.Clan clan = ClanManager.Instance.clan;

        // Rebuilds only once per clan data; later calls just reactivate the panels.
        if (!isInitialized)
        {
            if (panelHeaderClan)
            {
                panelHeaderClan.init(clan);
            }

            if (panelClanMembers)
            {
                panelClanMembers.init(clan);
            }

            isInitialized = true;
        }

        if (panelHeaderClan)
        {
            panelHeaderClan.gameObject.SetActive(true);
        }

        if (panelClanMembers)
        {
            panelClanMembers.gameObject.SetActive(true);
        }

        if (panelChat)
        {
            panelChat.gameObject.SetActive(true);
        }
    }

    void refreshPanels()
    {
        isInitialized = false;

        // While disabled, the rebuild waits for OnEnable's coroutine.
        if (isEnabled)
        {
            initPanels();
        }

    }

}
