/*
 * Simulation components that give each game object its per-tick behaviour: attacking, health with
 * stun and evasion, power triggers that fire on their own, bonus pickups, and team mana. Every
 * component advances in Update(deltaTime) and copies its own slice of a shared GameObjectState
 * snapshot in GetState and SetState. Start caches sibling components, and several Update methods
 * rely on that cache. AttackComponent turns the enemy id restored by SetState back into an object
 * in PostLoad, so PostLoad must follow SetState. Attack, Automatic, Living and Mana react to each
 * other through AttackContext and the automatic-attack hook.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using InGame.Utils;

namespace Common
{
    /// <summary>
    /// Role checks on Category: each casts the value to CategoryFlag and tests one bit. A category
    /// whose value has several of these bits set passes several checks.
    /// </summary>
    public static class EnumUtils {
        #region Category flags checks
        public static bool IsRegularHero(this Category c) { return ((CategoryFlag)c & CategoryFlag.Hero) != 0; }
        public static bool IsTitan(this Category c) { return ((CategoryFlag)c & CategoryFlag.Titan) != 0; }
        public static bool IsTotemUnit(this Category c) { return ((CategoryFlag)c & CategoryFlag.TotemUnit) != 0; }
        /// <summary>
        /// Invoker is matched by equality; heroes and titans are matched by their flag bits.
        /// </summary>
        public static bool IsArmyUnit(this Category c) { return c == Category.Invoker || c.IsRegularHero() || c.IsTitan(); }
        public static bool IsDps(this Category c) { return ((CategoryFlag)c & CategoryFlag.Dps) != 0; }
        public static bool IsTank(this Category c) { return ((CategoryFlag)c & CategoryFlag.Tank) != 0; }
        public static bool IsSupport(this Category c) { return ((CategoryFlag)c & CategoryFlag.Support) != 0; }
        #endregion
    }

	/// <summary>
	/// Contract for all components: Update runs each tick, GetState writes this component's
	/// sub-state into the snapshot and SetState reads it back. Start and PostLoad are optional
	/// setup hooks, and OnAdded is an optional hook with an empty default.
	/// </summary>
	public abstract class Component
	{
		public abstract void Update(float deltaTime);
	    public abstract void SetState(Messages.GameObjectState state);
		public abstract void GetState(Messages.GameObjectState state);
	    public virtual void Start() { }
        public virtual void PostLoad() { }

        public virtual void OnAdded() { }
	}
		
	public class AttackComponent : Component
	{
		/// <summary>
		/// Idle waits out attack_idle before charging. Charging counts down charge and then
		/// strikes. Recovering counts down recover and then returns to Idle. Continuous deals
		/// damage every tick until aborted.
		/// </summary>
		public enum State
		{
			Idle,
			Charging,
			Recovering,
			Continuous
		}
		
		/// <summary>
		/// Set in Start; true only when an areaAttack exists with a positive radius.
		/// </summary>
		bool haveAreaAttack;
		private GameObject gameObject;
		private Simulation simulation;
		private GameObject enemy;
		/// <summary>
		/// Seconds left in the current phase; which stat it was loaded from depends on state.
		/// </summary>
		private float cooldown;
		private State state = State.Idle;
		/// <summary>
		/// Serializable mirror of enemy; -1 means no target.
		/// </summary>
		private int enemyID = -1;
		private PowerupComponent powerup;
		private MoveComponent move;
		private AutomaticComponent automatic;
		/// <summary>
		/// The attack_rate the current cooldown was computed with; OnChangedAttackSpeed compares it
		/// with the live stat to rescale the cooldown.
		/// </summary>
		float attackRate;
		
		public AttackComponent(GameObject gameObject, Simulation world)
		{
			this.gameObject = gameObject;
			this.simulation = world;
		}
		
		public bool Attacking
		{
			get { return state != State.Idle; }
		}
		
		public GameObject Enemy
		{
			get { return enemy; }
		}
		
		public bool HasEnemy
		{
			get { return Enemy != null; }
		}
		
		/// <summary>
		/// Caches siblings that may be null; Update and MoveRange null-check powerup, automatic and
		/// move before using them.
		/// </summary>
		public override void Start()
		{
			var stats = gameObject.Stats;
			haveAreaAttack = stats.areaAttack != null && stats.areaAttack.radius > 0;
			powerup = gameObject.PowerupComponent;
			move = gameObject.MoveComponent;
			automatic = gameObject.AutomaticComponent;
			attackRate = stats.attack_rate;
        }
		
		public override void GetState(Messages.GameObjectState s)
        {
            s.attackState = new Messages.AttackComponentState();
            s.attackState.cooldown = cooldown;
			s.attackState.attackRate = attackRate;
            s.attackState.state = state;
			// A dead enemy is saved as -1 so a restored game does not rebind to it.
			s.attackState.enemyID = (enemy != null && enemy.health > 0) ? enemy.gameObjectId : -1;
        }
		
		public override void SetState(Messages.GameObjectState s)
		{
			cooldown = s.attackState.cooldown;
			state = s.attackState.state;
			// Only the id is restored here; PostLoad looks the object up through
			// simulation.GetObjectById.
			enemyID = s.attackState.enemyID;
			attackRate = s.attackState.attackRate;
		}
		
		/// <summary>
		/// An id that resolves to no object, including -1, leaves enemy null and resets the id to
		/// -1.
		/// </summary>
		public override void PostLoad()
		{
			enemy = simulation.GetObjectById(enemyID);
			if(enemy == null)
				enemyID = -1;
		}
		
		/// <summary>
		/// Keeps the completed fraction of the current phase when attack_rate changes. coef is old
		/// rate over new, and the phase length before the change is rebuilt as the current stat
		/// times coef. Example: old rate 2, new 1, state Charging, stats.charge 0.5: prevcooldown
		/// 1.0; cooldown 0.4 gives fraction 0.4, so the new cooldown is 0.5 × 0.4 = 0.2.
		/// </summary>
		public void OnChangedAttackSpeed()
		{
			var stats = gameObject.Stats;
			var coef = attackRate / stats.attack_rate;
			if(coef != 1)
			{
				attackRate = stats.attack_rate;
				float prevcooldown;
				float newcooldown;
				switch(state)
				{
					case State.Charging: prevcooldown = stats.charge * coef; newcooldown = stats.charge; break;
					case State.Recovering: prevcooldown = stats.recover * coef; newcooldown = stats.recover; break;
					default: prevcooldown = stats.attack_idle * coef; newcooldown = stats.attack_idle; break;
				}
				// The fraction is clamped to 0..1, so the result never exceeds a full phase or
				// goes negative.
				cooldown = newcooldown * Math.Max(0, Math.Min(1, cooldown / prevcooldown));
			}
		}
		
		/// <summary>
		/// FindEnemy runs first on every tick, even while stunned, so the target stays current.
		/// Stun or a powerup attack returns before cooldown is decremented, so the phase timer is
		/// frozen for that time.
		/// </summary>
		public override void Update(float deltaTime)
		{
			FindEnemy();
			if (gameObject.stunCooldown > 0 || (powerup != null && powerup.Attacking))
            {
                AbortAttack();
                return;
            }
			
			var stats = gameObject.Stats;
			cooldown -= deltaTime;
			switch(state)
			{
				case State.Idle:
					if(enemy != null && cooldown <= 0)
					{
						// The automatic power gets first claim on an auto attack; when
						// OnAutoAttack deploys, no normal charge starts and the state stays Idle.
						if(automatic == null || !automatic.OnAutoAttack())
							Charge();
					}
				break;
				// State stays Continuous while the enemy exists. The cooldown only wraps back to
				// recover; it does not end the phase.
				case State.Continuous:
					if(enemy != null)
					{
						ContinuousDamage();
					}
					else
					{
						AbortAttack();
					}
					if(cooldown <= 0)
						cooldown = stats.recover;
				break;
				// Cooldown is set to recover before PerformAttack moves to Recovering. If the
				// enemy was lost, the unit goes Idle instead but still waits out that recover
				// time.
				case State.Charging:
					if(cooldown <= 0)
					{
						cooldown = stats.recover;
						if(enemy != null)
							PerformAttack();
						else
							AbortAttack();
					}
				break;
				// A full discrete cycle therefore lasts charge + recover + attack_idle seconds.
				case State.Recovering:
					if(cooldown <= 0)
					{
						state = State.Idle;
						cooldown = stats.attack_idle;
						gameObject.DispatchEvent("OnViewAttackIdle");
					}
				break;
			}
		}
		
		/// <summary>
		/// The idle view event fires only on a real state change. The cooldown is left as it was,
		/// so a unit resumes after the remaining wait.
		/// </summary>
		public void AbortAttack()
		{
			var old = state;
			state = State.Idle;
			if(old != State.Idle)
				gameObject.DispatchEvent("OnViewAttackIdle");
		}
		
		/// <summary>
		/// A walking unit uses range minus hysteresis for both keeping and finding targets.
		/// Example: range 5, hysteresis 0.5: while walking a target must be within 4.5, and once
		/// the unit stops it keeps that target out to 5.
		/// </summary>
		private float MoveRange(Messages.UnitStats stats)
		{
			return move != null && move.Walking ? stats.range - stats.hysteresis : stats.range;
		}
		
		/// <summary>
		/// Projectile attack when projectile_params is set, otherwise melee; either way the unit
		/// then recovers. Update only calls this with a non-null enemy.
		/// </summary>
		void PerformAttack()
		{
			var stats = gameObject.Stats;
			if(stats.projectile_params != null)
				ProjectileAttack();
			else
				MeleeAttack();
			state = State.Recovering;
		}
		
		/// <summary>
		/// Hit damage is dps times attack_rate. For example, dps 20 and attack_rate 1.5 give 30
		/// physical damage, and magic_dps is scaled the same way.
		/// </summary>
		void MeleeAttack()
		{
			var stats = gameObject.Stats;
			if(haveAreaAttack)
			{
				// The area is centred on the target's position, not on the attacker's.
				AreaAttack(enemy.posx);
			}
			else
			{
				var hit = stats.hitParams.Copy();
				hit.damage = stats.attack_rate * stats.dps;
				hit.magic_damage = stats.attack_rate * stats.magic_dps;
				var context = new AttackContext(gameObject, enemy, simulation, hit);
				GameUtils.AttackUnit(context, true);
			}
			// The attack event carries the target's position and lane; the deploy event that
			// follows carries the attacker's own.
			var attackEvent = new ViewEventArgs();
			attackEvent.type = "OnViewAttack";
			attackEvent.target = enemy;
			attackEvent.position = enemy.posx;
			attackEvent.lane = enemy.lane;
			gameObject.DispatchEvent(attackEvent);
	        var deployEvent = new ViewEventArgs();
	        deployEvent.type = "OnViewDeploy";
	        deployEvent.position = gameObject.posx;
	        deployEvent.target = gameObject;
	        deployEvent.lane = gameObject.lane;
	        gameObject.DispatchEvent(deployEvent);
	        deployEvent.parameters = new Dictionary<string, float>() { { "elasticTarget", 0 } };
		}
		
		/// <summary>
		/// Builds a ProjectileConfig that does the same damage as melee and hands it to the sibling
		/// ProjectileComponent aimed at enemy. The influence id is the unit name plus "Proj", and
		/// it affects all object types on the enemy side.
		/// </summary>
		void ProjectileAttack()
		{
			var stats = gameObject.Stats;
			ProjectileConfig c = default(ProjectileConfig);
			c.parameters = stats.projectile_params.Copy();
			c.hitParams = stats.hitParams.Copy();
			c.hitParams.damage = stats.attack_rate * stats.dps;
			c.hitParams.magic_damage = stats.attack_rate * stats.magic_dps;
			c.powerId = stats.name;
			c.statModifiers = stats.statModifiers;
			c.influence = new Messages.Influence();
			c.influence.id = stats.name+"Proj";
			c.influence.side = InfluenceSide.Enemy;
			c.influence.type = stats.areaAttack == null ? InfluenceType.Single : InfluenceType.Area;
			c.influence.units = GameObjectType.All;
			
			// With shove_to_distance, the projectile pushes toward a fixed point: the attacker's
			// posx plus shove_amount scaled by GameUtils.SpeedFactor for this object.
			if(c.hitParams.shove_to_distance)
			{
				c.shoveToTarget = true;
				c.shoveTarget = gameObject.posx + GameUtils.SpeedFactor(gameObject)* c.hitParams.shove_amount;
			}
			else
			{
				c.shoveToTarget = false;
			}

			// With an area attack the radius comes from stats. Without one, the influence is
			// limited to a count of 1 within radius 1.
			if (stats.areaAttack != null)
			{
				c.influence.type = InfluenceType.Area;
				c.influence.radius = stats.areaAttack.radius;
			}
			else
			{
				c.influence.type = InfluenceType.Area;
				c.influence.count = 1;
				c.influence.radius = 1;
			}
			
			gameObject.ProjectileComponent.Attack(enemy, PowerType.None, c, 0, true);
		}
		
		/// <summary>
		/// Hits every living foe within radius of center, nearest to the attacker first. The first
		/// gets first% of the damage and the rest get others%. Damage is truncated to int before
		/// the percentages: attack_rate 1 and dps 25.7 give 25, so with first 100 and others 50 the
		/// hits are 25, 12.5, 12.5 and so on.
		/// </summary>
		public void AreaAttack(float center)
		{
			var stats = gameObject.Stats;
			var enemies = FindAreaEnemies(center).OrderBy(o => Math.Abs(o.posx - gameObject.posx)).ToList();
			int damage = (int)(stats.attack_rate* stats.dps);
			int magicDamage = (int)(stats.attack_rate* stats.magic_dps);
			for (int i = 0; i < enemies.Count(); i++)
			{
				float d = i == 0 ? damage * (stats.areaAttack.first / 100f) : damage * (stats.areaAttack.others / 100f);
				float md = i == 0 ? magicDamage * (stats.areaAttack.first / 100f) : magicDamage * (stats.areaAttack.others / 100f);
		
				var hit = stats.hitParams.Copy();
				hit.damage = d;
				hit.magic_damage = md;
				var context = new AttackContext(gameObject, enemies.ElementAt(i), simulation, hit);
				GameUtils.AttackUnit(context, true);
			}
		}
		
		/// <summary>
		/// Uses Simulation.FIXED_DELTA, not the deltaTime Update received, so each tick deals dps ×
		/// FIXED_DELTA whatever step length was passed.
		/// </summary>
		void ContinuousDamage()
		{
			var stats = gameObject.Stats;
			var hit = stats.hitParams.Copy();
			hit.damage = stats.dps * Simulation.FIXED_DELTA;
			hit.magic_damage = stats.magic_dps * Simulation.FIXED_DELTA;
			var context = new AttackContext(gameObject, enemy, simulation, hit);
			GameUtils.AttackUnit(context, true);
		}
		
		/// <summary>
		/// Continuous units skip Charging and go straight to Continuous. The cooldown is loaded
		/// with charge in both cases.
		/// </summary>
		void Charge()
		{
			var stats = gameObject.Stats;
			state = stats.continuous ? State.Continuous : State.Charging;
			cooldown = stats.charge;
			gameObject.DispatchEvent("OnViewCharge", enemy);
		}
		
		/// <summary>
		/// Keeps the current enemy while it stays in range. If that enemy is a tower, an invoker,
		/// or at least the retargetting distance away, it looks for a candidate within that
		/// distance and switches only to one that ClosestRule weights strictly lower. With no valid
		/// enemy, it picks the best by ClosestRule across the full range. Invokers may target any
		/// lane.
		/// </summary>
		void FindEnemy()
		{
			var range = MoveRange(gameObject.Stats);
			var anyLane = gameObject.type == GameObjectType.Invoker;
			if (enemy != null && GameUtils.IsEnemyInRange(simulation.globals, enemy, gameObject, range, anyLane))
			{
			    // Capped at range, so retargetting never reaches farther than normal targeting.
			    float retargettingDistance = Math.Min(simulation.globals.Get("RETARGETTING_DISTANCE"), range);
			    if (
			        enemy.type == GameObjectType.Tower ||
			        enemy.type == GameObjectType.Invoker ||
			        Math.Abs(enemy.posx - gameObject.posx) >= retargettingDistance)
			    {

			        float weight = InfluenceHelper.ClosestRule(enemy, gameObject.posx);
			        float newWeight;
			        var newEnemy = GameUtils.FindEnemiesInRange(simulation.globals, simulation.GetObjects(), gameObject, retargettingDistance, anyLane)
			            .FirstInOrder(o => InfluenceHelper.ClosestRule(o, gameObject.posx), out newWeight);
			        // The strict comparison means ties keep the current target.
			        if (newEnemy != null && newWeight < weight)
			            enemy = newEnemy;
			    }
			}
			else
            {
                enemy = GameUtils.FindEnemiesInRange(simulation.globals, simulation.GetObjects(), gameObject, range, anyLane).FirstInOrder(o => InfluenceHelper.ClosestRule(o, gameObject.posx));
			}
			// Keeps enemyID in step with enemy for GetState and PostLoad.
			enemyID = enemy == null ? -1 : enemy.gameObjectId;
		}


	    /// <summary>
	    /// Distance is measured on posx only and includes the radius edge; lane is not compared.
	    /// </summary>
	    IEnumerable<GameObject> FindAreaEnemies(float center)
		{
			return PotentialTargets().Where(o => Math.Abs(center - o.posx) <= gameObject.Stats.areaAttack.radius);
		}
		
		IEnumerable<GameObject> PotentialTargets()
		{
			return simulation.GetObjects().Where(o => o.team != gameObject.team && o.health > 0);
		}

	    /// <summary>
	    /// Drops to Idle without dispatching OnViewAttackIdle, unlike AbortAttack. It returns
	    /// whether an attack was in progress.
	    /// </summary>
	    internal bool Interrupt()
	    {
	        if (Attacking)
	        {
	            state = State.Idle;
	            return true;
	        }
	        return false;
	    }
	}

    /// <summary>
    /// Base for pickup objects. A claim moves the bonus to the claimer's team and owner, announces
    /// it, and then either fires the bonus's own active power or removes the bonus. Subclasses add
    /// their own saved state through GetStateImpl and SetStateImpl.
    /// </summary>
    public abstract class BonusComponent : Component
    {
        protected int claimerId;
        protected Simulation simulation;
        protected GameObject gameObject;

        public BonusComponent(Simulation simulation, GameObject gameObject)
        {
            this.simulation = simulation;
            this.gameObject = gameObject;
        }

        protected bool claimed
        {
            get;
            private set;
        }
        public bool Claimed
        {
            get { return claimed; }
        }

        /// <summary>
        /// Team and owner change before the event and the power charge, so the power is charged
        /// while the bonus already belongs to the claimer's side. When the bonus has a
        /// PowerupComponent, the claimer must have one as well, since its playerId is read.
        /// </summary>
        protected void Activate(GameObject claimer, Dictionary<string, float> viewParameters = null)
        {
            claimed = true;
            claimerId = claimer.gameObjectId;
            gameObject.team = claimer.team;
            gameObject.owner = claimer.owner;

            ViewEventArgs activation = new ViewEventArgs();
            activation.type = "OnViewBonusActivate";
            activation.target = claimer;
            activation.powerType = PowerType.Active;
            activation.position = gameObject.posx;
            activation.lane = gameObject.lane;
            activation.parameters = viewParameters;
            gameObject.DispatchEvent(activation);

            PowerupComponent powerup = gameObject.PowerupComponent;
            if (powerup != null)
            {
                powerup.playerId = claimer.PowerupComponent.playerId;
                powerup.Charge(PowerType.Active);
                powerup.mustDieAfterPowerup = true;
            }
            else
            {
                // Without its own power, the bonus is removed at once through OnUnitDied, with no
                // attacker and an empty hit.
                GameUtils.OnUnitDied(new AttackContext(null, gameObject, simulation, new Messages.HitParams()));
            }
        }

        #region ujsonSerializable

        protected virtual void GetStateImpl(Messages.GameObjectState s)
        {
        }

        protected virtual void SetStateImpl(Messages.GameObjectState s)
        {
        }

        public override void SetState(Messages.GameObjectState s)
        {
            claimed = s.bonusState.claimed;
            claimerId = s.bonusState.claimerId;
            SetStateImpl(s);
        }

        /// <summary>
        /// bonusState is created before GetStateImpl so subclasses can write their fields into it.
        /// </summary>
        public override void GetState(Messages.GameObjectState s)
        {
            s.bonusState = new Messages.BonusComponentState();
            s.bonusState.claimed = claimed;
            s.bonusState.claimerId = claimerId;
            GetStateImpl(s);
        }

        #endregion

        #region Bonus life cycle

        /// <summary>
        /// Default: the bonus takes no damage from an attack.
        /// </summary>
        internal virtual void OnAttacked(AttackContext context, out float damageDone, out float magicDamageDone)
        {
            damageDone = 0;
            magicDamageDone = 0;
        }

        #endregion
    }
    /// <summary>
    /// Holds health, stun time and evasion time for an object, and applies per-second regeneration
    /// or burning from its stats.
    /// </summary>
    public class LivingComponent : Component
    {
        GameObject gameObject;
        Simulation simulation;
        public float health;
        public float evasionTime;
        public UnitType unitType;
        /// <summary>
        /// Seconds of stun left; any value above 0 means stunned.
        /// </summary>
        public float stunCooldown = 0;

        public LivingComponent(GameObject gameObject, Simulation simulation, float health = 0, UnitType unitType = UnitType.None)
        {
            this.health = health;
            this.unitType = unitType;
            this.gameObject = gameObject;
            this.simulation = simulation;
        }

        public override void SetState(Messages.GameObjectState s)
        {
            health = s.livingState.health;
            stunCooldown = s.livingState.stunCooldown;
            evasionTime = s.livingState.evasionTime;
        }

        public override void GetState(Messages.GameObjectState s)
        {
            s.livingState = new Messages.LivingComponentState();
            s.livingState.health = health;
            s.livingState.stunCooldown = stunCooldown;
            s.livingState.evasionTime = evasionTime;
        }

        /// <summary>
        /// Evasion and stun both count down and are clamped at 0. OnViewStunnedEnd fires once, on
        /// the tick the stun reaches 0.
        /// </summary>
        public override void Update(float deltaTime)
        {
            Messages.UnitStats stats = gameObject.Stats;

            bool wasStunned = stunCooldown > 0;
            evasionTime = Math.Max(0, evasionTime - deltaTime);
            if (wasStunned)
            {
                stunCooldown = Math.Max(0, stunCooldown - deltaTime);
                if (stunCooldown <= 0)
                {
                    gameObject.DispatchEvent("OnViewStunnedEnd", gameObject);
                }
            }

            if (health > 0)
            {
                // A negative hp_regen burns even at full health; a positive one heals only below
                // max hp.
                if (stats.hp_regen < 0 || (health < stats.hp && stats.hp_regen > 0))
                {
                    // Example: hp_regen -2 and deltaTime 0.5 give heal -1, sent as 1 point of
                    // damage that does not pierce shields. This method does not cap a heal at max
                    // hp.
                    float heal = stats.hp_regen * deltaTime;
                    Logger.Log(String.Format("[#{3}] Unit {0} {2} for {1} HP", gameObject.gameObjectId, heal, heal > 0 ? "regenerated" : "burns", simulation.GetFrame()), Logger.Level.Medium);
                    var hp_change = new Messages.HitParams();
                    if (heal > 0)
                        hp_change.heal = heal;
                    else
                    {
                        hp_change.shield_piercing = false;
                        hp_change.damage = -heal;
                    }
                    GameUtils.AttackUnit(new AttackContext(null, gameObject, simulation, hp_change), true);
                }
            }
        }

        public void Stun(float time, GameObject byWho, bool shove)
        {
            // A shorter stun never cuts an existing longer one. The event still reports the
            // requested time, not the remaining time.
            stunCooldown = Math.Max(stunCooldown, time);
            gameObject.Interrupt();
            var stunEvent = new ViewEventArgs();
            stunEvent.type = "OnViewStunnedBegin";
            stunEvent.target = byWho;
            stunEvent.parameters = new Dictionary<string, float>();
            stunEvent.parameters["shove"] = shove ? 1.0f : 0;
            stunEvent.parameters["time"] = time;
            gameObject.DispatchEvent(stunEvent);
        }

        /// <summary>
        /// The first harmful hit aimed at this object while evading spends the whole evasion. The
        /// hit's fields are zeroed in place in the context, so later processing of that same
        /// context sees a harmless hit.
        /// </summary>
        internal void OnAttacked(AttackContext context)
        {
            if (context.enemy == gameObject && evasionTime > 0 && IsHarmful(context))
            {
                evasionTime = 0;
                DispatchEvasionEnd();
                context.hitParams.damage = 0;
                context.hitParams.magic_damage = 0;
                context.hitParams.stun_time = 0;
                context.hitParams.shove_speed = 0;
                Logger.Log(String.Format("{0}({1}) evaded a harmful attack", gameObject.Stats.name, gameObject.gameObjectId), Logger.Level.Medium);
            }
        }

        /// <summary>
        /// Returns true at the first harmful modifier and spends the evasion. It returns false,
        /// leaving evasion untouched, when not evading or when no modifier is harmful.
        /// </summary>
        internal bool EvadeModifiers(IEnumerable<Messages.StatModifier> modifiers)
        {
            if (evasionTime > 0)
            {
                foreach (var mod in modifiers)
                {
                    if (IsHarmful(mod))
                    {
                        evasionTime = 0;
                        DispatchEvasionEnd();
                        Logger.Log(String.Format("{0}({1}) evaded an attack with bad {2}", gameObject.Stats.name, gameObject.gameObjectId, mod.sum > 0 ? mod.field + ":" + mod.sum : mod.field + ":" + mod.factor + "%"), Logger.Level.Medium);
                        return true;
                    }
                }
            }
            return false;
        }

        void DispatchEvasionEnd()
        {
            var evadeEvent = new ViewEventArgs();
            evadeEvent.type = "OnViewEvadeEnd";
            gameObject.DispatchEvent(evadeEvent);
        }

        bool IsHarmful(Messages.StatModifier mod)
        {
            // A negative sum or factor counts as harmful, but for attack_speed the sense is
            // inverted: a factor of -20 on attack_speed is not harmful, while +20 is.
            bool harmful = mod.sum < 0 || mod.factor < 0;
            return mod.field != "attack_speed" ? harmful : !harmful;
        }

        bool IsHarmful(AttackContext context)
        {
            // Magic damage counts only when magic_resistance is below 1; any stun, shove amount or
            // shove speed counts as well.
            return
                context.hitParams.damage > 0 ||
                (context.hitParams.magic_damage > 0 && gameObject.Stats.magic_resistance < 1) ||
                (context.hitParams.stun_time > 0 || context.hitParams.shove_amount != 0) ||
                (context.hitParams.shove_speed != 0);
        }

        internal void Evade(float time, GameObject byWho)
        {
            // Keeps the longer of the existing and new evasion times.
            evasionTime = Math.Max(evasionTime, time);
            Logger.Log(String.Format("{0}({1}) applied an evasion on {2}({3}) for {4}s", gameObject.Stats.name, gameObject.gameObjectId, byWho.Stats.name, byWho.gameObjectId, time), Logger.Level.Medium);
            var evadeEvent = new ViewEventArgs();
            evadeEvent.type = "OnViewEvadeBegin";
            evadeEvent.target = byWho;
            evadeEvent.parameters = new Dictionary<string, float>();
            evadeEvent.parameters["time"] = time;
            gameObject.DispatchEvent(evadeEvent);
        }
    }

    /// <summary>
    /// Fires an automatic power when a trigger expression string evaluates above 0. A trigger
    /// containing "autoattack" is checked only when AttackComponent is about to auto attack, and
    /// its cooldown starts ticking only after the first such check. Any other trigger is checked in
    /// each Update, with the cooldown running from the start.
    /// </summary>
    public class AutomaticComponent : Component
    {
        private bool attack;
        private bool attacked;
        private GameObject gameObject;
        private Simulation simulation;
        private PowerupComponent powerupComponent;
        private AttackComponent attackComponent;
        private Messages.UnitPower automatic;
        private float cooldown;
        private bool deployOnAutoAttack;
        private float timeSinceLastAttack;
        private MoveComponent moveComponent;
        private bool cooldownActive;
        private bool once;

        public AutomaticComponent(GameObject gameObject, Simulation simulation, Messages.UnitPower automatic)
        {
            this.gameObject = gameObject;
            this.simulation = simulation;
            this.automatic = automatic;

            deployOnAutoAttack = automatic.trigger.ToLower().Contains("autoattack");
            cooldownActive = !deployOnAutoAttack;
        }
        
        /// <summary>
        /// Update uses attackComponent and powerupComponent without null checks, so the object
        /// needs both.
        /// </summary>
        public override void Start()
        {
            powerupComponent = gameObject.PowerupComponent;
            attackComponent = gameObject.AttackComponent;
            moveComponent = gameObject.MoveComponent;
            cooldown = automatic.cooldown;
        }

        /// <summary>
        /// timeSinceLastAttack resets to 0 on every tick where either the attack or the powerup
        /// component is attacking.
        /// </summary>
        public override void Update(float deltaTime)
        {
            if (cooldownActive) cooldown -= deltaTime;

            if (!attackComponent.Attacking && !powerupComponent.Attacking)
            {
                timeSinceLastAttack += deltaTime;
            } else
            {
                timeSinceLastAttack = 0;
            }
            // Deployment needs the cooldown strictly below 0. The trigger is evaluated last, so
            // thanks to short-circuiting the onAttack flags are cleared only when the earlier
            // conditions pass.
            if (!powerupComponent.Attacking && !Retreating && cooldown < 0 && !deployOnAutoAttack && TriggerConditionMeet(automatic.trigger) )
            {
                Deploy();
            }

        }

        /// <summary>
        /// Records that this object dealt or received an attack since the last trigger evaluation.
        /// </summary>
        public void OnAttack(AttackContext context)
        {
            if (context.attacker == gameObject)
            {
                attack = true;
            }

            if (context.enemy == gameObject)
            {
                attacked = true;
            }
        }

        /// <summary>
        /// Called from AttackComponent when it is ready to charge. "autoattack" is replaced by "1"
        /// so that term counts as satisfied. Returning true tells the caller to skip its own
        /// Charge.
        /// </summary>
        public bool OnAutoAttack()
        {
            if (!deployOnAutoAttack) return false;

            cooldownActive = true;

            if (cooldown < 0 && !Retreating && TriggerConditionMeet(automatic.trigger.Replace("autoattack", "1")))
            {
                Deploy();
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Resets the cooldown and sets once, so the "once" term reads 0 from then on.
        /// </summary>
        private void Deploy()
        {
            powerupComponent.Charge(PowerType.Automatic);
            cooldown = automatic.cooldown;
            once = true;
        }

        /// <summary>
        /// Replaces named terms with numbers and passes the text to MathEvaluator, where a result
        /// above 0 means met. Values use two decimals with the invariant culture, so
        /// "enemyDistance&lt;3" with a foe 2.5 away becomes "2.50&lt;3".
        /// </summary>
        public bool TriggerConditionMeet(string trigger)
        {
            if (trigger.Contains("enemyDistance")) {
                trigger = trigger.Replace("enemyDistance", NearestEnemyDistance().ToString("0.00", CultureInfo.InvariantCulture));
            }
            if (trigger.Contains("timeSinceLastAttack"))
            {
                trigger = trigger.Replace("timeSinceLastAttack", timeSinceLastAttack.ToString("0.00", CultureInfo.InvariantCulture));
            }
            if (trigger.Contains("notEvading"))
            {
                trigger = trigger.Replace("notEvading", gameObject.LivingComponent != null && !(gameObject.LivingComponent.evasionTime > 0) ? "1" : "0");
            }
            if (trigger.Contains("once"))
            {
                trigger = trigger.Replace("once", !once ? "1" : "0");
            }

            // "onAttacked" must be replaced before "onAttack", because the shorter name is its
            // prefix. In the other order "onAttacked" would become "1ed".
            trigger = trigger.Replace("onAttacked", !attacked ? "0" : "1");
            trigger = trigger.Replace("onAttack", !attack ? "0" : "1");

            // Flags are cleared on every evaluation, whether or not the condition is met.
            attack = false;
            attacked = false;
            return InGame.Utils.MathEvaluator.Evaluate(trigger) > 0;
        }

        private float NearestEnemyDistance()
        {
            var target = InfluenceHelper.FindClosestEnemy(simulation, automatic.influence, gameObject);
            // No target counts as a full lane length away.
            return target == null ? simulation.globals.laneLength : Math.Abs(target.posx - gameObject.posx);
        }

        public override void SetState(Messages.GameObjectState state)
        {
            cooldown = state.automaticState.cooldown;
            timeSinceLastAttack = state.automaticState.timeSinceLastAttack;
            attacked = state.automaticState.attacked;
            attack = state.automaticState.attack;
            cooldownActive = state.automaticState.cooldownActive;
            once = state.automaticState.once; 
        }

        public override void GetState(Messages.GameObjectState s)
        {
            s.automaticState = new Messages.AutomaticComponentState();
            s.automaticState.cooldown = cooldown;
            s.automaticState.timeSinceLastAttack = timeSinceLastAttack;
            s.automaticState.attacked = attacked;
            s.automaticState.attack = attack;
            s.automaticState.cooldownActive = cooldownActive;
            s.automaticState.once = once;
        }

        private bool Retreating
        {
            // False when the object has no MoveComponent.
            get { return moveComponent != null && moveComponent.Retreating; }
        }
    }

	/// <summary>
	/// Per-team mana pool capped at MAX_MANA, refilled by the summed mana_reload_rate of every team
	/// object that has stats. Supercharge is earned from kills, capped at the cost of the active
	/// power, and gained only while that power can be deployed.
	/// </summary>
	public class ManaComponent : Component
	{
        private Simulation simulation;
        private GameObject gameObject;
        private float manaReloadMultiplier = 1f;

		const float MAX_MANA = 4f;
		
		private float mana;
		private float maxSuperCharge;
		private float superCharge;
        
        public ManaComponent(Simulation simulation, GameObject gameObject, Messages.UnitDescription description)
        {
            this.simulation = simulation;
            this.gameObject = gameObject;
            // With no active power the cap is 0, so supercharge stays at 0.
            maxSuperCharge = description.active != null ? description.active.cost : 0;
        }

        public override void Update(float deltaTime)
        {
            if (mana < MAX_MANA)
            {
                // Example: three team units at 0.25 each, multiplier 1 and deltaTime 0.1 add 0.075
                // mana.
                float mana_increase = simulation.GetObjectsOfTeam(gameObject.team).Where(u => u.Stats != null).Sum(u=>u.Stats.mana_reload_rate);

                IncreaseMana(mana_increase * manaReloadMultiplier * deltaTime);
            }
        }

        #region ujsonSerializable
        public override void SetState(Messages.GameObjectState s)
        {
            mana = s.manaState.mana;
            superCharge = s.manaState.superCharge;
            manaReloadMultiplier = s.manaState.manaReloadMultiplier;
        }
        
        public override void GetState(Messages.GameObjectState s)
        {
            s.manaState = new Messages.ManaComponentState();
            s.manaState.mana = mana;
            s.manaState.superCharge = superCharge;
            s.manaState.manaReloadMultiplier = manaReloadMultiplier;
        }
        #endregion

        #region MANA&SUPERCHARGE
		
		public float Mana
		{
			get { return mana; }
		}
		
		public float SuperCharge
		{
			get { return superCharge; }
		}
		
		/// <summary>
		/// All-or-nothing: a request larger than the pool returns false and leaves mana unchanged.
		/// </summary>
		internal bool DrainMana(float amount)
		{
			if(amount > mana)
				return false;
			mana = Math.Max(0, mana-amount);
			return true;
		}
		
		internal bool DrainSuperCharge(float amount)
		{
			if(amount > superCharge)
				return false;
			superCharge = Math.Max(0, superCharge - amount);
			return true;
		}
		
		public void IncreaseMana(float amount)
		{
			mana = Math.Min(MAX_MANA, mana+amount);
		}
		
		/// <summary>
		/// Ignored while SuperChargeEnabled is false; otherwise capped at maxSuperCharge.
		/// </summary>
		void IncreaseSuperCharge(float amount)
		{
			if(SuperChargeEnabled)
			{
				superCharge = Math.Min(maxSuperCharge, superCharge+amount);
				Logger.LogInfo(String.Format("[#{3,0000}] Team {2} got {0} supercharge -> {1}", amount, superCharge, gameObject.team, simulation.GetFrame()), Logger.Level.Medium);
			}
		}

		internal void SetReloadMultiplier(float manaReloadMultiplier) {
			this.manaReloadMultiplier = manaReloadMultiplier;
		}
#endregion

#region MANAPLAY
		/// <summary>
		/// Pays mana for each tenth of the enemy invoker's max hp crossed by this hit. Example: hp
		/// 1000 gives tenths of 100; going from 950 (9) to 720 (7) pays twice the
		/// MANA_ON_INVOKER_TENTH_FRACTION_DESTROY value.
		/// </summary>
		internal void OnDamagedEnemyUnit(AttackContext context, float prevHP)
		{
			var enemy = context.enemy.LivingComponent;
			if (context.enemy.type == GameObjectType.Invoker && enemy != null)
			{
				var hp = context.enemy.Stats.hp / 10;
				var prev = (int)(prevHP / hp);
				var now = (int)(enemy.health / hp);
				if (prev > now)
					IncreaseMana((prev - now) * context.simulation.globals.Get("MANA_ON_INVOKER_TENTH_FRACTION_DESTROY"));
			}
		}

	    /// <summary>
	    /// Rewards by the type of the destroyed object, with UnitType.Unit4 paid at titan rates;
	    /// other types give nothing. Unit kills also add extra supercharge for each unit type on
	    /// cooldown in this team's invoker summoners. Example: 2 types on cooldown with an extra of
	    /// 5 add 10.
	    /// </summary>
	    internal void OnDestroyEnemyUnit(AttackContext context)
		{
			switch(context.enemy.type)
			{
				case GameObjectType.Tower:
					IncreaseMana(context.simulation.globals.Get("MANA_ON_TOWER_DESTROY"));
					IncreaseSuperCharge(context.simulation.globals.Get("SUPERCHARGE_ON_KILL_TOWER"));
				break;
				case GameObjectType.Minion:
					IncreaseMana(context.simulation.globals.Get("MANA_ON_MINION_DESTROY"));
					IncreaseSuperCharge(context.simulation.globals.Get("SUPERCHARGE_ON_KILL_MINION"));
				break;
				case GameObjectType.Unit:
					IncreaseMana(context.simulation.globals.Get(context.enemy.unitType == UnitType.Unit4 ? "MANA_ON_TITAN_DESTROY" : "MANA_ON_UNIT_DESTROY"));
					IncreaseSuperCharge(context.simulation.globals.Get(context.enemy.unitType == UnitType.Unit4 ? "SUPERCHARGE_ON_KILL_TITAN" : "SUPERCHARGE_ON_KILL_UNIT"));
					// The extra is skipped once supercharge is already full or supercharge is
					// disabled.
					if(superCharge < maxSuperCharge && SuperChargeEnabled)
					{
						int dead = 0;
						foreach (var c in simulation
							.GetObjects()
							.Where(o => o.unitType == UnitType.Invoker && o.team == gameObject.team && o.SummonerComponent != null)
							.Select(i => i.SummonerComponent))
						{
							foreach (var v in Enum.GetValues(typeof(UnitType)))
							{
								dead += c.HasCooldown((UnitType) v) ? 1 : 0;
							}
						}
						IncreaseSuperCharge(dead * context.simulation.globals.Get("SUPERCHARGE_EXTRA_PER_DEAD"));
					}
				break;
			}
		}
#endregion
		
		/// <summary>
		/// Depends on the object's PowerupComponent; without one, supercharge is never gained.
		/// </summary>
		public bool SuperChargeEnabled
		{
			get {return gameObject.PowerupComponent != null && gameObject.PowerupComponent.CanDeployActive(); }
		}
	}
}
