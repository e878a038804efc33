/*
 * Drives the game's menus end to end inside the test host. Each test starts a server through the
 * fixture, boots the game, advances frames until a condition on the UI holds, and then checks
 * labels, active panels, scene names and log lines. Input goes through Tap, PressBack and UICamera
 * clicks on objects looked up by hierarchy path, so a renamed or moved object makes its lookup
 * fail. Several tests change static state, either by reflection (the localization parser, the
 * cached profile, the social login) or through settable fields such as Application.platform, and
 * restore some of it in finally blocks or Dispose, because statics outlive a test. A restart is
 * played by broadcasting OnApplicationQuit and calling Host.Program.Start again.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using InGame.Utils;
using LanesServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : StartFixture
    {
        // The game is told it quits, as the host does at the end, so its connection doesn't outlive the test; the
        // server is given a moment to finish the requests still on their way before its folder goes.
        public override void Dispose()
        {
            // PlayerPrefs is reached as a static here, so its file path would carry into the next
            // test in this process unless it is cleared before the base teardown runs.
            PlayerPrefs.FilePath = null;
            base.Dispose();
        }

        /// <summary>
        /// Object resolves to UnityEngine.Object, because only UnityEngine is imported and System
        /// is not. The call returns one active loaded object of type T, or null when there is none.
        /// </summary>
        static T Find<T>() where T : Object
        {
            return Object.FindObjectOfType<T>();
        }

        static GameObject SettingsPanel()
        {
            // The panel is reached through the settings button's ButtonController target rather
            // than by its own name. GameObject.Find only returns active objects, and the panel
            // stays inactive until the button opens it.
            return GameObject.Find("ButtonSettings").GetComponent<ButtonController>().targetPanel;
        }

        // The title of the error popup when it shows, else null.
        static string ErrorTitle()
        {
            GameObject title = GameObject.Find("ErrorPanel/Title");
            // An empty label counts as no popup, so a title object that is left in the scene with
            // cleared text does not end the waits that poll this method.
            return title == null || title.GetComponent<UILabel>().text == string.Empty ? null : title.GetComponent<UILabel>().text;
        }

        [Fact]
        public void AnOldVersionIsToldInTheShippedTextsBeforeAnyDownloadAndRestartOpensTheStore()
        {
            GameServer server = StartServer();
            server.LoginVersion = "1.3";
            // Nulls LocUtils' private static parser so that texts loaded by an earlier test in
            // this process are not reused. The popup must then show the texts the game ships with,
            // which the Downloaded check below confirms.
            typeof(LocUtils).GetField("parser", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Host.Program.Start();
            RunFrames(300, true, () => ErrorTitle() != null);

            Assert.False(LocUtils.Downloaded);
            // The game is still in the GameFlow scene, so the version check stops the start before
            // the main menu loads.
            Assert.Equal("GameFlow", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal("Update required", ErrorTitle());
            Assert.Equal("A new version is out. Please update.", GameObject.Find("ErrorPanel/Text").GetComponent<UILabel>().text);
            Tap("ErrorPanel/Restart");
            RunFrames(300, true, () => Application.lastOpenedURL == "market://details?id=com.example.lanes");
            Assert.Equal("market://details?id=com.example.lanes", Application.lastOpenedURL);
        }

        [Fact]
        public void ALostConnectionInTheMainMenuIsToldAndRestartLogsInAgain()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            // The id is kept so the end of the test can show that the second login found the same
            // profile.
            string id = PlayerProfile.Instance.data.pub.id;

            // The server's notice asks for a Restart first (back to the main menu, the tutorial off); the loss that
            // follows reaches only the session that runs since, which tells it and recovers.
            TurnTutorialOff();
            server.Broadcast(ServiceMessages.Message.Create(Model.Session.SERVER_NOTICE, "Server restarts in 5 minutes"));
            RunFrames(600, true, () => GameObject.Find("ErrorPanel/Restart") != null);
            Assert.Equal("Server restarts in 5 minutes", GameObject.Find("ErrorPanel/Text").GetComponent<UILabel>().text);
            Tap("ErrorPanel/Restart");
            RunFrames(600, true, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);

            // Stopping the server is the connection loss. The earlier Restart has already cleared
            // the notice, so the error below comes from this loss alone.
            server.Stop();
            RunFrames(300, true, () => ErrorTitle() != null);
            Assert.Equal("No connection", ErrorTitle());
            // The error must not be taken for the restart that the earlier notice asked for.
            Assert.DoesNotContain("ClientSession.onError : client is restarting...", log);
            // A server runs again before Restart is tapped, so the new login has something to
            // reach.
            StartServer();
            Tap("ErrorPanel/Restart");
            RunFrames(600, true, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);
            Assert.Equal("Main_Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(id, PlayerProfile.Instance.data.pub.id);
        }

        [Fact]
        public void MainMenuOpensEachTabAndTheBackKeyClosesAPanelOrAsksToQuit()
        {
            StartServer();
            ReachMainMenu();

            MenuHorizontalManager menu = Find<MenuHorizontalManager>();
            // The tabs are walked from the last to the first, so each tap scrolls from where the
            // previous tap left the view.
            for (int i = menu.panels.Length - 1; i >= 0; i--)
            {
                Tap("Button" + Host.Scenes.MenuTabs[i]);
                // Centering a child means moving the scroll view by the child's offset with the
                // sign flipped. For example, a panel at x = 640 is centered when the scroll sits
                // at -640.
                float target = -menu.panels[i].transform.localPosition.x;
                RunFrames(300, false, () => Mathf.Abs(menu.scroll.transform.localPosition.x - target) < 0.5f);
                Assert.Same(menu.panels[i], menu.grid.GetComponent<UICenterOnChild>().centeredObject);
                // With a precision of 0, xUnit rounds both values to whole numbers before
                // comparing them. A settled -639.7 therefore still equals a target of -640.
                Assert.Equal(target, menu.scroll.transform.localPosition.x, 0);
            }

            // The panel is taken before the tap while it is still inactive, which only works
            // through the button's target.
            GameObject settings = SettingsPanel();
            Tap("ButtonSettings");
            Assert.True(settings.activeSelf);
            PressBack();
            Assert.False(settings.activeSelf);

            // The exit popup's content is its first child. It is taken here while the parent can
            // still be found by name.
            GameObject exit = GameObject.Find("PopUpExit").transform.GetChild(0).gameObject;
            Tap("ButtonAltar");
            GameObject altar = Find<GachaController>().gameObject;
            // The first back press only closes the altar and does not open the exit popup. The
            // next press opens the popup and the one after closes it.
            PressBack();
            Assert.False(altar.activeSelf);
            Assert.False(exit.activeSelf);
            PressBack();
            Assert.True(exit.activeSelf);
            PressBack();
            Assert.False(exit.activeSelf);
            PressBack();
            // The back key on its own has not requested quitting here. Only the popup's Quit
            // button does that.
            Assert.False(EngineLoop.QuitRequested);
            Tap("PopUpExit/Content/ButtonQuit");
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void SettingsChangeTheLanguageAndQualityOpenTheFAQAndMutedMusicStaysMutedAfterARestart()
        {
            GameServer server = StartServer();
            // The preferences file lives in this test's data folder. It is loaded again after the
            // restart further down, so the settings it holds are what survives.
            string prefs = Path.Combine(data, "PlayerPrefs.txt");
            PlayerPrefs.Load(prefs);
            ReachMainMenu();

            GameObject settings = SettingsPanel();
            Tap("ButtonSettings");
            PanelSettingsController panel = settings.GetComponent<PanelSettingsController>();
            Assert.Equal("English", panel.LabelLanguage.text);
            Assert.Equal("High", panel.qualityLevel.text);

            Tap("Language_es");
            Assert.Equal("es", LocUtils.GetLanguage());
            Assert.Equal("Español", panel.LabelLanguage.text);
            // Changing the language also translates the quality label, which shows that the whole
            // panel is refreshed.
            Assert.Equal("Alta", panel.qualityLevel.text);
            string device = AndroidDeviceId.generateDeviceUniqueIdentifier();
            // The server stores the language for this device's id, so the wait lasts until the
            // change has gone over the connection.
            RunFrames(300, true, () => server.LanguageOf(device) == "es");
            Assert.Equal("es", server.LanguageOf(device));

            Tap("QualityGood");
            Assert.Equal(QualityManager.QualityLevel.Good, QualityManager.GetQualityLevel());
            Assert.Equal((int)QualityManager.QualityLevel.Good, QualitySettings.GetQualityLevel());
            Assert.Equal("Media", panel.qualityLevel.text);
            // Index 1 of the selection toggles is the one this test shows being switched on for
            // Good.
            Assert.True(panel.qualityLevelSelection[1].GetComponent<UIToggle>().value);

            RuntimePlatform platform = Application.platform;
            // Android is set only around the FAQ tap and restored right after, so the FAQ path for
            // that platform runs without the change leaking into the later steps.
            Application.platform = RuntimePlatform.Android;
            Tap("ButtonFAQ");
            Application.platform = platform;
            Assert.Contains("Helpshift: FAQ shown", log);

            Assert.True(GameObject.Find("MenuMusic").GetComponent<AudioSource>().isPlaying);
            Tap("ButtonMusic");
            Assert.Equal(0f, SoundSettings.GetMusicLevel());

            // Components get their quit message, so they can save before the game starts over on
            // the reloaded preferences file.
            EngineLoop.BroadcastToAll("OnApplicationQuit", null);
            PlayerPrefs.Load(prefs);
            Host.Program.Start();
            RunFrames(600, true, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);
            Assert.Equal(0f, SoundSettings.GetMusicLevel());
            Assert.False(GameObject.Find("MenuMusic").GetComponent<AudioSource>().isPlaying);
            // The restart built new objects, so the panel is looked up again.
            settings = SettingsPanel();
            Tap("ButtonSettings");
            // The music button is read as on, which here stands for the muted state that the start
            // restored.
            Assert.True(settings.GetComponent<PanelSettingsController>().MusicButton.value);
            Assert.Equal("es", LocUtils.GetLanguage());
        }

        static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<UILabel>().text;
        }

        // Another device in this process: its own id, no profile yet, and its Facebook SDK not signed in.
        static void NewDevice()
        {
            // Clearing the preferences drops the stored device id, so the next login comes as a
            // new device.
            PlayerPrefs.DeleteAll();
            // PlayerProfile's private static s_data is nulled so that the next start does not
            // reuse the profile cached by the first device.
            typeof(PlayerProfile).GetField("s_data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(SocialManager).GetProperty("FacebookLoggedIn").SetValue(null, false);
        }

        [Fact]
        public void AnAccountLinkedOnOneDeviceIsRestoredOnAnotherAfterAServerRestartAndTheDebugPanelUnlinksIt()
        {
            GameServer server = StartServer();
            // The social SDK's signed-in account is static, so the finally block clears it for the
            // tests that follow.
            Facebook.FB.AccountId = "fb-1001";
            Facebook.FB.AccountName = "Ada";
            try
            {
                ReachMainMenu();
                string first = PlayerProfile.Instance.data.pub.id;
                Tap("ButtonSettings");
                Tap("ButtonFacebook");
                RunFrames(300, true, () => GameObject.Find("AccountManager/PanelAccountConfirmation") != null);
                Assert.Equal("Connected as Ada", Text("LabelFacebook"));
                Assert.Equal("Account linked", Text("AccountManager/PanelAccountConfirmation/LabelHeader"));
                Tap("AccountManager/PanelAccountConfirmation/ButtonOk");
                Assert.Null(GameObject.Find("AccountManager"));

                // The first device quits and its server stops. The new server must still know the
                // link for the restore to work.
                EngineLoop.BroadcastToAll("OnApplicationQuit", null);
                server.Stop();
                server = StartServer();
                NewDevice();
                ReachMainMenu();
                // A different id proves that the second device starts on a profile of its own
                // before it links.
                Assert.NotEqual(first, PlayerProfile.Instance.data.pub.id);
                Tap("ButtonSettings");
                Tap("ButtonFacebook");
                RunFrames(300, true, () => GameObject.Find("AccountManager/PanelChooseAccount") != null);
                Assert.Equal("You", Text("AccountManager/PanelChooseAccount/LinkedAccount/LabelName"));
                // The current-account side of the chooser shows this device's gems, while the
                // linked side is labelled You.
                Assert.Equal(PlayerProfile.Instance.data.gems.ToString(), Text("AccountManager/PanelChooseAccount/CurrentAccount/LabelGems"));
                Tap("AccountManager/PanelChooseAccount/ButtonLinkedAccount");
                RunFrames(300, true, () => GameObject.Find("AccountManager/PanelAccountConfirmation") != null);
                Assert.Equal("Your previous account is loaded.", Text("AccountManager/PanelAccountConfirmation/LabelMessage"));
                Tap("AccountManager/PanelAccountConfirmation/ButtonOk");
                // The wait includes the id check, because the scene and the loaded flag are
                // already true before the switch to the first profile takes place.
                RunFrames(600, true, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded && PlayerProfile.Instance.data.pub.id == first);
                Assert.Equal(first, PlayerProfile.Instance.data.pub.id);

                // Unlinking removes this device's tie to the profile, and Reload starts over on a
                // fresh one. The account itself stays mapped to the first profile on the server,
                // as the last check shows.
                SROptions.Current.UnlinkDevice();
                SROptions.Current.Reload();
                RunFrames(600, true, () => PlayerProfile.IsLoaded && PlayerProfile.Instance.data.pub.id != first);
                Assert.NotEqual(first, PlayerProfile.Instance.data.pub.id);
                Assert.Equal(first, server.LinkedProfile("fb-1001"));
            }
            finally
            {
                Facebook.FB.AccountId = null;
                Facebook.FB.AccountName = null;
            }
        }

        [Fact]
        public void TheRatePopupsButtonsFollowItsRuleAndTheDebugPanelResetsTheProfile()
        {
            StartServer();
            RuntimePlatform platform = Application.platform;
            Application.platform = RuntimePlatform.Android;
            int loads = 0;
            // Counts every profile load, so that each pass of the loop can wait for a load that
            // happens after its own tap.
            System.Action loaded = () => loads++;
            Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, loaded);
            try
            {
                ReachMainMenu();
                string id = PlayerProfile.Instance.data.pub.id;

                // The rule: the last battle won, rank 23 or better, not rated yet, and RATE_THE_APP_TIME passed since the last reminder.
                GameObject popup = Find<RateTheApp>().popupRateMe;
                // A recorded win on the last battle and rank 23 meet the first two parts of the
                // rule.
                PlayerProfile.Instance.data.pub.last_wins.Add(true);
                SROptions.Current.Rank = 23;
                for (int i = 0; i < 2; i++)
                {
                    SROptions.Current.RateTheApp();
                    System.DateTime reset = System.DateTime.Now;
                    // The wait is measured on the wall clock with DateTime.Now, not in frames, so
                    // that time passes since the debug panel's reset toward the rule's interval.
                    RunFrames(300, true, () => (System.DateTime.Now - reset).TotalSeconds > 1.5);
                    SROptions.Current.Apply();
                    RunFrames(300, true, () => popup.activeSelf);
                    Assert.True(popup.activeSelf);
                    // The first pass answers Ask Later and the second answers Rate. Each time the
                    // popup must close at once.
                    Tap(i == 0 ? "RateTheApp/PopupRateMe/ButtonAskLater" : "RateTheApp/PopupRateMe/ButtonRate");
                    Assert.False(popup.activeSelf);
                    int before = loads;
                    SROptions.Current.Apply();
                    // The wait counts loads from the value taken after the tap, so only a load
                    // triggered by this Apply ends it. After it the popup must stay hidden,
                    // whichever answer was given.
                    RunFrames(300, true, () => loads > before);
                    Assert.False(popup.activeSelf);
                }
                // Rate opened the store page.
                Assert.Equal("market://details?id=com.dorrinia.lanes", Application.lastOpenedURL);

                SROptions.Current.ResetPlayerProfile();
                RunFrames(300, true, () => PlayerProfile.Instance.data.pub.id != id);
                Assert.NotEqual(id, PlayerProfile.Instance.data.pub.id);
                Assert.Empty(PlayerProfile.Instance.data.completed_tutorials);
                // A reset profile gets a new id and no finished tutorials, and is still given a
                // guaranteed box with a nonzero id.
                Assert.NotEqual(0, PlayerProfile.Instance.data.guaranteed_box.id);
            }
            finally
            {
                Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, loaded);
                Application.platform = platform;
            }
        }

        [Fact]
        public void AFirstRunIsTrackedByBothAnalytics()
        {
            StartServer();
            ReachMainMenu();
            string id = PlayerProfile.Instance.data.pub.id;
            Assert.Contains("AppsFlyer: user " + id, log);
            Assert.Contains("AppsFlyer: af_login ", log);
            // The first-run battle has been reported as a win, under this player's id.
            Assert.Contains(log, l => l.StartsWith("Omniata: finish_combat " + id) && l.Contains("[victory, win]"));
        }

        [Fact]
        public void TheMenuBannerIsReplacedByTheBundleTheServerServesAndAMissingBundleLeavesItWithoutAThrow()
        {
            StartServer();
            ReachMainMenu();
            // The default Banner object goes away once the bundle that the server serves is
            // instantiated as a clone.
            RunFrames(100, true, () => GameObject.Find("MenuBanner/Banner") == null);
            Assert.Null(GameObject.Find("MenuBanner/Banner"));
            Assert.NotNull(GameObject.Find("MenuBanner/menu_banner(Clone)"));

            string content = Path.Combine(data, "content");
            // A copy of the shipped content goes into this test's data folder for the second
            // server. The bundle request against that folder fails with 404, as the log check
            // below shows.
            Directory.CreateDirectory(content);
            foreach (string file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Content")))
            {
                File.Copy(file, Path.Combine(content, Path.GetFileName(file)));
            }
            EngineLoop.BroadcastToAll("OnApplicationQuit", null);
            StartServer(content);
            Host.Program.Start();
            // The log is cleared so that only lines from the second start count.
            log.Clear();
            RunFrames(600, true, () => log.Any(l => l.StartsWith("AssetBundleManager : can't download")));
            Assert.Contains(log, l => l.EndsWith("/AssetBundles/menu_banner : 404 Not Found"));
            // A predicate that is always false makes RunFrames use its whole count. Ten more
            // frames pass after the failed download, and then the default banner must still be
            // there and no exception may have been logged.
            RunFrames(10, true, () => false);
            Assert.NotNull(GameObject.Find("MenuBanner/Banner"));
            Assert.DoesNotContain(log, l => l.Contains("Exception:"));
        }
    }
}
