/*
 * Carries one view event from a GameObject to its OnEvent listeners. type holds one of the OnView*
 * names below, and the other fields are optional payload.
 */
using System;
using System.Collections.Generic;

namespace Common
{
	public class ViewEventArgs : EventArgs
	{
		public const string VIEW_START = "OnViewStart";
		public const string VIEW_IDLE = "OnViewIdle";
		public const string VIEW_WALK = "OnViewWalk";
		public const string VIEW_CHARGE = "OnViewCharge";
		public const string VIEW_ATTACK = "OnViewAttack";
		public const string VIEW_DEPLOY = "OnViewDeploy";
		public const string VIEW_ATTACK_IDLE = "OnViewAttackIdle";
		public const string VIEW_TELEPORT = "OnViewTeleport";
		public const string VIEW_DESTROYED = "OnViewDestroyed";
		public const string VIEW_STUNNED_BEGIN = "OnViewStunnedBegin";
		public const string VIEW_STUNNED_END = "OnViewStunnedEnd";
		public const string VIEW_SHOVED_BEGIN = "OnViewShovedBegin";
		public const string VIEW_SHOVED_END = "OnViewShovedEnd";
		public const string VIEW_PROJECTILE = "OnViewProjectile";
		public const string VIEW_RIDE_END = "OnViewRideEnd";
		public const string VIEW_EVADE_BEGIN = "OnViewEvadeBegin";
		public const string VIEW_EVADE_END = "OnViewEvadeEnd";
		public const string VIEW_BONUS_ACTIVATE = "OnViewBonusActivate";

		public static string VIEW_STAT_MODIFIER_END = "OnViewStatModifierEnd";

		public string type;
		/// <summary>
		/// The object the event is about. DispatchEvent(type, target) sets only type and target and
		/// leaves the rest at their defaults.
		/// </summary>
		public GameObject target;
		public float position;
		public int lane;
		public string powerId;
		public PowerType powerType;
		/// <summary>
		/// Extra numeric values by name, e.g. Interrupt sends interrupt and fakeInterrupt as 1 or
		/// 0.
		/// </summary>
		public Dictionary<string, float> parameters;
	}
}
