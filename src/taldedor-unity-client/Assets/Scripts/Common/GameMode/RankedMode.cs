/*
 * Implements ranked-match rules over a lockstep Simulation. StaticCreateGameStartInfo turns lane
 * players into per-player configs and timed bonus spawns. Start then spawns each player's leader
 * and towers and sets the frame limit that Finished reads, so Start must run before Finished.
 * Finished and GetWinner decide the end and the result. The Update*Profile methods and UpdateELO
 * apply rewards, stars, win history and unit usage afterwards. CreateBot and CreateReplacementBot
 * build AI opponents, the former shaping its army and profile after the human in the match.
 */
using Messages;
using System;
using UnityEngine;
using ServiceMessages;
using Common;
using System.Collections.Generic;
using InGame.Utils;
using System.Linq;
using InGame;
using Lanes;

namespace Common {
public class RankedMode : GameMode {

    public RankedMode() {
    }

    public virtual EGameMode Mode {
        get {
            return EGameMode.Ranked;
        }
    }

    /// <summary>
    /// Skill used for a bot when no human is present and for every replacement bot.
    /// </summary>
    public const int DEFAULT_SKILL = 4;

    /// <summary>
    /// Frame count after which Finished reports the match over; set only by Start. For example, a
    /// global of 180 seconds with a fixed delta of 0.02 gives 9000 frames.
    /// </summary>
    private float maxFrames;

    public void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter) {
        maxFrames = simulation.globals.Get("MAX_GAME_DURATION_SECONDS") / Simulation.FIXED_DELTA;
        foreach (PlayerConfig conf in info.playersConfig) {
            GameObjectFactory factory = new GameObjectFactory(simulation, conf, ref objectIdCounter);
            GameObject leader = factory.Create(conf.leader, 0, float.NaN);
            leader.commonZone = true;
            // The leader's object id is set to the player's connection id, so the leader can be
            // found by player id.
            leader.SummonerComponent.playerId = leader.gameObjectId = conf.connection.id;
            leader.SummonerComponent.player_public_id = conf.profile.id;
            // The summoner keeps this player's factory so objects it creates later use the same
            // player config and shared id counter.
            leader.SummonerComponent.factory = factory;
            MinionSpawnerComponent minionSpawner = leader.MinionSpawnerComponent;
            // Not every leader has a minion spawner; without one, no factory or minion template is
            // attached.
            if (minionSpawner != null) {
                minionSpawner.factory = factory;
                minionSpawner.minion = conf.minion;
            }
            simulation.Add(leader);
            // Towers are placed only when the start info carries level data.
            if (info.levelData != null) {
                CreatePlayerTowers(simulation, info.levelData, conf, factory);
            }
        }
    }

    /// <summary>
    /// Creates one tower for each level tower entry whose team matches the player's team, compared
    /// as int, at that entry's lane and x position.
    /// </summary>
    public static void CreatePlayerTowers(Simulation simulation, LevelData levelData, PlayerConfig playerConfig, GameObjectFactory factory) {
        foreach (var tower in levelData.towers) {
            if (tower.team == (int)playerConfig.connection.team) {
                float posX = tower.posx;
                var towerGO = factory.Create(playerConfig.tower, tower.lane, posX);
                simulation.Add(towerGO);
            }
        }
    }

    public bool Finished(Simulation simulation) {
        return StaticFinished(simulation, maxFrames);
    }

    /// <summary>
    /// Ends the match as soon as any invoker has health at or below zero, when either team has no
    /// invoker, or once the frame passes maxFrames. Invokers on neither Red nor Blue count toward
    /// no team. For example, one live invoker per side at frame 9001 with a limit of 9000 returns
    /// true.
    /// </summary>
    public static bool StaticFinished(Simulation simulation, float maxFrames) {
        int redCount = 0;
        int blueCount = 0;
        foreach (var o in simulation.GetObjectsByType(GameObjectType.Invoker)) {
            if (o.health <= 0) {
                return true;
            }
            if (o.team == PlayerTeam.Red) {
                ++redCount;
            } else if (o.team == PlayerTeam.Blue) {
                ++blueCount;
            }
        }
        return redCount == 0 || blueCount == 0 || simulation.GetFrame() > maxFrames;
    }

    /// <summary>
    /// Red is checked before Blue. None is returned when neither side wins, for example on equal
    /// scores.
    /// </summary>
    public PlayerTeam GetWinner(Simulation simulation) {
        if (HasWin(simulation, PlayerTeam.Red)) {
            return PlayerTeam.Red;
        } else if (HasWin(simulation, PlayerTeam.Blue)) {
            return PlayerTeam.Blue;
        }
        return PlayerTeam.None;
    }

    /// <summary>
    /// Compares only the first invoker found for the team with the first invoker of any other team.
    /// A missing enemy means a win, even if the team has no invoker of its own. A missing own
    /// invoker then means a loss. Otherwise the higher score wins strictly, so equal scores give
    /// false for both sides. Health is not consulted here.
    /// </summary>
    public static bool HasWin(Simulation simulation, PlayerTeam team) {
        var myInvoker = simulation.GetObjectsByType(GameObjectType.Invoker).Where(o => o.team == team).FirstOrDefault();
        var enemyInvoker = simulation.GetObjectsByType(GameObjectType.Invoker).Where(o => o.team != team).FirstOrDefault();
        if (enemyInvoker == null) {
            return true;
        }
        if (myInvoker == null) {
            return false;
        }
        return myInvoker.ScoreComponent.GetScore() > enemyInvoker.ScoreComponent.GetScore();
    }
    

    /// <summary>
    /// Only the first non-bot player is mimicked. With no human, the bot gets DEFAULT_SKILL and the
    /// Bot constructor's own army. Otherwise, skill comes from the rankStars entry keyed by the
    /// human's rank as a string: victim_skill or regular_skill. The army is built by
    /// GetBotArmyForHuman, and rank, xp and hero levels are copied approximately by MimicProfile.
    /// </summary>
    public virtual LanePlayer CreateBot(MetaContentParser metaContent, int bot_id, int seed, PlayerTeam team, IEnumerable<LanePlayer> players, bool victim, BattleConfig battleConfig) {
        int skill = DEFAULT_SKILL;
        LanePlayer human = players.Where(p => !p.IsBot()).FirstOrDefault();
        if (human == null) {
            return new Bot(metaContent, bot_id, seed, team, skill);
        }
        skill = victim ? metaContent.rankStars[human.GetProfile().pub.rank.ToString()].victim_skill :
            metaContent.rankStars[human.GetProfile().pub.rank.ToString()].regular_skill;
        Bot bot = new Bot(metaContent, bot_id, seed, team, skill, this.GetBotArmyForHuman(human.GetProfile(), metaContent));
        MimicProfile(human.GetProfile(), bot.GetProfile());
        return bot;
    }

    /// <summary>
    /// Returns five ids: one invoker, three regular heroes and one titan, drawn from a pool that
    /// grows with the human's progress. The pool takes one unit from each of the first N unlock
    /// steps, where N is the number of human units above level 0, capped at the number of steps.
    /// For example, 3 upgraded units with tokenIndex 1 take tokens[1] from steps 0, 1 and 2.
    /// </summary>
    private List<string> GetBotArmyForHuman(PlayerProfileData human, MetaContentParser metacontent) {
        System.Random r = new System.Random();
        int upgradedUnits = human.units.Where(u => u.level > 0).Count();
        // One token index is chosen from the first step's token count and reused for every step,
        // so each used step needs more than tokenIndex tokens.
        int tokenIndex = Math.Abs(r.Next()) % metacontent.unlockOrder.First().tokens.Count;
        List<UnitData> unitsForArmy = new List<UnitData>();
        int count = Math.Min(upgradedUnits, metacontent.unlockOrder.Count);
        for (int i = 0; i < count; ++i) {
            unitsForArmy.Add(metacontent.unitsData[metacontent.unlockOrder[i].tokens[tokenIndex]]);
        }
        List<string> names = new List<string>();
        names.Add(unitsForArmy.Where(u => u.category == Category.Invoker && !String.IsNullOrEmpty(u.token_name)).Select(u => u.id).ElementAtChecked(r.Next()));
        // heroesRemaining is a deferred query, so each evaluation reflects names and any RemoveAll
        // done so far.
        while (names.Count < 4) {
            var heroesRemaining = unitsForArmy.Where(u => 
                EnumUtils.IsRegularHero(u.category) && !String.IsNullOrEmpty(u.token_name) && 
                !names.Contains(u.id)
            );
            var hero = heroesRemaining.ElementAtChecked(r.Next());
            // At the Count check the chosen epic is excluded and not yet in names. Example: names
            // holds the invoker and 3 non-epic heroes remain, so 3 + 1 = 4 and all epics leave the
            // pool; this hero is still added. This keeps the army to one epic when enough
            // non-epics exist.
            if (hero.rarity == Rarity.Epic) {
                if (heroesRemaining.Where(u => u.rarity != Rarity.Epic).Count() + names.Count >= 4) {
                    // This also removes epic invokers and titans from the pool that the titan is
                    // drawn from below.
                    unitsForArmy.RemoveAll(u => u.rarity == Rarity.Epic);
                }
            }
            // Same rule as for epics, applied to tanks.
            if (hero.category == Category.Tank) {
                if (heroesRemaining.Where(u => u.category != Category.Tank).Count() + names.Count >= 4) {
                    unitsForArmy.RemoveAll(u => u.category == Category.Tank);
                }
            }
            names.Add(hero.id);
        }
        names.Add(unitsForArmy.Where(u => EnumUtils.IsTitan(u.category) && !String.IsNullOrEmpty(u.token_name)).Select(u => u.id).ElementAtChecked(r.Next()));
        return names;
    }

    /// <summary>
    /// Rank is a RandomNormal draw parameterised by 1.2 and the human's rank, rounded by adding 0.5
    /// before truncation and clamped to 0–25. Xp is drawn the same way using 10% of the human's xp.
    /// Each hero in the bot's current army then takes the level of the human's hero at the same
    /// army position. Positions where either unit is not found are skipped.
    /// </summary>
    private void MimicProfile(PlayerProfileData origin, PlayerProfileData target) {
        target.pub.rank = (int)Utils.Clamp((int)(0.5 + Utils.RandomNormal(new System.Random(), 1.2f, origin.pub.rank)), 0f, 25f);
        target.pub.xp = (int)(0.5 + Utils.RandomNormal(new System.Random(), origin.pub.xp * 0.1f, origin.pub.xp));
        for (int i = 0; i < target.armies[target.currentArmy].heroes.Count; ++i) {
            string name = target.armies[target.currentArmy].heroes[i];
            var humanHero = origin.units.Where(u => u.name == origin.armies[origin.currentArmy].heroes.ElementAtOrDefault(i)).FirstOrDefault();
            var botHero = target.units.Where(u => u.name == name).FirstOrDefault();
            if (humanHero == null || botHero == null) {
                continue;
            }
            botHero.level = humanHero.level;
            botHero.auto_level = humanHero.level;
            botHero.power_level = humanHero.level;
        }
    }

    public LanePlayer CreateReplacementBot(MetaContentParser metaContent, LanePlayer player) {
        // The seed is the player id plus the first value of a Random seeded with 0, so the same
        // player id always yields the same bot seed.
        System.Random random = new System.Random(player.GetId() + new System.Random(0).Next());
        return new Bot(metaContent, random.Next(), DEFAULT_SKILL, player);
    }

    /// <summary>
    /// Grants the win bundle named in globals and one star. A second star is added when rank is 23
    /// or lower and no enemy invoker with health above zero remains, which a win on score at the
    /// time limit would not satisfy. A null simulation skips only the bonus-star check.
    /// </summary>
    public virtual void UpdateWinnerProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team) {
        var winReward			= metaContent.bundles[metaContent.Globals.GetString("BATTLE_WIN_REWARD")];
        Model.Profile.Reward(winReward, profile, metaContent);
        Model.Rank.AddStar(profile, metaContent);
        if (profile.pub.rank <= 23 && simulation != null && !simulation.GetObjects().Where(o => o.unitType == UnitType.Invoker &&
            o.health > 0 && o.team != team
        ).Any()) {
            Model.Rank.AddStar(profile, metaContent);
        }
        UpdateLastWins(profile, true);
        QuestTrigger.OnFinish(simulation, profile, metaContent, true);
        CountUnitUsage(profile);
    }

    /// <summary>
    /// Returns without counting when currentArmy is not a valid army index. Each army hero
    /// increments times_used on the first unit of that name found in the units and totem_units
    /// lists combined; unmatched names are ignored.
    /// </summary>
    public static void CountUnitUsage(PlayerProfileData profile) {
        if (profile.armies.Count <= profile.currentArmy) {
            return;
        }
        foreach (var hero in profile.armies[profile.currentArmy].heroes) {
            var unit = profile.units.Union(profile.totem_units).Where(o => o.name == hero).FirstOrDefault(); // hack: army could have available units as well as totem units
            if (unit != null) {
                unit.times_used++;
            }
        }
    }

    /// <summary>
    /// Counts consecutive wins at the end of last_wins. For example, [true, false, true, true]
    /// gives 2, and an empty list gives 0.
    /// </summary>
    public static int Streak(PlayerProfileData profile) {
        int res = 0;
        for (int i = profile.pub.last_wins.Count - 1; i >= 0; --i) {
            if (profile.pub.last_wins[i]) {
                ++res;
            } else {
                break;
            }
        }
        return res;
    }

    /// <summary>
    /// Appends the result and drops the oldest entries so at most the last 10 results remain.
    /// </summary>
    private void UpdateLastWins(PlayerProfileData profile, bool victory) {
        profile.pub.last_wins.Add(victory);
        while (profile.pub.last_wins.Count > 10) {
            profile.pub.last_wins.RemoveAt(0);
        }
    }

    /// <summary>
    /// Grants the lose bundle, removes a star and records a loss, which resets Streak to 0.
    /// </summary>
    public virtual void UpdateLoserProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team) {
        var loseReward			= metaContent.bundles[metaContent.Globals.GetString("BATTLE_LOSE_REWARD")];
        Model.Profile.Reward(loseReward, profile, metaContent);
        Model.Rank.LoseStar(profile, metaContent);
        QuestTrigger.OnFinish(simulation, profile, metaContent, false);
        UpdateLastWins(profile, false);
        CountUnitUsage(profile);
            
    }

    /// <summary>
    /// A draw grants its bundle and reports the quest finish as not won. It changes neither stars
    /// nor last_wins, so a win streak survives a draw.
    /// </summary>
    public virtual void UpdateDrawProfile(PlayerProfileData profile, MetaContentParser metaContent, Simulation simulation, PlayerTeam team) {
        var drawReward			= metaContent.bundles[metaContent.Globals.GetString("BATTLE_DRAW_REWARD")];
        Model.Profile.Reward(drawReward, profile, metaContent);
        QuestTrigger.OnFinish(simulation, profile, metaContent, false);
        CountUnitUsage(profile);
    }

    /// <summary>
    /// A null profile takes part as a 1200 rating, and the match is scored 1.0 versus 0.0. The new
    /// rating is stored only on profiles whose rank is 0.
    /// </summary>
    public void UpdateELO(PlayerProfileData winner, PlayerProfileData loser) {
        double winnerOldElo = (winner == null) ? 1200.0 : winner.pub.elo;
        double loserOldElo = (loser == null) ? 1200.0 : loser.pub.elo;
        double newWinnerELO, newLoserELO;
        Model.Rank.ComputeELO(winnerOldElo, loserOldElo, 1.0, 0.0, out newWinnerELO, out newLoserELO);
        if (winner != null && winner.pub.rank == 0) {
            winner.pub.elo = newWinnerELO;
        }
        if (loser != null && loser.pub.rank == 0) {
            loser.pub.elo = newLoserELO;
        }
    }

    public virtual GameStartInfo CreateGameStartInfo(System.Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metacontent = null) {
        return StaticCreateGameStartInfo(random, battleConfig, lanePlayers, content, metacontent);
    }

    /// <summary>
    /// Missing parsers are created on demand. A scene id of "&lt;und&gt;" falls back to the
    /// "castles" scene. Each player's army is shuffled through the result of Copy() rather than the
    /// army GetArmy returns. Globals are sent as two parallel lists that pair by index, because a
    /// dictionary's Keys and Values enumerate in the same order.
    /// </summary>
    public static GameStartInfo StaticCreateGameStartInfo(System.Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, MetaContentParser metacontent = null) {
        if (content == null) {
            content = ContentParser.Create();
        }
        if (metacontent == null) {
            metacontent = MetaContentParser.Create();
        }
        var info = new GameStartInfo();
        info.levelData = (LevelData)metacontent.scenes[battleConfig.sceneId == "<und>" ? "castles" : battleConfig.sceneId];
        foreach (var lanePlayer in lanePlayers) {
            var army =  lanePlayer.GetArmy().Copy();
            RandomizeArmy(random, army.heroes);
            var playerConfig = CreatePlayerConfig(lanePlayer, army, content, metacontent, battleConfig, info.levelData);
            info.playersConfig.Add(playerConfig);
        }
        info.globalParams = new List<string>(content.globals.Keys);
        info.globalValues = new List<float>(content.globals.Values);
        AddBonuses(content, info);
        return info;
    }

    /// <summary>
    /// Keeps the leader at index 0 and shuffles indices 1–3 by random sort keys. Later entries stay
    /// in place, and armies shorter than 4 are left unchanged. For example, [L, A, B, C, D] becomes
    /// [L, some order of A, B, C, D].
    /// </summary>
    public static void RandomizeArmy(System.Random random, List<string> heroes) {
        if (heroes.Count >= 4) {
            var randomHeroes = heroes.Skip(1).Take(3).OrderBy(u => random.Next()).ToArray();
            for (int i = 0; i < randomHeroes.Length; ++i) {
                heroes[i + 1] = randomHeroes[i];
            }
        }
    }

    /// <summary>
    /// The pool holds units typed as Bonus that match an enabled any* flag or are named in the
    /// level's bonusPool. Each spawn time gets an independently chosen bonus, so repeats are
    /// possible. An empty pool adds no tasks.
    /// </summary>
    public static void AddBonuses(ContentParser content, GameStartInfo info) {
        bool anyBonus = Parameter.ParseBool(info.levelData.bonusParameters, "anyBonus", false);
        bool anyPickup = Parameter.ParseBool(info.levelData.bonusParameters, "anyPickup", false);
        bool anyControl = Parameter.ParseBool(info.levelData.bonusParameters, "anyControl", false);
        bool anyBreak = Parameter.ParseBool(info.levelData.bonusParameters, "anyBreak", false);
        float deviation = Parameter.ParseFloat(info.levelData.bonusParameters, "deviation", 0.0f);
        bool uniform = Parameter.ParseBool(info.levelData.bonusParameters, "uniformFist", false);
        float chargeFactor = Parameter.ParseFloat(info.levelData.bonusParameters, "anticipationFactor", 1.0f);
        float hp = Parameter.ParseFloat(info.levelData.bonusParameters, "hpFactor", 1.0f);
        var bonuses = content.units.Select(kv => kv.Value).Where(u =>
            (u.type & GameObjectType.Bonus) != 0 &&
            (
                anyBonus ||
                (anyPickup && (u.type & GameObjectType.Pickup) != 0) ||
                (anyControl && (u.type & GameObjectType.ControlBonus) != 0) ||
                (anyBreak && (u.type & GameObjectType.BreakBonus) != 0) ||
                info.levelData.bonusPool.Contains(u.name)
            )
        );
        var random = new System.Random();
        int count = bonuses.Count();
        if (count > 0) {
            foreach (var spawnTime in info.levelData.bonusSpawnTimes) {
                    var spawnInfo = new SpawnBonusTask();
                    spawnInfo.description = bonuses.ElementAt(random.Next() % count).Copy();
                    // Charge is scaled before timeLeft is computed, so the spawn starts one scaled
                    // charge earlier. For example, spawn time 60, charge 4 and a factor of 1.5
                    // give a charge of 6 and timeLeft 54.
                    spawnInfo.description.stats.charge *= chargeFactor;
                    spawnInfo.description.stats.hp = (int)(spawnInfo.description.stats.hp * hp);
                    spawnInfo.originalTime = spawnTime;
                    spawnInfo.timeLeft = spawnTime - spawnInfo.description.stats.charge;
                    spawnInfo.normalDist = !uniform;
                    spawnInfo.deviation = deviation;
                    info.spawnBonusTasks.Add(spawnInfo);
            }
        }
    }

    public static Messages.PlayerConfig CreatePlayerConfig(LanePlayer player, Army army,
                                                           ContentParser content, MetaContentParser metaContent,
                                                           BattleConfig battleConfig, LevelData levelData) {
        return CreatePlayerConfig(player.GetProfile(), player.GetId(), player.GetTeam(), army, content,
                                  metaContent, battleConfig, levelData);
    }

    /// <summary>
    /// heroes[0] becomes the leader typed as Invoker. The others get UnitType values named "Unit1",
    /// "Unit2" and so on by position, and Enum.Parse throws if the army is longer than the enum has
    /// such names. The leader's name selects the totem that supplies the tower, the minion and the
    /// minion-pool settings.
    /// </summary>
    public static Messages.PlayerConfig CreatePlayerConfig(PlayerProfileData profile, int id, PlayerTeam team, Army army,
                                                           ContentParser content, MetaContentParser metaContent,
                                                           BattleConfig battleConfig, LevelData levelData) {
        Messages.PlayerConfig config = new Messages.PlayerConfig();
        config.connection = new PlayerConnectionData();
        config.profile = profile.pub.Copy();
        config.connection.id = id;
        config.connection.team = team;
        config.leader = content.units[army.heroes[0]].Copy();
        config.leader.unitType = UnitType.Invoker;
        content.ApplyLevelModifiers(profile.AllAvailableUnits(false, true).Where(u => u.name == army.heroes[0]).LastInOrder(u => u.level), config.leader);
        for (int i = 1; i < army.heroes.Count; ++i) {
            Messages.UnitDescription unit = content.units[army.heroes[i]].Copy();
            unit.unitType = (UnitType)Enum.Parse(typeof(UnitType), "Unit" + i);
            content.ApplyLevelModifiers(profile.AllAvailableUnits(false, true).Where(u => u.name == army.heroes[i]).LastInOrder(u => u.level), unit);
            config.units.Add(unit);
        }
        MetaContentParser.TotemData totem = metaContent.totems[config.leader.name];
        config.minionSpawnInit = new Messages.MinionSpawnInitialize();
        config.minionSpawnInit.startingAutoCooldown = totem.minionSpawnInit.startingAutoCooldown;
        config.minionSpawnInit.startingPoolAmount = totem.minionSpawnInit.startingPoolAmount;
        // Find returns null when no spawn entry matches the team, so every level needs a spawn
        // entry for each team.
        config.minionSpawnInit.startingLane = levelData.spawn.Find(s => s.team == (int)team ).lane;
        config.tower = content.units[totem.tower].Copy();
        config.tower.unitType = UnitType.None;
        content.ApplyLevelModifiers(profile.totem_units.FirstOrDefault(u => u.name == totem.tower), config.tower);
        config.minion = content.units[totem.minion].Copy();
        config.minion.unitType = UnitType.None;
        content.ApplyLevelModifiers(profile.totem_units.FirstOrDefault(u => u.name == totem.minion), config.minion);
        // Each content tier is copied and given that tier's pool size, step and cooldown from the
        // totem. Tiers beyond a totem array's length use 5. For example, with two poolSize entries
        // and three tiers, the third tier gets size 5.
        for (int i = 0; i < content.tiers.Count; ++i ) {
            var tier = content.tiers[i].Copy();
            int poolSize = (i >= totem.poolSize.Count()) ? 5 : totem.poolSize[i];
            int poolStep = (i >= totem.poolStep.Count()) ? 5 : totem.poolStep[i];
            float poolCooldown = (i >= totem.poolCooldown.Count()) ? 5 : totem.poolCooldown[i];
            tier.spawnMinionPoolCooldown = poolCooldown;
            tier.spawnMinionPoolSize = poolSize;
            tier.spawnMinionPoolStep = poolStep;
            config.tiers.Add(tier);
        }
        return config;
    }
}

}
