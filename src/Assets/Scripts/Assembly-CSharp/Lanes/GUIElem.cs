/*
 * Plain data rows for GUI elements, banned ids, button colour states and country flags.
 * DebuggerDisplay shows each row's id in the debugger.
 */
using System.Diagnostics;
namespace Lanes
{
	[DebuggerDisplay("{id}")]
	public class GUIElem
	{
		public string id;
		public string tid;
		public string obj;
	}

	public class BannedIDs
	{
		public string id;
	}

	public class ColorContent
	{
		public string id;
		public string normal;
		public string hover;
		public string pressed;
		public string disabled;
	}

	[DebuggerDisplay("{id}({name})")]
	public class CountryFlag
	{
		public string id;
		public string name;
		public string icon;
	}
}
