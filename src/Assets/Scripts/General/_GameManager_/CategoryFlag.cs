/*
 * Low bits give the unit kind (Hero to Tower); bits from 0x100 upward give the role or totem
 * status.
 */
namespace Common
{
    using System;

    [Flags]
	public enum CategoryFlag
	{
		None = 0x0,

		Hero = 0x1,
		Titan = 0x2,
		Invoker = 0x4,
		Minion = 0x8,
		Tower = 0x10,

		Dps = 0x100,
		Support = 0x200,
		Tank = 0x400,
		TotemUnit = 0x800,
	}
}
