/*
 * Flies from its position when enabled toward the target over flightTime seconds, then destroys
 * itself; with no target it holds still.
 */
using UnityEngine;

public class ParticleBurst : MonoBehaviour {

	public GameObject target;
	public float flightTime = 1f;

	Vector3 start;
	float elapsed;

	void OnEnable() {
		start = transform.position;
		elapsed = 0f;
	}

	void Update() {
		if (target == null) {
			return;
		}
		elapsed += Time.deltaTime;
		transform.position = Vector3.Lerp(start, target.transform.position, elapsed / flightTime);
		if (elapsed >= flightTime) {
			Destroy(gameObject);
		}
	}
}
