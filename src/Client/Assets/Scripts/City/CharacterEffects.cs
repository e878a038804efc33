/*
 * Drives a unit's visual and audio effects in response to view events. Each event picks an
 * AttackData by power type and chain depth, then spawns hit prefabs, ground effects and
 * projectiles, and plays named effects through the inherited viewEffect and EffectName.
 * OnViewStart loads hit-effect names from unit content and sets a flag, so PostStart runs on the
 * next Update to reset materials and play the spawn effect. The attacking state is sampled in
 * FixedUpdate into prevAttacking, so the start and stop edges seen by OnViewCharge and
 * OnViewAttackIdle are relative to the last physics step. Hit effects placed on a target are
 * recorded in that target's hitEffects list, where a matching stat-modifier end can remove them.
 */
using System.Linq;
using Common;
using CoreGame;
using InGame.Utils;
using UnityEngine;
using System.Collections.Generic;
using GameObject = UnityEngine.GameObject;

public class CharacterEffects : UseViewEffectsData, ViewInterface
{
	/// <summary>
	/// Used for PowerType.None attacks.
	/// </summary>
	public AttackData regular;
	/// <summary>
	/// Used for PowerType.Active at depth 0.
	/// </summary>
	public AttackData powerup1;
	/// <summary>
	/// Used for PowerType.Active at depth n, which maps to index n-1.
	/// </summary>
	public List<AttackData> chainPowerup1;
	public AttackData automatic;

    [Tooltip("Loaded when the unit is shoved")]
    public GameObject shoveEffect;

    AnimBridge animBridge;
    Common.GameObject model;
	/// <summary>
	/// Holds at most one projectile at a time; SpawnProjectile returns early while this is set.
	/// </summary>
	GameObject chargedProjectile;
	string stunHUDEffect;
	/// <summary>
	/// Attacking as sampled in the previous FixedUpdate, used to detect when an attack starts or
	/// stops.
	/// </summary>
	bool prevAttacking;
	internal bool resetOriginalMaterialsOnPostStart;
	bool postStart;
	/// <summary>
	/// Its parity alternates the spawn anchor between anchor and anchorAlt; it is reset to 0 when a
	/// chain finishes.
	/// </summary>
	int spawnedProjectiles;
	bool started;
    List<ParticleSystem> hitParticles = new List<ParticleSystem>();
    List<GameObject> groundEffects = new List<GameObject>();
    /// <summary>
    /// Targets that received currentHitEffect, so an interrupt can remove that effect from them
    /// again; cleared only on deploy.
    /// </summary>
    List<CharacterEffects> hitTargetsFx = new List<CharacterEffects>();
    string currentHitEffect;
    /// <summary>
    /// Copied from ModelConnection; selects which active AttackData receives the unit's powerup hit
    /// effect.
    /// </summary>
    int powerupChainNumber;

    /// <summary>
    /// Marker value meaning "show no hit effect"; DoHit turns it into an empty name so the default
    /// "hit" is not used.
    /// </summary>
    const string EFFECT_NONE = "<none>";

    public bool isDestroyed { get; private set; }

    public Color spotlightColor = new Color(1f, 1f, 0f, 0.7f);

	private string shoveHUDEffect = "shove";

	public string spawnFX = "spawn";
    public string deathFx = "die";

	/// <summary>
	/// Particle systems longer than this many seconds are sped up when an attack is interrupted.
	/// </summary>
	public float longParticleThreshold = 3f;
	/// <summary>
	/// Target time in seconds for a long particle system to finish after an interrupt; 0 disables
	/// the speed-up.
	/// </summary>
	public float timeToCancelLongParticles = 1f;
	/// <summary>
	/// Hit effects currently playing on this unit, kept until viewEffect reports them finished.
	/// </summary>
	List<HitEffect> hitEffects = new List<HitEffect>();

    /// <summary>
    /// True only on the first check after Attacking turns on, because prevAttacking still holds the
    /// old value.
    /// </summary>
    private bool StartAttacking{ get { return !prevAttacking && Attacking; } }
    private bool StopAttacking{ get { return !Attacking && prevAttacking; } }

  	void Start()
    {
        // Guard needed because OnViewStart calls Start directly, and Unity may call it again
        // later.
        if (!started)
        {
			animBridge = GetComponent<AnimBridge>();
            ModelConnection connection = GetComponent<ModelConnection>();
            if(connection)
            {
                powerupChainNumber = connection.powerupChainNumber;
            }
            started = true;
		}
	}

    void Update()
    {
	    // Deferred from OnViewStart, so the material reset and spawn effect happen inside Update
	    // rather than during the event.
	    if(postStart)
	    {
		    PostStart();
		    postStart = false;
	    }
		base.Update(); // Stupid Unity doesn't call the base if it defines one...
        
		// Iterating backwards keeps the indexes valid while RemoveAt shifts later entries down.
		for(int i =hitEffects.Count-1; i >= 0; i--)
			if(viewEffect.finishedFx.Contains(hitEffects[i].fxName))
				hitEffects.RemoveAt(i);
    }

    void FixedUpdate()
    {
	    // Also forwarded to AnimBridge so the animation side sees the same sampled state.
	    prevAttacking = Attacking;
		if(animBridge)
			animBridge.Attacking = prevAttacking;
    }

  	void OnDestroy()
    {
        viewEffect.Dispose();
    }

  	public void OnViewStart(ViewEventArgs args)
    {
   	    Start(); // Needed if OnViewStart if called before Start...
       	isDestroyed = false;
        model = args.target;
        
        if (model != null && GameManager.Instance != null)
        {
			Lanes.UnitData unitData = Lanes.Content.UnitsData[model.Stats.name];

			regular.HitEffect = unitData.regular_hit_fx;
			automatic.HitEffect = unitData.auto_hit_fx;
	
			var effect = unitData.powerup_hit_fx;
			// The active attack that matches powerupChainNumber, for example chain number 2
			// selects chainPowerup1[1].
			var mainAttack = GetAttackData(PowerType.Active, powerupChainNumber);

			if(mainAttack != null)
			{
				// Matches every non-null attack except mainAttack.
				bool CheckIsNotTheSam(AttackData fx)
				{  
					return fx != null && fx != mainAttack;  
				}

				// Union removes duplicates, so the remaining active attacks have their hit effect
				// cleared and only mainAttack shows the powerup hit.
				foreach (var item in powerup1.AsSingleElement().Union(chainPowerup1).Where(CheckIsNotTheSam))
				{
					item.HitEffect = EFFECT_NONE;
				}

				mainAttack.HitEffect = effect;	
			}
			

			// stun == stun
			// freeze, frost, froze -> freeze
			stunHUDEffect = "stun";
			// Any powerup hit effect name containing one of these substrings, such as "frostbite",
			// shows the freeze icon on the HUD instead of stun.
			if(effect.Contains("freeze") || effect.Contains("frost") || effect.Contains("froze"))
				stunHUDEffect = "freeze";
			
			var invoker = GameManager.Instance.GetPlayerInvoker();
			// Only the local player's own units clear their HUD stun and shove indicators on
			// start.
			if(model.type == GameObjectType.Unit && model.owner == invoker.owner) {
				Hud_HeroDeploy hud = Hud_HeroDeploy.Get(model.unitType);
				if(hud != null) {
					hud.setStunEffect(string.Empty, 0f);
					hud.setShoveEffect(string.Empty, 0f);
				}
			}
        }

		// Consumed in the next Update, which then calls PostStart.
		postStart = true;
		prevAttacking = false;
    }

	/// <summary>
	/// Resets effects and starts the permanent spawn effect, after optionally restoring the
	/// original materials.
	/// </summary>
	void PostStart()
	{
		if(resetOriginalMaterialsOnPostStart)
			ResetOriginalMaterials();
        
		ResetFx();
		EffectName = spawnFX;
        StartPermanentEffect();
	}

    /// <summary>
    /// Removes only the effects flagged to end with the modifier for this power id. The entries
    /// themselves stay in hitEffects until Update sees them finished.
    /// </summary>
    public void OnViewStatModifierEnd(ViewEventArgs args)
    {
        if (!string.IsNullOrEmpty(args.powerId)) 
        {
            foreach(var hit in hitEffects.Where(hit => hit.powerId == args.powerId))
                if(hit.endsWithModifier)
                    viewEffect.Remove(hit.fxName);
        }
    }

    public void OnViewIdle(ViewEventArgs args)
    {
    }

    public void OnViewWalk(ViewEventArgs args)
    {
    }

  	public void OnViewTeleport(ViewEventArgs args)
    {
    }

    /// <summary>
    /// The list is cleared first, so only the ground effects from the latest call can be stopped by
    /// an interrupt.
    /// </summary>
    void DoGroundEffect(AttackData data, ViewEventArgs args)
    {
        groundEffects.Clear();

        if (data.groundEffect == null)
        {
            return;
        }

        if(data.spawnGroundEffectOnAllTargets)
        {
	        // Reads target0, target1 and so on, and stops at the first missing key; targets with
	        // no scene object are skipped without ending the loop.
	        for(int i = 0; args.parameters.Keys.Contains("target"+i); i++)
	        {
		        GameObject target = CoreGame.GameUtils.FindUnityGameObject((int) args.parameters["target"+i]);
		        if (target == null)
			        continue;
				Vector3 position = target.transform.position;
		        // Rotated 180 degrees about the up axis when the view speed factor is negative for
		        // the player's team.
		        GameObject groundEffect = Instantiate(data.groundEffect, position, Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam()) >= 0 ? Quaternion.identity : Quaternion.AngleAxis(180, Vector3.up)) as GameObject;
				groundEffect.name = name + "'s " + data.groundEffect.name.Replace("(Clone)", string.Empty);
                groundEffect.transform.parent = target.transform;
                groundEffects.Add(groundEffect);
	        }

	        return;
        }
        
	    // Default position taken from the event's lane and position; the cases below may replace
	    // it.
	    var position2 = CoreGame.GameUtils.GetPosition(GameManager.Instance.Globals, args.position, args.lane);
	    GameObject transformTo = null;

	    switch(data.spawnGroundEffectPosition)
	    {
	    case AttackData.GroundEffectPosition.Self:
		    position2 = transform.position;
		    transformTo = gameObject;
		    break;
	    // Uses the target's position when its object exists; otherwise it keeps the lane position
	    // but takes this unit's z.
	    case AttackData.GroundEffectPosition.BestTarget:
		    if (args.target != null)
			    transformTo = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
		    if (transformTo) 
			    position2 = transformTo.transform.position;
		    else
			    position2.z = transform.position.z;
		    break;
	    }
        
	    GameObject groundEffect2 = Instantiate(data.groundEffect, position2, Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam()) >= 0 ? Quaternion.identity : Quaternion.AngleAxis(180, Vector3.up)) as GameObject;
	    groundEffect2.name = name + "'s " + data.groundEffect.name.Replace("(Clone)", string.Empty);

	    // Parented to the target only for active powers flagged as elastic, so the effect moves
	    // with it; otherwise it stays in the world.
	    if (args.powerType == PowerType.Active && transformTo != null && args.parameters["elasticTarget"] > 0)
	    {
		    groundEffect2.transform.parent = transformTo.transform;
	    }
	    
	    groundEffects.Add(groundEffect2);
    }

   	public void OnViewDeploy(ViewEventArgs args)
    {
        hitTargetsFx.Clear();
        groundEffects.Clear();
    }

    public void OnViewCharge(ViewEventArgs args)
    {
        // On the first charge of a new attack, the old attack FX and the tracked hit particles are
        // dropped.
        if(StartAttacking)
        {
            if(animBridge)
	            animBridge.ClearAttackFX();

            hitParticles.Clear();
        }
        
        int depth = args.parameters == null || !args.parameters.Keys.Contains("depth") ? 0 : (int) args.parameters["depth"];
        AttackData data = GetAttackData(args.powerType, depth);

        if (data != null)
        {
	        // Charge-time projectiles are only for powered attacks, not regular ones, and need
	        // projectile parameters on the model.
	        if (data.spawnProjectileOnCharge && args.powerType != PowerType.None && model.Stats.projectile_params != null)
		        SpawnProjectile(data, args);

	        DoGroundEffect(data, args);
            
	        if (!string.IsNullOrEmpty(data.chargeEffect))
		        EffectName = data.chargeEffect;
        }

        // Highlights the player's own unit while it charges an active power.
        if (model != null && model.team == CoreGame.GameUtils.GetPlayerTeam() && args.powerType == PowerType.Active) 
        {
			var unitGameObj = CoreGame.GameUtils.FindUnityGameObject(model.gameObjectId);
       		HintViewer.EnableSpotlight(unitGameObj , spotlightColor);
        }
    }

    /// <summary>
    /// Automatic ignores depth. Active depth 0 returns powerup1, and depth d in 1..Count returns
    /// chainPowerup1[d-1]. For example, with 3 chain entries, depth 4 or -1 gives null, and so does
    /// any type other than None.
    /// </summary>
    AttackData GetAttackData(PowerType type, int depth = 0)
    {
	    if (type == PowerType.Automatic)
	    {
		    return automatic;
	    }
	    
	    if (type == PowerType.Active)
	    {
		    return depth == 0 ? 
			    powerup1 : 
			    ( (depth <= chainPowerup1.Count && depth >= 0) ? chainPowerup1[depth-1] : null);
	    }

	    return type == PowerType.None ? regular : null;
    }
    
   	public void OnViewAttack(ViewEventArgs args)
    {
        int depth = args.parameters == null || !args.parameters.Keys.Contains("depth") ? 0 : (int) args.parameters["depth"];
        AttackData data = GetAttackData(args.powerType, depth);
        DoHit(data, args);
    }

    public void OnViewAttackIdle(ViewEventArgs args)
    {
        bool interrupt = false;
        bool fakeInterrupt = false;
        if(args.parameters != null)
        {
            // A flag counts only when its key exists with a non-zero value.
            interrupt = args.parameters.ContainsKey("interrupt") && args.parameters["interrupt"] != 0;
            fakeInterrupt = args.parameters.ContainsKey("fakeInterrupt") && args.parameters["fakeInterrupt"] != 0;
        }

        // Stop attack FX if the attack must be interrupted
        if (interrupt && !fakeInterrupt)
        {
            if(animBridge)
	            animBridge.StopAttackFX();

            // Looping particles will be ended directly unless their speed is adjusted to end within the time limit
			foreach(var hit in hitParticles.Union(
				groundEffects.Where(o => o).SelectMany(fx =>fx.GetComponentsInChildren<ParticleSystem>(true))).Union(
				groundEffects.Where(o => o).SelectMany(fx => fx.GetComponents<ParticleSystem>()))) {
				if(hit != null)
				{
	                hit.loop = false;
					hit.Stop();
					// Example: duration 6, time 2, threshold 3, cancel time 1 gives a playback
					// speed of at least (6-2)/1 = 4, so the remaining 4 seconds play in about 1.
					if(timeToCancelLongParticles > 0 && hit.duration > longParticleThreshold)
						hit.playbackSpeed = System.Math.Max(hit.playbackSpeed, (hit.duration - hit.time) / timeToCancelLongParticles);
				}
			}

            hitParticles.Clear();
            groundEffects.Clear();

            // Removes the last hit effect name from every target hit since the last deploy.
            if (!string.IsNullOrEmpty(currentHitEffect))
            {
                foreach (var fx in hitTargetsFx.Where(fx => fx != null))
                {
                    fx.viewEffect.Remove(currentHitEffect);
                }
            }
        }
        
        // On the attack's end edge, hit particles and animation attack FX are released whether or
        // not it was interrupted.
        if(StopAttacking)
        {
            hitParticles.Clear();
	        if(animBridge)
		        animBridge.ClearAttackFX();
        }

	    CleanProjectile();
    }

	void CleanProjectile()
	{
		// A projectile whose controller has been disabled is treated as finished and destroyed.
		if(chargedProjectile && !chargedProjectile.GetComponent<ProjectileController>().enabled)
			DestroyProjectile();
	}

    private void DoHit(AttackData data, ViewEventArgs args)
    {
        // Nothing happens without attack data or a scene object for the target.
        GameObject target = args.target == null ? null : CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
        if (data == null || target == null)
            return;

        CharacterEffects targetFx = target.GetComponent<CharacterEffects>();

        if (data.hit != null)
        {
	        // Prefers the target's named anchor and falls back to the target's root transform.
	        var targetTransform = targetFx ? targetFx.GetAnchor(data.hitAnchor) : target.transform;

	        if (targetTransform == null )
		        targetTransform = target.transform;

			Vector3 hitPosition = targetTransform.position;

			// Root transforms sit at the feet, so the hit is raised 4 units.
			if (targetTransform == target.transform)
			{
				hitPosition = hitPosition + (Vector3.up * 4);
			}

	        GameObject hit = Instantiate(data.hit, hitPosition, Quaternion.identity) as GameObject;

            hit.transform.parent = targetTransform.transform;
	        hit.transform.localScale = data.hitUseScale ? targetTransform.transform.localScale : Vector3.one;

            hit.name = "FX-Hit - " + data.hit;
            hitParticles.AddRange(hit.GetComponentsInChildren<ParticleSystem>(true));

            // Detaching stops the hit from inheriting the target's rotation; a Follow component
            // gets the anchor instead.
            if (data.hitRotationIndependent)
            {
            	hit.transform.SetParent(null);
                hit.AddMissingComponent<Follow>().follow = targetTransform;
            }
        }

        if (data.hitSound != null && SoundSettings.GetSoundLevel() > 0)
        {
            // Falls back to the first AudioSource found in this unit's children.
            var source = data.hitAudioSource ?? GetComponentInChildren<AudioSource>();
            if(source)
                source.PlayOneShot(data.hitSound);
        }

        currentHitEffect = string.Empty;
        if (targetFx && !targetFx.isDestroyed)
        {
            // EFFECT_NONE becomes empty, a null or empty name becomes "hit", and any other name is
            // used as is.
            currentHitEffect = (data.HitEffect == EFFECT_NONE) ? string.Empty :
                (!string.IsNullOrEmpty(data.HitEffect) ? data.HitEffect : "hit");
            if (!string.IsNullOrEmpty(currentHitEffect))
            {
                // Played and recorded on the target's component, so that target's modifier end can
                // remove it.
                targetFx.AddHitEffect(currentHitEffect, args.powerId, data.hitFxEndsWithModifier);
                hitTargetsFx.Add(targetFx);
            }
        }
    }

    public void OnViewDestroyed(ViewEventArgs args)
    {
        isDestroyed = true;
        viewEffect.KillFx (1);
	    foreach (var particle in GetComponentsInChildren<ParticleSystem>(true))
		    particle.Stop();
        
    	// Clears the HUD indicators only for the local player's units.
    	if (model != null && model.type == GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner) {
    		var hud = Hud_HeroDeploy.Get(model.unitType);

    		if (hud != null) {
    			hud.setStunEffect(string.Empty, 0f);
				hud.setShoveEffect(string.Empty, 0f);
    		}
    	}
        
		EffectName = deathFx;

        DestroyProjectile();
    }

    public void OnViewStunnedBegin(ViewEventArgs args)
    {
        if(model.type == GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner)
        {
            var hud = Hud_HeroDeploy.Get(model.unitType);

            if (hud == null)
                return;
            
            var unit = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
            if (unit == null)
                return;
            
            var effect = unit.GetComponent<CharacterEffects>();
            if (effect == null)
                return;

			// Icon names come from the target's component, with "shove" and "stun" as fallbacks
			// for empty fields.
			var shove = (args.parameters["shove"] > 0);
			var time = args.parameters["time"];

			if(shove) {
				var name = !string.IsNullOrEmpty(effect.shoveHUDEffect) ? effect.shoveHUDEffect : "shove";
				hud.setShoveEffect(name, time);					
			}
			else {
				var name = !string.IsNullOrEmpty(effect.stunHUDEffect) ? effect.stunHUDEffect : "stun";
				hud.setStunEffect(name, time);	
			}
		}
    }

    public void OnViewStunnedEnd(ViewEventArgs args)
    {
		if(model.type == GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner) {
			Hud_HeroDeploy hud = Hud_HeroDeploy.Get(model.unitType);

			if (hud == null)
				return;

			hud.setStunEffect(string.Empty, 0f);
			hud.setShoveEffect(string.Empty, 0f);
		}
    }

    public void OnViewShovedBegin(ViewEventArgs args)
    {
    	if(shoveEffect != null) {
			// Placed at the hit anchor when there is one, otherwise at this unit's x and z at
			// height 4, and destroyed after the shove time.
			GameObject cache = Instantiate(shoveEffect, anchorTargetHit ? anchorTargetHit.transform.position : new Vector3(transform.position.x, 4f, transform.position.z), Quaternion.identity) as GameObject;
			cache.transform.SetParent(anchorTargetHit ? anchorTargetHit.transform : transform);
			Destroy(cache, args.parameters["time"]);
    	}
    }

    public void OnViewShovedEnd(ViewEventArgs args)
    {
    }

	public void OnViewProjectile(ViewEventArgs args)
    {
        int depth = args.parameters == null || !args.parameters.Keys.Contains("depth") ? 0 : (int) args.parameters["depth"];
        AttackData data = GetAttackData(args.powerType, depth);
        DeployProjectile(data, args);
		CleanProjectile();
    }

    private void DeployProjectile(AttackData attackData, ViewEventArgs args)
    {
        if (attackData.projectile == null)
            return;

        // No projectiles are launched while the game is rewinding.
        if (GameManager.Instance && GameManager.Instance.IsRewind())
            return;

        GameObject target = args.target == null ? null : CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);

        SpawnProjectile(attackData, args, target);

        bool chained = args.parameters != null && args.parameters.ContainsKey("chain") && args.parameters["chain"] > 0;
        bool finishedChain = args.parameters != null && args.parameters.ContainsKey("last") && args.parameters["last"] > 0;

		ProjectileData pd = target == null
			? new ProjectileData(args, this.gameObject, args.lane, args.position)
			: new ProjectileData(args, this.gameObject, target, args.target);

		// SpawnProjectile does nothing if a projectile is already charged, so this sets up the one
		// spawned at charge time when there is one.
		ProjectileController pc = chargedProjectile.GetComponent<ProjectileController>();
		pc.Setup(pd);

		// A reference is released unless the event is chained and not last. In that case it stays
		// referenced, spawning is skipped, and the next event sets up the same object again.
		if(!chained || chained && finishedChain != false)
			chargedProjectile = null;

		if(finishedChain)
			spawnedProjectiles = 0;
    }

    private void SpawnProjectile(AttackData attackData, ViewEventArgs args, GameObject target = null)
    {
        if (attackData.projectile == null || chargedProjectile != null)
            return;

		// Example: the counter at 0 uses anchor, at 1 uses anchorAlt (if set), and at 2 uses
		// anchor again. Without an anchor, this unit's position is used.
		Vector3 pos = (spawnedProjectiles & 1) == 1 && attackData.anchorAlt != null ? attackData.anchorAlt.position : attackData.anchor == null ? transform.position : attackData.anchor.position;
        spawnedProjectiles++;

        chargedProjectile = Instantiate(attackData.projectile, pos, transform.rotation) as GameObject;
        chargedProjectile.name = "Projectile " + attackData.projectile.name + " (" + gameObject.name + ")";
        chargedProjectile.AddComponent<ProjectileController>();

        // If there is target, adjust the move duration to "speed" the projectile up
        // Projectile is speeded up so that it will be just beyond the target after 80% of the length of the journey elapses
        // This eliminates the problem of projectiles becoming orphaned and drifting around
        if (target != null)
        {
			// Example: an x-distance of 10 at speed 5 gives 0.8 * 10 / 5 = 1.6 seconds; Min below
			// only ever shortens the move.
			float duration = 0.8f * System.Math.Abs(chargedProjectile.transform.position.x - target.transform.position.x) / args.parameters["speed"];

            foreach (MoveLocalPosition script in chargedProjectile.GetComponentsInChildren<MoveLocalPosition>())
                script.duration = Mathf.Min(script.duration, duration);
        }
    }

    /// <summary>
    /// Also clears the reference, so the next SpawnProjectile can create a new one.
    /// </summary>
    private void DestroyProjectile()
    {
        if (chargedProjectile != null)
        {
            Destroy(chargedProjectile);
            chargedProjectile = null;
        }
    }

	public void OnViewRideEnd(ViewEventArgs args)
	{
    }

	public void OnViewEvadeBegin(ViewEventArgs args)
	{
    }

	public void OnViewEvadeEnd(ViewEventArgs args)
	{
    }

	public void OnViewBonusActivate(ViewEventArgs args)
	{
    }

	public void OnRemoved()
	{
	}

	/// <summary>
	/// True when either the attack component or the powerup component reports attacking; false
	/// without a model.
	/// </summary>
	public bool Attacking { get { return model != null && (( model.AttackComponent != null && model.AttackComponent.Attacking) || ( model.PowerupComponent != null && model.PowerupComponent.Attacking)); } }

    /// <summary>
    /// One hit effect on this unit, with the power that caused it and whether a modifier end should
    /// remove it.
    /// </summary>
    struct HitEffect
    {
        public HitEffect(string fxName, string powerId, bool endsWithModifier)
        {
            this.fxName = fxName;
            this.powerId = powerId;
            this.endsWithModifier = endsWithModifier;
        }
        public string fxName;
        public string powerId;
        public bool endsWithModifier;
    }

    /// <summary>
    /// Starts the effect immediately through EffectName and records it for later removal.
    /// </summary>
    internal void AddHitEffect(string fxName, string powerId, bool endsWithModifier)
    {
        EffectName = fxName;
        hitEffects.Add(new HitEffect(fxName, powerId, endsWithModifier));
    }
}
