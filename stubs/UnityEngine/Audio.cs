// Stand-in for Unity's audio: nothing is heard; sources keep their clip, volume and playing state.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        float startedAt = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float time { get; set; }

        public bool isPlaying
        {
            get { return startedAt >= 0f && (loop || clip == null || Time.time - startedAt < clip.length); }
        }

        public void Play() { startedAt = Time.time; }

        public void Stop() { startedAt = -1f; }

        /// <summary>
        /// Acts as Stop here and keeps no playback position; Unity's Pause holds the position so
        /// playback can resume.
        /// </summary>
        public void Pause() { startedAt = -1f; }

        public void PlayOneShot(AudioClip clip) { }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
