/*
 * Editor-side helper that finds its dot and team children when the component is reset, and Init
 * stamps both with the mission index n.
 */
using Lanes;
using ServiceMessages;
using UnityEngine;

public class CampaignSlot : MonoBehaviour
{
	
	[Header("Automagically assigned in editor")]
	
	public CampaignSlotDot dot;
	public CampaignSlotTeam team;
	
	void Reset()
	{
		dot = GetComponentInChildren<CampaignSlotDot>(true);
		team = GetComponentInChildren<CampaignSlotTeam>(true);
	}
	
	public void Init(int n)
	{
		if (dot)
		{
			dot.num = n;
		}
		
		if (team)
		{
			team.num = n;
		}
	}

}
