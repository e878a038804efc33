/*
 * Two teams, Red and Blue, with None as zero.
 */
namespace Common
{
	public enum PlayerTeam
	{
		None = 0,
		Red = 1,
		Blue = 2,
	}
}
