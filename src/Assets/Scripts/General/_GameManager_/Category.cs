/*
 * Each value matches a CategoryFlag combination, e.g. TitanTank 0x402 equals Titan|Tank.
 */
namespace Common
{
	public enum Category
	{
		None = 0,

		Dps = 0x101,
		Support = 0x201,
		Tank = 0x401,

		TitanDps = 0x102,
		TitanSupport = 0x202,
		TitanTank = 0x402,

		Invoker = 0x4,
		Minion = 0x808,
		Tower = 0x810,
	}
}
