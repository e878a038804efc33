/*
 * Bonus that is captured by holding units near it. On each unclaimed Update it counts the
 * controllable units; if they all share one team, currentControl moves up by deltaTime for Red and
 * down for any other team. When its magnitude reaches controlTime, the bonus activates for the
 * custodian chosen among the candidates. A contested area freezes progress, and an empty one
 * clears the custodian; the state carries currentControl and the custodian's id, with -1 meaning
 * none.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Common {

public class ControlBonus : BonusComponent {
    readonly float radius;
    readonly float controlTime;
    float currentControl;
    GameObject custodian;

    public ControlBonus(GameObject gameObject, Simulation simulation, float radius, float controlTime) : base(simulation, gameObject) {
        this.radius = radius; this.controlTime = controlTime; currentControl = 0;
    }
    public float ControlTime { get { return controlTime; } }
    public float CurrentControl { get { return currentControl; } }
    public GameObject Custodian { get { return custodian; } }

    protected override void GetStateImpl(Messages.GameObjectState s) {
        s.bonusState.value1 = currentControl;
        s.bonusState.value2 = custodian == null ? -1 : custodian.gameObjectId;
    }
    protected override void SetStateImpl(Messages.GameObjectState s) {
        currentControl = s.bonusState.value1;
        custodian = s.bonusState.value2 < 0 ? null : simulation.GetObjectById((int)s.bonusState.value2);
    }
    /// <summary>
    /// A unit qualifies if it has a team, has no living component or positive health, shares this
    /// lane or a common zone, and lies strictly closer than radius along x.
    /// </summary>
    public bool CanControl(GameObject o) {
         return o.type == GameObjectType.Unit && o.team != PlayerTeam.None &&
            (o.LivingComponent == null || o.LivingComponent.health > 0) &&
            (o.lane == gameObject.lane || GameUtils.CommonZone(simulation.globals, gameObject.posx, o.posx) ||
            o.commonZone || gameObject.commonZone) &&
            Math.Abs(o.posx - gameObject.posx) < radius;
    }
    public override void Update(float deltaTime) {
        if(!claimed) {
            if(custodian != null && !CanControl(custodian)) custodian = null;
            var candidates = simulation.GetObjects().Where(o => CanControl(o));
            int candidatesCount = 0; Common.PlayerTeam team = Common.PlayerTeam.None;
            // Counts candidates while they all match the first one's team. A second team sets the
            // count to -1, which leaves currentControl and the current custodian untouched.
            foreach(var c in candidates) if(team == Common.PlayerTeam.None || c.team == team) { team = c.team; ++candidatesCount; }
            else { candidatesCount = -1; break; }
            if(candidatesCount > 0) {
                // E.g. with controlTime 5 and only Red present from 0, activation happens after
                // about 5 seconds; Blue would first have to undo any Red progress.
                currentControl += team == PlayerTeam.Red ? deltaTime : -deltaTime;
                // Candidates are ranked on the signed distance times SpeedFactor. Those at least
                // the bonus's Stats.radius ahead rank first, nearest first, then nearer positive
                // ones, then zero or negative ones. E.g. with radius 2, Stats.radius 1 and a
                // factor of 1, distances 1.5, 0.5 and -0.5 give keys 1.5, 6.5 and 10.5.
                custodian = candidates.OrderBy(o => {
                    var distance = (o.posx - gameObject.posx) * GameUtils.SpeedFactor(gameObject);
                    return  distance >= gameObject.Stats.radius ? distance : distance > 0 ? distance + 3 * radius : - distance + 5 * radius;
                }).FirstOrDefault();
                if(Math.Abs(currentControl) >= controlTime) Activate(custodian);
            } else if(candidatesCount == 0) custodian = null;
        } else custodian = null;
    }
}
}
