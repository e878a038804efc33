/*
 * Element affinity: None is zero, then Fire, Water and Nature take 1 to 3.
 */
namespace Common
{
	public enum Element
	{
		None = 0,
		Fire = 1,
		Water = 2,
		Nature = 3,
	}
}
