/*
 * Adds a DispatchEvent overload that passes null as the second argument.
 */
namespace Common
{
	public partial class GameObject
	{
		public void DispatchEvent(string type)
		{
			DispatchEvent(type, null);
		}
	}
}
