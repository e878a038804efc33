/*
 * Remembers the campaign battle index when the game starts, then on a win marks that battle
 * claimable and unlocks the next one in the profile's list. Every outcome counts unit usage. Bots
 * come from the campaign PVE entry for that battle, which gives their skill, heroes, per-enemy
 * unit levels and name. CreateGameStartInfo must run on the same instance before any Update
 * method, because those methods index the profile's battles with the stored value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using static Model.Campaign;
using ServiceMessages;

namespace Common
{
    internal class CampaignMode : RankedMode
    {
        /// <summary>
        /// Index into profile.campaignBattles, set in CreateGameStartInfo; it stays 0 if that call
        /// never happens.
        /// </summary>
        private int campaignBattle;
        public override EGameMode Mode { get { return EGameMode.Campaign; } }

        public override Messages.GameStartInfo CreateGameStartInfo(
            Random random,
            BattleConfig battleConfig,
            List<LanePlayer> lanePlayers,
            ContentParser content = null,
            MetaContentParser metacontent = null)
        {
            campaignBattle = battleConfig.campaignBattle;
            return StaticCreateGameStartInfo(random, battleConfig, lanePlayers, content, metacontent);
        }

        public override void UpdateWinnerProfile(
            PlayerProfileData profile,
            MetaContentParser metaContent,
            Simulation simulation,
            PlayerTeam team)
        {
            var conquest = profile.campaignBattles[campaignBattle];
            // Only a battle still in Fight moves to Claim, so winning a battle already in Claim
            // leaves it unchanged.
            if (conquest.status == Status.Fight)
            {
                conquest.status = Status.Claim;
            }

            // Bounds check: winning the last battle, for example index 4 of 5 (4 + 1 < 5 is
            // false), unlocks nothing.
            if (campaignBattle + 1 < profile.campaignBattles.Count)
            {
                var next = profile.campaignBattles[campaignBattle + 1];
                // Only a Locked next battle opens; a next battle already in Fight or Claim keeps
                // its status.
                if (next.status == Status.Locked)
                {
                    next.status = Status.Fight;
                }
            }
            CountUnitUsage(profile);
        }

        public override void UpdateLoserProfile(
            PlayerProfileData profile,
            MetaContentParser metaContent,
            Simulation simulation,
            PlayerTeam team)
        {
			CountUnitUsage (profile);
        }

        public override void UpdateDrawProfile(
            PlayerProfileData profile,
            MetaContentParser metaContent,
            Simulation simulation,
            PlayerTeam team)
        {
			CountUnitUsage (profile);
        }

        public override LanePlayer CreateBot(
            MetaContentParser metaContent,
            int bot_id,
            int seed,
            PlayerTeam team,
            IEnumerable<LanePlayer> players,
            bool victim,
            BattleConfig battleConfig)
        {
            // campaignPVE is keyed by the battle index as text, so battle 3 looks up "3".
            var battle = metaContent.campaignPVE[battleConfig.campaignBattle.ToString()];
            var bot = new Bot(metaContent, bot_id, seed, team, battle.skill);
            // The bot's own heroes and units are cleared first, so only the campaign team defined
            // below remains.
            bot.GetArmy().heroes.Clear();
            bot.GetProfile().units.Clear();
            for (var index = 0; index < battle.team.Count; index++)
            {
                var enemy = battle.team[index];
                bot.GetArmy().heroes.Add(enemy.hero);
                // Runs once per enemy with that enemy's level, after its hero has been added to
                // the army.
                Bot.FillProfileUnitsWithArmy(metaContent, bot.GetProfile(), enemy.level);
            }

            bot.GetProfile().pub.flag = "NO_FLAG";
            bot.GetProfile().pub.username = battle.botname;
            return bot;
        }
    }
}
