/*
 * Plain data record for one achievement definition in content: its condition, reward, display text
 * with arguments, platform IDs and sort order.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Model
{
	[DebuggerDisplay("{id}({name})")]
	public class Achievement
	{
		public string id;
		public string name;
		public string image;
		public string condition;
		public ServiceMessages.Bundle reward;
		public string text;
		public List<string> textArgs;
		public string idIOSGameCenter;
		public string idGooglePlay;
		public int order;
	}
}
