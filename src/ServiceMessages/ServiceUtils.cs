using System.Linq;

namespace ServiceMessages
{
	public static class ServiceUtils
	{
		/// <summary>Adds the contents of <paramref name="add"/> to <paramref name="target"/>, keeping the target's id.</summary>
		public static void AddAssign(Bundle target, Bundle add)
		{
			var sum = Bundle.Pack(new System.Collections.Generic.List<Bundle> { target, add });
			target.tokens = sum.tokens;
			target.materials = sum.materials;
			target.gachas = sum.gachas;
			target.avatars = sum.avatars;
			target.heroUnlocks = sum.heroUnlocks;
			target.gems = sum.gems;
			target.xp = sum.xp;
		}
	}
}
