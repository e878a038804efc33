/*
 * A single settings asset loaded from Resources, holding the list of named effects, HUD colours
 * and the charged power bar time. Instance loads it on first access and caches it, and the static
 * ColorData and ChargedPowerBarTime read through it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ViewEffectsData : MonoBehaviour
{
	[System.Serializable]
	public class Colors
	{
		public Color PowerupBarCharge = Color.yellow;
		public Color PowerupBarDischarge = Color.white;

		public Color HintDefaultColor = Color.white;
		public Color HintNoTargetsColor = Color.grey;
		public Color HintCooldownColor = Color.grey;
		public Color HintChargedColor = Color.green;
		public Gradient HintChargingColor = new Gradient();

		public Color ManaFullColor = Color.cyan;
		public Gradient ManaChargingColor = new Gradient();
	}

	const string RESOURCE = "ViewEffectsData";

	static ViewEffectsData instance;

	public static ViewEffectsData Instance
	{
		get
		{
			// If the resource is missing, Load returns null, so the load is retried on the next
			// access.
			if (instance == null)
				instance = Resources.Load<ViewEffectsData>(RESOURCE);
			return instance;
		}
	}

	public static Colors ColorData { get { return Instance.colors; } }

	public static float ChargedPowerBarTime { get { return Instance.chargedPowerBarTime; } }

	public List<EffectMaterial> effects = new List<EffectMaterial>();
	public Colors colors = new Colors();
	public float chargedPowerBarTime = 0.5f;

	public EffectMaterial Find(string effectName)
	{
		// Returns the first effect with this exact name, or null; a later entry with the same name
		// is never found.
		return effects.FirstOrDefault(e => e.name == effectName);
	}
}
