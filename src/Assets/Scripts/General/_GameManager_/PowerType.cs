/*
 * Power activation kind, Active or Automatic, with None as zero.
 */
namespace Common
{
	public enum PowerType
	{
		None = 0,
		Active = 1,
		Automatic = 2,
	}
}
