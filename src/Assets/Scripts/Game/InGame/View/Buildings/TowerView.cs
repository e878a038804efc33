/*
 * Drives the visible side of a tower. OnViewStart binds the model, swaps in a team material, picks
 * the idle facing and registers a circular ticket reservation; it calls Start first if needed,
 * because Start reads model.team. FixedUpdate turns rotatePivot toward the model's attack enemy
 * and turns it back to lookAtDir once lookFrontCooldown passes with no target or stun. LateUpdate
 * polls GameManager.TestInfluence with an area detector to switch between wake and sleep triggers.
 * OnViewDestroyed plays the death animation, releases the reservation, broadcasts and tracks the
 * event, and hides the object after timeToDie.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using CoreGame;
using InGame.View;
using Messages;
using UnityEngine;
using UnityEngine.AI;
using GameObject = Common.GameObject;
using GameUtils = CoreGame.GameUtils;

public class TowerView : MonoBehaviour, ViewInterface
{
	/// <summary>
	/// Margin added to the NavMeshObstacle radius when sizing the ticket reservation.
	/// </summary>
	internal const float TICKET_PADDING = 0.1f;

	public float rotationSpeed = 60;
	public float restoreRotationSpeed = 30;
	public Transform rotatePivot;
	public Material[] materials;
	public float timeToDie = 5;
	public float detectionDistance = 30;
	/// <summary>
	/// Poll interval used while asleep, so a sleeping tower notices approaching enemies quickly;
	/// while awake LateUpdate uses recheckTimeSleep instead.
	/// </summary>
	public float recheckTimeWakeUp = 0.25f;
	public float recheckTimeSleep = 1.5f;
	/// <summary>
	/// Countdown that LateUpdate decrements each frame; when it reaches zero, the influence test
	/// runs.
	/// </summary>
	float checkCooldown;

	GameObject model;
	GameObject target;

	Animator animator;

	TicketSystem ticketSystem;
	Vector3 baseDir;

	/// <summary>
	/// Records which animator parameters exist, so each SetTrigger or SetBool is skipped on
	/// controllers that lack it.
	/// </summary>
	AnimHasParameter animHasParams = new AnimHasParameter();
	/// <summary>
	/// Set once by OnViewDestroyed; it stops FixedUpdate rotation and stops the death sequence from
	/// repeating.
	/// </summary>
	bool died;
	bool awake;
	/// <summary>
	/// Area query built in Start and passed to TestInfluence from LateUpdate.
	/// </summary>
	Influence wakeUpDetector;

	HintTarget hintTarget;

	CameraController camController;

	Color hintColor = Color.cyan;
	HintTarget.TargetState prevHintState;
	/// <summary>
	/// Public so other code can change it; Update compares it to prevHintState and pushes any
	/// change to hintTarget.
	/// </summary>
	public HintTarget.TargetState hintState;

	/// <summary>
	/// Idle facing, assigned in OnViewStart and used by FixedUpdate whenever the tower has nothing
	/// to track.
	/// </summary>
	private Vector3 lookAtDir;
	public float lookFrontCooldown = 0.75f;
	private float lookFrontCooldownCounter;

	/// <summary>
	/// Cleared on death so that a later OnViewStart runs Start again.
	/// </summary>
	bool started = false;
	Reservation ticket = new Reservation();

	void Start()
	{
		animator = GetComponentInChildren<Animator>();
		animHasParams.Set(animator);

		camController = CameraController.Instance;

		hintTarget = new HintTarget(gameObject);

		//	Creamos nuestro wake up detector
		wakeUpDetector = new Influence();
		wakeUpDetector.id = "INTERNAL-TowerWakeUp";
		wakeUpDetector.side = InfluenceSide.Enemy;
		wakeUpDetector.type = InfluenceType.Area;
		wakeUpDetector.count = 0; //0 significa infinito
		wakeUpDetector.units = GameObjectType.Minion | GameObjectType.Unit;
		// With the default detectionDistance of 30, both radius and distance become 15.
		wakeUpDetector.radius = detectionDistance / 2f;
		wakeUpDetector.distance = detectionDistance / 2f;

		transform.LookAt(transform.position + lookAtDir);
		baseDir = transform.forward;
		baseDir.y = 0;

		// Requires model to be assigned already, which OnViewStart does before it calls Start.
		gameObject.layer = LayerMask.NameToLayer(model.team == PlayerTeam.Red ? "RedTeam" : "BlueTeam");
		tag = "Tower";

		started = true;
	}

	public HintTarget GetHintTarget()
	{
		return hintTarget;
	}

	public void SetHintState( HintTarget.TargetState state, Color color)
	{
		hintState = state;
		// Syncing prevHintState stops Update from applying the same state again on the next frame.
		prevHintState = state;
		hintTarget.SetHintState(state, color);
	}

	void Update()
	{
		//This is used by the tutorial to show an arrow above this object.
		//I don't want to change the ViewInterface of the entire game, so i doing it by update.
		if (prevHintState != hintState)
		{
			SetHintState(hintState, hintColor);
		}
	}

	void FixedUpdate()
	{
		if(died == false)
		{
			bool restoreRotation = true;
			// The tower tracks whatever enemy the model's attack component currently holds, so
			// this overrides any target chosen in LateUpdate.
			var currentTarget = model != null ? model.AttackComponent.Enemy : null;

			if(target == null || target != currentTarget)
			{
				target = currentTarget;
			}
			
			if(target != null)
			{
				// If the Unity object can't be resolved, target is dropped and the tower falls
				// back to restoring its facing.
				var ccTarget = GameUtils.FindUnityGameObject(target.gameObjectId);

				if(ccTarget != null)
				{
					restoreRotation = false;
					// Reloading the counter keeps the last facing for lookFrontCooldown seconds
					// after tracking stops.
					lookFrontCooldownCounter = lookFrontCooldown;
					RotateTowards(ccTarget.transform.position, rotationSpeed);
				}
				else
				{
					target = null;
				}
			}

			// A stunned tower holds its current facing and doesn't turn back.
			if(model != null && model.stunCooldown > 0)
			{
				restoreRotation = false;
				lookFrontCooldownCounter = lookFrontCooldown;
			}

			lookFrontCooldownCounter -= Time.deltaTime;

			// With lookFrontCooldown 0.75, the turn back to lookAtDir starts about 0.75 s after
			// the last frame that had a target or stun.
			if(restoreRotation && lookFrontCooldownCounter <= 0)
			{
				lookFrontCooldownCounter = 0f;
				RotateTowards(transform.position + lookAtDir, restoreRotationSpeed);
			}
		}
	}

	void RotateTowards(Vector3 lookAt, float speed)
	{
		var direction = lookAt - transform.position;
		// Flattening y keeps the rotation to yaw only, so the pivot never tilts toward targets
		// above or below it.
		direction.y = 0;
		
		var targetRotation = Quaternion.LookRotation(direction);

		// The step is capped in degrees. At speed 60 and a 0.02 s step, the pivot turns at most
		// 1.2 degrees per call.
		rotatePivot.rotation = Quaternion.RotateTowards(rotatePivot.rotation, targetRotation, Time.deltaTime * speed);
	}

	/// <summary>
	/// ViewInterface 
	/// </summary>
	/// <param name="args">Arguments.</param>
	public void OnViewStart(ViewEventArgs args)
	{
		model = args.target;
		if(started == false)
		{
			Start();
		}

		//Cargamos la configuración de textura en base al material del jugador

		var materialReplaced = false;
		var teamIsPlayer = model.team == GameUtils.GetPlayerTeam();
		// Slot 0 of materials is for the player's own team and slot 1 for the opponent.
		var materialIndex = teamIsPlayer ? 0 : 1;

		foreach( var renderer in GetComponentsInChildren<SkinnedMeshRenderer>() )
		{
			if(renderer != null && materials.Length > materialIndex )
			{
				materialReplaced = true;

				// We should modify only the main material of the unit, not all the materials like this one.
				// But it will work until we have to change it
				var materials = renderer.materials;
				materials[0] = this.materials[materialIndex];
				// renderer.materials returns an array, so the changed array must be assigned back
				// for the swap to take effect.
				renderer.materials = materials;
			}
		}

		// In both branches, towers of the local player's team face Vector3.right and opposing
		// towers face Vector3.left.
		lookAtDir = GameUtils.GetPlayerTeam() == PlayerTeam.Red ? (model.team == GameUtils.GetPlayerTeam() ? Vector3.right : Vector3.left) : (model.team == PlayerTeam.Blue ? Vector3.right : Vector3.left);

		CharacterEffects effects = GetComponent<CharacterEffects>();
		if (materialReplaced == true && effects) {
			// Lets CharacterEffects capture the swapped materials as its originals.
			effects.ResetOriginalMaterials();
		}

		this.target = null;

		GetComponent<CharacterUI>().SetModel(model);

		ticketSystem = TicketSystem.Instance;
		ticket.gameObject = gameObject;
		ticket.position = new Vector2(transform.position.x, transform.position.z);
		// For example, an obstacle radius of 1.5 gives a reservation radius of 1.6.
		ticket.radius = GetComponent<NavMeshObstacle>().radius + TICKET_PADDING;
		if(ticketSystem != null) ticketSystem.AddReservation(ticket);

		if(animHasParams.Interrupt) animator.SetBool(AnimParameter.Interrupt, false);
	}

	public void OnViewIdle(ViewEventArgs args)
	{
	}

	public void OnViewWalk(ViewEventArgs args)
	{
	}

	///	Anima la acción de cargar
	public void OnViewCharge(ViewEventArgs args)
	{
		// A charge can arrive before LateUpdate has woken the tower, so the wake trigger is fired
		// here first.
		if(!awake)
		{
			if(animHasParams.WakeUp) animator.SetTrigger(AnimParameter.WakeUp);
			awake = true;
		}
		if(animHasParams.Attack) animator.SetTrigger(AnimParameter.Attack);

		// Postpones the next LateUpdate influence poll by the full awake interval.
		checkCooldown = recheckTimeSleep; //No rellamar el atan inmediatamente
		DispatchTutorialEvent(MessengerEventsEnum.TOWER_CHARGE);
	}

	public void OnViewAttack(ViewEventArgs args)
	{
	}

	public void OnViewDeploy(ViewEventArgs args)
	{
	}

	public void OnViewTeleport(ViewEventArgs args)
	{
	}

	public void OnRemoved()
	{
		NavMeshObstacle navMeshObstacle = GetComponent<NavMeshObstacle>();
		if(navMeshObstacle)
		{
			navMeshObstacle.enabled = false; 
		}

		// Releases the reservation so the area is no longer held for this tower.
		if(ticketSystem != null) ticketSystem.RemoveReservation(ticket);
		gameObject.SetActive(false);
	}

	public void OnViewDestroyed(ViewEventArgs args)
	{
		// Later destroy events are ignored, so the cleanup, camera shake and tracking happen once.
		if (!died)
		{
			died = true;
			target = null;
			if (animHasParams.Die) animator.SetTrigger(AnimParameter.Die);
			CapsuleCollider cc = GetComponent<CapsuleCollider>();
			if(cc) cc.enabled = false;
			NavMeshObstacle navMeshObstacle= GetComponent<NavMeshObstacle>();
			if(navMeshObstacle) navMeshObstacle.enabled = false;
			if(ticketSystem != null) ticketSystem.RemoveReservation(ticket);
			if(animHasParams.Dead) animator.SetBool(AnimParameter.Dead, true);

			if(camController)
			{
				var shake = true;

				if(args.parameters != null && args.parameters.ContainsKey("shake"))
				{
					// The camera shakes by default and is suppressed only when a "shake" parameter
					// equal to 0 is passed.
					shake = args.parameters["shake"] != 0;
				}

				if(shake)
				{
					camController.Shake(0.5f, 0.5f);
				}
			}

			DispatchTutorialEvent(MessengerEventsEnum.TOWER_DESTROYED);
			ticket.radius = 0f;//Este flag es internamente comprobado en el DeathDealer
			// Lets a later OnViewStart rerun Start, which recreates the detector and hint target.
			started = false;
			StartCoroutine(RemoveFromScene());

			// launch score particle
			if (GameManager.Instance != null && GameManager.Instance.Globals != null && GameManager.Instance.Globals.Get("SCORE_ON_TOWER_DESTROY") > 0) {
				// Runs only when the SCORE_ON_TOWER_DESTROY global is positive.
				var me = GetComponent<ModelConnection> ();
				me.LaunchScoreParticle (model.team);
			}

		    const string eventName = "battle_destroy";
		    // The index field carries the model's gameObjectId, and object_id carries the scene
		    // object's name.
		    var values = new Dictionary<string, string> {
		        { "mode_id", GameManager.NextGameMode.ToString() },
		        { "battle_id", GameManager.Instance.BattleId },
		        { "object_id", gameObject.name },
		        {"index", model.gameObjectId.ToString()}
		    };
		    TrackingClient.trackCustomEvent(eventName, values);
		}
	}

	IEnumerator RemoveFromScene()
	{
		// The wait gives the death animation timeToDie seconds before the object is hidden.
		yield return new WaitForSeconds(timeToDie);
		gameObject.SetActive(false);
		if(animHasParams.Interrupt) animator.SetBool(AnimParameter.Interrupt, false);
	}	

	private void DispatchTutorialEvent(MessengerEventsEnum e)
	{
		// Listeners always get the object name. Team and lane are added only when a model is
		// bound.
		Parameters parameters = new Parameters();
		parameters.Add( "name", gameObject.name );
		if (model != null) {
			parameters.Add ("team", model.team.ToString ());
			parameters.Add ("lane", model.lane.ToString ());
		} else {
			UnityEngine.Debug.LogWarning (this.name + ".TowerView.DispatchTutorialEvent(" + e + ") : model == null");
		}
		Messenger<Parameters>.Broadcast( e, parameters );
	}

	public void OnViewStunnedBegin(ViewEventArgs args)
	{
		if(animHasParams.Stun) animator.SetBool(AnimParameter.Stun, true);
	}

	public void OnViewStunnedEnd(ViewEventArgs args)
	{
		if(animHasParams.Stun) animator.SetBool(AnimParameter.Stun, false);
		if(animHasParams.Interrupt) animator.SetBool(AnimParameter.Interrupt, false);
	}

	public void OnViewShovedBegin(ViewEventArgs args)
	{
	}
	public void OnViewShovedEnd(ViewEventArgs args)
	{
	}

	public void OnViewProjectile(ViewEventArgs args)
	{
	}

	public void OnViewAttackIdle(ViewEventArgs args)
	{
		// The interrupt flag is set only when the "interrupt" parameter is present and non-zero.
		// OnViewStart, OnViewStunnedEnd and RemoveFromScene clear it.
		if(animHasParams.Interrupt && args.parameters != null && args.parameters.ContainsKey("interrupt") && args.parameters["interrupt"] != 0f)
		{
			animator.SetBool(AnimParameter.Interrupt, true);
		}
	}

	public void OnViewRideEnd(ViewEventArgs args)
	{
	}

	public void OnViewEvadeBegin(ViewEventArgs args)
	{
	}

	public void OnViewEvadeEnd(ViewEventArgs args)
	{
	}

	public void OnViewBonusActivate(ViewEventArgs args)
	{
	}

	public void OnViewStatModifierEnd(ViewEventArgs args)
	{
	}

	void LateUpdate()
	{
		if(GameManager.Instance != null)
		{
			if((checkCooldown -= Time.deltaTime) <= 0)
			{
				// The direction argument is 1 for Red and -1 for Blue, so the detector looks
				// toward the opposing side along the lane.
				var influences = GameManager.Instance.TestInfluence(model, model.team, model.posx, model.lane, 
					model.team == PlayerTeam.Red ? 1 : -1, wakeUpDetector);

				var doesWakeUp = influences.Any();

				if(doesWakeUp && !awake)
				{
					if(animHasParams.WakeUp) animator.SetTrigger(AnimParameter.WakeUp);
					awake = true;
					// This target lasts only until the next FixedUpdate, which replaces it with
					// the model's attack enemy.
					target = influences.First();
				}
				else if(!doesWakeUp && awake)
				{
					if(animHasParams.ToSleep) animator.SetTrigger(AnimParameter.ToSleep);
					awake = false;
					target = null;
				}

				// While awake, the tower rechecks every 1.5 s by default before going back to
				// sleep; while asleep, it rechecks every 0.25 s.
				checkCooldown = awake ? recheckTimeSleep : recheckTimeWakeUp;
			}
		}
	}

	/// <summary>
	/// Parameter names are hashed once, so animator calls and the existence checks compare
	/// integers.
	/// </summary>
	internal static class AnimParameter
	{
		internal static readonly int WakeUp = Animator.StringToHash("WakeUp");
		internal static readonly int Attack = Animator.StringToHash("Attack");
		internal static readonly int Die = Animator.StringToHash("Die");
		internal static readonly int Dead = Animator.StringToHash("Dead");
		internal static readonly int Stun = Animator.StringToHash("Stun");
		internal static readonly int Interrupt = Animator.StringToHash("Interrupt");
		internal static readonly int ToSleep = Animator.StringToHash("ToSleep");
	}

	internal class AnimHasParameter
	{
		internal bool WakeUp { get; private set; }
		internal bool Attack { get; private set; }
		internal bool Die { get; private set; }
		internal bool Dead { get; private set; }
		internal bool Stun { get; private set; }
		internal bool Interrupt { get; private set; }
		internal bool ToSleep { get; private set; }

		/// <summary>
		/// Each flag is true when the animator's parameter list contains a parameter with the
		/// matching hash, whatever its type.
		/// </summary>
		internal void Set (Animator animator)
		{
			this.WakeUp = animator.parameters.FirstOrDefault((a)=> a.nameHash == AnimParameter.WakeUp) != null;
			this.ToSleep = animator.parameters.FirstOrDefault((a)=> a.nameHash == AnimParameter.ToSleep) != null;
			this.Attack = animator.parameters.FirstOrDefault((a)=> a.nameHash == AnimParameter.Attack) != null;
			this.Die = animator.parameters.FirstOrDefault((a)=> a.nameHash == AnimParameter.Die) != null;
			this.Dead = animator.parameters.FirstOrDefault((a)=> a.nameHash == AnimParameter.Dead) != null;
			this.Stun = animator.parameters.FirstOrDefault((a)=> a.nameHash == AnimParameter.Stun) != null;
			this.Interrupt = animator.parameters.FirstOrDefault((a)=> a.nameHash == AnimParameter.Interrupt) != null;
		}
	}
}
