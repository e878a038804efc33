/*
 * Bundles what a rejoining client needs into one message: start info, current state and the server
 * commands. Each optional part is preceded by a flag, and the commands are preceded by their
 * count.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
	public class GameStateRestore
	{
		public GameStartInfo startInfo;
		public GameStateUpdate state;
		public List<PlayerCommand> commands = new List<PlayerCommand>();

		public GameStateRestore() { }

		public void Serialize(Message message)
		{
			if(startInfo != null)
			{
				message.Add(true);
				startInfo.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			if(state != null)
			{
				message.Add(true);
				state.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			// A null list is written as count 0.
			message.Add(commands == null ? 0 : commands.Count);
			if(commands != null) foreach(PlayerCommand o in commands) o.Serialize(message);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			if(message.GetBoolean(offset++))
			{
				if(startInfo == null) startInfo = new GameStartInfo();
				startInfo.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++))
			{
				if(state == null) state = new GameStateUpdate();
				state.ParseFromMessage(message, ref offset);
			}
			// The list is always replaced, so commands from an earlier parse never remain. The
			// start info and state objects are reused, and they are kept as they are when their
			// flag is false.
			commands = new List<PlayerCommand>();
			for(int i = message.GetInt(offset++); i > 0; i--)
			{
				var o = new PlayerCommand();
				o.ParseFromMessage(message, ref offset);
				commands.Add(o);
			}
		}
	}
}
