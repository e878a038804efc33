/*
 * On enable, resets to showing only the member list. A coroutine then waits until the session is
 * connected, profile data exists and the clan has loaded. It shows the chat container only when
 * the clan has more than one member, so a clan with just the player gets the no-chat container. It
 * then fills the member list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ServiceMessages;

public class PanelMyClanManager : MonoBehaviour 
{
    public UIScrollView scroll;
	public UIGrid grid;
	public GameObject containerChat;
	public GameObject containerNoChat;
	public GameObject containerClanMembers;
    public GameObject labelContainerNoChat;
    public GameObject labelContainerChat;
	
	void OnEnable(){
		if (containerNoChat) {
			containerNoChat.SetActive (false);
		}
		if (containerChat) {
			containerChat.SetActive (false);
		}
		if (containerClanMembers) {
			containerClanMembers.SetActive (true);
		}

        if (labelContainerNoChat)
        {
            labelContainerNoChat.SetActive(false);
        }
        if (labelContainerChat)
        {
            labelContainerChat.SetActive(false);
        }
        StartCoroutine (init());
	}
	
	// Wait the data from the clan 
	IEnumerator init()
	{

        // Polls every frame and keeps waiting for as long as any condition is unmet.
        while (!Lanes.ClientSession.IsConnected || PlayerProfile.Instance.data == null || !ClanManager.Instance.clan_loaded)
        {
            yield return null;
        }

		ServiceMessages.Clan clan = ClanManager.Instance.clan;
		// Chat needs at least two members; otherwise the no-chat container is used if it is wired.
		if (containerChat && clan.members.Count > 1) {
			containerChat.SetActive (true);
            if (labelContainerChat) {
                labelContainerChat.SetActive(true);
            }
		} else {
			// show create chat
			if(!containerChat && clan.members.Count > 1){ Debug.Log("clan has members, but containerChat is null"); }
			if (containerNoChat) {
				containerNoChat.SetActive (true);
                if (labelContainerNoChat) {
                    labelContainerNoChat.SetActive(true);
                }
			}
		}
		if (containerClanMembers) {
			containerClanMembers.GetComponent<PanelClanMembers>().init(clan);
		}

        if (grid != null) {
            grid.repositionNow = true;
        }
    }
}
