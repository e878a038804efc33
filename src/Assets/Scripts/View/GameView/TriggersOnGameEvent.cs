/*
 * Fires animator triggers when towers fall or an invoker is first damaged during a match. Update
 * counts towers on each team from the simulation every frame and fires a trigger when either count
 * drops below the last one seen. On the first frame with a simulation, it subscribes to simulation
 * events and takes the current counts as the baseline. Invoker damage triggers fire at most once
 * per side. Each trigger is set only if the animator declares a parameter with that name, as
 * checked once in Start.
 */
using System.Linq;
using Common;
using System;
using UnityEngine;

public class TriggerOnGameEvent: MonoBehaviour
{
	public Animator animator;
	
	private static class AnimatorTrigger
	{
		/// <summary>
		/// The names are hashed once so that SetTrigger takes an int instead of hashing a string on
		/// every call.
		/// </summary>
		public static int OnEnemyTowerDestroyed = Animator.StringToHash("OnEnemyTowerDestroyed");
		public static int OnAllyTowerDestroyed = Animator.StringToHash("OnAllyTowerDestroyed");
		public static int OnEnemyInvokerDamaged = Animator.StringToHash("OnEnemyInvokerDamaged");
		public static int OnAllyInvokerDamaged = Animator.StringToHash("OnAllyInvokerDamaged");
	}

	struct AnimatorTriggerHas {
		public bool OnEnemyTowerDestroyed;
		public bool OnAllyTowerDestroyed;
		public bool OnEnemyInvokerDamaged;
		public bool OnAllyInvokerDamaged;

		public void Set(Animator animator) {
			// The parameter names are read once in Start, so triggers the controller lacks are
			// skipped rather than set.
			var allTrigger = animator.parameters.Select(p => p.name);
			OnEnemyTowerDestroyed = allTrigger.Contains("OnEnemyTowerDestroyed");
			OnAllyTowerDestroyed = allTrigger.Contains("OnAllyTowerDestroyed");
			OnEnemyInvokerDamaged = allTrigger.Contains("OnEnemyInvokerDamaged");
			OnAllyInvokerDamaged = allTrigger.Contains("OnAllyInvokerDamaged");
		}
	}
	
	private bool listening = false;
	private int lastEnemyTowers = 0;
	private int lastAllyTowers = 0;
	private bool reportEnemyInvokerDamaged = true;
	private bool reportAllyInvokerDamaged = true;
	private AnimatorTriggerHas animatorTriggerHas;
	
	public void Start()
	{
		if (animator == null)
		{
			Debug.LogError("TriggerOnGameEvent: Animator not found");
			// Destroy(this) removes only this component, not the game object or the animator.
			Destroy(this);
		}
		else
		{
			animatorTriggerHas.Set(animator);
		}
	}

	public void Update()
	{
		var simulation = GameManager.Instance.GetSimulation();
		if (simulation == null)
		{
			return;
		}
		// Any team other than the player's counts as enemy.
		var enemyTowersCount = simulation.GetObjectsByType(GameObjectType.Tower)
			.Where(o => o.team != GameManager.Instance.GetPlayerTeam()).Count();
		var allyTowersCount = simulation.GetObjectsByType(GameObjectType.Tower)
			.Where(o => o.team == GameManager.Instance.GetPlayerTeam()).Count();
		if (!listening)
		{
			simulation.OnEvent += this.OnSimulationEvent;
			lastEnemyTowers = enemyTowersCount;
			lastAllyTowers = allyTowersCount;
			listening = true;
		}
		// Only a drop fires; a rise does not raise the baseline, so going from 3 towers to 4 and
		// back to 3 fires nothing.
		if (enemyTowersCount < lastEnemyTowers)
		{
			if (animatorTriggerHas.OnEnemyTowerDestroyed)
			{
				animator.SetTrigger(AnimatorTrigger.OnEnemyTowerDestroyed);
			}
			lastEnemyTowers = enemyTowersCount;
		}
		if (allyTowersCount < lastAllyTowers)
		{
			if (animatorTriggerHas.OnAllyTowerDestroyed)
			{
				animator.SetTrigger(AnimatorTrigger.OnAllyTowerDestroyed);
			}
			lastAllyTowers = allyTowersCount;
		}
	}
	
	private void OnSimulationEvent(System.Object sender, SimulationEvent args)
	{

		switch(args.type)
		{
		case "InvokerFractionDamaged":
			// Clearing this makes the next Update add this handler again and take the current
			// tower counts as the new baseline.
			listening = false;
			bool isAlly = args.target.team == GameManager.Instance.GetPlayerTeam();
			if (isAlly)
			{
				if (reportAllyInvokerDamaged)
				{
					// The flag is cleared before the parameter check, so the ally trigger is spent
					// even when the animator lacks it.
					reportAllyInvokerDamaged = false;
					if (animatorTriggerHas.OnAllyInvokerDamaged)
					{
						animator.SetTrigger(AnimatorTrigger.OnAllyInvokerDamaged);
					}
				}
			}
			else if (reportEnemyInvokerDamaged)
			{
				reportEnemyInvokerDamaged = false;
				if (animatorTriggerHas.OnEnemyInvokerDamaged)
				{
					animator.SetTrigger(AnimatorTrigger.OnEnemyInvokerDamaged);
				}
			}
			break;
		}
	}
}
