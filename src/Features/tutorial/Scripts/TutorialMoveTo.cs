/*
 * Moves this object from a start point to a target, or through a list of targets in turn, over a
 * set time with delays before and after, optionally looping. Update recomputes progress every
 * frame from an accumulated timer, so it follows targets that move.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialMoveTo : MonoBehaviour {
	
	public Transform startTransform;
	public Transform targetTransform;
	public float time;
	public bool loop;
	public float startDelay;
	public float endDelay;
	
	Vector3 startPos;
	Vector3 originPos;
	Vector3 targetPos;
	float totalTime;
	
	float timer;

	// Use this for initialization
	void Start () {
		startPos = transform.position;
		originPos = startPos;
		totalTime = startDelay + time + endDelay;
	}
	
	// Update is called once per frame
	void Update () {
		totalTime = startDelay + time + endDelay;
		
		if (startTransform){
			startPos = startTransform.position;
		}
		
		if (targetTransform || targetTransforms.Count > 0){
			timer += Time.deltaTime;
			
			float t = Mathf.Clamp01((timer - startDelay) / time);
			
			if (targetTransforms != null && targetTransforms.Count > 0){
				int n = targetTransforms.Count;
				// The list splits normalized time into n equal legs. With 4 targets and t of 0.6,
				// n times t is 2.4, so idx is 2, the leg runs from target 1 to target 2, and t
				// becomes 0.4 within it.
				int idx = Mathf.Min(Mathf.FloorToInt(n * t), n - 1);
				if (idx > 0) startPos = targetTransforms[idx - 1].position;
				else if (!startTransform) startPos = originPos;
				targetTransform = targetTransforms[idx];
				t = n * t - idx;
			}
			
			targetPos = targetTransform.position;
			transform.position = Vector3.Lerp(startPos, targetPos, t);
			
			if (timer > totalTime && loop){
				timer = 0f;
			}
		} else {
			transform.position = startPos;
		}
	}
	
	public List<Transform> targetTransforms;
	public void AddTarget(Transform targetTransform){
		if (targetTransforms == null) targetTransforms = new List<Transform>();
		
		if (targetTransform == null){
			targetTransforms.Clear();
		} else {
			targetTransforms.Add (targetTransform);
		}
	}
}
