/*
 * Drives a two-player co-op lobby screen. Button handlers toggle the waiting and joined labels and
 * call the shared TeamMateFinderClient instance, while backend-event methods show the partner's
 * name, avatar, ready state, team and chat. SendTeam is a coroutine that sends the current army's
 * heroes as a "TeamLobbyTeamSelected" message through the TeamLobbyClient component on that
 * instance. It runs when a partner joins and whenever the team selection changes. friend_user_name
 * is only set when a partner joins, so partner chat received before that shows no name.
 */
using System.Collections;
using System.Collections.Generic;
using Model;
using InGame.Utils;
using Lanes;
using ServiceMessages;
using UnityEngine;
using WarLobby;

public class CoopManager : MonoBehaviour
{
    public UILabel label_waiting_friends;
    public UILabel label_waiting_random;
    public UILabel label_friend_joined;
    public GameObject grid_other_team;
    public UILabel label_team_mate_username;
    public UI2DSprite sprite_team_mate;
    public UILabel label_ready;
    public UILabel label_not_ready;
    public GameObject button_ready;
    public UITextList textList;
    public UIInput uiInput;
    private string friend_user_name;

    private void Start()
    {
        // Start state: the partner is shown as not ready and the local ready button is available.
        label_ready.gameObject.SetActive(false);
        label_not_ready.gameObject.SetActive(true);
        button_ready.SetActive(true);
    }

    //--------------------
    //REACTIONS FROM USER
    //triggered by ui buttons
    //--------------------
    public void OnButtonCoopRandom()
    {
        label_waiting_random.gameObject.SetActive(true);
        label_waiting_friends.gameObject.SetActive(false);
        WarLobby.TeamMateFinderClient.instance.Connect();
    }

    public void OnButtonCoopFriend()
    {
        label_waiting_random.gameObject.SetActive(false);
        label_waiting_friends.gameObject.SetActive(true);
    }

    public void OnButtonReady()
    {
        TeamMateFinderClient.instance.GetComponent<TeamLobbyClient>().Send("TeamLobbyReady");
        // Hiding the button stops the ready message from being sent twice, and nothing in this
        // class shows it again after Start.
        button_ready.SetActive(false);
    }

    public void OnButtonClose()
    {
        WarLobby.TeamMateFinderClient.instance.Cancel();
        // Close and Cancel do the same thing: stop the search and go back to the random-waiting
        // label.
        label_waiting_random.gameObject.SetActive(true);
        label_friend_joined.gameObject.SetActive(false);
    }

    public void OnButtonCancel()
    {
        WarLobby.TeamMateFinderClient.instance.Cancel();
        label_waiting_random.gameObject.SetActive(true);
        label_friend_joined.gameObject.SetActive(false);
    }

    public void OnNextTeamPressed()
    {
        // Next and previous both resend the whole current army rather than a change. The coroutine
        // reads it only at the end of the frame.
        StartCoroutine(SendTeam());
    }

    public void OnPrevTeamPressed()
    {
        StartCoroutine(SendTeam());
    }



    //---------------------
    // REACTIONS FROM BACKEND
    //triggered by backend server events
    //---------------------
    public void PlayerLeft()
    {
        label_waiting_random.gameObject.SetActive(true);
        label_friend_joined.gameObject.SetActive(false);
    }

    public void PlayerJoin(ServiceMessages.Message m)
    {
        label_waiting_random.gameObject.SetActive(false);
        label_waiting_friends.gameObject.SetActive(false);
        label_friend_joined.gameObject.SetActive(true);
        // Our own team is sent right away so the partner can see it. The coroutine reads only
        // local data, so parsing the profile afterwards does not affect it.
        StartCoroutine(SendTeam());

        ServiceMessages.PublicProfile profile = new ServiceMessages.PublicProfile();
        profile.ParseFromMessage(m);
        FillTeamMateData(profile);
    }

    private void FillTeamMateData(ServiceMessages.PublicProfile profile)
    {
        friend_user_name = profile.username;
        label_team_mate_username.text = friend_user_name;

        // The partner's avatar id is looked up in the local player's data. If no unit is found,
        // the sprite keeps whatever it showed before.
        ServiceMessages.Unit unit = Model.Unit.FindUnit(profile.avatar, PlayerProfile.Instance.data, false);
        if (unit != null)
        {
            sprite_team_mate.sprite2D = unit.GetAvatarS(Lanes.Avatar.Circle);
        }
        // Both texts are filled in now, so PlayerReady only has to switch which label is visible.
        label_not_ready.text = LocUtils.Localize("TID_PARTNER_NOT_READY", friend_user_name);
        label_ready.text = LocUtils.Localize("TID_PARTNER_READY", friend_user_name);
    }

    public void PlayerReady()
    {
        label_ready.gameObject.SetActive(true);
        label_not_ready.gameObject.SetActive(false);
    }

    //---------------------
    //REQUESTS TO BACKEND
    //---------------------
    private IEnumerator SendTeam()
    {
        yield return new WaitForEndOfFrame();
        ServiceMessages.Message m = ServiceMessages.Message.Create("TeamLobbyTeamSelected");
        // currentArmy must be a valid index into armies, or the coroutine throws before anything
        // is sent.
        var team = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes;
        foreach (var hero in team)
        {
            m.Add(hero);
        }
        TeamMateFinderClient.instance.GetComponent<TeamLobbyClient>().Send(m);
    }

    public void TeamSelected(List<string> heroes)
    {
        WarLobbySlotController[] slots = grid_other_team.GetComponentsInChildren<WarLobbySlotController>();
        // There must be at least five slots and five heroes, or the loop throws. Any extra entries
        // are ignored.
        for (int i = 0; i < 5; i++)
        {
            slots[i].SetHeroIconWarLobby(heroes[i], 0, 0);
        }
    }

    public void OnSubmit()
    {
        TeamMateFinderClient.instance.GetComponent<TeamLobbyClient>().Send("TeamLobbyChat", uiInput.value);
        // Our own line is added at once under our username, without waiting for the backend.
        AddEntryToChat(uiInput.value, PlayerProfile.Instance.data.pub.username);
        uiInput.value = string.Empty;
        uiInput.isSelected = false;
    }

    public void ChatMsgReceived(string text)
    {
        AddEntryToChat(text, friend_user_name);
    }

    //----private helpers -------
    private void AddEntryToChat(string input_text, string user_name)
    {
        if (textList != null)
        {
            // Symbols are stripped first, so input made only of markup such as "[FF0000]" becomes
            // empty and adds nothing.
            string text = NGUIText.StripSymbols(input_text);
            if (!string.IsNullOrEmpty(text))
            {
                // The name is shown in light cyan and the message in white, e.g. "[AAFFFF]player1:
                // [FFFFFF]hi".
                text = "[AAFFFF]" + user_name + ": [FFFFFF]" + text;
                textList.Add(text);
            }
        }
    }
}
