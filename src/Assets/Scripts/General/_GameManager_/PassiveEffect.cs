/*
 * Internal contract with one Apply call that acts on an attack context.
 */
namespace Common
{
	internal interface PassiveEffect
	{
		void Apply(AttackContext context);
	}
}
