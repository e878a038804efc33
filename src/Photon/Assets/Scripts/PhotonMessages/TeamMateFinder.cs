/*
 * Message type name used when a team mate is assigned.
 */
namespace TeamMateFinder
{
	public class TeamMateFinder
	{
		public const string ASSIGN_TEAM_MATE = "TeamMateFinderAssignTeamMate";
	};
}
