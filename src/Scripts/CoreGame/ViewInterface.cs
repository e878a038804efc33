/*
 * The twenty callbacks a unit's view gets for its gameplay events, each with ViewEventArgs except
 * OnRemoved. Stun, shove and evade come as Begin and End pairs, while riding and stat modifiers
 * have only an End. Implementers must define every one.
 */
using Common;

public interface ViewInterface {
	void OnViewStart(ViewEventArgs args);
	void OnViewIdle(ViewEventArgs args);
	void OnViewWalk(ViewEventArgs args);
	void OnViewCharge(ViewEventArgs args);
	void OnViewAttack(ViewEventArgs args);
	void OnViewAttackIdle(ViewEventArgs args);
	void OnViewProjectile(ViewEventArgs args);
	void OnViewTeleport(ViewEventArgs args);
	void OnViewDeploy(ViewEventArgs args);
	void OnViewDestroyed(ViewEventArgs args);
	void OnViewStunnedBegin(ViewEventArgs args);
	void OnViewStunnedEnd(ViewEventArgs args);
	void OnViewShovedBegin(ViewEventArgs args);
	void OnViewShovedEnd(ViewEventArgs args);
	void OnViewRideEnd(ViewEventArgs args);
	void OnViewEvadeBegin(ViewEventArgs args);
	void OnViewEvadeEnd(ViewEventArgs args);
	void OnViewBonusActivate(ViewEventArgs args);
	void OnViewStatModifierEnd(ViewEventArgs args);
	void OnRemoved();
}
