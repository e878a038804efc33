namespace Common
{
    using System;

    [Flags]
	public enum GameObjectType
	{
		None = 0x0,

		Invoker = 0x1,
		Unit = 0x2,
		Minion = 0x4,
		Tower = 0x8,

		/// <summary>
		/// All is 0x4F: the four unit kinds plus BreakBonus, not Pickup or ControlBonus.
		/// </summary>
		All = Invoker | Unit | Minion | Tower | BreakBonus,

		// IMPORTANT: THESE HAVE TO BE THE LAST ENTRIES OR ELSE THINGS BREAK !!

		Pickup = 0x10,
		ControlBonus = 0x20,
		BreakBonus = 0x40,

		Bonus = Pickup | BreakBonus | ControlBonus,
	}
}
