/*
 * Feeds match results into quests and achievements. OnFinish runs at the end of a match and builds
 * a "win" trigger context from every object in the simulation plus profile and score values. It
 * then fires "team", and on a win also "team_win", for the player's current army. OnKill fires a
 * "kill" trigger for one attacker and one target. Units are matched to profile entries by name,
 * taking the one LastInOrder picks by level.
 */
using System;
using System.Linq;

using Common;
using Lanes;
using InGame.Utils;

namespace Common
{
    public class QuestTrigger
    {
        public static void OnFinish(Simulation simulation, ServiceMessages.PlayerProfileData profile, MetaContentParser metaContent, bool win) {
            if (simulation == null) return;
            // Any exception while firing triggers is logged and swallowed, so the caller
            // continues.
            try {
                var context = new Model.TriggerContext();
                context.value = win?1:0;
                context.trigger = "win";
                var objects = simulation.GetObjects();
                foreach (var o in objects) {
                    if (o != null)
                        context.AddUnit(FindProfileUnit(profile, o.Stats.name),
                        o.team == simulation.GetWinner() ? Model.TriggerContext.Team.Player : Model.TriggerContext.Team.Enemy, metaContent);
                }
                context.contextValues.Add("elo", (float)profile.pub.elo);
                context.contextValues.Add("rank", profile.pub.rank);
                context.contextValues.Add("score", GetInvoker(profile, simulation).ScoreComponent.GetScore());
                // Time counts the frames before the current one at FIXED_DELTA each, so frame 1
                // gives 0.
                context.contextValues.Add("time", (simulation.GetFrame() - 1) * Simulation.FIXED_DELTA);
                Model.Quests.OnTrigger(simulation.GameMode, profile, metaContent, context);
                Model.Achievements.OnTrigger(simulation.GameMode, profile, metaContent, context);
                OnTeam(simulation, profile, metaContent, "team");
                if( win )
                    OnTeam(simulation, profile, metaContent, "team_win");
            } catch (Exception e) {
                Logger.LogError("QuestTrigger.OnFinish exception: " + e.Message + "\n" + e.StackTrace);
            }
        }

        private static void OnTeam(Simulation simulation, ServiceMessages.PlayerProfileData profile, MetaContentParser metaContent, string trigger) {
            var context = new Model.TriggerContext();
            context.trigger = trigger;
            context.value = 1;
            // Each hero name in the current army is mapped to an available unit with that name.
            foreach (var hero in profile.armies[profile.currentArmy].heroes) {
                context.AddUnit(profile.AllAvailableUnits(false, true).Where(o => o.name == hero).LastInOrder(u => u.level), Model.TriggerContext.Team.Player, metaContent);
            }
            Model.Quests.OnTrigger(simulation.GameMode, profile, metaContent, context);
            Model.Achievements.OnTrigger(simulation.GameMode, profile, metaContent, context);
        }

        public static ServiceMessages.Unit FindProfileUnit(ServiceMessages.PlayerProfileData profile, string name) {
            // A null profile gives null.
            return profile != null?profile.AllAvailableUnits(true, true).Where(u => u.name == name).LastInOrder(u => u.level):null;
        }
        public static void OnKill(Simulation simulation, ServiceMessages.PlayerProfileData profileAttacker, ServiceMessages.PlayerProfileData profileTarget, MetaContentParser metaContent, string attacker, string target) {
            var context = new Model.TriggerContext();
            context.trigger = "kill";
            context.value = 1;
            context.AddUnit(FindProfileUnit(profileAttacker, attacker), Model.TriggerContext.Team.Player, metaContent);
            context.AddTarget(FindProfileUnit(profileTarget, target), Model.TriggerContext.Team.Enemy, metaContent);

            // The kill counts only toward the attacker's profile.
            Model.Quests.OnTrigger(simulation.GameMode, profileAttacker, metaContent, context);
            Model.Achievements.OnTrigger(simulation.GameMode, profileAttacker, metaContent, context);
        }

        internal static GameObject GetInvoker(ServiceMessages.PlayerProfileData profile, Simulation simulation) {
            bool _;
            return GetInvoker(profile, simulation, out _);
        }
        internal static GameObject GetInvoker(ServiceMessages.PlayerProfileData profile, Simulation simulation, out bool alive) {
            alive = false;
            // A live invoker from GetObjects comes first and is reported as alive; otherwise the
            // pool is searched, and null is returned when neither holds this owner's invoker.
            GameObject invoker = simulation.GetObjects()
                .Where(o => o.type == GameObjectType.Invoker && o.owner == profile.pub.id)
                .FirstOrDefault();
            if( invoker != null ) {
                alive = true;
                return invoker;
            }
            return simulation.GetPool()
                .Where(o => o.type == GameObjectType.Invoker && o.owner == profile.pub.id)
                .FirstOrDefault();
        }
    }
}
