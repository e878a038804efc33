/*
 * Routes logs to Unity's console: Log and LogInfo drop messages above the Written level, and
 * warnings and errors are always written.
 */
namespace Common
{
	public static class Logger
	{
		public enum Level
		{
			Medium,
			Paranoid,
		}

		// Paranoid traces (per frame, per hit) are not written.
		private const Level Written = Level.Medium;

		public static void Log(string message, Level level = Level.Medium)
		{
			// Medium is 0 and Paranoid is 1, so only levels declared at or before Written pass.
			if (level <= Written)
			{
				UnityEngine.Debug.Log(message);
			}
		}

		public static void LogInfo(string message, Level level = Level.Medium)
		{
			Log(message, level);
		}

		public static void LogWarning(string message)
		{
			UnityEngine.Debug.LogWarning(message);
		}

		public static void LogError(string message)
		{
			UnityEngine.Debug.LogError(message);
		}
	}
}
