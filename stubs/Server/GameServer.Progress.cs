// Stand-in for the lobby's progress services: quests, achievements, campaign, level-up, rank rewards, seasons and their leaderboard, battle log and news feed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Lanes;
using ServiceMessages;

namespace LanesServer
{
    public partial class GameServer
    {
        readonly Dictionary<string, List<BattleLog>> battleLogs = new Dictionary<string, List<BattleLog>>();

        partial void HandleProgress(Connection c, Player player, Message m, ref bool handled)
        {
            PlayerProfileData profile = player.profile;
            DateTime now = DateTime.UtcNow;
            bool changed = true;
            switch (m.Type)
            {
                case Model.Profile.CHECK_REWARD:
                    Validate(profile, now);
                    break;
                case Model.Profile.CLAIM_LEVEL_UP_REWARD:
                    Model.Profile.ClaimLevelUpReward(profile, metacontent);
                    break;
                case Model.Quests.NOW:
                    Send(c, Message.Create(Model.Quests.NOW, StringDate.String(now)));
                    changed = false;
                    break;
                case Model.Quests.CLAIM:
                    Model.Quests.Claim(profile, metacontent, m.GetInt(0), StringDate.String(now));
                    break;
                case Model.Quests.GET_NEXT:
                    if (Model.Quests.CanGetNext(profile, metacontent, m.GetInt(0), now))
                    {
                        Model.Quests.GetNext(profile, metacontent, m.GetInt(0), StringDate.String(now));
                    }
                    break;
                case Model.Quests.PASS:
                    if (Model.Quests.CanPass(profile, metacontent, m.GetInt(0), now))
                    {
                        Model.Quests.Pass(profile, metacontent, m.GetInt(0), StringDate.String(now));
                    }
                    break;
                case Model.Quests.PAY_TO_GET_NEXT:
                    if (profile.quests[m.GetInt(0)].locked)
                    {
                        Model.Quests.PayToGetNext(metacontent, m.GetInt(0), profile, now);
                    }
                    break;
                case Model.Quests.MARK_SEEN_NEXT_READY:
                    profile.quests[m.GetInt(0)].seenNextReady = m.GetBoolean(1);
                    break;
                case Model.Achievements.CLAIM:
                    Model.Achievements.Claim(profile, metacontent, m.GetInt(0));
                    break;
                case Model.Achievements.MARK_SEEN:
                    profile.achievements[m.GetInt(0)].seen = m.GetBoolean(1);
                    break;
                case Model.Campaign.FIGHT:
                    Model.Campaign.Fight(m.GetString(0), profile, metacontent);
                    break;
                case Model.Campaign.CLAIM:
                    Model.Campaign.Claim(m.GetString(0), profile, metacontent);
                    break;
                case Model.Rank.CAN_CLAIM:
                    Send(c, Message.Create(Model.Rank.CAN_CLAIM, m.GetInt(0), Model.Rank.canClaimReward(profile, metacontent, m.GetInt(0))));
                    changed = false;
                    break;
                case Model.Rank.CLAIM:
                    Model.Rank.ClaimReward(profile, metacontent, m.GetInt(0));
                    break;
                case Model.Season.RESET_NEW_SEASON_FLAG:
                    profile.new_season = false;
                    break;
                case Model.Season.REMAINING_SECONDS:
                    Send(c, Message.Create(Model.Season.REMAINING_SECONDS, Model.Season.RemainingSeconds(now, metacontent)));
                    changed = false;
                    break;
                case Model.Season.RANK_POSITION:
                    Send(c, Message.Create(Model.Season.RANK_POSITION, (long)(Leaderboard().FindIndex(p => p.pub.id == m.GetString(0)) + 1)));
                    changed = false;
                    break;
                case Model.Season.RANKING:
                    Send(c, RankingPage(m.GetLong(0), m.GetLong(1)));
                    changed = false;
                    break;
                case Model.BattleLog.LIST:
                    BattleLogList list = new BattleLogList();
                    lock (battleLogs)
                    {
                        List<BattleLog> battles;
                        if (battleLogs.TryGetValue(m.GetString(0), out battles))
                        {
                            list.battles.AddRange(battles);
                        }
                    }
                    Message answer = Message.Create(Model.BattleLog.LIST_ANSWER);
                    list.Serialize(answer);
                    Send(c, answer);
                    changed = false;
                    break;
                case Model.ResultScreenReward.GET_REWARD:
                    int cost = metacontent.Globals.GetInt("RESULT_SCREEN_REWARD_COST_OPEN_REWARD");
                    if (profile.accumulatedScore.score >= cost)
                    {
                        profile.accumulatedScore.score -= cost;
                        profile.accumulatedScore.last_box++;
                        Bundle box = metacontent.bundles["RESULT_SCREEN_REWARD"];
                        Model.Profile.Reward(box, profile, metacontent);
                        Message reward = Message.Create(Model.ResultScreenReward.ANSWER);
                        box.Serialize(reward);
                        Send(c, reward);
                    }
                    break;
                case "FeedsRequest":
                    FeedList feeds = new FeedList();
                    feeds.feeds.AddRange(metacontent.feeds.Values
                        .Where(f => f.start_date <= now && now <= f.end_date && !(f.once && profile.read_feeds.Contains(f.id)))
                        .OrderBy(f => f.order));
                    Message feedsAnswer = Message.Create("FeedsRequest");
                    feeds.Serialize(feedsAnswer);
                    Send(c, feedsAnswer);
                    changed = false;
                    break;
                case "MarkAsRead":
                    Feed feed;
                    if (metacontent.feeds.TryGetValue(m.GetString(0), out feed) && feed.once && !profile.read_feeds.Contains(feed.id))
                    {
                        profile.read_feeds.Add(feed.id);
                        Model.Profile.Reward(feed.reward, profile, metacontent);
                    }
                    break;
                default:
                    return;
            }
            handled = true;
            if (profile.quests.Contains(null))
            {
                // A profile cannot hold an empty quest slot: the change that left one is dropped for the one last stored.
                Log(m.Type + " left a quest slot empty; the stored profile is kept");
                lock (sync)
                {
                    players.Remove(c.deviceId);
                }
                Find(c.deviceId);
            }
            else if (changed)
            {
                Store(c.deviceId, player);
            }
        }

        /// <summary>
        /// What the lobby checks at each start before the profile is sent: a new player's season and first missions;
        /// the quests, achievements, campaign and rank rewards the profile lacks; the season's end with its rewards.
        /// </summary>
        void Validate(PlayerProfileData profile, DateTime now)
        {
            if (ClientSession.instance == null && Content.Parser == null)
            {
                // The quests track a completed stage through the client's Content and TrackingClient; in the lobby's
                // own process Content names no quests, so nothing is tracked.
                Content.LoadContent(File.ReadAllText(Path.Combine(contentFolder, "metagamecontent.tsv")));
                Content.Parser.quests.Clear();
            }
            if (profile.quests.Count == 0)
            {
                profile.season = Model.Season.Current(metacontent, now);
                Model.Quests.FillFirstTime(profile, metacontent);
            }
            else
            {
                Model.Quests.Fill(profile, metacontent);
            }
            if (profile.achievements.Count == 0)
            {
                Model.Achievements.FillNew(profile, metacontent);
            }
            Model.Campaign.Validate(profile, metacontent);
            Model.Rank.Validate(profile, metacontent);
            Model.Season.CheckSeason(profile, metacontent);
            profile.last_sucessful_login = now;
        }

        /// <summary>Keeps a finished battle in the battle log of each of its players.</summary>
        public void RecordBattle(BattleLog battle)
        {
            lock (battleLogs)
            {
                foreach (BattleLogPlayer p in battle.teams.SelectMany(t => t.players))
                {
                    List<BattleLog> battles;
                    if (!battleLogs.TryGetValue(p.uid, out battles))
                    {
                        battleLogs[p.uid] = battles = new List<BattleLog>();
                    }
                    battles.Add(battle);
                }
            }
        }

        /// <summary>Every profile the lobby holds, best first: by rank, then stars, then ELO.</summary>
        List<PlayerProfileData> Leaderboard()
        {
            string folder = Path.Combine(dataFolder, "profiles");
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.profile"))
                {
                    Find(Path.GetFileNameWithoutExtension(file));
                }
            }
            lock (sync)
            {
                return players.Values.Select(p => p.profile)
                    .OrderBy(p => p.pub.rank).ThenByDescending(p => p.stars).ThenByDescending(p => p.pub.elo).ThenBy(p => p.pub.id)
                    .ToList();
            }
        }

        Message RankingPage(long from, long to)
        {
            List<PlayerProfileData> ranked = Leaderboard();
            RankingList list = new RankingList();
            for (long i = Math.Max(from, 1); i <= to && i <= ranked.Count; i++)
            {
                PlayerProfileData p = ranked[(int)i - 1];
                list.entries.Add(new RankingEntry { ranking = i, last_season_ranking = 0, pub = p.pub });
            }
            Message m = Message.Create(Model.Season.RANKING);
            list.Serialize(m);
            return m;
        }
    }
}
