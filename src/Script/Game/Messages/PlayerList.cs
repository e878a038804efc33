/*
 * A player list is sent as a count followed by each player's three slots; parsing reads the count,
 * then that many players into the cleared or new list.
 */
using System.Collections.Generic;
using ServiceMessages;

namespace Messages
{
	public class PlayerList
	{
		public List<PlayerConnectionData> players = new List<PlayerConnectionData>();

		public PlayerList() { }

		public void Serialize(Message message)
		{
			// A null list is written as count 0, so it parses back as an empty list.
			message.Add(players == null ? 0 : players.Count);
			if(players != null)
			{
				foreach(PlayerConnectionData o in players)
				{
					o.Serialize(message);
				}
			}
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			int playersCount = message.GetInt(offset++);
			if(players == null) players = new List<PlayerConnectionData>();
			else players.Clear();
			for(uint i=0; i < playersCount; i++)
			{
				var o = new PlayerConnectionData();
				o.ParseFromMessage(message, ref offset);
				players.Add(o);
			}
		}
	}
}
