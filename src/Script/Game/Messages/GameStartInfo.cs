/*
 * Bundles the per-player configurations, an optional LevelData, a list of strings, a list of
 * floats and a list of SpawnBonusTask records, and converts them to and from a positional Message
 * and a keyed Persistence.DatabaseObject. Serialize appends fields as consecutive message slots in
 * a fixed order. ParseFromMessage reads them back in that same order, advancing a shared offset
 * that the nested PlayerConfig, LevelData and SpawnBonusTask parsers also move, so the two methods
 * must change together. The database pair maps the same fields to named keys and marks the
 * optional level data with a levelData_is_null flag. Copy round-trips through a fresh Message to
 * build a separate instance.
 */
using System.Linq;
using ServiceMessages;

namespace Messages
{
	public class GameStartInfo
	{
		public System.Collections.Generic.List<PlayerConfig> playersConfig = new System.Collections.Generic.List<PlayerConfig>();
		public LevelData levelData;
		public System.Collections.Generic.List<string> globalParams = new System.Collections.Generic.List<string>();
		public System.Collections.Generic.List<float> globalValues = new System.Collections.Generic.List<float>();
		public System.Collections.Generic.List<SpawnBonusTask> spawnBonusTasks = new System.Collections.Generic.List<SpawnBonusTask>();

		public GameStartInfo() { }

		public void Serialize(Message message)
		{
			// A null list is written as count 0, so it parses back as an empty list rather than
			// null. The count tells the reader how many nested records follow, each writing its
			// own slots.
			message.Add(playersConfig == null ? 0 : playersConfig.Count());
			if(playersConfig != null)
			{
				foreach(PlayerConfig o in playersConfig)
				{
					o.Serialize(message);
				}
			}
			// A boolean slot comes before the body so the reader knows whether LevelData slots
			// follow; when levelData is null, only the false slot is written.
			if(levelData != null)
			{
				message.Add(true);
				levelData.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			message.Add(globalParams == null ? 0 : globalParams.Count());
			if(globalParams != null)
			{
				foreach(string o in globalParams)
				{
					message.Add(o);
				}
			}
			message.Add(globalValues == null ? 0 : globalValues.Count());
			if(globalValues != null)
			{
				foreach(float o in globalValues)
				{
					message.Add(o);
				}
			}
			message.Add(spawnBonusTasks == null ? 0 : spawnBonusTasks.Count());
			if(spawnBonusTasks != null)
			{
				foreach(SpawnBonusTask o in spawnBonusTasks)
				{
					o.Serialize(message);
				}
			}
		}

		public void ParseFromMessage(Message message)
		{
			// Starts at slot 0, for a message that holds only this object.
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Reads slots in exactly the order Serialize wrote them and leaves offset just past the
		/// last one, so a caller embedding this object can keep reading. Example: two players, no
		/// level data, one param, no values and no tasks give slot 0 = 2, then both players' slots,
		/// then false, 1, the string, 0 and 0.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			int playersConfigCount = message.GetInt(offset++);
			// The list is emptied first, so Count is zero in the loop below and each element is a
			// new PlayerConfig appended in wire order.
			if(playersConfig == null) playersConfig = new System.Collections.Generic.List<PlayerConfig>();
			else playersConfig.Clear();
			for(uint i=0; i < playersConfigCount; i++)
			{
				PlayerConfig o = null;
				if(playersConfig.Count > i)
				{
					o = playersConfig[(int)i];
				}
				else
				{
					o = new PlayerConfig();
					playersConfig.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++))
			{
				if(levelData == null) levelData = new LevelData();
				levelData.ParseFromMessage(message, ref offset);
			}
			int globalParamsCount = message.GetInt(offset++);
			if(globalParams == null) globalParams = new System.Collections.Generic.List<string>();
			else globalParams.Clear();
			for(uint i=0; i < globalParamsCount; i++)
			{
				// Strings and floats take one slot per element, read in list order.
				if(globalParams.Count > i) globalParams[(int)i] = message.GetString(offset++);
				else globalParams.Add(message.GetString(offset++));
			}
			int globalValuesCount = message.GetInt(offset++);
			if(globalValues == null) globalValues = new System.Collections.Generic.List<float>();
			else globalValues.Clear();
			for(uint i=0; i < globalValuesCount; i++)
			{
				if(globalValues.Count > i) globalValues[(int)i] = message.GetFloat(offset++);
				else globalValues.Add(message.GetFloat(offset++));
			}
			int spawnBonusTasksCount = message.GetInt(offset++);
			if(spawnBonusTasks == null) spawnBonusTasks = new System.Collections.Generic.List<SpawnBonusTask>();
			else spawnBonusTasks.Clear();
			for(uint i=0; i < spawnBonusTasksCount; i++)
			{
				SpawnBonusTask o = null;
				if(spawnBonusTasks.Count > i)
				{
					o = spawnBonusTasks[(int)i];
				}
				else
				{
					o = new SpawnBonusTask();
					spawnBonusTasks.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
		}

		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();
			// These locals shadow the fields of the same name, so this. is needed to read the
			// fields while the locals collect the DatabaseArray contents.
			var playersConfig = new Persistence.DatabaseArray();
			this.playersConfig.ForEach(delegate(PlayerConfig o) { playersConfig.Add(o.ToDatabaseObject()); });
			dbObject.Set("playersConfig", playersConfig);
			// The flag is stored even when levelData exists, so FromDatabaseObject can tell a
			// stored null apart from an absent key.
			dbObject.Set("levelData_is_null", levelData == null);
			if(levelData != null)
			{
				dbObject.Set("levelData", levelData.ToDatabaseObject());
			}
			var globalParams = new Persistence.DatabaseArray();
			this.globalParams.ForEach(delegate(string o) { globalParams.Add(o); });
			dbObject.Set("globalParams", globalParams);
			var globalValues = new Persistence.DatabaseArray();
			this.globalValues.ForEach(delegate(float o) { globalValues.Add(o); });
			dbObject.Set("globalValues", globalValues);
			var spawnBonusTasks = new Persistence.DatabaseArray();
			this.spawnBonusTasks.ForEach(delegate(SpawnBonusTask o) { spawnBonusTasks.Add(o.ToDatabaseObject()); });
			dbObject.Set("spawnBonusTasks", spawnBonusTasks);
			return dbObject;
		}

		/// <summary>
		/// Reads the keys written by ToDatabaseObject. Array elements are appended to whatever the
		/// lists already hold.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			Persistence.DatabaseArray playersConfig = dbObject.GetArray("playersConfig");
			if(playersConfig != null)
			{
				for(int i=0; i<playersConfig.Count(); i++)
				{
					PlayerConfig o = new PlayerConfig();
					o.FromDatabaseObject(playersConfig.GetObject(i));
					this.playersConfig.Add(o);
				}
			}
			// A true flag sets levelData to null. Otherwise it is filled only when the levelData
			// key exists; with neither, the current value stays.
			if(dbObject.GetBool("levelData_is_null") == true)
			{
				if(levelData != null)
				{
					levelData = null;
				}
			}
			else if(dbObject.Contains("levelData"))
			{
				if(levelData == null) levelData = new LevelData();
				levelData.FromDatabaseObject(dbObject.GetObject("levelData"));
			}
			Persistence.DatabaseArray globalParams = dbObject.GetArray("globalParams");
			if(globalParams != null)
			{
				for(int i=0; i<globalParams.Count(); i++)
				{
					this.globalParams.Add(globalParams.GetString(i));
				}
			}
			Persistence.DatabaseArray globalValues = dbObject.GetArray("globalValues");
			if(globalValues != null)
			{
				for(int i=0; i<globalValues.Count(); i++)
				{
					this.globalValues.Add(globalValues.GetFloat(i));
				}
			}
			Persistence.DatabaseArray spawnBonusTasks = dbObject.GetArray("spawnBonusTasks");
			if(spawnBonusTasks != null)
			{
				for(int i=0; i<spawnBonusTasks.Count(); i++)
				{
					SpawnBonusTask o = new SpawnBonusTask();
					o.FromDatabaseObject(spawnBonusTasks.GetObject(i));
					this.spawnBonusTasks.Add(o);
				}
			}
		}

		public override bool Equals(object other)
		{
			GameStartInfo ot = other as GameStartInfo;
			if(ot == null) return false;
			// Lists compare element by element using each element's Equals, and levelData compares
			// by its Equals after a null check on both sides.
			return (playersConfig.SequenceEqual(ot.playersConfig) && (levelData == null ? ot.levelData == null : levelData.Equals(ot.levelData)) && globalParams.SequenceEqual(ot.globalParams) && globalValues.SequenceEqual(ot.globalValues) && spawnBonusTasks.SequenceEqual(ot.spawnBonusTasks));
		}

		public override int GetHashCode()
		{
			// Combines field hashes as hash*7 + next, starting at 13. Under the default unchecked
			// arithmetic, the products wrap on overflow.
			int hash = 13;
			hash = (hash * 7) + this.playersConfig.GetHashCode();
			hash = (hash * 7) + (this.levelData == null ? 0 : this.levelData.GetHashCode());
			hash = (hash * 7) + this.globalParams.GetHashCode();
			hash = (hash * 7) + this.globalValues.GetHashCode();
			hash = (hash * 7) + this.spawnBonusTasks.GetHashCode();
			return hash;
		}

        public GameStartInfo Copy()
        {
            // Serializing into a new Message and parsing into a new instance builds new nested
            // objects and lists for everything the wire format carries.
            var message = Message.Create(typeof(GameStartInfo).Name);
            Serialize(message);
            var result = new GameStartInfo();
            uint offset = 0;
            result.ParseFromMessage(message, ref offset);
            return result;
        }
	}
}
