/*
 * Applies this selector's quality level on click and logs the change. It does nothing when that
 * level is already active, so QUALITY_CHANGED is not broadcast again.
 */
using UnityEngine;
using System.Collections.Generic;
using InGame.Utils;

public class QualitySelector : MonoBehaviour
{
	public QualityManager.QualityLevel level;
	
	void OnClick()
	{
		if (level != QualityManager.GetQualityLevel())
		{
			QualityManager.SetQualityLevel(level);
			TrackingClient.trackCustomEvent("change_settings", new Dictionary<string, string>() { {"changed_value", "quality"}, {"new_values", ""+ level.ToString() } });  
		}
	}
}
