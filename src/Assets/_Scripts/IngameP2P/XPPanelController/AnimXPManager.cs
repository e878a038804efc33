/*
 * Animates an XP bar and level label so that gained XP fills in small steps. On enable it rebuilds
 * the bar from the profile's XP minus the pending delta. It then listens for XP_COLLECTING amounts
 * and for UPDATE_XP_BAR, which rebuilds the bar. Each gain runs a chain of coroutines that moves
 * the white bar first and rolls over to the next level when the gain passes the level cap. When
 * the gain is done it copies the white fill to the main bar and broadcasts XP_COLLECTED_ARRIVED.
 * Level thresholds come from the content's xp table, keyed by the level number as a string.
 */
using ServiceMessages;
using System.Collections;
using System.Linq;
using UnityEngine;

public class AnimXPManager : MonoBehaviour
{
    [SerializeField]
    public UILabel xp_level;

    [SerializeField]
    public UISprite bar_fill;

    [SerializeField]
    public UISprite bar_fill_white;

    private int prev_level_max_points;

    private int current_level_max_points;

    private int current_points;

    private int current_level;

    private void OnEnable()
    {
        Messenger<int>.AddListener(MessengerEventsEnum.XP_COLLECTING, addXP);
        Messenger.AddListener(MessengerEventsEnum.UPDATE_XP_BAR, initXP);
        initXP();
    }

    private void OnDisable()
    {
        Messenger<int>.RemoveListener(MessengerEventsEnum.XP_COLLECTING, addXP);
        Messenger.RemoveListener(MessengerEventsEnum.UPDATE_XP_BAR, initXP);
    }

    private void initXP()
    {
        // Starts from the XP held before the pending delta, so that the delta can be animated on
        // top of it.
        current_points = PlayerProfile.Instance.data.pub.xp - XPController.Instance.delta_xp;
        var levels = Lanes.Content.Parser.xp.ToList();
        // Picks the first level whose threshold is above the current points, in table order, and
        // falls back to the last level if none is. For example, with thresholds 1:100 and 2:250,
        // 120 points give level 2.
        string result = levels.SkipWhile(p => p.Value.xp <= current_points).Select(p => p.Key).DefaultIfEmpty(levels.Last().Key).First();
        xp_level.text = result;
        current_level = int.Parse(result);
        // Despite its name, this holds the level below, whose threshold is where the bar starts.
        int next_level = current_level - 1;
        calculateMaxPoints(current_level, next_level);
        // The fill is the progress between the lower threshold and this level's threshold. For
        // example, 120 points between 100 and 250 gives 20/150, about 0.13.
        bar_fill.fillAmount = ((float)(current_points - prev_level_max_points) / (current_level_max_points - prev_level_max_points));
        bar_fill_white.fillAmount = ((float)(current_points - prev_level_max_points) / (current_level_max_points - prev_level_max_points));
    }

    private void calculateMaxPoints(int current_level, int prev_level)
    {
        current_level_max_points = Lanes.Content.Parser.xp[current_level.ToString()].xp;
        // Level 0 and below have no entry, so the bar of the first level starts at zero.
        prev_level_max_points = prev_level <= 0 ? 0 : Lanes.Content.Parser.xp[prev_level.ToString()].xp;
    }

    public void addXP(int delta)
    {
        int total = current_points + delta;
        int nextLevel_points = 0;

        // When the gain reaches the cap, only the part up to the cap is animated and the rest is
        // carried. For example, 200 points with cap 250 and delta 80 animate 50 and carry 30.
        if (total >= current_level_max_points)
        {
            delta = current_level_max_points - current_points;
            nextLevel_points = total - current_level_max_points;
        }

        // Each step is a fifth of the delta, and at least 1, so a run takes about five ticks of
        // 0.1 s.
        StartCoroutine(animAddingXP(Mathf.Max(1, delta / 5), delta, nextLevel_points));
    }

    private IEnumerator animAddingXP(int q, int delta, int nextLevel_points)
    {
        yield return new WaitForSeconds(0.1f);
        current_points += q;
        delta -= q;
        bar_fill_white.fillAmount = ((float)(current_points - prev_level_max_points) / (current_level_max_points - prev_level_max_points));
        if (delta <= 0)
        {
            // An exact hit on the cap leaves the carry at zero, so the bar ends full without a
            // level change.
            if (nextLevel_points != 0)
            {
                current_level++;
                calculateMaxPoints(current_level, current_level - 1);
                // The points restart at the new level's lower threshold, and the carry is then
                // animated through addXP, which may roll over again.
                current_points = prev_level_max_points;
                xp_level.text = current_level.ToString();
                bar_fill.fillAmount = (0);
                bar_fill_white.fillAmount = (0);
                addXP(nextLevel_points);
            }
            else
            {
                // The main bar catches up to the white preview only once the whole gain is shown.
                bar_fill.fillAmount = (bar_fill_white.fillAmount);
                Messenger.Broadcast(MessengerEventsEnum.XP_COLLECTED_ARRIVED);
            }
        }else
        {
            // Each tick starts a fresh coroutine with the reduced remainder, instead of looping.
            StartCoroutine(animAddingXP(q, delta, nextLevel_points));
        }
    }
}
