/*
 * Picks a graphics quality level once per application run from device memory, CPU count, graphics
 * memory and screen size, and keeps the current level in a static field. SetQualityLevel applies a
 * level to Unity's QualitySettings, saves it in PlayerPrefs and broadcasts QUALITY_CHANGED, which
 * the settings panel listens to.
 */
using UnityEngine;
using InGame.Utils;

public class QualityManager : MonoBehaviour
{
	/// <summary>
	/// Static, so only the first instance's Awake in a run performs detection.
	/// </summary>
	static bool autoQualitySettings = true;

	public enum QualityLevel
	{
		/// <summary>
		/// The enum values are passed directly as QualitySettings indexes.
		/// </summary>
		High = 0,
		Good = 1,

		Max = Good
	}

	[System.Serializable]
	public class QualityRange
	{
		public QualityLevel level;

		public int cpuCount;

		public int memorySize;

		public int GfxMemSize;
	}


	[System.Serializable]
	public class QualityiOSRange
	{
		public QualityLevel level;
	}


	public QualityRange[] ranges;
	
	public QualityiOSRange[] iosRanges;

	
	static QualityLevel qualityLevel;
	
	
	void Awake()
	{
		if (autoQualitySettings)
		{
			autoQualitySettings = false;
			
			bool fixed_quality = false;
			
			int memSize = SystemInfo.systemMemorySize;
			int cpuCount = SystemInfo.processorCount;

			int gfxMemSize = SystemInfo.graphicsMemorySize;
			int cpuSpeed = SystemInfo.processorFrequency;


			Debug.Log("QualityManager.SetQualityLevel : memory=" + memSize + ", cpus=" + cpuCount + ", gfxmem=" + gfxMemSize + ", cpuSpeed=" + (cpuSpeed / 1000f) + " GHz");

			int width = Screen.width;
			int height = Screen.height;
			float inches = Mathf.Sqrt(width * width + height * height);
			inches /= Screen.dpi;

			Debug.Log("QualityManager.SetQualityLevel : width=" + width + ", height=" + height + ", dpi=" + Screen.dpi + ", inch=" + inches);


			// Ranges are tried in inspector order and the first one whose three minimums are all
			// met wins, so stricter ranges belong first.
			foreach (QualityRange range in ranges)
			{ 
				if (cpuCount >= range.cpuCount && memSize >= range.memorySize && gfxMemSize >= range.GfxMemSize)
				{
					SetQualityLevel(range.level);  
					fixed_quality = true;
					break;
				}
			}

			// A diagonal over 5.5 inches overrides any range. For example, 1920x1080 at 400 dpi
			// gives 2202.9 / 400 ≈ 5.51, so High is chosen. A dpi of 0 makes the float division
			// infinite, which also selects High.
			if (inches > 5.5f)
			{
				SetQualityLevel(QualityLevel.High);
				fixed_quality = true;
			}
			
			// Good therefore results only when a Good range matches and the screen is at most 5.5
			// inches.
			if (!fixed_quality)
			{
				SetQualityLevel(QualityLevel.High);    
			}
		}
	}
	
	public static void SetQualityLevel(QualityLevel level)
	{
		Debug.Log("QualityManager.SetQualityLevel : level=" + level);
		
		qualityLevel = level;
		
		QualitySettings.SetQualityLevel((int)level, true);
		PlayerPrefs.SetInt("QualityLevel", (int)level);
		
		Messenger.Broadcast(MessengerEventsEnum.QUALITY_CHANGED);
	}
	
	public static QualityLevel GetQualityLevel()
	{
		return qualityLevel;
	}
	
	/// <summary>
	/// Only removes the saved level from PlayerPrefs.
	/// </summary>
	public static void AutoQualityLevel()
	{
		if (PlayerPrefs.HasKey("QualityLevel"))
		{
			PlayerPrefs.DeleteKey("QualityLevel");
		}
	}
}
