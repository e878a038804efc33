using UnityEngine;

namespace InGame.View {
internal class AutoDestroyOnProjectileImpact : MonoBehaviour {

	// Time in seconds til destroy
	public float timeToDestroy;
	// Wait for the particle end the life (otherwise the particle will destroyed with this object, until the game object is active
	public bool waitForParticles = true;

  public void OnImpact()
  {
		if (waitForParticles)
		{
			// Get all the particle
			var particles = GetComponentsInChildren<ParticleSystem>();
			foreach (var particle in particles)
			{
				// Loop is cleared first so Stop() ends emission for good and the system can die
				// out.
				particle.loop = false;
				particle.Stop();
			}
			foreach (var line in GetComponentsInChildren<TrailRenderer>())
			{
				line.enabled = false; // Hide the trail.
			}
			// Trails and meshes are hidden at once so the projectile looks gone while its
			// particles fade.
			foreach (var mesh in GetComponentsInChildren<MeshRenderer>())
			{
				mesh.enabled = false;
			}
			if (particles.Length > 0)
			{
				// AddMissingComponent reuses an existing AutoDestroyParticle, so a repeated impact
				// adds no second one.
				var autoDestroy = NGUITools.AddMissingComponent<AutoDestroyParticle>(gameObject);
				autoDestroy.timeToDestroy = timeToDestroy;
				autoDestroy.destroyAlsoInChilds = true;
			}
		}
		else
		{
			// Without waiting, the object goes after timeToDestroy whatever its particles are
			// doing.
			Destroy(gameObject, timeToDestroy);
		}
  }
}
}
