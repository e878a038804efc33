/*
 * Tutorial modes share bit 0x1 plus a distinct high bit; the other modes are single bits.
 */
namespace Common
{
	public enum EGameMode
	{
		None = 0,

		Tutorial0 = 0x10001,
		Tutorial1 = 0x20001,
		Tutorial2 = 0x40001,

		Ranked = 0x4,
		Casual = 0x8,
		Challenge = 0x10,
		ArenaTraining = 0x20,
		Campaign = 0x40,
	}
}
