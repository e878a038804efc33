/*
 * Stores the music and sound levels in PlayerPrefs, with a level of 1 when never set. Each change
 * is saved at once, so it reaches disk without waiting for the app to quit.
 */
using UnityEngine;

public class SoundSettings
{
    const string MUSIC_LEVEL = "MusicLevel";
    const string SOUND_LEVEL = "SoundLevel";

    public static readonly SoundSettings Instance = new SoundSettings();

    /// <summary>
    /// Only wraps the static getter.
    /// </summary>
    public float SoundLevel { get { return GetSoundLevel(); } }

    public static float GetMusicLevel()
    {
        return PlayerPrefs.GetFloat(MUSIC_LEVEL, 1f);
    }

    public static void SetMusicLevel(float level)
    {
        PlayerPrefs.SetFloat(MUSIC_LEVEL, level);
        PlayerPrefs.Save();
    }

    public static float GetSoundLevel()
    {
        return PlayerPrefs.GetFloat(SOUND_LEVEL, 1f);
    }

    public static void SetSoundLevel(float level)
    {
        PlayerPrefs.SetFloat(SOUND_LEVEL, level);
        PlayerPrefs.Save();
    }
}
