/*
 * Holds the message names for requesting and answering the battle log list.
 */
using Model;
using Lanes;

namespace Model
{
	public class BattleLog
	{
		public const string LIST = "BattleLogList";
		public const string LIST_ANSWER = "BattleLogListAnswer";
		
		const string BATTLELOG_TABLE_NAME = "BattleLog";
	}
}
