/*
 * Drives a full battle scene frame by frame through EngineLoop and asserts on both the simulation
 * model and the Unity views built from it. StartBattle loads content from files and installs a
 * persistent player profile. It then starts the battle and waits until the HUD's first hero button
 * exists. Each test then taps lanes, heroes or UI buttons through Host.BattlePlayer and UICamera,
 * and polls with RunFrames. Some tests use reflection to read the device-side simulation or inject
 * a game result. Dispose restores the shared static NextGameMode and resets the engine loop, so no
 * state leaks from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common;
using Lanes;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using GameObject = UnityEngine.GameObject;

namespace Game.Tests
{
    /// <summary>The battle scene's HUD, played through the player's taps, and the result screen.</summary>
    public class ViewTests : IDisposable
    {
        /// <summary>
        /// Captured when the test instance is built; xUnit builds one instance per test, so Dispose
        /// can put back the value each test found.
        /// </summary>
        readonly EGameMode nextGameMode = GameManager.NextGameMode;

        public void Dispose()
        {
            GameManager.NextGameMode = nextGameMode;
            EngineLoop.Reset();
        }

        // The battle scene with a new player's first tutorial battle started on the device; the test taps instead of
        // the host's stand-in player. With a pickup, a casual battle whose pickup comes at 5 s in the middle of a
        // lane: the scene takes the device's client for a tutorial mode, the battle is made in the casual mode.
        static GameManager StartBattle(bool pickup = false)
        {
            // Every content store is invalidated before it is reloaded, so each test parses the
            // same two files afresh.
            EngineLoop.Reset();
            Lanes.Content.Invalidate();
            Lanes.Content.LoadContent(BattleTests.ContentFile("metagamecontent.tsv"));
            CoreContent.Invalidate();
            CoreContent.LoadContent(BattleTests.ContentFile("content.tsv"));
            MetaContentParser meta = Lanes.Content.Parser;
            if (pickup)
            {
                // Spawns one pickup at 5 s; clearing the bonus parameters before the battle is
                // made is what yields the mid-lane placement.
                meta.scenes["castles"].bonusSpawnTimes = new List<float> { 5f };
                meta.scenes["castles"].bonusParameters.Clear();
            }
            PlayerProfileData profile = BattleTests.NewProfile(meta);
            // The profile object is kept across the scene load, and its data property is set by
            // reflection rather than loaded from anywhere.
            GameObject persistent = new GameObject("PlayerProfile");
            UnityEngine.Object.DontDestroyOnLoad(persistent);
            typeof(PlayerProfile).GetProperty("data").SetValue(persistent.AddComponent<PlayerProfile>(), profile);
            persistent.AddComponent<TrackingClient>();
            GameManager.NextGameMode = EGameMode.Tutorial0;
            GameManager.PlayAgainstBot = true;
            PhotonGameClient.BattleConfig = new BattleConfig { sceneId = pickup ? "castles" : "Tutorial" };
            Host.BattleScene.Register(() => { });
            SceneManager.LoadScene(Host.BattleScene.Name);
            // One frame lets the scene load and read the tutorial mode set above; only after that
            // is the mode switched for a pickup battle.
            EngineLoop.RunFrame();
            if (pickup)
                GameManager.NextGameMode = EGameMode.Casual;
            UnityEngine.Object.Destroy(GameObject.Find("Player"));
            // Waits up to 300 frames for the Unit1 hero button, which is the sign that the HUD is
            // built and can be tapped.
            RunFrames(300, () => Host.BattlePlayer.HeroButton(UnitType.Unit1) != null);
            return GameManager.Instance;
        }

        /// <summary>
        /// Runs at most the given number of frames and checks the condition before each one, so an
        /// already-true condition runs none. A condition of () =&gt; false runs exactly the given
        /// number.
        /// </summary>
        static void RunFrames(int frames, Func<bool> until)
        {
            for (int i = 0; i < frames && !until(); i++)
                EngineLoop.RunFrame();
        }

        /// <summary>
        /// Looks in the simulation model, not the views, and returns null while no Unit1 of the
        /// player's team exists yet.
        /// </summary>
        static Common.GameObject Hero(GameManager game, UnitType unit)
        {
            return game.GetSimulation().GetObjectsByType(GameObjectType.Unit, game.GetPlayerTeam()).FirstOrDefault(o => o.unitType == unit);
        }

        [Fact]
        public void HeroPickedOnTheHudIsDeployedOnTheTappedLane()
        {
            GameManager game = StartBattle();
            // A lane tapped with no hero picked only shows the HeroesHint and deploys nothing.
            Host.BattlePlayer.TapLane(1);
            RunFrames(10, () => false);
            Assert.NotNull(GameObject.Find("HeroesHint"));
            Assert.Null(Hero(game, UnitType.Unit1));

            Host.BattlePlayer.TapHero(UnitType.Unit1);
            Host.BattlePlayer.TapLane(0);
            RunFrames(10, () => Hero(game, UnitType.Unit1) != null);

            Common.GameObject hero = Hero(game, UnitType.Unit1);
            Assert.NotNull(hero);
            // ViewLane maps the model's lane to the lane index the player sees, which is the index
            // that was tapped.
            Assert.Equal(0, Host.BattlePlayer.ViewLane(hero.lane));
            Assert.Equal(0, UnityEngine.Object.FindObjectOfType<LaneSelectionController>().SelectedLane);
            GameObject view = CoreGame.GameUtils.FindUnityGameObject(hero.gameObjectId);
            Assert.NotNull(view.GetComponent<MinionView>());
            // Thirty more frames let the view move to the model's position, which is then compared
            // within one world unit.
            RunFrames(30, () => false);
            float modelX = CoreGame.GameUtils.GetPosition(game.Globals, hero.posx, hero.lane).x;
            Assert.InRange(view.transform.position.x, modelX - 1f, modelX + 1f);
            // The hero button's slider shows the hero's health as a fraction of its max hp; the
            // leader's bar does the same for the invoker.
            Assert.Equal(hero.health / hero.Stats.hp, Host.BattlePlayer.HeroButton(UnitType.Unit1).GetComponentInChildren<UISlider>().value, 3);
            UISlider leader = GameObject.Find("PlayerHealth").GetComponentInChildren<UISlider>();
            Common.GameObject invoker = game.GetPlayerInvoker();
            Assert.Equal(invoker.health / invoker.Stats.hp, leader.value, 3);
        }

        [Fact]
        public void PickupOnTheLaneWhereAHeroIsSentIsClaimedAndCarriedWithoutError()
        {
            GameManager game = StartBattle(true);
            Common.GameObject pickup = null;
            // The assignment inside the lambda keeps the found pickup for the taps that follow; it
            // appears at the 5 s spawn time set in StartBattle.
            RunFrames(300, () => (pickup = game.GetSimulation().GetObjects().FirstOrDefault(o => o.BonusComponent != null)) != null);
            Host.BattlePlayer.TapHero(UnitType.Unit1);
            Host.BattlePlayer.TapLane(Host.BattlePlayer.ViewLane(pickup.lane));
            List<string> errors = new List<string>();
            // Stack traces are recorded rather than messages, so the check can find any error
            // raised from within PickupView.
            Application.LogCallback record = (text, stack, type) => errors.Add(stack);
            Application.logMessageReceived += record;
            RunFrames(3000, () => pickup.BonusComponent.Claimed);
            // Five frames after the claim give the pickup's view time to react to it.
            RunFrames(5, () => false);
            Application.logMessageReceived -= record;

            Assert.True(pickup.BonusComponent.Claimed);
            Assert.DoesNotContain(errors, e => e.Contains("PickupView"));
        }

        [Fact]
        public void ManaBarsFillOneAfterTheOtherAsTheLeadersManaGrows()
        {
            GameManager game = StartBattle();
            // Waits until the leader holds more than 1.5 mana, then runs one more frame so the
            // bars show that value.
            RunFrames(300, () => GameManager.GetMana(game.GetPlayerInvoker()) > 1.5f);
            RunFrames(1, () => false);

            float mana = GameManager.GetMana(game.GetPlayerInvoker());
            // Bars are ordered by manaID, and each one holds one unit of mana at 100 width. With
            // 1.7 mana, bar 0 is full at 100, bar 1 is between 68 and 70, and bars 2 and 3 are
            // empty within 2.
            int[] widths = UnityEngine.Object.FindObjectsOfType<Hud_ManaBar>().OrderBy(b => b.manaID).Select(b => b.manaBar.width).ToArray();
            Assert.Equal(100, widths[0]);
            Assert.InRange(widths[1], (int)((mana - 1f) * 100f) - 2, (int)((mana - 1f) * 100f));
            Assert.True(widths[2] <= 2 && widths[3] <= 2);
        }

        [Fact]
        public void PowerupTappedWithTooLittleManaIsRefusedAndChangesNothing()
        {
            GameManager game = StartBattle();
            Host.BattlePlayer.TapHero(UnitType.Unit1);
            Host.BattlePlayer.TapLane(0);
            RunFrames(10, () => Hero(game, UnitType.Unit1) != null);
            Common.GameObject hero = Hero(game, UnitType.Unit1);
            // The device keeps its own simulation in LocalGameClient's private battle field. Mana
            // is drained there and in the GameManager's simulation so that both agree the leader
            // is broke.
            Simulation device = ((LocalGameClient.Battle)typeof(LocalGameClient).GetField("battle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.GetComponent<LocalGameClient>())).simulation;
            foreach (Simulation simulation in new[] { device, game.GetSimulation() })
            {
                ManaComponent invokerMana = simulation.GetObjectsByType(GameObjectType.Invoker, game.GetPlayerTeam()).Single().ManaComponent;
                invokerMana.DrainMana(invokerMana.Mana);
            }
            float mana = GameManager.GetMana(game.GetPlayerInvoker());
            Assert.True(mana < GameManager.GetPowerupCost(hero));
            List<string> events = new List<string>();
            // Records the hero's events so the test can show that no charge was ever started.
            hero.OnEvent += (sender, e) => events.Add(e.type);

            // Picking the deployed hero again and tapping its own lane asks for its powerup.
            Host.BattlePlayer.TapHero(UnitType.Unit1);
            Host.BattlePlayer.TapLane(Host.BattlePlayer.ViewLane(hero.lane));
            RunFrames(5, () => false);

            Assert.DoesNotContain("OnViewCharge", events);
            Assert.False(hero.PowerupComponent.Attacking);
            Assert.Equal(0f, game.GetPowerupCooldown(UnitType.Unit1));
            // Mana may only grow, by regeneration over the five frames, because nothing was spent.
            Assert.True(GameManager.GetMana(game.GetPlayerInvoker()) >= mana);
        }

        [Fact]
        public void QuickChatSaidOnTheHudComesBackInThePlayersOwnBubble()
        {
            StartBattle();
            ChatManager chat = UnityEngine.Object.FindObjectOfType<ChatManager>();
            // Opens the quick-chat options; Option2 is the third phrase, so only the third message
            // in the user's bubble becomes active.
            UICamera.Click(GameObject.Find("Button Chat"));
            UICamera.Click(chat.options.transform.Find("Option2").gameObject);
            RunFrames(5, () => false);

            Assert.False(chat.options.activeSelf);
            Assert.True(chat.userMessage.baseObj.activeSelf);
            Assert.Equal(new[] { false, false, true, false }, chat.userMessage.messages.Select(m => m.activeSelf));
            // The opponent's bubble stays hidden because only the player spoke.
            Assert.False(chat.oppMessage.gameObject.activeSelf);
        }

        [Fact]
        public void SurrenderConfirmedInItsPopupEndsTheBattleAsADefeat()
        {
            GameManager game = StartBattle();
            ResultScreen result = UnityEngine.Object.FindObjectOfType<ResultScreen>();

            UICamera.Click(GameObject.Find("Button Surrender"));
            UICamera.Click(GameObject.Find("popup - surrender").GetComponent<Popup>().accept.gameObject);
            // Surrender needs both the button and the popup's accept; the result screen's
            // container showing marks the end.
            RunFrames(300, () => result.resultContainer.activeSelf);

            Assert.True(game.IsFinished);
            Assert.Equal(game.GetEnemyTeam(), game.GameResult.winner);
            Assert.True(result.matchResult.defeat.activeSelf);
            Assert.False(result.matchResult.victory.activeSelf);
        }

        [Fact]
        public void DebugPanelsWinEndsABattlePlayedOnTheDeviceAsAVictory()
        {
            GameManager game = StartBattle();
            ResultScreen result = UnityEngine.Object.FindObjectOfType<ResultScreen>();

            // The debug panel's win command ends the battle in the player's favour, and the same
            // result screen shows the victory.
            SROptions.Current.WinMatch();
            RunFrames(300, () => result.resultContainer.activeSelf);

            Assert.True(game.IsFinished);
            Assert.Equal(game.GetPlayerTeam(), game.GameResult.winner);
            Assert.True(result.matchResult.victory.activeSelf);
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 1)]
        [InlineData(false, 0)]
        [InlineData(true, 3)]
        public void ResultScreenShowsTheRankChangeOfModelRank(bool win, int stars)
        {
            GameManager game = StartBattle();
            PlayerProfileData before = PlayerProfile.Instance.data;
            before.pub.rank = 12;
            before.stars = stars;
            // The profile after the match is worked out with the same Model.Rank rules, starting
            // from rank 12 with the given stars.
            PlayerProfileData after = before.Copy();
            if (win)
                Model.Rank.AddStar(after, Lanes.Content.Parser);
            else
                Model.Rank.LoseStar(after, Lanes.Content.Parser);
            GameManager.NextGameMode = EGameMode.Ranked;
            // Ranked mode and a result injected into the private gameResult field let the screen
            // show a rank change without playing the match out.
            typeof(GameManager).GetField("gameResult", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game,
                new Messages.GameResult { winner = win ? game.GetPlayerTeam() : game.GetEnemyTeam(), profile = after });
            ResultScreen result = UnityEngine.Object.FindObjectOfType<ResultScreen>();

            // The finish broadcast alone opens the result screen; the simulation itself is not
            // ended here.
            Messenger.Broadcast(MessengerEventsEnum.GAME_ON_FINISHED);
            RunFrames(300, () => result.resultContainer.activeSelf);
            Assert.Equal(win, result.matchResult.victory.activeSelf);
            Assert.Equal(!win, result.matchResult.defeat.activeSelf);
            // Continuing moves from the win or loss banner to the rank page with its badge
            // message.
            result.OnContinueClick();
            ResultScreen.BadgePageMessages messages = result.badgePageMessage;
            // A lower rank number counts as a rank up. Within the same rank, the star difference
            // picks winRegular or lost, and equal stars pick lostNoTrophies.
            GameObject expected = after.pub.rank < before.pub.rank ? messages.rankUp
                : after.pub.rank > before.pub.rank ? messages.rankDown
                : after.stars > before.stars ? messages.winRegular
                : after.stars < before.stars ? messages.lost
                : messages.lostNoTrophies;
            RunFrames(300, () => expected.activeSelf);

            Assert.True(expected.activeSelf);
            Assert.True(result.rankContainer.activeSelf);
            if (after.pub.rank < before.pub.rank)
            {
                // On a rank up, tap-to-continue starts hidden and must appear within 600 frames.
                Assert.False(result.tap_to_continue.activeSelf);
                RunFrames(600, () => result.tap_to_continue.activeSelf);
                Assert.True(result.tap_to_continue.activeSelf);
            }
            // Inactive badges are included, so the count covers every star slot of the rank.
            List<BadgeRanking> badges = result.gridBadges.GetComponentsInChildren<BadgeRanking>(true).ToList();
            if (after.pub.rank == before.pub.rank)
            {
                // With the rank unchanged, there is one badge per star of rank 12; Won badges
                // count the stars gained and Lost badges the stars lost.
                Assert.Equal(Lanes.Content.RankStars[before.pub.rank.ToString()].stars, badges.Count);
                Assert.Equal(Math.Max(0, after.stars - before.stars), badges.Count(b => b.Type == BadgeRanking.TypeEnum.Won));
                Assert.Equal(Math.Max(0, before.stars - after.stars), badges.Count(b => b.Type == BadgeRanking.TypeEnum.Lost));
            }
        }
    }
}
