/*
 * Runs the war lobby. On enable it waits for the profile, the connection and the content before
 * showing the rank, and the XP panel when there is new XP. Each button handler first checks that
 * the profile and both content sets are loaded. It then starts a ranked or casual fight through
 * the waiting panel's FightLauncher, or starts a friend challenge. Ranked can be redirected to the
 * campaign panel by the hero quest globals.
 */
using UnityEngine;
using System.Collections;
using ServiceMessages;
using Common;
using Lanes;
using GameObject = UnityEngine.GameObject;

public class PanelWarLobbyManager : MonoBehaviour
{
	public RankVisual rank;
	public GameObject waitingOpponentPanel;
	public GameObject friendsController;
    public GameObject panelCampaign;

	void OnEnable()
	{
        StartCoroutine(Initialize());
   	}

    private IEnumerator Initialize()
    {
        // Polls once per frame until all four conditions hold.
        while (PlayerProfile.Instance == null ||
            PlayerProfile.Instance.data == null ||
            !ClientSession.IsConnected ||
            !Content.Downloaded)
        {
            yield return null;
        }

		rank.init( PlayerProfile.Instance.data.pub.rank , true, Model.Profile.getPlayerScore(PlayerProfile.Instance.data.pub), true);
        if(XPController.Instance.isNewXP())
        {
            XPController.Instance.showPanel();
        }
    }

	bool CheckProfileAndContentLoaded()
	{
		if(PlayerProfile.Instance.data == null)
		{
            return false;
		}

        if(!Lanes.CoreContent.Downloaded || !Lanes.Content.Downloaded)
        {
           return false ;
        }

        return true;
	}
	
	public void OnButtonRankedPressed()
	{
		if(!CheckProfileAndContentLoaded())
			return;

        // If HERO_QUEST_FEATURE is 1, ranked goes to the campaign unless
        // HERO_QUEST_FEATURE_WHEN_FINISHED is missing or 1 and no campaign battle is open. For
        // example, feature 1 with WHEN_FINISHED 0 always opens the campaign.
        bool hasPVE = Content.Parser.Globals.ContainsKey("HERO_QUEST_FEATURE");
        bool pveActived = hasPVE && (Content.Parser.Globals.GetInt("HERO_QUEST_FEATURE") == 1);
        bool launchPVE = true;

        if (pveActived)
        {
            // hasPVE is reused here to hold whether the second key exists.
            hasPVE = Content.Parser.Globals.ContainsKey("HERO_QUEST_FEATURE_WHEN_FINISHED");
            bool hasHQFWF = !hasPVE || (Content.Parser.Globals.GetInt("HERO_QUEST_FEATURE_WHEN_FINISHED") == 1);

            launchPVE = hasHQFWF && checkPVEcompleted();
        }
        if (pveActived && !launchPVE)
        {
             LaunchCampaign();
        }
        else
        {
            LaunchFight();
        }

	}
    private void LaunchFight()
    {
        // The mode is set before Launch so the launcher can read it.
        GameManager.NextGameMode = EGameMode.Ranked;

        waitingOpponentPanel.SetActive(true);
        waitingOpponentPanel.GetComponent<FightLauncher>().Launch();
    }
    private void LaunchCampaign()
    {
        panelCampaign.SetActive(true);

    }

    private bool checkPVEcompleted()
    {
        foreach(CampaignBattle c in PlayerProfile.Instance.data.campaignBattles)
        {
            // Any battle still to fight or claim counts as not completed, and an empty list counts
            // as completed.
            if (c.status == Model.Campaign.Status.Fight || c.status == Model.Campaign.Status.Claim)
                return false;
        }

        return true;
    }

	public void OnButtonCasualPressed()
	{
		if(!CheckProfileAndContentLoaded())
			return;
		GameManager.NextGameMode = Common.EGameMode.Casual;

		waitingOpponentPanel.SetActive(true);
		waitingOpponentPanel.GetComponent<FightLauncher>().Launch();
	}
	
	public void OnButtonFriendsChallengePressed()
	{
		if(!CheckProfileAndContentLoaded())
			return;
		
		// Refreshes the friends list, sends the challenge, then tracks the player's level and elo.
		FriendsManager.Instance.ListRefresh();
		
		ChallengeClient.Instance.ChallengeFriends();
		
		TrackingClient.trackCustomEvent( "challenge_friend_broadcast", Tracking.Parameters(
			"user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Content.Parser).ToString(),
			"user_elo", PlayerProfile.Instance.data.pub.elo.ToString()
		));
	}
}
