/*
 * Starts, restarts and resets NGUI tween groups under a GameObject. Each call gathers the
 * UITweener components on the object and its children, inactive ones included, whose tweenGroup
 * equals the given number. The enums only name group numbers, so each TweenType overload is its
 * int form with a cast.
 */
using UnityEngine;

public static class PlayTweens
{
    public enum TweenType
    {
        RANK_REWARDS = 70,
        RANK_BADGE_OVER = 71,
        RANK_BADGE_OVER_REVERSE = 72
    }

    // BADGE_RESET and FLAG_RESET are the groups BadgeLogic resets on its flag, the same ones LeagueRankLogic names RANK_BADGE_OVER(_REVERSE).
    public enum ePlayOrder
    {
        /// <summary>
        /// BADGE_RESET is 71 and FLAG_RESET is 72; REVERSE (73) has no TweenType counterpart.
        /// </summary>
        BADGE_RESET = TweenType.RANK_BADGE_OVER,
        FLAG_RESET = TweenType.RANK_BADGE_OVER_REVERSE,
        REVERSE = 73
    }

    static UITweener[] Tweens(GameObject go, int group)
    {
        return System.Array.FindAll(go.GetComponentsInChildren<UITweener>(true), tw => tw.tweenGroup == group);
    }

    static void Restart(UITweener tw, bool forward)
    {
        // Disabling and sampling first puts the widget at its start at once (factor 0 going
        // forward, 1 in reverse). Play then runs the whole tween again.
        tw.enabled = false;
        tw.tweenFactor = forward ? 0f : 1f;
        tw.Sample(tw.tweenFactor, false);
        tw.Play(forward);
    }

    public static void Play(GameObject go, int group)
    {
        foreach (UITweener tw in Tweens(go, group))
        {
            tw.Play(true);
        }
    }

    public static void ResetAndPlay(this GameObject go, int group)
    {
        foreach (UITweener tw in Tweens(go, group))
        {
            Restart(tw, true);
        }
    }

    public static void ResetAndPlay(GameObject go, TweenType type)
    {
        ResetAndPlay(go, (int)type);
    }

    public static void ResetAndPlayReverse(GameObject go, TweenType type)
    {
        foreach (UITweener tw in Tweens(go, (int)type))
        {
            Restart(tw, false);
        }
    }

    public static void ResetTweens(GameObject go, int group)
    {
        foreach (UITweener tw in Tweens(go, group))
        {
            // Each tween is left drawn at its start and disabled, so nothing moves until a later
            // Play or ResetAndPlay.
            tw.tweenFactor = 0f;
            tw.Sample(0f, false);
            tw.enabled = false;
        }
    }

    public static void ResetTweens(GameObject go, TweenType type)
    {
        ResetTweens(go, (int)type);
    }
}
