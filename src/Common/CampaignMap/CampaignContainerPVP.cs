/*
 * Sets up the championship (ranked PVP) panel each time it is enabled. The number of PVE battles
 * still needed is 3 minus the count of Completed or Claim battles. While that number is positive,
 * the fight button is held disabled and a localized lock message shows it. When it reaches exactly
 * 0 for the first time, a one-off unlock animation plays, recorded in PlayerPrefs.
 */
using System.Collections;
using System.Linq;
using Lanes;
using Model;
using UnityEngine;

public class CampaignContainerPVP : MonoBehaviour
{
	public RankVisual rank;
	public GameObject waitingOpponentPanel;
    public UIButton buttonFight;
    public FormatLabel unlockChampionship;

    public GameObject Anim_PVP_Unlocked;

    private string TID_CHAMPIONSHIP_LOCKED_SINGULAR = "TID_CHAMPIONSHIP_LOCKED_ONE";
    private string TID_CHAMPIONSHIP_LOCKED_PLURAL = "TID_CHAMPIONSHIP_LOCKED";

    void OnEnable ()
    {
        if (rank)
        {
            rank.init(PlayerProfile.Instance.data.pub.rank, true, Model.Profile.getPlayerScore(PlayerProfile.Instance.data.pub), true);
        }

        // Example: 1 battle done gives 2 left, a disabled button and the plural text with "2";
        // more than 3 done gives a negative value, which still enables the button.
        int battlesLeft = 3 - PlayerProfile.Instance.data.campaignBattles.Count(b => b.status == Campaign.Status.Completed || b.status == Campaign.Status.Claim);

        buttonFight.isEnabled = battlesLeft <= 0;

        if (!buttonFight.isEnabled)
        {
            StartCoroutine(disableFightButton(battlesLeft));
        }

        if (unlockChampionship)
        {
            unlockChampionship.gameObject.SetActive(battlesLeft > 0);
            if (battlesLeft == 1)
                unlockChampionship.localizeBase = TID_CHAMPIONSHIP_LOCKED_SINGULAR;
            else
                unlockChampionship.localizeBase = TID_CHAMPIONSHIP_LOCKED_PLURAL;
            unlockChampionship.param = battlesLeft.ToString();
        }

        // The "animPVPShown" PlayerPrefs key makes the unlock animation play only once per device.
        bool animPVPShown = PlayerPrefs.GetInt("animPVPShown",0) > 0;

        Anim_PVP_Unlocked.SetActive(battlesLeft == 0 && !animPVPShown);

        if (battlesLeft == 0 && !animPVPShown)
        {
            if (Anim_PVP_Unlocked)
                PlayTweens.ResetAndPlay(Anim_PVP_Unlocked, 81);
            PlayerPrefs.SetInt("animPVPShown", 1);
        }

  
    }
	
    /// <summary>
    /// Selects ranked mode for the next game and hands matchmaking to the FightLauncher on the
    /// waiting panel.
    /// </summary>
    public void FightButton()
    {
        GameManager.NextGameMode = Common.EGameMode.Ranked;
        waitingOpponentPanel.SetActive(true);
        waitingOpponentPanel.GetComponent<FightLauncher>().Launch();
        
    }

    /// <summary>
    /// Loops for as long as the coroutine runs, forcing the button disabled and its "gradient"
    /// child hidden at the end of every frame, so other code cannot re-enable it in the meantime.
    /// </summary>
    IEnumerator disableFightButton(int battlesLeft)
    {       
        while (true)
        {
            buttonFight.isEnabled = false;
            UnityExtension.GetChildByName(buttonFight.gameObject, "gradient").SetActive(false);
            yield return new WaitForEndOfFrame();
        }
    }
}
