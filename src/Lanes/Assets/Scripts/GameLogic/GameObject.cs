/*
 * Represents one simulated unit as fifteen optional component slots plus shared position data.
 * Lifecycle calls (Start, PostLoad, OnAdded, Update) and state snapshots (GetState, SetState) go
 * to every non-null slot in one fixed order, so the components own the behaviour and the object
 * only routes calls. Views subscribe to OnEvent and receive ViewEventArgs that components or
 * Interrupt dispatch. Clear zeroes ids and position and empties every slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Common
{
	[DebuggerDisplay("GameObject {gameObjectId} ({team} {this.StatsComponent.stats.name})")]
	public partial class GameObject
	{
		// Public data model. May be sent over the wire
		public Simulation simulation;
		/// <summary>
		/// Checked against state.id in SetState. Tutorial leaders take their connection id here.
		/// </summary>
		public int gameObjectId;
		public GameObjectType type;
		public PlayerTeam team;
		public float posx;
		public int lane;
		public int groupId = -1;
		public string owner = string.Empty;
		public bool commonZone;

		// Events
		public delegate void EventHandler(object sender, ViewEventArgs args);
		/// <summary>
		/// With no subscribers, dispatching does nothing and builds no arguments.
		/// </summary>
		public event EventHandler OnEvent;

		// constructors
		public GameObject(Simulation simulation)
		{
			this.simulation = simulation;
		}

		// methods
		private void ApplyToComponents(Action<Component> action)
		{
			// Visits the slots in a fixed order, Living first and Bonus last, and skips nulls.
			// That order is the order in which components start, update and write state. A new
			// component type needs a line here, in the generic overload and in Clear.
			if (LivingComponent != null) action(LivingComponent);
			if (StatsComponent != null) action(StatsComponent);
			if (TierComponent != null) action(TierComponent);
			if (ManaComponent != null) action(ManaComponent);
			if (SummonerComponent != null) action(SummonerComponent);
			if (MinionSpawnerComponent != null) action(MinionSpawnerComponent);
			if (MoveComponent != null) action(MoveComponent);
			if (AttackComponent != null) action(AttackComponent);
			if (PowerupComponent != null) action(PowerupComponent);
			if (ProjectileComponent != null) action(ProjectileComponent);
			if (ShieldComponent != null) action(ShieldComponent);
			if (ScoreComponent != null) action(ScoreComponent);
			if (AutomaticComponent != null) action(AutomaticComponent);
			if (PassiveComponent != null) action(PassiveComponent);
			if (BonusComponent != null) action(BonusComponent);
		}

		/// <summary>
		/// Uses the same order as the overload above and passes one extra argument through, so
		/// Update and the state calls stay in step with Start.
		/// </summary>
		private void ApplyToComponents<T>(Action<Component, T> action, T arg)
		{
			if (LivingComponent != null) action(LivingComponent, arg);
			if (StatsComponent != null) action(StatsComponent, arg);
			if (TierComponent != null) action(TierComponent, arg);
			if (ManaComponent != null) action(ManaComponent, arg);
			if (SummonerComponent != null) action(SummonerComponent, arg);
			if (MinionSpawnerComponent != null) action(MinionSpawnerComponent, arg);
			if (MoveComponent != null) action(MoveComponent, arg);
			if (AttackComponent != null) action(AttackComponent, arg);
			if (PowerupComponent != null) action(PowerupComponent, arg);
			if (ProjectileComponent != null) action(ProjectileComponent, arg);
			if (ShieldComponent != null) action(ShieldComponent, arg);
			if (ScoreComponent != null) action(ScoreComponent, arg);
			if (AutomaticComponent != null) action(AutomaticComponent, arg);
			if (PassiveComponent != null) action(PassiveComponent, arg);
			if (BonusComponent != null) action(BonusComponent, arg);
		}

		/// <summary>
		/// These static wrappers give ApplyToComponents method groups to call on each component.
		/// </summary>
		private static void Start(Component c)
		{
			c.Start();
		}

		private static void PostLoad(Component c)
		{
			c.PostLoad();
		}

		private static void OnAdded(Component c)
		{
			c.OnAdded();
		}

		private static void Update(Component c, float deltaTime)
		{
			c.Update(deltaTime);
		}

		private static void SetState(Component c, Messages.GameObjectState state)
		{
			c.SetState(state);
		}

		private static void GetState(Component c, Messages.GameObjectState state)
		{
			c.GetState(state);
		}

		public void Start()
		{
			ApplyToComponents(Start);
		}

		public void PostLoad()
		{
			ApplyToComponents(PostLoad);
		}

		public void OnAdded()
		{
			ApplyToComponents(OnAdded);
		}

		public void Update(float deltaTime)
		{
			ApplyToComponents(Update, deltaTime);
		}

		/// <summary>
		/// A mismatched id is logged, but the state is still applied. Position, lane and group are
		/// set before the components read the rest.
		/// </summary>
		public void SetState(Messages.GameObjectState state)
		{
			if (gameObjectId != state.id)
			{
				Logger.LogError(string.Format("Trying to assign the state of unit {0} to unit {1}!", state.id, this.gameObjectId));
			}
			this.posx = state.posx;
			this.lane = state.lane;
			this.groupId = state.groupId;
			ApplyToComponents(SetState, state);
		}

		/// <summary>
		/// Writes the shared fields first, then each present component adds its part to the same
		/// message.
		/// </summary>
		public Messages.GameObjectState GetState()
		{
			Messages.GameObjectState state = new Messages.GameObjectState();
			state.id = this.gameObjectId;
			state.posx = this.posx;
			state.lane = this.lane;
			state.groupId = this.groupId;
			ApplyToComponents(GetState, state);
			return state;
		}

		public void DispatchEvent(string type, GameObject target)
		{
			if (OnEvent != null)
			{
				ViewEventArgs args = new ViewEventArgs();
				args.type = type;
				args.target = target;

				OnEvent(this, args);
			}
		}

		internal void DispatchEvent(ViewEventArgs args)
		{
			if (OnEvent != null)
			{
				OnEvent(this, args);
			}
		}

		public Messages.UnitStats Stats { get; internal set; }

		public override string ToString()
		{
			return "GameObject " + this.type;
		}
		/// <summary>
		/// A null slot means the object lacks that component, and every routing method checks for
		/// null first.
		/// </summary>
		public AttackComponent AttackComponent { get; internal set; }
		public AutomaticComponent AutomaticComponent { get; internal set; }
		public BonusComponent BonusComponent { get; internal set; }
		public LivingComponent LivingComponent { get; set; }
		public ManaComponent ManaComponent { get; internal set; }
		public MinionSpawnerComponent MinionSpawnerComponent { get; internal set; }
		public MoveComponent MoveComponent { get; internal set; }
		public PassiveComponent PassiveComponent { get; internal set; }
		public PowerupComponent PowerupComponent { get; internal set; }
		public ProjectileComponent ProjectileComponent { get; internal set; }

		public ScoreComponent ScoreComponent { get; internal set; }
		public ShieldComponent ShieldComponent { get; internal set; }
		public StatsComponent StatsComponent { get; internal set; }
		public SummonerComponent SummonerComponent { get; internal set; }
		public TierComponent TierComponent { get; internal set; }

		/// <summary>
		/// Empties every component slot and resets ids, type, team and position. owner, commonZone,
		/// Stats, simulation and OnEvent subscribers are left as they were.
		/// </summary>
		internal void Clear()
		{
			this.gameObjectId = 0;
			this.groupId = -1;
			this.type = GameObjectType.None;
			this.team = PlayerTeam.None;
			this.posx = 0;
			this.lane = 0;
			this.AttackComponent = null;
			this.AutomaticComponent = null;
			this.BonusComponent = null;
			this.LivingComponent = null;
			this.ManaComponent = null;
			this.MinionSpawnerComponent = null;
			this.MoveComponent = null;
			this.PassiveComponent = null;
			this.PowerupComponent = null;
			this.ProjectileComponent = null;
			this.ScoreComponent = null;
			this.ShieldComponent = null;
			this.StatsComponent = null;
			this.SummonerComponent = null;
			this.TierComponent = null;
		}

		// ------------------------------------
		// Stats shortcuts
		// ------------------------------------
		public float health
		{
			// Without a LivingComponent these read as 0 or None, so a leader that lacks one counts
			// as dead in the tutorial end check.
			get { return this.LivingComponent != null ? this.LivingComponent.health : 0; }
		}

		public float stunCooldown
		{
			get { return this.LivingComponent != null ? this.LivingComponent.stunCooldown : 0; }
		}

		public UnitType unitType
		{
			get { return this.LivingComponent != null ? this.LivingComponent.unitType : UnitType.None; }
		}

		/// <summary>
		/// Evasion is checked first unless ignoreEvasion is set, and a dodge returns false and
		/// applies nothing. Otherwise the modifiers go to the stats and summoner components when
		/// present, and the call returns true even if neither exists.
		/// </summary>
		public bool AddModifiers(IEnumerable<Messages.StatModifier> mods, string powerId = "", bool ignoreEvasion = false)
		{
			if (!ignoreEvasion)
				if (LivingComponent != null)
					if (LivingComponent.EvadeModifiers(mods))
						return false; // DODGED!

			if (StatsComponent != null)
				StatsComponent.AddModifiers(mods, powerId);

			if (SummonerComponent != null)
				SummonerComponent.AddModifiers(mods, powerId);

			return true;
		}

		// Interrupts current action. If "fakeInterrupt" is true, there wasn't actually anything worth interrupting
		// (e.g. we stunned an idle object that wouldn't have actually changed its behavior anyway).
		internal bool Interrupt()
		{
			// Discards fakeInterrupt and returns only whether something changed.
			bool fakeInterrupt;
			return Interrupt(out fakeInterrupt);
		}

		internal bool Interrupt(out bool fakeInterrupt)
		{
			// The non-short-circuit | runs every step even after one reports a change.
			// StatsComponent.Interrupt also runs but doesn't count toward changed.
			bool changed = false;
			fakeInterrupt = false;
			changed = changed | this.simulation.RemoveFractionedAttacks(this);
			changed = changed | (AttackComponent != null ? AttackComponent.Interrupt() : false);
			changed = changed | (PowerupComponent != null ? PowerupComponent.Interrupt(ref fakeInterrupt) : false);
			changed = changed | (ProjectileComponent != null ? ProjectileComponent.Interrupt() : false);
			if (StatsComponent != null) StatsComponent.Interrupt();

			// If no step changes anything but PowerupComponent sets fakeInterrupt, the view still
			// gets VIEW_ATTACK_IDLE with interrupt 0 and fakeInterrupt 1, and the method returns
			// false.
			if (changed || fakeInterrupt)
			{
				ViewEventArgs args = new ViewEventArgs {
					type = ViewEventArgs.VIEW_ATTACK_IDLE,
					target = this,
					parameters = new Dictionary<string, float> {
					{ "interrupt", changed ? 1 : 0 },
					{ "fakeInterrupt", fakeInterrupt ? 1 : 0 },
				}
				};
				DispatchEvent(args);
			}
			return changed;
		}
	}
}
