/*
 * Serializable per-attack effect settings: hit, projectile and ground-effect prefabs with their
 * sounds and anchors, plus enums that choose where hits attach and where ground effects spawn.
 */
using UnityEngine;

[System.Serializable]
public class AttackData
{
    public bool hitUseScale;
    public bool hitRotationIndependent;

    public AudioClip hitSound;
    public AudioSource hitAudioSource;
    public GameObject hit;
    public GameObject projectile;
    public GameObject groundEffect;
    public bool spawnGroundEffectOnAllTargets = false;
    public Transform anchor;
    public Transform anchorAlt;
    public AudioClip projectileSound;
    public string chargeEffect;

    public bool spawnProjectileOnCharge = true;

    public enum HitAnchor
    {
        AnchorHit, AnchorFX, AnchorHead, AnchorExtra
    }

    public HitAnchor hitAnchor = HitAnchor.AnchorHit;

    /// <summary>
    /// Shown read-only in the Inspector, with a note that its value comes from metacontent.
    /// </summary>
    [Lanes.ReadOnly]
    [Lanes.Comment("From metacontent")]
    public string HitEffect;

    public enum GroundEffectPosition
    {
        Self, Position, BestTarget
    }

    public GroundEffectPosition spawnGroundEffectPosition = GroundEffectPosition.BestTarget;

    public bool hitFxEndsWithModifier = true;
}
