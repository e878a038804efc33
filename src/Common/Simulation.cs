/*
 * Runs a fixed-step game simulation that can roll back to a stored frame and replay recorded
 * player commands, so late input or server corrections take effect at the frame they belong to.
 * Step advances one FIXED_DELTA tick and counts down scheduled bonus spawns. On non-authority
 * instances it also stores a snapshot per frame. InjectInput, RewindAndSpawnUnit,
 * RewindAndKillUnit and ServerGameUpdate share one pattern: remember the current frame, Rewind,
 * apply the change, then FastForward back while re-injecting the commands recorded for each
 * replayed frame. The authority reports spawns, kills and powerups through OnEvent as server
 * commands, and ServerGameRestore rebuilds the object set from a full state plus those commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using InGame.Utils;

namespace Common
{
	public class Simulation : GameObjectContainer, IDisposable
	{
		// *** EVENTS ***
		public delegate void EventHandler(object sender, SimulationEvent args);
		/// <summary>
		/// Raised by DispatchEvent, which invokes it directly, so a listener must be attached
		/// before anything spawns or dies on an authority instance.
		/// </summary>
		public event EventHandler OnEvent;

		// *** CONSTANTS ***
		public const float NO_POS = float.NaN;
		/// <summary>
		/// Player id that SpawnBonus passes when the world, not a player, spawns a bonus.
		/// </summary>
		public const int WORLD_PLAYER_ID = -1;
		/// <summary>
		/// Length of one Step; 1 / 0.04 gives 25 steps per unit of simulated time.
		/// </summary>
		public const float FIXED_DELTA = 0.04f;

		// *** LOCAL VARIABLES ***	
		private List<GameStateUpdate> states = new List<GameStateUpdate>();
		/// <summary>
		/// Every injected command, kept so FastForward can re-inject it when its frame is replayed;
		/// emptied only by Dispose.
		/// </summary>
		private List<PlayerCommand> commands = new List<PlayerCommand>();
		private GameStartInfo info;
		private int frame;
		public Globals globals;
		public Random random;
		private int numTowersAtStart = 0;
		/// <summary>
		/// Passed by ref to the factory and to the game mode so both draw object ids from the same
		/// counter.
		/// </summary>
		private GameObjectIdCounter objectIdCounter = new GameObjectIdCounter();
		/// <summary>
		/// Position in this list is the key that ServerSpawnBonus commands and the state lists use,
		/// so every instance must hold the tasks in the same order.
		/// </summary>
		private List<SpawnBonusTask> spawnBonusTasks = new List<SpawnBonusTask>();
		private GameObjectFactory factory;
		private GameMode gameMode;
		/// <summary>
		/// Latches to true the first step the game mode reports finished and never resets.
		/// </summary>
		private bool finished = false;
		private bool authority = false;

		/// <summary>
		/// Uses the caller's Random as is, so two instances replay the same bonus lanes and
		/// positions only if they receive identically seeded generators.
		/// </summary>
		public Simulation(GameStartInfo info, GameMode gameMode, Random random)
		{
			this.random = random;
			this.info = info;
			this.gameMode = gameMode;
			globals = new Globals(info);
			factory = new GameObjectFactory(this, null, ref objectIdCounter);
			spawnBonusTasks.AddRange(info.spawnBonusTasks);
		}

		public Simulation(GameStartInfo info, GameMode gameMode, int seed)
		{
			random = new Random(seed);
			this.info = info;
			this.gameMode = gameMode;
			globals = new Globals(info);
			factory = new GameObjectFactory(this, null, ref objectIdCounter);
			spawnBonusTasks.AddRange(info.spawnBonusTasks);
		}

		/// <summary>
		/// Seeds from an unseeded Random, so instances built this way do not share a random
		/// sequence.
		/// </summary>
		public Simulation(GameStartInfo info, GameMode gameMode) : this(info, gameMode, new Random().Next()) { }

		public int NumTowersAtStart => numTowersAtStart;

		/// <summary>
		/// Call once before stepping; the tower count is taken after the game mode has placed its
		/// objects.
		/// </summary>
		public void Start()
		{
			gameMode.Start(this, info, ref objectIdCounter);
			numTowersAtStart = GetObjectsByType(GameObjectType.Tower).Count();
		}

		public void Dispose()
		{
			commands.Clear();
		}

		/// <summary>
		/// Objects update before bonus timers, and frame is incremented before the snapshot, so the
		/// stored state is tagged with the frame it leads into. Removing any existing entry for
		/// that frame first keeps one snapshot per frame when a replay re-simulates it.
		/// </summary>
		public void Step()
		{
			Update(FIXED_DELTA);
			RunProgrammedEvents(FIXED_DELTA);
			frame++;
			if (!IsAuthority)
			{
				states.RemoveAll(o => o.frame == frame);
				states.Add(GetGameState());
			}
			if (gameMode.Finished(this) && !finished)
				finished = true;
		}

		private void CalculateBonusSpawnPosition(SpawnBonusTask t, out int lane, out float posx)
		{
			lane = SelectBonusSpawnLane(t);
			posx = SelectBonusSpawnPosition(t);
		}

		private float SelectBonusSpawnPosition(SpawnBonusTask t)
		{
			float posx;
			// Half the lane minus the common zone; e.g. laneLength 40 and commonZone 5 give 15.
			var half = globals.laneLength / 2f - globals.commonZone;
			// Zero deviation places the bonus at the centre without consuming a random number.
			if (t.deviation == 0)
			{
				posx = 0;
			}
			else if (t.normalDist)
			{
				// Draws with half * deviation / 2 and 0, then clamps the result to ±half.
				posx = InGame.Utils.Utils.RandomNormal(random, half * t.deviation / 2, 0);
				if (posx > half) posx = half;
				else if (posx < -half) posx = -half;
			}
			else
			{
				// Uniform in [-1, 1); with half 15 and deviation 0.5 the position lands in [-7.5,
				// 7.5).
				var deviation = (float)random.NextDouble() * 2 - 1;
				posx = (deviation * (half * t.deviation));
			}
			return posx;
		}

		private int SelectBonusSpawnLane(SpawnBonusTask t)
		{
			// Each tower adds 1 plus a thousandth of its team's score to its lane's weight. For
			// example, one tower whose team holds 500 points gives 1.5, while two towers of a
			// scoreless team give 2.0.
			var towers = GetObjects().Where(o => o.type == GameObjectType.Tower);
			var owners = GetObjects().Where(o => o.ScoreComponent != null);
			Dictionary<int, float> lanes = new Dictionary<int, float>();
			foreach (var tower in towers)
			{
				// Takes the first object carrying a ScoreComponent on the tower's team; with none,
				// the tower adds exactly 1.
				var owner = owners.FirstOrDefault(s => s.team == tower.team);
				var priority = 1 + (owner == null ? 0 : (owner.ScoreComponent.GetScore() * 0.001f));
				if (!lanes.ContainsKey(tower.lane))
					lanes.Add(tower.lane, priority);
				else
					lanes[tower.lane] += priority;
			}
			var top = lanes.BestMany(kv => kv.Value);
			int bestLane;
			switch (top.Count)
			{
				case 1: bestLane = top[0].Key; break;
				// With no towers at all, lane 0 or 1 is picked at random; several returned entries
				// are split at random too.
				case 0: bestLane = (random.Next() % 2); break;
				default: bestLane = (top[random.Next() % top.Count].Key); break;
			}
			return bestLane;
		}

		public SpawnBonusTask GetSpawnBonusTask(int i)
		{
			// Returns null past the end; a negative index still throws.
			return i >= spawnBonusTasks.Count ? null : spawnBonusTasks[i];
		}

		private void RunProgrammedEvents(float deltaTime)
		{
			for (int j = 0; j < spawnBonusTasks.Count; ++j)
			{
				var task = spawnBonusTasks[j];
				// timeLeft keeps counting down every step, and a task moves at most from Waiting
				// to Anticipated, or on to Triggered, when it reaches zero.
				if ((task.timeLeft -= deltaTime) <= 0)
				{
					switch (task.state)
					{
						case TaskState.Waiting:
							AnticipateBonus(j, task);
							break;
						case TaskState.Anticipated:
							SpawnBonus(j, task);
							break;
						default:
							// Triggered tasks are pinned at zero so the countdown does not keep
							// falling.
							task.timeLeft = 0;
							break;
					}
				}
			}
		}

		private void AnticipateBonus(int i, SpawnBonusTask t)
		{
			// Lane and position are fixed at anticipation time so the warning and the later spawn
			// agree. The wait is the shorter of originalTime and charge, e.g. originalTime 3 and
			// charge 2 give 2.
			if (t.description.stats.charge > 0) // no animation if charge is 0
			{
				CalculateBonusSpawnPosition(t, out t.lane, out t.posx);
				t.timeLeft = Math.Min(t.originalTime, t.description.stats.charge);
				t.state = TaskState.Anticipated;
			}
			else
			{ // instant spawn
				SpawnBonus(i, t);
			}
		}

		private void SpawnBonus(int i, SpawnBonusTask t)
		{
			// The task is marked Triggered on every instance, but SpawnUnit creates the object
			// only on the authority; others receive it as a server command.
			t.timeLeft = 0;
			t.state = TaskState.Triggered;
			SpawnUnit(t.description, factory, t.lane, GameButton.ServerSpawnBonus, WORLD_PLAYER_ID, i, t.posx);
		}

		// Rewind game state to a specific point in time
		public void Rewind(int toFrame)
		{
			// After a successful restore, frame equals toFrame. When no snapshot matches, frame is
			// left unchanged, which callers check to detect whether a rewind happened.
			if (toFrame == frame) return;
			Logger.LogInfo($"REWIND: #{frame} -> #{toFrame}");
			if (toFrame > frame) { Logger.LogWarning("Can't rewind to the future. Current frame: " + frame + ", requested frame: " + toFrame); return; }
			// Find in the list of stored states
			var match = states.Find(u => u.frame == toFrame);
			if (match != null) SetState(match);
			else Logger.LogWarning("Rewind: State not found. Current frame: " + frame + ", requested frame: " + toFrame);
			// Remove already archived states
			states.RemoveAll(o => o.frame < frame - 60);
		}

		// Apply all commands from current position to point in time
		public void FastForward(int toframe)
		{
			// Re-injects each recorded command for a frame before stepping it. The re-injected
			// command finds frame already equal to its own, so Rewind returns at once and it is
			// applied directly.
			while (frame < toframe)
			{
				commands.FindAll(c => c.frame == frame).ForEach(c => { InjectInput(c); });
				Step();
			}
		}

		public int GetFrame()
		{
			return frame;
		}

		public void InjectInput(PlayerCommand command)
		{
			// Commands are stored before the checks below, so even ServerCreateMinion, which is
			// not applied here, is kept in the history.
			if (command == null) return;
			if (!commands.Contains(command)) commands.Add(command);
			Logger.LogInfo("Input command frame: " + command.frame);
			if (command.fromServer && command.buttonId == GameButton.ServerCreateMinion)
				return;
			// Example: at frame 100 a command for frame 95 arrives. Rewind moves to 95, frame <
			// 100 sends control to FastForward(100), and that applies the stored command while
			// replaying frame 95. If no snapshot exists, the command is applied at frame 100
			// instead.
			int actualFrame = frame;
			Rewind(command.frame);    // rewind to command input
			if (frame < actualFrame) { FastForward(actualFrame); return; } // replay applies the stored command
			switch (command.buttonId)
			{
				case GameButton.ServerSpawnBonus:
					// For bonus spawns the command key is the index into spawnBonusTasks.
					SpawnUnit(spawnBonusTasks[command.key].description, factory, command.laneId, command.buttonId, command.playerId, command.key, command.posx);
					break;
				case GameButton.SpawnUnit:
				case GameButton.SpawnUnitFromPowerUp:
					SpawnUnit(command);
					break;
				case GameButton.Powerup:
					DeployPowerup(command);
					break;
				case GameButton.RetreatBegin:
				case GameButton.RetreatEnd:
					break;
				case GameButton.SetMinionLane:
					SetMinionLane(command);
					break;
				case GameButton.SpawnMinions:
					SpawnMinions(command);
					break;
			}
			FastForward(actualFrame); // replay to present time
		}

		private void SetMinionLane(PlayerCommand command)
		{
			// Selects the first invoker whose summoner belongs to the command's player.
			var invoker = GetObjectsByType(GameObjectType.Invoker).FirstOrDefault(i => i.SummonerComponent.playerId == command.playerId);
			if (invoker.MinionSpawnerComponent != null)
				invoker.MinionSpawnerComponent.SetLane(command.laneId);
		}

		private void SpawnMinions(PlayerCommand command)
		{
			var invoker = GetObjectsByType(GameObjectType.Invoker).FirstOrDefault(i => i.SummonerComponent.playerId == command.playerId);
			if (invoker.MinionSpawnerComponent != null)
				invoker.MinionSpawnerComponent.Spawn(command.laneId);
		}

		/// <summary>
		/// The command key is a UnitType value matched against the player's configured units. Any
		/// exception is logged with the command, start info and current state rather than thrown,
		/// so a replay loop continues.
		/// </summary>
		private void SpawnUnit(PlayerCommand command)
		{
			try
			{
				var player = info.playersConfig.Find(o => o.connection.id == command.playerId);
				var minion = player.units.Where(u => (int)u.unitType == command.key).FirstOrDefault();
				if (minion == null)
					return;
				var invokers = GetObjectsByType(GameObjectType.Invoker);
				var invoker = invokers.FirstOrDefault(i => i.SummonerComponent.playerId == command.playerId);
				var summonerComponent = invoker.SummonerComponent;
				summonerComponent.Invoke(minion, command.laneId, command.buttonId, command.playerId, (UnitType) command.key);
			}
			catch (Exception e)
			{
				Logger.LogError(string.Format("SpawnUnit error: {0} \n Command: {1} \n GameStartInfo: {2} \n GameState: {3}", e.Message, command.ToDatabaseObject().ToString(), info.ToDatabaseObject().ToString(), GetGameState().ToDatabaseObject().ToString()));
			}
		}

		private void Retreat(PlayerCommand command)
		{
			var playerConfig = info.playersConfig.Find(o => o.connection.id == command.playerId);
			if (playerConfig == null) return;
			var unit = GetObjectsByType(GameObjectType.Unit, playerConfig.connection.team).Where(u => (int)u.unitType == command.key).FirstOrDefault();
			if (unit == null) return;
			if (command.buttonId == GameButton.RetreatBegin)
				unit.MoveComponent.Retreat();
			else if (command.buttonId == GameButton.RetreatEnd)
				unit.MoveComponent.CancelRetreat();
			// The authority rebroadcasts the command, stamped with the current frame and marked as
			// coming from the server.
			if (IsAuthority)
			{
				var evt = new SimulationEvent();
				evt.serverCommand = command;
				evt.serverCommand.frame = GetFrame();
				evt.serverCommand.fromServer = true;
				DispatchEvent(evt);
			}
		}

		private void DeployPowerup(PlayerCommand command)
		{
			// A non-authority instance charges the powerup only when the command comes from the
			// server; its own commands wait for that echo.
			var injectAccepted = false;
			if (IsAuthority)
			{
				var evt = new SimulationEvent();
				evt.serverCommand = command;
				evt.serverCommand.frame = GetFrame();
				evt.serverCommand.fromServer = true;
				DispatchEvent(evt);
				injectAccepted = true;
			}
			if (command.fromServer) injectAccepted = true;
			if (injectAccepted)
			{
				var playerConfig = info.playersConfig.Find(o => o.connection.id == command.playerId);
				// Invoker and Unit flags are combined so either kind of object on the player's
				// team can match the key; only the first match is charged.
				var objs = GetObjectsByType(GameObjectType.Invoker | GameObjectType.Unit, playerConfig.connection.team).Where(o => (int)o.unitType == command.key);
				if (objs.Any())
				{
					var obj = objs.First();
					var powerupComponent = obj.PowerupComponent;
					Logger.Log($"[#{GetFrame()}] Attempting to deploy power up from unit {playerConfig.profile.id}.{(UnitType)command.key}", Logger.Level.Medium);
					powerupComponent.Charge(PowerType.Active);
				}
			}
		}

		public void RewindAndSpawnUnit(PlayerCommand serverCommand)
		{
			int actualFrame = frame;  // keep current frame
			Rewind(serverCommand.frame);
			var playerInfo = info.playersConfig.Find(o => o.connection.id == serverCommand.playerId);
			var invoker = GetObjects().FirstOrDefault(u => u.type == GameObjectType.Invoker && u.SummonerComponent.playerId == serverCommand.playerId);
			var unitDescription = GetSpawnUnitDescription(serverCommand, playerInfo);
			if (unitDescription != null)
			{
				// Spawns through the player's invoker factory when one exists, otherwise through
				// the simulation's own. targetUnitId becomes the base id on non-authority
				// instances.
				GameObjectFactory theFactory = invoker != null ? invoker.SummonerComponent.factory : factory;
				InternalSpawnUnit(unitDescription, theFactory, serverCommand.targetUnitId, serverCommand.laneId, serverCommand.buttonId, serverCommand.playerId, serverCommand.key, serverCommand.posx, spawnMultiple: true);
			}
			FastForward(actualFrame); // replay to present time

		}

		private UnitDescription GetSpawnUnitDescription(PlayerCommand serverCommand, PlayerConfig player)
		{
			UnitDescription unitDescription;
			switch (serverCommand.buttonId)
			{
				// Sets type and unitType on the description object taken from the player config
				// before returning it.
				case GameButton.ServerCreateMinion:
					unitDescription = player.minion;
					unitDescription.type = GameObjectType.Minion;
					unitDescription.unitType = UnitType.None;
					break;
				case GameButton.ServerSpawnBonus:
					unitDescription = spawnBonusTasks[serverCommand.key].description;
					break;
				case GameButton.SpawnUnitFromPowerUp:
					unitDescription = player.units.Where(m => (int)m.unitType == serverCommand.key).FirstOrDefault();
                    if (unitDescription != null)
                    {
                        // A powerup spawn uses the unit parameter of that unit's active ability,
                        // not the unit itself.
                        unitDescription = unitDescription.active.unitParameter;
                        unitDescription.unitType = UnitType.None;
                    }
					break;
				case GameButton.SpawnUnit:
					unitDescription = player.units.Where(u => (int)u.unitType == serverCommand.key).FirstOrDefault();
					break;
				default:
					unitDescription = null;
					break;
			}
			return unitDescription;
		}

        public static bool IsNoPos(float f) { return float.IsNaN(f); }

        public List<GameObject> SpawnUnit(UnitDescription unitDescription, GameObjectFactory factory, int lane, GameButton buttonId, int playerId, int key, float posx = float.NaN)
		{
			// Non-authority callers get an empty list; their units arrive later through server
			// commands with fixed ids.
			return IsAuthority ? InternalSpawnUnit(unitDescription, factory, internalUnitId: 0, lane: lane, buttonId: buttonId, playerId: playerId, key: key, posx: posx, spawnMultiple: true) : new List<GameObject>();
        }

		private List<GameObject> InternalSpawnUnit(UnitDescription unitDescription, GameObjectFactory factory, int internalUnitId, int lane, GameButton buttonId, int playerId, int key, float posx = float.NaN, bool spawnMultiple = true)
		{
			List<GameObject> created = new List<GameObject>();
			// Creates max(1, multiplicity) objects, or exactly one when spawnMultiple is false.
			for (int j = 0; j < (spawnMultiple ? Math.Max(1, unitDescription.stats.multiplicity) : 1); j++)
			{
				GameObject go;
				if (factory.GetState() < 0)
				{
					go = factory.Create(unitDescription, lane, posx);
				}
				else
				{
					// Server defines minions, receive from Queue (pool)
					// beware, on lcient side, pool is null
					var inpool = GetPool().Find(o => o.gameObjectId == factory.GetState());
					go = factory.Create(unitDescription, lane, posx);
				}
				// Non-authority instances number the group from the server's id. For example, base
				// 40 with multiplicity 3 gives ids 40, 41 and 42, all with group 40.
				if (!IsAuthority)
					go.gameObjectId = internalUnitId + j;
				Add(go);
				created.Add(go);
			}
			// The group id is the first object's id; the authority broadcasts it as targetUnitId
			// so other instances can reproduce the same ids.
			var groupId = created[0].gameObjectId;
			foreach (var obj in created)
			{
				obj.groupId = groupId;
			}
			if (IsAuthority)
			{
				var evt = new SimulationEvent();
				evt.type = "UnitSpawned";
				evt.serverCommand = new PlayerCommand();
				evt.serverCommand.laneId = lane;
				evt.serverCommand.posx = posx;
				evt.serverCommand.frame = GetFrame();
				evt.serverCommand.buttonId = buttonId;
				evt.serverCommand.playerId = playerId;
				evt.serverCommand.agentUnitId = -1;
				evt.serverCommand.targetUnitId = groupId;
				evt.serverCommand.key = key;
				evt.serverCommand.fromServer = true;
				DispatchEvent(evt);
			}

			return created;
		}

		public void DispatchEvent(SimulationEvent e)
		{
			OnEvent(this, e);
		}

		public bool Finished()
		{
			return finished;
		}

		public GameStateUpdate GetGameState()
		{
			// Create new state
			var state = new GameStateUpdate();
			state.units = new List<GameObjectState>();
			for (var i = 0; i < Count(); i++)
			{
				var obj = GetObjectAt(i);
				var u = obj.GetState();
				state.units.Add(u);
			}
			state.frame = frame;
			state.factoryState = factory.GetState();
			// Sorting by id makes the unit list order independent of container order, so states
			// built from the same objects list units identically.
			state.units = state.units.OrderBy(o => o.id).ToList();
			state.fractionedAttacks = BuildFractionedAttacksState();
			state.traps = BuildTrapsState();
			state.spawnBonusTasks = BuildBonusSpawnEventsState();
			return state;
		}

		/// <summary>
		/// The result is index-aligned with spawnBonusTasks, which SetSimulationState relies on
		/// when restoring.
		/// </summary>
		private List<SpawnBonusTaskState> BuildBonusSpawnEventsState()
		{
			var list = new List<SpawnBonusTaskState>();
			foreach (var t in spawnBonusTasks)
				list.Add(t.GetState());
			return list;
		}

		private List<TrapState> BuildTrapsState()
		{
			var list = new List<TrapState>();
			foreach (var t in traps)
				list.Add(t.GetState());
			return list;
		}

		private List<FractionedAttackState> BuildFractionedAttacksState()
		{
			var list = new List<FractionedAttackState>();
			foreach (var f in fractionedAttacks)
				list.Add(f.GetState());
			return list;
		}

		public void ServerGameUpdate(GameStateUpdate update)
		{
			Logger.LogInfo("ServerGameUpdate current frame: " + frame + " update frame: " + update.frame);
			// rewind in time, find frame and apply state update
			if (update.frame > frame)
			{
				FastForward(update.frame);
				SetState(update);
			}
			else
			{
				var match = states.Find(o => o.frame == update.frame);
				// don't apply local state if it matches with server state
				if (match == null || !match.Equals(update))
				{
					var current = frame;
					// SetState sets frame to the update's frame even when Rewind found no
					// snapshot, so the replay always starts from the server's frame.
					Rewind(update.frame);
					SetState(update);
					FastForward(current);
				}
			}
		}

		internal void ServerGameRestore(GameStateRestore restore)
		{
			Logger.LogInfo("ServerGameRestore frame: " + restore.state.frame);
			// Objects absent from the restore are removed first, then the remaining states are
			// split by whether their id already exists here.
			var currentIds = GetObjects().Select(u => u.gameObjectId).ToArray();

			// Remove units to delete
			foreach (var unit in GetObjectByIds(currentIds.Except(restore.state.units.Select(u => u.id))))
				Remove(unit);
			FlushRemoveList();

			LinqEx.Split(restore.state.units, s => currentIds.Contains(s.id), out List<GameObjectState> toUpdate, out List<GameObjectState> toCreate);

			// Update current units. Check the IDs of the game objects
			foreach (var unit in GetObjects())
				unit.SetState(toUpdate.First(s => s.id == unit.gameObjectId));

			// Create new units. Check groupId and group commands
			foreach (var state in toCreate)
			{
				// Try to find the command that created this unit
				var command = restore.commands.Where(c => c.targetUnitId == state.groupId
				&& (c.buttonId == GameButton.ServerCreateMinion
				|| c.buttonId == GameButton.SpawnUnitFromPowerUp
				|| c.buttonId == GameButton.SpawnUnit
				|| c.buttonId == GameButton.ServerSpawnBonus)).FirstOrDefault();
				if (command != null)
				{
					// Offset inside the spawn group; e.g. id 42 in group 40 gives 2. The single
					// object created takes base id 40 on non-authority instances and is shifted to
					// 42 before its state is applied.
					int idDelta = state.id - state.groupId;
					var invoker = GetObjects().FirstOrDefault(u => u.type == GameObjectType.Invoker && u.SummonerComponent.playerId == command.playerId);
					GameObjectFactory theFactory = invoker != null ? invoker.SummonerComponent.factory : factory;
					var unitDescription = GetSpawnUnitDescription(command, info.playersConfig.FirstOrDefault(o => o.connection.id == command.playerId));
					var created = InternalSpawnUnit(unitDescription, theFactory, command.targetUnitId, state.lane, command.buttonId, command.playerId, command.key, state.posx, spawnMultiple: false)[0];
					created.gameObjectId += idDelta;
					created.SetState(state);
				}
				else
				{
					Logger.LogError("Couldn't find the command that spawned unit " + state.groupId);
				}
			}
			// PostLoad runs only after every object, old or new, has received its state.
			foreach (var obj in GetObjects())
				obj.PostLoad();

			SetSimulationState(restore.state);
		}

		// Winner

		public PlayerTeam GetWinner()
		{
			return gameMode.GetWinner(this);
		}

		// Set game state to previous
		private void SetState(GameStateUpdate state)
		{
			// Remove units to delete
			foreach (var unit in GetObjectByIds(GetObjects().Select(u => u.gameObjectId).Except(state.units.Select(u => u.id))))
				Remove(unit);
			FlushRemoveList();

			// Update current units
			foreach (var u in state.units)
				CorrectUnitState(u);
			foreach (var o in GetObjects())
				o.PostLoad();

			SetSimulationState(state);
		}

		private void SetSimulationState(GameStateUpdate state)
		{
			frame = state.frame;
			// Fractioned attacks and traps are rebuilt from the state instead of being patched.
			// The state must hold at least as many bonus entries as spawnBonusTasks.
			fractionedAttacks = new List<FractionedAttack>();
			foreach (var f in state.fractionedAttacks)
				fractionedAttacks.Add(new FractionedAttack(f, this));
			traps = new List<Trap>();
			foreach (var t in state.traps)
				traps.Add(new Trap(t,this));
			for (int j = 0; j < spawnBonusTasks.Count; ++j)
				spawnBonusTasks[j].SetState(state.spawnBonusTasks[j]);
			factory.SetState(state.factoryState);
		}

		private GameObject CorrectUnitState(GameObjectState state)
		{
			GameObject objectById = GetObjectById(state.id);
			// An object missing from the active set is drawn from the pool; one found in neither
			// is logged and skipped.
			if (objectById == null)
				objectById = AddFromPool(state.id);
			if (objectById == null)
			{
				Logger.LogWarning("Object " + state.id + " not found.");
				return null;
			}
			objectById.SetState(state);
			return objectById;
		}

		/// <summary>
		/// Moves an object with the given id from the pool into the active set; returns null when
		/// the pool does not hold it.
		/// </summary>
		internal GameObject AddFromPool(int id)
		{
			var inpool = GetPool().Find(o => o.gameObjectId == id);
			if (inpool == null)
				return inpool;
			Add(inpool);
			GetPool().Remove(inpool);
			Logger.Log($"[#{GetFrame()}] minion {inpool.gameObjectId} drawn from pool.", Logger.Level.Medium);
			return inpool;
		}

		public bool IsAuthority { get => authority; set => authority = value; }
		public EGameMode GameMode { get => gameMode.Mode; }

		internal void KillUnit(GameObject killer, GameObject kilee)
		{
			// Only the authority kills directly; other instances remove units when they replay its
			// KillUnit command.
			if (IsAuthority)
				InternalKillUnit(killer, kilee);
		}

		private void InternalKillUnit(GameObject killer, GameObject killee)
		{
			var evt = new SimulationEvent();
			evt.type = "UnitDestroyed";
			evt.attacker = killer;
			evt.target = killee;
			DispatchEvent(evt);
			Remove(killee);
			// UnitDestroyed is dispatched before removal, so listeners still see the target.
			killee.DispatchEvent("OnViewDestroyed", killee);

			if (IsAuthority)
			{
				var evt2 = new SimulationEvent();
				evt2.serverCommand = new PlayerCommand();
				evt2.serverCommand.frame = GetFrame();
				evt2.serverCommand.buttonId = GameButton.KillUnit;
				// A missing killer is reported as -1.
				evt2.serverCommand.agentUnitId = killer != null ? killer.gameObjectId : -1;
				evt2.serverCommand.targetUnitId = killee.gameObjectId;
				evt2.serverCommand.fromServer = true;
				DispatchEvent(evt2);
			}
		}

		public void RewindAndKillUnit(PlayerCommand command)
		{
			int actualFrame = frame;  // keep current frame
			Rewind(command.frame);

			KillUnit(command);

			FastForward(actualFrame); // replay to present time
		}

		internal void KillUnit(PlayerCommand command)
		{
			// Both ids are also searched in the pool, since either object may already have left
			// the active set.
			GameObject killer = (GetObjectById(command.agentUnitId) ?? GetPool().Find(o => o.gameObjectId == command.agentUnitId));
			GameObject killee = (GetObjectById(command.targetUnitId) ?? GetPool().Find(o => o.gameObjectId == command.targetUnitId));
			InternalKillUnit(killer, killee);
		}
	}
}
