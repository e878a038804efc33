/*
 * Tests the progress rules in two ways. ProgressRuleTests call the model classes (Quests,
 * Achievements, Rank, Season, Profile) directly, against metagame content parsed from a TSV beside
 * the test assembly, and every test starts from a profile built by NewProfile. ProgressTests
 * extend StartFixture: they start a game server, reach the main menu and tap UI buttons, then
 * compare the server's stored profile (read through Kept) with the client's PlayerProfile
 * instance. Every UI test calls Begin first, which sets the server and id fields the helpers read.
 * Rewards are checked as gem deltas taken from content, and a repeated claim is expected to add
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Common;
using game;
using Lanes;
using Lanes.MiniJSON;
using LanesNetwork;
using LanesServer;
using Model;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Achievement = ServiceMessages.Achievement;
using BattleLog = ServiceMessages.BattleLog;
using GameObject = UnityEngine.GameObject;
using Message = ServiceMessages.Message;

namespace Game.Tests
{
    /// <summary>The rules the progress menus rest on: quests, rank, season and the rewards that are taken once.</summary>
    public class ProgressRuleTests : IDisposable
    {
        /// <summary>
        /// Parsed per test instance, since xUnit builds a new instance for each test; passed as the
        /// content argument to every model call below.
        /// </summary>
        readonly MetaContentParser meta = new MetaContentParser();
        /// <summary>
        /// Field initialisers run before the constructor body, so the text is already read when
        /// ParseContent and LoadContent use it.
        /// </summary>
        readonly string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "metagamecontent.tsv"));

        public ProgressRuleTests()
        {
            // Fills meta before any test body runs; NewProfile and every rule call read it.
            meta.ParseContent(text);
            // A completed stage is tracked through the client's Content: here it names no quests, so nothing is sent.
            Lanes.Content.Invalidate();
            Lanes.Content.LoadContent(text);
            Lanes.Content.Parser.quests.Clear();
        }

        // The client's Content is left whole, as the downloader keeps it for the process.
        public void Dispose()
        {
            Lanes.Content.Invalidate();
            // Reloading from the same text puts back the quest table the constructor cleared, so
            // later tests see it again.
            Lanes.Content.LoadContent(text);
        }

        /// <summary>
        /// Builds a fresh profile in a fixed order: public data at rank 25 with the default ELO,
        /// then units, army, rank data, campaign and achievements. The starting units are lowered
        /// to level 1 before the army is created. Battle looks units up by name, so the names the
        /// tests pass must be among them.
        /// </summary>
        PlayerProfileData NewProfile()
        {
            PlayerProfileData profile = new PlayerProfileData();
            profile.pub = new PublicProfile { id = "player", username = "Player", rank = 25, elo = Rank.DEFAULT_ELO };
            // Units are validated before StartingUnits and FindUnit are used on this profile.
            Model.Unit.ValidateProfileUnits(profile, meta);
            // ToList fixes the list of names before each unit's level is set.
            foreach (string name in Model.Unit.StartingUnits(profile, meta).ToList())
            {
                Model.Unit.FindUnit(name, profile).level = 1;
            }
            Model.Army.CreateNew(profile, meta);
            Rank.FillFirstTime(profile, meta);
            Campaign.Validate(profile, meta);
            Achievements.FillNew(profile, meta);
            return profile;
        }

        /// <summary>
        /// The fixed seed makes any random choice in quest creation repeat on every run. The
        /// returned object is the same one added to profile.quests, so the test can read its stages
        /// as triggers advance them.
        /// </summary>
        QuestProgress Give(PlayerProfileData profile, string questId)
        {
            QuestProgress quest = Quests.CreateQuest(meta, questId, profile, new System.Random(1));
            // Stamped with the current time through Quests.Now, the same clock the quest code
            // uses.
            quest.timestamp = Quests.Now();
            profile.quests.Add(quest);
            return quest;
        }

        /// <summary>
        /// A loss still uses the "win" trigger; only value tells them apart (1 for a win, 0 for a
        /// loss). Each named unit is added on the player's team.
        /// </summary>
        TriggerContext Battle(PlayerProfileData profile, bool win, params string[] units)
        {
            TriggerContext context = new TriggerContext { trigger = "win", value = win ? 1 : 0 };
            foreach (string unit in units)
            {
                context.AddUnit(Model.Unit.FindUnit(unit, profile), TriggerContext.Team.Player, meta);
            }
            return context;
        }

        [Fact]
        public void QuestsProgressByEachConditionKindTheContentUses()
        {
            PlayerProfileData profile = NewProfile();
            QuestProgress win = Give(profile, "Q_WIN");
            QuestProgress fire = Give(profile, "Q_FIRE");
            QuestProgress kill = Give(profile, "Q_KILL");
            QuestProgress train = Give(profile, "Q_TRAIN");
            QuestProgress gift = Give(profile, "Q_GIFT");

            // A battle's result: a win counts, a loss does not; the fire quest counts only a win with a fire unit.
            Quests.OnTrigger(EGameMode.Ranked, profile, meta, Battle(profile, true, "Vee"));
            // After the win with Vee and this loss with FireDragon: the win quest's first stage is
            // done and its second counts 1, while the fire quest is still at 0.
            Quests.OnTrigger(EGameMode.Ranked, profile, meta, Battle(profile, false, "FireDragon"));
            Assert.True(win.stages[0].completed);
            Assert.Equal(1, win.stages[1].conditions[0].value);
            Assert.False(win.stages[1].completed);
            Assert.Equal(0, fire.stages[0].conditions[0].value);
            // Two more wins with FireDragon: the fire quest's first stage completes and the win
            // quest's second stage reaches its goal.
            Quests.OnTrigger(EGameMode.Ranked, profile, meta, Battle(profile, true, "FireDragon"));
            Quests.OnTrigger(EGameMode.Ranked, profile, meta, Battle(profile, true, "FireDragon", "Vee"));
            Assert.True(fire.stages[0].completed);
            Assert.True(win.stages[1].completed);

            // Kills, as the simulation reports each one.
            for (int i = 0; i < 10; i++)
            {
                // Each kill is a separate trigger of value 1 with Vee on the player's team. Ten of
                // them complete the first stage and leave the second stage's counter at 10.
                TriggerContext context = new TriggerContext { trigger = "kill", value = 1 };
                context.AddUnit(Model.Unit.FindUnit("Vee", profile), TriggerContext.Team.Player, meta);
                Quests.OnTrigger(EGameMode.Ranked, profile, meta, context);
            }
            Assert.True(kill.stages[0].completed);
            Assert.Equal(10, kill.stages[1].conditions[0].value);

            // A unit upgraded to a level, and a gift sent, outside battles.
            TriggerContext upgrade = new TriggerContext { trigger = "upgrade_level", value = 2 };
            // The unit name and "level" both carry 2, and the auto and power levels are 0. with
            // holds every profile unit. EGameMode.None marks a trigger outside a battle.
            upgrade.contextValues.Add("Vee", 2);
            upgrade.contextValues.Add("level", 2);
            upgrade.contextValues.Add("auto_level", 0);
            upgrade.contextValues.Add("power_level", 0);
            upgrade.with = TriggerContext.UnitsFromProfile(profile, meta);
            Quests.OnTrigger(EGameMode.None, profile, meta, upgrade);
            Assert.True(train.stages[0].completed);
            TriggerContext sent = new TriggerContext { trigger = "gift" };
            // The token count is a float, 1f, as the gift condition reads it.
            sent.contextValues.Add("tokens", 1f);
            Quests.OnTrigger(EGameMode.None, profile, meta, sent);
            Assert.True(gift.stages[0].completed);

            // Achievements follow the same conditions.
            Achievements.OnTrigger(EGameMode.Ranked, profile, meta, Battle(profile, true, "Vee"));
            // A single win through Achievements.OnTrigger is expected to complete ACH_FIRST_WIN on
            // a new profile.
            Assert.True(profile.achievements.Single(a => a.id == "ACH_FIRST_WIN").completed);
        }

        [Fact]
        public void RankStarsAndEloMoveOnAWinALossAndADraw()
        {
            RankedMode mode = new RankedMode();
            PlayerProfileData profile = NewProfile();
            // Rank 25 with 2 stars is set as the starting point for the win below.
            profile.initial_season_rank = 25;
            profile.stars = 2;
            int gems = profile.gems;

            // There is no opponent (null). The win moves the player from 2 stars at rank 25 up to
            // rank 24 with 0 stars, unlocks ranking_rewards[24] and adds the BATTLE_WIN bundle's
            // gems.
            mode.UpdateWinnerProfile(profile, meta, null, PlayerTeam.Red);
            Assert.Equal(24, profile.pub.rank);
            Assert.Equal(0, profile.stars);
            Assert.True(profile.ranking_rewards[24].unlocked);
            Assert.Equal(gems + meta.bundles["BATTLE_WIN"].gems, profile.gems);

            // A loss at rank 24 with 0 stars goes back to rank 25 with 2 stars, which undoes the
            // win.
            mode.UpdateLoserProfile(profile, meta, null, PlayerTeam.Red);
            Assert.Equal(25, profile.pub.rank);
            Assert.Equal(2, profile.stars);

            // A draw keeps rank 25 and 2 stars.
            mode.UpdateDrawProfile(profile, meta, null, PlayerTeam.Red);
            Assert.Equal(25, profile.pub.rank);
            Assert.Equal(2, profile.stars);

            // A loss never drops a rank into the league below.
            profile.pub.rank = 20;
            profile.stars = 0;
            // Rank 20 with 0 stars is the case the comment above describes.
            mode.UpdateLoserProfile(profile, meta, null, PlayerTeam.Red);
            Assert.Equal(20, profile.pub.rank);
            Assert.Equal(0, profile.stars);

            double a, b;
            // With equal ratings of 1200, a full win moves the winner up by 16 and the loser down
            // by 16; swapping the scores swaps the results.
            Rank.ComputeELO(1200, 1200, 1, 0, out a, out b);
            Assert.Equal(1216, a, 6);
            Assert.Equal(1184, b, 6);
            Rank.ComputeELO(1200, 1200, 0, 1, out a, out b);
            Assert.Equal(1184, a, 6);
            Assert.Equal(1216, b, 6);
            // A draw between 1300 and 1100 moves the higher rating down and the lower one up by
            // the same amount, so the sum stays 2400 within 1e-9.
            Rank.ComputeELO(1300, 1100, 0.5, 0.5, out a, out b);
            Assert.True(a < 1300 && b > 1100 && Math.Abs((a - 1300) + (b - 1100)) < 1e-9);
            // A draw between equal ratings changes nothing.
            Rank.ComputeELO(1200, 1200, 0.5, 0.5, out a, out b);
            Assert.Equal(1200, a, 6);

            // ELO changes only for players in the elite rank.
            PlayerProfileData elite = NewProfile();
            // Rank 0 is the elite rank. Both profiles start at Rank.DEFAULT_ELO. Only the elite
            // first argument moves, to 1216, the same as the equal-rating win above. profile,
            // still at rank 20, keeps the default.
            elite.pub.rank = 0;
            mode.UpdateELO(elite, profile);
            Assert.Equal(1216, elite.pub.elo, 6);
            Assert.Equal(Rank.DEFAULT_ELO, profile.pub.elo, 6);
        }

        [Fact]
        public void SeasonRollsOverOnceWithTheRankRewardAndALowerRank()
        {
            PlayerProfileData profile = NewProfile();
            // The current season index comes from content. Setting profile.season one lower makes
            // CheckSeason treat this as a rollover.
            int current = Season.Current(meta);
            profile.season = current - 1;
            // A recent login stamp. Rank 12, 2 stars, ELO 1500, a recorded win and an unlocked
            // rank 20 reward are the state the rollover is expected to reset.
            profile.last_sucessful_login = DateTime.UtcNow;
            profile.pub.rank = 12;
            profile.stars = 2;
            profile.pub.elo = 1500;
            profile.pub.last_wins.Add(true);
            profile.ranking_rewards[20].unlocked = true;
            int gems = profile.gems;

            // After one rollover: the season is current, new_season is set, rank 12 is kept as
            // last_season_rank, and the new rank and initial_season_rank are 15. Stars, ELO and
            // last wins are reset, the rank 20 reward is locked again, the SEASON_REWARD_MID gems
            // are added and exactly one gacha box is given.
            Season.CheckSeason(profile, meta);
            Assert.Equal(current, profile.season);
            Assert.True(profile.new_season);
            Assert.Equal(12, profile.last_season_rank);
            Assert.Equal(15, profile.pub.rank);
            Assert.Equal(0, profile.stars);
            Assert.Equal(Rank.DEFAULT_ELO, profile.pub.elo);
            Assert.Empty(profile.pub.last_wins);
            Assert.Equal(15, profile.initial_season_rank);
            Assert.False(profile.ranking_rewards[20].unlocked);
            Assert.Equal(gems + meta.bundles["SEASON_REWARD_MID"].gems, profile.gems);
            Assert.Single(profile.gachas);

            // A second check in the same season adds no gems, so the reward is given once.
            Season.CheckSeason(profile, meta);
            Assert.Equal(gems + meta.bundles["SEASON_REWARD_MID"].gems, profile.gems);
            // The seconds left can be at most SEASON_LENGTH_DAYS × 86400, the seconds in that many
            // days.
            Assert.True(Season.RemainingSeconds(DateTime.UtcNow, meta) <= meta.Globals.GetFloat("SEASON_LENGTH_DAYS") * 86400);
        }

        [Fact]
        public void RewardsAreTakenOnceAndSkippingWithoutGemsIsRefused()
        {
            PlayerProfileData profile = NewProfile();
            // Fills the quest slots; slot 0 is expected to be claimable straight away on a new
            // profile.
            Quests.FillFirstTime(profile, meta);
            int gems = profile.gems;
            Assert.True(Quests.CanClaim(profile, meta, 0));
            Quests.Claim(profile, meta, 0);
            int claimed = profile.gems;
            Assert.True(claimed > gems);
            // The second claim on slot 0 leaves gems at the first claim's total.
            Quests.Claim(profile, meta, 0);
            Assert.Equal(claimed, profile.gems);

            // The next mission comes after its time, or now for gems; without enough gems nothing changes.
            DateTime now = DateTime.UtcNow;
            // Right after a claim the next mission is not yet due at now, so it can only be
            // bought.
            Assert.False(Quests.CanGetNext(profile, meta, 0, now));
            int cost = Quests.CostToGetNext(meta, 0, profile, now);
            Assert.True(cost > 0);
            // One gem short: PayToGetNext changes neither the gems nor the slot's timestamp.
            profile.gems = cost - 1;
            string stamp = profile.quests[0].timestamp;
            Quests.PayToGetNext(meta, 0, profile, now);
            Assert.Equal(cost - 1, profile.gems);
            Assert.Equal(stamp, profile.quests[0].timestamp);
            // Exactly the cost: gems fall to 0 and the next mission becomes available at the same
            // now.
            profile.gems = cost;
            Quests.PayToGetNext(meta, 0, profile, now);
            Assert.Equal(0, profile.gems);
            Assert.True(Quests.CanGetNext(profile, meta, 0, now));
            string first = profile.quests[0].id;
            // GetNext puts a different, unlocked quest in slot 0.
            Quests.GetNext(profile, meta, 0);
            Assert.False(profile.quests[0].locked);
            Assert.NotEqual(first, profile.quests[0].id);
            // Every slot always has a next mission that a new player can be given.
            for (int i = 0; i < 6; i++)
            {
                // i % 3 visits slots 0, 1 and 2 twice each, with no null left in the list after
                // any call.
                Quests.GetNext(profile, meta, i % 3);
                Assert.DoesNotContain(null, profile.quests);
            }

            // An achievement, a rank reward and a level-up reward.
            Achievement achievement = profile.achievements[0];
            // Forcing the first achievement to completed allows a claim. Two claims must add its
            // content reward's gems only once.
            achievement.completed = true;
            gems = profile.gems;
            Achievements.Claim(profile, meta, 0);
            Achievements.Claim(profile, meta, 0);
            Assert.Equal(gems + meta.achievements[achievement.id].reward.gems, profile.gems);

            // Rank 24's reward is unlocked by hand. canClaimReward turns false after the first
            // claim. The expected gems come from rankStars keyed by the string "24", while
            // ranking_rewards is indexed by the number.
            profile.ranking_rewards[24].unlocked = true;
            gems = profile.gems;
            Assert.True(Rank.canClaimReward(profile, meta, 24));
            Rank.ClaimReward(profile, meta, 24);
            Assert.False(Rank.canClaimReward(profile, meta, 24));
            Rank.ClaimReward(profile, meta, 24);
            Assert.Equal(gems + meta.rankStars["24"].instant_reward.gems, profile.gems);

            // 60 xp is expected to be enough to level up this new profile and set xp_level_up. The
            // two claims that follow give LEVEL_UP's gems once and clear the flag.
            Model.Profile.Reward(new Bundle { xp = 60 }, profile, meta);
            Assert.True(profile.xp_level_up);
            gems = profile.gems;
            Model.Profile.ClaimLevelUpReward(profile, meta);
            Model.Profile.ClaimLevelUpReward(profile, meta);
            Assert.False(profile.xp_level_up);
            Assert.Equal(gems + meta.bundles["LEVEL_UP"].gems, profile.gems);
        }
    }

    /// <summary>A new player's progress after the first battle, by the taps on the main menu, and what the lobby stand-in keeps.</summary>
    public class ProgressTests : StartFixture
    {
        /// <summary>
        /// Both fields are set by Begin; Kept needs them.
        /// </summary>
        GameServer server;
        string id;

        /// <summary>
        /// Returns the profile the server keeps for this player. Tests both assert on it and change
        /// it directly, for example gems, xp or season.
        /// </summary>
        PlayerProfileData Kept()
        {
            return server.ProfileOf(id);
        }

        /// <summary>
        /// With rival set, a second device logs in before the menu is reached, so the ranking has
        /// one other player. id is taken from the client's profile after login.
        /// </summary>
        void Begin(bool rival = false)
        {
            server = StartServer();
            if (rival)
            {
                Login(server, "rival-device");
            }
            ReachMainMenu();
            id = PlayerProfile.Instance.data.pub.id;
        }

        /// <summary>
        /// Logs a device in over a raw TCP client: a LoginExtended message with a JSON body is
        /// serialised through GameProtoSerializer. The bytes are sent from the callback given to
        /// StartClient. Any answer at all sets answered, and errors are ignored. The test waits up
        /// to 300 frames, then shuts the client down.
        /// </summary>
        static void Login(GameServer server, string deviceId)
        {
            bool answered = false;
            AsynchronousClient client = new AsynchronousClient(server.TcpPort, bytes => answered = true, e => { });
            string login = Json.Serialize(new Dictionary<string, object> { { "deviceId", deviceId }, { "username", "Rival" }, { "language", "en" } });
            MemoryStream stream = new MemoryStream();
            new GameProtoSerializer().Serialize(stream, Message.Create("LoginExtended", login).ToGameRequest());
            client.StartClient(() => client.Send(stream.ToArray()));
            RunFrames(300, true, () => answered);
            client.ShutdownClient();
        }

        static ContainerMissionController Mission(int slot)
        {
            // Finds the controller showing the given mission slot, or null while none is shown.
            // SingleOrDefault throws if two show the same slot.
            return UnityEngine.Object.FindObjectsOfType<ContainerMissionController>().SingleOrDefault(c => c.currentMissionID == slot);
        }

        [Fact]
        public void MissionsRewardIsClaimedOnceTheNextIsBoughtWithGemsAndAnUnfinishedOneIsSkippedAfterItsTime()
        {
            Begin();
            // Begin leaves slot 0 holding Q_WIN with its first stage already completed, so it can
            // be claimed from the menu.
            Assert.Equal("Q_WIN", Kept().quests[0].id);
            Assert.True(Kept().quests[0].stages[0].completed);

            Tap("Button Missions");
            // The slot 2 controller existing is taken as the sign that the missions panel is
            // built.
            RunFrames(100, true, () => Mission(2) != null);
            int gems = Kept().gems;
            // Claim slot 0, then wait until its paid-skip container appears. The server gains
            // QUEST_SMALL's gems and the claim button hides.
            UICamera.Click(Mission(0).buttonClaim);
            RunFrames(300, true, () => Mission(0).container_paid_to_skip.activeSelf);
            Assert.Equal(gems + Lanes.Content.Bundles["QUEST_SMALL"].gems, Kept().gems);
            Assert.False(Mission(0).buttonClaim.activeSelf);

            // The next mission comes after its time, or now for gems: without enough of them the no-gems panel shows.
            UICamera.Click(Mission(0).container_paid_to_skip);
            Assert.True(DynamicPanelsController.Instance.panelNoGems.activeSelf);
            // Both the client copy and the server copy get exactly the cost, so the client allows
            // the purchase and the server accepts it.
            PlayerProfile.Instance.data.gems = Kept().gems = Quests.CostToGetNext(Lanes.Content.Parser, 0, Kept(), DateTime.UtcNow);
            UICamera.Click(Mission(0).container_paid_to_skip);
            // The claim button coming back shows the new mission is in the slot. The client and
            // server agree on its id, and the gems are spent to 0.
            RunFrames(300, true, () => Mission(0).buttonClaim.activeSelf);
            Assert.NotEqual("Q_WIN", Kept().quests[0].id);
            Assert.Equal(PlayerProfile.Instance.data.quests[0].id, Kept().quests[0].id);
            Assert.Equal(0, Kept().gems);
            Assert.DoesNotContain(null, Kept().quests);

            // An unfinished mission is skipped once its time has passed and the skip is confirmed.
            string skipped = Kept().quests[1].id;
            // Backdating by 25 hours on both copies makes the mission's time already passed.
            PlayerProfile.Instance.data.quests[1].timestamp = Kept().quests[1].timestamp = StringDate.String(DateTime.UtcNow.AddHours(-25));
            // The condition is never true, so frames keep running, letting the panel pick up the
            // older timestamp before the next-mission button is tapped.
            RunFrames(5, true, () => false);
            UICamera.Click(Mission(1).buttonNextMission);
            Tap("Missions/PanelMissions/PopupSkipMission/ButtonConfirm");
            // The new id in slot 1 is read from the server after the skip is confirmed.
            RunFrames(300, true, () => Kept().quests[1].id != skipped);
            Assert.NotEqual(skipped, Kept().quests[1].id);
            Assert.DoesNotContain(null, Kept().quests);
        }

        [Fact]
        public void FirstWinsAchievementIsClaimedOnce()
        {
            Begin();
            // Looked up again on each call, since the widget is only created after the
            // achievements tab opens.
            Func<AchievementWidgetController> first = () => UnityEngine.Object.FindObjectsOfType<AchievementWidgetController>().SingleOrDefault(w => w.name == "Achievement_001");
            Tap("Button Achievements");
            RunFrames(10, true, () => first() != null);
            int gems = Kept().gems;
            UICamera.Click(first().claimButton);
            // The claim button hiding marks the answer; the server's claimed flag, gem gain and
            // the client's gem count are then checked.
            RunFrames(300, true, () => !first().claimButton.activeSelf);
            Assert.True(Kept().achievements.Single(a => a.id == "ACH_FIRST_WIN").claimed);
            Assert.Equal(gems + Lanes.Content.Achievements["ACH_FIRST_WIN"].reward.gems, Kept().gems);
            Assert.Equal(Kept().gems, PlayerProfile.Instance.data.gems);

            // Its avatar is unlocked in the profile's selectors.
            string avatar = Lanes.Content.Achievements["ACH_FIRST_WIN"].reward.avatars.Single();
            // The reward is expected to hold exactly one avatar. Selecting it through the profile
            // panel is confirmed by the server's pub.avatar.
            Tap("Button Profile");
            Tap("avatarSelect_" + avatar);
            Tap("ButtonSelectAvatar");
            RunFrames(300, true, () => Kept().pub.avatar == avatar);
            Assert.Equal(avatar, Kept().pub.avatar);
        }

        [Fact]
        public void LevelGainedShowsTheLevelUpPopupInTheWarLobbyWhichTakesItsRewardOnce()
        {
            Begin();
            // xp is set to level "1"'s threshold minus QUEST_SMALL's xp, so claiming the mission
            // lands exactly on the threshold and the label should go from "1" to "2".
            Kept().pub.xp = Lanes.Content.Parser.xp["1"].xp - Lanes.Content.Bundles["QUEST_SMALL"].xp;
            int gems = Kept().gems;
            Tap("Button Missions");
            Assert.Equal("1", UnityEngine.Object.FindObjectOfType<XPcontroller>().xp_level.text);
            RunFrames(100, true, () => Mission(0) != null);
            UICamera.Click(Mission(0).buttonClaim);
            // The client's level-up flag is the sign the claim was applied.
            RunFrames(300, true, () => PlayerProfile.Instance.data.xp_level_up);

            Tap("Button War Lobby");
            // Opening the War Lobby shows the level-up popup, with the new level "2".
            GameObject popup = XPController.Instance.panelLevelUp;
            Assert.True(popup.activeSelf);
            Assert.Equal("2", popup.GetComponent<LevelUpXP>().value_new.text);
            // The server's flag clears while the popup is open, so the LEVEL_UP gems are taken by
            // showing it, before Continue is tapped.
            RunFrames(300, true, () => !Kept().xp_level_up);
            Assert.Equal(gems + Lanes.Content.Bundles["QUEST_SMALL"].gems + Lanes.Content.Bundles["LEVEL_UP"].gems, Kept().gems);
            Tap("LevelUp/PopupLevelUp/ButtonContinue");
            // After Continue, leaving for Missions and coming back does not show the popup again.
            Assert.False(popup.activeSelf);
            Tap("Button Missions");
            Tap("Button War Lobby");
            Assert.False(popup.activeSelf);
        }

        [Fact]
        public void RankingTabListsTheSeasonsPlayersAndARankReachedGivesItsRewardOnce()
        {
            Begin(true);
            Tap("ButtonRanking");
            TopRanking top = UnityEngine.Object.FindObjectOfType<TopRanking>();
            // Waits for exactly two filled rows: this player and the rival Begin logged in.
            RunFrames(300, true, () => top.GetComponentsInChildren<RankingSlot>().Count(r => !r.Cleared) == 2);
            // Names are sorted on both sides, so the row order does not matter.
            Assert.Equal(new[] { PlayerProfile.Instance.data.pub.username, "Rival" }.OrderBy(n => n), top.GetComponentsInChildren<RankingSlot>().Where(r => !r.Cleared).Select(r => r.profile.labelName.text).OrderBy(n => n));

            RankingReward reward = UnityEngine.Object.FindObjectOfType<RankingReward>();
            // Unlocked on the server and client copies alike, so the badge offers the claim and
            // the server accepts it.
            foreach (PlayerProfileData p in new[] { Kept(), PlayerProfile.Instance.data })
            {
                p.ranking_rewards[24].unlocked = true;
            }
            Tap("Badge24");
            // Tapping Badge24 opens the instant reward panel with the claim button enabled.
            RunFrames(100, true, () => reward.instant_reward_panel.activeSelf);
            Assert.True(reward.claim_button.isEnabled);
            int gems = Kept().gems;
            int boxes = Kept().gachas.Count;
            UICamera.Click(reward.claim_button.gameObject);
            // After the server marks the reward claimed: the button hides, the gems rise by
            // rankStars["24"]'s instant reward, one gacha box is added, and the client's box count
            // matches.
            RunFrames(300, true, () => Kept().ranking_rewards[24].claimed);
            Assert.False(reward.claim_button.gameObject.activeSelf);
            Assert.Equal(gems + Lanes.Content.RankStars["24"].instant_reward.gems, Kept().gems);
            Assert.Equal(boxes + 1, Kept().gachas.Count);
            Assert.Equal(Kept().gachas.Count, PlayerProfile.Instance.data.gachas.Count);
        }

        [Fact]
        public void RivalsRowInTheRankingOpensTheirProfileWhoseBattleLogListsOnlyTheirBattlesAndIsClosedByItsButton()
        {
            Begin(true);
            // A second rival, so two rival rows show.
            Login(server, "second-rival-device");
            ClientSession.instance.OnMessage += game.Add;
            ClientSession.instance.Send(Season.RANKING, 1L, 10L);
            RankingList ranking = new RankingList();
            ranking.ParseFromMessage(GameWaits(Season.RANKING));
            // rivals holds every ranked id except this player's.
            List<string> rivals = ranking.entries.Where(e => e.pub.id != id).Select(e => e.pub.id).ToList();

            Tap("ButtonRanking");
            Func<RankingSlot[]> rows = () => UnityEngine.Object.FindObjectsOfType<RankingSlot>().Where(r => !r.Cleared && !r.isPlayer).ToArray();
            // Waits for the two rival rows, not counting the player's own row.
            RunFrames(300, true, () => rows().Length == 2);
            // Each rival fought another player, who came after the ranking was shown.
            Login(server, "third-device");
            Login(server, "fourth-device");
            ClientSession.instance.Send(Season.RANKING, 1L, 10L);
            // Keeps waiting for a ranking answer that lists the rivals, this player and the two
            // new devices, i.e. rivals.Count + 3 entries.
            ranking.ParseFromMessage(GameWaits(Season.RANKING, m => { RankingList all = new RankingList(); all.ParseFromMessage(m); return all.entries.Count == rivals.Count + 3; }));
            // others holds the two new players, one to pair with each rival.
            List<string> others = ranking.entries.Select(e => e.pub.id).Except(rivals.Concat(new[] { id })).ToList();
            for (int i = 0; i < rivals.Count; i++)
            {
                // One battle per rival against a different other player: the rival's team has 2
                // stars, and the other team has 1 star and its invoker destroyed.
                BattleLog battle = new BattleLog();
                battle.teams.Add(new BattleLogTeam { stars = 2, players = { new BattleLogPlayer { uid = rivals[i], name = "Rival" } } });
                battle.teams.Add(new BattleLogTeam { stars = 1, invokerDestroyed = true, players = { new BattleLogPlayer { uid = others[i], name = "Player" } } });
                server.RecordBattle(battle);
            }
            GameObject panel = DynamicPanelsController.Instance.panelBattleLog;
            // Holds the previous row's battle slot name, so each rival is shown a different
            // battle.
            string first = null;
            foreach (RankingSlot row in rows())
            {
                // For each rival: open their profile and then the battle log, and wait for a slot.
                // Exactly one slot, a victory against "Player", and one victory counted show that
                // only their own battle is listed.
                UICamera.Click(row.button.gameObject);
                Tap("ButtonBattleLog");
                RunFrames(300, true, () => panel.GetComponentsInChildren<SlotBattleLog>().Any());
                SlotBattleLog slot = panel.GetComponentsInChildren<SlotBattleLog>().Single();
                Assert.NotEqual(first, slot.name);
                Assert.True(slot.base_victory.activeSelf);
                Assert.Equal("Player", slot.container_player_right.GetComponent<BattleLogContainerPlayer>().playerName.text);
                Assert.Equal("1", panel.GetComponent<PanelBattleLog>().victories.text);
                first = slot.name;
                UICamera.Click(slot.gameObject);
                // The detail panel is expected to show both names, the 2–1 stars and "Crushing
                // victory".
                SlotBattleLog detail = DynamicPanelsController.Instance.panelBattleLogDetail.GetComponent<SlotBattleLog>();
                Assert.True(detail.gameObject.activeSelf);
                Assert.Equal(new[] { "Rival", "Player", "2", "1", "Crushing victory" }, new[] { detail.container_player_left.GetComponent<BattleLogContainerPlayer>().playerName.text,
                    detail.container_player_right.GetComponent<BattleLogContainerPlayer>().playerName.text, detail.points_left.text, detail.points_right.text, detail.label_result.text });
                // Its add-friend asks the other side's player once; the next battle's detail asks another.
                Assert.True(detail.addFriend.GetComponent<UIButton>().isEnabled);
                UICamera.Click(detail.addFriend);
                // The add-friend request gets a true answer, and the button then disables.
                Assert.True(GameWaits("FriendsRequestAnswer").GetBoolean(0));
                Assert.False(detail.addFriend.GetComponent<UIButton>().isEnabled);
                // Back closes the detail, and the close button closes the battle log, before the
                // next row is opened.
                PressBack();
                Assert.False(detail.gameObject.activeSelf);
                Tap("DynamicPanels/MasterFolder/PanelBattleLog/ButtonClose");
                Assert.False(panel.activeSelf);
            }
            // log is checked after all rows for any line mentioning an exception.
            Assert.DoesNotContain(log, l => l.Contains("Exception"));
        }

        [Fact]
        public void NewsFeedsRowGivesItsRewardOnceWhenTappedAndIsThenNoLongerListed()
        {
            Begin();
            int gems = Kept().gems;
            PopulateFeed feed = UnityEngine.Object.FindObjectOfType<PopulateFeed>();
            // The welcome feed is the only one shown to a new player, with this title and body.
            Assert.Equal(new[] { "Welcome to the lanes!", "Here is a gift to start your journey." }, new[] { feed.title.text, feed.body.text });
            UICamera.Click(feed.transform.Find("Button").gameObject);
            // The feed widget disappearing marks the answer; FEED_WELCOME is then in read_feeds,
            // its gems are added, and the client agrees.
            RunFrames(300, true, () => UnityEngine.Object.FindObjectOfType<PopulateFeed>() == null);
            Assert.Contains("FEED_WELCOME", Kept().read_feeds);
            Assert.Equal(gems + Lanes.Content.Feeds["FEED_WELCOME"].reward.gems, Kept().gems);
            Assert.Equal(Kept().gems, PlayerProfile.Instance.data.gems);
            // Also checks that no coroutine failed to start during the tap.
            Assert.DoesNotContain(log, l => l.StartsWith("Coroutine couldn't be started"));
        }

        [Fact]
        public void SeasonsEndGivesItsRewardAtTheNextStartWithTheEndOfSeasonPopupsUpToTheNewSeasons()
        {
            Begin();
            // The season countdown label has text on the first menu.
            Assert.NotEqual(string.Empty, GameObject.Find("TimeToEndSeason").GetComponent<TimeToEndSeason>().label.text);
            // The server's copy is moved back a season at rank 12 with 4 battles, so the next
            // start should roll the season over.
            Kept().season--;
            Kept().numBattles = 4;
            Kept().pub.rank = 12;
            int gems = Kept().gems;

            // Clearing the private static s_data forces PlayerProfile to load again on restart
            // instead of keeping the old copy.
            typeof(PlayerProfile).GetField("s_data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Host.Program.Start();
            RunFrames(300, true, () => SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);
            // The restart applies the rollover: SEASON_REWARD_MID gems and rank 15, as in the rule
            // test.
            Assert.Equal(gems + Lanes.Content.Bundles["SEASON_REWARD_MID"].gems, PlayerProfile.Instance.data.gems);
            Assert.Equal(15, PlayerProfile.Instance.data.pub.rank);
            GameObject newSeason = GameObject.Find("EndSeason").GetComponent<EndSeasonController>().popup_new_season;
            // Allows up to 3000 frames for the end-of-season popups to reach the new-season one.
            RunFrames(3000, false, () => newSeason.activeSelf);
            Assert.True(newSeason.activeSelf);
            // The server's new_season flag clears after the popup has shown.
            RunFrames(300, true, () => !Kept().new_season);
            Assert.False(Kept().new_season);
        }
    }
}
