/*
 * Runs the battle simulation with no UI. StartBattle sets up a ranked two-bot battle on "castles",
 * the way the game mode does. Commands are built from the current frame and applied through
 * InjectInput, and time moves only through Step. The tests check movement, targeting and death,
 * the mana cost of a powerup, scoring for tower and leader damage, and a late server spawn
 * replayed by rewinding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Lanes;
using Messages;
using ServiceMessages;
using Xunit;

namespace Game.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// Player ids for the two bots; commands carry them to pick the side.
        /// </summary>
        const int RedId = 1;
        const int BlueId = 2;

        // A ranked battle between two bots on "castles", set up the way the game mode does it.
        static Simulation StartBattle(bool authority = true)
        {
            // Fixed seeds (11 and 22 for the bots, 3 for the start info) make the setup repeat on
            // every run.
            MetaContentParser metaContent = MetaContentParser.Create();
            ContentParser content = ContentParser.Create();
            GameMode mode = GameModeFactory.Create(EGameMode.Ranked);
            List<LanePlayer> players = new List<LanePlayer>
            {
                new Bot(metaContent, RedId, 11, PlayerTeam.Red, RankedMode.DEFAULT_SKILL),
                new Bot(metaContent, BlueId, 22, PlayerTeam.Blue, RankedMode.DEFAULT_SKILL),
            };
            BattleConfig battleConfig = new BattleConfig { sceneId = "castles" };
            GameStartInfo info = mode.CreateGameStartInfo(new Random(3), battleConfig, players, content, metaContent);
            Simulation simulation = new Simulation(info, mode, 5);
            // The late-spawn test starts both simulations with authority off.
            simulation.IsAuthority = authority;
            simulation.Start();
            return simulation;
        }

        static PlayerCommand Command(Simulation simulation, int playerId, GameButton button, UnitType unit, int lane = 0)
        {
            // The command is stamped with the simulation's current frame. key carries the unit
            // type as an int, and the lane defaults to 0.
            return new PlayerCommand { playerId = playerId, buttonId = button, key = (int)unit, laneId = lane, frame = simulation.GetFrame() };
        }

        static Common.GameObject Deploy(Simulation simulation, int playerId, PlayerTeam team, UnitType unit)
        {
            // The unit is looked up right after InjectInput. Single throws unless exactly one unit
            // of that type is on the team, so the spawn must be applied at once.
            simulation.InjectInput(Command(simulation, playerId, GameButton.SpawnUnit, unit));
            return simulation.GetObjectsByType(GameObjectType.Unit, team).Single(o => o.unitType == unit);
        }

        [Fact]
        public void DeployedUnitWalksFightsTheNearestEnemyInRangeAndDiesAtZeroHealth()
        {
            Simulation simulation = StartBattle();
            List<Common.GameObject> destroyed = new List<Common.GameObject>();
            // Collects every unit-destroyed event, to find out which unit died first.
            simulation.OnEvent += (sender, e) => { if (e.type == SimulationEvent.UNIT_DESTROYED) destroyed.Add(e.target); };

            Common.GameObject red = Deploy(simulation, RedId, PlayerTeam.Red, UnitType.Unit1);
            Common.GameObject blue = Deploy(simulation, BlueId, PlayerTeam.Blue, UnitType.Unit1);
            int walks = 0;
            // Counts the red unit's walk view events. Over 25 steps only one is expected: walking
            // starts once.
            red.OnEvent += (sender, e) => { if (((ViewEventArgs)e).type == ViewEventArgs.VIEW_WALK) walks++; };
            float start = red.posx;
            for (int i = 0; i < 25; i++)
                simulation.Step();
            Assert.True(red.posx > start, "a red unit walks towards the blue side");
            Assert.Equal(1, walks);
            // Blue starts from the far end, so being below half the lane length after 25 steps
            // means it walked toward red.
            Assert.True(blue.posx < simulation.globals.laneLength / 2, "a blue unit walks towards the red side");

            // Steps until red has a target, capped at frame 3000 so the loop cannot run forever.
            while (!red.AttackComponent.HasEnemy && simulation.GetFrame() < 3000)
                simulation.Step();
            Common.GameObject enemy = red.AttackComponent.Enemy;
            Assert.NotNull(enemy);
            Assert.Equal(PlayerTeam.Blue, enemy.team);
            // The target must be within red's range plus the target's radius, and no live blue
            // object in the same lane or a common zone may be closer.
            Assert.True(Math.Abs(enemy.posx - red.posx) <= red.Stats.range + enemy.Stats.radius);
            Assert.DoesNotContain(simulation.GetObjectsOfTeam(PlayerTeam.Blue), o => o.health > 0
                && (o.lane == red.lane || o.commonZone) && Math.Abs(o.posx - red.posx) < Math.Abs(enemy.posx - red.posx));

            // Steps until either unit dies, capped at frame 6000. The dead one has 0 health and is
            // removed; the other stays.
            while (!destroyed.Contains(red) && !destroyed.Contains(blue) && simulation.GetFrame() < 6000)
                simulation.Step();
            Common.GameObject dead = destroyed.First(o => o == red || o == blue);
            Assert.Equal(0, dead.health);
            Assert.DoesNotContain(dead, simulation.GetObjects());
            Assert.Contains(dead == red ? blue : red, simulation.GetObjects());
        }

        [Fact]
        public void PowerCostIsTakenFromManaAndRefusedWithoutIt()
        {
            Simulation simulation = StartBattle();
            Common.GameObject unit = Deploy(simulation, RedId, PlayerTeam.Red, UnitType.Unit1);
            // Mana belongs to the red invoker, not to the unit.
            ManaComponent mana = simulation.GetObjectsByType(GameObjectType.Invoker, PlayerTeam.Red).Single().ManaComponent;
            float cost = unit.PowerupComponent.GetCost();
            Assert.True(mana.Mana < cost);

            float before = mana.Mana;
            // At the start mana is below the cost, so the powerup is refused: mana is unchanged
            // and the unit stays Idle.
            simulation.InjectInput(Command(simulation, RedId, GameButton.Powerup, UnitType.Unit1));
            Assert.Equal(before, mana.Mana);
            Assert.Equal(PowerupComponent.State.Idle, unit.PowerupComponent.CurrentState);

            while (mana.Mana < cost)
                simulation.Step();
            before = mana.Mana;
            // Once enough mana has built up, the cost is taken (within 3 decimals) and the unit
            // moves to Charging.
            simulation.InjectInput(Command(simulation, RedId, GameButton.Powerup, UnitType.Unit1));
            Assert.Equal(before - cost, mana.Mana, 3);
            Assert.Equal(PowerupComponent.State.Charging, unit.PowerupComponent.CurrentState);
        }

        [Fact]
        public void TowersFallScoresForTheOtherSideAndTheLeadersFallEndsTheBattle()
        {
            Simulation simulation = StartBattle();
            Common.GameObject red = Deploy(simulation, RedId, PlayerTeam.Red, UnitType.Unit1);
            Common.GameObject redLeader = simulation.GetObjectsByType(GameObjectType.Invoker, PlayerTeam.Red).Single();
            Common.GameObject blueLeader = simulation.GetObjectsByType(GameObjectType.Invoker, PlayerTeam.Blue).Single();
            Common.GameObject tower = simulation.GetObjectsByType(GameObjectType.Tower, PlayerTeam.Blue).First();
            int score = redLeader.ScoreComponent.GetScore();
            float health = blueLeader.health;

            // Ten times the tower's health in one direct hit makes sure it falls. The Step after
            // it lets the simulation remove the tower.
            GameUtils.AttackUnit(new AttackContext(red, tower, simulation, new HitParams { damage = tower.health * 10 }));
            simulation.Step();

            Assert.DoesNotContain(tower, simulation.GetObjects());
            // Red's leader gains SCORE_ON_TOWER_DESTROY, and the blue leader loses health, but the
            // battle goes on.
            Assert.Equal(score + (int)simulation.globals.Get("SCORE_ON_TOWER_DESTROY"), redLeader.ScoreComponent.GetScore());
            Assert.True(blueLeader.health < health, "a tower's fall hurts its leader");
            Assert.False(simulation.Finished());

            // Killing the blue leader ends the battle with red as winner, and leaves no blue
            // objects.
            GameUtils.AttackUnit(new AttackContext(red, blueLeader, simulation, new HitParams { damage = blueLeader.health * 10 }));
            simulation.Step();

            Assert.True(simulation.Finished());
            Assert.Equal(PlayerTeam.Red, simulation.GetWinner());
            Assert.Empty(simulation.GetObjectsOfTeam(PlayerTeam.Blue));
        }
        [Fact]
        public void ALeaderHitFromFullHealthScoresEachFractionItLosesAndNoMore()
        {
            Simulation simulation = StartBattle();
            Common.GameObject red = Deploy(simulation, RedId, PlayerTeam.Red, UnitType.Unit1);
            Common.GameObject blue = Deploy(simulation, BlueId, PlayerTeam.Blue, UnitType.Unit1);
            Common.GameObject redLeader = simulation.GetObjectsByType(GameObjectType.Invoker, PlayerTeam.Red).Single();
            Common.GameObject blueLeader = simulation.GetObjectsByType(GameObjectType.Invoker, PlayerTeam.Blue).Single();
            // Points given for each fraction of a leader's health lost.
            int fraction = (int)simulation.globals.Get("SCORE_ON_INVOKER_FRACTION_DESTROY");
            int redScore = redLeader.ScoreComponent.GetScore();
            int blueScore = blueLeader.ScoreComponent.GetScore();

            // A hit of 1% of full health lowers health but adds no score.
            GameUtils.AttackUnit(new AttackContext(red, blueLeader, simulation, new HitParams { damage = blueLeader.Stats.hp * 0.01f }));
            Assert.True(blueLeader.health < blueLeader.Stats.hp);
            Assert.Equal(redScore, redLeader.ScoreComponent.GetScore());

            GameUtils.AttackUnit(new AttackContext(blue, redLeader, simulation, new HitParams { damage = redLeader.Stats.hp * 0.2f }));
            // left is the number of whole tenths of health remaining. For example, left 8 expects
            // a gain of (9 − 8) × fraction; the range 1–8 leaves room for float rounding.
            int left = (int)(redLeader.health / (redLeader.Stats.hp / 10));
            Assert.InRange(left, 1, 8);
            Assert.Equal(blueScore + (9 - left) * fraction, blueLeader.ScoreComponent.GetScore());
        }

        [Fact]
        public void AUnitTheServerSpawnsLateStandsWhereItWouldHaveStoodOnTime()
        {
            Simulation onTime = StartBattle(false);
            Simulation late = StartBattle(false);
            // Five steps on each, so both are at the same frame when the spawn command is made.
            for (int i = 0; i < 5; i++)
            {
                onTime.Step();
                late.Step();
            }
            PlayerCommand spawn = Command(onTime, RedId, GameButton.SpawnUnit, UnitType.Unit1);
            // The command, marked as from the server, is spawned on onTime right away at frame 5.
            spawn.fromServer = true;
            onTime.RewindAndSpawnUnit(spawn);
            Func<Simulation, float> posx = s => s.GetObjectsByType(GameObjectType.Unit, PlayerTeam.Red).Single(o => o.unitType == UnitType.Unit1).posx;
            float start = posx(onTime);
            for (int i = 0; i < 10; i++)
            {
                onTime.Step();
                late.Step();
            }
            // late gets the same frame-5 command ten steps later. The rewind must place its unit
            // where onTime's unit now stands (within 3 decimals), and onTime's unit has moved from
            // its start.
            late.RewindAndSpawnUnit(spawn);

            Assert.NotEqual(start, posx(onTime));
            Assert.Equal(posx(onTime), posx(late), 3);
        }
    }
}
