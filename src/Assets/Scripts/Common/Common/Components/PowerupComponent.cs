/*
 * Runs a unit's powerups as a frame-timed state machine. Charge starts an active or automatic
 * powerup through InternalCharge, and Update moves it from Charging through deployment and
 * Recovering back to Idle, repeating it or stepping to the next powerup in the active chain on the
 * way. Timings are kept as absolute simulation frames (nextStateFrame, nextCooldownFrame,
 * noReturnFrame), so GetState and SetState can save and restore them. Targets picked while
 * charging are held as ids in targets until InternalDeploy uses them. Active powerups are paid
 * from the mana of the invoker that OnAdded looks up, and Interrupt can cancel and refund them
 * before the no-return frame.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Messages;
using InGame;

using InGame.Utils;

namespace Common
{
	public class PowerupComponent : Component
	{

		public enum State
		{
			Idle,
			Charging,
			Recovering,
			Deploying
		}
		
		bool[] halting; // Indexed by powerup's chain depth

		public bool mustDieAfterPowerup = false;

		private Simulation simulation;
		private GameObject gameObject;
		private GameObject invoker; // The puppet master summoner of this unit
		private UnitDescription unitDescription;

		private List<int> targets = new List<int>();

		internal int playerId;
		
		private PowerType currentPowerup;
		
		private State state;
		private int nextStateFrame;
		private int nextCooldownFrame;
		/// <summary>
		/// A value of -1 means no limit, so Interrupt can always cancel while Charging.
		/// </summary>
		private int noReturnFrame;	// After this frame, powerup interrupts and abort will not be possible
		
		// Current active powerup chain depth
		private int depth;
		
		// Maximum depth of active powerups (automatic are counted separatedly)
		private int powerDepth;
		
		// How many times we've repeated the current powerup
		private int repeatCount;
		
		// How many frames to wait for repeats
		private int repeat;
		/// <summary>
		/// Delay in seconds between repeats; Repeat uses it for nextStateFrame instead of the
		/// powerup's charge time.
		/// </summary>
		private float repeatCooldown;
		
		public PowerupComponent(GameObject gameObject, Simulation simulation, UnitDescription unitDescription, int playerId)
		{
			this.simulation = simulation;
			this.gameObject = gameObject;
			this.unitDescription = unitDescription;
			var activePowerups = unitDescription.active.GetChain(p => p.chainPower);
			var automaticPowers = unitDescription.automatic.GetChain(p => p.chainPower);

			foreach(var p in activePowerups)
				p.type = PowerType.Active;
			foreach(var p in automaticPowers)
				p.type = PowerType.Automatic;
			
			// powerDepth is the number of active chain entries; it is the offset where automatic
			// entries start in halting and the base of MaxActiveDepth.
			powerDepth = activePowerups.Count();
			// A null entry or a missing "halt" parameter counts as halting. Example: an active
			// chain of two plus one automatic powerup gives three flags, with the automatic one at
			// index 2.
			halting = activePowerups.Union(automaticPowers).Select(p => p == null || Parameter.ParseBool(p.parameters, "halt", true)).ToArray();

			this.playerId = playerId;
		}

		public override void OnAdded ()
		{
			// Runs only while no invoker is known; if no invoker on this team has a matching
			// playerId, invoker stays null, active powerups are then charged without mana and
			// Interrupt refunds nothing.
			if(invoker == null)
			{
				// Find the user's invoker instance, which is the "puppet master" controlling our actions
				invoker = simulation.GetObjectsByType(GameObjectType.Invoker, gameObject.team)
						.Where(o => o.SummonerComponent.playerId == playerId).FirstOrDefault();
			}
		}

		/// <summary>
		/// Example: with powerDepth 2, an automatic powerup at depth 0 reads halting[2]; any other
		/// powerup type yields false.
		/// </summary>
		public bool CurrentPowerHalts =>
			currentPowerup == PowerType.Active ? halting[depth] :
			currentPowerup == PowerType.Automatic ? halting[powerDepth + depth] :
			false;
			
		public bool Halting => Attacking && CurrentPowerHalts;
		
		// Whether the state is of interest to other systems such as animator
		public bool Attacking => state == State.Charging || state == State.Deploying || state == State.Recovering;
		
		// When the unit is about to execute the powerup
		public bool Launching => state == State.Charging || state == State.Deploying;

		// When charging a powerup
		public bool Charging => state == State.Charging;
		
		// Reset the state if projectile dies while riding
		internal void OnProjectileRiddenDeath(Projectile riding)
		{
			// Only a Deploying unit whose ridden projectile died moves on, to Recovering, timed by
			// the current powerup's recover value; Update does nothing for Deploying, so this is
			// how that state ends.
			if(state == State.Deploying && riding == null)
			{
				var p = GetPowerup(currentPowerup, depth);
				nextStateFrame = FutureFrame(p.recover);
				state = State.Recovering;
			}
		}
		
		private int FutureFrame(float time)
		{
			// Truncates to whole frames: a time of 2.5 frame lengths schedules 2 frames ahead, and
			// a time shorter than one frame gives the current frame.
			return simulation.GetFrame() + (int)(time / Globals.FRAME_LENGTH);
		}

		internal bool Interrupt(ref bool fakeInterrupt)
		{
			if(Attacking)
			{
				// Refund mana
				if(state == State.Charging)
				{
					// Past the no-return frame the unit keeps charging; only fakeInterrupt is set
					// and nothing else changes.
					if(noReturnFrame < 0 || simulation.GetFrame() < noReturnFrame)
					{
						// The cost comes back only for Active powerups charged by a unit other
						// than the invoker, and nextCooldownFrame drops to 0 so CanDeployActive
						// allows a new charge at once.
						var powerup = GetPowerup(currentPowerup, depth);
						if(currentPowerup == PowerType.Active && invoker != null && gameObject != invoker && invoker.ManaComponent != null)
							invoker.ManaComponent.IncreaseMana(powerup.cost);
						nextCooldownFrame = 0;
					}
					else
					{
						fakeInterrupt = true;
						return false;
					}
				}

				// Deploying and Recovering are cut straight to Idle with no refund; resetting
				// depth abandons the rest of the active chain.
				depth = 0;
				
				state = State.Idle;

				// A unit flagged to die after its powerup also dies when interrupted.
				if(mustDieAfterPowerup)
				{
					Die();
				}

				return true;
			}
			return false;
		}

		public override void Update(float deltaTime)
		{
			// Charging and Recovering wait until nextStateFrame; Deploying waits for
			// OnProjectileRiddenDeath and Idle waits for Charge.
			switch(state)
			{

			case State.Idle:
				break;
			case State.Charging:
				if(simulation.GetFrame() >= nextStateFrame)
				{
					var powerup = GetPowerup(currentPowerup, depth);
					// InternalDeploy returns the state chosen by the action's deploy handler, so
					// state may become Recovering or Deploying here.
					state = InternalDeploy(powerup);
					noReturnFrame = -1; // Remove no-return (important for multi-depth powerup)

					// When deploy went straight to Recovering and repeats remain, Repeat recharges
					// the same powerup after repeatCooldown and the recover delay is skipped.
					// Example: repeat 2 gives three deploys before recovery, with repeatCount
					// going 0, 1, 2.
					if(state == State.Recovering && repeatCount < repeat)
					{
						// Repeat without recovering
						Repeat();
					}
					else
					{
						// Also set when deploy returned Deploying; OnProjectileRiddenDeath
						// schedules that case again when the ride ends.
						nextStateFrame = FutureFrame(powerup.recover);
					}
				}
				break;
			case State.Deploying:
				break;
			case State.Recovering:
				if(simulation.GetFrame() >= nextStateFrame)
				{
					// Dying takes priority over repeats and over the rest of the chain.
					if(mustDieAfterPowerup)
					{
						Die();
					}
					else if(repeatCount < repeat)
					{
						// Repeats of a powerup that went through Deploying start here, after its
						// recover time has passed.
						Repeat();
					}
					else
					{
						// Check if next powerup is available in sequence
						var nextPower = currentPowerup == PowerType.Active ? GetPowerup(currentPowerup, depth + 1) : null;
						// Only active powerups chain; the next one is the chainPower at depth + 1,
						// and null ends the sequence.
						if(nextPower != null)
						{
							depth++;
							nextStateFrame = simulation.GetFrame() + (int)(nextPower.charge / Globals.FRAME_LENGTH);
							noReturnFrame = nextPower.noReturn <= 0 ? -1 : FutureFrame(nextPower.noReturn);

							// Resets repeatCount and reads this link's repeat and repeat_cooldown
							// parameters.
							SetupFirstRepeat(nextPower);
							
							var affected = InternalCharge(nextPower);
							
							// Send charge event to prepare next power in sequence
							DispatchChargeEvent(nextPower, affected, PowerType.Active);
						}
						else
						{
							// End of the sequence: depth returns to 0 and the view is told the
							// unit is idle.
							depth = 0;
							state = State.Idle;
							
							gameObject.DispatchEvent("OnViewAttackIdle");
						}
					}
				}
				break;
			}
		}

		private void Repeat()
		{
			// repeat powerup
			var powerup = GetPowerup(currentPowerup, depth);
			// Raised before charging so the charge event reports the new repeat number.
			repeatCount ++;
			var affected = InternalCharge(powerup);
			DispatchChargeEvent(powerup, affected, PowerType.Active);
			// The wait before the next deploy is repeat_cooldown, not the powerup's charge time.
			nextStateFrame = FutureFrame(repeatCooldown);
		}

		private void Die()
		{
			// Nothing special can be done at this point using the standard modules
			// So we cheat
			HitParams hitParams = new HitParams();
			// Passes this unit to GameUtils.OnUnitDied through an AttackContext with a null first
			// argument and default HitParams.
			AttackContext context = new AttackContext(null, gameObject, simulation, hitParams);
			
			// State is reset and the flag cleared before the death call, so this component does
			// not trigger the death again.
			depth = 0;
			state = State.Idle;
			mustDieAfterPowerup = false;
			
			GameUtils.OnUnitDied(context);
		}

		public void Charge(PowerType powerupType)
		{
			// Stunned units charge nothing; the call returns with no state change.
			if (gameObject.stunCooldown > 0)
			{
				return;
			}

			// *** IMPORTANT: Powerup depths only use the ACTIVE PowerupComponent state ***//
			// Automatic powerups do not use depth, since only a single automatic can be used 
			// at any given time and interrupt cannot happen - they are "independent" powerups.
			if((state == State.Idle) && powerupType == PowerType.Automatic)
			{
				// Non-interruptible powerup such as a Shell or an automatic Minotor
				var powerup = GetPowerup(powerupType);
				// An automatic powerup starts only from Idle and costs nothing; a unit without one
				// returns here.
				if(powerup == null)
					return;
				
				currentPowerup = powerupType;
				// Automatic powerups always run at depth 0, so CurrentPowerHalts reads
				// halting[powerDepth].
				depth = 0;	// Important!
				
				SetupFirstRepeat(powerup);

				var affected = InternalCharge(powerup); //charge automatic powerup
				
				// For minimum leniency next frame, otherwise powerup could be interrupted by OnAttacked in the same frame
				nextStateFrame = FutureFrame(powerup.charge);
				// A noReturn of zero or less leaves no limit (-1); otherwise it is the frame after
				// which Interrupt can no longer cancel.
				noReturnFrame = powerup.noReturn <= 0 ? -1 : FutureFrame(powerup.noReturn);

				// Automatic powerups leave nextCooldownFrame untouched, so they do not delay an
				// active one.
				DispatchChargeEvent(powerup, affected, powerupType);
			}

			// differentiation point manual active
			if(powerupType == PowerType.Active && CanDeployActive())
			{
				// CanDeployActive lets an active powerup start from Idle or over a running
				// automatic one, once the cooldown frame has passed.
				var powerup = GetPowerup(powerupType);
				bool isInvoker = gameObject == invoker;
				ManaComponent mana = invoker != null ? invoker.ManaComponent : null;
				if(powerup == null)
					return;
				// With no mana component the powerup is free. The invoker itself pays through
				// DrainSuperCharge and other units through DrainMana; when the drain returns false
				// nothing is charged and the state is unchanged.
				if(mana == null || (isInvoker ?  
					mana.DrainSuperCharge(powerup.cost) : mana.DrainMana(powerup.cost)))
				{
					currentPowerup = powerupType;
					depth = 0;
					
					SetupFirstRepeat(powerup);

					var affected = InternalCharge(powerup); //charge manual active powerup

					// For minimum leniency next frame, otherwise powerup could be interrupted by OnAttacked in the same frame
					nextStateFrame = FutureFrame(powerup.charge);
					noReturnFrame = powerup.noReturn <= 0 ? -1 : FutureFrame(powerup.noReturn);
					// Cooldown counts from the moment of charging, not from deploy, and only
					// active powerups set it.
					nextCooldownFrame = FutureFrame(powerup.cooldown);

					DispatchChargeEvent(powerup, affected, powerupType);
				}
			}
		}

		private void SetupFirstRepeat(UnitPower powerup)
		{
			// Repeat settings default to no repeats and no cooldown, and noReturnFrame is cleared
			// to -1.
			repeatCount = 0;
			repeat = Parameter.ParseInt(powerup.parameters, "repeat", 0);
			repeatCooldown = Parameter.ParseFloat(powerup.parameters, "repeat_cooldown", 0);
			noReturnFrame = -1;
		}

		public IEnumerable<GameObject> GetDeployTargets()
		{
			// Resolves the ids stored by InternalCharge; InternalDeploy clears them after each
			// deploy.
			return simulation.GetObjectByIds(targets);
		}

		public IEnumerable<GameObject> PredictDeployTargets(PowerType powerType, int depth, float posx, int lane, float speed, bool useProjectile=false)
		{
			var powerup = GetPowerup(powerType, depth);
			return PredictDeployTargets(powerup, posx, lane, speed, useProjectile);
		}

		private IEnumerable<GameObject> PredictDeployTargets(UnitPower powerup, float posx, int lane, float speed, bool useProjectile=false)
		{
			// Returns null when no powerup exists at that depth; the projectile influence replaces
			// the normal one only when useProjectile is set and it is defined.
			return powerup == null ? null : InfluenceHelper.Affected(simulation, 
			                                                         gameObject, gameObject.team, posx, lane, speed, 
                                                                     !useProjectile || powerup.projectile_influence == null ? powerup.influence : powerup.projectile_influence);
		}

		private void DispatchChargeEvent(UnitPower powerup, IEnumerable<GameObject> affected, PowerType powerType)
		{
			var evnt = new ViewEventArgs ();
			evnt.type = "OnViewCharge";
			evnt.target = null;
			evnt.position = gameObject.posx;
			evnt.lane = gameObject.lane;
			evnt.parameters = new Dictionary<string, float> ();
			evnt.powerId = powerup.id;

			// Read before the switch because the flag is sent for every action type.
			bool elasticTarget = (powerup.influence.flags & InfluenceFlags.ElasticTarget) != 0;

			switch(powerup.action) {
			// Spawn and PlaceTrap aim at a computed destination rather than at affected units.
			case ActionType.Spawn:
			case ActionType.PlaceTrap:
                var destinationParameters = ContentParser.ParseDestinationParameters(powerup.parameters);

                var  destinationInformation = DestinationUtils.CalculateDestination(simulation.globals,
                    destinationParameters, gameObject);
                
				evnt.position = destinationInformation.posx;
				evnt.lane = destinationInformation.lane;
                break;
			default:
				// Targets are listed as parameters target0, target1 and so on: with affected ids 7
				// and 9 the event gets target0 = 7 and target1 = 9 and aims at the first unit's
				// position and lane.
				if(affected.Any ())
				{
					int count = affected.Count ();
					if(count > 0)
					{
						evnt.target = affected.FirstOrDefault ();
						evnt.position = evnt.target.posx;
						evnt.lane = evnt.target.lane;

						// Maintain list of affected ids
						int i = 0;
						foreach(var c in affected)
							evnt.parameters.Add ("target" + (i++), (float)c.gameObjectId);
					}
				}
				else
				{
					// With nothing affected, the view aims ahead of the unit by the influence
					// distance scaled by GameUtils.SpeedFactor.
					evnt.position = gameObject.posx + (powerup.influence.distance * GameUtils.SpeedFactor(gameObject));
					evnt.lane = gameObject.lane;
				}

				break;
			}

			evnt.powerType = powerType;
			// Every event carries depth, repeat count and the elastic-target flag as floats.
			evnt.parameters.Add ("depth", depth);
			evnt.parameters.Add ("repeat", repeatCount);
			evnt.parameters.Add ("elasticTarget", elasticTarget ? 1 : 0);
			gameObject.DispatchEvent (evnt);
		}

		public bool CanDeployActive() 
		{
			return simulation.GetFrame() >= nextCooldownFrame && (state == State.Idle || currentPowerup == PowerType.Automatic);
		}

		public float GetCooldown()
		{
			// Remaining frames times frame length, clamped to 0 once the cooldown frame has
			// passed.
			float cooldown = (nextCooldownFrame - simulation.GetFrame()) * Globals.FRAME_LENGTH;
			cooldown = Math.Max (0, cooldown);
			return cooldown;
		}

		public float GetStateTimeLeft()
		{
			// Time left before Update acts on the current state, clamped to 0.
			float timeLeft = (nextStateFrame - simulation.GetFrame()) * Globals.FRAME_LENGTH;
			timeLeft = Math.Max (0, timeLeft);
			return timeLeft;
		}

		public float GetCost()
		{
			// Cost of the first link only; Charge pays nothing further for chained links.
			var powerup = GetPowerup (PowerType.Active);
			return powerup.cost;
		}


		private IEnumerable<GameObject> InternalCharge(UnitPower power)
		{
			// Earlier targets are dropped so only this charge's picks reach InternalDeploy.
			targets.Clear();

			state = State.Charging;
			
			IEnumerable<GameObject> affected;
			// Each action type's Charge picks the affected objects; unknown actions fall back to
			// GenericPowerup with a warning.
			switch(power.action)
			{
			case ActionType.GenericPowerup:
				affected = GenericPowerup.Charge(simulation, gameObject, power);
				break;
			case ActionType.Projectile:
				affected = ProjectilePowerup.Charge(simulation, gameObject, power);
				break;
			case ActionType.ModifyStats:
				affected = ModifyStatsPowerup.Charge(simulation, gameObject, power);
				break;
			case ActionType.Teleport:
				affected = TeleportPowerup.Charge(simulation, gameObject, power);
				break;
			case ActionType.Spawn:
				affected = SpawnPowerup.Charge(simulation, gameObject, power);
				break;
			case ActionType.PlaceTrap:
				affected = PlaceTrapPowerup.Charge(simulation, gameObject, power);
				break;
			default:
				Logger.LogWarning("Powerup"+power.action+" charge not implemented - charging a GenericPowerup");
				affected = GenericPowerup.Charge(simulation, gameObject, power);
				break;
			}
			
			// Only ids are kept, and these are what GetState saves and SetState restores.
			targets.AddRange(affected.Select(o=>o.gameObjectId));
			
			return affected;
		}
		
		private State InternalDeploy(UnitPower power)
		{
			// Read before this.targets is cleared at the end; the Spawn and PlaceTrap deploys do
			// not take them.
			var targets = GetDeployTargets();
			
			var next = state;
			// Initiate attack
			switch(power.action)
			{
			case ActionType.GenericPowerup:
				next = GenericPowerup.Deploy(simulation, gameObject, power, targets, depth);
				break;
			case ActionType.Projectile:
				next = ProjectilePowerup.Deploy(simulation, gameObject, power, targets, depth);
				break;
			case ActionType.ModifyStats:
				next = ModifyStatsPowerup.Deploy(simulation, gameObject, power, targets, depth);
				break;
			case ActionType.Teleport:
				next = TeleportPowerup.Deploy(simulation, gameObject, power, targets, playerId, depth);
				break;
			case ActionType.Spawn:
				next = SpawnPowerup.Deploy(simulation, gameObject, power, playerId, depth);
				break;
			case ActionType.PlaceTrap:
				next = PlaceTrapPowerup.Deploy(simulation, gameObject, power, depth);
				break;
			default:
				Logger.LogWarning("Powerup"+power.action+" deploy not implemented - deploying a GenericPowerup");
				next = GenericPowerup.Deploy(simulation, gameObject, power, targets, depth);
				break;
			}
			
			// Because targets are cleared after deploy, a repeat or chain link must charge again
			// to get new targets.
			this.targets.Clear();
			
			return next;
		}
		
		public override void SetState(GameObjectState s)
		{
			currentPowerup = s.powerupState.currentPowerup;
			state = s.powerupState.state;
			depth = s.powerupState.depth;
			
			nextStateFrame = s.powerupState.nextStateFrame;
			nextCooldownFrame = s.powerupState.nextCooldownFrame;
			noReturnFrame = s.powerupState.noReturnFrame;
			
			mustDieAfterPowerup = s.powerupState.mustDieAfterPowerup;
			
			targets = s.powerupState.targets;
			playerId = s.powerupState.playerId;
			
			repeatCount = s.powerupState.repeatCount;
			
			// repeat and repeatCooldown are not in the saved state, so they are read again from
			// the restored powerup; with no powerup at that depth the old values stay.
			var restoredPowerup = GetPowerup(currentPowerup, depth);
			if(restoredPowerup != null)
			{
				repeat = Parameter.ParseInt(restoredPowerup.parameters, "repeat", 0);
				repeatCooldown = Parameter.ParseFloat(restoredPowerup.parameters, "repeat_cooldown", 0);
			}
		}
		
		public override void GetState(GameObjectState s)
		{
			s.powerupState = new PowerupComponentState();
			s.powerupState.currentPowerup = currentPowerup;
			s.powerupState.state = state;
			s.powerupState.playerId = playerId;
			s.powerupState.depth = depth;
			s.powerupState.repeatCount = repeatCount;
			s.powerupState.nextCooldownFrame = nextCooldownFrame;
			s.powerupState.nextStateFrame = nextStateFrame;
			s.powerupState.noReturnFrame = noReturnFrame;
			s.powerupState.mustDieAfterPowerup = mustDieAfterPowerup;
			s.powerupState.targets = targets;
		}

		public State CurrentState
		{
			get {
				return state;
			}
		}

		/// <summary>
		/// Active follows chainPower seekDepth times, so seekDepth 2 returns
		/// active.chainPower.chainPower and a depth past the end gives null; Automatic ignores
		/// seekDepth.
		/// </summary>
		public UnitPower GetPowerup(PowerType powerupType, int seekDepth = 0)
		{
			switch(powerupType)
			{
			case PowerType.Active:
				var powerup = unitDescription.active;
				while(seekDepth > 0 && powerup != null)
				{
					powerup = powerup.chainPower;
					seekDepth--;
				}
				return powerup;
			case PowerType.Automatic:
				return unitDescription.automatic;
			default:
				return null;
			}
		}

		public UnitPower GetActivePowerup()
		{
			return GetPowerup(PowerType.Active);
		}
		
		public PowerType CurrentPowerup
		{
			get {
				return currentPowerup;
			}
		}
		
		public int RepeatCount
		{
			get {
				return repeatCount;
			}
		}
		
		public int Depth
		{
			get {
				return depth;
			}
		}
		
		public int MaxActiveDepth
		{
			get 
			{
				// Highest valid depth index: a chain of three active powerups gives 2.
				return powerDepth - 1;
			}
		}
		
		
		internal void OnAttacked (AttackContext context)
		{
			// Reduce shoving
			if(state == State.Deploying)
			{
				// While Deploying, hits neither shove nor stun the unit; other hit fields are left
				// as they are.
				context.hitParams.shove_speed = 0;
				context.hitParams.shove_amount = 0;
				context.hitParams.shove_to_distance = false;
				context.hitParams.stun_time = 0;	// Stunned units cannot activate powerups
			}
		}
		
		internal bool HasTargets(int depth=0)
		{
			// PlaceTrap looks for targets around its computed destination; other actions look
			// around the unit itself at its current speed.
			var power = GetPowerup(PowerType.Active, depth);
			return power.action != ActionType.PlaceTrap ? 
				PredictDeployTargets(PowerType.Active, depth, gameObject.posx, gameObject.lane, gameObject.Stats.speed).Any() :
				PredictDeployTargetsDestination(power);
		}

		private bool PredictDeployTargetsDestination(UnitPower power)
		{
			var destination =  DestinationUtils.CalculateDestination(simulation.globals, 
				ContentParser.ParseDestinationParameters(power.parameters), gameObject);

			return PredictDeployTargets(power, destination.posx, destination.lane, gameObject.Stats.speed).Any();
		}
	}
}
