/*
 * Combinable modifier behaviours: stack, override, infect and interruptible, each on its own bit.
 */
namespace Common
{
    using System;

    [Flags]
	public enum StatModifierFlags
	{
		None = 0x0,
		Stack = 0x1,
		Override = 0x2,
		Infect = 0x4,
		Interruptible = 0x8,
	}
}
