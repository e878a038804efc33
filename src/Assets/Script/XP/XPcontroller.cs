/*
 * Fills the level, the point labels and the progress bar from the player profile, once the profile
 * exists and again on every UPDATE_XP_BAR broadcast.
 */
using UnityEngine;
using System.Linq;
using System.Collections;

public class XPcontroller : MonoBehaviour
{

    public UILabel xp_level;
    public UILabel xp_points;
    public UILabel xp_points_max;
    public UISprite bar_fill;

    void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.UPDATE_XP_BAR, updateXPbar);
        StartCoroutine(WaitForProfile());
    }

    void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.UPDATE_XP_BAR, updateXPbar);
    }

    IEnumerator WaitForProfile()
    {
        while (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
            yield return null;
        updateXPbar();
    }

    void updateXPbar()
    {
        xp_level.text = Model.Profile.GetLevel(PlayerProfile.Instance.data, Lanes.Content.Parser).ToString();

        var current_points = PlayerProfile.Instance.data.pub.xp;

        if (xp_points != null)
        {
			xp_points.text = current_points.ToString();
        }

        // Takes the first content entry, in the table's order, whose XP threshold is above the
        // current points; its key is the next level. For example, thresholds of 100 for level 2
        // and 250 for level 3 with 120 points give level 3.
        var nextLevel = Lanes.Content.Parser.xp.ToList().SkipWhile(p => int.Parse(p.Value.xp.ToString()) <= current_points).FirstOrDefault().Key;

        // With no higher threshold the player is at the top level, so the bar is shown full.
        if (nextLevel == null)
        {
            bar_fill.fillAmount = 1f;
            return;
        }

        int levelNext = int.Parse(nextLevel);
        int currentLevel = levelNext - 1;

        int levelNextXP = int.Parse(Lanes.Content.Parser.xp[levelNext.ToString()].xp.ToString());
        
        // Level 0 or below has no entry, so its floor is taken as 0.
        int currentLevelXP = currentLevel <= 0 ? 0 : int.Parse(Lanes.Content.Parser.xp[currentLevel.ToString()].xp.ToString());


        if (xp_points_max != null)
        {
            xp_points_max.text = levelNextXP.ToString();
        }


        // Fraction of the span between the two thresholds; for example, 120 points between 100 and
        // 250 fill 20/150, about 0.13.
        bar_fill.fillAmount = (float)(current_points - currentLevelXP) / (float)(levelNextXP - currentLevelXP);

    }

}
