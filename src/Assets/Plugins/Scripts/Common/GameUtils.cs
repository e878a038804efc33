/*
 * Resolves hits between objects in a two-team lane simulation and provides lane position, bounds,
 * collision and team-summary helpers. AttackUnit splits a hit into rounds, runs the attacker's and
 * target's component hooks, and then calls DoDamage, DoHeal, DoShieldHeal and DoLeech in that
 * order. It then applies evade, stun and shove. A kill goes through OnUnitDied, which notifies
 * every invoker, calls KillUnit and, when an invoker dies, kills the rest of its team recursively.
 * Position helpers treat the lane as centred on 0 with half-length laneLength/2 taken from
 * Globals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Messages;

namespace Common
{
    public class GameUtils
    {

        /// <summary>
        /// Returns the sign of the current speed (-1, 0 or 1). When the current speed is 0, it uses
        /// the sign of the Original stats speed instead, so the result is only 0 if both are 0.
        /// </summary>
        public static int SpeedFactor(GameObject minion)
        {
            var speed = Math.Sign(minion.Stats.speed);
            return speed == 0 ? Math.Sign(minion.StatsComponent.Original.speed) : speed;
        }

        /// <summary>
        /// Mirrors the simulation direction for display: Red keeps the sign and every other team
        /// gets it negated. With useRetreat, a retreating MoveComponent flips it once more.
        /// Example: speed 3 on a non-Red team gives -1, or 1 while retreating.
        /// </summary>
        public static int ViewSpeedFactor(GameObject minion, PlayerTeam playerTeam, bool useRetreat = false)
        {
            var sign = playerTeam == PlayerTeam.Red ? SpeedFactor(minion) : -SpeedFactor(minion);
            if (useRetreat && minion.MoveComponent != null && minion.MoveComponent.Retreating)
                sign *= -1;
            return sign;
        }

        /// <summary>
        /// Applies the same mirroring as ViewSpeedFactor to the raw speed, but with no zero
        /// fallback, so a speed of 0 returns 0.
        /// </summary>
        public static float ViewSpeed(GameObject minion, PlayerTeam playerTeam, bool useRetreat = false)
        {
            var speed = playerTeam == PlayerTeam.Red ? minion.Stats.speed : -minion.Stats.speed;
            if (useRetreat && minion.MoveComponent != null && minion.MoveComponent.Retreating)
                speed *= -1f;
            return speed;
        }

        /// <summary>
        /// Clamps the result to [0,1], so positions beyond either lane end read as exactly 0 or 1.
        /// </summary>
        public static float GetNormalizedPosition(Globals globals, float posx)
        {
            var pos = GetNormalizedPositionUnclamped(globals, posx);
            if (pos < 0)
                pos = 0;
            if (pos > 1)
                pos = 1;
            return pos;
        }

        /// <summary>
        /// Maps x from [-laneLength/2, laneLength/2] onto [0,1]. Example with laneLength 200: -100
        /// gives 0, 0 gives 0.5 and 50 gives 0.75.
        /// </summary>
        public static float GetNormalizedPositionUnclamped(Globals globals, float posx)
        {
            return (posx + globals.laneLength / 2) / globals.laneLength;
        }

        /// <summary>
        /// Resolves one round of a possibly fractioned hit. Returns true only when another round
        /// was queued on the simulation. Evade, stun and shove run only when firstRound is true,
        /// while amounts apply on every round.
        /// </summary>
        public static bool AttackUnit(AttackContext _context, bool firstRound = true)
        {
            // Later rounds are queued from _context, not from this working copy whose amounts are
            // divided below.
            var context = new AttackContext(_context);

            // A fraction below 1, including 0, counts as a single round. Example: fraction 4 and
            // damage 100 give 25 damage this round, and heal, shield and magic damage are divided
            // the same way.
            var fractions = Math.Max(1f, (float) context.hitParams.fraction);
            context.hitParams.damage /= fractions;
            context.hitParams.magic_damage /= fractions;
            context.hitParams.heal /= fractions;
            context.hitParams.shield /= fractions;
            context.currentRound++;

            var enemyStats = context.enemy.Stats;
            var attackerStats = context.attacker == null ? null : context.attacker.Stats;
            // Element bonus: Water beats Fire, Fire beats Nature and Nature beats Water. Only
            // physical damage is scaled, and only when it is positive. Globals.Get returns 0 for
            // an absent key, so the multiplier then is 0.
            if (context.hitParams.damage > 0)
            {
                var attackerElement = context.element;
                var enemyElement = enemyStats.element;
                if ((attackerElement == Element.Water && enemyElement == Element.Fire) ||
                    (attackerElement == Element.Fire && enemyElement == Element.Nature) ||
                    (attackerElement == Element.Nature && enemyElement == Element.Water))
                    context.hitParams.damage *= context.simulation.globals.Get("TRICIRCLE_BONUS");
            }

            // Captures health before hooks and damage; this pre-hit value is what the enemy
            // invokers' mana and score hooks receive.
            float health = context.enemy.health;
            // Hooks run before any amount is applied: the attacker's passive and automatic
            // components first, then the target's living, shield, automatic and powerup
            // components.
            if (context.attacker != null)
            {
                if (context.attacker.PassiveComponent != null)
                    context.attacker.PassiveComponent.OnAttacking(context);
                if (context.attacker.AutomaticComponent != null)
                    context.attacker.AutomaticComponent.OnAttack(context); // self effects
            }
            if (context.enemy != null)
            {
                if (context.enemy.LivingComponent != null)
                    context.enemy.LivingComponent.OnAttacked(context);
                if (context.enemy.ShieldComponent != null)
                    context.enemy.ShieldComponent.OnAttacked(context);
                if (context.enemy.AutomaticComponent != null)
                    context.enemy.AutomaticComponent.OnAttack(context); // Main effects
                if (context.enemy.PowerupComponent != null)
                    context.enemy.PowerupComponent.OnAttacked(context);
            }

            float damageDone, magicDamageDone;
            var living = context.enemy.LivingComponent;
            // Damage comes first so that leech can use the damage actually dealt; heal and shield
            // gain are applied after it.
            DoDamage(context, enemyStats, out damageDone, out magicDamageDone);
            DoHeal(context, enemyStats);
            DoShieldHeal(context);

            float hpLeeched, spLeeched;
            DoLeech(context, attackerStats, damageDone, magicDamageDone, out hpLeeched, out spLeeched);

            if (living != null)
            {
                if (firstRound && context.hitParams.evade > 0)
                    living.Evade(context.hitParams.evade, context.attacker);

                // A shove needs a nonzero amount and a positive shove_speed. The same flag is
                // passed to Stun so the stun knows the target will be moved.
                bool move = context.hitParams.shove_amount != 0 && context.hitParams.shove_speed > 0;
                if (firstRound && context.hitParams.stun_time > 0)
                    living.Stun(context.hitParams.stun_time, context.attacker, move);
                if (firstRound)
                {
                    if (move)
                    {
                        float stunTime;
                        var sign = context.hitParams.shove_speed;
                        // Distance mode example: the attacker is at 10 with speed factor 1 and
                        // shove_amount is 5, so the target point is 15. An enemy at 12 gives dist
                        // 3 and, with shove_speed 2, a stunTime of 1.5. An enemy at 20 gives -2.5,
                        // which becomes 2.5 with the sign set to -2.
                        if (context.hitParams.shove_to_distance)
                        {
                            // Distance mode: shove_speed is used to determine shove sign and move time
                            var fromPos = context.attacker == null
                                ? context.enemy.posx
                                : context.attacker.posx;
                            var targetPos = fromPos + context.hitParams.shove_amount*(context.attacker == null ? -GameUtils.SpeedFactor(context.enemy) : GameUtils.SpeedFactor(context.attacker));
                            var dist = targetPos - context.enemy.posx;
                            stunTime = dist / sign;
                            if (stunTime < 0)
                            {
                                stunTime = -stunTime;
                                sign = -sign;
                            }
                        }
                        else
                        {
                            // Plain mode: the sign is only the direction, either the attacker's
                            // speed sign or the opposite of the enemy's own when there is no
                            // attacker, and shove_amount is used directly as the duration.
                            sign = context.attacker == null ? -GameUtils.SpeedFactor(context.enemy) : GameUtils.SpeedFactor(context.attacker);
                            stunTime = context.hitParams.shove_amount;
                        }
                        var move2 = context.enemy.MoveComponent;
                        if (move2 != null)
                            move2.Shove(sign, stunTime, context.attacker);
                        // With a stun_time of 0, any positive shove duration becomes a stun of
                        // that length.
                        if (stunTime > context.hitParams.stun_time) // extend stun only if shove ends after stun
                            living.Stun(stunTime, context.attacker, true);
                    }
                }

                // Delegate to other interested units on target hit (unit level)
                foreach (var unit in context.simulation.GetObjects().Where(o => o.type == GameObjectType.Invoker && o.team != context.enemy.team))
                {
                    // Only invokers on a team other than the target's are told, and only when the
                    // target has a LivingComponent.
                    if (unit.ManaComponent != null)
                        unit.ManaComponent.OnDamagedEnemyUnit(context, health);
                    if (unit.ScoreComponent != null)
                        unit.ScoreComponent.OnDamagedEnemyUnit(context, health);
                }
            }

            // Another round is queued only while rounds remain and the target is alive. Example:
            // fraction 3 with an incoming currentRound of 0 gives 1 < 3, so one round is queued; a
            // later call reaching 3 stops.
            if(context.currentRound < fractions && context.enemy.health > 0)
            {
                var fractionContext = new AttackContext(_context);
                fractionContext.currentRound = context.currentRound; // Resets currentRound!! Have to restore it
                // The delay before the next round is hitParams.fractionCooldown.
                context.simulation.AddFractionedAttack(fractionContext, context.hitParams.fractionCooldown);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the shield amount with no upper cap; nothing happens if the target has no
        /// ShieldComponent.
        /// </summary>
        public static void DoShieldHeal(AttackContext context)
        {
            if (context.hitParams.shield > 0)
            {
                var shielded = context.enemy.ShieldComponent;
                if (shielded != null)
                    shielded.shield += context.hitParams.shield;
            }
        }

        /// <summary>
        /// Caps healing at enemyStats.hp, the stats read before the hooks ran. Example: health 90,
        /// heal 30 and hp 100 give 100.
        /// </summary>
        private static void DoHeal(AttackContext context, UnitStats enemyStats)
        {
            var living = context.enemy.LivingComponent;
            if (living != null && context.hitParams.heal > 0)
            {
                living.health += context.hitParams.heal;
                if (living.health > enemyStats.hp)
                    living.health = enemyStats.hp;
            }
        }

        /// <summary>
        /// Leech is proportional to the damage dealt after resistances and after the cut at
        /// remaining health. Example: 30 damage dealt and health_leech 0.2 give 6 health to the
        /// attacker, capped at its hp. Shield leech has no cap. The out values are set even when
        /// there is no attacker.
        /// </summary>
        private static void DoLeech(AttackContext context, UnitStats attackerStats, float damageDone, float magicDamageDone, out float hpLeeched, out float spLeeched)
        {
            var baseStats = damageDone + magicDamageDone;
            hpLeeched = context.hitParams.health_leech*baseStats;
            spLeeched = context.hitParams.shield_leech*baseStats;
            if (context.attacker != null)
            {
                var living = context.attacker.LivingComponent;
                if (hpLeeched > 0 && attackerStats != null)
                {
                    living.health += hpLeeched;
                    if (living.health > attackerStats.hp)
                        living.health = attackerStats.hp;
                }
                if (spLeeched > 0)
                {
                    var shielded = context.attacker.ShieldComponent;
                    if (shielded != null)
                        shielded.shield += spLeeched;
                }
            }
        }

        /// <summary>
        /// Targets with a LivingComponent take damage through the generic overload. A
        /// BonusComponent reports its own damage, and if both are present its out values replace
        /// the living ones.
        /// </summary>
        private static void DoDamage(AttackContext context, UnitStats enemyStats, out float damageDone, out float magicDamageDone)
        {
            damageDone = 0;
            magicDamageDone = 0;

            if (context.enemy.LivingComponent != null)
            {
                GameUtils.DoDamage(context, enemyStats.resistance, enemyStats.magic_resistance, ref context.enemy.LivingComponent.health,
                    out damageDone, out magicDamageDone, OnUnitDied);
            }

            if (context.enemy.BonusComponent != null)
            {
                context.enemy.BonusComponent.OnAttacked(context, out damageDone, out magicDamageDone);
            }
        }


        /// <summary>
        /// Applies physical damage, then magic damage only if the target survived the physical hit,
        /// so onDeath fires at most once. Only health actually removed is counted: hp 10, damage 30
        /// and resistance 0.5 give a hit of 15, hp -5 and damageDone 10. Health already at 0 or
        /// below takes nothing.
        /// </summary>
        internal static void DoDamage(AttackContext context, float resistance, float magicResistance, ref float hp, out float damageDone, out float magicDamageDone, OnDeath onDeath)
        {
            if (hp > 0) // Has health?
            {
                var hit = context.hitParams.damage*(1 - resistance);
                hp -= hit;

                if (hp <= 0)
                {
                    damageDone = hit + hp;
                    magicDamageDone = 0;
                    onDeath(context);
                }
                else
                {
                    damageDone = hit;
                    var magicHit = context.hitParams.magic_damage*(1 - magicResistance);
                    hp -= magicHit;
                    if (hp <= 0)
                    {
                        magicDamageDone = magicHit + hp;
                        onDeath(context);
                    }
                    else
                    {
                        magicDamageDone = magicHit;
                    }
                }
            }
            else
            {
                damageDone = 0;
                magicDamageDone = 0;
            }
        }


        /// <summary>
        /// For each affected target, modifiers are added first; only targets for which AddModifiers
        /// returns true are attacked and get an OnViewAttack event. A single OnViewDeploy follows.
        /// With a null attacker, targets are still hit but no view events are sent.
        /// </summary>
        public static void DeployAttack(AttackDeployContext deploy, IEnumerable<GameObject> affected, int? powerupDepth = null)
        {
            var extraParams = new Dictionary<string, float> { { "elasticTarget", (deploy.influence.flags & InfluenceFlags.ElasticTarget) == 0 ? 0 : 1 } };
            if (powerupDepth != null)
                extraParams.Add("depth", powerupDepth.Value);

            foreach (var target in affected)
            {
                if (target.AddModifiers(StatsComponent.ParseModifiers(deploy.modifiers, false), deploy.id, false))
                {
                    var context = new AttackContext(deploy.attacker, target, deploy.simulation, deploy.hitParams);
                    AttackUnit(context);
                    if (deploy.attacker != null)
                    {

                        var attack = new ViewEventArgs
                        {
                            type = "OnViewAttack",
                            powerType = deploy.powerType,
                            position = deploy.attacker.posx,
                            target = target,
                            lane = target.lane,
                            powerId = deploy.id
                        };
                        // The depth is passed to the view only when a powerupDepth was given.
                        if (powerupDepth != null)
                            attack.parameters = new Dictionary<string, float> { { "depth", powerupDepth.Value } };
                        deploy.attacker.DispatchEvent(attack);
                    }

                }
            }

            if (deploy.attacker != null)
            {
                var deployEvent = new ViewEventArgs
                {
                    type = "OnViewDeploy",
                    powerType = deploy.powerType,
                    position = deploy.attacker.posx,
                    target = deploy.attacker,
                    lane = deploy.lane,
                    powerId = deploy.id,
                    parameters =
                        new Dictionary<string, float>
                        {{"elasticTarget", (deploy.influence.flags & InfluenceFlags.ElasticTarget) == 0 ? 0 : 1 }}
                };
                if (powerupDepth != null)
                    deployEvent.parameters.Add("depth", powerupDepth.Value);

                deploy.attacker.DispatchEvent(deployEvent);
            }
        }


        /// <summary>
        /// Lets callers of the generic DoDamage choose what happens on a kill; the living-unit path
        /// passes OnUnitDied.
        /// </summary>
        internal delegate void OnDeath(AttackContext context);

        /// <summary>
        /// Sets health to 0 and interrupts the object. When Interrupt reports mustDieAfterPowerup
        /// and a PowerupComponent exists, only the flag and the destroyed view event are set, and
        /// KillUnit is not called. Otherwise, same-team invokers take collateral damage and get a
        /// spawner notice, enemy invokers get mana, score and spawner notices, and then KillUnit
        /// runs.
        /// </summary>
        public static void OnUnitDied(AttackContext context)
        {
            Logger.Log("[#" + context.simulation.GetFrame() + "] KILL " + (context.attacker == null ? -1 : context.attacker.gameObjectId) + " -> " + context.enemy.gameObjectId, Logger.Level.Medium);
            if (context.enemy.LivingComponent != null)
                context.enemy.LivingComponent.health = 0;
            bool mustDieAfterPowerup;
            context.enemy.Interrupt(out mustDieAfterPowerup); // Interrupt powerups in action (except if it is the power itself who kills this object)
            if (mustDieAfterPowerup && context.enemy.PowerupComponent != null)
            {
                context.enemy.PowerupComponent.mustDieAfterPowerup = true;
                context.enemy.DispatchEvent("OnViewDestroyed", context.enemy);
            }
            else
            {
                foreach (var invoker in context.simulation.GetObjectsByType(GameObjectType.Invoker).Where(i => i != null))
                {
                    if (invoker.team == context.enemy.team)
                    {
                        CollateralInvokerDamage(context, invoker);
                        if (invoker.MinionSpawnerComponent != null)
                            invoker.MinionSpawnerComponent.OnDestroyOwnUnit(context);
                    }
                    else
                    {
                        if (invoker.ManaComponent != null)
                            invoker.ManaComponent.OnDestroyEnemyUnit(context);
                        if (invoker.ScoreComponent != null)
                            invoker.ScoreComponent.OnDestroyEnemyUnit(context);
                        if (invoker.MinionSpawnerComponent != null)
                            invoker.MinionSpawnerComponent.OnDestroyEnemyUnit(context);
                    }
                }

                context.simulation.KillUnit(context.attacker, context.enemy);

                if (context.enemy.type == GameObjectType.Invoker)
                {
                    // One context is shared for the whole team wipe, with enemy reassigned per
                    // object. Its null attacker is logged as -1 and passed to KillUnit.
                    var atk = new AttackContext(null, null, context.simulation, new HitParams());
                    // Kill all remaining objects of the team
                    foreach (var unit in context.simulation.GetObjectsOfTeam(context.enemy.team).Where(o => (object) o != context.enemy))
                    {
                        atk.enemy = unit;
                        OnUnitDied(atk);
                    }
                }
            }
        }

        /// <summary>
        /// A tower death costs the invoker hp*pct/100/NumTowersAtStart. Example: hp 1000, pct 30
        /// and 3 towers give 100. A unit death costs hp*pct/100, and other types cost nothing. The
        /// loss is applied as a new AttackUnit carrying only damage and shield_piercing, so it can
        /// kill the invoker in turn.
        /// </summary>
        private static void CollateralInvokerDamage(AttackContext context, GameObject invoker)
        {
            float collatDamage = 0;
            switch (context.enemy.type)
            {
                case GameObjectType.Tower:
                    collatDamage = invoker.Stats.hp*(context.simulation.globals.Get("INVOKER_HEALTH_DROP_BY_TOWERS_PERCENTAGE")/100)/context.simulation.NumTowersAtStart;
                    break;

                case GameObjectType.Unit:
                    collatDamage = invoker.Stats.hp*(context.simulation.globals.Get("INVOKER_HEALTH_DROP_BY_UNIT_PERCENTAGE")/100);
                    break;
            }
            if (collatDamage > 0)
            {
                Logger.LogInfo("Collateral damage to invoker", Logger.Level.Medium);
                var hp = new HitParams();
                hp.damage = collatDamage;
                hp.shield_piercing = context.hitParams.shield_piercing;

                AttackUnit(new AttackContext(context.attacker, invoker, context.simulation, hp));
            }
        }

        /// <summary>
        /// The usable half-lane is laneLength/2 - 2*colFactor; example: 200 and 0.95 give 98.1.
        /// Clamping happens only on the side the unit moves toward, so a speed of 0 is never
        /// clamped. Returns true when pos was changed.
        /// </summary>
        public static bool ClampToBounds(Globals globals, ref float pos, UnitStats stats, float colFactor = 0.95f)
        {
            var bounds = globals.laneLength / 2.0f - 2 * colFactor;
            if (stats.speed > 0 && pos > bounds)
            {
                pos = bounds;
                return true;
            }
            if (stats.speed < 0 && pos < -bounds)
            {
                pos = -bounds;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as ClampToBounds, but it leaves pos unchanged.
        /// </summary>
        public static bool OutOfBounds(Globals globals, float pos, UnitStats stats, float colFactor = 0.95f)
        {
            var bounds = globals.laneLength/2.0f - 2*colFactor;
            return (stats.speed > 0 && pos > bounds || stats.speed < 0 && pos < -bounds);
        }

        /// <summary>
        /// Blocked when out of bounds, or when any other object in the same lane, or flagged
        /// commonZone, lies within the summed radii times colFactor of pos while pos is closer to
        /// it than the current position. Moving away from an overlapping object is therefore
        /// allowed.
        /// </summary>
        public static bool Collides(Simulation simulation, float pos, GameObject unit, float colFactor = 0.95f)
        {
            var stats = unit.Stats;

            if (OutOfBounds(simulation.globals, pos, stats, colFactor))
                return true;

            for (int i = 0; i < simulation.Count(); ++i)
            {
                GameObject unit2 = simulation.GetObjectAt(i);
                if (unit2.gameObjectId != unit.gameObjectId)
                {
                    if (unit2.lane == unit.lane || unit2.commonZone)
                    {
                        var radius = (unit2.Stats.radius + stats.radius) * colFactor;
                        var dist = Math.Abs(unit2.posx - pos);
                        if (dist < radius && dist < Math.Abs(unit2.posx - unit.posx))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only when both positions lie strictly inside the same end zone. Example: 200 and 60
        /// give 40, so both must be below -40 or both above 40.
        /// </summary>
        public static bool CommonZone(Globals globals, float ax, float bx)
        {
            var pos = globals.laneLength/2.0f - globals.commonZone;
            var lim = -pos;
            return ax < lim && bx < lim || ax > pos && bx > pos;
        }

        /// <summary>
        /// Uses inclusive limits, unlike the two-position overload, so exactly ±40 counts here.
        /// </summary>
        public static bool CommonZone(Globals globals, float ax)
        {
            var pos = globals.laneLength / 2.0f - globals.commonZone;
            var lim = -pos;
            return ax  <= lim || ax >= pos;
        }

        /// <summary>
        /// Candidates are objects in the lane, objects flagged commonZone, or objects sharing an
        /// end zone with from; the pick comes from FirstInOrder keyed on absolute distance.
        /// </summary>
        public static GameObject FindCloser(Globals globals, List<GameObject> objects, float from, int lane)
        {
            return objects.Where(o => o.lane == lane || o.commonZone || CommonZone(globals, o.posx, from))
                          .FirstInOrder(o => Math.Abs(o.posx - from));
        }

        /// <summary>
        /// Checks team, target permission, range and lane in that order and short-circuits at the
        /// first failure.
        /// </summary>
        public static bool IsEnemyInRange(Globals globals, GameObject o, GameObject from, float maxRange, bool anyLane)
        {
            var factors = o.team != from.team
                       && InfluenceHelper.CanTarget(from, o)
                       && InfluenceHelper.RangeRule(false, maxRange, from.posx, o)
                       && InfluenceHelper.LaneRule(globals, from.lane, false, from.posx, o, anyLane);
            return factors;
        }

        public static IEnumerable<GameObject> FindEnemiesInRange(Globals globals, IEnumerable<GameObject> objects, GameObject from, float maxRange, bool anyLane)
        {
            return objects.Where(o => IsEnemyInRange(globals, o, from, maxRange, anyLane));
        }


        /// <summary>
        /// Like Collides but lane-only. It ignores itself, its own group, its own invokers and
        /// towers, and units when the mover is a minion. Neutral objects are ignored unless a unit
        /// meets the ControlBonus it guards. Allies block only if their range is below the mover's
        /// range + 2 and their speed exceeds the mover's speed + 1; example: mover range 5 and
        /// speed 3, ally range 6 and speed 5, so the ally blocks.
        /// </summary>
        public static bool MoveCollides(Simulation simulation, float pos, GameObject unit, float colFactor = 0.95f)
        {
            var stats = unit.Stats;

            if (OutOfBounds(simulation.globals, pos, stats, colFactor))
                return true;

            foreach (var object2 in simulation.GetObjects())
            {
                if(object2.lane != unit.lane || object2.gameObjectId == unit.gameObjectId || (unit.groupId >= 0 && unit.groupId == object2.groupId) ||
                    ((object2.team == PlayerTeam.None && (unit.type != GameObjectType.Unit || object2.type != GameObjectType.ControlBonus || !UnitIsControlBonusCustodian(object2, unit))) ||
                     (object2.team == unit.team && (object2.type == GameObjectType.Invoker || object2.type == GameObjectType.Tower)) ||
                     (unit.type == GameObjectType.Minion && object2.type == GameObjectType.Unit)))
                    continue;

                var stats2 = object2.Stats;
                var blockingCollision = object2.type != GameObjectType.ControlBonus && (stats2.range < stats.range + 2.0f && stats2.speed > stats.speed + 1.0f);
                if (object2.team != unit.team || blockingCollision)
                {
                    var radius = (stats2.radius + stats.radius)*colFactor;
                    var dist = Math.Abs(object2.posx - pos);
                    if (dist < radius && dist < Math.Abs(object2.posx - unit.posx))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The object casts make this a reference comparison, so it is true only when the custodian
        /// is this very unit.
        /// </summary>
        private static bool UnitIsControlBonusCustodian(GameObject control, GameObject unit)
        {
            var custodian = (control.BonusComponent as ControlBonus).Custodian;
            return custodian != null && ((object) custodian == unit);
        }

        /// <summary>
        /// For each hero id, dps, magic_dps and hp are added when the content knows the id, and the
        /// level of the available unit chosen by LastInOrder on level is added. A repeated id is
        /// counted each time.
        /// </summary>
        public static void GetTeamStats(ServiceMessages.PlayerProfileData profile, ContentParser content, out int damage, out int hitPoints, out int levels)
        {
            damage = 0;
            hitPoints = 0;
            levels = 0;

            foreach (var unitId in profile.armies[profile.currentArmy].heroes)
            {
                if (content.units.ContainsKey(unitId))
                {
                    damage += content.units[unitId].stats.dps;
                    damage += content.units[unitId].stats.magic_dps;
                    hitPoints += content.units[unitId].stats.hp;
                }
                var teamUnit = profile.AllAvailableUnits(false, true).Where(unit => unit.name == unitId).LastInOrder(unit => unit.level);
                if (teamUnit != null)
                    levels += teamUnit.level;
            }
        }

        /// <summary>
        /// Returns an empty string when index is at or past the army's size.
        /// </summary>
        public static string GetTeamUnitAt(ServiceMessages.PlayerProfileData profile, int index)
        {
            var unitsInArmy = profile.armies[profile.currentArmy].heroes;
            return index >= unitsInArmy.Count ? string.Empty : unitsInArmy[index];
        }

        /// <summary>
        /// Returns 0 when no available unit matches the id.
        /// </summary>
        public static int GetTeamUnitLevelAt(ServiceMessages.PlayerProfileData profile, int index)
        {
            var unitId = GetTeamUnitAt(profile, index);
            var unit = profile.AllAvailableUnits(false, true).Where(o => o.name == unitId).LastInOrder(u => u.level);
            if (unit != null)
                return unit.level;
            return 0;
        }

        /// <summary>
        /// Gives the same damage sum as GetTeamStats, without hit points or levels.
        /// </summary>
        public static int GetTeamDamage(ServiceMessages.PlayerProfileData profile, ContentParser content)
        {
            var damageSim = 0;
            foreach (var unitId in profile.armies[profile.currentArmy].heroes)
            {
                if (content.units.ContainsKey(unitId))
                {
                    damageSim += content.units[unitId].stats.dps;
                    damageSim += content.units[unitId].stats.magic_dps;
                }
            }
            return damageSim;
        }


        /// <summary>
        /// Ratio to the original rate; example: 1.5 against an original 1.0 gives 1.5.
        /// </summary>
        internal static float GetAttackRateFactor(GameObject model, float attack_rate)
        {
            var stats = model.StatsComponent;
            return attack_rate / stats.Original.attack_rate;
        }

        internal static float GetAttackRateFactor(GameObject model)
        {
            var stats = model.StatsComponent;
            return stats.GetStats().attack_rate / stats.Original.attack_rate;
        }

        /// <summary>
        /// Maps 0 to 1 and 1 to 0; other values wrap mod 2, so 2 gives 1.
        /// </summary>
        internal static int OtherLane(int lane)
        {
            return (lane + 1)%2;
        }

    }
}
