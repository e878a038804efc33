/*
 * Serializable settings for one named visual effect: the material to apply, or the original to
 * reuse or copy, the shader properties to drive, timing, looping and fade gradient, an optional
 * shadow pass, a team filter and a hit effect object with its delay and anchor. It holds data
 * only.
 */
using UnityEngine;

[System.Serializable]
public class EffectMaterial
{
	public enum Loop
	{
		Not, Loop
	}

	/// <summary>
	/// Shader property names grouped by kind; each array starts empty, not null.
	/// </summary>
	[System.Serializable]
	public class ShaderProperties
	{
		public string[] floats = new string[0];
		public string[] textures = new string[0];
		public string[] colors = new string[0];
	}

	[System.Serializable]
	public class ShadowEffect
	{
		public bool active;
		public bool useOriginalMaterial;
		public bool copyOriginalMaterial;
		public Material material;
		public Gradient fadeGradient = new Gradient();
		public ShaderProperties shaderProperties = new ShaderProperties();
	}

	[System.Serializable]
	public class Filter
	{
		public Common.PlayerTeam team;
	}

	public string name;
	public int priority;

	public Material material;
	public bool useOriginalMaterial;
	public bool copyOriginalMaterial;
	public ShaderProperties shaderProperties = new ShaderProperties();
	public bool isOverlay;

	public float duration = 1f;
	public float fadeTime = 1f;
	public Loop loop;
	public Gradient fadeGradient = new Gradient();
	public AnimationCurve shaderParameterCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public ShadowEffect shadowFX = new ShadowEffect();
	public Filter filter = new Filter();

	public GameObject hitEffect;
	public float hitDelay;
	public AttackData.HitAnchor hitAnchor;
	public bool hitUseScale;
	public bool rotationIndependent;
}
