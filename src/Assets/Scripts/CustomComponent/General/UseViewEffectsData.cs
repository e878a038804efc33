/*
 * Component that owns a ViewEffect for its object and exposes the anchor transforms that effects
 * attach to. Awake creates the ViewEffect, so EffectName, the reset and start methods and Update
 * need Awake to have run first. Setting EffectName applies that effect at once. Effects advance
 * either in Update with frame time or through UpdateEffects with the caller's time step.
 */
using UnityEngine;

public class UseViewEffectsData : MonoBehaviour
{
	public Transform anchorTargetHit;
	public Transform anchorFX;
	public Transform anchorHead;
	public Transform anchorExtra;

	public int maxOverlays = 2;
	public string permanentEffect;

	internal ViewEffect viewEffect;

	string effectName;

	public string EffectName
	{
		get { return effectName; }
		set
		{
			effectName = value;
			viewEffect.ApplyEffects(value);
		}
	}

	void Awake()
	{
		viewEffect = new ViewEffect(this);
	}

	protected void Update()
	{
		viewEffect.Update(Time.deltaTime);
	}

	public Transform GetAnchor(AttackData.HitAnchor anchor)
	{
		switch (anchor)
		{
			case AttackData.HitAnchor.AnchorFX:
				return anchorFX;
			case AttackData.HitAnchor.AnchorHead:
				return anchorHead;
			case AttackData.HitAnchor.AnchorExtra:
				return anchorExtra;
			default:
				// Any other anchor value falls back to anchorTargetHit.
				return anchorTargetHit;
		}
	}

	public void ResetOriginalMaterials()
	{
		viewEffect.ResetOriginalMaterials();
	}

	public void ResetFx()
	{
		viewEffect.Reset();
	}

	public void StartPermanentEffect()
	{
		viewEffect.ApplyEffects(permanentEffect, true);
	}

	public void CopyFrom(UseViewEffectsData other)
	{
		anchorTargetHit = other.anchorTargetHit;
		anchorFX = other.anchorFX;
		anchorHead = other.anchorHead;
		anchorExtra = other.anchorExtra;
		maxOverlays = other.maxOverlays;
		permanentEffect = other.permanentEffect;
	}

	public void SetupMenu(string effect)
	{
		viewEffect.ApplyEffects(effect, true);
	}

	public void UpdateEffects(float deltaTime)
	{
		viewEffect.Update(deltaTime);
	}
}
