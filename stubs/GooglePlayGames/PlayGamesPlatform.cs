// Stand-in for the Google Play Games sign-in and achievements: the device has a Google account only when one is set.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        /// <summary>The id of the Google account on this device, or null when there is none.</summary>
        public static string AccountId;

        /// <summary>The achievements unlocked for the signed-in account.</summary>
        public readonly HashSet<string> Unlocked = new HashSet<string>();

        public string UserId { get; private set; }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            UserId = AccountId;
            if (UserId == null)
            {
                Debug.Log("PlayGamesPlatform: no Google account on this device");
            }
            callback(UserId != null);
        }

        public void UnlockAchievement(string id)
        {
            Unlocked.Add(id);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("PlayGamesPlatform: achievements shown");
        }
    }
}
