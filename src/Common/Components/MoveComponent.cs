/*
 * Moves a unit along its lane once per simulation tick, choosing between riding, being shoved,
 * retreating and walking forward. Update first runs CheckTurnAround, then handles these cases in
 * order: riding and an active shove each take the whole tick and return early. A retreat moves the
 * unit backward only while its owner's invoker can pay mana for it. Otherwise the unit walks
 * forward by its speed unless it is halted, stunned, engaged with an enemy or blocked by a
 * collision. GetState and SetState save and restore the movement state, the retreat flag and any
 * shove in progress.
 */
using Messages;
using System;
using System.Linq;

namespace Common
{
	public class MoveComponent : Component
	{
		public enum State { Idle, Walking, Shoved, Riding };
		private PowerupComponent powerup;
		private AttackComponent attack;
		private State state = State.Idle;
		public bool Walking { get { return state == State.Walking; } }
		public float wait = 0f;
		/// <summary>
		/// Collision factor passed both to the forward collision test and to the lane clamp used
		/// while shoved.
		/// </summary>
		float colFactor = 0.95f;

		private GameObject gameObject;
		private Simulation simulation;

		public bool Retreating { get; private set; }

		ShoveState shoveState;

		public MoveComponent(GameObject gameObject, Simulation simulation)
		{
			this.gameObject = gameObject;
			this.simulation = simulation;
		}

		public override void Start()
		{
			this.powerup = gameObject.PowerupComponent;
			this.attack = gameObject.AttackComponent;
		}

		public void SetWait(float t)
		{
			this.wait = t;
		}

		/// <summary>
		/// The cost scales with elapsed time: for example, RETREAT_COST 10 with deltaTime 0.1
		/// drains 1 mana this tick.
		/// </summary>
		internal static float GetRetreatCost(Simulation world, float deltaTime)
		{
			return world.globals.Get("RETREAT_COST") * deltaTime;
		}

		public override void Update(float deltaTime)
		{
			UnitStats stats = gameObject.Stats;
			CheckTurnAround(stats);

			// While riding, this component never moves the unit; the state drops to Idle once no
			// projectile is being ridden, and that tick still ends here.
			if (state == State.Riding)
			{
				var p = gameObject.ProjectileComponent;
				if (p == null || p.Riding == null)
				{
					state = State.Idle;
				}
				return;
			}

			if (shoveState != null)
			{
				UpdateShove(deltaTime);
				return;
			}

			bool updatePosition = true;
			if (powerup != null && powerup.Attacking)
			{
				// During a power attack the unit keeps moving only if the power does not halt it
				// and no enemy is targeted.
				updatePosition &= !powerup.CurrentPowerHalts && attack.Enemy == null;
			}

			if (gameObject.stunCooldown > 0)
			{
				updatePosition = false;
			}

			// If any of these checks fails, control falls through to the forward-walk logic below.
			if (Retreating && updatePosition && (powerup == null || !powerup.Halting))
			{
				var playerInvokers = simulation.GetObjectsByType(GameObjectType.Invoker, gameObject.team).Where(o => o.owner == gameObject.owner);
				var playerInvoker = playerInvokers.FirstOrDefault();
				if (playerInvoker == null)
				{
					return; // for tutorial
				}
				var manaComponent = playerInvoker.ManaComponent;
				if (manaComponent == null)
				{
					return;
				}
				var enough = manaComponent.DrainMana(GetRetreatCost(simulation, deltaTime));
				if (!enough)
				{
					return;
				}
				// Speed is taken as an absolute value, so the direction comes only from the team:
				// Red moves toward negative x and Blue toward positive x. For example, speed -3
				// and deltaTime 0.5 move a Red unit by -1.5.
				float nextPos = gameObject.posx - Math.Abs(stats.speed) * deltaTime * ((gameObject.team == PlayerTeam.Red) ? 1 : -1);
				// boundary of the lane
				float boundary = simulation.globals.laneLength / 2;
				// retreating is allowed only while the unit stays inside the lane
				if (nextPos >= -boundary && nextPos <= boundary)
				{
					gameObject.posx = nextPos;
				}
				return;
			}

			updatePosition &= attack == null || !attack.HasEnemy;
			if (updatePosition)
			{
				// The previous state is kept so that OnViewWalk fires only on the change into
				// walking, not on every tick.
				State prevState = state;
				state = State.Idle;

				float nextCoord = gameObject.posx + stats.speed * deltaTime;
				updatePosition = !GameUtils.MoveCollides(simulation, nextCoord, gameObject, colFactor);
				if (updatePosition)
				{
					gameObject.posx = nextCoord;
					state = State.Walking;
					if (prevState != State.Walking)
					{
						gameObject.DispatchEvent("OnViewWalk", null);
					}
				}
			}

			if (!updatePosition)
			{
				// Any halted, blocked or engaged tick leaves the unit Idle.
				state = State.Idle;
			}
		}

		private void CheckTurnAround(UnitStats stats)
		{
			// With laneLength 100 and invokerOffset 10, the turn line sits at 40 for Red and at
			// -40 for Blue.
			float boundary = simulation.globals.laneLength / 2;
			float enemyUnitBoundaryX = boundary - simulation.globals.invokerOffset;

			// if ENEMY UNIT goes infront of INVOKER
			if ((gameObject.team == PlayerTeam.Red && stats.speed > 0 && gameObject.posx > enemyUnitBoundaryX) ||
				(gameObject.team == PlayerTeam.Blue && stats.speed < 0 && gameObject.posx < -enemyUnitBoundaryX))
			{
				Logger.Log(String.Format("[#{0}] Minion {1}({2}) went behind of enemy invoker and turned back.", simulation.GetFrame(), stats.name, gameObject.gameObjectId), Logger.Level.Medium);
				StatModifier turnAround = new StatModifier();
				turnAround.factor = -2;
				turnAround.field = "INTERNAL_MVT_SPEED";
				// The factor -2 modifier on INTERNAL_MVT_SPEED reverses the unit's speed, and the
				// tag lets the next branch remove it by name.
				gameObject.AddModifiers(new StatModifier[] { turnAround }, "Internal-TurnAround", true);
			}
			// if ENEMY UNIT goes behind of INVOKER
			else if ((gameObject.team == PlayerTeam.Red && stats.speed < 0 && gameObject.posx < enemyUnitBoundaryX) ||
				(gameObject.team == PlayerTeam.Blue && stats.speed > 0 && gameObject.posx > -enemyUnitBoundaryX))
			{
				Logger.Log(String.Format("[#{0}] Minion {1}({2}) went back ahead of enemy invoker and turned back.", simulation.GetFrame(), stats.name, gameObject.gameObjectId), Logger.Level.Medium);
				gameObject.StatsComponent.RemoveModifiers("Internal-TurnAround");
			}
		}

		public override void SetState(GameObjectState state)
		{
			shoveState = state.moveState.shoveState != null ? state.moveState.shoveState.Copy() : null;
			this.state = state.moveState.state;
			Retreating = state.moveState.retreating;
		}

		public override void GetState(GameObjectState s)
		{
			s.moveState = new MoveComponentState();
			s.moveState.state = state;
			s.moveState.retreating = Retreating;
			if (shoveState != null)
			{
				// The snapshot gets a fresh ShoveState that carries only time and speed.
				s.moveState.shoveState = new ShoveState();
				s.moveState.shoveState.time = shoveState.time;
				s.moveState.shoveState.speed = shoveState.speed;
			}
		}

		public void Shove(float speed, float time, GameObject shover)
		{
			this.shoveState = new ShoveState();
			this.shoveState.speed = speed;
			this.shoveState.time = Math.Abs(time);
			state = State.Shoved;
			ViewEventArgs args = new ViewEventArgs();
			args.type = "OnViewShovedBegin";
			args.target = shover;
			// Predicted end position: for example, posx 5, speed -4 and time 0.5 give 3.
			// UpdateShove's clamp can stop the unit before it gets there.
			args.position = gameObject.posx + this.shoveState.speed * this.shoveState.time;
			args.lane = gameObject.lane;
			args.parameters = new System.Collections.Generic.Dictionary<string, float>();
			args.parameters["speed"] = this.shoveState.speed;
			args.parameters["time"] = this.shoveState.time;
			gameObject.DispatchEvent(args);
		}

		private void UpdateShove(float deltaTime)
		{
			float newX = gameObject.posx + shoveState.speed * deltaTime;
			// The position is clamped to the lane bounds every tick, while the remaining time
			// still counts down until the shove ends at zero or below.
			GameUtils.ClampToBounds(simulation.globals, ref newX, gameObject.Stats, colFactor);
			gameObject.posx = newX;
			shoveState.time -= deltaTime;
			if (shoveState.time <= 0)
			{
				shoveState = null;
				state = State.Idle;
				gameObject.DispatchEvent("OnViewShovedEnd", gameObject);
			}
		}

		public void Retreat()
		{

			// A repeated call has no effect, and the switch from Idle to Walking only tells the
			// view to play its walk animation.
			if (!Retreating)
			{
				Retreating = true;
				if (state == State.Idle)
				{
					state = State.Walking;
					gameObject.DispatchEvent("OnViewWalk", null);
				}
			}
		}

		public void CancelRetreat()
		{
			// This mirrors Retreat and resets only a Walking state, so a shoved or riding unit
			// keeps its current state.
			if (Retreating)
			{
				Retreating = false;
				if (state == State.Walking)
				{
					state = State.Idle;
					gameObject.DispatchEvent("OnViewIdle", null);
				}
			}
		}

		internal void OnProjectileRiddenDeath(Projectile riding)
		{
			// Riding is cleared only when null is passed, never by a non-null projectile.
			if (state == State.Riding && riding == null)
			{
				state = State.Idle;
			}
		}

		internal void StartRiding()
		{
			state = State.Riding;
		}
	}

}
