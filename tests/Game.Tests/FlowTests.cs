/*
 * Drives the game from a fresh device start through login, content download, the first tutorial
 * battle and the main menu, against a GameServer running in the same process. StartFixture gives
 * each test its own temporary data folder and records every log line. It also clears PlayerPrefs
 * and the cached profile so each test is a first start, and points the host at the last server
 * started. Dispose tells the game it quits, stops the servers, resets the engine and deletes the
 * folder. Its helpers advance the engine frame by frame, either paced to real time or at full
 * speed, and wait on scenes, messages and taps. Drain runs a download coroutine to its end outside
 * the engine loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using LanesServer;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A first start on a fresh device: its own data folder, the log recorded, the server stand-in in process, and
    /// the way from the start to the main menu.
    /// </summary>
    public abstract class StartFixture : IDisposable
    {
        /// <summary>
        /// A new Guid names a separate folder for each test instance, since xUnit makes one
        /// instance per test.
        /// </summary>
        protected readonly string data = Path.Combine(Path.GetTempPath(), "lanes-test-" + Guid.NewGuid().ToString("N"));
        protected readonly List<string> log = new List<string>();
        /// <summary>
        /// The log handler is kept in a field so that Dispose can remove the same delegate.
        /// </summary>
        readonly Application.LogCallback record;
        readonly List<GameServer> servers = new List<GameServer>();

        protected StartFixture()
        {
            record = (text, stack, type) => log.Add(text);
            Application.logMessageReceived += record;
            // The client keeps its files under data/client and each server under data/server, so
            // deleting data removes both.
            Application.persistentDataPath = Path.Combine(data, "client");
            PlayerPrefs.DeleteAll();
            // PlayerProfile keeps the last profile in a static for the process: each test is a first start.
            typeof(PlayerProfile).GetField("s_data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= record;
            // The game is told it quits first, then the servers are stopped, the engine is reset,
            // and after a 250 ms pause the folder is deleted recursively.
            EngineLoop.BroadcastToAll("OnApplicationQuit", null);
            servers.ForEach(s => s.Stop());
            EngineLoop.Reset();
            System.Threading.Thread.Sleep(250);
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }

        protected GameServer StartServer(string content = null)
        {
            GameServer server = new GameServer(Path.Combine(data, "server"), content);
            server.Start();
            servers.Add(server);
            // The host's lobby is set to the server started last, so a second StartServer moves
            // the game to that server.
            Host.Program.Lobby = server.LobbyAddress;
            return server;
        }

        /// <summary>From the start through the first tutorial battle, played to its end, to the loaded main menu.</summary>
        protected void ReachMainMenu()
        {
            // Each stage has a frame budget: up to 300 paced frames to reach the battle, up to
            // 5000 unpaced ones for the battle itself, and up to 900 paced ones for the main menu
            // and the profile. RunFrames does not assert, so a stage that runs out of frames shows
            // only in a later check.
            Host.Program.Start();
            RunFrames(300, true, () => SceneManager.GetActiveScene().name == "Battle_castles");
            RunFrames(5000, false, () => SceneManager.GetActiveScene().name == "GameFlow");
            RunFrames(900, true, () => SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);
            // The server has kept what the game sent on the way (the tutorial's save) once it answers a flush.
            bool flushed = false;
            Lanes.ClientSession.Callback flush = m => flushed |= m.Type == Model.Profile.FLUSH;
            Lanes.ClientSession.instance.OnMessage += flush;
            // The flush's answer arrives only after the messages sent before it, so seeing it
            // means the tutorial's save has reached the server.
            Lanes.ClientSession.instance.Send(Model.Profile.FLUSH);
            RunFrames(300, true, () => flushed);
            // The handler is removed so it does not outlive the wait.
            Lanes.ClientSession.instance.OnMessage -= flush;
        }

        /// <summary>The lobby's messages that reach the game, where a test listens to them.</summary>
        protected readonly List<Message> game = new List<Message>();

        protected Message GameWaits(string type, Func<Message, bool> match = null)
        {
            Message found = null;
            // The until check assigns found each time it runs, for up to 300 paced frames; the
            // first message of that type that passes match wins.
            RunFrames(300, true, () => (found = game.FirstOrDefault(m => m.Type == type && (match == null || match(m)))) != null);
            Assert.True(found != null, "the game got no " + type);
            // The message is removed once matched, so a later wait for the same type needs a new
            // message.
            game.Remove(found);
            return found;
        }

        /// <summary>The back key, pressed for a frame.</summary>
        protected static void PressBack()
        {
            Input.Press(KeyCode.Escape);
            // The until check is always false, so exactly one frame runs while the key is held.
            RunFrames(1, false, () => false);
            Input.Release(KeyCode.Escape);
        }

        /// <summary>A player who has turned the tutorial off, in the main menu: the tutorial under way stops too.</summary>
        protected static void TurnTutorialOff()
        {
            PlayerPrefs.SetString("tutorial", bool.FalseString);
            // Turning the Tutorial component off stops the tutorial under way; the saved
            // preference covers the rest of the session.
            Tutorial.Instance.enabled = false;
        }

        /// <summary>A player's tap on what the screen shows under that name or path, and the frames the menu takes to answer.</summary>
        protected static GameObject Tap(string name)
        {
            GameObject go = GameObject.Find(name);
            // GameObject.Find accepts either a name or a path; the assert message names what was
            // missing.
            Assert.True(go != null, name + " is not on the screen");
            UICamera.Click(go);
            // Five paced frames give the menu time to react to the click.
            RunFrames(5, true, () => false);
            return go;
        }

        // Runs frames as the host does, without telling the game it quits; paced to real time while the network is
        // waited on, at full speed through a battle played on the device.
        protected static void RunFrames(int frames, bool paced, Func<bool> until)
        {
            // The until check runs before every frame, so no frame runs if it is already true;
            // each paced frame then sleeps for one engine step in milliseconds.
            for (int i = 0; i < frames && !until(); i++)
            {
                EngineLoop.RunFrame();
                if (paced) System.Threading.Thread.Sleep((int)(Time.Step * 1000));
            }
        }
    }

    public class FlowTests : StartFixture
    {
        [Fact]
        public void StartLogsInDownloadsAndLoadsTheProfileThenGameFlowChoosesTheScene()
        {
            StartServer();
            PlayerProfileData profile = null;
            // The listener takes the profile at the moment PROFILE_LOADED is broadcast; it is
            // removed in the finally block because the Messenger is static.
            Action loaded = () => profile = PlayerProfile.Instance.data;
            Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, loaded);
            try
            {
                Host.Program.Start();
                Host.Program.Run(300, () => SceneManager.GetActiveScene().name == "Battle_castles");
            }
            finally
            {
                Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, loaded);
            }

            Assert.Equal("Battle_castles", SceneManager.GetActiveScene().name);
            Assert.Contains("Starting tutorial 'FirstBattle' in scene 'Battle_castles'", log);
            Assert.True(Downloader.AllDownloaded);
            Assert.NotNull(profile);
            // A newly made profile holds MAX_ARMIES armies.
            Assert.Equal(Model.Army.MAX_ARMIES, profile.armies.Count);
            // The server has saved the new profile in a file named after the device's id.
            Assert.True(File.Exists(Path.Combine(data, "server", "profiles", AndroidDeviceId.generateDeviceUniqueIdentifier() + ".profile")));
        }

        [Fact]
        public void NewPlayersFirstTutorialBattleIsPlayedToItsEndThenTheMainMenuLoadsAndTheServerKeepsItDone()
        {
            GameServer server = StartServer();
            List<Common.PlayerTeam> result = new List<Common.PlayerTeam>();
            bool shown = false;
            // Watch runs as a coroutine and, on each frame, copies whether the result container is
            // active into shown; it stops once the container is active.
            IEnumerator Watch(GameObject container)
            {
                while (!(shown = container.activeSelf)) yield return null;
            }
            // When the battle finishes, the winner and the player's team are recorded, and Watch
            // is started on the result screen, which exists at that moment.
            Action finished = () =>
            {
                result.AddRange(new[] { GameManager.Instance.GameResult.winner, GameManager.Instance.GetPlayerTeam() });
                ResultScreen screen = UnityEngine.Object.FindObjectOfType<ResultScreen>();
                screen.StartCoroutine(Watch(screen.resultContainer));
            };
            Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, finished);
            try
            {
                ReachMainMenu();
            }
            finally
            {
                Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, finished);
            }

            // The player won: the recorded winner equals the player's team.
            Assert.Equal(result[1], result[0]);
            Assert.True(shown, "the tutorial left the battle before its result showed");
            Assert.DoesNotContain(log, l => l.Contains("Exception"));
            Assert.Equal("Main_Menu", SceneManager.GetActiveScene().name);
            Assert.Contains("Starting tutorial 'AfterFirstBattle' in scene 'Main_Menu'", log);
            Assert.Contains("FirstBattle", PlayerProfile.Instance.data.completed_tutorials);
            string id = PlayerProfile.Instance.data.pub.id;

            log.Clear();
            // A second start on the same device keeps the cached profile and resumes with the next
            // tutorial.
            Host.Program.Start();
            Host.Program.Run(300, () => log.Any(l => l.StartsWith("Starting tutorial")));
            Assert.Contains("Starting tutorial 'AfterFirstBattle' in scene 'Main_Menu'", log);

            // Back from the tutorial battles, the main menu's tutorials run through and the first PLAY starts a battle.
            server.ProfileOf(id).completed_tutorials.AddRange(new[] { "AfterFirstBattle", "SecondBattle", "AfterSecondBattle", "ThirdBattle" });
            // Clearing the cached profile makes the next start load it from the server, including
            // the tutorials just marked done there.
            typeof(PlayerProfile).GetField("s_data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            log.Clear();
            Host.Program.Start();
            // The wait lasts until no tutorial is running, so the tap below reaches the menu
            // rather than a tutorial.
            RunFrames(900, true, () => SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded && !Tutorial.Running);
            Assert.Contains("Starting tutorial 'CongratsEndTutorial' in scene 'Main_Menu'", log);
            Tap("Button Casual");
            RunFrames(300, true, () => SceneManager.GetActiveScene().name == "Battle_castles");
            Assert.Equal("Battle_castles", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void DownloaderFetchesOnlyTheFilesWhoseChecksumChanged()
        {
            // The shipped content is copied into the test's folder so the test can change a file
            // and start a new server on it.
            string content = Path.Combine(data, "content");
            Directory.CreateDirectory(content);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content")))
            {
                File.Copy(file, Path.Combine(content, Path.GetFileName(file)));
            }
            GameServer first = StartServer(content);

            // On a fresh device the first download fetches three files; running it again with the
            // same checksums fetches none.
            Drain(Downloader.DownloadFromURLs(first.ContentChecksums(), first.ContentURLs()));
            Assert.Equal(3, log.Count(l => l.StartsWith("Downloader : downloading")));
            Assert.True(Downloader.AllDownloaded);

            log.Clear();
            Drain(Downloader.DownloadFromURLs(first.ContentChecksums(), first.ContentURLs()));
            Assert.DoesNotContain(log, l => l.StartsWith("Downloader : downloading"));

            // Appending a row changes the localization file's checksum, so the server started on
            // the changed folder reports a new one.
            File.AppendAllText(Path.Combine(content, "localization.tsv"), "TID_TEST_CHANGED\t\tChanged\n");
            GameServer changed = StartServer(content);
            Assert.True(Downloader.onChecksumUpdated("localization.tsv.gz", changed.ContentChecksums()["localization.tsv.gz"].ToString()));
            log.Clear();
            Drain(Downloader.DownloadFromURLs(changed.ContentChecksums(), changed.ContentURLs()));
            // Only the changed file is fetched again; splitting each log line at " from " leaves
            // the part before the source.
            Assert.Equal(new[] { "Downloader : downloading localization.tsv.gz" }, log.Where(l => l.StartsWith("Downloader : downloading")).Select(l => l.Split(" from ")[0]));
            // The appended row can be looked up right away, so the downloaded table has replaced
            // the old one.
            Assert.Equal("Changed", InGame.Utils.LocUtils.Localize("TID_TEST_CHANGED"));
        }

        [Fact]
        public void LoginErrorIsBroadcastAndStopsTheFlow()
        {
            GameServer server = StartServer();
            server.LoginError = "Device banned";
            List<string> errors = new List<string>();
            Action<string> onError = errors.Add;
            Messenger<string>.AddListener(MessengerEventsEnum.GAME_ON_ERROR, onError);
            try
            {
                Host.Program.Start();
                // The game runs until the error is broadcast, then 30 more frames, long enough to
                // see that the flow goes no further.
                Host.Program.Run(300, () => errors.Count > 0);
                Host.Program.Run(30, null);
            }
            finally
            {
                Messenger<string>.RemoveListener(MessengerEventsEnum.GAME_ON_ERROR, onError);
            }

            // Exactly one error is broadcast, carrying the server's text, and the game stays in
            // GameFlow without asking for a profile.
            Assert.Equal(new[] { "Device banned" }, errors);
            Assert.Equal("GameFlow", SceneManager.GetActiveScene().name);
            Assert.False(PlayerProfile.IsLoaded);
            Assert.DoesNotContain("Requesting Profile", log);
        }

        /// <summary>
        /// Drain runs a coroutine to its end on the calling thread, depth first as the engine
        /// would. A yielded IEnumerator is pushed and run to its end before the routine that
        /// yielded it resumes. A CustomYieldInstruction blocks in 5 ms sleeps until keepWaiting
        /// turns false. Any other yielded value, such as null, just moves on to the next step. For
        /// example, a routine yielding an inner routine that yields a wait leaves the stack as
        /// [routine, inner] while the wait blocks.
        /// </summary>
        static void Drain(IEnumerator routine)
        {
            Stack<IEnumerator> stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                object current = stack.Peek().Current;
                CustomYieldInstruction wait = current as CustomYieldInstruction;
                while (wait != null && wait.keepWaiting) System.Threading.Thread.Sleep(5);
                // Only values that are not waits are pushed, so a wait is never run as a routine
                // even if it is itself enumerable.
                if (wait == null && current is IEnumerator) stack.Push((IEnumerator)current);
            }
        }
    }
}
