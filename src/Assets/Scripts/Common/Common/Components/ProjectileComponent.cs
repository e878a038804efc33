/*
 * Moves a unit's attack projectiles along a lane each frame and deploys their hit on impact. A
 * Projectile advances by its speed, or toward its target when following, and flags itself for
 * destruction when it hits or leaves the lane; in ride mode it carries its owner along.
 * ProjectileComponent fires projectiles through the Attack overloads and updates them. It keeps
 * finished ones in a dead pool keyed by config.id, so a projectile with the same id, whether asked
 * for again by GetProjectile or restored by SetState, reuses the same object. When a ridden
 * projectile dies, the unit's move and powerup components are told.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Messages;

namespace Common
{
    /// <summary>
    /// A struct, so Attack fills in its own copy and the caller's value is untouched.
    /// </summary>
    public struct ProjectileConfig
    {
        public int id;
        public string powerId;
        public ProjectileParams parameters;
        public HitParams hitParams;

		/// <summary>
		/// Impact follows the target unit while one is set, and otherwise uses the fixed targetPos
		/// and targetLane.
		/// </summary>
		public float ImpactPosition { get { return target != null ? target.posx : targetPos; } }
		public int ImpactLane { get { return target != null ? target.lane : targetLane; } }
        public float startPos;
        public float targetPos;
		public bool shoveToTarget;
		public float shoveTarget;
        public int targetLane;
        public GameObject target;
        public PowerType powerType;
        public List<string> statModifiers;
		public Influence influence;
		public float reach;	// Extra area added to impact area in powerup deployment and by move components in ride mode
    }

    class Projectile
    {
        public ProjectileConfig config;

        GameObject gameObject;
        Simulation simulation;

        /// <summary>
        /// Position along the lane; SetState and GetProjectile overwrite it on restore or reuse.
        /// </summary>
        public float posx;
        public bool shouldDestroy;

        public Projectile(ProjectileConfig config, GameObject unit, Simulation simulation)
        {
			this.config = config;
			// The sign change below is made on the result of Copy(), not on the parameters object
			// passed in.
			this.config.parameters = this.config.parameters.Copy ();
            this.posx = config.startPos;

            // A target behind the start position makes speed negative, so all later movement runs
            // toward the target.
            if (System.Math.Sign(config.targetPos - this.posx) < 0)
            {
                this.config.parameters.speed *= -1;
            }

            this.gameObject = unit;
            this.simulation = simulation;
        }

        public void Update(float deltaTime)
        {
            // calculate next position
            float nextPos = 0;
            // Read every frame, so a moving target is tracked; the lane is held as a float here
            // and cast back for CalculateImpact.
            float targetPos = config.ImpactPosition, targetLane = config.ImpactLane;
            // Following projectiles stop exactly at the target; others keep flying at constant
            // speed.
            if (config.parameters.follow)
            {
                nextPos = MoveTowards(this.posx, targetPos, config.parameters.speed * deltaTime);
            }
            else
            {
                nextPos = this.posx + config.parameters.speed * deltaTime;
            }

			// Check for impact
			bool impact = CalculateImpact(simulation, ref nextPos, targetPos, (int)targetLane, deltaTime);

			// Update positions
			this.posx = nextPos;

			// Update unit position if it's local (Ride mode)
			if(config.parameters.ride)
			{
				Logger.Log(string.Format("[#{0}] unit {1} rides projectile {2}: {3}->{4}",
			                 simulation.GetFrame(), gameObject.gameObjectId, config.id, gameObject.posx, posx),
			           Logger.Level.Paranoid);

				// The riding unit is moved to the projectile's position every frame.
				gameObject.posx = posx;
			}

			// Impact is checked before bounds; positions run from -laneLength/2 to laneLength/2,
			// and leaving that span destroys the projectile without a hit.
			if (impact)
            {
                Impact();
                shouldDestroy = true;
            }
            else if (Math.Abs(this.posx) > simulation.globals.laneLength / 2)
            {
				// Destroy projectile
				Logger.Log(string.Format(!config.parameters.ride ? 
				                         "[#{0}] Projectile out of bounds {1} from unit {3}({2}) aiming {4} - posx={5}" : 
				                         "[#{0}] Charge out of bounds {1} from unit {3}({2}) aiming {4} - posx={5}",
                    simulation.GetFrame(), config.id, gameObject.gameObjectId, gameObject.Stats.name, 
					config.target != null ? string.Format("unit {1}({0})", config.target.gameObjectId, config.target.Stats.name) : 
					string.Format("position {0}", config.targetPos), this.posx), Logger.Level.Medium);

                shouldDestroy = true;
            }
        }

		private bool CalculateImpact(Simulation simulation, ref float nextPos, float targetPos, int targetLane, float deltaTime)
		{
			// Always 0, so it adds nothing to the impact range.
			int frontier = 0;
			int direction = Math.Sign(config.parameters.speed);
			// Impact means the target lies between the current position and the next position
			// pushed forward by reach, and sits either in the common zone or on the lane first
			// aimed at. Example: posx 0, nextPos 2, reach 1 and positive speed give the range
			// 0..3, so a target at 2.5 hits; since 2.5 - 2 is under 1, nextPos is pulled back to
			// 1.5, one reach short of the target.
			float extraReach = config.reach;

			// Impact condition
			bool impact = inRange(targetPos, this.posx, nextPos + extraReach * direction + frontier) && 
				(GameUtils.CommonZone(simulation.globals, targetPos) || targetLane == config.targetLane); 
			
			// Adjust next position to target
			if(impact && direction * (targetPos - nextPos) < extraReach)
			{
				// Reduce next position to minimum touch distance
				nextPos = targetPos - direction * extraReach;
			}

			return impact;
		}

        private void Impact()
        {
			Logger.Log(string.Format(!config.parameters.ride ? "[#{0}] Projectile {1} from unit {3}({2}) impacts {4}" : "[#{0}] Minion {3}({2}) rammed into {4} as projectile {1}",
                simulation.GetFrame(), config.id, gameObject.gameObjectId, gameObject.Stats.name, 
			         config.target != null ? string.Format("unit {1}({0})", config.target.gameObjectId, config.target.Stats.name) : 
			         string.Format("position {0}", config.targetPos)), Logger.Level.Medium);
			
			// Influence is applied at the projectile's final position, in the target unit's
			// current lane when there is one.
			var affected = InfluenceHelper.Affected(simulation, gameObject, gameObject.team, this.posx, config.target != null ? 
				config.target.lane : config.targetLane, gameObject.Stats.speed, config.influence, config.target);

            // Deploy attack
            var context = new AttackDeployContext(simulation, gameObject, config, 
	             this.posx + Math.Sign(config.parameters.speed) * config.reach);
			// The deploy position is moved forward by reach, back onto the touch point.
			GameUtils.DeployAttack(context, affected);
        }

        private bool inRange(float value, float bottom, float top)
        {
            // Order-independent, so it works for both directions of travel.
            return value >= Math.Min(bottom, top) && value <= Math.Max(bottom, top);
        }

        private float MoveTowards(float from, float to, float speed)
        {
            // Steps by speed but never past to. Example: from 0 to 3 with speed 5 gives 3, and
            // from 0 to -2 with speed -1 gives -1.
            if (to == from)
                return from;

            int num = Math.Sign(speed);
            float num2 = from + speed;

            if (num > 0)
            {
                if (num2 > to)
                {
                    num2 = to;
                }
            }
            else if (num2 < to)
            {
                num2 = to;
            }

            return num2;
        }
    }

    public class ProjectileComponent : Component
    {
        GameObject gameObject;
        Simulation simulation;
        List<Projectile> projectiles = new List<Projectile>();
        /// <summary>
        /// Finished projectiles stay here so a later attack or state restore with the same id can
        /// bring the same object back.
        /// </summary>
        List<Projectile> deadPool = new List<Projectile>();

        /// <summary>
        /// The projectile carrying this unit; Ride sets it only for the last projectile of a ride
        /// attack.
        /// </summary>
        internal Projectile Riding
        { get; private set; }

        public ProjectileComponent(GameObject gameObject, Simulation simulation)
        {
            this.gameObject = gameObject;
            this.simulation = simulation;
        }

        public override void Update(float deltaTime)
        {
            // Removals are collected and done after the loop, since removing from projectiles
            // during the foreach would break the enumeration.
            List<Projectile> toDestroy = new List<Projectile>();
            // update all attacks
            foreach (var p in projectiles)
            {
                p.Update(deltaTime);
                if (p.shouldDestroy)
                {
                    // Called before removal so the ride-end handling runs in the same frame as the
                    // hit.
                    OnProjectileDeath(p);
                    toDestroy.Add(p);
                }
            }
            foreach (var p in toDestroy)
            {
                if (!deadPool.Contains(p))
                {
                    deadPool.Add(p);
                }
                projectiles.Remove(p);
            }
        }

        public override void SetState(GameObjectState state)
        {
            // Every live projectile goes to the dead pool first, and only those whose id appears
            // in the saved state come back, at their saved position; saved ids with no local
            // object are dropped, since only id and posx are stored.
            ProjectileComponentState projectileState = state.projectileState;
            // Return current ones to deadpool
            foreach (var p in projectiles)
            {
                if (!deadPool.Contains(p))
                {
                    deadPool.Add(p);
                }
            }
            projectiles.Clear();

			foreach(var proj in projectileState.projectiles)
            {
                Projectile pom = deadPool.Find(o => o.config.id == proj.id);
                if (pom != null)
                {
                    pom.posx = proj.posx;
                    pom.shouldDestroy = false;
                    projectiles.Add(pom);
                    deadPool.Remove(pom);
                }
            }
            // Riding is looked up among the restored projectiles, so it is null if that projectile
            // was not restored.
            if (projectileState.ridingProjectile == null)
                Riding = null;
            else
            {
                Riding = projectiles.Find(o => o.config.id == projectileState.ridingProjectile.id);
            }
        }

        public override void GetState(GameObjectState s)
        {
            // Only id and position are saved; each config stays with its Projectile object.
            s.projectileState = new ProjectileComponentState();
            foreach (var p in projectiles)
            {
                Messages.Projectile proj = new Messages.Projectile();
                proj.id = p.config.id;
                proj.posx = p.posx;
                s.projectileState.projectiles.Add(proj);
            }
            if (Riding != null)
            {
                Messages.Projectile proj = new Messages.Projectile();
                proj.id = Riding.config.id;
                proj.posx = Riding.posx;
                s.projectileState.ridingProjectile = proj;
            }
            else
            {
                s.projectileState.ridingProjectile = null;
            }
        }

        void DispatchViewProjectileEvent(int targetLane, float targetPos, PowerType powerType, ProjectileConfig c, int depth, bool last, GameObject enemy)
        {
            var evnt = new ViewEventArgs();
            evnt.type = "OnViewProjectile";
            evnt.target = enemy;
            evnt.position = targetPos;
            evnt.lane = targetLane;
            // Values are floats: ride is 1 only for the last projectile of a ride attack, and
            // chain and last are 1 or 0.
            evnt.parameters = new Dictionary<string, float>()
			{
				{ "speed", c.parameters.speed },
				{ "depth", depth },
				{ "ride", c.parameters.ride && last ? 1 : 0},
				{ "chain", c.parameters.chain ? 1 : 0}, 
				{ "last", last ? 1 : 0 }
			};
            evnt.powerType = powerType;

            gameObject.DispatchEvent(evnt);
        }


        private void Ride(Projectile projectile)
        {
			Logger.Log(string.Format("Minion {2}({1}) riding projectile {0} to {3}", projectile.config.id, 
				gameObject.gameObjectId, gameObject.Stats.name, projectile.config.target != null ? 
				string.Format("unit {0}({1})", projectile.config.target.gameObjectId, 
				projectile.config.target.Stats.name) : string.Format("position L{0}.{1}", projectile.config.targetLane, 
				projectile.config.targetPos)), Logger.Level.Medium);
            // Here only the MoveComponent is switched to riding; from now on Projectile.Update
            // sets the unit's position.
            Riding = projectile;

			// Stop MoveComponent representing idle path
			var moveComponent = gameObject.MoveComponent;
			if(moveComponent != null)
			{
				moveComponent.StartRiding();
			}
        }

        private Projectile GetProjectile(ProjectileConfig projectileConfig)
        {
            // Lookup first ride's and last attack dead bodies
            Projectile proj = deadPool.Find(o => o.config.id == projectileConfig.id);
            if(proj == null) 
                proj = projectiles.Find(o => o.config.id == projectileConfig.id);
            
            if (proj != null)
            {
                // Resurrected projectile
                if (!projectiles.Contains(proj))
                    projectiles.Add(proj);
                deadPool.Remove(proj);

                proj.posx = projectileConfig.startPos;
                proj.shouldDestroy = false;
            }
            else
            {
                // New projectile
                proj = new Projectile(projectileConfig, gameObject, simulation);
                projectiles.Add(proj);
            }

            return proj;
        }

	    private void Attack(GameObject target, int id, int targetLane, float targetPos, PowerType powerType, 
		                   ProjectileConfig projectileConfig, int depth, bool last, bool reach)
		{
			projectileConfig.startPos = gameObject.posx;
			projectileConfig.target = target;
			projectileConfig.targetPos = targetPos;
			projectileConfig.targetLane = targetLane;
			projectileConfig.id = id;
			projectileConfig.powerType = powerType;
			// Ride projectiles aimed at a position get the unit's radius as reach; enemy-targeted
			// and non-ride projectiles get 0.
			projectileConfig.reach = projectileConfig.parameters.ride && !reach ? gameObject.Stats.radius : 0;

            Projectile proj = GetProjectile (projectileConfig);

            if (projectileConfig.parameters.ride)
            {
                // minion rides attack
                if (last)
                {
					// Only the last projectile of a ride attack carries the unit.
					Ride (proj);
                }
            }

			DispatchViewProjectileEvent (targetLane, targetPos, powerType, projectileConfig, depth, last, target);
			
			Logger.Log(string.Format("Projectile {0} from unit {2}({1}) targets {5} at L{3}.{4}", projectileConfig.id, 
				gameObject.gameObjectId, gameObject.Stats.name, targetLane, 
		        targetPos, target == null ? "position" : string.Format("{0}({1})", target.Stats.name, 
				target.gameObjectId)), Logger.Level.Medium);
		}
		
		public void Attack(int targetLane, float targetPos, PowerType powerType, ProjectileConfig projectileConfig, int depth = 0, bool last = true)
		{
            // The id mixes frame, position and lane, so the same attack in the same frame gets the
            // same id again, which lets GetProjectile reuse the object.
            var id = ((simulation.GetFrame().GetHashCode() + 91) * 7 + targetPos.GetHashCode()) * 7 + targetLane.GetHashCode();
			Attack(null, id, targetLane, targetPos, powerType, projectileConfig, depth, last, false);
		}
		
		public void Attack(GameObject enemy, PowerType powerType, ProjectileConfig projectileConfig, int depth = 0, bool last = true)
		{
			// Mix frame and target to obtain repetitive yet unique ids for each attack
            var id = ((simulation.GetFrame().GetHashCode() + 91) * 7 + enemy.gameObjectId.GetHashCode());
			// An int's hash is its own value, so frame 10 against unit 5 gives id (10 + 91) * 7 +
			// 5 = 712.
			Attack(enemy, id, enemy.lane, enemy.posx, powerType, projectileConfig, depth, last, true);
		}

        internal void OnProjectileDeath(Projectile projectile)
        {
            // Riding is cleared before the callbacks, so both receive null; PowerupComponent
            // treats null as the end of the ride and moves a Deploying unit to Recovering.
            if (projectile == Riding)
            {
                Riding = null;
				MoveComponent moveComponent = gameObject.MoveComponent;
				if(moveComponent != null)
				{
					moveComponent.OnProjectileRiddenDeath(Riding);
				}
				PowerupComponent powerupComponent = gameObject.PowerupComponent;
				if(powerupComponent != null)
				{
					powerupComponent.OnProjectileRiddenDeath(Riding);
				}
				gameObject.DispatchEvent("OnViewRideEnd", gameObject);
            }
        }

        internal bool Interrupt()
        {
            // Sends the ridden projectile to the dead pool without an impact, then runs the same
            // ride-end handling as a normal death; returns false when nothing is being ridden.
            if (Riding != null)
            {
                if (!deadPool.Contains(Riding))
                {
                    deadPool.Add(Riding);
                }
                projectiles.Remove(Riding);
				
				OnProjectileDeath(Riding);

                return true;
            }
            return false;
        }
    }
}
