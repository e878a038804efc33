/*
 * Drives timed material effects on one unit's renderers: a base MeshEffect that swaps material
 * slot 0, a pool of user.maxOverlays overlay MeshEffects drawn on hidden cloned renderers, and an
 * optional permanent MeshEffect. ApplyEffects or ApplyEffect picks a slot by overlay kind and
 * priority and calls MeshEffect.Setup, which installs the effect material and may swap the unit's
 * shadow projector material. Update must run every frame with the frame's delta time: it fires
 * delayed hit spawns, advances each active slot through UpdateMeshEffect, and restores or releases
 * slots that finish. The names of effects that finished during the latest Update are left in
 * finishedFx.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Diagnostics;
using InGame.Utils;

[DebuggerDisplay("{user.name}(ViewEffect)")]
public class ViewEffect
{
	/// <summary>
	/// A hit spawn waiting out its hitDelay; Update counts timeLeft down and spawns the effect once
	/// it reaches zero or below.
	/// </summary>
	class HitFxPending
	{
		internal EffectMaterial fx;
		internal float timeLeft;

		internal HitFxPending(EffectMaterial fx)
		{
			this.fx = fx;
			this.timeLeft = fx.hitDelay;
		}
	}

	/// <summary>
	/// One effect slot: its renderers, the slot-0 material each renderer had when captured, the
	/// material index it writes into, shader capability flags and any borrowed shadow projector.
	/// </summary>
	[DebuggerDisplay("{fx.name} ({active=_active})")]
	class MeshEffect
	{
		const string OVERLAY_SUFFIX = "-FXOverlay";

		const string EMISSIVE = "_EmissionColor";
		const string TIME = "_ViewEffectsTime";
		const string TINT = "_ViewEffectsTint";

		const string OVERLAY_TAG = "MeshEffect.Overlay";

		/// <summary>
		/// Material slot this effect writes: 0 for the base mesh and overlays, 1 for a non-overlay
		/// permanent effect, so that effect draws as an extra material on top.
		/// </summary>
		int matIndex;
		Projector shadow;
		Material originalShadowMat;

		Renderer[] renderers;
		/// <summary>
		/// materials[i] is the captured slot-0 material of renderers[i]; SetOriginalMaterials
		/// writes it back.
		/// </summary>
		Material[] materials;
        /// <summary>
        /// Set to fx.duration on Setup; ApplyEffect uses it to pick which same-priority overlay
        /// gets replaced.
        /// </summary>
        internal float timeLeft;
        internal EffectMaterial fx;
        bool _active;
        internal float elapsed;
		internal bool isEmissive;
		internal bool needsTime;
		internal bool needsColor;
		internal bool shadowNeedsColor;
		internal bool shadowNeedsTime;
		/// <summary>
		/// Once set, the next UpdateMeshEffect call deactivates this slot whatever time is left;
		/// ApplyEffect clears it before each Setup.
		/// </summary>
		public bool terminated;

		public MeshEffect(bool overlay = false)
		{
			isOverlay = overlay;
		}

        internal bool isOverlay { get; private set; }
        
        internal bool active
        {
            get { return _active; }
            set
            {
                // For overlays the flag also toggles the clone renderers, so an idle overlay draws
                // nothing.
                _active = value;
				if(isOverlay && renderers != null)
					foreach(var r in renderers)
						r.enabled = value;
            }
        }

		internal bool HasMeshes
		{
			get { return renderers != null && renderers.Length > 0; }
		}

		/// <summary>
		/// Takes the renderer and original-material lists from the base mesh. An overlay swaps each
		/// entry for a clone of that renderer's GameObject parented under it; if meshes are already
		/// set, an overlay only re-zeroes its clones' local transforms.
		/// </summary>
		internal void SetupMeshes(MeshEffect reference)
		{
			if(!HasMeshes)
			{
				renderers = (Renderer[])reference.renderers.Clone();
				this.materials = (Material[])reference.materials.Clone();

				if(isOverlay)
				{
					for(int i = 0; i < renderers.Length; i++)
					{
						var renderer = renderers[i];
						// cache tags
						var tagScripts = renderer.gameObject.GetComponentsInChildren<Tags>(true).Where(o => o.tags.Contains(OVERLAY_TAG));

						// move tags out of renderer so they are not destroyed when copying
						foreach(var tags in tagScripts)
							tags.transform.SetParent(null);

						// Instantiate copies the whole subtree, so the tagged objects detached
						// above stay out of the clone. The clone gets the suffix so SetMeshes
						// skips it on later scans, and identity local transforms so it stays
						// aligned with its source mesh.
						var abovefog = UnityEngine.Object.Instantiate(renderer.gameObject);
						abovefog.name = abovefog.name.Replace("(Clone)", OVERLAY_SUFFIX);
						abovefog.transform.SetParent(renderer.transform, false);
						abovefog.transform.localPosition = Vector3.zero;
						abovefog.transform.localRotation = Quaternion.identity;
						abovefog.transform.localScale = Vector3.one;

						abovefog.AddMissingComponent<Tags>().tags.Add(OVERLAY_TAG);
						renderers[i] = abovefog.GetComponent<Renderer>();
						// The clone starts hidden; setting active shows it.
						renderers[i].enabled = false;
						renderers[i].materials = (Material[])renderers[i].materials.Clone();

						// move tags back into renderer
						foreach(var tags in tagScripts)
							tags.transform.SetParent(renderer.transform);
					}
				}
			}
            // if overlay reset transform
            else if(isOverlay)
            {
				foreach(var r in renderers)
				{
					r.transform.localPosition = Vector3.zero;
					r.transform.localRotation = Quaternion.identity;
					r.transform.localScale = Vector3.one;
				}
            }
		}

		/// <summary>
		/// Collects skinned renderers first, then mesh renderers, and records each one's slot-0
		/// material as its original in the same order.
		/// </summary>
		internal void SetMeshes(GameObject gameObject)
		{
			// Don't get the effected fx overlay stuff
			var renderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>()
				.Where(o => !o.name.Contains(OVERLAY_SUFFIX))
				.ToArray();
			var mrenderers = gameObject.GetComponentsInChildren<MeshRenderer>()
				.Where(o => !o.name.Contains(OVERLAY_SUFFIX))
				.ToArray();

			this.renderers = new Renderer[renderers.Length + mrenderers.Length];
			this.materials = new Material[renderers.Length + mrenderers.Length];
			int index = 0;
			foreach(var r in renderers)
			{
				materials[index] = r.materials[0];
				this.renderers[index] = r;
				index++;
			}
			foreach(var r in mrenderers)
			{
				materials[index] = r.materials[0];
				this.renderers[index] = r;
				index++;
			}
		}

		/// <summary>
		/// Writes the material into slot matIndex on every renderer, growing short arrays first.
		/// For example, a renderer with one material and matIndex 1 gets a two-element array with
		/// its own material at 0 and the effect at 1.
		/// </summary>
		internal void SetMaterial(Material material)
		{
			foreach(var r in renderers)
			{
				var mats = r.materials;
				if(r.materials.Length < matIndex + 1)
				{
					var newMats = new Material[matIndex+1];
					for(int i = 0; i < r.materials.Length; i++)
					{
						newMats[i] = mats[i];
					}
					mats = newMats;
				}
				mats[matIndex] = material;
				r.materials = mats;
			}
			// Flags come from the effect material so Update writes only properties it has.
			GetMaterialProps(material);
        }

		void GetMaterialProps(Material material)
		{
			// A null material clears all three flags.
			isEmissive = material != null && material.HasProperty(EMISSIVE);
			needsTime = material != null && material.HasProperty(TIME);
			needsColor = material != null && material.HasProperty(TINT);
		}

		/// <summary>
		/// Per-frame write: emission keeps its RGB and takes the alpha of color, the time property
		/// gets time, and the tint goes to the tint property or, if that is missing, to the main
		/// color.
		/// </summary>
		internal void Update(Color color, float time, Color shadowColor)
		{
			foreach(var r in renderers)
			{
				var mats = r.materials;
				var mat = mats[matIndex];
				if(isEmissive)
				{
					var emit = mat.GetColor(EMISSIVE);
					emit.a = color.a;
					mat.SetColor(EMISSIVE, emit);
				}
				if(needsTime)
					mat.SetFloat(TIME, time);
				if(needsColor)
					mat.SetColor(TINT, color);
				else
					mat.color = color;
					
				// The materials array read from the renderer is written back so the changes apply
				// to the renderer.
				r.materials = mats;
			}

			if(shadow != null)
			{
				if(shadowNeedsColor)
					shadow.material.SetColor(TINT, shadowColor);
				else
					shadow.material.color = shadowColor;

				if(shadowNeedsTime)
					shadow.material.SetFloat(TIME, time);
            }
		}

		/// <summary>
		/// Puts each renderer's captured original back into slot matIndex, growing short arrays the
		/// same way SetMaterial does. With matIndex 1 the slot-0 original is duplicated into slot
		/// 1.
		/// </summary>
		internal void SetOriginalMaterials()
		{
			for(int i = 0; i < renderers.Length; i++)
			{
				var r = renderers[i];
				var mats = r.materials;
				if(r.materials.Length < matIndex + 1)
				{
					var newMats = new Material[matIndex+1];
					for(int mi = 0; mi < r.materials.Length; mi++)
					{
						newMats[mi] = r.materials[mi];
					}
					mats = newMats;
				}
				mats[matIndex] = materials[i];
				r.materials = mats;
			}

			if(materials.Length > 0)
				GetMaterialProps(materials[0]);
        }

		/// <summary>
		/// Resets timers and sets active before touching materials, so overlay clones are visible
		/// when the effect starts. Exactly one material mode runs: originals, a copy of the current
		/// material with chosen properties overridden, or the effect material itself.
		/// </summary>
		internal void Setup(GameObject obj, EffectMaterial fx, int matIndex)
		{
			this.fx = fx;
			timeLeft = fx.duration;
			active = true;
			elapsed = 0f;
			this.matIndex = matIndex;
			// if the fx uses the materials on the mesh...
			if(fx.useOriginalMaterial)
			{
				/// use the original material
				SetOriginalMaterials();
			}
			else if(fx.copyOriginalMaterial)
			{
				SetCopyMaterial(fx.material, fx.shaderProperties.floats, fx.shaderProperties.textures, fx.shaderProperties.colors);
			}
			else
			{
				SetMaterial(fx.material);
			}

			// modify the shadow any way
			if(fx.shadowFX.active)
			{
				// Restores any previously borrowed shadow material first; otherwise
				// originalShadowMat would be overwritten below and the real original lost.
				ResetShadow();
				var anim = obj.GetComponent<AnimBridge>();
				var shadowObj = anim == null ? null : anim.Shadow;
				// The projector is found through AnimBridge.Shadow. With either one absent, shadow
				// stays null and Update skips the shadow.
				shadow = (anim != null && shadowObj != null) ? shadowObj.GetComponent<Projector>() : null;
				if(shadow != null)
				{
					// cache the original material
					originalShadowMat = shadow.material;
					// if using the original clone it
					if(fx.shadowFX.useOriginalMaterial)
					{
						shadow.material = (Material)Material.Instantiate(shadow.material);
					}
					// if not create a new copy
					else
					{
						shadow.material = (Material)Material.Instantiate(fx.shadowFX.material);
						shadowNeedsTime = fx.shadowFX.material != null && fx.shadowFX.material.HasProperty(TIME);
						shadowNeedsColor = fx.shadowFX.material != null && fx.shadowFX.material.HasProperty(TINT);
						if(fx.shadowFX.copyOriginalMaterial)
						{
							shadow.material.CopyPropertiesFromMaterial(originalShadowMat);
							foreach(var src in fx.shadowFX.shaderProperties.floats)
							{
								shadow.material.SetFloat(src, fx.shadowFX.material.GetFloat(src));
							}
							foreach(var src in fx.shadowFX.shaderProperties.textures)
							{
								shadow.material.SetTexture(src, fx.shadowFX.material.GetTexture(src));
							}
							foreach(var src in fx.shadowFX.shaderProperties.colors)
							{
								shadow.material.SetColor(src, fx.shadowFX.material.GetColor(src));
							}
						}
					}
					// Recomputed from the material actually assigned, overriding the flags set
					// above. Time starts at 0 and the tint starts clear.
					shadowNeedsTime = shadow.material != null && shadow.material.HasProperty(TIME);
					shadowNeedsColor = shadow.material != null && shadow.material.HasProperty(TINT);
					if(shadowNeedsTime)
						shadow.material.SetFloat(TIME, 0);
					if(shadowNeedsColor)
						shadow.material.SetColor(TINT, Color.clear);
				}
			}
		}

		/// <summary>
		/// Makes one instance of the effect material per renderer and copies every property from
		/// the renderer's current material at matIndex into it. It then writes back the listed
		/// float, texture and color properties from the effect material, so only those differ from
		/// the mesh's own look.
		/// </summary>
		void SetCopyMaterial(Material material, string[] floatProperties, string[] textureProperties, string[] colorProperties)
		{
			GetMaterialProps(material);
			for(int i = 0; i < renderers.Length; i++)
			{
				var r = renderers[i];
				var mats = r.materials;
				if(r.materials.Length < matIndex + 1)
				{
					var newMats = new Material[matIndex+1];
					for(int mi = 0; mi < r.materials.Length; mi++)
						newMats[mi] = r.materials[mi];
					mats = newMats;
                }
				var mat = (Material)Material.Instantiate(material);
				mat.CopyPropertiesFromMaterial(mats[matIndex]);

				foreach(var prop in floatProperties)
				{
					mat.SetFloat(prop, material.GetFloat(prop));
				}

				foreach (var prop in textureProperties)
				{
					mat.SetTexture(prop, material.GetTexture(prop));
				}

				foreach (var prop in colorProperties)
				{
					mat.SetColor(prop, material.GetColor(prop));
				}
				if(needsTime)
					mat.SetFloat(TIME, 0);
				if(needsColor)
					mat.SetColor(TINT, Color.clear);
				mats[matIndex] = mat;
				r.materials = mats;
			}
		}

		/// <summary>
		/// An overlay destroys its clone Renderer components. renderers is cleared before active is
		/// set, so the setter does not touch them, and the shadow material is restored last.
		/// </summary>
		internal void Dispose()
		{
			if(isOverlay && renderers != null)
			{
				foreach(var r in renderers)
				{
					if(r != null)
						UnityEngine.Object.Destroy(r);
				}
			}
			renderers = null;
			materials = null;
			active = false;
			ResetShadow();
		}

		/// <summary>
		/// The Unity bool conversion also treats a destroyed projector as absent.
		/// </summary>
		public void ResetShadow()
		{
			if(shadow)
			{
				shadow.material = originalShadowMat;
				shadow = null;
				originalShadowMat = null;
			}
		}

		/// <summary>
		/// Takes each renderer's current slot-0 material as its new original.
		/// </summary>
		internal void ResetOriginalMaterials()
		{
			for(int i = 0; i < this.renderers.Length; i++)
			{
				this.materials[i] = this.renderers[i].materials[0];
			}
		}

		/// <summary>
		/// Shares the base mesh's list of originals; renderers must line up with the base mesh,
		/// which holds for slots built by SetupMeshes.
		/// </summary>
		internal void SetOriginalMaterials(MeshEffect copy)
		{
			this.materials = (Material[])copy.materials.Clone();
		}
	}

    /// <summary>
    /// The unit whose GameObject, anchors, components and maxOverlays this instance uses.
    /// </summary>
    UseViewEffectsData user;
    MeshEffect[] overlays;
    MeshEffect mesh;
    MeshEffect permanent;
    /// <summary>
    /// Hit spawns still waiting out their delay.
    /// </summary>
    List<HitFxPending> hitQueue = new List<HitFxPending>();
    internal List<string> finishedFx = new List<string>();

    /// <summary>
    /// The base mesh scans the GameObject first because every overlay clones its renderers from it;
    /// overlay clones therefore exist from construction on, hidden.
    /// </summary>
    public ViewEffect(UseViewEffectsData user)
    {
        this.user = user;
        mesh = new MeshEffect();
        mesh.SetMeshes(user.gameObject);

		overlays = new MeshEffect[user.maxOverlays];
		for(int i = 0; i < overlays.Length; i++)
		{
			overlays[i] = new MeshEffect(true);
            overlays[i].SetupMeshes(mesh);
			overlays[i].active = false;
		}
    }

	internal void ResetOriginalMaterials()
	{
		mesh.ResetOriginalMaterials();
		if(permanent != null) permanent.SetOriginalMaterials(mesh);
		foreach(var overlay in overlays)
		{
			if(overlay != null) overlay.SetOriginalMaterials(mesh);
		}
    }

	/// <summary>
	/// The base mesh is restored and shadows are released immediately; the slots marked terminated
	/// by KillFx are deactivated on the next Update.
	/// </summary>
	public void Reset()
	{
		KillFx(0f);
		if(mesh != null)
        {
			mesh.SetOriginalMaterials();
			mesh.ResetShadow();
		}
		foreach(var o in overlays.Where(fx => fx != null))
		{
			o.ResetShadow();
		}
	}

    public void Update(float deltaTime)
    {
        finishedFx.Clear();

		// Walks backwards so RemoveAt does not skip the following entry.
		for(int i = hitQueue.Count - 1; i >= 0; i--)
		{
			hitQueue[i].timeLeft -= deltaTime;
			if(hitQueue[i].timeLeft <= 0f)
			{
				var fx = hitQueue[i].fx;
				SpawnHitEffect(fx);
				hitQueue.RemoveAt(i);
			}
		}

        // Update the mesh fx
        if(mesh != null && mesh.active && !UpdateMeshEffect(mesh, deltaTime))
        {
            // Finished slots are handled by kind: the base mesh gets its materials back, overlays
            // only go inactive (hiding their clones), and the permanent slot is disposed and
            // dropped.
            finishedFx.Add(mesh.fx.name);
            // Reset material
            mesh.SetOriginalMaterials();
            mesh.ResetShadow();
        }
        // Update all the overlay fx
		foreach(var overlay in overlays)
		{
			if(overlay.active && !UpdateMeshEffect(overlay, deltaTime))
            {
                overlay.ResetShadow();
                finishedFx.Add(overlay.fx.name);
            }
		}

        if(permanent != null && permanent.active && !UpdateMeshEffect(permanent, deltaTime))
        {
            finishedFx.Add(permanent.fx.name);
			permanent.Dispose();
			permanent = null;
		}
    }

    /// <summary>
    /// Marks every slot whose effect has this name. With now set, an Update with zero time runs
    /// after each match, so a marked slot is finished and restored at once.
    /// </summary>
    internal void Remove(string name, bool now = true)
    {
        foreach(var fx in overlays.Union(new[]{mesh, permanent}).Where(fx => fx != null && fx.fx != null && fx.fx.name == name))
        {
            fx.terminated = true;
            if(now)
                Update(0);
        }
    }

    /// <summary>
    /// Returns true while the effect should keep running. Example: fadeTime 0.5 and elapsed 1.2
    /// give 2.4, which Loop wraps to 0.4 and the other modes clamp to 1. Any loop mode other than
    /// Not runs until terminated.
    /// </summary>
    static bool UpdateMeshEffect(MeshEffect meshFx, float time)
    {
        if(!meshFx.terminated && (meshFx.elapsed < meshFx.fx.duration || meshFx.fx.loop != EffectMaterial.Loop.Not))
        {
            meshFx.elapsed += time;
            // get the normalized adjusted time based on the loop
            var tTime = meshFx.elapsed / meshFx.fx.fadeTime;
            switch(meshFx.fx.loop)
            {
                case EffectMaterial.Loop.Loop:
                    tTime = tTime % 1f;
                    break;
                default:
                    tTime = Mathf.Clamp01(tTime);
                    break;
            }

            // update color interpolation
            var tColor = meshFx.fx.fadeGradient.Evaluate(tTime);

			// protect from devz who don't have a duration
			if(meshFx.fx.duration == 0f)
				meshFx.fx.duration = 1f;

			// update target shader uv property
			var tOffset = meshFx.fx.shaderParameterCurve.Evaluate(meshFx.elapsed / meshFx.fx.duration);

			// the shadow will adjust its alpha slightly
			var tShadow = meshFx.fx.shadowFX.active ? meshFx.fx.shadowFX.fadeGradient.Evaluate(tTime) : Color.black;

			meshFx.Update(tColor, tOffset, tShadow);

            // Example: duration 2, Loop.Not, elapsed 1.9 plus 0.2 is 2.1, so the curve is read at
            // 1.05, the slot goes inactive and the caller restores it.
            var rtn = meshFx.elapsed < meshFx.fx.duration || meshFx.fx.loop != EffectMaterial.Loop.Not;
			if(!rtn)
				meshFx.active = false;
            return rtn;
        }
		else
		{
			meshFx.active = false;
			return false;
		}
	}

    /// <summary>
    /// "a, b" becomes "a,b" and then the names "a" and "b"; ApplyEffect ignores a null result.
    /// </summary>
    public void ApplyEffects(string name, bool isPermanent = false)
    {
		if(ViewEffectsData.Instance == null)
			return;
        if(!string.IsNullOrEmpty(name))
        {
            var names = name.Replace(" ", string.Empty);
            foreach(var termName in names.Split(',')) // there could be multiple comma separated fx names
            {
                var fx = ViewEffectsData.Instance.Find(termName); // returns null if not found
                ApplyEffect(fx, isPermanent);
            }
        }
    }

    /// <summary>
    /// The team comes from ModelConnection, otherwise from FakeModel. An effect with a team filter
    /// is skipped for a model on another team, and with no model the check does not run. The hit
    /// effect spawns before any slot is chosen.
    /// </summary>
    public void ApplyEffect(EffectMaterial fx, bool isPermanent = false)
    {
        Common.GameObject model = null;
        var connection = user.GetComponent<ModelConnection>();
        if(connection)
            model = connection.model;
        else
		{
			var onlyModel = user.GetComponent<FakeModel>();
			if(onlyModel)
				model = onlyModel.model;
        }
		if(fx != null)
		{
			// check team
			if(model != null && fx.filter.team != Common.PlayerTeam.None && fx.filter.team != model.team)
				return;

			// spawn the effect for this hit
			SpawnHitEffect(fx);

			// if it's permanent force a setup
			if(isPermanent)
			{
				// if it's not set or changed from overlay -> no overlay
				if(permanent == null || permanent.isOverlay != fx.isOverlay)
				{
					// The permanent slot is rebuilt only when missing or when its overlay kind
					// differs from the new effect.
					if(permanent != null)
						permanent.Dispose();
					permanent = new MeshEffect(fx.isOverlay);
					permanent.SetupMeshes(mesh);
				}
			}

            if(fx.isOverlay)
            {
                // Uses a free overlay if there is one, otherwise an active one of lower priority,
                // otherwise one of equal priority ordered by timeLeft. Example: pool of two at
                // priorities 3 and 5, incoming 4 replaces the 3; incoming 2 finds nothing and only
                // its hit effect shows.
                MeshEffect setFx;
                // if perm, use perm regardless...
                if(isPermanent)
                {
                    setFx = permanent;
                }
                else
                {
                    // first try to find an open one
				    setFx = overlays.FirstOrDefault(o => !o.active)
						    // if no open ones use the one of lower priority that has the lowest priority
						    ?? overlays.Where(o => o.fx.priority < fx.priority)
							    .FirstInOrder(o => o.fx.priority)
                            // if none are of lower priority, use the same priority one with the least time left
						    ?? overlays.Where(o => o.fx.priority == fx.priority)
							    .FirstInOrder(o => o.timeLeft);
			    }
                // if one of these was found fx it
			    if(setFx != null)
			    {
                    // Cleared so an earlier Remove or KillFx does not end the new effect on the
                    // next Update.
                    setFx.terminated = false;
			        setFx.Setup(user.gameObject, fx, 0);
			    }
            }
            else
            {
                // Equal priority is enough to replace an active effect; a non-overlay permanent
                // effect writes slot 1, the base mesh slot 0.
                var target = isPermanent ? permanent : mesh;
                // The mesh effect can only be overridden by a higher mesh effect.
                if(!target.active || target.fx.priority <= fx.priority)
                {
                    target.terminated = false;
                    target.Setup(user.gameObject, fx, isPermanent ? 1 : 0);
                }
            }
        }
    }

	/// <summary>
	/// Effects without a hitEffect spawn nothing; a positive hitDelay queues the spawn for Update.
	/// </summary>
	void SpawnHitEffect(EffectMaterial fx)
    {
		if(fx.hitEffect != null)
		{
			if(fx.hitDelay <= 0f)
			{
				SpawnHitEffectImpl(fx);
			}
			else
			{
				hitQueue.Add(new HitFxPending(fx));
			}
		}
	}

	void SpawnHitEffectImpl(EffectMaterial fx)
	{
		if(fx.hitEffect != null && user != null)
		{
			var xform = user.GetAnchor(fx.hitAnchor);
			// With no anchor, the spawn goes at the unit's x and z at height 4.
			Vector3 objPos = xform != null ? xform.position : new Vector3(user.transform.position.x, 4, user.transform.position.z);
			var obj = GameObject.Instantiate(fx.hitEffect, objPos, Quaternion.identity) as GameObject;
			obj.transform.SetParent(xform);
			obj.name = obj.name.Replace("(Clone)", "-FX-" + fx.name);
			// The anchor's local scale is copied only when hitUseScale is set and an anchor
			// exists.
			obj.transform.localScale = fx.hitUseScale && xform != null ? xform.transform.localScale : Vector3.one;
			if(fx.rotationIndependent)
			{
				// Unparented so the anchor's rotation no longer applies; the Follow component
				// keeps the spawn tracking the anchor.
				obj.transform.SetParent(null);
				obj.AddMissingComponent<Follow>().follow = xform;
			}
		}
	}

	/// <summary>
	/// Only marks slots; the next Update finishes them and records their names.
	/// </summary>
	internal void KillFx(float time)
	{
		foreach(var o in overlays)
		{
			if(o != null) o.terminated = true;
		}
		if(permanent != null) permanent.terminated = true;
		if(mesh != null) mesh.terminated = true;
	}

	/// <summary>
	/// Releases every slot: overlay clones are destroyed and borrowed shadow materials restored.
	/// </summary>
	internal void Dispose()
	{
		if(permanent != null)
			permanent.Dispose();
		if(mesh != null)
			mesh.Dispose();
		foreach(var overlay in overlays)
		{
			if(overlay != null)
				overlay.Dispose();
		}
	}
}
