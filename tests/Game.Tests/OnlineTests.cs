/*
 * End-to-end tests that run the game in-process over the fixture's frame loop against a local
 * GameServer, usually fronted by a PhotonServer, and play the second player themselves. A Lobby is
 * a raw TCP session to the game server that sends framed, proto-serialized messages and records
 * every reply. A Device is a PhotonConnection that joins Photon rooms and whose incoming messages
 * are pumped by Service. Each test reaches the main menu, drives the UI with clicks and taps, and
 * waits with RunFrames on a condition. Conditions involving a Device call Service first, so the
 * other player's traffic is handled on every check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using game;
using Lanes;
using Lanes.MiniJSON;
using LanesNetwork;
using LanesServer;
using Messages;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ConnectionProtocol = ExitGames.Client.Photon.ConnectionProtocol;
using LoadBalancingClient = ExitGames.Client.Photon.LoadBalancing.LoadBalancingClient;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Game.Tests
{
    /// <summary>
    /// Battles over the Photon stand-in: this device through the game, another device through its own lobby session
    /// and PhotonConnection.
    /// </summary>
    public class OnlineTests : StartFixture
    {
        /// <summary>
        /// Set only by StartServers; it stays null in the test that starts just the game server,
        /// which is why Dispose checks it.
        /// </summary>
        PhotonServer photon;

        public override void Dispose()
        {
            EngineLoop.BroadcastToAll("OnApplicationQuit", null);
            if (photon != null) photon.Stop();
            base.Dispose();
        }

        GameServer StartServers(string content = null)
        {
            // A null content keeps the server's default content; a directory from ShortBattles
            // replaces it. The Photon server wraps this same game server and is kept in the field
            // so Dispose can stop it.
            GameServer server = StartServer(content);
            photon = new PhotonServer(server);
            photon.Start();
            return server;
        }

        [Fact]
        public void MatchMakingPairsTwoPlayersInOneRoomWhereEachSeesTheOthersDeploysAndBothSeeTheEnd()
        {
            GameServer server = StartServers(ShortBattles());
            ReachMainMenu();
            // The game must reach the menu with its Photon master address set to this local
            // server.
            Assert.Equal(photon.Address, PhotonBaseClient.MasterAddress);
            PlayerProfileData mine = PlayerProfile.Instance.data;
            Device other = new Device(photon.Address, LoginDevice(server, "other-device"));

            // Past the first battles, which the game plays against a bot without asking for a match. PLAY tapped twice.
            PlayerProfile.Instance.data.numBattles = 5;
            // Each pass waits until the log holds as many OnRoomJoined lines as taps so far, one
            // after the first and two after the second, so the host is back in a room before the
            // next step.
            for (int taps = 1; taps <= 2; taps++)
            {
                PressPlay();
                RunFrames(300, true, () => log.Count(l => l.StartsWith("PhotonBaseClient.OnRoomJoined")) == taps);
            }
            // The other device asks for a match only once the host sits in a room; the wait ends
            // when it has been assigned a room and the host has left Main_Menu.
            other.JoinMatchMaking();
            RunFrames(300, true, () => other.Service() && other.Received("MatchMakingAssignRoom") != null && SceneManager.GetActiveScene().name != "Main_Menu");

            MatchMakingResponse assigned = new MatchMakingResponse();
            assigned.ParseFromMessage(other.Received("MatchMakingAssignRoom"));
            // Both id lists are sorted, so the order of the assigned profiles does not matter.
            Assert.Equal(new[] { mine.pub.id, other.profile.pub.id }.OrderBy(id => id), assigned.profiles.Select(p => p.pub.id).OrderBy(id => id));
            // The other device enters the assigned room with the response's config in Casual mode.
            // The wait needs both sides: GameStartInfo on the other device and gameInfo on the
            // host.
            other.JoinBattle(assigned.roomId, assigned.config, Common.EGameMode.Casual);
            RunFrames(600, true, () => other.Service() && other.Received("GameStartInfo") != null && GameManager.Instance != null && GameManager.Instance.gameInfo != null);

            Assert.Equal(BattleScene(), SceneManager.GetActiveScene().name);
            Assert.Equal(assigned.roomId, GameManager.Instance.GetComponent<PhotonGameClient>().ConnectedRoomId);
            GameStartInfo theirs = new GameStartInfo();
            theirs.ParseFromMessage(other.Received("GameStartInfo"));
            foreach (GameStartInfo info in new[] { GameManager.Instance.gameInfo, theirs })
            {
                Assert.Equal(new[] { mine.pub.id, other.profile.pub.id }.OrderBy(id => id), info.playersConfig.Select(p => p.profile.id).OrderBy(id => id));
            }
            Assert.NotEqual(GameManager.Instance.GetPlayerTeam(), theirs.playersConfig.First(p => p.profile.id == other.profile.pub.id).connection.team);

            // The other device acknowledges the game data; the battle counts as started once it
            // has GameStart and the host's simulation is past frame 0.
            other.connection.Send(Message.Create("GameDataAck"));
            RunFrames(300, true, () => other.Service() && other.Received("GameStart") != null && GameManager.Instance.GetSimulation().GetFrame() > 0);
            Message deploy = Message.Create("PlayerButtonClick");
            // The other device spawns Unit1 on lane 0. The host must then see that unit among its
            // enemy team's units, which shows that the other side's commands reach the host's
            // simulation.
            new PlayerCommand { buttonId = Common.GameButton.SpawnUnit, key = (int)Common.UnitType.Unit1, laneId = 0 }.Serialize(deploy);
            other.connection.Send(deploy);
            Func<bool> enemyHero = () => GameManager.Instance.GetSimulation().GetObjectsByType(Common.GameObjectType.Unit, GameManager.Instance.GetEnemyTeam()).Any(u => u.unitType == Common.UnitType.Unit1);
            RunFrames(300, true, () => other.Service() && enemyHero());
            Assert.True(enemyHero());

            // The host's player taps the result screen's Continue.
            ResultScreen result = UnityEngine.Object.FindObjectOfType<ResultScreen>();
            // The wait ends as soon as the result container is active; the host's winner is read
            // from GameResult to compare with the other device's GameFinished later.
            RunFrames(600, true, () => other.Service() && result.resultContainer.activeInHierarchy);
            Assert.True(result.resultContainer.activeInHierarchy);
            Common.PlayerTeam winner = GameManager.Instance.GameResult.winner;
            // Up to 900 frames for the host to return to Main_Menu with its profile loaded.
            RunFrames(900, true, () => other.Service() && SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);
            Assert.Equal("Main_Menu", SceneManager.GetActiveScene().name);
            GameResult theirResult = new GameResult();
            theirResult.ParseFromMessage(other.Received("GameFinished"));
            Assert.Equal(winner, theirResult.winner);
        }

        [Fact]
        public void APlayerWhoDropsAndComesBackIsRestoredToTheRunningBattle()
        {
            GameServer server = StartServers();
            ReachMainMenu();
            Device other = new Device(photon.Address, LoginDevice(server, "other-device"));
            // The other device opens Room1 first in Challenge mode; the host then launches on the
            // same room with the same config.
            BattleConfig config = new BattleConfig { sceneId = "castles" };
            other.JoinBattle("Room1", config, Common.EGameMode.Challenge);
            bool started = false, restored = false;
            // The listeners are removed in finally, so a failed wait does not leave them
            // registered on Messenger.
            Action onStart = () => started = true, onRestore = () => restored = true;
            Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_START, onStart);
            Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, onRestore);
            try
            {
                LaunchOnRoom("Room1", config);
                RunFrames(600, true, () => other.Service() && other.Received("GameStartInfo") != null);
                other.connection.Send(Message.Create("GameDataAck"));
                // A frame above 60 makes sure the battle is running before the connection is cut.
                RunFrames(600, true, () => other.Service() && started && GameManager.Instance.GetSimulation().GetFrame() > 60);
                Assert.True(started);

                // The drop must lead the game to restore the battle; the wait ends on
                // GAME_ON_GAME_RESTORED.
                DropConnection(GameManager.Instance.GetComponent<PhotonGameClient>());
                RunFrames(300, true, () => other.Service() && restored);
            }
            finally
            {
                Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_START, onStart);
                Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, onRestore);
            }

            Assert.True(restored);
            // The rejoin goes to the same room, and the other device was told through UserLeft,
            // whose entry 0 holds the host's player id.
            Assert.Contains(log, l => l.StartsWith("Reconnecting to battle, room=Room1"));
            Assert.Equal("Room1", GameManager.Instance.GetComponent<PhotonGameClient>().ConnectedRoomId);
            Assert.Equal(PlayerProfile.Instance.data.pub.id, other.Received("UserLeft").GetString(0));
            int frame = GameManager.Instance.GetSimulation().GetFrame();
            // A condition that is always false runs all 30 frames. The frame number must move on,
            // so the restored battle keeps simulating instead of ending or showing the error
            // panel.
            RunFrames(30, true, () => false);
            Assert.True(GameManager.Instance.GetSimulation().GetFrame() > frame);
            Assert.False(GameManager.Instance.IsFinished);
            Assert.Null(GameObject.Find("ErrorPanel"));

            // The debug panel's Test Rejoin and Draw: the room sends the battle so far, then ends it with no winner.
            restored = false;
            // restored is reset first so the earlier restore does not end this wait at once, and
            // the listener is attached only around it.
            Messenger.AddListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, onRestore);
            SROptions.Current.ForceStateRestore();
            RunFrames(300, true, () => other.Service() && restored);
            Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_GAME_RESTORED, onRestore);
            Assert.True(restored);
            SROptions.Current.DrawMatch();
            RunFrames(300, true, () => other.Service() && GameManager.Instance.IsFinished);
            // A draw ends the game with PlayerTeam.None as winner.
            Assert.Equal(Common.PlayerTeam.None, GameManager.Instance.GameResult.winner);
        }

        [Fact]
        public void TheErrorPanelsRestartAfterTheLobbyIsLostInABattleGoesBackToTheStart()
        {
            // No Photon server here, so photon stays null. The game is started through
            // Host.Program.Start and the wait lasts until the castles battle has a simulation.
            GameServer server = StartServer();
            Host.Program.Start();
            RunFrames(600, true, () => SceneManager.GetActiveScene().name == "Battle_castles" && GameManager.Instance.GetSimulation() != null);
            // Stopping the game server loses the lobby mid-battle, which must bring up the
            // ErrorPanel.
            server.Stop();
            // Null until the ErrorPanel exists, then its Restart child.
            Func<GameObject> restart = () => GameObject.Find("ErrorPanel") == null ? null : GameObject.Find("ErrorPanel").transform.Find("Restart").gameObject;
            RunFrames(300, true, () => restart() != null);

            UICamera.Click(restart());
            // Restart must return to the GameFlow scene within 30 frames.
            RunFrames(30, true, () => SceneManager.GetActiveScene().name == "GameFlow");
            Assert.Equal("GameFlow", SceneManager.GetActiveScene().name);
        }

        /// <summary>Breaks this device's connection to the Photon server under the game, as a failing network does.</summary>
        static void DropConnection(PhotonBaseClient client)
        {
            // Reads the private field connection of PhotonBaseClient, then the private field
            // socket of that LoadBalancingClient, and closes it as a TcpClient. If either field is
            // renamed, GetField returns null and this line throws NullReferenceException.
            object connection = typeof(PhotonBaseClient).GetField("connection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client);
            ((TcpClient)typeof(LoadBalancingClient).GetField("socket", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(connection)).Close();
        }

        [Fact]
        public void APlayerWhoAsksForABotPlaysTheServersBotToTheEndAndTheServerKeepsTheResult()
        {
            // Battles of 25 s on lanes of 60, where the fights start early enough to score, and a reward box for each point.
            string content = ShortBattles();
            // string.Replace changes nothing when the text is absent, so these edits depend on the
            // exact values and tabs in the copied tsv files, including the 10 that ShortBattles
            // wrote.
            File.WriteAllText(Path.Combine(content, "content.tsv"), File.ReadAllText(Path.Combine(content, "content.tsv")).Replace("MAX_GAME_DURATION_SECONDS\t10", "MAX_GAME_DURATION_SECONDS\t25"));
            File.WriteAllText(Path.Combine(content, "metagamecontent.tsv"), File.ReadAllText(Path.Combine(content, "metagamecontent.tsv")).Replace("\t200\t40\t20\t", "\t60\t10\t20\t").Replace("OPEN_REWARD\t10", "OPEN_REWARD\t1"));
            GameServer server = StartServers(content);
            ReachMainMenu();
            string me = PlayerProfile.Instance.data.pub.id;
            // Read from the server before the battle for the count check at the end.
            int played = server.ProfileOf(me).numBattles;
            List<string> heroes = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes.ToList();
            // Queried on every call, so after the battle it reads the server's updated counts. It
            // looks in both units and totem_units, and First throws if a hero is in neither.
            Func<string, int> timesUsed = hero => server.ProfileOf(me).units.Union(server.ProfileOf(me).totem_units).First(u => u.name == hero).times_used;
            List<int> usedBefore = heroes.Select(timesUsed).ToList();
            bool finished = false;
            Action onFinished = () => finished = true;
            Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, onFinished);
            try
            {
                PressPlay();
                // Waits up to 1500 frames for the finish event.
                RunFrames(1500, true, () => finished);
            }
            finally
            {
                Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, onFinished);
            }

            Assert.True(finished);
            // Gems are read right when the battle ends; the reward box adds 5 only after this,
            // which the assertions below check against this value.
            int score = GameManager.Instance.GetPlayerInvoker().ScoreComponent.GetScore(), gems = server.ProfileOf(me).gems;
            RewardController reward = UnityEngine.Object.FindObjectOfType<RewardController>();
            RunFrames(300, true, () => reward.token.activeSelf);
            Assert.Equal("5", reward.reward_quantity.text);
            // For a final score of 4, the server must keep an accumulated score of 3, a last_box
            // of 1 and gems raised by 5.
            Assert.Equal(new[] { score - 1, 1, gems + 5 }, new[] { server.ProfileOf(me).accumulatedScore.score, server.ProfileOf(me).accumulatedScore.last_box, server.ProfileOf(me).gems });
            // The logged room id starts with the player's own id followed by @.
            Assert.Contains(log, l => l.StartsWith("Launching fight on level") && l.Contains("RoomId=" + me + "@"));
            Assert.Equal(2, GameManager.Instance.gameInfo.playersConfig.Count);
            // Every hero of the current army was used once more.
            Assert.Equal(usedBefore.Select(n => n + 1), heroes.Select(timesUsed));
            Assert.Equal(played + 1, server.ProfileOf(me).numBattles);
            // A leader's object id is its player's connection id: the bot's stays below every unit's.
            Assert.True(GameManager.Instance.gameInfo.playersConfig.Max(p => p.connection.id)
                < GameManager.Instance.GetSimulation().GetObjects().Where(o => o.type != Common.GameObjectType.Invoker).Select(o => o.gameObjectId).DefaultIfEmpty(int.MaxValue).Min());
            using (Lobby other = new Lobby(server, "other-device"))
            {
                // A second session asks for this player's battle log. Single requires exactly one
                // recorded battle, with this player listed first and two teams holding a single
                // player.
                other.Send(Message.Create(Model.BattleLog.LIST, me));
                BattleLogList battles = new BattleLogList();
                battles.ParseFromMessage(other.Expect(Model.BattleLog.LIST_ANSWER));
                ServiceMessages.BattleLog battle = battles.battles.Single();
                Assert.Equal(me, battle.teams.SelectMany(t => t.players).First().uid);
                Assert.Equal(2, battle.teams.Count(t => t.players.Count == 1));
            }
            // The host's player taps the result screen's Continue; the menu loads the rewarded profile.
            RunFrames(900, true, () => SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);
            // The menu's local profile shows the same 5 added gems as the server.
            Assert.Equal(gems + 5, PlayerProfile.Instance.data.gems);
        }

        [Fact]
        public void ACampaignMissionFoughtFromTheMapIsWonAgainstItsBotThenItsRewardIsClaimedOnce()
        {
            GameServer server = StartServers();
            ReachMainMenu();
            TurnTutorialOff();
            string me = PlayerProfile.Instance.data.pub.id;
            Assert.Equal(Model.Campaign.Status.Fight, server.ProfileOf(me).campaignBattles[1].status);

            UICamera.Click(OpenMission(1, Model.Campaign.Status.Fight, "buttonFight"));
            // Fight starts the battle directly, with no war lobby panel in between.
            Assert.Null(GameObject.Find("PanelWarLobby"));
            RunFrames(600, true, () => GameManager.Instance != null && GameManager.Instance.GetSimulation() != null && GameManager.Instance.GetSimulation().GetFrame() > 10);
            Assert.Equal(Common.EGameMode.Campaign, GameManager.NextGameMode);
            // The opponent is the mission's bot, named in the campaign content for mission 1.
            Assert.Equal(Content.CampaignPVE["1"].botname, GameManager.Instance.gameInfo.playersConfig.Single(p => p.profile.id != me).profile.username);
            // The debug option wins at once instead of playing the battle out.
            SROptions.Current.WinMatch();
            RunFrames(900, true, () => SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);
            // Winning moves mission 1 to Claim, not Completed; the reward is still to be taken.
            Assert.Equal(Model.Campaign.Status.Claim, server.ProfileOf(me).campaignBattles[1].status);
            // Three battles counted (the first mission, done from the start, the tutorial battle and this one): the
            // first three missions count as done.
            Assert.Equal(3, server.ProfileOf(me).numBattles);
            Assert.Equal(Model.Campaign.Status.Completed, server.ProfileOf(me).campaignBattles[2].status);
            Assert.Equal(Model.Campaign.Status.Fight, server.ProfileOf(me).campaignBattles[3].status);

            int gems = server.ProfileOf(me).gems;
            GameObject claim = OpenMission(1, Model.Campaign.Status.Claim, "buttonClaim");
            // Two clicks on Claim, then 60 frames: gems must rise by one reward only, on the
            // server and on the local profile.
            UICamera.Click(claim);
            UICamera.Click(claim);
            RunFrames(60, true, () => false);
            Assert.Equal(Model.Campaign.Status.Completed, server.ProfileOf(me).campaignBattles[1].status);
            Assert.Equal(gems + Content.CampaignPVE["1"].reward.gems, server.ProfileOf(me).gems);
            Assert.Equal(gems + Content.CampaignPVE["1"].reward.gems, PlayerProfile.Instance.data.gems);

            // With every mission completed, PLAY opens the championship's matchmaking instead of the map.
            PlayerProfile.Instance.data.campaignBattles.ForEach(b => b.status = Model.Campaign.Status.Completed);
            // The map is closed and PLAY tapped again. With every mission marked Completed on the
            // local profile, the campaign panel stays closed and Ranked matchmaking waits for an
            // opponent.
            UICamera.Click(GameObject.Find("PanelCampaign").transform.Find("ButtonClose").gameObject);
            UICamera.Click(GameObject.Find("Button Ranked"));
            Assert.Null(GameObject.Find("PanelCampaign"));
            Assert.Equal(Common.EGameMode.Ranked, GameManager.NextGameMode);
            Assert.NotNull(GameObject.Find("WaitingOpponentPanel"));
        }

        /// <summary>The content with battles of ten seconds, for the server stand-in.</summary>
        string ShortBattles()
        {
            // Copies every file of the build's Content folder into the fixture's data directory.
            // File.Copy without overwrite throws if a file is already there, so a second call for
            // the same directory fails.
            string content = Path.Combine(data, "content");
            Directory.CreateDirectory(content);
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content")))
            {
                File.Copy(file, Path.Combine(content, Path.GetFileName(file)));
            }
            string core = Path.Combine(content, "content.tsv");
            // Only an exact 180 is replaced; any other value is left as it is.
            File.WriteAllText(core, File.ReadAllText(core).Replace("MAX_GAME_DURATION_SECONDS\t180", "MAX_GAME_DURATION_SECONDS\t10"));
            return content;
        }

        /// <summary>Opens the campaign map from the war lobby's PLAY; the button of a mission once the mission shows its status.</summary>
        static GameObject OpenMission(int mission, Model.Campaign.Status status, string button)
        {
            UICamera.Click(GameObject.Find("Button Ranked"));
            // Finds the slot for that mission number whose status object at the enum's int value
            // is active, and returns that object's named button; null until it shows. status is
            // indexed by the enum, so its order must follow Model.Campaign.Status.
            Func<GameObject> shown = () => UnityEngine.Object.FindObjectsOfType<CampaignSlotTeam>().Where(t => t.num == mission && t.status[(int)status].activeInHierarchy).Select(t => t.status[(int)status].transform.Find(button).gameObject).FirstOrDefault();
            RunFrames(300, true, () => shown() != null);
            return shown();
        }

        [Fact]
        public void AFriendChallengedFromTheWarLobbyAcceptsAndOnceBothAreReadyBothMeetInOneBattleRoom()
        {
            GameServer server = StartServers();
            ReachMainMenu();
            TurnTutorialOff();
            string me = PlayerProfile.Instance.data.pub.id;
            using (Lobby friend = new Lobby(server, "friend-device"))
            {
                // The friend asks and the game's own session accepts, so both are friends before
                // any UI is touched.
                friend.BefriendThisDevice();
                Tap("Button Friends");
                Tap("Button War Lobby");

                // The challenge panel opens at once, and the friend receives ChallengeRequest
                // carrying the host's id at index 0.
                UICamera.Click(GameObject.Find("Button Challenge"));
                FriendsChallengeManager panel = FriendsChallengeManager.Instance;
                Assert.True(panel.gameObject.activeInHierarchy);
                Assert.Equal(me, friend.Expect("ChallengeRequest").GetString(0));
                friend.Send(Message.Create("ChallengeRequestAccepted", me));
                RunFrames(150, true, () => panel.ButtonReady.activeInHierarchy);
                // The friend's name label shows the device id, which Lobby also sends as the
                // username.
                Assert.Equal("friend-device", panel.LabelFriendName.text);

                UICamera.Click(panel.ButtonReady);
                // Here the room comes only after both sides have sent ChallengeRequestReady.
                RunFrames(150, true, () => friend.Poll("ChallengeRequestReady") != null);
                Assert.Equal(me, friend.Poll("ChallengeRequestReady").GetString(0));
                friend.Send(Message.Create("ChallengeRequestReady", me));
                RunFrames(150, true, () => friend.Poll("ChallengeAssignRoom") != null);
                Message assigned = friend.Poll("ChallengeAssignRoom");
                BattleConfig config = new BattleConfig();
                // ChallengeAssignRoom carries the room id at index 0 and the battle config as a
                // string at index 2.
                config.DeserializeFromString(assigned.GetString(2));
                // The friend joins Photon with the profile from its lobby login.
                Device other = new Device(photon.Address, friend.profile);
                other.JoinBattle(assigned.GetString(0), config, Common.EGameMode.Challenge);
                RunFrames(600, true, () => other.Service() && other.Received("GameStartInfo") != null && GameManager.Instance != null && GameManager.Instance.gameInfo != null);

                Assert.Equal(assigned.GetString(0), GameManager.Instance.GetComponent<PhotonGameClient>().ConnectedRoomId);
                Assert.Equal(new[] { me, friend.profile.pub.id }.OrderBy(id => id), GameManager.Instance.gameInfo.playersConfig.Select(p => p.profile.id).OrderBy(id => id));
                // No log line may mention an exception anywhere in the flow.
                Assert.DoesNotContain(log, l => l.Contains("Exception"));
            }
        }

        [Fact]
        public void AFriendChallengedWhileOfflineIsAnnouncedOnceBackAndTheChallengeThenGoesOut()
        {
            GameServer server = StartServers();
            ReachMainMenu();
            TurnTutorialOff();
            string me = PlayerProfile.Instance.data.pub.id;
            string friendId;
            using (Lobby friend = new Lobby(server, "friend-device"))
            {
                friendId = friend.profile.pub.id;
                // The friend's session closes at the end of this block, so the friend is offline
                // from here on.
                friend.BefriendThisDevice();
            }
            UICamera.Click(GameObject.Find("Button Challenge"));
            // With the friend's session closed, Challenge shows PanelChallengeNoFriends, which
            // must hide again through its close button.
            RunFrames(150, true, () => GameObject.Find("PanelChallengeNoFriends") != null);
            Tap("ChallengeClient/PanelChallengeNoFriends/ButtonClose");
            Assert.Null(GameObject.Find("PanelChallengeNoFriends"));

            Tap("Button Friends");
            RunFrames(150, true, () => PanelFriendsManager.Instance.grid_friends.GetComponentsInChildren<FriendSlot>().Any(f => f.profile.id == friendId));
            UICamera.Click(PanelFriendsManager.Instance.grid_friends.GetComponentsInChildren<FriendSlot>().First(f => f.profile.id == friendId).transform.Find("ButtonProfile").gameObject);
            // Five frames for the friend profile panel to open.
            RunFrames(5, true, () => false);
            UICamera.Click(GameObject.Find("PanelFriendProfile").transform.Find("Buttons/ButtonChallenge").gameObject);
            // The challenge to the offline friend is recorded in FriendsManager.
            RunFrames(150, true, () => FriendsManager.Instance.IsFriendChallenged(friendId));
            Assert.True(FriendsManager.Instance.IsFriendChallenged(friendId));

            // Logging in again with the same device id brings the friend back online.
            using (Lobby friend = new Lobby(server, "friend-device"))
            {
                // Marking the friend not busy must make the game offer the stored challenge;
                // accepting sends the friend a ChallengeRequest from the host.
                friend.Send(Message.Create("FriendsSetBusy", false));
                RunFrames(150, true, () => GameObject.Find("PanelOfflineChallenge") != null);
                UICamera.Click(GameObject.Find("PanelOfflineChallenge").transform.Find("ButtonAccept").gameObject);
                RunFrames(150, true, () => friend.Poll("ChallengeRequest") != null);
                Assert.Equal(me, friend.Poll("ChallengeRequest").GetString(0));
            }
        }

        [Fact]
        public void AChallengeTheFriendDeclinesStartsNoBattleAndOneAcceptedIsReadiedOnItsPanel()
        {
            GameServer server = StartServers();
            ReachMainMenu();
            TurnTutorialOff();
            string me = PlayerProfile.Instance.data.pub.id;
            using (Lobby challenger = new Lobby(server, "challenger-device"))
            {
                challenger.Send(Message.Create("ChallengeRequest", me));
                RunFrames(150, true, () => GameObject.Find("PanelFriendChallenge") != null);
                GameObject asked = GameObject.Find("PanelFriendChallenge");
                Assert.Equal("challenger-device", asked.GetComponentInChildren<UILabel>().text);

                UICamera.Click(asked.transform.Find("ButtonDecline").gameObject);
                // Declining answers the challenger with ChallengeRequestRejected carrying the
                // host's id.
                Assert.Equal(me, challenger.Expect("ChallengeRequestRejected").GetString(0));
                RunFrames(30, true, () => false);
                // Ping acts as a barrier: Expect reads in arrival order and keeps everything, so
                // any reply sent before the Ping's Received is already in received when the next
                // check runs.
                challenger.Send(Message.Create("Ping"));
                challenger.Expect("Received");

                Assert.DoesNotContain(challenger.received, m => m.Type == "ChallengeAssignRoom");
                // After the decline the panel is hidden, the game stays on Main_Menu and no
                // challenge battle is playing.
                Assert.False(asked.activeSelf);
                Assert.Equal("Main_Menu", SceneManager.GetActiveScene().name);
                Assert.False(FriendsChallengeManager.IsPlaying);

                challenger.Send(Message.Create("ChallengeRequest", me));
                // The same panel object is shown again for the second request.
                RunFrames(150, true, () => asked.activeInHierarchy);
                UICamera.Click(asked.transform.Find("ButtonAccept").gameObject);
                Assert.Equal(me, challenger.Expect("ChallengeRequestAccepted").GetString(0));
                FriendsChallengeManager panel = FriendsChallengeManager.Instance;
                // Accepting shows the ready button at once, with no frames run in between.
                Assert.True(panel.ButtonReady.activeInHierarchy);
                Assert.Equal("challenger-device", panel.LabelFriendName.text);
                UICamera.Click(panel.ButtonReady);
                RunFrames(150, true, () => challenger.Poll("ChallengeRequestReady") != null);
                Assert.Equal(me, challenger.Poll("ChallengeRequestReady").GetString(0));
            }
        }

        [Fact]
        public void ARandomTeamMateIsFoundInTheWarLobbyAndTheTwoSeeEachOthersNameTeamReadyAndChat()
        {
            GameServer server = StartServers();
            ReachMainMenu();
            Device mate = new Device(photon.Address, LoginDevice(server, "mate-device"));
            // The mate waits in the team lobby room before the host looks for a random mate.
            mate.JoinTeamLobby();
            Tap("ButtonBattle");
            Tap("Button Coop");
            Tap("Button Coop Random");
            // Text of a UILabel found by a child path under a named object; it throws if either is
            // missing.
            Func<string, string, string> text = (name, child) => GameObject.Find(name).transform.Find(child).GetComponent<UILabel>().text;
            RunFrames(300, true, () => mate.Service() && mate.Received("TeamLobbyTeamSelected") != null && text("PanelCoop", "LabelMateName") != string.Empty);

            Assert.Equal("mate-device", text("PanelCoop", "LabelMateName"));
            PublicProfile mine = new PublicProfile();
            mine.ParseFromMessage(mate.Received("TeamLobbyPlayerJoin"));
            Assert.Equal(PlayerProfile.Instance.data.pub.id, mine.id);
            // The host's TeamLobbyTeamSelected carries one hero name per army slot, at indices 0
            // to ARMY_SIZE-1, in army order.
            Assert.Equal(PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes, Enumerable.Range(0, Model.Army.ARMY_SIZE).Select(i => mate.Received("TeamLobbyTeamSelected").GetString((uint)i)));
            List<string> team = mate.profile.armies[mate.profile.currentArmy].heroes;
            // Cast to object so the hero names go in as the message's separate values.
            mate.connection.Send(Message.Create("TeamLobbyTeamSelected", team.Cast<object>().ToArray()));
            mate.connection.Send(Message.Create("TeamLobbyReady"));
            UIInput input = GameObject.Find("CoopChatInput").GetComponent<UIInput>();
            // Text typed but not sent: an incoming chat line must leave the input untouched.
            input.value = "hi";
            mate.connection.Send(Message.Create("TeamLobbyChat", "hello"));
            RunFrames(300, true, () => mate.Service() && GameObject.Find("LabelReady") != null && text("CoopChat", "Label") != string.Empty);
            // Each mate slot shows the localized name of the hero at that position.
            Assert.Equal(team.Select(h => InGame.Utils.LocUtils.Localize(Content.UnitsData[h].name)), Enumerable.Range(0, Model.Army.ARMY_SIZE).Select(i => text("MateTeam", "Slot" + i + "/Name")));
            // Chat lines show the sender's name and the text, each prefixed with a colour code.
            Assert.Equal("[AAFFFF]mate-device: [FFFFFF]hello", text("CoopChat", "Label"));
            Assert.Equal("hi", input.value);

            Tap("Button Ready");
            // Send transmits the typed text to the mate and clears the input.
            Tap("Button Send");
            RunFrames(300, true, () => mate.Service() && mate.Received("TeamLobbyChat") != null);
            Assert.NotNull(mate.Received("TeamLobbyReady"));
            Assert.Equal("hi", mate.Received("TeamLobbyChat").GetString(0));
            Assert.Equal(string.Empty, input.value);

            // Cancel leaves the team lobby, which the mate sees as TeamLobbyPlayerLeft.
            Tap("Button Cancel");
            RunFrames(300, true, () => mate.Service() && mate.Received("TeamLobbyPlayerLeft") != null);
            Assert.NotNull(mate.Received("TeamLobbyPlayerLeft"));
        }

        /// <summary>The war lobby's button that launches a casual battle.</summary>
        static void PressPlay()
        {
            TurnTutorialOff();
            UICamera.Click(GameObject.Find("Button Casual"));
        }

        /// <summary>Sends this device to a battle room, as a friend challenge's ChallengeAssignRoom does.</summary>
        static void LaunchOnRoom(string roomId, BattleConfig config)
        {
            TurnTutorialOff();
            GameManager.NextGameMode = Common.EGameMode.Challenge;
            FightLauncher.LaunchOnRoom(roomId, string.Empty, config, false);
        }

        static string BattleScene()
        {
            return Content.Parser.scenes["castles"].scene;
        }

        static PlayerProfileData LoginDevice(GameServer server, string deviceId)
        {
            // The session closes right after login; the returned profile stays usable, as Device
            // only reads its fields.
            using (Lobby lobby = new Lobby(server, deviceId))
            {
                return lobby.profile;
            }
        }

        /// <summary>Another device's lobby session: logged in as its start does, with the profile it got.</summary>
        class Lobby : IDisposable
        {
            public readonly PlayerProfileData profile = new PlayerProfileData();
            /// <summary>
            /// Every message read, in arrival order, including those Expect passed over; Poll and
            /// the tests search it.
            /// </summary>
            public readonly List<Message> received = new List<Message>();
            readonly TcpClient client;
            readonly Stream stream;

            public Lobby(GameServer server, string deviceId)
            {
                // A 10 000 ms receive timeout makes a blocking read fail with an exception instead
                // of hanging the test when an expected message never comes.
                client = new TcpClient("127.0.0.1", server.TcpPort) { ReceiveTimeout = 10000 };
                stream = client.GetStream();
                Dictionary<string, object> login = new Dictionary<string, object> { { "deviceId", deviceId }, { "username", deviceId }, { "language", "en" } };
                Send(Message.Create("LoginExtended", Json.Serialize(login)));
                // Login must be answered before the profile request; the profile comes back as
                // Model.Profile.LOADED.
                Expect("LoginResponse");
                Send(Message.Create(Model.Profile.REQUEST));
                profile.ParseFromMessage(Expect(Model.Profile.LOADED));
            }

            public void Send(Message m)
            {
                MemoryStream wire = new MemoryStream();
                new GameProtoSerializer().Serialize(wire, m.ToGameRequest());
                // Each message is sent as one frame holding its serialized GameRequest.
                Framing.Write(stream, wire.ToArray());
            }

            /// <summary>Asks this device's player for friendship, which the game's session accepts.</summary>
            public void BefriendThisDevice()
            {
                Send(Message.Create("FriendsRequest", PlayerProfile.Instance.data.pub.id));
                Expect("FriendsRequestAnswer");
                // The acceptance is sent from the game's own session, not from this socket.
                Lanes.ClientSession.instance.Send("FriendsAcceptRequest", profile.pub.id);
                Expect("FriendsRefresh");
            }

            /// <summary>Reads until a message of that type comes, keeping all it read.</summary>
            public Message Expect(string type)
            {
                while (true)
                {
                    // Returns the newest message once its type matches; earlier messages stay in
                    // received.
                    if (Read().Type == type) return received.Last();
                }
            }

            /// <summary>Reads what has arrived, keeping it; the first message of that type read, or null.</summary>
            public Message Poll(string type)
            {
                // Reads only while bytes are waiting, so it starts no read on a quiet socket. It
                // can return an older message of that type read before.
                while (client.Available > 0)
                {
                    Read();
                }
                return received.FirstOrDefault(m => m.Type == type);
            }

            Message Read()
            {
                GameReply reply = (GameReply)new GameProtoSerializer().Deserialize(new MemoryStream(Framing.Read(stream)), null, typeof(GameReply));
                received.Add(new Message(reply));
                return received.Last();
            }

            public void Dispose()
            {
                client.Close();
            }
        }

        /// <summary>Another device in the Photon rooms, through the game's own PhotonConnection.</summary>
        class Device
        {
            public readonly PlayerProfileData profile;
            public readonly PhotonConnection connection;
            /// <summary>
            /// Filled through onMessage as Service delivers messages.
            /// </summary>
            readonly List<Message> messages = new List<Message>();
            /// <summary>
            /// Set by either failure callback of Join and checked by Service.
            /// </summary>
            string error;

            public Device(string address, PlayerProfileData profile)
            {
                this.profile = profile;
                connection = new PhotonConnection("lanes", "1", profile.pub.id, profile.pub.username, ConnectionProtocol.Tcp);
                connection.SetMasterAddress(address);
                connection.onMessage = messages.Add;
            }

            public void JoinMatchMaking()
            {
                // Matchmaking room properties are rank, elo as an int, and level 1; the room
                // allows 255 players.
                Hashtable properties = new Hashtable { { "rank", profile.pub.rank }, { "elo", (int)profile.pub.elo }, { "level", 1 } };
                Join("MatchMaking", properties, 255);
            }

            public void JoinTeamLobby()
            {
                Join(WarLobby.TeamLobbyClient.Room, new Hashtable(), 2);
            }

            public void JoinBattle(string roomId, BattleConfig config, Common.EGameMode mode)
            {
                // Battle rooms carry the game mode as text, an empty TeamId and the config's
                // key-value strings prefixed with cfg.; two players at most.
                Hashtable properties = new Hashtable { { "gamemode", mode.ToString() }, { "TeamId", string.Empty } };
                foreach (KeyValuePair<string, string> kv in config.SerializeAsStrings("cfg."))
                {
                    properties.Add(kv.Key, kv.Value);
                }
                Join(roomId, properties, 2);
            }

            void Join(string room, Hashtable properties, byte maxPlayers)
            {
                // Connects, then creates or joins the room once connected. Both failure callbacks
                // store their message in error, and the other callback is empty, so results show
                // only through Service and the incoming messages.
                connection.CallConnect(() => connection.CreateJoinRoom(room, new List<string>(), properties, maxPlayers, () => { }, e => error = e), e => error = e);
            }

            /// <summary>Delivers what arrived; true unless an error came.</summary>
            public bool Service()
            {
                connection.Service();
                // A join failure fails the test at its next wait; returning true lets Service lead
                // an && chain in a RunFrames condition.
                Assert.Null(error);
                return true;
            }

            public Message Received(string type)
            {
                // Only the first message of a type is found; later ones of that type are ignored.
                return messages.FirstOrDefault(m => m.Type == type);
            }
        }
    }
}
