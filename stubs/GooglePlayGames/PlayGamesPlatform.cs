// Stand-in for the Google Play Games sign-in: this machine has no Google account, so sign-in answers "not signed in".
using System;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public void Authenticate(Action<bool> callback, bool silent)
        {
            Debug.Log("PlayGamesPlatform: no Google account on this device");
            callback(false);
        }
    }
}
