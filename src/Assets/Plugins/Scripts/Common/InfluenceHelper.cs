using System;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Messages;

namespace Common
{
    public static class InfluenceHelper
    {
        // Objects reached by an influence cast from posx towards the caster's facing (sign of speed).
        // The area is centred "distance" ahead and spans "radius" on each side; Single and "count"
        // keep the closest ones to the target (if given) or to the centre.
        public static IEnumerable<GameObject> Affected(Simulation simulation, GameObject attacker, PlayerTeam team, float posx, int lane, float speed, Influence influence, GameObject target = null)
        {
            var affected = new List<GameObject>();
            if (influence == null || influence.type == InfluenceType.None)
                return affected;
            if (influence.type == InfluenceType.Own)
            {
                if (attacker != null)
                    affected.Add(attacker);
                return affected;
            }

            int direction = Direction(team, speed);
            float center = posx + direction * influence.distance;
            bool all = (influence.flags & InfluenceFlags.All) != 0;
            bool sameLane = (influence.flags & InfluenceFlags.ForceSameLane) != 0;
            bool bothLanes = influence.type == InfluenceType.BothLanesArea;
            foreach (var o in simulation.GetObjects())
            {
                if (SideRule(influence.side, team, attacker, o)
                    && (o.type & influence.units) != 0
                    && CanTarget(attacker, o)
                    && RangeRule(all, influence.radius, center, o)
                    && LaneRule(simulation.globals, lane, sameLane, center, o, bothLanes))
                    affected.Add(o);
            }

            if (influence.block != GameObjectType.None)
            {
                var blocker = affected.Where(o => (o.type & influence.block) != 0 && (o.posx - posx) * direction >= 0)
                    .FirstInOrder(o => ClosestRule(o, posx));
                if (blocker != null)
                    affected.RemoveAll(o => (o.posx - blocker.posx) * direction > 0);
            }

            int count = influence.type == InfluenceType.Single ? 1 : influence.count;
            if (count > 0 || (influence.flags & InfluenceFlags.Sort) != 0)
            {
                float from = target != null ? target.posx : center;
                affected = affected.OrderBy(o => o == target ? -1f : ClosestRule(o, from)).ToList();
                if (count > 0 && affected.Count > count)
                    affected.RemoveRange(count, affected.Count - count);
            }
            return affected;
        }

        public static GameObject FindClosestEnemy(Simulation simulation, Influence influence, GameObject from)
        {
            bool sameLane = influence != null && (influence.flags & InfluenceFlags.ForceSameLane) != 0;
            GameObjectType units = influence != null ? influence.units : GameObjectType.All;
            return simulation.GetObjects()
                .Where(o => o.team != from.team
                    && (o.type & units) != 0
                    && CanTarget(from, o)
                    && LaneRule(simulation.globals, from.lane, sameLane, from.posx, o, from.type == GameObjectType.Invoker))
                .FirstInOrder(o => ClosestRule(o, from.posx));
        }

        // Living objects, and break bonuses nobody has broken yet.
        public static bool CanTarget(GameObject from, GameObject o)
        {
            if (o.BonusComponent != null)
                return o.type == GameObjectType.BreakBonus && !o.BonusComponent.Claimed;
            return o.health > 0;
        }

        // Within range of posx, counting the object's own size; "all" covers the whole lane.
        public static bool RangeRule(bool all, float range, float posx, GameObject o)
        {
            if (all)
                return true;
            float size = o.Stats != null ? o.Stats.radius : 0;
            return Math.Abs(o.posx - posx) <= range + size;
        }

        // Same lane; or, unless forced to the same lane, any lane when anyLane, or where the lanes
        // meet (common zone) or an object that stands in both (invokers).
        public static bool LaneRule(Globals globals, int lane, bool forceSameLane, float posx, GameObject o, bool anyLane)
        {
            if (o.lane == lane)
                return true;
            if (forceSameLane)
                return false;
            return anyLane || o.commonZone || GameUtils.CommonZone(globals, posx, o.posx);
        }

        // Weight of a target seen from posx: the lower the closer.
        public static float ClosestRule(GameObject o, float posx)
        {
            return Math.Abs(o.posx - posx);
        }

        static bool SideRule(InfluenceSide side, PlayerTeam team, GameObject attacker, GameObject o)
        {
            switch (side)
            {
                case InfluenceSide.Friendly: return o.team == team;
                case InfluenceSide.OtherFriendly: return o.team == team && o != attacker;
                case InfluenceSide.Enemy: return o.team != team;
                default: return true;
            }
        }

        static int Direction(PlayerTeam team, float speed)
        {
            if (speed != 0)
                return Math.Sign(speed);
            return team == PlayerTeam.Blue ? -1 : 1;
        }
    }
}
