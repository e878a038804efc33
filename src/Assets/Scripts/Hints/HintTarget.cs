/*
 * Shows an arrow marker from Resources over a unit. It attaches to the CharacterUI anchor if there
 * is one, otherwise to the object itself. Parenting waits until the first SetHintState. That call
 * also shows or hides the arrow, tints its particles and restarts them only when the state
 * changes.
 */
using UnityEngine;

public class HintTarget
{
	public enum TargetState {Disabled, Single, Multiple}

	private ParticleSystem particle;
	private TargetState prevState;
	private GameObject hintTarget;
	private Transform parent;
	private bool isInit;
	private string name;

	public HintTarget(GameObject parentObj)
	{
		name = parentObj.name;

		var characterUI = parentObj.GetComponent<CharacterUI>();

		CreateArrow();
		parent = characterUI != null ? characterUI.anchorPoint : parentObj.transform;
	}

	public void SetHintState(TargetState state, Color color)
	{
		// If the arrow was destroyed, it is recreated below after this check, so it stays
		// unparented until the next call.
		if(!isInit)
		{
			hintTarget.transform.SetParent(parent);
			hintTarget.transform.localPosition = Vector3.zero;
			isInit = true;
		}

		if(hintTarget.gameObject == null)
		{
			CreateArrow();
		}
		
		hintTarget.gameObject.SetActive(state != TargetState.Disabled);

		if(particle)
		{
			particle.startColor = color;
			
			// Restarting only on a change keeps repeated calls with the same state from resetting
			// the particle animation.
			if(prevState != state)
			{
				prevState = state;
				particle.Stop();
				
				if(state != HintTarget.TargetState.Disabled)
				{
					particle.Simulate(0f, false, true);
					particle.Play();
				}
			}
		}
	}

	/// <summary>
	/// Loads a fresh arrow and clears isInit so that the next SetHintState parents it.
	/// </summary>
	private void CreateArrow()
	{
		hintTarget = Object.Instantiate(Resources.Load("Hints/ArrowTarget")) as GameObject;
		hintTarget.name = "ArrowTarget (" + name + ")";
		particle = hintTarget.GetComponentInChildren<ParticleSystem>();
		hintTarget.SetActive(false);

		isInit = false;
	}
}
