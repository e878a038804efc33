/*
 * Describes one player's setup as six optional objects (connection, profile, leader, tower, minion
 * and minionSpawnInit), two lists (units and tiers) and a parameters string, with the same Message
 * and Persistence conversions as the other message types. Each optional object is written as a
 * boolean presence slot followed by its own slots. Each list is written as a count slot followed
 * by its elements. ParseFromMessage must therefore read in the exact field order Serialize uses.
 * GameStartInfo embeds these records back to back in one Message, which is why the offset is
 * passed by reference. In the database form, each optional object gets an _is_null flag beside its
 * key.
 */
using System.Linq;
using ServiceMessages;

namespace Messages
{
	public class PlayerConfig
	{
		public PlayerConnectionData connection;
		public ServiceMessages.PublicProfile profile;
		public System.Collections.Generic.List<UnitDescription> units = new System.Collections.Generic.List<UnitDescription>();
		public UnitDescription leader;
		public UnitDescription tower;
		public System.Collections.Generic.List<Tier> tiers = new System.Collections.Generic.List<Tier>();
		public UnitDescription minion;
		public MinionSpawnInitialize minionSpawnInit;
		/// <summary>
		/// Starts empty, so Equals and GetHashCode can call into it on a freshly constructed
		/// instance.
		/// </summary>
		public string parameters = string.Empty;

		public PlayerConfig() { }

		public void Serialize(Message message)
		{
			// Presence slot first: true is followed by the connection's own slots, false by
			// nothing.
			if(connection != null)
			{
				message.Add(true);
				connection.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			if(profile != null)
			{
				message.Add(true);
				profile.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			// A null list writes count 0, which parses back as an empty list.
			message.Add(units == null ? 0 : units.Count());
			if(units != null)
			{
				foreach(UnitDescription o in units)
				{
					o.Serialize(message);
				}
			}
			if(leader != null)
			{
				message.Add(true);
				leader.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			if(tower != null)
			{
				message.Add(true);
				tower.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			message.Add(tiers == null ? 0 : tiers.Count());
			if(tiers != null)
			{
				foreach(Tier o in tiers)
				{
					o.Serialize(message);
				}
			}
			if(minion != null)
			{
				message.Add(true);
				minion.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			if(minionSpawnInit != null)
			{
				message.Add(true);
				minionSpawnInit.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			// This is the last slot, so a caller reading several PlayerConfig records continues
			// right after it.
			message.Add(parameters);
		}

		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Mirrors Serialize slot for slot. Example: with only profile set, empty lists and empty
		/// parameters, the reader sees false, true, the profile's slots, 0, false, false, 0, false,
		/// false, then the string.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			if(message.GetBoolean(offset++))
			{
				if(connection == null) connection = new PlayerConnectionData();
				connection.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++))
			{
				if(profile == null) profile = new ServiceMessages.PublicProfile();
				profile.ParseFromMessage(message, ref offset);
			}
			int unitsCount = message.GetInt(offset++);
			// Clearing first makes Count zero in the loop below, so every unit is a new object
			// appended in wire order; the tiers list below works the same way.
			if(units == null) units = new System.Collections.Generic.List<UnitDescription>();
			else units.Clear();
			for(uint i=0; i < unitsCount; i++)
			{
				UnitDescription o = null;
				if(units.Count > i)
				{
					o = units[(int)i];
				}
				else
				{
					o = new UnitDescription();
					units.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++))
			{
				if(leader == null) leader = new UnitDescription();
				leader.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++))
			{
				if(tower == null) tower = new UnitDescription();
				tower.ParseFromMessage(message, ref offset);
			}
			int tiersCount = message.GetInt(offset++);
			if(tiers == null) tiers = new System.Collections.Generic.List<Tier>();
			else tiers.Clear();
			for(uint i=0; i < tiersCount; i++)
			{
				Tier o = null;
				if(tiers.Count > i)
				{
					o = tiers[(int)i];
				}
				else
				{
					o = new Tier();
					tiers.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++))
			{
				if(minion == null) minion = new UnitDescription();
				minion.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++))
			{
				if(minionSpawnInit == null) minionSpawnInit = new MinionSpawnInitialize();
				minionSpawnInit.ParseFromMessage(message, ref offset);
			}
			parameters = message.GetString(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			// The flag is written whether or not the object exists, so a stored null can be told
			// apart from a missing key.
			dbObject.Set("connection_is_null", connection == null);
			if(connection != null)
			{
				dbObject.Set("connection", connection.ToDatabaseObject());
			}
			dbObject.Set("profile_is_null", profile == null);
			if(profile != null)
			{
				dbObject.Set("profile", profile.ToDatabaseObject());
			}
			var units = new Persistence.DatabaseArray();
			this.units.ForEach(delegate(UnitDescription o) { units.Add(o.ToDatabaseObject()); });
			dbObject.Set("units", units);
			dbObject.Set("leader_is_null", leader == null);
			if(leader != null)
			{
				dbObject.Set("leader", leader.ToDatabaseObject());
			}
			dbObject.Set("tower_is_null", tower == null);
			if(tower != null)
			{
				dbObject.Set("tower", tower.ToDatabaseObject());
			}
			var tiers = new Persistence.DatabaseArray();
			this.tiers.ForEach(delegate(Tier o) { tiers.Add(o.ToDatabaseObject()); });
			dbObject.Set("tiers", tiers);
			dbObject.Set("minion_is_null", minion == null);
			if(minion != null)
			{
				dbObject.Set("minion", minion.ToDatabaseObject());
			}
			dbObject.Set("minionSpawnInit_is_null", minionSpawnInit == null);
			if(minionSpawnInit != null)
			{
				dbObject.Set("minionSpawnInit", minionSpawnInit.ToDatabaseObject());
			}
			dbObject.Set("parameters", parameters);
			return dbObject;
		}

		/// <summary>
		/// Reverses ToDatabaseObject. For each optional object, a true flag sets the field to null,
		/// and otherwise the key, when present, fills it; with neither, the field keeps its value.
		/// Units and tiers are appended to the current lists.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			if(dbObject.GetBool("connection_is_null") == true)
			{
				if(connection != null)
				{
					connection = null;
				}
			}
			else if(dbObject.Contains("connection"))
			{
				if(connection == null) connection = new PlayerConnectionData();
				connection.FromDatabaseObject(dbObject.GetObject("connection"));
			}
			if(dbObject.GetBool("profile_is_null") == true)
			{
				if(profile != null)
				{
					profile = null;
				}
			}
			else if(dbObject.Contains("profile"))
			{
				if(profile == null) profile = new ServiceMessages.PublicProfile();
				profile.FromDatabaseObject(dbObject.GetObject("profile"));
			}
			Persistence.DatabaseArray units = dbObject.GetArray("units");
			if(units != null)
			{
				for(int i=0; i<units.Count(); i++)
				{
					UnitDescription o = new UnitDescription();
					o.FromDatabaseObject(units.GetObject(i));
					this.units.Add(o);
				}
			}
			if(dbObject.GetBool("leader_is_null") == true)
			{
				if(leader != null)
				{
					leader = null;
				}
			}
			else if(dbObject.Contains("leader"))
			{
				if(leader == null) leader = new UnitDescription();
				leader.FromDatabaseObject(dbObject.GetObject("leader"));
			}
			if(dbObject.GetBool("tower_is_null") == true)
			{
				if(tower != null)
				{
					tower = null;
				}
			}
			else if(dbObject.Contains("tower"))
			{
				if(tower == null) tower = new UnitDescription();
				tower.FromDatabaseObject(dbObject.GetObject("tower"));
			}
			Persistence.DatabaseArray tiers = dbObject.GetArray("tiers");
			if(tiers != null)
			{
				for(int i=0; i<tiers.Count(); i++)
				{
					Tier o = new Tier();
					o.FromDatabaseObject(tiers.GetObject(i));
					this.tiers.Add(o);
				}
			}
			if(dbObject.GetBool("minion_is_null") == true)
			{
				if(minion != null)
				{
					minion = null;
				}
			}
			else if(dbObject.Contains("minion"))
			{
				if(minion == null) minion = new UnitDescription();
				minion.FromDatabaseObject(dbObject.GetObject("minion"));
			}
			if(dbObject.GetBool("minionSpawnInit_is_null") == true)
			{
				if(minionSpawnInit != null)
				{
					minionSpawnInit = null;
				}
			}
			else if(dbObject.Contains("minionSpawnInit"))
			{
				if(minionSpawnInit == null) minionSpawnInit = new MinionSpawnInitialize();
				minionSpawnInit.FromDatabaseObject(dbObject.GetObject("minionSpawnInit"));
			}
			// A missing key yields an empty string, matching the field's initial value.
			parameters = dbObject.GetString("parameters", string.Empty);
		}

		public override bool Equals(object other)
		{
			PlayerConfig ot = other as PlayerConfig;
			if(ot == null) return false;
			// Optional fields are equal when both are null or when Equals holds. Lists compare
			// element by element with SequenceEqual, and parameters compares as a string.
			return ((connection == null ? ot.connection == null : connection.Equals(ot.connection)) && (profile == null ? ot.profile == null : profile.Equals(ot.profile)) && units.SequenceEqual(ot.units) && (leader == null ? ot.leader == null : leader.Equals(ot.leader)) && (tower == null ? ot.tower == null : tower.Equals(ot.tower)) && tiers.SequenceEqual(ot.tiers) && (minion == null ? ot.minion == null : minion.Equals(ot.minion)) && (minionSpawnInit == null ? ot.minionSpawnInit == null : minionSpawnInit.Equals(ot.minionSpawnInit)) && parameters.Equals(ot.parameters));
		}

		public override int GetHashCode()
		{
			// Uses the same 13-seed, times-7 mix as the other message types, with 0 for each null
			// optional field.
			int hash = 13;
			hash = (hash * 7) + (this.connection == null ? 0 : this.connection.GetHashCode());
			hash = (hash * 7) + (this.profile == null ? 0 : this.profile.GetHashCode());
			hash = (hash * 7) + this.units.GetHashCode();
			hash = (hash * 7) + (this.leader == null ? 0 : this.leader.GetHashCode());
			hash = (hash * 7) + (this.tower == null ? 0 : this.tower.GetHashCode());
			hash = (hash * 7) + this.tiers.GetHashCode();
			hash = (hash * 7) + (this.minion == null ? 0 : this.minion.GetHashCode());
			hash = (hash * 7) + (this.minionSpawnInit == null ? 0 : this.minionSpawnInit.GetHashCode());
			hash = (hash * 7) + this.parameters.GetHashCode();
			return hash;
		}

        public PlayerConfig Copy()
        {
            // The round trip through a new Message builds new nested objects and lists for the
            // result.
            var message = Message.Create(typeof(PlayerConfig).Name);
            Serialize(message);
            var result = new PlayerConfig();
            uint offset = 0;
            result.ParseFromMessage(message, ref offset);
            return result;
        }
	}
}
