using UnityEngine;

/// Uso: Poner este componente en cualquier objeto, rellenar los datos del script
/// animator, segundos a activar, y nombre del trigger a ejecutar
/// Requisitos: animator con el estado al que ir, y trigger a disparar, por ejemplo el cartelito del tiempo
/// que quedara

public class TriggerOnTimeChange : MonoBehaviour 
{
	public Animator animator;
	public int secondsToActivate;
	public string triggerName;

	/// <summary>
	/// Starting at MaxValue makes the first check count as coming from above the threshold.
	/// </summary>
	private float lastime = float.MaxValue;

	public void Start()
	{
		InvokeRepeating("UpdateTimeChange", 1, 1);
	}

	public void UpdateTimeChange()
	{
		if( GameManager.Instance == null )
		{
			return;
		}

		Common.Simulation sim = GameManager.Instance.GetSimulation();
		if (sim == null) 
		{
			return;
		}

		int currentFrame = sim.GetFrame();
		float MAX_GAME_DURATION_SECONDS = sim.globals.Get("MAX_GAME_DURATION_SECONDS");
		// Remaining seconds, e.g. with 180 and FIXED_DELTA 0.05, frame 3000 gives 180 - 150 = 30.
		float currentime = MAX_GAME_DURATION_SECONDS - ( currentFrame * Common.Simulation.FIXED_DELTA );

		// Fires on the check where remaining time drops to or below secondsToActivate;
		// CancelInvoke makes it fire once.
		if (lastime > secondsToActivate && secondsToActivate >= currentime) 
		{
			animator.SetTrigger(triggerName);
			CancelInvoke("UpdateTimeChange");
		}
		lastime = currentime;
	}
}
