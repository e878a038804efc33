/*
 * Once StartAt is called, glides this object in a straight line from that point to the target's
 * current position over flightTime seconds.
 */
using UnityEngine;

public class MinionDeployParticle : MonoBehaviour {

	public Transform target;
	public float flightTime = 0.5f;

	Vector3 start;
	float elapsed;
	bool flying;

	public void StartAt(Vector3 position) {
		start = position;
		transform.position = position;
		elapsed = 0f;
		flying = true;
	}

	void Update() {
		if (!flying) {
			return;
		}
		elapsed += Time.deltaTime;
		transform.position = Vector3.Lerp(start, target.position, elapsed / flightTime);
		flying = elapsed < flightTime;
	}
}
