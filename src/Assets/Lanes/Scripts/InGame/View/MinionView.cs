/*
 * Drives the scene body of one game unit from its model. OnViewStart binds the model, sizes the
 * NavMeshAgent and colliders, sets the team layer and material, and warps the agent near its lane
 * center. Each FixedUpdate runs a state machine (walking, dribbling, long-distance melee,
 * stationary, teleporting) that turns the model's lane position into a NavMesh destination. That
 * destination sidesteps teammates ahead and claims a free spot through the shared TicketSystem
 * reservation kept in ticket. Update moves the agent by Warp while riding or shoved, and view
 * events from game logic switch state, fire animator triggers and release the reservation.
 */
using InGame.Utils;
using System;
using System.Linq;
using System.Collections;
using CoreGame;
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using InGame.View;

using Common;

/// <summary>
/// Per-frame methods depend on OnViewStart having run: FixedUpdate returns while model is null, and
/// ticketSystem, the baseline speed and the baseline acceleration are set there.
/// </summary>
public class MinionView : MonoBehaviour, ViewInterface {

	/// <summary>
	/// The shove linecast finds walls by this layer name, while the dribble raycast builds its mask
	/// from WALL_LAYER_INDEX. A layer change has to keep both in step.
	/// </summary>
	internal const string WALL_LAYER_NAME = "Colision_wall";
	internal const int WALL_LAYER_INDEX = 24;
	internal const float WALL_RAY_DISTANCE = 25f;
	internal const float WALL_SEPARATION = 0.01f;
	/// <summary>
	/// Base sidestep while dribbling, scaled by the square root of the agent radius. It is also
	/// passed to RandomNormal for the spawn z offset.
	/// </summary>
	internal const float DRIBBLE_AMOUNT = 2.5f;
	/// <summary>
	/// dribbleSkew is drawn uniformly from minus to plus this amplitude, so from -2 to 2.
	/// </summary>
	internal const float DRIBBLE_SKEW_AMPLITUDE = 2.0f;
	/// <summary>
	/// Share of the skew added to the dribble amount. With skew in [-2, 2] the sidestep lies
	/// between 1.5 and 3.5 times sqrt(radius).
	/// </summary>
	internal const float DRIBBLE_SKEW_CONTRIBUTION = 0.5f;
	/// <summary>
	/// Dribbling flips side when the planned z offset uses more than this fraction of the free room
	/// to the wall on that side.
	/// </summary>
	internal const float DRIBBLE_INVERT = 0.9f;
	/// <summary>
	/// Multiplies the agent radius to give the length passed to PhysicCollision when checking for a
	/// teammate ahead.
	/// </summary>
	internal const float OBJECT_DETECTION_FACTOR = 1.0f;
	internal const float OBJECT_DETECTION_FACTOR_SAFE = 1.0f;
	internal const float MAX_LANE_HALFWIDTH = 10.0f;
	/// <summary>
	/// Spawn z offset from the lane center is clamped to plus or minus this value.
	/// </summary>
	internal const float SPAWN_Z_RANGE = 5.0f;
	internal const float LOOK_FRONT_ROTATION_FACTOR = 1.5f;
	/// <summary>
	/// Interval between samples of the agent's forward speed that feed the animator Speed
	/// parameter.
	/// </summary>
	internal const float RECALCULATE_SPEED_TIME = 0.1f;
	/// <summary>
	/// Delay before the first speed sample after OnViewStart.
	/// </summary>
	internal const float RECALCULATE_SPEED_TIME_START = 0.1f;
	/// <summary>
	/// Seconds between re-decisions of which side to dribble toward.
	/// </summary>
	internal const float RECALCULATE_DRIBBLE_TIME = 1.5f;
	internal const float RIDE_ROTATE_FACTOR = 3f;

	/// <summary>
	/// Spring strength used when easing the animator Speed parameter toward the sampled speed.
	/// </summary>
	internal const float SPEED_CHANGE_STRENGTH = 7f;
	internal const float SPEED_BOOST = 0f;
	/// <summary>
	/// Regular path speed is |stat speed| times this, so a stat speed of 5 gives 7.
	/// </summary>
	internal const float SPEED_BOOST_FACTOR = 1.4f;
	/// <summary>
	/// Catch-up adds a bonus lerped from MIN to MAX as the x distance to the target goes from
	/// CATCH_UP_THRESHOLD_STOP to CATCH_UP_THRESHOLD. Catching up starts above 5 and stops at 3 or
	/// below, which gives hysteresis.
	/// </summary>
	internal const float CATCH_UP_SPEED_BOOST_MAX = 7f;
	internal const float CATCH_UP_SPEED_BOOST_MIN = 5f;
	internal const float CATCH_UP_THRESHOLD = 5f;
	internal const float CATCH_UP_THRESHOLD_STOP = 3f;
	/// <summary>
	/// Added to |stat speed| while rushing back to the own lane.
	/// </summary>
	internal const float RUSH_SPEED_BOOST = 15f;
	/// <summary>
	/// factor is the unit's share of distance to its own lane center versus the other lane's. A
	/// rush starts above RUSH_START_FACTOR and ends once factor drops to RUSH_END_FACTOR or below.
	/// </summary>
	internal const float RUSH_END_FACTOR = 0.35f;
	internal const float RUSH_START_FACTOR = 0.8f;

	/// <summary>
	/// A stationary unit drifted this far in x from its lane center goes back to walking.
	/// </summary>
	internal const float STATIONARY_END_THRESHOLD = 7.5f;

	/// <summary>
	/// While retreating, the target x is capped this far from the current x, and the agent then
	/// moves at FORCE_RETREAT_SPEED.
	/// </summary>
	internal const float FORCE_RETREAT_TARGETPOS = 1.5f;
	internal const float FORCE_RETREAT_SPEED = 3f;

	/// <summary>
	/// Reservation radius is agent radius plus this padding. Invokers use obstacle radius plus
	/// TICKET_PADDING_INVOKER.
	/// </summary>
	internal const float TICKET_PADDING = 0.2f;
	internal const float TICKET_PADDING_INVOKER = 0.1f;
	/// <summary>
	/// Maximum distance from the lane allowed for a ticket spot in the common zone. Outside it the
	/// caller's distance is used.
	/// </summary>
	internal const float TICKET_MAX_SEPARATION = 7.5f;
	/// <summary>
	/// The shove target z is clamped to this distance from the lane center.
	/// </summary>
	internal const float SHOVE_MAX_SEPARATION = 10.0f;
	/// <summary>
	/// Step passed to FindSpot along x, signed by ViewSpeedFactor. TICKET_STEP_BACK_COMMON_ZONE_Z
	/// is the z step used when a melee side is given.
	/// </summary>
	internal const float TICKET_STEP_BACK = 1.0f;
	internal const float TICKET_STEP_BACK_COMMON_ZONE_Z = 0.75f;

	/// <summary>
	/// High acceleration and speed with a tiny stopping distance make a stationary unit settle
	/// quickly onto its reserved spot.
	/// </summary>
	internal const float STATIONARY_ACCELERATION = 100f;
	internal const float STATIONARY_SPEED = 10f;
	internal const float STATIONARY_STOPPING_DISTANCE = 0.1f;

	/// <summary>
	/// Melee reach is own range plus this share of the enemy radius. For example, range 3 and enemy
	/// radius 2 give 4.5.
	/// </summary>
	internal const float MAX_ATTACK_DISTANCE_SIZE_FACTOR = 0.75f;
		
	/// <summary>
	/// Extra margin, as a share of agent radius, added to the invoker strip width when deciding
	/// whether a melee unit stands inside that strip.
	/// </summary>
	internal const float INVOKER_STRIP_SIZE_FACTOR = 0.5f;
	
	
	/// <summary>
	/// Animator parameter hashes computed once, so per-frame calls avoid string lookups.
	/// </summary>
	internal static class AnimParameter {
		
		internal static readonly int Speed = Animator.StringToHash("Speed");
		
		internal static readonly int Attack = Animator.StringToHash("Attack");
		
		internal static readonly int AttackSpeed = Animator.StringToHash("AttackSpeed");
		
		internal static readonly int Auto = Animator.StringToHash("Auto");

		internal static readonly int PowerUp = Animator.StringToHash("PowerUp");

		internal static readonly int PowerUpB = Animator.StringToHash("PowerUpB");

		internal static readonly int PowerUpC = Animator.StringToHash("PowerUpC");

		internal static readonly int Die = Animator.StringToHash("Die");

		internal static readonly int Dead = Animator.StringToHash("Dead");

		internal static readonly int Stun = Animator.StringToHash("Stun");

		internal static readonly int RideOver = Animator.StringToHash("RideOver");

		internal static readonly int Interrupt = Animator.StringToHash("Interrupt");
		
	}

	/// <summary>
	/// Records which of the AnimParameter hashes the unit's animator declares. Every animator call
	/// in this class checks the matching flag, so controllers lacking a parameter are skipped.
	/// </summary>
	internal class AnimHasParameter {
		
		internal bool Speed { get; private set; }

		internal bool Attack { get; private set; }

		internal bool AttackSpeed { get; private set; }

		internal bool Auto { get; private set; }

		internal bool PowerUp { get; private set; }

		internal bool PowerUpB { get; private set; }

		internal bool PowerUpC { get; private set; }

		internal bool Die { get; private set; }

		internal bool Dead { get; private set; }

		internal bool Stun { get; private set; }

		internal bool RideOver { get; private set; }

		internal bool Interrupt { get; private set; }

		/// <summary>
		/// Scans the animator's parameter list once per flag. Start calls it, so an Animator must
		/// exist in the children.
		/// </summary>
		internal void Set(Animator animator) {
			Speed = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Speed) != null;
			Attack = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Attack) != null;
			AttackSpeed = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.AttackSpeed) != null;
			Auto = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Auto) != null;
			PowerUp = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.PowerUp) != null;
			PowerUpB = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.PowerUpB) != null;
			PowerUpC = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.PowerUpC) != null;
			Die = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Die) != null;
			Dead = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Dead) != null;
			Stun = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Stun) != null;
			RideOver = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.RideOver) != null;
			Interrupt = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.Interrupt) != null;
		}
	}

	private Animator animator;
	private Common.GameObject model;
	private NavMeshAgent agent;
	private NavMeshObstacle obstacle;
	/// <summary>
	/// Maximum degrees turned per second, passed to Quaternion.RotateTowards after scaling by a
	/// per-call factor.
	/// </summary>
	public float rotationSpeed;
	/// <summary>
	/// Minions facing +x get entry 0 and the others get entry 1, written into the first material
	/// slot of each skinned mesh.
	/// </summary>
	public Material[] materials;

	/// <summary>
	/// Assigned in OnViewStart. RemoveTicket checks it for null so early calls do nothing.
	/// </summary>
	private TicketSystem ticketSystem;
	/// <summary>
	/// Countdown that throttles spot searches. It is re-rolled to 3–7 fixed steps whenever it runs
	/// out.
	/// </summary>
	private int framesInDestination = 1;

	/// <summary>
	/// When set, an active powerup turns the unit toward its front instead of toward the powerup
	/// target. lookFrontAuto does the same for automatic powerups.
	/// </summary>
	public bool lookFrontPowerup = false;
	public bool lookFrontAuto = false;

	private HintTarget hintTarget;

	private float dribbleSkew = 0;
	/// <summary>
	/// Current sidestep along z while dribbling, recomputed every RECALCULATE_DRIBBLE_TIME seconds.
	/// </summary>
	private float dribble;

	/// <summary>
	/// Set by UpdatePosition and RegularSpeed when the target is far in x, and cleared by
	/// CatchUpSpeed at the stop threshold.
	/// </summary>
	private bool catchingUp;
	/// <summary>
	/// Set in OnViewStart from GameManager's long-range setting. When true, an enemy beyond reach
	/// switches the unit to LongDistanceMelee.
	/// </summary>
	private bool isMelee;
	/// <summary>
	/// Last destination computed. CalculateTargetDistance measures against it.
	/// </summary>
	private Vector3 targetPosition;

	private AnimHasParameter animHasParams = new AnimHasParameter();

	/// <summary>
	/// Seconds between death and deactivation. A negative value leaves the object active.
	/// </summary>
	public float destroyTime = 3f;

	/// <summary>
	/// One reservation reused for the unit's whole life. A radius above zero means a spot is held,
	/// and RemoveTicket zeroes it.
	/// </summary>
	private Reservation ticket = new Reservation();
	private bool UsingTicket {get {return ticket.radius > 0;}}

	#region ride

	/// <summary>
	/// The ride follows target's current position while that object exists, otherwise the fixed
	/// targetPos.
	/// </summary>
	private struct RideData {
		public UnityEngine.GameObject target;
		public Vector3 targetPos;
		public float speed;
	}
	
	private RideData rideData;
	#endregion

	#region shove

	/// <summary>
	/// speed is rescaled in OnViewShovedBegin so that speed times time covers exactly the distance
	/// to targetPos.
	/// </summary>
	private struct ShoveData {
		public float time;
		public float speed;
		public Vector3 direction;
		public Vector3 targetPos;
	}

	private ShoveData shoveData;
	private bool shoved = false;
	#endregion

	#region MinionState
	
	/// <summary>
	/// FixedUpdate switches among Walking, Dribbling, LongDistanceMelee, Stationary and
	/// Teleporting. Riding, Stunned and Dead are entered from view events.
	/// </summary>
	public enum State {
		Walking,
		Dribbling,
		LongDistanceMelee,
		Stationary,
		Teleporting,
		Riding,
		Stunned,
		Dead
	}
	
	/// <summary>
	/// Exposed read-only for inspection; the private state property wraps it.
	/// </summary>
	[Lanes.ReadOnly]
	public State viewState;

	/// <summary>
	/// Picks which trigger an active powerup fires. If the animator lacks it, OnViewCharge falls
	/// back to PowerUp.
	/// </summary>
	public PowerUpParam powerupParam;
	public enum PowerUpParam {
		PowerUp,
		PowerUpB,
		PowerUpC
	}
	private State state {
		get { return viewState; }
		set { viewState = value; }
	}
	#endregion

	/// <summary>
	/// Distance from the agent's edge to the wall on the dribble side, measured by raycast.
	/// </summary>
	private float wallDistance;
	/// <summary>
	/// Counts fixed steps without a teammate ahead while dribbling. It is reset on walking, and at
	/// 10 the unit walks again.
	/// </summary>
	private int framesDribbledSafe = 0;
	/// <summary>
	/// Time since the dribble side was last decided. Zero marks the first decision after entering
	/// Dribbling.
	/// </summary>
	private float timeDribbled = 0;

	internal float recalculateSpeedCooldown = RECALCULATE_SPEED_TIME;
	/// <summary>
	/// Cleared while riding so the spring in RecalculateSpeed does not pull the Speed parameter
	/// away from the ride speed set in Update.
	/// </summary>
	private bool recalculateSpeed = true;
	/// <summary>
	/// Forward speed from the latest sample; the animator Speed parameter springs toward it.
	/// </summary>
	private float currentSpeed = 0;
	private Vector3 prevPos;
	private Vector3 velAcc;
	private int velAccCount;
	
	/// <summary>
	/// Tutorial highlight listeners are added here and removed in OnDestroy, so they live as long
	/// as the object.
	/// </summary>
	void Awake () {
		Messenger<Common.Parameters>.AddListener (MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_RED, OnHighlightInvokerRed);
		Messenger<Common.Parameters>.AddListener (MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_BLUE, OnHighlightInvokerBlue);
	}

	/// <summary>
	/// Lets OnViewStart run Start itself when the view is started before Unity's own Start call.
	/// </summary>
	private bool started = false;

	/// <summary>
	/// Components are fetched and parameter flags cached before any animator or agent use in
	/// OnViewStart.
	/// </summary>
	void Start () {
		animator = GetComponentInChildren<Animator>();
		animHasParams.Set(animator);
		agent = GetComponentInChildren<NavMeshAgent>();
		obstacle = GetComponentInChildren<NavMeshObstacle>();

		hintTarget = new HintTarget (gameObject);
		
		started = true;
	}
	
	void OnDestroy () {
		Messenger<Common.Parameters>.RemoveListener (MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_RED, OnHighlightInvokerRed);
		Messenger<Common.Parameters>.RemoveListener (MessengerEventsEnum.TUTORIAL_HIGHLIGHT_INVOKER_BLUE, OnHighlightInvokerBlue);
	}

	/// <summary>
	/// Uniform in [-2, 2]. For example, Random.value 0.75 gives (0.25) × 2 × 2 = 1.0.
	/// </summary>
	void CalculateDribbleSkew() {
		dribbleSkew = (UnityEngine.Random.value - 0.5f) * DRIBBLE_SKEW_AMPLITUDE * 2;
	}

	/// <summary>
	/// Moves the agent directly by Warp while riding or shoved, bypassing NavMesh pathing. Both
	/// cases move by speed times deltaTime per frame.
	/// </summary>
	void Update () {
		switch (state) {
		case State.Riding:
			var targetPos = rideData.target != null ? rideData.target.transform.position : rideData.targetPos;
			// Each frame steps rideData.speed × deltaTime toward the target, so a speed of 10 at
			// 0.02 s moves 0.2 units.
			var newPos = agent.transform.position + (targetPos - transform.position).normalized * rideData.speed * Time.deltaTime;
			agent.Warp(newPos);

			if (animHasParams.Speed)
				animator.SetFloat(AnimParameter.Speed, rideData.speed);
			
			// Keeps RecalculateSpeed from easing Speed while the ride sets it directly.
			recalculateSpeed = false;
			RotateTowards(targetPos, RIDE_ROTATE_FACTOR);
			break;
		default:
			recalculateSpeed = true;
			// The shove keeps moving on the frame its time runs out, then stops on the next frame.
			if (shoved) {
				shoveData.time -= Time.deltaTime;
				if (shoveData.time <= 0)
					shoved = false;
				
				var shovedPosition = agent.transform.position + shoveData.direction * shoveData.speed * Time.deltaTime;
				// A negative dot product means the step would pass targetPos, so the position is
				// clamped onto it.
				if (Vector3.Dot(shoveData.direction, shoveData.targetPos - shovedPosition) < 0)
					shovedPosition = shoveData.targetPos;
				
				agent.Warp(shovedPosition);

				if (animHasParams.Speed)
					animator.SetFloat(AnimParameter.Speed, 0);
			}
			break;
		}
	}

	/// <summary>
	/// Order each step: attack speed parameter, melee reach check, state machine and destination,
	/// rotation, then animator speed. Nothing runs until OnViewStart has bound a model.
	/// </summary>
	void FixedUpdate () {
		
		if(model == null)
			return;

		if (animHasParams.AttackSpeed)
			animator.SetFloat (AnimParameter.AttackSpeed, model != null ? 1f / Common.GameUtils.GetAttackRateFactor (model) : 0f);

		PowerupComponent powerupComponent = model.PowerupComponent;
		if (state != State.Dead) {
			// Melee reach transitions are frozen while a powerup is attacking.
			if (powerupComponent == null || !powerupComponent.Attacking) {
				var currentState = state;
				var changeState = false;
				if (isMelee && model.AttackComponent != null && model.AttackComponent.HasEnemy) {
					var enemy = model.AttackComponent.Enemy;
					var enemyGO = CoreGame.GameUtils.FindUnityGameObject (enemy.gameObjectId);
					Vector3 distance = transform.position - enemyGO.transform.position;
					// Squared distances are compared to avoid a square root.
					if(distance.sqrMagnitude > MathUtils.Sqr(MaxAttackDistance(enemy))) {
						state = State.LongDistanceMelee;
						changeState = true;
					}
				} 
				// The unit was in LongDistanceMelee and is no longer out of reach or has no enemy,
				// so it releases its spot and stands.
				if(currentState == State.LongDistanceMelee && !changeState) {
					RemoveTicket();
					state = State.Stationary;
				}
			}
		}

		switch (state) {
		case State.Stunned:
		case State.Dead:
			// Stunned or dead units halt by targeting their own position. A shoved unit is left
			// alone because Update is warping it.
			if (!shoved && agent.enabled)
				agent.SetDestination (transform.position);
			break;
		case State.Walking:
		case State.Dribbling:
		case State.LongDistanceMelee:
			// Invokers skip pathing; their agent is disabled in OnViewStart.
			if (model != null && agent != null && agent.enabled && model.type != GameObjectType.Invoker) {
				bool forceRetreat;
				UpdatePosition(out forceRetreat);
				
				if (model.Stats.speed == 0)
					agent.velocity = Vector3.zero;

				// Speed priority: zero stat speed gives 0, then forced retreat 3, then rush
				// |speed|+15, then catch-up. Otherwise it is regular speed, except
				// LongDistanceMelee uses catch-up. RegularSpeed and CatchUpSpeed also update
				// catchingUp.
				agent.speed = model.Stats.speed != 0 ? (forceRetreat ? FORCE_RETREAT_SPEED : (rushBackToLane ? Mathf.Abs(model.Stats.speed) + RUSH_SPEED_BOOST : (catchingUp ? CatchUpSpeed() : state != State.LongDistanceMelee ? RegularSpeed() : CatchUpSpeed()))) : 0f;
				// Acceleration scales with speed but not below the baseline. For example, baseline
				// speed 5 and acceleration 8 with a speed of 13 give 20.8.
				agent.acceleration = Mathf.Max(originalAcceleration, originalAcceleration * agent.speed / originalSpeed);

				agent.stoppingDistance = 0f;
			}
			// Arrival makes the unit stationary unless it is catching up, closing to melee, or
			// rushing back to its lane.
			if (!catchingUp && state != State.LongDistanceMelee && ReachedDestination()) {
				if (!rushBackToLane) {
					state = State.Stationary;
				}
			}
			// Remembered so UpdatePosition can tell when the model's x has changed and keep the z
			// offset relative to the previous lane point.
			lastPosx = model.posx;
			break;
		// A stationary unit holds its reserved spot until it drifts 7.5 units in x from the lane
		// center, starts catching up, or the model x changes.
		case State.Stationary:
			agent.acceleration = STATIONARY_ACCELERATION;
			agent.speed = STATIONARY_SPEED;
			agent.stoppingDistance = STATIONARY_STOPPING_DISTANCE;
			rushBackToLane = false;
			if(agent.enabled){
				Vector3 laneCenter = CoreGame.GameUtils.GetPosition (Globals, model.posx, model.lane);
				if(Mathf.Abs(laneCenter.x - transform.position.x) >= STATIONARY_END_THRESHOLD || catchingUp || rushBackToLane || state == State.LongDistanceMelee || lastPosx != model.posx) {
					state = State.Walking;
					RemoveTicket();
				}
				else {
					// Otherwise it keeps or requests a spot near where it stands.
					StayInCurrentPosition(laneCenter);
				}
			}
			lastPosx = model.posx;
			break;
		// Warps to the lane center and resumes walking. lastPosx is set to NaN so the next step
		// uses no z offset and treats the x as new.
		case State.Teleporting:
			rushBackToLane = false;
			if (model != null && agent != null && model.type != GameObjectType.Invoker) {
				Teleport ();
			}
			state = State.Walking;
			lastPosx = float.NaN;
			break;
		// Reached while Riding: restores baseline agent parameters.
		default:
			agent.acceleration = originalAcceleration;
			agent.speed = Mathf.Abs(model.Stats.speed);
			agent.stoppingDistance = 0f;
			rushBackToLane = false;
			break;
		}
	 	
		ManageRotation ();
		
		RecalculateSpeed ();
	}

	/// <summary>
	/// Samples forward speed every RECALCULATE_SPEED_TIME. Projecting onto forward ignores sideways
	/// dribble motion, and the magnitude is positive even when moving backward.
	/// </summary>
	void RecalculateSpeed() {
		if (state != State.Dead && !shoved) {
			if (recalculateSpeed && animHasParams.Speed) {
				animator.SetFloat (AnimParameter.Speed, 
					NGUIMath.SpringLerp (animator.GetFloat (AnimParameter.Speed), currentSpeed, SPEED_CHANGE_STRENGTH, Time.deltaTime));
			}
			velAcc += (agent.transform.position - prevPos) / Time.deltaTime;
			prevPos = agent.transform.position;
			velAccCount++;

			recalculateSpeedCooldown -= Time.deltaTime;
			if (recalculateSpeedCooldown <= 0) {
				
				// Adding the interval instead of resetting keeps the leftover time, so samples
				// stay evenly spaced.
				recalculateSpeedCooldown += RECALCULATE_SPEED_TIME;
				
				Vector3 projectVel = Vector3.Project (agent.velocity, agent.transform.forward);

				currentSpeed = projectVel.magnitude;
				velAcc = Vector3.zero;
				velAccCount = 0;
				Debug.DrawRay (agent.transform.position + Vector3.up * 0.25f, projectVel, Color.cyan, RECALCULATE_SPEED_TIME);
			}

			PowerupComponent powerupComponent = model.PowerupComponent;
			// Powers that halt the unit zero the agent velocity on every step they are active.
			if (powerupComponent != null && powerupComponent.Attacking && powerupComponent.CurrentPowerHalts) {
				agent.velocity = Vector3.zero;

				Debug.DrawRay (agent.transform.position, Vector3.up * 10f, Color.red, 1f);
			}
		}
	}

	/// <summary>
	/// Chooses who steers rotation, in priority order: front-facing powerup, powerup target,
	/// current enemy, front when stationary. Otherwise the agent turns itself. updateRotation is
	/// turned off whenever this code turns the transform, so the agent does not turn it back.
	/// </summary>
	void ManageRotation () {
		if (state != State.Dead && !shoved) {
			PowerupComponent powerupComponent = model.PowerupComponent;
			AttackComponent attackComponent = model.AttackComponent;

			bool lookPowerUp = (powerupComponent != null && powerupComponent.Attacking);
			bool shouldLookFrontPowerUp = lookPowerUp && ((lookFrontPowerup && powerupComponent.CurrentPowerup == PowerType.Active) || (lookFrontAuto && powerupComponent.CurrentPowerup == PowerType.Automatic));
			if (shouldLookFrontPowerUp) {
				RotateToFront ();
				agent.updateRotation = false;
			} else if (lookPowerUp) {
				// Only the first deploy target is faced. With no target found, rotation is left as
				// it is.
				var target = powerupComponent.GetDeployTargets().FirstOrDefault();
				var targetGameObject = target != null ? CoreGame.GameUtils.FindUnityGameObject (target.gameObjectId) : null;
				if (targetGameObject != null) {
					RotateTowards (targetGameObject.transform);
				} 
				agent.updateRotation = false;
			} else if (attackComponent != null && attackComponent.HasEnemy) {
				UnityEngine.GameObject enemyObject = CoreGame.GameUtils.FindUnityGameObject(attackComponent.Enemy.gameObjectId);
				if(enemyObject != null)
					RotateTowards(enemyObject.transform);
				agent.updateRotation = false;
			} else if (state == State.Stationary) {
				RotateToFront ();
				agent.updateRotation = false;
			} else {
				agent.updateRotation = true;
			}

		} else {
			agent.updateRotation = false;
		}
	}
	
	/// <summary>
	/// NaN until a first x is recorded. Because NaN compares unequal to everything, the first step
	/// counts as a new x.
	/// </summary>
	private float lastPosx = float.NaN;
	/// <summary>
	/// Requests a spot only while none is held; a held spot keeps the previous destination.
	/// sumOver2 bounds distance from the lane: d=2, d2=8 and radius 0.5 give 4.5. Without a spot
	/// the unit targets where it stands.
	/// </summary>
	private Vector3 StayInCurrentPosition(Vector3 laneCenter) {
		if(!UsingTicket) {
			Globals globals = Globals;
			Vector3 otherLaneCenter = CoreGame.GameUtils.GetPosition(globals, model.posx, Common.GameUtils.OtherLane(model.lane));
			Vector3 diff = agent.transform.position - laneCenter;
			Vector3 diff2 = agent.transform.position - otherLaneCenter;
			var d = diff.magnitude;
			var d2 = diff2.magnitude;
			var sumOver2 = (d + d2)/2f - agent.radius;
			var commonZone = Common.GameUtils.CommonZone(Globals, model.posx);
			AskForTicket (new Vector2(agent.transform.position.x, agent.transform.position.z), new Vector2(laneCenter.x, laneCenter.z), sumOver2, 0, commonZone); 
			if(UsingTicket)
				targetPosition = new Vector3(ticket.position.x, transform.position.y, ticket.position.y);
			else
				targetPosition = transform.position;
			agent.SetDestination(targetPosition);
		}
		return laneCenter;
	}

	/// <summary>
	/// Reach at which a melee unit may attack: own range plus 0.75 of the enemy radius.
	/// </summary>
	private float MaxAttackDistance(Common.GameObject enemy) {
		return model.Stats.range + enemy.Stats.radius * MAX_ATTACK_DISTANCE_SIZE_FACTOR;
	}

	/// <summary>
	/// Faces along world x with the sign given by ViewSpeed for the player's team view, turning 1.5
	/// times faster than normal.
	/// </summary>
	void RotateToFront() {
		Vector3 targetAxis = Vector3.right * Common.GameUtils.ViewSpeed (model, GameManager.Instance.GetPlayerTeam (), true);
		RotateTowards (gameObject.transform.position + targetAxis, LOOK_FRONT_ROTATION_FACTOR);

		Debug.DrawRay (transform.position + new Vector3 (0, 3f, 0), targetAxis, Color.white);
	}

	/// <summary>
	/// A game-finished event ends any ride, through the same path as OnViewRideEnd.
	/// </summary>
	private void OnEnable() {
		Messenger.AddListener (MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinish);
	}

	private void OnDisable() {
		Messenger.RemoveListener (MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinish);
	}

	private void OnGameFinish() {
		OnViewRideEnd ();
	}
	/// <summary>
	/// Marks catching up when the x gap to the target exceeds 5, and returns the regular speed.
	/// </summary>
	private float RegularSpeed() {
		var distance = CalculateTargetDistance ();
		catchingUp = distance > CATCH_UP_THRESHOLD;
		var speed = NormalSpeedFormula();

		return speed;
	}
	
	/// <summary>
	/// The bonus interpolates on x distance. With a stat speed of 5 and a distance of 4,
	/// InverseLerp gives 0.5, the bonus is 6, and the result is 7 + 6 = 13. Catching up ends at a
	/// distance of 3 or less.
	/// </summary>
	private float CatchUpSpeed() {
		var distance = CalculateTargetDistance ();
		catchingUp = distance > CATCH_UP_THRESHOLD_STOP;
		var speed = NormalSpeedFormula ();
		var extraLerp = Mathf.InverseLerp(CATCH_UP_THRESHOLD_STOP, CATCH_UP_THRESHOLD, distance);
		var extraMinMax = Mathf.Lerp(CATCH_UP_SPEED_BOOST_MIN, CATCH_UP_SPEED_BOOST_MAX, extraLerp);
		var extraCatchUpSpeed = extraMinMax;
		return speed + extraCatchUpSpeed;
	}
	
	private float NormalSpeedFormula() {
		return Mathf.Abs(model.Stats.speed) * SPEED_BOOST_FACTOR;
	}

	#region update position

	/// <summary>
	/// Baseline agent speed and acceleration captured in OnViewStart, used to scale acceleration
	/// with speed.
	/// </summary>
	private float originalSpeed;
	private float originalAcceleration;

	/// <summary>
	/// Builds the destination from the lane center at the model's x. It keeps the lateral z offset
	/// the unit had relative to the previous lane point and applies the state's adjustments. Spot
	/// reservations override the target, and force-retreat caps come last. Shoved or dead units are
	/// skipped.
	/// </summary>
	private void UpdatePosition(out bool forceRetreat) {
		forceRetreat = false;

		if (!shoved && state != State.Dead) {
			Globals globals = Globals;
			Vector3 laneCenter = CoreGame.GameUtils.GetPosition (globals, model.posx, model.lane);
			Vector2 laneCenter2 = new Vector2 (laneCenter.x, laneCenter.z);
			Vector3 otherLaneCenter = CoreGame.GameUtils.GetPosition (globals, model.posx, Common.GameUtils.OtherLane(model.lane));
			targetPosition = laneCenter;

			// The z offset is measured from the lane point at the previous model x, so a change in
			// x keeps the unit's side position. It is zero after a teleport.
			var dz_position = float.IsNaN (lastPosx) ? 0 : agent.transform.position.z - CoreGame.GameUtils.GetPosition (globals, lastPosx, model.lane).z;
			

			Vector3 diff = agent.transform.position - laneCenter;
			Vector3 diff2 = agent.transform.position - otherLaneCenter;
			var d = diff.magnitude;
			var d2 = diff2.magnitude;
			// Mean distance to both lane centers minus the radius bounds the lateral offset and
			// the spot search. For example, d=3, d2=7 and radius 1 give 4.
			var sumOver2 = (d + d2) / 2f - agent.radius;
			var commonZone = Common.GameUtils.CommonZone(Globals, model.posx);
			// A positive dot product means both lane centers lie on the same side of the unit.
			if (commonZone || Vector3.Dot (diff, diff2) > 0) {
				if (Mathf.Abs (dz_position) > sumOver2) {
					dz_position = sumOver2 * Mathf.Sign (dz_position);
				}
			}
			
			// The offset is clamped to that bound, keeping its sign: 6 against a bound of 4.5
			// becomes 4.5.
			dz_position = Mathf.Min(Mathf.Abs(dz_position), (d + d2) / 2f - agent.radius) * Mathf.Sign(dz_position);
			
			// Share of distance belonging to the own lane. For example, d=9 and d2=1 give 0.9,
			// which starts a rush. The common zone forces 0, so no rush starts there.
			var factor = commonZone ? 0f : d / (d + d2);
			if (rushBackToLane)
				rushBackToLane = factor > RUSH_END_FACTOR;
			
			var isNewPosX = model.posx != lastPosx;
			
			// The normal branch runs while the unit is not deep toward the other lane and not
			// already rushing.
			if (factor <= RUSH_START_FACTOR && !rushBackToLane) {
				switch (state) {
				case State.Walking:
					framesDribbledSafe = 0;
					timeDribbled = 0;
					// In the common zone the z offset is kept only on one side of x=0: posx below
					// 0 for red and above 0 for others.
					if (!commonZone || (model.team != Common.PlayerTeam.Red ? Mathf.Sign (model.posx) > 0 : Mathf.Sign (model.posx) < 0))
						targetPosition.z += dz_position;
					
					// A teammate found ahead along x switches to dribbling.
					if (PhysicCollision (OBJECT_DETECTION_FACTOR * agent.radius)) {
						state = State.Dribbling;
					}
					break;
				case State.Dribbling:
					// The side is picked from the random skew plus the current offset, with
					// positive meaning +z.
					var z_axis = dribbleSkew + dz_position;
					var dribbleRight = z_axis > 0;
					
					var isFirstDribble = timeDribbled == 0;
					timeDribbled += Time.deltaTime;
					
					// The side and sidestep are decided on entering Dribbling and again every 1.5
					// s.
					if (isFirstDribble || timeDribbled > RECALCULATE_DRIBBLE_TIME) {
						var ray = dribbleRight ? Vector3.forward : Vector3.back;
						RaycastHit wallHit;
						Physics.Raycast (agent.transform.position, ray, out wallHit, WALL_RAY_DISTANCE, 1 << WALL_LAYER_INDEX);

						Debug.DrawRay (agent.transform.position, ray * WALL_RAY_DISTANCE, Color.yellow, RECALCULATE_DRIBBLE_TIME);
						
						wallDistance = wallHit.distance - agent.radius;
						
						// Example: an offset of 4 with 4 units to the wall gives a ratio of 1.0,
						// above 0.9, so the unit dribbles the other way.
						if (Mathf.Abs (z_axis / wallDistance) > DRIBBLE_INVERT) {
							Debug.DrawRay (agent.transform.position, Vector3.up * 15f, Color.yellow);
							dribbleRight = !dribbleRight;
						}
						
						// Example: skew 1 and radius 4 give (2.5 + 0.5) × 2 = 6 toward the chosen
						// side.
						dribble = (dribbleRight ? 1 : -1) * (DRIBBLE_AMOUNT + dribbleSkew * DRIBBLE_SKEW_CONTRIBUTION) * ((float)System.Math.Sqrt(agent.radius));
						
						Debug.DrawRay (agent.transform.position + Vector3.up, Vector3.forward * dribble, Color.blue, RECALCULATE_DRIBBLE_TIME);
						
						// After the first decision the timer keeps running, so the next decision
						// comes 1.5 s after entering Dribbling.
						if(!isFirstDribble)
							timeDribbled = 0;
						CalculateDribbleSkew();
					}
					
					// Ten clear steps return the unit to walking. The break skips this step's
					// sidestep.
					if (!PhysicCollision (OBJECT_DETECTION_FACTOR * agent.radius)) {
						if (++framesDribbledSafe >= 10) {
							state = State.Walking;
							CalculateDribbleSkew();
							break;
						}
					}
					targetPosition.z += dribble;
					break;
				// On throttled steps the unit moves to a spot on its lane line at reach distance
				// from the enemy, on the enemy's z side. Losing the enemy makes it stationary.
				case State.LongDistanceMelee:
					framesDribbledSafe = 0;
					timeDribbled = 0;
					if(model.AttackComponent.HasEnemy) {
						if (CountFramesInDestination ()) {
							var enemy = model.AttackComponent.Enemy;
							var enemyGO = CoreGame.GameUtils.FindUnityGameObject (enemy.gameObjectId);
							var diffX = enemyGO.transform.position - transform.position;
							var currentZ = (float)System.Math.Sign (diffX.z);
							
							var newCommon = false;
							// The common zone is taken as is, ignored inside the invoker strip, or
							// ignored entirely, depending on GameManager's setting.
							switch (GameManager.Instance.longRangeFixCommonZone) {
							case GameManager.LongRangeFixCommonZone.All:
								newCommon = commonZone;
								break;
							case GameManager.LongRangeFixCommonZone.AllButInvokerStrip:
								var posx = transform.position.x;
								// The strip is measured around the red leader for positive x and
								// around the blue leader otherwise.
								var invokerStripX = posx > 0 ? LevelData.Instance.redLeaderPosition.transform.position.x : LevelData.Instance.blueLeaderPosition.transform.position.x;
								var newZone = Mathf.Abs(transform.position.x - invokerStripX) < LevelData.Instance.invokerStripWidth + agent.radius * INVOKER_STRIP_SIZE_FACTOR;
								newCommon = commonZone && !newZone;
								break;
							default:
								break;
							}
							
							MoveToMeleePosition (laneCenter2, sumOver2, (int)currentZ, targetPosition.z, newCommon);
						}
						
					} else {
						state = State.Stationary;
					}
					break;
				default:
					framesDribbledSafe = 0;
					timeDribbled = 0;
					break;
				}
				
				// With the model x unchanged, the spot is re-requested on throttled steps when
				// none is held, or outside melee when the held spot still matches the target. A
				// changed x drops the spot.
				if (!isNewPosX) {
					if (CountFramesInDestination () && ticketSystem != null) {
						Vector2 target = new Vector2 (targetPosition.x, targetPosition.z);
						bool adjustTicket = !UsingTicket || ((state != State.LongDistanceMelee) && ticket.position.Approximately (target));
						if (adjustTicket) {
							RemoveTicket ();
							AskForTicket (target, laneCenter2, sumOver2, 0, commonZone);
						}
						// With no spot available, the unit holds where it stands.
						if (!UsingTicket)
							targetPosition = transform.position;
					}
				}  else {
					RemoveTicket ();
				}
				// A held spot overrides any target computed above.
				if (UsingTicket) {
					targetPosition = new Vector3 (ticket.position.x, transform.position.y, ticket.position.y);
				} 
				
				var calculateTargetDistance = CalculateTargetDistance ();
				if (calculateTargetDistance > CATCH_UP_THRESHOLD) {
					catchingUp = true;
				}
			} else {
				rushBackToLane = true;
				targetPosition = laneCenter;
			}
			
			// Applies only while the model's normalized x is strictly between 0 and 1. The target
			// x is capped at newX on the side given by the sign of ViewSpeedFactor. When the cap
			// wins, forceRetreat is set and z is held.
			if (Retreating) {
				var posFactor = Common.GameUtils.GetNormalizedPositionUnclamped(globals, model.posx);
				if(posFactor > 0 && posFactor < 1) {
					var newX = transform.position.x + FORCE_RETREAT_TARGETPOS * Common.GameUtils.ViewSpeedFactor (model, GameManager.Instance.GetPlayerTeam(), true);
					targetPosition.x = Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam(), false) >= 0 ? Mathf.Min(targetPosition.x, newX) : Mathf.Max(targetPosition.x, newX);
					forceRetreat = targetPosition.x == newX;
					if(forceRetreat)
						targetPosition.z = transform.position.z;
				}
			}

			agent.SetDestination(targetPosition);
		}
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so the result is 3 to 7.
	/// </summary>
	private void RollFramesInDestination() {
		framesInDestination = UnityEngine.Random.Range (3, 8);
	}

	/// <summary>
	/// Returns true once per 3–7 calls. In LongDistanceMelee UpdatePosition calls it twice per
	/// step, so the melee and ticket refreshes draw from the same countdown.
	/// </summary>
	private bool CountFramesInDestination() {
		framesInDestination--;
		if (framesInDestination <= 0) {
			RollFramesInDestination();
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Finds where the lane's x line crosses the circle of reach around the enemy: topZ = sqrt(R² −
	/// (laneX − enemyX)²). It then reserves the nearer crossing unless that is farther from the
	/// enemy than the previous spot or the current position.
	/// </summary>
	void MoveToMeleePosition(Vector2 laneCenter, float maxDistanceFromLane, int longDistanceDir, float currentZ, bool commonZone) {
		var prevTicket = UsingTicket ? (Vector2?)ticket.position : null;

		var enemy = model.AttackComponent.Enemy;
		var enemyGO = CoreGame.GameUtils.FindUnityGameObject (enemy.gameObjectId);
		float maxAttackDistance = MaxAttackDistance(enemy);
		float enemyX = enemyGO.transform.position.x;
		float enemyZ = enemyGO.transform.position.z;
		var laneX = laneCenter.x;
		// Example: enemy at x 10, z 0, reach 5 and laneX 13 give topZ 4, so the candidates are z
		// ±4. A lane beyond reach yields 0, which is the enemy's z.
		var topZ = Mathf.Sqrt (Mathf.Max (0f, -enemyX * enemyX + 2 * enemyX * laneX + maxAttackDistance * maxAttackDistance - laneX * laneX)) ;

		var z1 = enemyZ + topZ;
		var z2 = enemyZ - topZ;
		
		var closestZ = Mathf.Abs (currentZ - z1) < Mathf.Abs (currentZ - z2) ? z1 : z2;
		var target = new Vector2(targetPosition.x, closestZ);
		
		Debug.DrawRay (new Vector3(target.x, 0, target.y), Vector3.up * TICKET_STEP_BACK * 5, Color.yellow);
	
		// The own reservation is released first so it cannot block the search.
		RemoveTicket ();
		var askForTicket = AskForTicket(target, laneCenter, maxDistanceFromLane, longDistanceDir, commonZone);


		var look4ticket = !askForTicket.HasValue;
		if (askForTicket.HasValue) {
			var pos = new Vector2 (enemyX, enemyZ);
			var distanceTicket = (askForTicket.Value - pos).sqrMagnitude;
			// A new spot is rejected if it is farther from the enemy than the previous spot or the
			// unit's current position. Squared distances are compared.
			if ((prevTicket.HasValue && (prevTicket.Value - pos).sqrMagnitude < distanceTicket) ||
				((agent.transform.position - enemyGO.transform.position).sqrMagnitude < distanceTicket)) {
				look4ticket = true;
			} else {
				targetPosition = new Vector3(askForTicket.Value.x, transform.position.y, askForTicket.Value.y);
			}
		}
		// On rejection or no spot, the previous reservation is restored so the unit keeps its
		// place.
		if (look4ticket) {
			RemoveTicket();
			if(prevTicket.HasValue) {
				AddTicket(prevTicket.Value);
				
			
				Debug.DrawRay (new Vector3(prevTicket.Value.x, 0, prevTicket.Value.y), Vector3.up * 5, Color.green);
			}
		}
	}

	/// <summary>
	/// Re-reserves a given position with the usual padded radius.
	/// </summary>
	private void AddTicket(Vector2 prevTicket) {
		ticket.position = prevTicket;
		ticket.radius = agent.radius + TICKET_PADDING;
		ticketSystem.AddReservation (ticket);
	}
	
	/// <summary>
	/// Asks FindSpot for a free spot near target within the allowed lane distance. The step is in
	/// x, plus 0.75 in z toward zDir when that is nonzero. On success the spot is stored in ticket
	/// and reserved. Returns null when no spot is found.
	/// </summary>
	private Vector2? AskForTicket(Vector2 target, Vector2 laneCenter, float maxDistanceFromLane, int zDir = 0, bool commonZone = false, bool addReservation = true) {
		var closeToMinion = new Vector2 (agent.transform.position.x, agent.transform.position.z);
		var ticket_padding = agent.radius + TICKET_PADDING;
		var xStepBack = TICKET_STEP_BACK * Common.GameUtils.ViewSpeedFactor (model, GameManager.Instance.GetPlayerTeam (), true);

		var zStepBack = zDir != 0 ? new Vector2(xStepBack, Math.Sign (zDir) * TICKET_STEP_BACK_COMMON_ZONE_Z) : new Vector2(xStepBack, 0);
		
		bool found;
		var result = ticketSystem.FindSpot (target, ticket_padding, model.team, laneCenter, closeToMinion, 
		                                   commonZone ? TICKET_MAX_SEPARATION : maxDistanceFromLane,
		                                   zStepBack,
		                                    commonZone,
		                                   out found);
		if (addReservation) {
			if (found) {
				ticketSystem.AddReservation (ticket);
				ticket.position = result;
				ticket.radius = ticket_padding;
				
			} else { 
				ticket.radius = 0;
			}
		}
		return found ? result : (Vector2?)null;
	}
	
	/// <summary>
	/// Zeroing the radius is what UsingTicket reads as holding no spot.
	/// </summary>
	private void RemoveTicket() {
		if (ticketSystem != null) {
			ticketSystem.RemoveReservation (ticket);
			ticket.radius = 0;
		}
		
	}
	#endregion

	/// <summary>
	/// True when the model's move component reports retreating. PhysicCollision and UpdatePosition
	/// reverse or cap movement with it.
	/// </summary>
	private bool Retreating { get { 
			return model != null && model.MoveComponent != null && model.MoveComponent.Retreating;
		}
	}

	#region rush back to lane
	private bool rushBackToLane = false;
	#endregion

	/// <summary>
	/// Only the x gap counts, so lateral dribbling does not trigger catching up.
	/// </summary>
	private float CalculateTargetDistance() {
		return Mathf.Abs((transform.position - targetPosition).x);
	}
	
	/// <summary>
	/// Releases the spot before jumping to the lane center, so the old reservation does not linger.
	/// </summary>
	private void Teleport() {
		
		Vector3 laneCenter = CoreGame.GameUtils.GetPosition (Globals, model.posx, model.lane);

		RemoveTicket();
		agent.Warp(laneCenter);
	}
	
	public State GetState() {
		return state;
	}

	public Common.GameObject GetTarget() {
		return model.AttackComponent.Enemy;
	}

	/// <summary>
	/// Arrived when no path is pending, the remaining distance is within stopping distance, and the
	/// agent has no path or has stopped.
	/// </summary>
	bool ReachedDestination() {

	    // Check if we've reached the destination
	    if (!agent.pathPending) {
	 	    
			if(agent.remainingDistance <= agent.stoppingDistance) {
				
				if (!agent.hasPath || agent.velocity.sqrMagnitude == 0f) {
					
				    return true;
				}
			}
		}

		return false;
	}

	bool WillCollide(float seconds) {
		NavMeshHit hit;
		
		Vector3 futurePos = agent.transform.position + agent.velocity * seconds;

		bool collision = NavMesh.Raycast (agent.transform.position, futurePos, out hit, NavMesh.AllAreas);

		if (collision)
			Debug.DrawRay (hit.position, Vector3.up, Color.red);
		return collision;
	}

	/// <summary>
	/// Casts a line along x from the agent against its own team's layer to detect a teammate ahead.
	/// The length is ViewSpeed times the given value, reversed while retreating.
	/// </summary>
	bool PhysicCollision(float seconds) {
		
		Vector3 agentPosition = agent.transform.position;
		Vector3 velocity = Vector3.right * Common.GameUtils.ViewSpeed(model, GameManager.Instance.GetPlayerTeam(), false) * seconds;
		if (Retreating)
			velocity = -velocity;
		RaycastHit hit;
		int mask = LayerMask.GetMask( new string[] { (model.team == Common.PlayerTeam.Red) ? "RedTeam" : "BlueTeam"});

		bool collision = Physics.Linecast (agentPosition, agentPosition + velocity, out hit, mask);
		
		Debug.DrawRay (agentPosition + Vector3.up * 2, velocity, collision ? Color.red : Color.green);
		if (collision)
			Debug.DrawRay (hit.point, Vector3.up * 10, Color.red);
		return collision;
	}
	#region rotations

	/// <summary>
	/// Dead units keep their last facing.
	/// </summary>
	void RotateTowards(Transform target, float factor = 1f) {
		if(state == State.Dead)
			return;

		RotateTowards (target.position, factor);
	}

	/// <summary>
	/// The direction is flattened to the ground plane. A zero direction is skipped because
	/// LookRotation needs a nonzero vector. Each call turns at most deltaTime × rotationSpeed ×
	/// factor degrees.
	/// </summary>
	void RotateTowards(Vector3 lookAt, float factor = 1f) {
		var direction = (lookAt - transform.position);
		direction.y = 0;
		if (direction != Vector3.zero) {
			
			var targetRotation = Quaternion.LookRotation (direction);
			
			
			Debug.DrawLine (transform.position, lookAt, Color.yellow);
			transform.rotation = Quaternion.RotateTowards (transform.rotation, targetRotation, Time.deltaTime * rotationSpeed * factor);
		}
	}
	#endregion

	#region hints
	/// <summary>
	/// hintTarget is created in Start, so this needs Start to have run.
	/// </summary>
	public void SetHintState (HintTarget.TargetState state, Color color) {
		hintTarget.SetHintState (state, color);
	}

	#endregion
	
	
	private Common.Globals Globals {
		get {
			return GameManager.Instance.Globals;
		}
	}
	
	
	#region ViewInterface implementation
	
	/// <summary>
	/// Binds the model and resets per-life state so pooled objects can be reused. Invokers get a
	/// fixed reservation and no agent; other units spawn at the lane center with a random, clamped
	/// z offset. It also sets facing, materials, UI and hint bindings.
	/// </summary>
	public  void OnViewStart (ViewEventArgs args) {
		if (!started)
			Start ();
		
		model = args.target;
		switch (GameManager.Instance.longRangeFixType) {
		case GameManager.LongRangeFixType.None:
			isMelee = false;
			break;
		case GameManager.LongRangeFixType.All:
			isMelee = true;
			break;
		case GameManager.LongRangeFixType.HasProjectile:
			isMelee = model.Stats.projectile_params == null;
			break;
		case GameManager.LongRangeFixType.BelowRange:
			isMelee = model.Stats.range < GameManager.Instance.longRangeFixRange;
			break;
		// An unknown setting leaves isMelee at its previous value.
		default:
			break;
		}
		
		// Units start stationary, so their first step requests a spot.
		state = State.Stationary;
		RollFramesInDestination();
		ticketSystem = TicketSystem.Instance;
		
		agent.radius = model.Stats.radius * CoreGame.GameUtils.GetUnitScale (Globals);
		obstacle.radius = agent.radius;
		agent.speed = Mathf.Abs(model.Stats.speed);
		originalSpeed = agent.speed;
		originalAcceleration = agent.acceleration;
		catchingUp = false;
		rushBackToLane = false;
		ticket.radius = 0;
		ticket.gameObject = gameObject;
		
		// Collider, obstacle and agent radius end up equal to the stat radius.
		CapsuleCollider attackCollider = GetComponent<CapsuleCollider>();
		attackCollider.radius = model.Stats.radius;
		obstacle.radius = model.Stats.radius;
		agent.radius = model.Stats.radius;
		
		// Team layer is what PhysicCollision masks on to find teammates ahead.
		gameObject.layer = LayerMask.NameToLayer ((model.team == PlayerTeam.Red) ? "RedTeam" : "BlueTeam");
		
		switch (model.type) {
		// Invokers do not move. Their padded reservation keeps other units' spots away from them.
		case GameObjectType.Invoker:
			agent.enabled = false;
			obstacle.enabled = false;
			ticket.gameObject = gameObject;
			ticket.position = new Vector2(transform.position.x, transform.position.z);
			ticket.radius = obstacle.radius + TICKET_PADDING_INVOKER;
			ticketSystem.AddReservation (ticket);
			break;
		default:
			obstacle.enabled = false;
			agent.enabled = true;
			Vector3 laneCenter = CoreGame.GameUtils.GetPosition (Globals, model.posx, model.lane);
			float offsetZ = UnityUtils.RandomNormal(DRIBBLE_AMOUNT, 0f);
			if(Mathf.Abs(offsetZ) > SPAWN_Z_RANGE)
				offsetZ = SPAWN_Z_RANGE * Mathf.Sign(offsetZ);
			laneCenter.z += offsetZ;
			// Warp returns false when no NavMesh point is found near the target.
			if (!agent.Warp (laneCenter))
				Debug.LogWarning ("Unable to warp minion agent");
			
			break;
		}
		currentSpeed = 0;
		recalculateSpeedCooldown = RECALCULATE_SPEED_TIME_START;
		if (animHasParams.Speed)
			animator.SetFloat (AnimParameter.Speed, currentSpeed);


		if (animHasParams.Interrupt)
			animator.SetBool (AnimParameter.Interrupt, false);

		// Units on the player's team face +x and others face -x. The same flag selects the
		// material index.
		var directionToRight = model.team == CoreGame.GameUtils.GetPlayerTeam();
		agent.updateRotation = true;
		if(directionToRight)
			transform.LookAt (transform.position + Vector3.right);
		else
			transform.LookAt (transform.position + Vector3.left);
		
		gameObject.tag = "Unit";
		int materialIndex = 0;
		var applyMaterialTexture = false; 
		// Only Minion units get the material swap. The array is written back because the materials
		// property returns a copy.
		if (model.type == GameObjectType.Minion) {
			materialIndex = directionToRight ? 0 : 1;
			applyMaterialTexture = true;
		} 
			
		var changedMaterial = false;
		if (applyMaterialTexture) {
			SkinnedMeshRenderer[] meshes = GetComponentsInChildren<SkinnedMeshRenderer>();
			
			foreach (SkinnedMeshRenderer mesh in meshes) {
				if(mesh != null) {
					if(materials.Length > materialIndex) {
						changedMaterial = true;
						var temp = mesh.materials;
						temp[0] = materials[materialIndex];
						mesh.materials = temp;
					}
				}
			}
		}
		
		var characterEffects = gameObject.GetComponent<CharacterEffects>();
		if (characterEffects) {
			// Set only when a material was actually replaced.
			characterEffects.resetOriginalMaterialsOnPostStart = applyMaterialTexture && changedMaterial;
		}


		CalculateDribbleSkew();
		
		
		// Unit deployments are broadcast with name, team and lane.
		if (model.type == GameObjectType.Unit) {
			var experienceParams = new Common.Parameters ();
			experienceParams.Add ("name", gameObject.name);
			experienceParams.Add ("team", model.team.ToString());
			experienceParams.Add ("lane", model.lane.ToString());
			Messenger<Common.Parameters>.Broadcast (MessengerEventsEnum.UNIT_DEPLOYED, experienceParams);
		}
		// A CharacterUI component is expected on the same object.
		gameObject.GetComponent<CharacterUI> ().SetModel (model);
		var hintViewer = gameObject.GetComponent<HintViewer> ();
		if (hintViewer)
			hintViewer.Init (model);
		
	}

	/// <summary>
	/// Fires one animation trigger per charge, only when depth and repeat are both 0. The trigger
	/// depends on power type: Attack for none or unknown, the chosen PowerUp variant for active,
	/// and Auto for automatic.
	/// </summary>
	public void OnViewCharge (ViewEventArgs args) {

		if (state == State.Dead || null == animator) {
			return;
		}

		int depth = args.parameters != null && args.parameters.Keys.Contains ("depth") ? (int) args.parameters ["depth"] : 0;
		int repeat = args.parameters != null && args.parameters.Keys.Contains ("repeat") ? (int) args.parameters ["repeat"] : 0;

		if (depth == 0 && repeat == 0) { 
			var animPlay = false;
			var param = 0;
			switch (args.powerType) {
			case PowerType.None:
			default:
				animPlay = animHasParams.Attack;
				param = AnimParameter.Attack;
				break;
			case PowerType.Active:
				switch (powerupParam) {
				case PowerUpParam.PowerUp:
					param = AnimParameter.PowerUp;
					animPlay = animHasParams.PowerUp;
					break;
				case PowerUpParam.PowerUpB:
					param = AnimParameter.PowerUpB;
					animPlay = animHasParams.PowerUpB;
					break;
				case PowerUpParam.PowerUpC:
					param = AnimParameter.PowerUpC;
					animPlay = animHasParams.PowerUpC;
					break;
				}

				// Falls back to the plain PowerUp trigger when the animator lacks the chosen
				// variant.
				if (!animPlay) {
					param = AnimParameter.PowerUp;
					animPlay = animHasParams.PowerUp;
				}
				break;
			case PowerType.Automatic:
				animPlay = animHasParams.Auto;
				param = AnimParameter.Auto;
				break;
			}
			if (animPlay) {
				animator.SetTrigger (param);
			}
			
		}
	}

	public  void OnViewAttack (ViewEventArgs args) {
	}

	/// <summary>
	/// Only marks the state; the next FixedUpdate performs the warp.
	/// </summary>
	public  void OnViewTeleport (ViewEventArgs args) {
		if(state != State.Dead)
			state = State.Teleporting;
	}

	public  void OnViewIdle (ViewEventArgs args) {
	}

	/// <summary>
	/// Lets RecalculateSpeed ease the Speed parameter again.
	/// </summary>
	public  void OnViewWalk (ViewEventArgs args) {
		recalculateSpeed = true;
	}


	/// <summary>
	/// Runs once per life, because later calls see State.Dead. A shoved non-invoker keeps its agent
	/// enabled so Update can finish the shove warp; otherwise the agent is disabled.
	/// </summary>
	public  void OnViewDestroyed (ViewEventArgs args) {
		if (state != State.Dead) {

			if (animHasParams.Stun)
				animator.SetBool (AnimParameter.Stun, false);

			if (animHasParams.Dead)
				animator.SetBool (AnimParameter.Dead, true);
			
			if (animHasParams.Die)
				animator.SetTrigger (AnimParameter.Die);
			
			if (shoved == true && model.type != GameObjectType.Invoker) {
				obstacle.enabled = false;
				agent.enabled = true;
			} else {
				obstacle.enabled = false;
				agent.enabled = false;
			}
			
			Collider attackCollider = GetComponent<Collider>();
			if(attackCollider != null)
				attackCollider.enabled = false;
			
			state = State.Dead;

			RemoveTicket ();
			var experienceParams = new Common.Parameters ();
			experienceParams.Add ("name", gameObject.name);
			experienceParams.Add ("team", model.team.ToString ());
			Messenger<Common.Parameters>.Broadcast (MessengerEventsEnum.UNIT_DESTROYED, experienceParams);
			
			// The skull effect is shown for enemy Unit deaths.
			if (model.type == GameObjectType.Unit && model.team != GameManager.Instance.GetPlayerTeam()) {
				LaunchSkullParticle();
			}
			
			if (model != null) {
				if (model.type == GameObjectType.Invoker) {
					var camera = CameraController.Instance;
					if (camera) {
						camera.StartFollow (gameObject, true);
					}
				}
			}
			
			// Deactivation is delayed by destroyTime; a negative value skips it.
			if(destroyTime >= 0)
				StartCoroutine (RemoveFromScene ());

			if (model.type == GameObjectType.Invoker) {
				string eventId = "battle_destroy";
				Dictionary<string, string> parameters = new Dictionary<string,string> () {
					{"mode_id", GameManager.NextGameMode.ToString()},
					{"battle_id", GameManager.Instance.BattleId},
					{"object_id", gameObject.name},
					{"index", model.gameObjectId.ToString()}
				};
				TrackingClient.trackCustomEvent (eventId, parameters);
			}
		}
	}

	/// <summary>
	/// Maps the unit's world position to viewport coordinates with the camera rendering its layer.
	/// It then converts that to a world point for the UI camera, so the particle starts over the
	/// same screen spot.
	/// </summary>
	private void LaunchSkullParticle() {
		
		var uiCamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
		var worldCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		
		Vector3 pos = worldCamera.WorldToViewportPoint(transform.position);
		
		pos.z = -uiCamera.transform.position.z;
		MinionDeployParticle particle = UnityEngine.GameObject.FindObjectOfType<MinionDeployParticle> ();
		if (particle != null && particle.target.gameObject && particle.target.gameObject.activeInHierarchy)
			particle.StartAt(uiCamera.ViewportToWorldPoint(pos));
	}
	
	/// <summary>
	/// Disables movement components and the object before releasing the spot.
	/// </summary>
	public void OnRemoved() {
		agent.enabled = false;
		obstacle.enabled = false;
		gameObject.SetActive (false);
		RemoveTicket ();
	}
	
	public  void OnViewStatModifierEnd (ViewEventArgs args) {
	}

	/// <summary>
	/// Waits destroyTime, then disables agent, obstacle and object, and clears Interrupt for reuse.
	/// </summary>
	IEnumerator RemoveFromScene() {
		yield return new WaitForSeconds (destroyTime);
		agent.enabled = false;
		obstacle.enabled = false;
		gameObject.SetActive (false);

		if (animHasParams.Interrupt)
			animator.SetBool (AnimParameter.Interrupt, false);
	}

	/// <summary>
	/// A stunned unit gives up its spot; FixedUpdate halts it in place.
	/// </summary>
	public  void OnViewStunnedBegin (ViewEventArgs args) {
		if(state != State.Dead) {
			if (animHasParams.Stun)
				animator.SetBool (AnimParameter.Stun, true);

			state = State.Stunned;
			RemoveTicket ();
		}
	}

	public  void OnViewStunnedEnd (ViewEventArgs args) {
		if(state != State.Dead) {
			if (animHasParams.Stun)
				animator.SetBool (AnimParameter.Stun, false);

			if (animHasParams.Interrupt)
				animator.SetBool (AnimParameter.Interrupt, false);

			// Returning to Stationary makes the next step request a spot again.
			state = State.Stationary;
		}
	}

	/// <summary>
	/// Targets the point where the line through this unit and args.target crosses the lane's x
	/// line, clamped to 10 from the lane center in z. If a wall lies between, the target is pulled
	/// back from the wall by args.target's radius. Update then warps the unit there over
	/// shoveData.time.
	/// </summary>
	public  void OnViewShovedBegin (ViewEventArgs args) {
		shoveData.speed = Mathf.Abs(args.parameters ["speed"]);
		shoveData.time = args.parameters ["time"];
		var shovedObject = CoreGame.GameUtils.FindUnityGameObject (args.target.gameObjectId);
		Vector3 position = CoreGame.GameUtils.GetPosition (Globals, args.position, args.lane);;
		Vector2 laneCenter2 = new Vector2 (position.x, position.z);
		var unitPos = new Vector2 (base.gameObject.transform.position.x, base.gameObject.transform.position.z);
		var shovedPos = new Vector2 (shovedObject.transform.position.x, shovedObject.transform.position.z);
		// Vector2.down changes only y (world z), so the second line is the lane's constant-x line.
		Vector2 outside = MathUtils.LineIntersectionPoint (unitPos, shovedPos, laneCenter2, laneCenter2 + Vector2.down);
		if (Mathf.Abs (outside.y - laneCenter2.y) > SHOVE_MAX_SEPARATION) {
			outside.y = laneCenter2.y + SHOVE_MAX_SEPARATION * Mathf.Sign (outside.y - laneCenter2.y);
		}
		const float crossY = 0.25f;
		Vector3 from = new Vector3 (shovedPos.x, crossY, shovedPos.y);
		Vector3 to = new Vector3 (outside.x, crossY, outside.y);
		RaycastHit wallHit;
		var hitWall = Physics.Linecast (from, to, out wallHit, LayerMask.GetMask (new string[] { WALL_LAYER_NAME }));
		shoveData.targetPos = (!hitWall) ? new Vector3 (outside.x, base.gameObject.transform.position.y, outside.y) :
			new Vector3 (outside.x, base.gameObject.transform.position.y, wallHit.point.z - args.target.Stats.radius * Mathf.Sign (wallHit.point.z - laneCenter2.y));
		var debugTime = Mathf.Max (shoveData.time, 1f);
		var debugColor = new Color (RUSH_START_FACTOR, 0.5f, 0f, 1f);
		Debug.DrawLine (from, to, debugColor, debugTime);
		Debug.DrawRay (from, Vector3.up * 3f, debugColor, debugTime);
		Debug.DrawRay (to, Vector3.up * 3f, debugColor, debugTime);
		if (hitWall) { 
			Debug.DrawRay (wallHit.point.WithY (0), Vector3.up * 5, Color.red, debugTime);
		}
		shoveData.direction = shoveData.targetPos - base.gameObject.transform.position;
		var nativeDistance = shoveData.speed * shoveData.time;
		var substDistance = shoveData.direction.magnitude;
		// Rescales speed so the shove lands exactly on target in time. Example: speed 4 over 0.5 s
		// covers 2; with 3 units to go the speed becomes 6.
		shoveData.speed *= substDistance / nativeDistance; 

		shoveData.direction.Normalize ();

		Debug.DrawRay (base.gameObject.transform.position + new Vector3 (0, 0.25f, 0), 
		               shoveData.direction * shoveData.speed * shoveData.time,
		               Color.green, shoveData.time);

		Debug.DrawRay (new Vector3 (outside.x, 0, outside.y), Vector2.up * 3, Color.green, shoveData.time);
		// From here Update moves the unit and UpdatePosition skips it until time runs out.
		shoved = true;
		RemoveTicket ();
	}

	public void OnViewShovedEnd (ViewEventArgs args) {
	}

	/// <summary>
	/// A positive ride parameter starts a ride toward args.target's object, or toward the lane
	/// position when no object is found. The agent is disabled and the spot released.
	/// </summary>
	public  void OnViewProjectile (ViewEventArgs args) {

		if (args.parameters ["ride"] > 0 && state != State.Dead) {
			rideData.speed = Mathf.Abs(args.parameters ["speed"]);
			var targetGO = args.target == null ? null : CoreGame.GameUtils.FindUnityGameObject (args.target.gameObjectId);
			rideData.target = targetGO;
			rideData.targetPos = (targetGO == null) ? CoreGame.GameUtils.GetPosition (Globals, args.position, args.lane) :
					targetGO.transform.position;
			state = State.Riding;
			obstacle.enabled = false;
			agent.enabled = false;
			RemoveTicket ();
			
		}
	}

	public  void OnViewDeploy (ViewEventArgs args) {
	}

	/// <summary>
	/// Also called with null args when the game finishes. It re-enables the agent and leaves the
	/// unit stationary, which then requests a spot.
	/// </summary>
	public  void OnViewRideEnd (ViewEventArgs args = null) {
		if (state == State.Riding && state != State.Dead) {
			state = State.Stationary;
			if (animHasParams.RideOver)
				animator.SetTrigger (AnimParameter.RideOver);
			rideData.speed = 0;
			rideData.target = null;
			rideData.targetPos = Vector3.zero;
			obstacle.enabled = false;
			agent.enabled = true;
		}
	}

	/// <summary>
	/// Sets Interrupt when interrupt or fakeInterrupt is nonzero. It is cleared on view start, stun
	/// end and removal.
	/// </summary>
	public  void OnViewAttackIdle (ViewEventArgs args) {
		if (animHasParams.Interrupt) {
			if (args.parameters != null) {
				if (args.parameters.ContainsKey ("interrupt") && args.parameters ["interrupt"] != 0 ||
				    args.parameters.ContainsKey ("fakeInterrupt") && args.parameters ["fakeInterrupt"] != 0) {
					animator.SetBool (AnimParameter.Interrupt, true);
				}
			}
		}
	}

	public  void OnViewEvadeBegin (ViewEventArgs args) {
	}
	
	public  void OnViewEvadeEnd (ViewEventArgs args) {
	}
	
	public  void OnViewBonusActivate (ViewEventArgs args) {
	}

	/// <summary>
	/// Applies the shader name from the tutorial event to red-team units once a model is bound.
	/// OnHighlightInvokerBlue does the same for blue.
	/// </summary>
	void OnHighlightInvokerRed (Common.Parameters parameters) {
		if (model != null && model.team == PlayerTeam.Red) {
			var effects = gameObject.GetComponent<CharacterEffects>();
			effects.EffectName = parameters.ParseString ("shader", string.Empty);
		}
	}

	void OnHighlightInvokerBlue (Common.Parameters parameters) {
		if (model != null && model.team == PlayerTeam.Blue) {
			var effects = gameObject.GetComponent<CharacterEffects>();
			effects.EffectName = parameters.ParseString ("shader", string.Empty);
		}
	}

}

#endregion
