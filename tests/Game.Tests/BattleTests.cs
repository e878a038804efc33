/*
 * Plays whole battles headless through the engine loop and checks that each ends by its mode's
 * rule. LoggedIn reloads both content tables, puts a new player's profile and a tracking client on
 * an object kept across scene loads, and sets the static mode, bot flag and battle config that the
 * battle reads when it starts. The tutorial test loads the battle scene and lets GameManager run
 * frames until it reports the game finished. The bot test instead talks to a LocalGameClient by
 * messages, with the game length cut to 30 seconds, and reads the client's private simulation by
 * reflection. Both tests compare the reported winner with the mode's rule applied to the final
 * simulation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common;
using Lanes;
using Messages;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Game.Tests
{
    public class BattleTests : IDisposable
    {
        const string MaxDuration = "MAX_GAME_DURATION_SECONDS";

        /// <summary>
        /// xUnit makes a new instance for each test and calls Dispose after it, so the engine loop
        /// is reset after every test, whatever the test left behind.
        /// </summary>
        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Content tables are read from the Content folder beside the test binary; File.ReadAllText
        /// throws when a file is missing, which fails the test at once.
        /// </summary>
        internal static string ContentFile(string name)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", name));
        }

        // A new player's profile, made as the server stand-in makes it.
        internal static PlayerProfileData NewProfile(MetaContentParser meta)
        {
            PlayerProfileData profile = new PlayerProfileData();
            profile.pub = new PublicProfile { id = "player", username = "Player" };
            // The validation steps run in this order, and the armies are created only after the
            // starting units are levelled and their totem units unlocked.
            Model.Sponsored.Validate(profile);
            Model.Unit.ValidateProfileUnits(profile, meta);
            // ToList fixes the starting names before the loop changes levels and unlocks units on
            // the same profile.
            foreach (string name in Model.Unit.StartingUnits(profile, meta).ToList())
            {
                Model.Unit.FindUnit(name, profile).level = 1;
                // Only Invoker units unlock totem units; every other starting unit is just raised
                // to level 1.
                if (meta.unitsData[name].category == Category.Invoker)
                    Model.Unit.UnlockTotemUnits(name, profile, meta);
            }
            Model.Army.CreateNew(profile, meta);
            Model.Campaign.Validate(profile, meta);
            Model.ResultScreenReward.Validate(profile);
            return profile;
        }

        // What the game holds once a new player has logged in (the content, the profile, the tracking client),
        // and the battle that GameFlow or the lobby would choose.
        static void LoggedIn(EGameMode mode, string sceneId, int campaignBattle = 0)
        {
            // The engine is reset and each table invalidated before it is loaded again, so every
            // test starts from the shipped files and an empty world.
            EngineLoop.Reset();
            Lanes.Content.Invalidate();
            Lanes.Content.LoadContent(ContentFile("metagamecontent.tsv"));
            CoreContent.Invalidate();
            CoreContent.LoadContent(ContentFile("content.tsv"));
            GameObject persistent = new GameObject("PlayerProfile");
            // DontDestroyOnLoad keeps the profile object alive when the battle scene replaces the
            // current one.
            UnityEngine.Object.DontDestroyOnLoad(persistent);
            // PlayerProfile's data is set through reflection, with the profile built by NewProfile
            // from the freshly loaded meta content.
            typeof(PlayerProfile).GetProperty("data").SetValue(persistent.AddComponent<PlayerProfile>(), NewProfile(Lanes.Content.Parser));
            persistent.AddComponent<TrackingClient>();

            // These statics are read when the battle starts: the mode, a bot as the opponent, and
            // the scene and campaign battle from the config.
            GameManager.NextGameMode = mode;
            GameManager.PlayAgainstBot = true;
            PhotonGameClient.BattleConfig = new BattleConfig { sceneId = sceneId, campaignBattle = campaignBattle };
        }

        [Theory]
        [InlineData(EGameMode.Tutorial0)]
        [InlineData(EGameMode.Tutorial1)]
        [InlineData(EGameMode.Tutorial2)]
        public void TutorialBattleIsPlayedOnTheDeviceThroughGameManagerToItsEnd(EGameMode mode)
        {
            LoggedIn(mode, "Tutorial");
            // The battle scene is registered with an empty setup action before it is loaded.
            Host.BattleScene.Register(() => { });
            SceneManager.LoadScene(Host.BattleScene.Name);
            // One frame lets the scene's objects start, so GameManager.Instance exists and already
            // carries the client that plays the battle on the device.
            EngineLoop.RunFrame();
            GameManager game = GameManager.Instance;
            Assert.NotNull(game.GetComponent<LocalGameClient>());

            bool lost = false;
            // The 20000-frame cap makes a battle that never ends fail at the assert below instead
            // of hanging; lost stays true once any NavMeshAgent's position has gone NaN on any
            // frame.
            for (int i = 0; i < 20000 && !game.IsFinished; i++)
            {
                EngineLoop.RunFrame();
                lost |= UnityEngine.Object.FindObjectsOfType<UnityEngine.AI.NavMeshAgent>().Any(a => float.IsNaN(a.transform.position.x));
            }

            Assert.True(game.IsFinished);
            Assert.False(lost, "a unit's view left the field");
            Simulation simulation = game.GetSimulation();
            Assert.Equal(mode, simulation.GameMode);
            List<Common.GameObject> leaders = simulation.GetObjectsByType(GameObjectType.Invoker).ToList();
            // A finished tutorial has fewer than two leaders left or a leader with no health;
            // Tutorial2 is the only mode excused from this.
            Assert.True(leaders.Count < 2 || leaders.Any(o => o.health <= 0) || mode == EGameMode.Tutorial2);
            Assert.Equal(GameModeFactory.Create(mode).GetWinner(simulation), game.GameResult.winner);
            // Tutorial0 must be won by the player's team and must record FirstBattle as a
            // completed tutorial in the profile.
            if (mode == EGameMode.Tutorial0)
            {
                Assert.Equal(game.GetPlayerTeam(), game.GameResult.winner);
                Assert.Contains("FirstBattle", PlayerProfile.Instance.data.completed_tutorials);
            }
        }

        [Theory]
        [InlineData(EGameMode.Ranked)]
        [InlineData(EGameMode.Casual)]
        [InlineData(EGameMode.Challenge)]
        [InlineData(EGameMode.ArenaTraining)]
        [InlineData(EGameMode.Campaign)]
        public void BotBattleStartsAndEndsByItsModesRule(EGameMode mode)
        {
            LoggedIn(mode, "castles", 3);
            // The old game length is saved so the finally block can put it back; during the test
            // it is 30 seconds, which the frame check near the end relies on.
            float maxDuration = CoreContent.ContentParser.globals[MaxDuration];
            CoreContent.ContentParser.globals[MaxDuration] = 30;
            List<Message> received = new List<Message>();
            LocalGameClient client = new GameObject("Room").AddComponent<LocalGameClient>();
            // Every message the client sends towards the game is recorded in arrival order, and
            // the order is asserted later.
            client.OnMessage += (sender, m) => received.Add(m);
            Action joined = () => client.Send("DevelopmentAskForBot");
            // Joining the room makes the client ask for a bot; the listener is removed in the
            // finally block because the Messenger is static and would keep it for later tests.
            Messenger.AddListener(MessengerEventsEnum.GAME_ROOM_JOINED, joined);
            try
            {
                // At most 5 frames are run, stopping as soon as the first message has arrived.
                for (int i = 0; i < 5 && received.Count == 0; i++)
                    EngineLoop.RunFrame();
            }
            finally
            {
                Messenger.RemoveListener(MessengerEventsEnum.GAME_ROOM_JOINED, joined);
                CoreContent.ContentParser.globals[MaxDuration] = maxDuration;
            }
            // Single requires exactly one message so far, the GameStartInfo.
            Assert.Equal("GameStartInfo", received.Single().Type);
            // After the acknowledgement, the next message expected is GameStart, checked below.
            client.Send("GameDataAck");
            // The client's simulation is kept in a private battle field, so it is read by
            // reflection.
            Simulation simulation = ((LocalGameClient.Battle)typeof(LocalGameClient).GetField("battle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client)).simulation;

            for (int i = 0; i < 3000 && !received.Any(m => m.Type == "GameFinished"); i++)
                EngineLoop.RunFrame();

            Assert.Equal("GameStart", received[1].Type);
            Assert.Contains(received, m => m.Type == "ServerCreateCommand");
            Assert.Equal("GameFinished", received.Last().Type);
            GameResult result = new GameResult();
            result.ParseFromMessage(received.Last());
            Assert.Equal(mode, simulation.GameMode);
            // A battle ends either by time, after more frames than 30 seconds of fixed steps, or
            // early once fewer than two invokers remain.
            Assert.True(simulation.GetFrame() > 30 / Simulation.FIXED_DELTA || simulation.GetObjectsByType(GameObjectType.Invoker).Count() < 2);
            // Red is checked before Blue; when neither has won, the expected winner is None.
            Assert.Equal(RankedMode.HasWin(simulation, PlayerTeam.Red) ? PlayerTeam.Red : RankedMode.HasWin(simulation, PlayerTeam.Blue) ? PlayerTeam.Blue : PlayerTeam.None, result.winner);
        }
    }
}
