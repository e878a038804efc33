/*
 * Writes a public profile's name and rank, a gem count and a timestamp into whichever labels are
 * assigned, skipping missing ones; Clear blanks only the name and rank.
 */
using System;
using ServiceMessages;
using UnityEngine;

public class FillProfileFields : MonoBehaviour
{
	public UILabel labelName;
	public UILabel labelRank;
	public UILabel labelGems;
	public UILabel labelTimestamp;

	public void UpdateProfile(PublicProfile profile)
	{
		if (labelName)
			labelName.text = profile.username;
		if (labelRank)
			labelRank.text = profile.rank.ToString();
	}

	public void Clear()
	{
		if (labelName)
			labelName.text = string.Empty;
		if (labelRank)
			labelRank.text = string.Empty;
	}

	public void UpdateGems(int gems)
	{
		if (labelGems)
			labelGems.text = gems.ToString();
	}

	public void UpdateTimestamp(DateTime timestamp)
	{
		// The timestamp is converted to local time and shown as the current culture's short date
		// and time.
		if (labelTimestamp)
			labelTimestamp.text = timestamp.ToLocalTime().ToString("g");
	}
}
