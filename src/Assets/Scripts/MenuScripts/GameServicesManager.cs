/*
 * Signs the player in to Google Play Games, silently at start and with the sign-in UI on SignIn,
 * and records the result and user ID. On success it broadcasts the ID and unlocks each achievement
 * the profile marks completed. LoginInProgress stops a second sign-in while one is pending, and
 * IsServicesUIOpen stays true from showing the achievements UI until the app next resumes.
 */
using UnityEngine;
using GooglePlayGames;

public class GameServicesManager : MonoBehaviour
{
    public static GameServicesManager instance { get; private set; }

    public static bool LoginInProgress { get; private set; }

    public static bool IsServicesUIOpen { get; private set; }

    public bool IsLoggedIn { get; private set; }

    /// <summary>
    /// Reads the static flag, so every instance reports the same value.
    /// </summary>
    public bool IsLoggingIn { get { return LoginInProgress; } }

    public string GameServiceId { get; private set; }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        Authenticate(true);
    }

    public void SignIn()
    {
        if (!IsLoggedIn && !LoginInProgress)
        {
            Authenticate(false);
        }
    }

    void Authenticate(bool silent)
    {
        LoginInProgress = true;
        // With silent true the platform tries without showing UI, and OnSignIn runs when it
        // answers.
        PlayGamesPlatform.Instance.Authenticate(OnSignIn, silent);
    }

    void OnSignIn(bool success)
    {
        LoginInProgress = false;
        IsLoggedIn = success;
        GameServiceId = success ? PlayGamesPlatform.Instance.UserId : null;
        Debug.Log("GameServicesManager : signed in=" + success);
        if (success)
        {
            Messenger<string>.Broadcast(MessengerEventsEnum.GAMESERVICE_ID_CHANGED, GameServiceId);
            UpdateAchievements();
        }
    }

    public void UpdateAchievements()
    {
        // Nothing is unlocked before sign-in or before the profile data exists; a successful
        // sign-in calls this again.
        if (!IsLoggedIn || PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
        {
            return;
        }
        foreach (ServiceMessages.Achievement achievement in PlayerProfile.Instance.data.achievements)
        {
            if (achievement.completed)
            {
                PlayGamesPlatform.Instance.UnlockAchievement(achievement.id);
            }
        }
    }

    public void ShowAchievementsUI()
    {
        if (IsLoggedIn)
        {
            IsServicesUIOpen = true;
            PlayGamesPlatform.Instance.ShowAchievementsUI();
        }
    }

    void OnApplicationPause(bool paused)
    {
        // Any resume clears the flag, whatever caused the pause.
        if (!paused)
        {
            IsServicesUIOpen = false;
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
