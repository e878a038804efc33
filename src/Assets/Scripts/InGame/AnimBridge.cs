/*
 * Links Animator events to sound, particle, trail and object effects in this object's hierarchy.
 * Awake collects every child ParticleSystem and TrailRenderer, including inactive ones, hides the
 * descendants listed in disableOnStart and hashes the time-trigger names. Start caches the
 * Animator and resolves the trigger layers. Event methods take effect names, mostly as
 * ';'-separated lists, and play or stop the matching items. Effects started while Attacking is
 * true are recorded in attackFX with the current layer-0 state hash, so StopAttackFX can shut them
 * down later, and StopParticle and DisableGameObject drop the records they have already handled.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimBridge : MonoBehaviour
{
	/// <summary>
	/// Sound clip to be played in this animation
	/// </summary>
	public AudioClipEntry[] audioClipsEntries;

	/// <summary>
	/// Particle systems used in the animations (collected on awake, the bridge then plays/stops them on demand)
	/// </summary>
	[HideInInspector]
	public ParticleSystem[] particleSystems;

	/// <summary>
	/// Trail renderer used in the animations (collected on awake, the bridge then enables/disables them on demand)
	/// </summary>
	[HideInInspector]
	public TrailRenderer[] trailRenderer;

	/// <summary>
	/// The shadow projector
	/// </summary>
	public GameObject shadow;


	/// <summary>
	/// Sound methods match entries by clip name. audioSource may be null: PlayAnimSound then falls
	/// back to NGUITools, while the dedicated-sound methods only log a warning.
	/// </summary>
	[Serializable]
	public struct AudioClipEntry
	{
		public AudioClip clip;
		public AudioSource audioSource;
	}
	
	/// <summary>
	/// Assigned in Start. PlayParticleImpl checks it for null, so particles played before Start are
	/// not recorded in any list.
	/// </summary>
	private Animator animator;

	/// <summary>
	/// Each instance holds one of particle, trail or transform, with the other two null. Stop acts
	/// on the first non-null field in that order.
	/// </summary>
	struct EffectToStop
	{
		/// <summary>
		/// Short name hash of the layer-0 state that was playing when the effect started.
		/// </summary>
		public int animHash;
		public ParticleSystem particle;
		public TrailRenderer trail;
		public Transform transform;

		public EffectToStop(int _animHash, ParticleSystem _particle, TrailRenderer _trail, Transform _transform)
		{
			animHash = _animHash;
			particle = _particle;
			trail = _trail;
			transform = _transform;
		}

		internal bool Stop()
		{
			// Returns whether the effect was still active before this call. For example, a
			// particle that had already finished returns false even though Stop is still called on
			// it.
			bool playing = false;
			if (particle != null)
			{
				playing |= particle.isPlaying;
				particle.Stop();
			}
			else if (trail != null)
			{
				playing |= trail.enabled;
				trail.enabled = false;
			}
			else if (transform != null)
			{
				playing |= transform.gameObject.activeSelf;
				transform.gameObject.SetActive(false);
			}
			return playing;
		}
	}

	/// <summary>
	/// Filled only by the end-with-animation variants, PlayAnimParticle and EnableGameObject.
	/// </summary>
	private List<EffectToStop> effectsToStop = new List<EffectToStop>();
	/// <summary>
	/// Holds effects started while Attacking was true. An entry leaves the list when StopAttackFX
	/// finds it active, when ClearAttackFX runs, or when StopParticle or DisableGameObject removes
	/// it.
	/// </summary>
	private List<EffectToStop> attackFX = new List<EffectToStop>();

	[Serializable]
	public class TimeTrigger
	{
		/// <summary>
		/// Name of the animation
		/// </summary>
		public string name;
		/// <summary>
		/// Leave as -1 to search for the animation name in all layers
		/// </summary>
		[Lanes.Comment("Leave as -1 to search for the animation name in all layers")]
		public int layer = -1;
		/// <summary>
		/// Name of the animation trigger
		/// </summary>
		public string trigger;
		/// <summary>
		/// Time at which to trigger the animation trigger
		/// </summary>
		public float time;
		public bool requireStay = true;
		/// <summary>
		/// Only for bool
		/// </summary>
		[Lanes.Comment("Only for bool")]
		public float waitForReset;

		/// <summary>
		/// Animator.StringToHash values of name and trigger, computed in Awake so runtime lookups
		/// compare ints.
		/// </summary>
		internal int nameHash;
		internal int triggerHash;
		/// <summary>
		/// Handle of the running RunTimeTrigger. It is set back to null when the coroutine finishes
		/// or is stopped.
		/// </summary>
		internal Coroutine coroutine;
	}

	public List<TimeTrigger> timeTriggers = new List<TimeTrigger>();
	/// <summary>
	/// Objects hidden in Awake, keyed by name, so FindGameObject can still reach them while they
	/// are inactive.
	/// </summary>
	private Dictionary<string, GameObject> disabledObjects = new Dictionary<string, GameObject>();
	/// <summary>
	/// Names of objects to disable on start (the bridge will then take care of enabling/disabling objects)
	/// </summary>
	public string[] disableOnStart;

	internal int AttackFXCount
	{
		get
		{
			return attackFX.Count;
		}
	}
	/// <summary>
	/// While true, every effect started by PlayParticleImpl (with an animator present) or by
	/// EnableGameObjectImpl is also added to attackFX.
	/// </summary>
	internal bool Attacking { get; set; }

	internal void ClearAttackFX()
	{
		// Forgets the records without stopping the effects they point to.
		attackFX.Clear();
	}

	internal void StopAttackFX()
	{
		// Walks backwards so RemoveAt does not shift entries that are still to be visited. Only
		// effects that were still active are removed; a record whose effect had already ended
		// stays and is stopped again on the next call.
		for (int i = attackFX.Count - 1 ; i >= 0 ; i--)
		{
			if (attackFX[i].Stop())
			{
				attackFX.RemoveAt(i);
			}
		}
	}

	void Awake()
	{
		// Passing true includes inactive children, so effects under the objects that
		// DisableChildrenByName hides are still collected.
		particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>(true);
		trailRenderer = gameObject.GetComponentsInChildren<TrailRenderer>(true);
		DisableChildrenByName(transform);
		for (int i = 0; i < timeTriggers.Count; i++)
		{
			TimeTrigger tt = timeTriggers[i];
			tt.nameHash = Animator.StringToHash(tt.name);
			tt.triggerHash = Animator.StringToHash(tt.trigger);
		}
	}

	void Start()
	{
		animator = GetComponent<Animator>();
		if (timeTriggers.Count > 0)
		{
			foreach (TimeTrigger timeTrigger in timeTriggers)
			{
				if (timeTrigger.layer < 0)
				{
					// If the state exists in several layers, the last matching index wins: a state
					// found in layers 0 and 2 gives layer 2. If no layer has it, layer stays -1.
					for (int i = 0; i < animator.layerCount; i++)
					{
						if (animator.HasState(i, timeTrigger.nameHash))
						{
							timeTrigger.layer = i;
						}
					}
				}
			}
		}
	}

	private IEnumerator RunTimeTrigger(TimeTrigger timeTrigger, AnimatorControllerParameterType type, AnimatorStateInfo info)
	{
		// Seconds left until the trigger time, measured from the state's current progress. For
		// example, time 1.2 on a 2 s state at normalizedTime 0.25 waits 1.2 - 0.5 = 0.7 s.
		float waitTime = timeTrigger.time - info.length * info.normalizedTime;
		yield return new WaitForSeconds(waitTime);

		switch (type)
		{
			case AnimatorControllerParameterType.Trigger:
				animator.SetTrigger(timeTrigger.triggerHash);
				break;

			case AnimatorControllerParameterType.Bool:
				animator.SetBool(timeTrigger.triggerHash, true);
				// Keeps the bool true until the layer leaves the named state, then optionally
				// holds it for waitForReset seconds before clearing it.
				while (animator.GetCurrentAnimatorStateInfo(timeTrigger.layer).shortNameHash == timeTrigger.nameHash)
				{
					yield return null;
				}

				if (timeTrigger.waitForReset > 0.0f)
				{
					yield return new WaitForSeconds(timeTrigger.waitForReset);
				}
				animator.SetBool(timeTrigger.triggerHash, false);
				break;

			default:
				UnityEngine.Debug.LogError(type.ToString() + "unsupported");
				break;
		}
		timeTrigger.coroutine = null;
	}

	private void StopTimeTrigger(TimeTrigger timeTrigger)
	{
		// The parameter's type decides the cleanup: a bool is forced back to false, and a trigger
		// is left as it is.
		AnimatorControllerParameter p = animator.parameters.FirstOrDefault(p1 => p1.nameHash == timeTrigger.triggerHash);
		switch (p.type)
		{
			case AnimatorControllerParameterType.Trigger: break;

			case AnimatorControllerParameterType.Bool:
				animator.SetBool(timeTrigger.triggerHash, false);
				break;
		}

		StopCoroutine(timeTrigger.coroutine);
		timeTrigger.coroutine = null;
	}

	private AnimatorStateInfo GetCurrentStateInfo(int layer)
	{
		return animator.GetCurrentAnimatorStateInfo(layer);
	}
	
	/// <summary>
	/// Turn off the shadow of the representation.
	/// </summary>
	public void DeactivateShadow()
	{
		// Goes through the Shadow property, so a Projector child is looked up lazily when the
		// field is unset.
		if (Shadow != null)
		{
			Shadow.SetActive(false);
		}
	}

	/// <summary>
	/// Plays the sounds named in soundName (separated by ';') on the entry's AudioSource,
	/// or through NGUITools.PlaySound when the entry has none.
	/// </summary>
	/// <param name="soundName">Sound name.</param>
	public void PlayAnimSound(string soundName)
	{
		// Nothing plays while the sound level is zero.
		if (SoundSettings.Instance.SoundLevel > 0.0f)
		{
			string[] words = soundName.Split(';');
			// Every entry whose clip name equals one of the words plays. For example, "hit;swing"
			// plays both clips, and several entries sharing one clip name all play.
			foreach (var o in audioClipsEntries.Where(o => words.Contains(o.clip.name)))
			{
				if (o.audioSource != null)
				{
					o.audioSource.PlayOneShot(o.clip);
				}
				else
				{
					NGUITools.PlaySound(o.clip);
				}
			}
		}
	}

	/// <summary>
	/// Plays the sound on the entry's own AudioSource without going through NGUITools.PlaySound
	/// </summary>
	/// <param name="soundName">Sound name.</param>
	public void PlayDedicatedSound(string soundName)
	{
		if (SoundSettings.Instance.SoundLevel > 0.0f)
		{
			string[] words = soundName.Split(';');
			foreach (var o in audioClipsEntries.Where(o => words.Contains(o.clip.name)))
			{
				if (o.audioSource != null)
				{
					// Assigning the clip before Play replaces whatever the source was playing.
					// StopDedicatedSound relies on this assignment to tell which clip is current.
					o.audioSource.clip = o.clip;
					o.audioSource.Play();
				}
				else
				{
					UnityEngine.Debug.LogWarning("PlayDedicatedSound: no Audiosource selected for " + soundName + "!");
				}
			}
		}
	}

	/// <summary>
	/// Stops any dedicated sound.
	/// </summary>
	/// <param name="soundName">Sound name.</param>
	public void StopDedicatedSound(string soundName)
	{
		if (SoundSettings.Instance.SoundLevel > 0.0f)
		{
			string[] words = soundName.Split(';');
			foreach (var o in audioClipsEntries.Where(o => words.Contains(o.clip.name)))
			{
				// Stops the source only if it still holds this clip, so a source reused by a later
				// dedicated sound is not cut off; otherwise a warning is logged. While the sound
				// level is zero, nothing is stopped.
				if (o.audioSource != null && o.audioSource.clip == o.clip)
				{
					o.audioSource.Stop();
				}
				else
				{
					UnityEngine.Debug.LogWarning("PlayDedicatedSound: no Audiosource selected for " + soundName + "!");
				}
			}
		}
	}

	/// <summary>
	/// Plays the particle
	/// </summary>
	/// <param name="particleName">Particle name.</param>
	public void PlayParticle(string particleName)
	{
		PlayParticleImpl(particleName, false);
	}

	/// <summary>
	/// Plays the particle and registers it to be stopped at animation end
	/// </summary>
	/// <param name="particleName">Particle name.</param>
	public void PlayAnimParticle(string particleName)
	{
		try
		{
			// Exceptions are logged together with the object name instead of propagating to the
			// animation event.
			PlayParticleImpl(particleName, true);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError(String.Format("Error PlayParticle('{0}') in object {1}: {2}", particleName, gameObject.name, ex));
		}
	}

	private void PlayParticleImpl(string particleName, bool endWithAnim)
	{
		// Reads layer 0 only. Without an animator, info stays null and nothing is recorded for
		// later stopping.
		AnimatorStateInfo? info = animator != null ? animator.GetCurrentAnimatorStateInfo(0) : (AnimatorStateInfo?)null;
		string[] words = particleName.Split(';');
		foreach (var o in particleSystems.Where(o => o != null))
		{
			if (words.Contains(o.name))
			{
				// The GameObject is activated first, since a particle system on an inactive object
				// does not play.
				if (!o.gameObject.activeSelf)
				{
					o.gameObject.SetActive(true);
				}
				o.Play();
				if (info != null)
				{
					// The same effect can enter both lists when endWithAnim and Attacking are both
					// true.
					if (endWithAnim && effectsToStop != null)
					{
						effectsToStop.Add(new EffectToStop(info.Value.shortNameHash, o, null, null));
					}

					if (Attacking)
					{
						attackFX.Add(new EffectToStop(info.Value.shortNameHash, o, null, null));
					}
				}
			}
		}

		// Trails whose names match the same words are switched on and recorded in the same way.
		foreach (var o in trailRenderer.Where(o => o != null))
		{
			if (words.Contains(o.name))
			{
				if (!o.gameObject.activeSelf)
				{
					o.gameObject.SetActive(true);
				}
				o.enabled = true;
				if (info != null)
				{
					if (endWithAnim && effectsToStop != null)
					{
						effectsToStop.Add(new EffectToStop(info.Value.shortNameHash, null, o, null));
					}

					if (Attacking)
					{
						attackFX.Add(new EffectToStop(info.Value.shortNameHash, null, o, null));
					}
				}
			}
		}
	}

	/// <summary>
	/// Stops the particle.
	/// </summary>
	/// <param name="particleName">Particle name.</param>
	public void StopParticle(string particleName)
	{
		try
		{
			string[] words = particleName.Split(';');
			foreach (var particle in particleSystems)
			{
				// A destroyed component compares equal to null here. Its attackFX records are
				// removed so StopAttackFX no longer reaches it.
				if (particle == null)
				{
					attackFX.RemoveAll(fx => fx.particle == particle);
				}
				else if (words.Contains(particle.name))
				{
					particle.Stop();
					// Dropping the record keeps StopAttackFX from stopping this effect again.
					attackFX.RemoveAll(fx => fx.particle == particle);
				}
			}

			foreach (var trail in trailRenderer)
			{
				if (trail == null)
				{
					attackFX.RemoveAll(fx => fx.trail == trail);
				}
				else if (words.Contains(trail.name))
				{
					trail.enabled = false;
					attackFX.RemoveAll(fx => fx.trail == trail);
				}
			}
		}
		catch (Exception ex)
		{
            UnityEngine.Debug.LogError(String.Format("Error StopParticle('{0}') in object {1}: {2}", particleName, gameObject.name, ex));
		}
	}

	public void OnAttack(string particleName) {}

	private void DisableChildrenByName(Transform transform)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			// Recurses through all descendants, but not the root itself, and also descends into
			// children it has just disabled. A listed name that occurs twice in the hierarchy
			// makes Dictionary.Add throw, which ends Awake before the trigger hashes are computed.
			if (disableOnStart.Contains(child.name))
			{
				disabledObjects.Add(child.name, child.gameObject);
				child.gameObject.SetActive(false);
			}
			DisableChildrenByName(child);
		}
	}

	private Transform FindGameObject(string objectName)
	{
		Transform obj = transform.FindDeepChild(objectName);
		// Falls back to the objects hidden in Awake when the search by name returns null.
		if (obj == null && disabledObjects.ContainsKey(objectName))
		{
			obj = disabledObjects[objectName].transform;
		}
		if (obj == null)
		{
			UnityEngine.Debug.LogWarning("AnimBridge.FindGameObject : object not found: " + objectName);
		}
		return obj;
	}

	public void EnableGameObjectImpl(string objectName, bool endWithAnim)
	{
		Transform obj = FindGameObject(objectName);
		if (obj != null)
		{
			obj.gameObject.SetActive(true);
			// Takes the state hash from layer 0 and stores it with the record. Unlike
			// PlayParticleImpl, this reads animator without a null check.
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			if (endWithAnim)
			{
				effectsToStop.Add(new EffectToStop(info.shortNameHash, null, null, obj));
			}

			if (Attacking)
			{
				attackFX.Add(new EffectToStop(info.shortNameHash, null, null, obj));
			}
		}
	}

	/// <summary>
	/// This variant skips effectsToStop. Both variants still register with attackFX while Attacking
	/// is true.
	/// </summary>
	public void EnableGameObjectKeep(string objectName)
	{
		EnableGameObjectImpl(objectName, false);
	}

	public void EnableGameObject(string objectName)
	{
		EnableGameObjectImpl(objectName, true);
	}

	public void DisableGameObject(string objectName)
	{
		Transform target = FindGameObject(objectName);
		if (target != null && target.gameObject != null)
		{
			target.gameObject.SetActive(false);
			// Drops the object's attack records so StopAttackFX does not count it as still active.
			attackFX.RemoveAll(fx => fx.transform == target);
		}
	}

	public IEnumerator DisableGameObjectTempImpl(string objectName, float time)
	{
		Transform target = FindGameObject(objectName);
		if (target != null && target.gameObject != null)
		{
			target.gameObject.SetActive(false);
			// The object is re-enabled after time seconds only if this coroutine is still running
			// at that point.
			yield return new WaitForSeconds(time);
			target.gameObject.SetActive(true);
		}
	}

	public void DisableGameObjectTemp(string args)
	{
		// Expects "name,seconds". For example, "Door, 1.5" becomes ["Door","1.5"] and hides Door
		// for 1.5 s. Spaces are stripped from the name as well, fields past the second are
		// ignored, and input without a parsable second field does nothing.
		string[] words = args.Replace(" ", String.Empty).Split(',');
		float time;
		if ((words.Length >= 2) &&
			Single.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time))
		{
			StartCoroutine(DisableGameObjectTempImpl(words[0], time));
		}
	}

	public void SetMaterialEffect(string effectName)
	{
		UseViewEffectsData useViewEffectsData = GetComponent<UseViewEffectsData>();
		// Nothing happens unless a UseViewEffectsData component sits on this same object.
		if (useViewEffectsData)
		{
			useViewEffectsData.EffectName = effectName;
		}
	}

	public GameObject Shadow
	{
		get
		{
			// The first Projector found on this object or its children is cached here. If there is
			// none, null is returned and the lookup repeats on every access.
			if (shadow == null)
			{
				Projector proj = GetComponentInChildren<Projector>();
				if (proj)
				{
					shadow = proj.gameObject;
				}
			}
			return shadow;
		}
	}
}
