/*
 * Plays the attached AudioSource after an optional delay whenever the object is enabled, and stops
 * it on disable. Play checks the music or sound level in SoundSettings first. PlayImpl waits delay
 * seconds, then enables and starts the source.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(AudioSource))]
public class PlayAudioSource : MonoBehaviour
{
	public AudioSource audioSource;
	public float delay;
	public bool isMusic = true;
	public bool playOnEnable = true;

	
	void Awake()
	{
		// Falls back to the component on this object, and adds one with an error log if none
		// exists.
		if (audioSource == null)
		{
			audioSource = GetComponent<AudioSource>();
		}

		if (audioSource == null)
		{
			Debug.LogError(string.Format("PlayAudioSource: It was suposed to have an AudioSource in gameObject {0}.", gameObject.name));
			audioSource = gameObject.AddComponent<AudioSource>();
		}
	}

	void OnEnable()
	{
		if(playOnEnable)	
			Play();
	}

	public void Play()
	{
		if ((audioSource != null) && isMusic ? SoundSettings.GetMusicLevel() > 0 : SoundSettings.GetSoundLevel() > 0)
		{
			StartCoroutine(PlayImpl());
		}
	}

	IEnumerator PlayImpl()
	{
		// Unity stops this coroutine if the object is deactivated during the wait, so deactivation
		// before the delay ends cancels the pending play.
		yield return new WaitForSeconds(delay);
		
		if (audioSource != null)
		{
			audioSource.enabled = true;
			audioSource.Play();
		}
		else
		{
			Debug.LogError("PlayerAudioSource : no audio source found in object : " + gameObject.name);
		}
	}
	
	void OnDisable()
	{
		if (audioSource != null)
		{
			audioSource.enabled = false;
			audioSource.Stop();
		}
	}
}
