/*
 * Payload for simulation events, carrying a type string taken from the constants below, optional
 * attacker and target objects, and a player command.
 */
using System;
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.Events;



using Messages;

namespace Common
{
	public class SimulationEvent : EventArgs
	{
		public const string UNIT_SPAWNED = "UnitSpawned";
		public const string UNIT_DESTROYED = "UnitDestroyed";

		public const string POWERUP_LAUNCHED = "PowerupsLaunched";

		public const string TERMINATED = "Terminated";

		public const string INVOKER_FRACTION_DAMAGED = "InvokerFractionDamaged";

		public PlayerCommand serverCommand;

		/// <summary>
		/// Set to one of the string constants above.
		/// </summary>
		public string type;
		public GameObject attacker;
		public GameObject target;
	}

}
