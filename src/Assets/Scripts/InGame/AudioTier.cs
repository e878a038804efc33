/*
 * Every frame while music is on and the simulation is running, sets the AudioSource found on this
 * object or a parent to the clip indexed by the player's tier, restarting playback only when the
 * clip changes.
 */
using UnityEngine;

public class AudioTier : MonoBehaviour {

	private AudioSource audioSource;
	
	public AudioClip[] audioTiers;

	public void Start()
	{
		audioSource = GetComponentInParent<AudioSource>();
	}

	public void Update() {
		if (SoundSettings.GetMusicLevel() > 0.0f)
		{
			Common.Simulation simulation = GameManager.Instance.GetSimulation();
			if (simulation != null && !simulation.Finished())
			{
				AudioClip prevClip = audioSource.clip;
				audioSource.clip = audioTiers[GameManager.Instance.GetPlayerTier()];
				if(prevClip != audioSource.clip)
				{
					audioSource.Play();
				}
			}
		}
	}
}
