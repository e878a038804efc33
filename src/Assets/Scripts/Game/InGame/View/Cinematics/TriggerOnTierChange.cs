using UnityEngine;
using System.Linq;

/// Uso: Poner este componente en cualquier objeto
/// mientras el jugador lleva poco tiempo conectado, no pasa nada
/// cuando sube de tier, entonces siempre que el animator tenga un parametro TierNumeroTierNuevo, se disparara

public class TriggerOnTierChange : MonoBehaviour 
{
	public Animator animator;

	private int lastTier = 0;

	public void Start()
	{
		lastTier = 0;
		// Checks once per second, the first check after 1 s.
		InvokeRepeating("UpdateTier", 1, 1);
	}

	public void UpdateTier()
	{
		Common.Simulation sim = GameManager.Instance.GetSimulation();
		if (sim == null)
			return;

		if (sim.Finished())
			return;

		int currentTier = GameManager.Instance.GetPlayerTier();

		// Only a rise fires; a lower tier leaves lastTier unchanged. Because lastTier starts at 0,
		// the first check with tier 1 or more already fires.
		if(currentTier > lastTier)
		{
			var triggerName = "Tier" + currentTier;
			var hasTierTrigger = animator.parameters.FirstOrDefault( p => p.nameHash == Animator.StringToHash(triggerName) ) != null;

			if( hasTierTrigger ) 
			{
				animator.SetTrigger(triggerName);
			}

			// Updated even without a matching trigger, so each tier is tried once.
			lastTier = currentTier;
		}
	}
}
