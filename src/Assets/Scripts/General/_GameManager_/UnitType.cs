/*
 * Unit kinds: four numbered units from 0, then Invoker; None is -1.
 */
namespace Common
{
	public enum UnitType
	{
		None = -1,
		Unit1 = 0,
		Unit2 = 1,
		Unit3 = 2,
		Unit4 = 3,
		Invoker = 4,
	}
}
