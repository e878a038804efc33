/*
 * Bonus that is claimed by the nearest unit within radius, from any team when team is None, that
 * is on its lane or in a common zone. Once claimed, it copies its claimer's position and lane on
 * every Update, and it stays where it is if the claimer can no longer be found.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Common {

public class Pickup : BonusComponent {
    readonly float radius;
    readonly PlayerTeam team;
    public Pickup(GameObject gameObject, Simulation simulation, float radius, PlayerTeam team = PlayerTeam.None) : base(simulation, gameObject) {
        this.radius = radius; this.team = team;
    }
    void Follow(GameObject claimer) { gameObject.posx = claimer.posx; gameObject.lane = claimer.lane; }
    public override void Update(float deltaTime) {
        if(!claimed) {
            var x = gameObject.posx; var l = gameObject.lane;
            // Ordering by absolute distance before FirstOrDefault picks the closest unit, and
            // because OrderBy is stable, ties keep GetObjects order.
            var claimer = (from o in simulation.GetObjects() where o.type == GameObjectType.Unit && (team == PlayerTeam.None || o.team == team) && (o.lane == l || GameUtils.CommonZone(simulation.globals, x, o.posx)) && Math.Abs(o.posx - x) < radius orderby Math.Abs(o.posx - x) select o).FirstOrDefault();
            if(claimer != null) {
                Follow(claimer);
                Activate(claimer);
            }
        } else {
            var claimer = simulation.GetObjectById(claimerId);
            if(claimer != null) Follow(claimer);
        }
    }
}
}
