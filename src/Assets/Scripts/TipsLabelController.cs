/*
 * Shows one localized loading tip once localization has downloaded, using the tutorial tip family
 * while a tutorial is running. Tips are numbered from 1. The current number is stored in
 * PlayerPrefs and goes up by one only when at least 10 seconds have passed since the previous tip.
 */
using UnityEngine;
using System.Collections;
using InGame.Utils;

public class TipsLabelController : MonoBehaviour
{
    private const string TIP_KEY = "LanesTipCurrentKey";
    private const float MIN_TIME_TO_CHANGE_TIP = 10.0f; // seconds

    public UILabel label;

    private static float lastTipTime;

    private IEnumerator Start()
    {
        label.text = string.Empty;

        while (!LocUtils.Downloaded)
        {
            yield return new WaitForEndOfFrame();
        }

        string tid = !Tutorial.Running ? "TID_LOADING_TIP_{0}" : "TID_LOADING_TIP_TUTO_{0}";

        int count = Count(tid);

        if (count > 0)
        {
            ReplaceTidIfRequired();
            ShowTID(tid, count);
        }
        else
        {
            Debug.LogWarning("No loading tips found in content.");
        }
    }

    private void ShowTID(string tid, int count)
    {
        // Wraps the stored number into 1..count: with 5 tips, 7 gives 2, and 5 gives 0, which
        // becomes 5.
        int validIndex = GetCurrentTip() % count;

        if (validIndex == 0)
        {
            validIndex = count;
        }

        label.text = LocUtils.Localize(string.Format(tid, validIndex));
    }

    private int Count(string tid)
    {
        int i;

        // Counts consecutive keys from 1 upward and stops at the first missing one.
        for (i = 0; LocUtils.HasKey(string.Format(tid, i + 1)); i++) { }

        return i;
    }

    private void ReplaceTidIfRequired()
    {
        // lastTipTime is static and starts at 0, so the first tip shown never advances the
        // counter.
        if (lastTipTime > 0 && Time.realtimeSinceStartup >= MIN_TIME_TO_CHANGE_TIP + lastTipTime)
        {
            PlayerPrefs.SetInt(TIP_KEY, GetCurrentTip() + 1);
        }

        lastTipTime = Time.realtimeSinceStartup;
    }

    private int GetCurrentTip()
    {
        return PlayerPrefs.GetInt(TIP_KEY, 1);
    }
}
