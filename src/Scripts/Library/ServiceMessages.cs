/*
 * Defines small data records for campaign battles, rankings, achievements, gacha state and battle
 * logs. Each record can write itself to a positional Message, read itself back, convert to and
 * from a keyed Persistence.DatabaseObject, compare by value and copy itself. On the Message path
 * every field takes one slot, and ParseFromMessage advances a shared ref offset. Nested records
 * and lists are therefore read inline from the same message, in exactly the order Serialize wrote
 * them. Optional nested records carry a bool presence slot, and lists carry a count slot before
 * their elements. Copy relies on this pairing: it serializes into a fresh Message and parses that
 * back into a new instance.
 */
using System.Linq;

namespace ServiceMessages {
/// <summary>
/// Holds one campaign status, which occupies a single slot on the wire as its integer value.
/// </summary>
public class CampaignBattle {
	public Model.Campaign.Status status;
	public void Serialize(Message message) {
		message.Add ((int)status);
	}
	/// <summary>
	/// Starts at slot 0, for when this record is the whole message rather than nested inside
	/// another record's slots.
	/// </summary>
	public void ParseFromMessage(Message message) {
		uint offset = 0;
		this.ParseFromMessage(message, ref offset);
	}
	public void ParseFromMessage(Message message, ref uint offset) {
		// Reads the slot at offset and then advances it by one. The integer is cast straight back
		// to the enum, so a number with no named member still becomes a Status value.
		this.status = (Model.Campaign.Status)message.GetInt(offset++);
	}
	public Persistence.DatabaseObject ToDatabaseObject() {
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
		dbObject.Set ("status", (int)this.status);
		return dbObject;
	}
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
		// Unlike the other records here, no default is passed, so the stored status has to be
		// present for .Value to yield a number.
		this.status = (Model.Campaign.Status)dbObject.GetInt ("status").Value;
	}
	public override bool Equals(object other) {
		CampaignBattle o = other as CampaignBattle;
		if (o == null)
			return false;
		return ((this.status.Equals(o.status)));
	}
	public override int GetHashCode() {
		// Each field is folded in as hash*7 plus the field's hash, starting from 13; every record
		// below uses the same scheme.
		int hash = 13;
		hash = (hash * 7) + this.status.GetHashCode();
		return hash;
	}
	public CampaignBattle Copy() {
		// Deep copy by round trip: the instance is written to a new Message and a fresh object
		// parses it from slot 0. Serialize and ParseFromMessage must stay in step for a copy to
		// equal its source.
		Message message = Message.Create ("CampaignBattle");
		this.Serialize (message);
		CampaignBattle result = new CampaignBattle ();
		uint offset = 0;
		result.ParseFromMessage (message, ref offset);
		return result;
	}
}

/// <summary>
/// Pairs a player's current and last-season ranking with an optional public profile. The debugger
/// shows the ranking plus the profile's id, username and usercode.
/// </summary>
[System.Diagnostics.DebuggerDisplay ("{ranking} pub[{pub.id} ({pub.username} UID:{pub.usercode})]")]
public class RankingEntry {
	public long last_season_ranking;
	public long ranking;
	public PublicProfile pub;
	public void Serialize(Message message) {
		message.Add (this.last_season_ranking);
		message.Add (this.ranking);
		// A bool presence slot comes before the profile so the reader knows whether profile slots
		// follow; without it an absent profile could not be told apart on the wire.
		if (this.pub != null) {
			message.Add (true);
			this.pub.Serialize (message);
		} else {
			message.Add (false);
		}
	}
	public void ParseFromMessage(Message message) {
		uint offset = 0;
		this.ParseFromMessage(message, ref offset);
	}
	public void ParseFromMessage(Message message, ref uint offset) {
		// Slot layout from offset 0: last_season_ranking at 0, ranking at 1, the presence flag at
		// 2, and profile fields from 3 onward. Offset ends just past the last profile slot.
		this.last_season_ranking = message.GetLong(offset++);
		this.ranking = message.GetLong(offset++);
		// When the flag is false nothing more is read and any profile already on this instance is
		// kept. When it is true, an existing profile object is reused and overwritten, otherwise
		// one is created.
		if (message.GetBoolean(offset++)) {
			if (this.pub == null)
				this.pub = new PublicProfile ();
			this.pub.ParseFromMessage(message, ref offset);
		}
	}
	public Persistence.DatabaseObject ToDatabaseObject() {
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
		dbObject.Set ("last_season_ranking", this.last_season_ranking);
		dbObject.Set ("ranking", this.ranking);
		// pub_is_null records absence explicitly, so a stored null profile can be told apart from
		// an object that simply lacks the pub key.
		dbObject.Set("pub_is_null", (this.pub == null));
		if (this.pub != null) {
					dbObject.Set ("pub", this.pub.ToDatabaseObject ());
		}
		return dbObject;
	}
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
		// Missing ranking keys default to 0.
		this.last_season_ranking = dbObject.GetLong ("last_season_ranking", 0);
		this.ranking = dbObject.GetLong ("ranking", 0);
		bool? pub_is_null = dbObject.GetBool ("pub_is_null");
		// Three cases: a true flag clears the profile; a false or absent flag with a pub key fills
		// the profile, creating it if needed; with neither, the current profile is left as it is.
		if (pub_is_null == true && pub_is_null.HasValue) {
			if (this.pub != null)
				this.pub = null;
		} else if (dbObject.Contains("pub")) {
			if (this.pub == null)
				this.pub = new PublicProfile ();
			this.pub.FromDatabaseObject(dbObject.GetObject("pub"));
		}
	}
	public override bool Equals(object other) {
		RankingEntry o = other as RankingEntry;
		if (o == null)
			return false;
		// Profiles compare null-safely: two nulls are equal, and null against non-null is unequal.
		return ((this.last_season_ranking.Equals(o.last_season_ranking) && this.ranking.Equals(o.ranking)) && (this.pub == null ? o.pub == null : this.pub.Equals(o.pub)));
	}
	public override int GetHashCode() {
		int hash = 13;
		hash = (hash * 7) + this.last_season_ranking.GetHashCode();
		hash = (hash * 7) + this.ranking.GetHashCode();
		// A null profile contributes 0 to the hash.
		hash = (hash * 7) + (this.pub == null ? 0 : this.pub.GetHashCode());
		return hash;
	}
	public RankingEntry Copy() {
		Message message = Message.Create ("RankingEntry");
		this.Serialize (message);
		RankingEntry result = new RankingEntry ();
		uint offset = 0;
		result.ParseFromMessage (message, ref offset);
		return result;
	}
}
	/// <summary>
	/// Ordered list of ranking entries. On the wire a count slot is followed by each entry's slots,
	/// back to back.
	/// </summary>
	public class RankingList {
		public System.Collections.Generic.List<RankingEntry> entries = new System.Collections.Generic.List<RankingEntry>();
		public void Serialize(Message message) {
			// A null list is written as count 0, so after parsing it comes back as an empty list
			// rather than null.
			message.Add (this.entries == null ? 0 : ((int)this.entries.Count()));
			if (this.entries != null) {
				foreach (RankingEntry i in this.entries) {
					i.Serialize (message);
				}
			}
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			this.ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			// Example: with count 2 at slot 0, the first entry reads slots 1 to 3 plus any profile
			// slots, and the second entry begins wherever the first left offset.
			int num_entries = message.GetInt(offset++);
			if (this.entries == null)
				this.entries = new System.Collections.Generic.List<RankingEntry>();
			else
				this.entries.Clear();
			// The count is compared as a uint; a count of 0 reads nothing beyond the count slot.
			for (uint i = 0; i < (uint)num_entries; i++) {
				RankingEntry obj = null;
				// The list was cleared just above and each pass adds one entry, so Count equals i
				// here. Every entry is therefore newly created and appended.
				if (this.entries.Count > i)
					obj = this.entries[(int)i];
				else {
					obj = new RankingEntry ();
					this.entries.Add(obj);
				}
				obj.ParseFromMessage(message, ref offset);
			}
		}
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			Persistence.DatabaseArray entries = new Persistence.DatabaseArray();
			// Each entry becomes its own nested DatabaseObject inside a DatabaseArray under the
			// entries key, in list order.
			this.entries.ForEach (delegate(RankingEntry o) {
				entries.Add (o.ToDatabaseObject ());
			});
			dbObject.Set ("entries", entries);
			return dbObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			// Stored entries are appended to the current list, which is not cleared first; a
			// missing array leaves the list unchanged.
			Persistence.DatabaseArray entries = dbObject.GetArray ("entries");
			if (entries != null) {
				for (int i = 0; i < entries.Count (); i++) {
					RankingEntry entriesValue = new RankingEntry ();
					entriesValue.FromDatabaseObject(entries.GetObject(i));
					this.entries.Add (entriesValue);
				}
			}
		}
		public override bool Equals(object other) {
			RankingList o = other as RankingList;
			if (o == null)
				return false;
			// Equality is checked element by element, in order, through each entry's Equals, so
			// the same entries in a different order are unequal.
			return (this.entries.SequenceEqual (o.entries));
		}
		public override int GetHashCode() {
			int hash = 13;
			hash = (hash * 7) + this.entries.GetHashCode();
			return hash;
		}
		public RankingList Copy() {
			Message message = Message.Create ("RankingList");
			this.Serialize (message);
			RankingList result = new RankingList ();
			uint offset = 0;
			result.ParseFromMessage (message, ref offset);
			return result;
		}
	}
/// <summary>
/// Progress record for one achievement keyed by id; the debugger shows only the id.
/// </summary>
[System.Diagnostics.DebuggerDisplay ("{id}")]
public class Achievement {
	public string id = string.Empty;
	public int value;
	public bool claimed;
	public bool completed;
	public bool seen;
	public void Serialize(Message message) {
		// Five slots in fixed order: id, value, claimed, completed, seen. ParseFromMessage reads
		// them back in that same order.
		message.Add (this.id);
		message.Add (this.value);
		message.Add (this.claimed);
		message.Add (this.completed);
		message.Add (this.seen);
	}
	public void ParseFromMessage(Message message) {
		uint offset = 0;
		this.ParseFromMessage(message, ref offset);
	}
	public void ParseFromMessage(Message message, ref uint offset) {
		this.id = message.GetString(offset++);
		this.value = message.GetInt(offset++);
		this.claimed = message.GetBoolean(offset++);
		this.completed = message.GetBoolean(offset++);
		this.seen = message.GetBoolean(offset++);
	}
	public Persistence.DatabaseObject ToDatabaseObject() {
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
		dbObject.Set ("id", this.id);
		dbObject.Set ("value", this.value);
		dbObject.Set ("claimed", this.claimed);
		dbObject.Set ("completed", this.completed);
		dbObject.Set ("seen", this.seen);
		return dbObject;
	}
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
		// Missing keys fall back to an empty id, a zero value and false flags.
		this.id = dbObject.GetString ("id", string.Empty);
		this.value = dbObject.GetInt ("value", 0);
		this.claimed = dbObject.GetBool ("claimed", false);
		this.completed = dbObject.GetBool ("completed", false);
		this.seen = dbObject.GetBool ("seen", false);
	}
	public override bool Equals(object other) {
		Achievement o = other as Achievement;
		if (o == null)
			return false;
		// Every one of the five fields must match; string ids compare with string.Equals, which is
		// case-sensitive.
		return ((this.id.Equals(o.id) && this.value.Equals(o.value)) && (this.claimed.Equals(o.claimed) && this.completed.Equals(o.completed)) && this.seen.Equals(o.seen));
	}
	public override int GetHashCode() {
		int hash = 13;
		hash = (hash * 7) + this.id.GetHashCode();
		hash = (hash * 7) + this.value.GetHashCode();
		hash = (hash * 7) + this.claimed.GetHashCode();
		hash = (hash * 7) + this.completed.GetHashCode();
		hash = (hash * 7) + this.seen.GetHashCode();
		return hash;
	}
	public Achievement Copy() {
		Message message = Message.Create ("Achievement");
		this.Serialize (message);
		Achievement result = new Achievement ();
		uint offset = 0;
		result.ParseFromMessage (message, ref offset);
		return result;
	}
}
/// <summary>
/// Two flags for ranking rewards, taking two slots on the wire in the order unlocked, claimed.
/// </summary>
public class RankingRewards {
	public bool unlocked;
	public bool claimed;
	public void Serialize(Message message) {
		message.Add (this.unlocked);
		message.Add (this.claimed);
	}
	public void ParseFromMessage(Message message) {
		uint offset = 0;
		this.ParseFromMessage(message, ref offset);
	}
	public void ParseFromMessage(Message message, ref uint offset) {
		this.unlocked = message.GetBoolean(offset++);
		this.claimed = message.GetBoolean(offset++);
	}
	public Persistence.DatabaseObject ToDatabaseObject() {
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
		dbObject.Set ("unlocked", this.unlocked);
		dbObject.Set ("claimed", this.claimed);
		return dbObject;
	}
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
		this.unlocked = dbObject.GetBool ("unlocked", false);
		this.claimed = dbObject.GetBool ("claimed", false);
	}
	public override bool Equals(object other) {
		RankingRewards o = other as RankingRewards;
		if (o == null)
			return false;
		return ((this.unlocked.Equals(o.unlocked) && this.claimed.Equals(o.claimed)));
	}
	public override int GetHashCode() {
		int hash = 13;
		// Worked example: with unlocked true and claimed false, 13*7+1 gives 92, then 92*7+0 gives
		// 644, since bool hashes are 1 for true and 0 for false.
		hash = (hash * 7) + this.unlocked.GetHashCode();
		hash = (hash * 7) + this.claimed.GetHashCode();
		return hash;
	}
	public RankingRewards Copy() {
		Message message = Message.Create ("RankingRewards");
		this.Serialize (message);
		RankingRewards result = new RankingRewards ();
		uint offset = 0;
		result.ParseFromMessage (message, ref offset);
		return result;
	}
}
/// <summary>
/// Gacha record identified by a type string plus a guaranteed id and tier, written as three slots;
/// the debugger shows the type.
/// </summary>
[System.Diagnostics.DebuggerDisplay ("{type}")]
public class Gacha {
	public string type = string.Empty;
	public int guaranteed_id;
	public int guaranteed_tier;
	public void Serialize(Message message) {
		message.Add (this.type);
		message.Add (this.guaranteed_id);
		message.Add (this.guaranteed_tier);
	}
	public void ParseFromMessage(Message message) {
		uint offset = 0;
		this.ParseFromMessage(message, ref offset);
	}
	public void ParseFromMessage(Message message, ref uint offset) {
		this.type = message.GetString(offset++);
		this.guaranteed_id = message.GetInt(offset++);
		this.guaranteed_tier = message.GetInt(offset++);
	}
	public Persistence.DatabaseObject ToDatabaseObject() {
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
		dbObject.Set ("type", this.type);
		dbObject.Set ("guaranteed_id", this.guaranteed_id);
		dbObject.Set ("guaranteed_tier", this.guaranteed_tier);
		return dbObject;
	}
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
		// Absent keys yield an empty type and zeros.
		this.type = dbObject.GetString ("type", string.Empty);
		this.guaranteed_id = dbObject.GetInt ("guaranteed_id", 0);
		this.guaranteed_tier = dbObject.GetInt ("guaranteed_tier", 0);
	}
	public override bool Equals(object other) {
		Gacha o = other as Gacha;
		if (o == null)
			return false;
		return ((this.type.Equals(o.type) && this.guaranteed_id.Equals(o.guaranteed_id)) && this.guaranteed_tier.Equals(o.guaranteed_tier));
	}
	public override int GetHashCode() {
		int hash = 13;
		hash = (hash * 7) + this.type.GetHashCode();
		hash = (hash * 7) + this.guaranteed_id.GetHashCode();
		hash = (hash * 7) + this.guaranteed_tier.GetHashCode();
		return hash;
	}
	public Gacha Copy() {
		Message message = Message.Create ("Gacha");
		this.Serialize (message);
		Gacha result = new Gacha ();
		uint offset = 0;
		result.ParseFromMessage (message, ref offset);
		return result;
	}
}
/// <summary>
/// Guaranteed gacha state: a start time plus tier, id and image numbers, written as four slots.
/// </summary>
public class GuaranteedGacha {
	/// <summary>
	/// Set to the current UTC time at construction, so a new record carries its creation moment
	/// until a parse or load overwrites it.
	/// </summary>
	public System.DateTime started = System.DateTime.UtcNow;
	public int tier;
	public int id;
	public int image;
	public void Serialize(Message message) {
		// The start time travels as a string made by Common.StringDate.String and is turned back
		// by Common.StringDate.DateTime on read. The database path stores the DateTime value
		// itself.
		message.Add (Common.StringDate.String(this.started));
		message.Add (this.tier);
		message.Add (this.id);
		message.Add (this.image);
	}
	public void ParseFromMessage(Message message) {
		uint offset = 0;
		this.ParseFromMessage(message, ref offset);
	}
	public void ParseFromMessage(Message message, ref uint offset) {
		this.started = Common.StringDate.DateTime(message.GetString(offset++));
		this.tier = message.GetInt(offset++);
		this.id = message.GetInt(offset++);
		this.image = message.GetInt(offset++);
	}
	public Persistence.DatabaseObject ToDatabaseObject() {
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
		dbObject.Set ("started", this.started);
		dbObject.Set ("tier", this.tier);
		dbObject.Set ("id", this.id);
		dbObject.Set ("image", this.image);
		return dbObject;
	}
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
		// A missing started key falls back to the current UTC time rather than a fixed value.
		this.started = dbObject.GetDateTime ("started", System.DateTime.UtcNow);
		this.tier = dbObject.GetInt ("tier", 0);
		this.id = dbObject.GetInt ("id", 0);
		this.image = dbObject.GetInt ("image", 0);
	}
	public override bool Equals(object other) {
		GuaranteedGacha o = other as GuaranteedGacha;
		if (o == null)
			return false;
		// DateTime.Equals compares ticks, so started has to match to the tick for two records to
		// be equal.
		return ((this.started.Equals(o.started) && this.tier.Equals(o.tier)) && (this.id.Equals(o.id) && this.image.Equals(o.image)));
	}
	public override int GetHashCode() {
		int hash = 13;
		hash = (hash * 7) + this.started.GetHashCode();
		hash = (hash * 7) + this.tier.GetHashCode();
		hash = (hash * 7) + this.id.GetHashCode();
		hash = (hash * 7) + this.image.GetHashCode();
		return hash;
	}
	public GuaranteedGacha Copy() {
		Message message = Message.Create ("GuaranteedGacha");
		this.Serialize (message);
		GuaranteedGacha result = new GuaranteedGacha ();
		uint offset = 0;
		result.ParseFromMessage (message, ref offset);
		return result;
	}
}
/// <summary>
/// One player entry in a battle log: identity strings, rank, an optional army and a game mode.
/// </summary>
public class BattleLogPlayer {
	public string uid = string.Empty;
	public string name = string.Empty;
	public string avatar = string.Empty;
	public int rank;
	public string flag = string.Empty;
	public string clan_banner = string.Empty;
	public Army army;
	public string gameMode = string.Empty;
	public void Serialize(Message message) {
		message.Add (this.uid);
		message.Add (this.name);
		message.Add (this.avatar);
		message.Add (this.rank);
		message.Add (this.flag);
		message.Add (this.clan_banner);
		// Army presence is flagged with a bool slot before the army's inline fields, the same way
		// RankingEntry handles its profile.
		if (this.army != null) {
			message.Add (true);
			this.army.Serialize (message);
		} else {
			message.Add (false);
		}
		message.Add (this.gameMode);
	}
	public void ParseFromMessage(Message message) {
		uint offset = 0;
		this.ParseFromMessage(message, ref offset);
	}
	public void ParseFromMessage(Message message, ref uint offset) {
		this.uid = message.GetString(offset++);
		this.name = message.GetString(offset++);
		this.avatar = message.GetString(offset++);
		this.rank = message.GetInt(offset++);
		this.flag = message.GetString(offset++);
		this.clan_banner = message.GetString(offset++);
		// The game mode slot comes after the army. Army.ParseFromMessage must consume exactly the
		// slots Army.Serialize wrote, or gameMode is read from the wrong slot.
		if (message.GetBoolean(offset++)) {
			if (this.army == null)
				this.army = new Army ();
			this.army.ParseFromMessage(message, ref offset);
		}
		this.gameMode = message.GetString(offset++);
	}
	public Persistence.DatabaseObject ToDatabaseObject() {
		Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
		dbObject.Set ("uid", this.uid);
		dbObject.Set ("name", this.name);
		dbObject.Set ("avatar", this.avatar);
		dbObject.Set ("rank", this.rank);
		dbObject.Set ("flag", this.flag);
		dbObject.Set ("clan_banner", this.clan_banner);
		dbObject.Set("army_is_null", (this.army == null));
		if (this.army != null) {
					dbObject.Set ("army", this.army.ToDatabaseObject ());
		}
		dbObject.Set ("gameMode", this.gameMode);
		return dbObject;
	}
	public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
		this.uid = dbObject.GetString ("uid", string.Empty);
		this.name = dbObject.GetString ("name", string.Empty);
		this.avatar = dbObject.GetString ("avatar", string.Empty);
		this.rank = dbObject.GetInt ("rank", 0);
		this.flag = dbObject.GetString ("flag", string.Empty);
		this.clan_banner = dbObject.GetString ("clan_banner", string.Empty);
		bool? army_is_null = dbObject.GetBool ("army_is_null");
		// Same three-way rule as the ranking profile: an explicit null flag clears the army, a
		// stored army fills it, and with neither the army is left unchanged.
		if (army_is_null == true && army_is_null.HasValue) {
			if (this.army != null)
				this.army = null;
		} else if (dbObject.Contains("army")) {
			if (this.army == null)
				this.army = new Army ();
			this.army.FromDatabaseObject(dbObject.GetObject("army"));
		}
		this.gameMode = dbObject.GetString ("gameMode", string.Empty);
	}
	public override bool Equals(object other) {
		BattleLogPlayer o = other as BattleLogPlayer;
		if (o == null)
			return false;
		// Strings compare with case-sensitive string.Equals, and the army compares null-safely.
		return ((this.uid.Equals(o.uid) && this.name.Equals(o.name)) && (this.avatar.Equals(o.avatar) && this.rank.Equals(o.rank)) && (this.flag.Equals(o.flag) && this.clan_banner.Equals(o.clan_banner)) && (this.army == null ? o.army == null : this.army.Equals(o.army)) && this.gameMode.Equals(o.gameMode));
	}
	public override int GetHashCode() {
		int hash = 13;
		hash = (hash * 7) + this.uid.GetHashCode();
		hash = (hash * 7) + this.name.GetHashCode();
		hash = (hash * 7) + this.avatar.GetHashCode();
		hash = (hash * 7) + this.rank.GetHashCode();
		hash = (hash * 7) + this.flag.GetHashCode();
		hash = (hash * 7) + this.clan_banner.GetHashCode();
		hash = (hash * 7) + (this.army == null ? 0 : this.army.GetHashCode());
		hash = (hash * 7) + this.gameMode.GetHashCode();
		return hash;
	}
	public BattleLogPlayer Copy() {
		Message message = Message.Create ("BattleLogPlayer");
		this.Serialize (message);
		BattleLogPlayer result = new BattleLogPlayer ();
		uint offset = 0;
		result.ParseFromMessage (message, ref offset);
		return result;
	}
}
	/// <summary>
	/// One side of a battle: its players, the stars won, and two outcome flags.
	/// </summary>
	public class BattleLogTeam {
		public System.Collections.Generic.List<BattleLogPlayer> players = new System.Collections.Generic.List<BattleLogPlayer>();
		public int stars;
		public bool invokerDestroyed;
		public bool hasRetreated;
		public void Serialize(Message message) {
			// Layout: player count, each player's slots, then stars, invokerDestroyed and
			// hasRetreated. The three trailing fields sit at the right slot only once every player
			// has been read.
			message.Add (this.players == null ? 0 : ((int)this.players.Count()));
			if (this.players != null) {
				foreach (BattleLogPlayer i in this.players) {
					i.Serialize (message);
				}
			}
			message.Add (this.stars);
			message.Add (this.invokerDestroyed);
			message.Add (this.hasRetreated);
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			this.ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			int num_players = message.GetInt(offset++);
			if (this.players == null)
				this.players = new System.Collections.Generic.List<BattleLogPlayer>();
			else
				this.players.Clear();
			// As in RankingList, the list was just cleared, so every player here is a new object
			// appended in wire order.
			for (uint i = 0; i < (uint)num_players; i++) {
				BattleLogPlayer obj = null;
				if (this.players.Count > i)
					obj = this.players[(int)i];
				else {
					obj = new BattleLogPlayer ();
					this.players.Add(obj);
				}
				obj.ParseFromMessage(message, ref offset);
			}
			this.stars = message.GetInt(offset++);
			this.invokerDestroyed = message.GetBoolean(offset++);
			this.hasRetreated = message.GetBoolean(offset++);
		}
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			Persistence.DatabaseArray players = new Persistence.DatabaseArray();
			this.players.ForEach (delegate(BattleLogPlayer o) {
				players.Add (o.ToDatabaseObject ());
			});
			dbObject.Set ("players", players);
			dbObject.Set ("stars", this.stars);
			dbObject.Set ("invokerDestroyed", this.invokerDestroyed);
			dbObject.Set ("hasRetreated", this.hasRetreated);
			return dbObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			// Players from storage are appended to the existing list without clearing it first.
			Persistence.DatabaseArray players = dbObject.GetArray ("players");
			if (players != null) {
				for (int i = 0; i < players.Count (); i++) {
					BattleLogPlayer playersValue = new BattleLogPlayer ();
					playersValue.FromDatabaseObject(players.GetObject(i));
					this.players.Add (playersValue);
				}
			}
			// Missing team keys default to zero stars and false flags.
			this.stars = dbObject.GetInt ("stars", 0);
			this.invokerDestroyed = dbObject.GetBool ("invokerDestroyed", false);
			this.hasRetreated = dbObject.GetBool ("hasRetreated", false);
		}
		public override bool Equals(object other) {
			BattleLogTeam o = other as BattleLogTeam;
			if (o == null)
				return false;
			// Player order matters because SequenceEqual compares position by position.
			return (this.players.SequenceEqual (o.players) && this.stars.Equals(o.stars) && this.invokerDestroyed.Equals(o.invokerDestroyed) && this.hasRetreated.Equals(o.hasRetreated));
		}
		public override int GetHashCode() {
			int hash = 13;
			hash = (hash * 7) + this.players.GetHashCode();
			hash = (hash * 7) + this.stars.GetHashCode();
			hash = (hash * 7) + this.invokerDestroyed.GetHashCode();
			hash = (hash * 7) + this.hasRetreated.GetHashCode();
			return hash;
		}
		public BattleLogTeam Copy() {
			Message message = Message.Create ("BattleLogTeam");
			this.Serialize (message);
			BattleLogTeam result = new BattleLogTeam ();
			uint offset = 0;
			result.ParseFromMessage (message, ref offset);
			return result;
		}
	}
	/// <summary>
	/// Full battle log: the teams plus start and finish times, both set to the construction time in
	/// UTC.
	/// </summary>
	public class BattleLog {
		public System.Collections.Generic.List<BattleLogTeam> teams = new System.Collections.Generic.List<BattleLogTeam>();
		public System.DateTime started = System.DateTime.UtcNow;
		public System.DateTime finished = System.DateTime.UtcNow;
		public void Serialize(Message message) {
			// Three nesting levels share one offset: the team count, then for each team its player
			// count, players and team fields, then the two time strings at the end.
			message.Add (this.teams == null ? 0 : ((int)this.teams.Count()));
			if (this.teams != null) {
				foreach (BattleLogTeam i in this.teams) {
					i.Serialize (message);
				}
			}
			message.Add (Common.StringDate.String(this.started));
			message.Add (Common.StringDate.String(this.finished));
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			this.ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			int num_teams = message.GetInt(offset++);
			if (this.teams == null)
				this.teams = new System.Collections.Generic.List<BattleLogTeam>();
			else
				this.teams.Clear();
			// Each team is a fresh object because the list was cleared above; each team parses its
			// own players before the loop moves on.
			for (uint i = 0; i < (uint)num_teams; i++) {
				BattleLogTeam obj = null;
				if (this.teams.Count > i)
					obj = this.teams[(int)i];
				else {
					obj = new BattleLogTeam ();
					this.teams.Add(obj);
				}
				obj.ParseFromMessage(message, ref offset);
			}
			// The times are read only after all teams, so any change to the team or player layout
			// shifts these reads.
			this.started = Common.StringDate.DateTime(message.GetString(offset++));
			this.finished = Common.StringDate.DateTime(message.GetString(offset++));
		}
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			Persistence.DatabaseArray teams = new Persistence.DatabaseArray();
			this.teams.ForEach (delegate(BattleLogTeam o) {
				teams.Add (o.ToDatabaseObject ());
			});
			dbObject.Set ("teams", teams);
			dbObject.Set ("started", this.started);
			dbObject.Set ("finished", this.finished);
			return dbObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			// Teams are appended to the current list, and missing times fall back to the current
			// UTC time.
			Persistence.DatabaseArray teams = dbObject.GetArray ("teams");
			if (teams != null) {
				for (int i = 0; i < teams.Count (); i++) {
					BattleLogTeam teamsValue = new BattleLogTeam ();
					teamsValue.FromDatabaseObject(teams.GetObject(i));
					this.teams.Add (teamsValue);
				}
			}
			this.started = dbObject.GetDateTime ("started", System.DateTime.UtcNow);
			this.finished = dbObject.GetDateTime ("finished", System.DateTime.UtcNow);
		}
		public override bool Equals(object other) {
			BattleLog o = other as BattleLog;
			if (o == null)
				return false;
			// Equal only when the teams match in order and both timestamps match to the tick.
			return (this.teams.SequenceEqual (o.teams) && this.started.Equals(o.started) && this.finished.Equals(o.finished));
		}
		public override int GetHashCode() {
			int hash = 13;
			hash = (hash * 7) + this.teams.GetHashCode();
			hash = (hash * 7) + this.started.GetHashCode();
			hash = (hash * 7) + this.finished.GetHashCode();
			return hash;
		}
		public BattleLog Copy() {
			// The whole tree round-trips, so the teams, players and armies in the copy are rebuilt
			// from the message rather than shared with the source.
			Message message = Message.Create ("BattleLog");
			this.Serialize (message);
			BattleLog result = new BattleLog ();
			uint offset = 0;
			result.ParseFromMessage (message, ref offset);
			return result;
		}
	}
}
