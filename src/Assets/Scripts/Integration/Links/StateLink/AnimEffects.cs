using UnityEngine;
using System;

/// <summary>
/// State event is derived from Unity 3.5 Animation Event.
/// </summary>
[Serializable]
public class StateEvent
{
	/// <summary>
	/// Like AnimationEvent.time, but as a fraction of the state length rather than seconds.
	/// </summary>
	public float normalizedTime;
	public string functionName;
	public int intParameter;
	public float floatParameter;
	public string stringParameter;
	public UnityEngine.Object objectParameter;
}

/// <summary>
/// Holds only serialized data for the animator state it is attached to; there is no logic here.
/// </summary>
public class AnimEffects : StateMachineBehaviour
{
	/// <summary>
	/// Use it for import assets from Unity3DAnimation
	/// </summary>
	public bool isImported;
	public string sourceClip;

	/// <summary>
	/// Use it for export from Unity3DAnimation
	/// </summary>
	public bool toExport;
	public AnimationClip targetClip;

	public StateEvent[] stateEvents;
}
