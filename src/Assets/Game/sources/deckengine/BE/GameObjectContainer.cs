/*
 * Keeps a simulation's game objects in a list sorted by id and ticks them each frame, along with
 * two timed queues: delayed ("fractioned") attacks and repeating traps. Update runs fractioned
 * attacks, then traps, then every object, then drops fractioned attacks whose attacker or enemy is
 * null or has no health left, and finally removes the objects queued by Remove. Remove only queues
 * an object, so the object list never changes while Update iterates it, and it also puts the
 * object in a pool that holds one entry per id. GameObjectFactory builds objects from a unit
 * description, taking ids from a shared counter and attaching components by object type.
 * AttackDeployContext and AttackContext carry attack data, and the nested state types save and
 * restore traps, fractioned attacks and attack contexts as message state that refers to objects by
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Common
{
    public class GameObjectContainer
    {
        /// <summary>
        /// Attacks waiting on a cooldown. RunFractionedAttacks empties and rebuilds this list on
        /// every tick, and CheckFractionedAttacks prunes it after the objects have updated.
        /// </summary>
        protected List<FractionedAttack> fractionedAttacks = new List<FractionedAttack>();
        protected List<Trap> traps = new List<Trap>();

        /// <summary>
        /// Re-sorted ascending by gameObjectId on every Add, so index access and iteration follow
        /// id order.
        /// </summary>
        private List<GameObject> objects = new List<GameObject>();
        /// <summary>
        /// Filled by Remove and emptied by FlushRemoveList at the end of Update, so objects removed
        /// mid-frame still finish the current update pass.
        /// </summary>
        private List<GameObject> toRemove = new List<GameObject>();//objects to remove after update is over
        /// <summary>
        /// Remove keeps at most one entry per gameObjectId here, replacing any older entry with the
        /// same id.
        /// </summary>
        private List<GameObject> pool = new List<GameObject>();

        public GameObjectContainer()
        {

        }



        #region private
        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
        /// An attack is dropped as soon as either side is null or has health at or below zero, and
        /// a null side is logged with id -1.
        /// </summary>
        private void CheckFractionedAttacks()
        {
            for (int i = fractionedAttacks.Count; i > 0; i--)
            {
                FractionedAttack f = fractionedAttacks[i - 1];
                GameObject attacker = f.attack.attacker;
                GameObject enemy = f.attack.enemy;

                if (attacker == null || attacker.health <= 0 || enemy == null || enemy.health <= 0)
                {
                    Logger.LogInfo(
                            string.Format("Removing fractioned attack: Minion {0} -> Minion {1} (Round number {2}) because someone died",
                             f.attack.attacker!=null ? f.attack.attacker.gameObjectId : -1,
                             f.attack.enemy!=null ? f.attack.enemy.gameObjectId : -1, 
                             f.attack.currentRound), Logger.Level.Medium);
                    fractionedAttacks.RemoveAt(i - 1);
                }
            }
        }

        private void RunFractionedAttacks(float delta)
        {
            try{
            // The list is cleared before the loop, so attacks still waiting are re-added below.
            // Any follow-up attacks that AttackUnit appends during this pass land in the fresh
            // list and are not counted down until the next call. Exceptions are logged and not
            // rethrown.
            List<FractionedAttack> copy = new List<FractionedAttack>();
            copy.AddRange(fractionedAttacks);
            fractionedAttacks.Clear();

            foreach (FractionedAttack f in copy)
            {
                f.coolDown -= delta;

                if (f.coolDown <= 0f)
                {
                    Logger.LogInfo(
                        string.Format("[#{3}] Running fractioned attack: Minion {0} -> Minion {1} (Round number {2})",
                        f.attack.attacker != null ? f.attack.attacker.gameObjectId : -1,
                        f.attack.enemy != null ? f.attack.enemy.gameObjectId : -1,
                        f.attack.currentRound,
                        f.attack.simulation.GetFrame()), Logger.Level.Medium);
                    
                    // The overshoot past zero, always zero or negative here. Example: a cooldown
                    // of 0.1 with a delta of 0.25 leaves -0.15.
                    float residual = f.coolDown;

                    // When AttackUnit returns true, the overshoot is added to the last entry in
                    // the list, so the next round fires earlier by that amount. In the example, a
                    // follow-up with cooldown 0.5 becomes 0.35, which keeps the overall timing
                    // independent of frame size.
                    if (GameUtils.AttackUnit(f.attack, false))
                        fractionedAttacks.Last().coolDown += residual;
                }
                else
                {
                    // Not due yet, so it is kept with its reduced cooldown.
                    fractionedAttacks.Add(f);
                }
            }
            
            }catch(Exception e){
                Logger.LogError(string.Format("On RunFractionedAttacks :\n{0}",e.ToString()));
            }
        }
        #endregion

        internal void AddFractionedAttack(AttackContext attack, float coolDown)
        {
            fractionedAttacks.Add(new FractionedAttack(attack, coolDown));
        }
        
        /// <summary>
        /// Matches only on the attacker, not on the enemy. Returns true when at least one entry was
        /// removed.
        /// </summary>
        internal bool RemoveFractionedAttacks(GameObject gameObject)
		{
			return fractionedAttacks.RemoveAll(a => a.attack.attacker == gameObject) > 0;
		}

        /// <summary>
        /// A delayed, repeating area attack. It fires every hit_cooldown seconds until hits_left
        /// reaches zero, and cooldown is the countdown to the next hit.
        /// </summary>
        public class Trap
        {
            public Simulation simulation;
            public GameObject attacker;
            public Messages.HitParams hitParams;
            public Messages.Influence influence;
            public List<string> statModifiers;
            public int hits_left;
            internal float hit_cooldown;
            internal float cooldown;
            public string powerId;
            public PowerType powerType;
            public PlayerTeam team;
            public float posx;
            public int lane;
            public int depth;
            public float attackerSpeed;

            public Trap()
            { }

            /// <summary>
            /// Rebuilds a trap from saved state. A negative attackerId gives a null attacker, and
            /// RunTraps never fires a trap without an attacker, although it keeps counting its
            /// cooldown down.
            /// </summary>
            public Trap(Messages.TrapState state, Simulation simulation)
            {
                this.simulation = simulation;
                this.attacker = state.attackerId >= 0 ? simulation.GetObjectById(state.attackerId) : null;
                this.attackerSpeed = state.attackerSpeed;
                this.hitParams = state.hitParams;
                this.influence = state.influence;
                this.statModifiers = state.statModifiers;
                this.hits_left = state.hits_left;
                this.hit_cooldown = state.hit_cooldown;
                this.cooldown = state.cooldown;
                this.powerId = state.powerId;
                this.powerType = state.powerType;
                this.team = state.team;
                this.posx = state.posx;
                this.lane = state.lane;
                this.depth = state.depth;
            }

            /// <summary>
            /// Inverse of the state constructor. The attacker is stored as its gameObjectId, or -1
            /// when it is null.
            /// </summary>
            public Messages.TrapState GetState()
            {
                Messages.TrapState state = new Messages.TrapState();
                state.attackerId = this.attacker != null ? this.attacker.gameObjectId : -1;
                state.hitParams = this.hitParams;
                state.influence = this.influence;
                state.statModifiers = this.statModifiers;
                state.hits_left = this.hits_left;
                state.hit_cooldown = this.hit_cooldown;
                state.cooldown = this.cooldown;
                state.powerId = this.powerId;
                state.powerType = this.powerType;
                state.team = this.team;
                state.posx = this.posx;
                state.lane = this.lane;
                state.attackerSpeed = this.attackerSpeed;
                state.depth = this.depth;
                return state;
            }

        }
        /// <summary>
        /// With launchNow and hits remaining, one hit fires at once. If that was the last hit the
        /// trap is never stored; for example, hits_left 1 fires and is done, while 3 fires and is
        /// stored with 2 left. Without launchNow the trap is stored whatever its hits_left is.
        /// </summary>
        public void SetTrap(Trap trap, bool launchNow = false)
        {
            if (launchNow && trap.hits_left>0)
            {
                IEnumerable<GameObject> affected = InfluenceHelper.Affected(trap.simulation, trap.attacker, trap.team, trap.posx, trap.lane, trap.attackerSpeed, trap.influence, null);
                GameUtils.DeployAttack(new AttackDeployContext(trap), affected, trap.depth);

                trap.hits_left--;

                if (trap.hits_left <= 0)
                    return;
            }

            // A stored trap always waits one full hit_cooldown before its next hit, whatever
            // cooldown it arrived with.
            trap.cooldown = trap.hit_cooldown;

            traps.Add(trap);
        }
        
        private void RunTraps(float delta)
        {
            // Iterates backwards so that removing a spent trap does not skip the next one.
            for (int i = traps.Count; i > 0; i--)
            {
                Trap trap = traps[i - 1];

                trap.cooldown -= delta;

                if (trap.cooldown <= 0f && trap.attacker != null)
                {
                    // The hit is counted before the attack is deployed; at zero or below, the trap
                    // is removed after this final hit.
                    trap.hits_left--;
                    // Keeps the overshoot so the repeat rate does not drift with frame size.
                    // Example: hit_cooldown 1.0, cooldown 0.2, delta 0.5 gives -0.3, and the next
                    // cooldown is 0.7.
                    float residualCooldown = trap.cooldown;
                    IEnumerable<GameObject> affected = InfluenceHelper.Affected(trap.simulation, trap.attacker, trap.team, trap.posx, trap.lane, trap.attackerSpeed, trap.influence, null);
                    GameUtils.DeployAttack(new AttackDeployContext(trap), affected, trap.depth);

                    if (trap.hits_left <= 0)
                    {
                        traps.RemoveAt(i - 1);
                    }
                    else
                    {
                        trap.cooldown = residualCooldown + trap.hit_cooldown;
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: pending attacks and traps fire before the objects update, dead
        /// targets are pruned after the objects have run, and queued removals happen last.
        /// </summary>
        protected void Update(float deltaTime)
        {
            RunFractionedAttacks(deltaTime);
            RunTraps(deltaTime);
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].Update(deltaTime);
            }

            CheckFractionedAttacks();
            FlushRemoveList();
        }

        /// <summary>
        /// OnAdded runs before the list is re-sorted, and each Add re-sorts the whole list by id.
        /// </summary>
        public void Add(GameObject o)
        {
            objects.Add(o);

            o.OnAdded();
            objects.Sort(new ObjectIdSort());
        }

        /// <summary>
        /// Zeroes health when the object has a LivingComponent, queues it for FlushRemoveList, and
        /// records it in the pool.
        /// </summary>
        public void Remove(GameObject o) // mark for removal (removal is done after update loop)
        {
            if (o.LivingComponent != null)
            {
                o.LivingComponent.health = 0f;
            }

            toRemove.Add(o);
            // Any pooled object with the same id is replaced, so the pool keeps only the most
            // recently removed object for each id.
            GameObject x = pool.Find(_x => _x.gameObjectId == o.gameObjectId);
            if (x != null)
            {
                Logger.Log(string.Format("Minion {0} removed from pool", x.gameObjectId, x.GetHashCode()), Logger.Level.Medium);
                pool.Remove(x);
            }
            pool.Add(o);
            Logger.Log(string.Format("Minion {0} added to pool", o.gameObjectId, o.GetHashCode()), Logger.Level.Medium);
        }

        /// <summary>
        /// Public, so removals can also be applied outside Update. Objects that are not in the list
        /// are ignored by List.Remove.
        /// </summary>
        public void FlushRemoveList()
        {
            foreach (GameObject o in toRemove)
            {
                Logger.Log(string.Format("Minion {0} removed from objects", o.gameObjectId, o.GetHashCode()), Logger.Level.Medium);
                objects.Remove(o);
            }

            toRemove.Clear();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers affect the container's
        /// pool.
        /// </summary>
        public List<GameObject> GetPool()
        {
            return pool;
        }
        /// <summary>
        /// Index into the id-sorted list; an index outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public GameObject GetObjectAt(int index)
        {
            return objects[index];
        }
        /// <summary>
        /// Linear search that returns null when no object has the id.
        /// </summary>
        public GameObject GetObjectById(int id)
        {
            return objects.Find(o => o.gameObjectId == id);
        }
        /// <summary>
        /// A deferred LINQ Join: results follow the objects' id order, ids with no matching object
        /// are skipped, and an id given twice yields its object twice.
        /// </summary>
        public IEnumerable<GameObject> GetObjectByIds(IEnumerable<int> ids)
        {
            return objects.Join(ids,
                 o => o.gameObjectId,
                 id => id,
                 (o, id) => o);
        }

        public int Count()
        {
            return objects.Count();
        }

        public IEnumerable<GameObject> GetObjectsOfTeam(PlayerTeam team)
        {
            return objects.Where(o => o.team == team);
        }

        public IEnumerable<GameObject> GetObjectsOfDifferentTeam(PlayerTeam team)
        {
            return objects.Where(o => o.team != team);
        }

        /// <summary>
        /// type is used as bit flags, so an object matches if it shares any flag with the given
        /// type. For example, asking for Unit together with Minion returns both kinds.
        /// </summary>
        public IEnumerable<GameObject> GetObjectsByType(GameObjectType type)
        {
            return objects.Where(o => ((o.type & type) != 0));
        }

        public IEnumerable<GameObject> GetObjectsByType(GameObjectType type, PlayerTeam team)
        {
            return objects.Where(o => o.team == team && (o.type & type) != 0);
        }

        public IEnumerable<GameObject> GetObjects()
        {
            return objects;
        }


        /// <summary>
        /// An attack that fires once its cooldown reaches zero or less, and that can be saved to
        /// and restored from message state.
        /// </summary>
        protected class FractionedAttack
        {
            internal AttackContext attack;
            internal float coolDown;

            internal FractionedAttack(AttackContext attack, float coolDown)
            {
                this.attack = attack;
                this.coolDown = coolDown;
            }
            /// <summary>
            /// The attacker and enemy are resolved through the world; one that cannot be found
            /// becomes null, and CheckFractionedAttacks then drops the attack.
            /// </summary>
            public FractionedAttack(Messages.FractionedAttackState state, Simulation world)
            {
                this.attack = new AttackContext(state.attackContext, world);
                this.coolDown = state.cooldown;
            }

            internal Messages.FractionedAttackState GetState()
            {
                Messages.FractionedAttackState state = new Messages.FractionedAttackState();
                state.cooldown = this.coolDown;
                state.attackContext = this.attack.GetState();
                return state;
            }
        }

    }

    /// <summary>
    /// Orders objects ascending by gameObjectId, and equal ids compare as 0.
    /// </summary>
    class ObjectIdSort : IComparer<GameObject>
    {
        public int Compare(GameObject x, GameObject y)
        {
            if (x.gameObjectId > y.gameObjectId)
                return 1;
            else if (x.gameObjectId < y.gameObjectId)
                return -1;

            return 0;
        }
    }


    /// <summary>
    /// Issues object ids. Next pre-increments, so the first id after construction is 51, and
    /// PeekNext returns the value Next would return without advancing. Neither method reads its
    /// parameters.
    /// </summary>
    public class GameObjectIdCounter
    {
        private int id = 50;

        public int Next(Simulation simulation, Messages.UnitDescription description, PlayerTeam team)
        {
            return ++id;
        }

        public int PeekNext(Simulation simulation, Messages.UnitDescription description, PlayerTeam team)
        {
            return id + 1;
        }

        /// <summary>
        /// Restores the last issued id; the next call to Next returns state + 1.
        /// </summary>
        public void SetState(int state)
        {
            id = state;
        }

        public int GetState()
        {
            return id;
        }
    }

    public class GameObjectFactory
    {
        private Simulation simulation;
        private Messages.PlayerConfig playerConfig;
        private GameObjectIdCounter counter;

        /// <summary>
        /// The counter instance is stored, so factories built with the same counter draw from one
        /// id sequence.
        /// </summary>
        public GameObjectFactory(Simulation simulation, Messages.PlayerConfig playerConfig, ref GameObjectIdCounter counter)
        {
            this.simulation = simulation;
            this.playerConfig = playerConfig;
            this.counter = counter;
        }

        /// <summary>
        /// With no playerConfig, these fall back to a null minion, PlayerTeam.None, id -1, an empty
        /// profile id, empty lists and a zero reload rate.
        /// </summary>
        private Messages.UnitDescription minion { get { return playerConfig != null ? playerConfig.minion : null; } }
        private PlayerTeam team { get { return playerConfig != null ? (PlayerTeam)playerConfig.connection.team : PlayerTeam.None; } }
        private int id { get { return playerConfig != null ? playerConfig.connection.id : -1; } }
        private string profileId { get { return playerConfig != null ? playerConfig.profile.id : string.Empty; } }
        private List<Messages.Tier> tiers { get { return playerConfig != null ? playerConfig.tiers : new List<Messages.Tier>(); } }
        private List<Messages.UnitDescription> units { get { return playerConfig != null ? playerConfig.units : new List<Messages.UnitDescription>(); } }
        private float manaReloadRate { get { return playerConfig != null ? playerConfig.leader.stats.mana_reload_rate : 0f; } }
        private Messages.MinionSpawnInitialize minionSpawnInit { get { return playerConfig != null ? playerConfig.minionSpawnInit : null; } }

        /// <summary>
        /// Takes a fresh id, builds the components and default position in InternalRecreate, then
        /// applies posx if one was given and sets the lane. After that it connects the view and
        /// dispatches OnViewStart. posx defaults to NaN and is applied only when Simulation.IsNoPos
        /// does not reject it.
        /// </summary>
        public GameObject Create(Messages.UnitDescription unitDescription, int lane, float posx = float.NaN)
        {
            GameObject result = null;
            if (result == null)
            {
                result = new GameObject(simulation);
                result.gameObjectId = counter.Next(simulation, unitDescription, team);
                Logger.Log(string.Format("[#{4}] Created minion {0} at (L{2},{3})", result.gameObjectId, result.GetHashCode(), result.lane, result.posx, this.simulation.GetFrame()), Logger.Level.Medium);
            }
            else
            {
                result.Clear();
                Logger.Log(string.Format("[#{4}] Recycled minion {0} at (L{2},{3})", result.gameObjectId, result.GetHashCode(), result.lane, result.posx, this.simulation.GetFrame()), Logger.Level.Medium);
            }
            InternalRecreate(result, unitDescription);
            if (!Simulation.IsNoPos(posx))
                result.posx = posx;
            result.lane = lane;

            // ConnectView receives the object after its components, team and position have been
            // set.
            ConnectView(result, unitDescription);//call right after InternalRecreate

            result.DispatchEvent("OnViewStart", result);

            return result;
        }

        /// <summary>
        /// Attaches components by object type, sets the team, default position and stats, adds the
        /// leader's modifiers to Units, and calls Start last. A type not listed in the switch gets
        /// only the StatsComponent and any passive or automatic component.
        /// </summary>
        private void InternalRecreate(GameObject gameObject, Messages.UnitDescription description)
        {

            gameObject.owner = profileId;

            gameObject.StatsComponent = new StatsComponent(gameObject);

            switch (description.type)
            {
                case GameObjectType.Unit:
                case GameObjectType.Minion:
                    gameObject.LivingComponent = new LivingComponent(gameObject, simulation, description.stats.hp, description.unitType);
                    gameObject.MoveComponent = new MoveComponent(gameObject, simulation);
                    gameObject.AttackComponent = new AttackComponent(gameObject, simulation);
                    gameObject.PowerupComponent = new PowerupComponent(gameObject, simulation, description, id);
                    gameObject.ProjectileComponent = new ProjectileComponent(gameObject, simulation);
                    gameObject.ShieldComponent = new ShieldComponent(gameObject);
                    break;
                case GameObjectType.Invoker:
                    gameObject.LivingComponent = new LivingComponent(gameObject, simulation, description.stats.hp, description.unitType);
                    gameObject.TierComponent = new TierComponent(this.simulation, this.tiers, gameObject);
                    gameObject.ManaComponent = new ManaComponent(this.simulation, gameObject, description);
                    gameObject.SummonerComponent = new SummonerComponent(this.team, this.simulation, gameObject);
                    gameObject.MinionSpawnerComponent = new MinionSpawnerComponent(this.simulation, minion, tiers, id, team, minionSpawnInit);
                    gameObject.AttackComponent = new AttackComponent(gameObject, simulation);
                    gameObject.PowerupComponent = new PowerupComponent(gameObject, simulation, description, id);
                    gameObject.ProjectileComponent = new ProjectileComponent(gameObject, simulation);
                    gameObject.ShieldComponent = new ShieldComponent(gameObject);
                    gameObject.ScoreComponent = new ScoreComponent();
                    break;
                case GameObjectType.Tower:
                    gameObject.LivingComponent = new LivingComponent(gameObject, simulation, description.stats.hp, description.unitType);
                    gameObject.AttackComponent = new AttackComponent(gameObject, simulation);
                    gameObject.ProjectileComponent = new ProjectileComponent(gameObject, simulation);
                    gameObject.ShieldComponent = new ShieldComponent(gameObject);
                    break;
                case GameObjectType.Pickup:
                case GameObjectType.ControlBonus:
                case GameObjectType.BreakBonus:
                    gameObject.PowerupComponent = new PowerupComponent(gameObject, simulation, description, id);

                    // Bonus objects get a ProjectileComponent only when their active action is a
                    // projectile.
                    if (description.active.action == ActionType.Projectile)
                        gameObject.ProjectileComponent = new ProjectileComponent(gameObject, simulation);

                    switch (description.type)
                    {
                        case GameObjectType.Pickup:
                            gameObject.BonusComponent = new Pickup(gameObject, simulation, description.stats.range, PlayerTeam.None);
                            break;
                        case GameObjectType.ControlBonus:
                            gameObject.BonusComponent = new ControlBonus(gameObject, simulation, description.stats.range, description.stats.hp);
                            break;
                        case GameObjectType.BreakBonus:
                            gameObject.BonusComponent = new BreakBonus(gameObject, simulation, description.stats.hp);
                            break;
                    }
                    break;
            }

            if (description.passive != null)
                gameObject.PassiveComponent = new PassiveComponent(gameObject, description.passive);

            if (description.automatic != null)
                gameObject.AutomaticComponent = new AutomaticComponent(gameObject, simulation, description.automatic);

            gameObject.type = description.type;
            gameObject.team = team;

            // Places the object on its team's end of the lane, with invokers moved inward by
            // invokerOffset. Example: with laneLength 20 and invokerOffset 2, a Red invoker sits
            // at -8 and a Blue invoker at 8, other Red objects at -10 and Blue ones at 10, and
            // PlayerTeam.None at 0.
            if (gameObject.type == GameObjectType.Invoker)//the team is already know at this point
                gameObject.posx = gameObject.team == PlayerTeam.Red ? -simulation.globals.laneLength / 2f + simulation.globals.invokerOffset : gameObject.team == PlayerTeam.Blue ? simulation.globals.laneLength / 2f - simulation.globals.invokerOffset : 0f;
            else
                gameObject.posx = gameObject.team == PlayerTeam.Red ? -simulation.globals.laneLength / 2f : gameObject.team == PlayerTeam.Blue ? simulation.globals.laneLength / 2f : 0f;

            gameObject.StatsComponent.SetStats(description.stats.Copy());

            // Only Unit gets the leader's tier spawn modifier and summoner modifiers, not Minion.
            // The tier modifiers are tagged with the leader's name plus "_tier" and the current
            // tier number.
            if (description.type == GameObjectType.Unit)
            {
                GameObject leader = this.simulation.GetObjectsByType(GameObjectType.Invoker, playerConfig.connection.team).FirstOrDefault();
                if (leader != null && leader.TierComponent != null)
                {
                    string spawnModifier = leader.TierComponent.GetSpawnModifier();
                    if (!string.IsNullOrEmpty(spawnModifier))
                    {
                        gameObject.AddModifiers(StatsComponent.ParseModifiers(Parameter.Split(spawnModifier), true), leader.Stats.name + "_tier" + leader.TierComponent.GetCurrentTier(), false);
                    }
                }

                if (leader != null && leader.SummonerComponent != null)
                {
                    if (leader.SummonerComponent.Modifiers.Count > 0)
                    {
                        gameObject.AddModifiers(leader.SummonerComponent.Modifiers, string.Empty, false);
                    }
                }
            }

            // Runs after all components, the team, the position and the stats are in place.
            gameObject.Start();
        }


        /// <summary>
        /// A view is attached only on a non-authority simulation, while the application is playing,
        /// and when a GameManager instance exists.
        /// </summary>
        private void ConnectView(GameObject gameObject, Messages.UnitDescription unitDescription)
        {
            if (simulation.IsAuthority)
                return;

            if (!Application.isPlaying)
                return;

            GameManager game = GameManager.Instance;
            if (game)
            {
                game.ConnectView(gameObject, unitDescription);
            }
        }

        /// <summary>
        /// The factory's state is just the id counter's last issued id.
        /// </summary>
        public void SetState(int state)
        {
            counter.SetState(state);
        }

        public int GetState()
        {
            return counter.GetState();
        }
    }

    /// <summary>
    /// Everything needed to deploy an attack, built from a powerup, a projectile config or a trap.
    /// </summary>
    public class AttackDeployContext
    {
        public Simulation simulation;
        public GameObject attacker;
        public string id;
        public Messages.Influence influence;
        public List<string> modifiers;
        public Messages.HitParams hitParams;
        public PowerType powerType;
        public int lane;

        /// <summary>
        /// The lane comes from the attacker, so attacker must not be null here.
        /// </summary>
        public AttackDeployContext(Simulation simulation, GameObject attacker, Messages.UnitPower powerup, Messages.HitParams hitParams)
        {
            this.simulation = simulation;
            this.attacker = attacker;
            this.hitParams = hitParams;
            this.id = powerup.id;
            this.influence = powerup.influence;
            this.powerType = powerup.type;
            this.modifiers = powerup.parameters;
            this.modifiers = powerup.parameters;
            this.lane = attacker.lane;
        }

        public AttackDeployContext(Simulation simulation, GameObject attacker, ProjectileConfig config, float posx)
        {
            this.simulation = simulation;
            this.attacker = attacker;
            this.id = config.powerId;
            this.influence = config.influence;
            this.modifiers = config.statModifiers;
            // The shove fields below are written to the result of Copy() rather than directly to
            // config.hitParams.
            this.hitParams = config.hitParams.Copy();

            if (config.shoveToTarget)
            {
                // Turns a target position into a shove distance. With an attacker it uses the
                // attacker's position scaled by GameUtils.SpeedFactor; without one it uses posx
                // and the sign of the projectile speed. Example: shoveTarget 5, posx 2, speed -3
                // gives (5 - 2) * -1 = -3.
                this.hitParams.shove_amount = attacker == null ? ((config.shoveTarget - posx) * Math.Sign(config.parameters.speed)) : ((config.shoveTarget - attacker.posx) * GameUtils.SpeedFactor(attacker));
                this.hitParams.shove_to_distance = true;
                Logger.Log(string.Format("[#{0}] Projectile has shoveToTarget={1} : impact at {2}, so shove_distance is {3}", simulation.GetFrame(), config.shoveTarget, config.ImpactPosition, hitParams.shove_amount), Logger.Level.Paranoid);
            }

            this.powerType = config.powerType;
            // The lane comes from the projectile's target lane, not from the attacker's lane.
            this.lane = config.targetLane;
        }

        public AttackDeployContext(GameObjectContainer.Trap trap)
        {
            this.simulation = trap.simulation;
            this.attacker = trap.attacker;
            this.id = trap.powerId;
            this.influence = trap.influence;
            this.modifiers = trap.statModifiers;
            this.hitParams = trap.hitParams;
            this.powerType = trap.powerType;
            this.lane = trap.lane;
        }
    }

    /// <summary>
    /// One attacker-to-enemy hit, carrying the hit parameters, the attacker's element and a round
    /// number, and it can be saved to and restored from message state.
    /// </summary>
    public class AttackContext
    {
        public GameObject attacker;
        public GameObject enemy;
        public Simulation simulation;
        public Messages.HitParams hitParams;
        public int currentRound;
        public Element element;

        private AttackContext(GameObject attacker,GameObject enemy, Simulation simulation, Messages.HitParams hitParams, int currentRound=0)
        {
            this.attacker = attacker;
            this.enemy = enemy;
            this.simulation = simulation;
            this.hitParams = hitParams;
            // With no attacker, the element is Element.None.
            this.element = attacker != null ? attacker.Stats.element : Element.None;
            this.currentRound = currentRound;
        }

        public AttackContext(GameObject attacker, GameObject enemy, Simulation simulation, Messages.HitParams hitParams)
            : this(attacker, enemy, simulation, hitParams, 0)
        {
        }


        /// <summary>
        /// hitParams is duplicated with Copy(), while the attacker, enemy and simulation references
        /// are shared with the other context.
        /// </summary>
        public AttackContext(AttackContext other)
        {
            this.attacker = other.attacker;
            this.enemy = other.enemy;
            this.simulation = other.simulation;
            this.hitParams = other.hitParams.Copy();
            this.element = other.element;
            this.currentRound = other.currentRound;
        }
        /// <summary>
        /// Ids are resolved through the world; a negative id or an id that cannot be found gives
        /// null. The element is recomputed from the attacker rather than read from the saved state.
        /// </summary>
        public AttackContext(Messages.AttackContextState state, Simulation world)
        {
            this.attacker = state.attackerId >= 0 ? world.GetObjectById(state.attackerId) : null;
            this.enemy = state.enemyId >= 0 ? world.GetObjectById(state.enemyId) : null;
            this.simulation = world;
            this.hitParams = state.hitParams;
            this.element = attacker != null ? attacker.Stats.element : Element.None;
            this.currentRound = state.currentRound;
        }

        /// <summary>
        /// A null attacker or enemy is stored as -1, which the state constructor turns back into
        /// null.
        /// </summary>
        internal Messages.AttackContextState GetState()
        {
            Messages.AttackContextState state = new Messages.AttackContextState();
            state.attackerId = this.attacker != null ? this.attacker.gameObjectId : -1;
            state.enemyId = this.enemy != null ? this.enemy.gameObjectId : -1;
            state.hitParams = this.hitParams;
            state.element = this.element;
            state.currentRound = this.currentRound;
            return state;
        }
    }
}
