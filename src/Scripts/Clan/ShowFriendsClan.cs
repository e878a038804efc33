/*
 * Loads and shows a clan's profile when a LOAD_FRIENDS_CLAN broadcast arrives. For a new id, it
 * subscribes to session messages, opens the friend-clan panel and sends a ClanLoad request. The
 * answer unsubscribes the handler, parses the clan and shows it. For the same id as last time, it
 * reuses the cached clan without a request.
 */
using UnityEngine;
using ServiceMessages;

public class ShowFriendsClan : MonoBehaviour 
{
    Clan clan;

    string currentLoadedClan;
	void OnEnable()
	{
		Messenger<string>.AddListener(MessengerEventsEnum.LOAD_FRIENDS_CLAN, loadFriendsClan);
	}
	
	void OnDisable()
	{
		Messenger<string>.RemoveListener(MessengerEventsEnum.LOAD_FRIENDS_CLAN, loadFriendsClan);
	}


	void loadFriendsClan(string clanID)
	{
        if (!string.IsNullOrEmpty(clanID))
        {
            // A different id replaces currentLoadedClan before the request is sent.
            if (string.IsNullOrEmpty(currentLoadedClan) || currentLoadedClan != clanID)
            {
                currentLoadedClan = clanID;
                Lanes.ClientSession.instance.OnMessage += OnMessage;
                DynamicPanelsController.Instance.panelFriendClan.SetActive(true);
                Lanes.ClientSession.instance.Send("ClanLoad", clanID);
            }
            else if (currentLoadedClan == clanID)
            {
                showClan(clan);
            }
        }
	}

    void OnMessage(Message m)
    {
        if (m.Type == "ClanLoadAnswer")
        {
            // Unsubscribes on the first answer, so the handler runs once per request.
            Lanes.ClientSession.instance.OnMessage -= OnMessage;
            clan = new Clan();
            clan.ParseFromMessage(m);
            showClan(clan);

			Debug.Log("Loaded Clan name: " + clan.info.name+" Clan desc: "+clan.info.desc+" clan admin: "+clan.admin);
        }
    }

    void showClan(Clan clan)
    {
        DynamicPanelsController.Instance.showClanProfile(clan);
    }
}
