using UnityEngine;
using GooglePlayGames;

public class GameServicesManager : MonoBehaviour
{
    public static GameServicesManager instance { get; private set; }

    public static bool LoginInProgress { get; private set; }

    public static bool IsServicesUIOpen { get; private set; }

    public bool IsLoggedIn { get; private set; }

    public string GameServiceId { get; private set; }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        LoginInProgress = true;
        PlayGamesPlatform.Instance.Authenticate(OnSignIn, true);
    }

    void OnSignIn(bool success)
    {
        LoginInProgress = false;
        IsLoggedIn = success;
        Debug.Log("GameServicesManager : signed in=" + success);
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
