/*
 * Turns powerup definitions into effects on a lane-based simulation. Each powerup kind is a static
 * class with two steps. A Charge step picks the affected objects through InfluenceHelper.Affected,
 * or picks none. A Deploy step applies the effect to that selection and returns the next
 * PowerupComponent state. Deploy steps read their settings from powerup.parameters through
 * ContentParser and report visible results to the view by dispatching named ViewEventArgs.
 * DestinationUtils turns a relative offset and a lane choice into a clamped position, and the
 * teleport, spawn and trap powerups all use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanes;
using Common;
using InGame.Utils;

namespace Common
{
public static class DestinationUtils
{
    /// <summary>
    /// Lane choice relative to the unit: Same keeps its lane, and Other switches lanes through
    /// GameUtils.OtherLane.
    /// </summary>
    public enum Lane {
        Same, Other
    }

    /// <summary>
    /// Destination point for unit ability
    /// </summary>
    public struct Destination {
        /// <summary>
        /// Absolute x position, kept within plus or minus half the lane length by
        /// CalculateDestination.
        /// </summary>
        public float posx;
        public int lane;
    }
    /// <summary>
    /// Parameters for destination that were provided in action
    /// </summary>
    public struct Parameters {
        public Lane lane;
        public float posXDelta;
    }
    /// <summary>
    /// Calculates destination for unit.
    /// </summary>
    /// <param name="globals">Global parameters of the game</param>
    /// <param name="parameters">Parameters for destination (lane and relative position)</param>
    /// <param name="unit">Game object</param>
    /// <returns>Destination</returns>
    public static Destination CalculateDestination(Globals globals, Parameters parameters, GameObject unit) {
        // Unpacks the parsed parameters into the overload that does the work.
        return CalculateDestination(globals, parameters.posXDelta, parameters.lane, unit);
    }
    /// <summary>
    /// Calculates destination for unit.
    /// </summary>
    /// <param name="globals">Global parameters of the game</param>
    /// <param name="posXDelta">Position delta</param>
    /// <param name="lane">Lane enumeration</param>
    /// <param name="unit">Game object</param>
    /// <returns>Destination</returns>
    public static Destination CalculateDestination(Globals globals, float posXDelta, DestinationUtils.Lane lane, GameObject unit) {
        var position = new Destination();
        // The offset is multiplied by SpeedFactor(unit) before it is added, so the same posXDelta
        // can move different units by different amounts; with a factor of 1, posx 8 and delta 5
        // give 13.
        position.posx = unit.posx + GameUtils.SpeedFactor(unit) * posXDelta;
        // Clamps to [-laneLength/2, +laneLength/2]; with laneLength 20, the 13 above becomes 10.
        position.posx = Math.Max(-globals.laneLength / 2, Math.Min(position.posx, +globals.laneLength / 2));
        switch (lane) {
            case DestinationUtils.Lane.Other: position.lane = GameUtils.OtherLane(unit.lane); break;
            // Any value other than Other, including Same, keeps the unit's current lane.
            case DestinationUtils.Lane.Same: default: position.lane = unit.lane; break;
        }
        return position;
    }
}
public static class TeleportPowerup
{
    public const float TELEPORT_SAFE_POSITION_STEP = 0.5f;
    public static PowerupComponent.State Deploy(
        Simulation simulation, GameObject gameObject, Messages.UnitPower powerup,
        IEnumerable<GameObject> affected, int playerId, int depth) {

        Charge(simulation, gameObject, powerup);

        var ability = ContentParser.ParseTeleportParameters(powerup.parameters);
        
        // A target is moved only if it accepts the modifiers from powerup.parameters; when
        // AddModifiers returns false, the target stays where it is and gets no events.
        foreach (var target in affected) {
            if( !target.AddModifiers(StatsComponent.ParseModifiers(powerup.parameters, false), powerup.id, false) )
                continue;
            // The position before the move is kept so that an optional spawn appears where the
            // target left, not where it arrived.
            var oldLane = target.lane;
            var oldPosX = target.posx;

            var destination = DestinationUtils.CalculateDestination(simulation.globals, ability.destination, target);
            target.lane = destination.lane;
            target.posx = destination.posx;

            if (ability.spawn) {
                SpawnPowerup.Spawn(simulation, target, powerup, oldLane, oldPosX, playerId);
            }
            // After the move, every object whose AttackComponent has this target as its Enemy
            // receives OnViewAttackIdle.
            for (int i = 0; i < simulation.Count(); i++) {
                var attacker = simulation.GetObjectAt(i);
                var attack = attacker.AttackComponent;
                if (attack != null && attack.Enemy == target)
                {
                    attacker.DispatchEvent("OnViewAttackIdle", null);
                }
            }
            // The view event carries the new lane and position, so the view can place the target
            // at its destination.
            var viewEvent = new ViewEventArgs();
            viewEvent.type = "OnViewTeleport";
            viewEvent.target = target;
            viewEvent.position = destination.posx;
            viewEvent.lane = destination.lane;
            viewEvent.powerType = powerup.type;
            target.DispatchEvent(viewEvent);
        }
        // Returns Recovering however many targets actually moved.
        return PowerupComponent.State.Recovering;
    }

    /// <summary>
    /// Selects objects around the caster from its team, position, lane and speed and the powerup's
    /// influence settings.
    /// </summary>
    public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup) {
        return InfluenceHelper.Affected(simulation,
            gameObject,
            gameObject.team,
            gameObject.posx,
            gameObject.lane,
            gameObject.Stats.speed,
            powerup.influence);
    }

    public struct Parameters {
        public DestinationUtils.Parameters destination;
        public bool spawn;
    }
}

public static class SpawnPowerup
{
    public static List<GameObject> Spawn(Simulation simulation, GameObject gameObject, Messages.UnitPower power, int lane, float posx, int playerId) {
            // Without a unit description nothing can be spawned, so an error is logged and an
            // empty list is returned.
            if (power.unitParameter == null) {
                Logger.LogError("power.unitParameter is null");
                return new List<GameObject>();
            }
            // Passes the result of Copy() to SpawnUnit rather than power.unitParameter itself.
            var unitDescription = power.unitParameter.Copy();
            var invokers = simulation.GetObjectsByType(GameObjectType.Invoker);
            // The unit is spawned through the factory of the first invoker whose summoner belongs
            // to playerId.
            var invoker = invokers.FirstOrDefault(i => i.SummonerComponent.playerId == playerId);
            var factory = invoker.SummonerComponent.factory;
            // Spawns at the given lane and posx, tagged as a powerup spawn and carrying the
            // spawning object's unit type.
            var spawned = simulation.SpawnUnit(unitDescription, factory, lane, GameButton.SpawnUnitFromPowerUp, playerId,
                (int)gameObject.unitType, posx);
            // On the authority the spawned ids are logged; elsewhere the message says the result
            // is expected from the server.
            Logger.Log(
                               string.Format(simulation.IsAuthority ?
                                    "[#{0}] unit {1} spawned {2}" :
                                    "[#{0}] unit {1} spawned something (expecting update from server)"
                                    ,
                                    simulation.GetFrame(),
                                    gameObject.gameObjectId,
                                    TextUtils.FormatConvert(spawned, go => go.gameObjectId + "")),
                               Logger.Level.Medium);
            return spawned;
    }

    public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, Messages.UnitPower power, int playerId, int depth) {
        // The destination is relative to the deploying object itself, not to any target.
        var destinationParams = ContentParser.ParseDestinationParameters(power.parameters);
        var destination = DestinationUtils.CalculateDestination(simulation.globals, destinationParams, gameObject);
        Spawn(simulation, gameObject, power, destination.lane, destination.posx, playerId);
        return PowerupComponent.State.Recovering;
    }

    public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup) {
        // Spawning needs no targets, so Charge selects nothing.
        return Enumerable.Empty<GameObject>();
    }
}

public static class PlaceTrapPowerup {
    /// <summary>
    /// Trap settings: how many hits it can deal, the cooldown between hits, and a launch_now flag
    /// that is passed on to SetTrap.
    /// </summary>
    public struct Parameters {
        public int hits;
        public float cooldown;
        public bool launch_now;
    }
    public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup) {
        // Nothing is selected at charge time; the trap is given the powerup's influence instead.
        return Enumerable.Empty<GameObject>();
    }
    public static PowerupComponent.State Deploy(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup, int depth) {
        var hit = ContentParser.ParseHitParams(powerup.parameters);
        var destinationParams = ContentParser.ParseDestinationParameters(powerup.parameters);
        var destination = DestinationUtils.CalculateDestination(simulation.globals, destinationParams, gameObject);
        var ability = ContentParser.ParsePlaceTrapParams(powerup.parameters);
        // The trap stores all it needs later: the attacker, the position and the attacker's speed,
        // hit and stat parameters, influence, team, power id and type, and depth.
        var trap = new GameObjectContainer.Trap();
        trap.simulation = simulation;
        trap.attacker = gameObject;
        trap.posx = destination.posx;
        trap.lane = destination.lane;
        trap.attackerSpeed = gameObject.Stats.speed;
        trap.hitParams = hit;
        trap.influence = powerup.influence;
        trap.statModifiers = powerup.parameters;
        trap.hits_left = ability.hits;
        trap.hit_cooldown = ability.cooldown;
        trap.powerId = powerup.id;
        trap.powerType = powerup.type;
        trap.team = gameObject.team;
        trap.depth = depth;
        simulation.SetTrap(trap, ability.launch_now);
        return PowerupComponent.State.Recovering;
    }
}

public static class ModifyStatsPowerup
{
    public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup) {
        return InfluenceHelper.Affected(simulation,
            gameObject,
            gameObject.team,
            gameObject.posx,
            gameObject.lane,
            gameObject.Stats.speed,
            powerup.influence);
    }
    public static PowerupComponent.State Deploy(
        Simulation simulation,
        GameObject gameObject,
        Messages.UnitPower powerup,
        IEnumerable<GameObject> affected,
        int depth) {
        // One dictionary is built before the loop and attached to every event this call
        // dispatches.
        var viewParams = new Dictionary<string, float>();
        // elasticTarget is sent as 1 or 0, depending on the ElasticTarget influence flag.
        viewParams.Add("elasticTarget", (powerup.influence.flags & InfluenceFlags.ElasticTarget) != 0 ? 1f : 0f);
        viewParams.Add("depth", depth);
        foreach (var target in affected) {
            // Modifiers are parsed again for each target, so each AddModifiers call gets the
            // result of its own ParseModifiers call.
            var modifiers = StatsComponent.ParseModifiers(powerup.parameters, true);
            Logger.Log("Frame: " + simulation.GetFrame() + ", ModifyStats: " + gameObject.gameObjectId + " -> " + target.gameObjectId, Logger.Level.Medium);
            // A target that rejects the modifiers gets neither a shield heal nor an attack view
            // event.
            if( !target.AddModifiers(modifiers, powerup.id, false) ) continue;
            // A shield modifier is also applied at once as a heal, sized by the change it makes to
            // the current shield.
            var shield = modifiers.Find(o => o.field == "shield");
            if (shield != null) {
                var sc = target.ShieldComponent;
                // A target with no ShieldComponent counts as having 0 shield.
                var shield_orig = sc != null ? sc.shield : 0;
                var shield_next = shield_orig;
                // shield_next starts at the current value and is changed by the modifier with
                // clampToZero requested; if the modifier raises a shield of 30 to 50, the heal is
                // 20.
                StatsComponent.Modify(ref shield_next, shield_orig, shield, clampToZero: true);
                var shieldHit = new Messages.HitParams {
                    shield = (int)(shield_next - shield_orig)
                };
                var shieldContext = new AttackContext(gameObject, target, simulation, shieldHit);
				// DoShieldHeal receives the change as the hit's shield value, with the deployer as
				// the source.
				GameUtils.DoShieldHeal(shieldContext);
            }
            var viewEvent = new ViewEventArgs();
            viewEvent.type = "OnViewAttack";
            viewEvent.powerType = powerup.type;
            viewEvent.position = gameObject.posx;
            viewEvent.target = target;
            viewEvent.lane = target.lane;
            viewEvent.parameters = viewParams;
            // The attack event is dispatched on the deploying object and names the target and the
            // target's lane.
            gameObject.DispatchEvent(viewEvent);
        }
        {
            // One OnViewDeploy is dispatched per call, even when no target was affected.
            var viewEvent = new ViewEventArgs();
            viewEvent.type = "OnViewDeploy";
            viewEvent.powerType = powerup.type;
            viewEvent.position = gameObject.posx;
            viewEvent.lane = gameObject.lane;
            viewEvent.target = gameObject;
            viewEvent.parameters = viewParams;
            gameObject.DispatchEvent(viewEvent);
        }
        return PowerupComponent.State.Recovering;
    }
}

public static class ProjectilePowerup
{
    public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup) {
        // The Sort flag is added for this query only, and the previous flags are restored
        // afterwards, so the powerup's influence settings end up as they were.
        var oldFlags = powerup.influence.flags;
        powerup.influence.flags |= InfluenceFlags.Sort;
        var affected = InfluenceHelper.Affected(simulation,
            gameObject,
            gameObject.team,
            gameObject.posx,
            gameObject.lane,
            gameObject.Stats.speed,
            powerup.influence);
        powerup.influence.flags = oldFlags;
        return affected;
    }
    public static PowerupComponent.State Deploy(
        Simulation simulation,
        GameObject gameObject,
        Messages.UnitPower powerup,
        IEnumerable<GameObject> affected,
        int depth
        ) {
        var projectile = ContentParser.ParseProjectileParams(powerup.parameters);
        var hitParams = ContentParser.ParseHitParams(powerup.parameters);
        // Count() and the later foreach each enumerate affected.
        var affectedCount = affected.Count();
        var config = new ProjectileConfig();
        config.powerId = powerup.id;
        config.parameters = projectile;
        config.hitParams = hitParams;
        config.influence = powerup.projectile_influence;
        config.statModifiers = powerup.parameters;

        // With shove_to_distance, targets are shoved to a fixed x relative to the deployer; a
        // deployer at 2 with SpeedFactor 1 and shove_amount 3 gives a shoveTarget of 5.
        if( hitParams.shove_to_distance ) {
            config.shoveToTarget = true;
            config.shoveTarget = gameObject.posx + GameUtils.SpeedFactor(gameObject) * hitParams.shove_amount;
            Logger.Log(String.Format("[#{0}] {1} has shove_distance={4} at {3}: will shove targets to x={2}",
                simulation.GetFrame(), powerup.id, config.shoveTarget, gameObject.posx, hitParams.shove_amount), Logger.Level.Paranoid);
        } else {
            config.shoveToTarget = false;
        }
        bool attacked = false;
        if (affectedCount > 0)
        {
            int i = 0;
            foreach( var target in affected ) {
                Logger.Log(String.Format("[#{0}] ProjectilePowerup: {1}({2}) -> {3}({4})", simulation.GetFrame(),
                     gameObject.Stats.name, gameObject.gameObjectId,
                     target.Stats.name, target.gameObjectId
                ), Logger.Level.Medium);
                // The last argument is true only for the last target, and only when shootGround is
                // off.
                gameObject.ProjectileComponent.Attack(target, powerup.type, config, depth, ++i == affectedCount && !projectile.shootGround );
                attacked = true;
            }
        }
        // && binds tighter than ||, so a ground shot is made when no target was hit and
        // shootGround is set, or whenever groundTarget is non-zero.
        if( !attacked && projectile.shootGround || projectile.groundTarget != 0 ) {
            // A positive groundTarget is used as the distance; otherwise the influence's radius
            // plus distance is used, so radius 2 and distance 3 give 5.
            var targetPosX = projectile.groundTarget > 0 ? projectile.groundTarget : powerup.influence.radius + powerup.influence.distance;
            // A distance of 0 means no ground shot is made.
            if( targetPosX != 0 ) {
                // The distance is scaled by SpeedFactor and added to the deployer's x.
                targetPosX = gameObject.posx + targetPosX * GameUtils.SpeedFactor( gameObject );
                gameObject.ProjectileComponent.Attack(gameObject.lane, targetPosX, powerup.type,
                    config, depth, true);
                attacked = true;
            }
        }
        // A riding projectile keeps the powerup in Deploying after a shot; in every other case it
        // moves to Recovering.
        if( attacked && projectile.ride ) {
            return PowerupComponent.State.Deploying;
        } else {
            return PowerupComponent.State.Recovering;
        }
    }
}

public static class GenericPowerup {

    public static PowerupComponent.State Deploy(
        Simulation simulation, GameObject gameObject,
        Messages.UnitPower powerup, IEnumerable<GameObject> affected, int depth) {
        
        var hit = ContentParser.ParseHitParams(powerup.parameters);
        // The hit parameters from powerup.parameters are applied to the affected objects through
        // GameUtils.DeployAttack.
        GameUtils.DeployAttack(new AttackDeployContext(simulation, gameObject, powerup, hit), affected, depth);
        return PowerupComponent.State.Recovering;
    }

    public static IEnumerable<GameObject> Charge(Simulation simulation, GameObject gameObject, Messages.UnitPower powerup) {
        return InfluenceHelper.Affected(simulation,
            gameObject,
            gameObject.team,
            gameObject.posx,
            gameObject.lane,
            gameObject.Stats.speed,
            powerup.influence);
    }
}
}
