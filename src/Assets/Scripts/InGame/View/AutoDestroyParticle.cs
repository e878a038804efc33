/*
 * Waits until every particle system on the object (and on its children when destroyAlsoInChilds is
 * set) has stopped, then destroys the object after timeToDestroy seconds; with no systems found it
 * deactivates the object instead.
 */
using UnityEngine;

namespace InGame.View {
internal class AutoDestroyParticle : MonoBehaviour {

	// Time in seconds til desotry
	public float timeToDestroy;
	public bool destroyAlsoInChilds = true;

	private ParticleSystem[] ps;

	void Start() {
		ps = destroyAlsoInChilds ? GetComponentsInChildren<ParticleSystem>() : GetComponents<ParticleSystem>();
		if (ps.Length == 0)
			gameObject.SetActive(false);
	}

	void Update() {
	    bool alive = true;
		foreach (var p in ps) {
			if (p != null)
				alive &= ! p.IsAlive();
		}
		if (alive)
			Destroy(gameObject, timeToDestroy);

  }
}
}
