/*
 * Acts as a routing scene: a coroutine waits until the player profile is loaded, downloads have
 * finished and any game-services login is over, then loads the next scene. When the "tutorial"
 * pref is on, it walks a fixed, ordered list of tutorial steps and starts the first one the
 * profile has not completed, setting up a bot battle config before loading that step's scene.
 * Otherwise it loads the static NextScene and resets it to "Main_Menu", so a value set by other
 * code is used for one pass only.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Common;
using InGame.Utils;

public class GameFlow : MonoBehaviour 
{
    /// <summary>
    /// Static, so the count survives the reloads of the GameFlow scene it guards and caps them at
    /// three for the whole session.
    /// </summary>
    static int restartAttempts = 0;

    /// <summary>
    /// Scene loaded when no tutorial step takes over; other code can set it before loading
    /// GameFlow, and it is reset to "Main_Menu" after each use.
    /// </summary>
    public static string NextScene = "Main_Menu";

    /// <summary>
    /// Runs as a Unity coroutine, so each yield lets frames pass while the profile, downloads and
    /// login finish.
    /// </summary>
    IEnumerator Start()
    {
        Debug.Log("[Profiling] GameFlow Start");

        while ( !PlayerProfile.IsLoaded || !Downloader.AllDownloaded )
        {
            yield return null;
        }
        yield return new WaitForEndOfFrame();

        while ( GameServicesManager.LoginInProgress )
        {
            yield return null;
        }

        PlayerProfile profile = PlayerProfile.Instance;
        
        Debug.Log("language started ->"+LocUtils.GetLanguage());

        bool loadingLevel = false;


        string tutorialPrefs = PlayerPrefs.GetString ("tutorial", Tutorial.DefaultEnabledState);
        Debug.Log("Tutorial enabled: "+tutorialPrefs);

        // The pref is stored as a string and must equal bool.TrueString, i.e. "True", exactly; any
        // other value disables the tutorial below.
        if(tutorialPrefs == bool.TrueString)
        {
            if(Tutorial.Instance == null)
            {
                Debug.LogWarning("Tutorial object not found! Check if it's enabled in your scene, restart attempt: "+restartAttempts);
                // Reload GameFlow up to three times hoping the Tutorial object appears; after
                // that, with Tutorial.Instance still null, no step starts and NextScene is loaded
                // instead.
                if(restartAttempts < 3)
                {
                    restartAttempts++;
                    SceneManager.LoadScene ("GameFlow");
                    yield break;
                }
            }

            if(Tutorial.Instance != null)
            {
                // Order matters: the first step not yet completed is started, so e.g. with
                // FirstBattle and AfterFirstBattle done, SecondBattle runs in Battle_castles.
                List<KeyValuePair<string, string>> tutorials = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("FirstBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("AfterFirstBattle", "Main_Menu"),
                    new KeyValuePair<string, string>("SecondBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("AfterSecondBattle", "Main_Menu"),
                    new KeyValuePair<string, string>("ThirdBattle", "Battle_castles"),
                    new KeyValuePair<string, string>("CongratsEndTutorial", "Main_Menu"),
                    new KeyValuePair<string, string>("ClaimMission", "Main_Menu"),
                    new KeyValuePair<string, string>("ShowAltar", "Main_Menu"),
                };

                // Completion state is re-read from the profile before the checks below use it.
                Tutorial.Instance.RefreshFromProfile();

                Debug.Log("Searching next tutorial");
                foreach (KeyValuePair<string, string> pair in tutorials)
                {
                    if (!Tutorial.Instance.IsTutorialCompleted(pair.Key))
                    {
						TrackingClient.trackCustomEvent("tutorial_step",
							Tracking.Parameters("message", 
								string.Format("Starting tutorial '{0}' in scene '{1}'", pair.Key, pair.Value),
								"tutorial_step", "00050",
                                "tutorial_time_since_start", ((int)Time.realtimeSinceStartup).ToString()));

                        Tutorial.Instance.Reset();
                        Tutorial.Instance.tutorialId = pair.Key;

                        // Only the three battle steps pick a tutorial game mode; menu steps leave
                        // NextGameMode as it was, though the bot flag and battle config are still
                        // set.
                        if(pair.Key == "FirstBattle")
                        {
                            GameManager.NextGameMode = EGameMode.Tutorial0;
                        }
                        else if(pair.Key == "SecondBattle")
                        {
                            GameManager.NextGameMode = EGameMode.Tutorial1;
                        }
                        else if(pair.Key == "ThirdBattle")
                        {
                            GameManager.NextGameMode = EGameMode.Tutorial2;
                        }
                        GameManager.PlayAgainstBot = true;

                        ServiceMessages.BattleConfig battleConfig = Lanes.BattleConfigurator.CreateConfig(
                            new ServiceMessages.PlayerProfileData[] { profile.data },
                            Lanes.Content.Parser);
                        battleConfig.sceneId = "Tutorial";
                        PhotonGameClient.BattleConfig = battleConfig;
                        // An empty room id together with PlayAgainstBot sets up a local bot battle
                        // rather than an online room.
                        PhotonGameClient.RoomId = string.Empty;


                        string scene = pair.Value;
                        if (scene != string.Empty)
                        {
                            SceneManager.LoadScene(scene);
                            NextScene = "Main_Menu";
                            // Stops the fallback load at the end, which would otherwise replace
                            // this scene load with NextScene.
                            loadingLevel = true;
                        }
                        Debug.Log(string.Format("Starting tutorial '{0}' in scene '{1}'", pair.Key, scene));
                        break;
                    }
                }
            }
        }
        else
        {
            if(Tutorial.Instance != null)
            {
                Tutorial.Instance.enabled = false;
            }
        }

        // Reached when the tutorial is off, every step is completed, or no Tutorial object was
        // found after the retries.
        if(!loadingLevel) 
        {
            Debug.Log( string.Format( "[Profiling] Loading scene '{0}'",NextScene ));
            SceneManager.LoadScene( NextScene );
            NextScene = "Main_Menu";
        }
    }
}
