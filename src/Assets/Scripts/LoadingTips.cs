/*
 * Chooses which loading-screen panel appears each time this object is enabled: the logo, the email
 * panel or the tips. During the tutorial, the logo shows on the first enable after startup or
 * Reset, and tips show after that. Outside the tutorial, tips show if Show was called, or if more
 * than 20 seconds have passed, downloads are complete and a qualifying scene is loaded. Each
 * enable consumes the showTips request.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Lanes;

public class LoadingTips : MonoBehaviour
{
    static bool firstTime = true;

    public static void Reset()
    {
        firstTime = true;
    }
    public GameObject logo;
    public GameObject email;
    public GameObject tips;
    static bool showTips;
    public static void Show()
    {
        showTips = true;
    }
    void OnEnable()
    {
        if (Tutorial.Running)
        {
            logo.SetActive(firstTime);
            tips.SetActive(!firstTime);
            firstTime = false;
        }
        else
        {
            // && binds tighter than ||, so this is true when GameFlow is loaded with a next scene
            // other than Main_Menu, or when the in-game Main scene is loaded.
            bool needTutorial = IsSceneBeingLoaded("GameFlow") && GameFlow.NextScene != "Main_Menu" || IsSceneBeingLoaded("Design/InGame/Scenes/Main");
            if (Time.realtimeSinceStartup > 20 && Downloader.AllDownloaded)
            {
                if (needTutorial)
                {
                    showTips = true;
                }
            }
            logo.SetActive(!showTips);
            email.SetActive(!showTips);
            tips.SetActive(showTips);
            showTips = false;
        }

    }


    /// <summary>
    /// Matches by name against every scene currently in SceneManager's list.
    /// </summary>
    bool IsSceneBeingLoaded(string name)
    {
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            if (SceneManager.GetSceneAt(i).name == name) return true;
        }
        return false;
    }
}
