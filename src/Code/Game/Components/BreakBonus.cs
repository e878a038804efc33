/*
 * Bonus that keeps a separate hit-point pool for each team, both starting at hp, so an attacker
 * only drains its own team's pool. DoDamage is given OnDeath, which clamps both pools at zero and
 * activates the bonus for that attacker. Only the two pools travel in the bonus state; hp stays
 * the starting value.
 */
using UnityEngine;

namespace Common {
public class BreakBonus : BonusComponent {
    float hp, redHP, blueHP;
    public BreakBonus(GameObject gameObject, Simulation simulation, float hp) : base(simulation, gameObject) { this.hp = hp; redHP = hp; blueHP = hp; }

    public float Hp { get { return hp; } }
    public float RedHP { get { return redHP; } }
    public float BlueHP { get { return blueHP; } }
    public override void Update(float deltaTime) { }
    protected override void GetStateImpl(Messages.GameObjectState s) { s.bonusState.value1 = redHP; s.bonusState.value2 = blueHP; }
    protected override void SetStateImpl(Messages.GameObjectState s) { redHP = s.bonusState.value1; blueHP = s.bonusState.value2; }
    internal override void OnAttacked(AttackContext context, out float damageDone, out float magicDamageDone) {
        damageDone = 0; magicDamageDone = 0;
        // Nothing is dealt once the bonus is claimed, when there is no attacker, or when the
        // attacker's team is neither Red nor Blue.
        if(!claimed && context.attacker != null) switch(context.attacker.team) {
            case Common.PlayerTeam.Red: GameUtils.DoDamage(context, 0, 0, ref redHP, out damageDone, out magicDamageDone, OnDeath); break;
            case Common.PlayerTeam.Blue: GameUtils.DoDamage(context, 0, 0, ref blueHP, out damageDone, out magicDamageDone, OnDeath); break;
        }
    }
    void OnDeath(AttackContext context)
    {
        if(redHP < 0) redHP = 0;
        if(blueHP < 0) blueHP = 0;
        Activate(context.attacker);
    }
}
}
