/*
 * Holds two identifier strings, an optional BattleConfig and a list of PlayerProfileData, and
 * converts them to a positional Message and to a keyed Persistence.DatabaseObject. Serialize
 * writes roomId, teamId, a presence flag followed by the config, then a count followed by each
 * profile. ParseFromMessage reads the same slots in the same order through a shared offset. The
 * database pair uses named keys plus a config_is_null flag, and Copy round-trips through a
 * Message.
 */
using System.Linq;
using ServiceMessages;

namespace Messages
{
	public class MatchMakingResponse
	{
		public string roomId = string.Empty;
		public string teamId = string.Empty;
		public BattleConfig config;
		public System.Collections.Generic.List<PlayerProfileData> profiles = new System.Collections.Generic.List<PlayerProfileData>();

		public MatchMakingResponse() { }

		public void Serialize(Message message)
		{
			// Each string takes one slot. The field initializers make both start empty rather than
			// null.
			message.Add(roomId);
			message.Add(teamId);
			if(config != null)
			{
				message.Add(true);
				config.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			message.Add(profiles == null ? 0 : profiles.Count());
			if(profiles != null)
			{
				foreach(PlayerProfileData o in profiles)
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
			// Order must match Serialize: roomId at offset, teamId next, then the config flag.
			roomId = message.GetString(offset++);
			teamId = message.GetString(offset++);
			if(message.GetBoolean(offset++))
			{
				if(config == null) config = new BattleConfig();
				config.ParseFromMessage(message, ref offset);
			}
			int profilesCount = message.GetInt(offset++);
			// After Clear, Count is zero, so each profile is newly created and parsed from the
			// shared offset.
			if(profiles == null) profiles = new System.Collections.Generic.List<PlayerProfileData>();
			else profiles.Clear();
			for(uint i=0; i < profilesCount; i++)
			{
				PlayerProfileData pd = null;
				if(profiles.Count > i)
				{
					pd = profiles[(int)i];
				}
				else
				{
					pd = new PlayerProfileData();
					profiles.Add(pd);
				}
				pd.ParseFromMessage(message, ref offset);
			}
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("roomId", roomId);
			dbObject.Set("teamId", teamId);
			dbObject.Set("config_is_null", config == null);
			if(config != null)
			{
				dbObject.Set("config", config.ToDatabaseObject());
			}
			var profiles = new Persistence.DatabaseArray();
			this.profiles.ForEach(delegate(PlayerProfileData o) { profiles.Add(o.ToDatabaseObject()); });
			dbObject.Set("profiles", profiles);
			return dbObject;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			// Missing keys fall back to empty strings, matching the field defaults.
			roomId = dbObject.GetString("roomId", string.Empty);
			teamId = dbObject.GetString("teamId", string.Empty);
			// A true config_is_null sets config to null. Otherwise the config key, when present,
			// is read into the existing or a new BattleConfig.
			if(dbObject.GetBool("config_is_null") == true)
			{
				if(config != null)
				{
					config = null;
				}
			}
			else if(dbObject.Contains("config"))
			{
				if(config == null) config = new BattleConfig();
				config.FromDatabaseObject(dbObject.GetObject("config"));
			}
			Persistence.DatabaseArray profiles = dbObject.GetArray("profiles");
			if(profiles != null)
			{
				for(int i=0; i<profiles.Count(); i++)
				{
					PlayerProfileData o = new PlayerProfileData();
					o.FromDatabaseObject(profiles.GetObject(i));
					this.profiles.Add(o);
				}
			}
		}

		public override bool Equals(object other)
		{
			MatchMakingResponse ot = other as MatchMakingResponse;
			if(ot == null) return false;
			// The string fields use String.Equals, which compares ordinally. The config is
			// compared after a null check on both sides, and the profiles element by element.
			return (roomId.Equals(ot.roomId) && teamId.Equals(ot.teamId) && (config == null ? ot.config == null : config.Equals(ot.config)) && profiles.SequenceEqual(ot.profiles));
		}

		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + this.roomId.GetHashCode();
			hash = (hash * 7) + this.teamId.GetHashCode();
			hash = (hash * 7) + (this.config == null ? 0 : this.config.GetHashCode());
			hash = (hash * 7) + this.profiles.GetHashCode();
			return hash;
		}

        public MatchMakingResponse Copy()
        {
            var message = Message.Create(typeof(MatchMakingResponse).Name);
            Serialize(message);
            var result = new MatchMakingResponse();
            uint offset = 0;
            result.ParseFromMessage(message, ref offset);
            return result;
        }
	}
}
