/*
 * Opens Helpshift's FAQ and marks it open until the app next resumes from a pause.
 */
using UnityEngine;
using Helpshift;

public class HelpShiftManager : MonoBehaviour
{
	public static bool IsOpen { get; private set; }

	public void ShowFAQ()
	{
		IsOpen = true;
		HelpshiftSdk.getInstance().showFAQs();
	}

	void OnApplicationPause(bool paused)
	{
		if (!paused)
		{
			IsOpen = false;
		}
	}
}
