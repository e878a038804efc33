/*
 * Carries a battle's winner and, optionally, the player's profile. In a message these are written
 * as the winner's int, a presence flag and then the profile.
 */
using Common;
using ServiceMessages;

namespace Messages
{
	public class GameResult
	{
		public PlayerTeam winner;
		public PlayerProfileData profile;

		public GameResult() { }

		public void Serialize(Message message)
		{
			message.Add((int)winner);
			if(profile != null)
			{
				message.Add(true);
				profile.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		public void ParseFromMessage(Message message, ref uint offset)
		{
			winner = (PlayerTeam)message.GetInt(offset++);
			if(message.GetBoolean(offset++))
			{
				// An existing profile is filled in place; when the flag is false, the current
				// profile is left as it is.
				if(profile == null) profile = new PlayerProfileData();
				profile.ParseFromMessage(message, ref offset);
			}
		}
	}
}
