using UnityEngine;

/// <summary>
/// A lane attachment tagged with the team that exported it and the player within that team.
/// </summary>
public class ExportTower : LaneAttach
{
	// this is the team which export this tower
	[Tooltip("Side")]
	public Common.PlayerTeam team;
	[Tooltip("Player within the same team (i.e. coop)")]
	public int subteam;
}
