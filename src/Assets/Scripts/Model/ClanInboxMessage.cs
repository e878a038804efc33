/*
 * One clan inbox entry: its message type, an optional sender and a timestamp.
 */
namespace ServiceMessages
{
	public class ClanInboxMessage
	{
		public string msg = string.Empty;
		public PublicProfile sender;
		public double timestamp;
	}
}
