/*
 * Holds a player's profile state and converts it between three forms: a positional Message for
 * transport, a keyed DatabaseObject for storage, and the in-memory object itself. Serialize and
 * ParseFromMessage must walk the fields in exactly the same order, because the message carries
 * values by position only. Each list is preceded by its count, and each optional sub-object by a
 * true/false presence flag. ToDatabaseObject and FromDatabaseObject use named keys instead, so
 * order does not matter there, but key spellings must match on both sides. Copy builds a deep copy
 * by running the profile through Serialize and then ParseFromMessage, and two helper queries
 * derive unit collections from the lists.
 */
using ServiceMessages;
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence;
using Common;

namespace ServiceMessages
{
	/// <summary>
	/// The debugger summary reads device_id and three members of pub, so those parts only show
	/// values while pub is set.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{device_id} pub[{pub.id} ({pub.username} UID:{pub.usercode})]")]
	public class PlayerProfileData 
	{
		/// <summary>
		/// Optional sub-object that starts null. Both Serialize and ToDatabaseObject record whether
		/// it is present before writing its contents.
		/// </summary>
		public PublicProfile pub;
		public int stars;
		/// <summary>
		/// Optional in the same way as pub, with its own presence flag in the message and an
		/// accumulatedScore_is_null key in the database record.
		/// </summary>
		public AccumulatedScore accumulatedScore;
		public int numBattles;
		public int currentArmy;
		public UnitUpgrade unit_upgrade;
		public int gems;
		public bool xp_level_up;
		public int xp_level_up_nlevels;
		
		/// <summary>
		/// Added to the message as a float and read back with GetFloat; Equals compares it exactly,
		/// with no tolerance.
		/// </summary>
		public float gacha_probability;
		
		public int unlock_preset;
		public int gacha_unlocker_throws;
		public GuaranteedGacha guaranteed_box;
		public int season;
		public bool new_season;
		public int last_season_rank;
		public int initial_season_rank;
		public int numSessions;
		public bool has_purchased;
		/// <summary>
		/// When this is null, AllAvailableUnits adds no sponsored units even if includeSponsored is
		/// true.
		/// </summary>
		public SponsoredHeroes sponsored; // can be null 

		/// <summary>
		/// String fields start as empty strings rather than null. Equals and GetHashCode call
		/// methods on them directly, so they need a non-null value there. FromDatabaseObject falls
		/// back to string.Empty when a key is missing.
		/// </summary>
		public string device_id = string.Empty;
		public string facebook_id = string.Empty;
		public string gameservice_id = string.Empty;

		/// <summary>
		/// Every list starts empty rather than null. ToDatabaseObject and FromDatabaseObject call
		/// ForEach and Add on these lists without a null check, so they rely on this. Serialize and
		/// ParseFromMessage accept a null list and treat it as empty.
		/// </summary>
		public List<RankingRewards> ranking_rewards = new List<RankingRewards>();
		public List<Army> armies = new List<Army>();
		public List<Unit> units = new List<Unit>();
		public List<Unit> totem_units = new List<Unit>();
		/// <summary>
		/// Internal rather than public, yet it is written to and read from both the message and the
		/// database exactly like the other unit lists.
		/// </summary>
		internal List<Unit> disabled_units = new List<Unit>();
		public List<Material> materials = new List<Material>();
		public List<Token> tokens = new List<Token>();
		public List<Gacha> gachas = new List<Gacha>();
		/// <summary>
		/// Set to the time of construction; FromDatabaseObject uses the same current-UTC fallback
		/// when this key is missing.
		/// </summary>
		public DateTime last_free_gacha = DateTime.UtcNow;
		public List<QuestProgress> quests = new List<QuestProgress>();
		public List<Achievement> achievements = new List<Achievement>();
		public List<string> questRegister = new List<string>();
		public List<string> read_feeds = new List<string>();
		public string timestamp = string.Empty;
		public DateTime last_purchase = DateTime.UtcNow;
		public List<string> completed_tutorials = new List<string>();
		public string notification_token = string.Empty;
		public string server_version = string.Empty;
		public List<string> patches = new List<string>();
		public List<string> devices = new List<string>();
		/// <summary>
		/// A newly constructed profile starts these three check times at DateTime.MinValue.
		/// </summary>
		public DateTime last_inbox_check = DateTime.MinValue;
		public DateTime last_clan_inbox_check = DateTime.MinValue;
		public DateTime last_chat_check = DateTime.MinValue;
		public DateTime last_sucessful_login = DateTime.UtcNow;
		public List<string> clanRequests = new List<string>();
		public List<string> dismissed_global_messages = new List<string>();
		public List<CampaignBattle> campaignBattles = new List<CampaignBattle>();
		/// <summary>
		/// All defaults come from the field initialisers; optional sub-objects stay null until a
		/// parse or load fills them.
		/// </summary>
		public PlayerProfileData()
		{
		}


		#region Serialize/Deserialize

		/// <summary>
		/// Add the current instance to a GameProto Message
		/// </summary>
		/// <param name="message">Message: GameProto message</param>
		public void Serialize(Message message)
		{
			// The order of the Add calls below is the wire format. ParseFromMessage reads values
			// back by position, so inserting, removing or reordering a field here must be mirrored
			// there at the same place; otherwise every later value is read from the wrong slot.
			message.Add(device_id);
			message.Add(facebook_id);
			message.Add(gameservice_id);
			// A true flag is followed by the sub-object's own values, and a false flag by nothing.
			// That flag is how ParseFromMessage knows whether to read a PublicProfile at this
			// point.
			if(pub != null)
			{
				message.Add(true);
				pub.Serialize(message);
			}else{
				message.Add(false);
			}
			message.Add(stars);
			// Lists are written as a count followed by the items. A null list writes a count of 0
			// and no items, so on the wire it looks the same as an empty list and comes back as an
			// empty list. For example, two rewards give the value 2, then the first reward's
			// values, then the second's.
			message.Add(ranking_rewards == null ? 0 : ranking_rewards.Count());
			if(ranking_rewards != null)
			{
				foreach(RankingRewards o in ranking_rewards)
				{
					o.Serialize(message);
				}
			}
			// accumulatedScore uses the same flag-then-contents pattern as pub, at this fixed
			// position after the ranking rewards.
			if(accumulatedScore != null)
			{
				message.Add(true);
				accumulatedScore.Serialize(message);
			}else{
				message.Add(false);
			}
			message.Add(numBattles);
			message.Add(currentArmy);
			message.Add(armies == null ? 0 : armies.Count());
			if(armies != null)
			{
				foreach(Army o in armies)
				{
					o.Serialize(message);
				}
			}
			message.Add(units == null ? 0 : units.Count());
			if(units != null)
			{
				foreach(Unit o in units)
				{
					o.Serialize(message);
				}
			}
			message.Add(totem_units == null ? 0 : totem_units.Count());
			if(totem_units != null)
			{
				foreach(Unit o in totem_units)
				{
					o.Serialize(message);
				}
			}
			// disabled_units is sent even though it is internal, so both ends must expect this
			// count and its units at this position.
			message.Add(disabled_units == null ? 0 : disabled_units.Count());
			if(disabled_units != null)
			{
				foreach(Unit o in disabled_units)
				{
					o.Serialize(message);
				}
			}
			// Presence flag for unit_upgrade, placed after all four unit lists; ParseFromMessage
			// checks it at the same point.
			if(unit_upgrade != null)
			{
				message.Add(true);
				unit_upgrade.Serialize(message);
			}else{
				message.Add(false);
			}
			message.Add(gems);
			message.Add(materials == null ? 0 : materials.Count());
			if(materials != null)
			{
				foreach(Material o in materials)
				{
					o.Serialize(message);
				}
			}
			message.Add(tokens == null ? 0 : tokens.Count());
			if(tokens != null)
			{
				foreach(Token o in tokens)
				{
					o.Serialize(message);
				}
			}
			message.Add(xp_level_up);
			message.Add(xp_level_up_nlevels);
			message.Add(gachas == null ? 0 : gachas.Count());
			if(gachas != null)
			{
				foreach(Gacha o in gachas)
				{
					o.Serialize(message);
				}
			}
			// Dates are turned into strings with StringDate.String before being added.
			// ParseFromMessage converts them back with StringDate.DateTime, so the two helpers
			// must agree on the text form.
			message.Add(StringDate.String(last_free_gacha));
			message.Add(gacha_probability);
			message.Add(unlock_preset);
			message.Add(gacha_unlocker_throws);
			// guaranteed_box uses the same presence-flag pattern, placed after the gacha scalars.
			if(guaranteed_box != null)
			{
				message.Add(true);
				guaranteed_box.Serialize(message);
			}else{
				message.Add(false);
			}
			message.Add(season);
			message.Add(new_season);
			message.Add(last_season_rank);
			message.Add(initial_season_rank);
			message.Add(quests == null ? 0 : quests.Count());
			if(quests != null)
			{
				foreach(QuestProgress o in quests)
				{
					o.Serialize(message);
				}
			}
			message.Add(achievements == null ? 0 : achievements.Count());
			if(achievements != null)
			{
				foreach(Achievement o in achievements)
				{
					o.Serialize(message);
				}
			}
			message.Add(questRegister == null ? 0 : questRegister.Count());
			if(questRegister != null)
			{
				// String lists write each entry as a single value after the count. Object lists
				// differ: each of their items writes several values through its own Serialize.
				foreach(string o in questRegister)
				{
					message.Add(o);
				}
			}
			message.Add(read_feeds == null ? 0 : read_feeds.Count());
			if(read_feeds != null)
			{
				foreach(string o in read_feeds)
				{
					message.Add(o);
				}
			}
			// timestamp is sent as a plain string as it stands, not through StringDate like the
			// DateTime fields.
			message.Add(timestamp);
			message.Add(numSessions);
			message.Add(has_purchased);
			message.Add(StringDate.String(last_purchase));
			message.Add(completed_tutorials == null ? 0 : completed_tutorials.Count());
			if(completed_tutorials != null)
			{
				foreach(string o in completed_tutorials)
				{
					message.Add(o);
				}
			}
			message.Add(notification_token);
			// sponsored is the last optional sub-object in the message and uses the same presence
			// flag.
			if(sponsored != null)
			{
				message.Add(true);
				sponsored.Serialize(message);
			}else{
				message.Add(false);
			}
			message.Add(server_version);
			message.Add(patches == null ? 0 : patches.Count());
			if(patches != null)
			{
				foreach(string o in patches)
				{
					message.Add(o);
				}
			}
			message.Add(devices == null ? 0 : devices.Count());
			if(devices != null)
			{
				foreach(string o in devices)
				{
					message.Add(o);
				}
			}
			message.Add(StringDate.String(last_inbox_check));
			message.Add(StringDate.String(last_clan_inbox_check));
			message.Add(StringDate.String(last_chat_check));
			message.Add(StringDate.String(last_sucessful_login));
			message.Add(clanRequests == null ? 0 : clanRequests.Count());
			if(clanRequests != null)
			{
				foreach(string o in clanRequests)
				{
					message.Add(o);
				}
			}
			message.Add(dismissed_global_messages == null ? 0 : dismissed_global_messages.Count());
			if(dismissed_global_messages != null)
			{
				foreach(string o in dismissed_global_messages)
				{
					message.Add(o);
				}
			}
			// campaignBattles is written last. Anything added after it must also be read after the
			// campaignBattles loop in ParseFromMessage.
			message.Add(campaignBattles == null ? 0 : campaignBattles.Count());
			if(campaignBattles != null)
			{
				foreach(CampaignBattle o in campaignBattles)
				{
					o.Serialize(message);
				}
			}
		}

		/// <summary>
		/// Convenience entry for a message that holds only this profile: reading starts at position
		/// 0 and the final position is discarded.
		/// </summary>
		public void ParseFromMessage(Message message)
		{
			uint offset = 0;
			this.ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Takes the elements received from a GameProto Message and copies them to the current instance
		/// </summary>
		/// <param name="message">Message: GameProto message</param>
		public void ParseFromMessage(Message message, ref uint offset)
		{
			// offset works as both input and output. It starts at this profile's first value and,
			// on return, points just past its last value, so a caller can keep reading later data
			// from the same message. Each direct read advances it by one through offset++, and
			// each nested ParseFromMessage advances it by however many values that item consumes.
			device_id = message.GetString(offset++);
			facebook_id = message.GetString(offset++);
			gameservice_id = message.GetString(offset++);
			// When the presence flag is false, nothing is read for pub and the field keeps
			// whatever it held before the call. When it is true, an existing PublicProfile is
			// refilled in place, or a new one is created first.
			if(message.GetBoolean(offset++))
			{
				if(this.pub == null)
				{
					this.pub = new PublicProfile();
				}
				this.pub.ParseFromMessage(message, ref offset);
			}
			stars = message.GetInt(offset++);
			// The count is read before the list is emptied, and the items that follow are rebuilt
			// in message order.
			int ranking_rewardsCount = message.GetInt(offset++);
			if(ranking_rewards == null){
				ranking_rewards = new List<RankingRewards>();
			}else{
				ranking_rewards.Clear();
			}
			// i is a uint and the count an int, so C# compares them as long values. A count of 0,
			// or any negative count, runs no iterations and leaves the list empty. Because the
			// list was just cleared, each pass appends a new RankingRewards, which then reads its
			// own values and moves offset past them.
			for(uint i = 0; i < ranking_rewardsCount; i++)
			{
				RankingRewards o = default(RankingRewards);
				if(ranking_rewards.Count > i)
				{
					o = ranking_rewards[(int) i];
				}else{
					o = new RankingRewards();
					ranking_rewards.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			// Mirrors the accumulatedScore flag written by Serialize; a false flag leaves the
			// current value untouched.
			if(message.GetBoolean(offset++))
			{
				if(this.accumulatedScore == null)
				{
					this.accumulatedScore = new AccumulatedScore();
				}
				this.accumulatedScore.ParseFromMessage(message, ref offset);
			}
			numBattles = message.GetInt(offset++);
			currentArmy = message.GetInt(offset++);
			int armiesCount = message.GetInt(offset++);
			if(armies == null){
				armies = new List<Army>();
			}else{
				armies.Clear();
			}
			for(uint i = 0; i < armiesCount; i++)
			{
				Army o = default(Army);
				if(armies.Count > i)
				{
					o = armies[(int) i];
				}else{
					o = new Army();
					armies.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			// The unit lists are read in the order units, totem_units, disabled_units, which is
			// the same order Serialize wrote them.
			int unitsCount = message.GetInt(offset++);
			if(units == null){
				units = new List<Unit>();
			}else{
				units.Clear();
			}
			for(uint i = 0; i < unitsCount; i++)
			{
				Unit o = default(Unit);
				if(units.Count > i)
				{
					o = units[(int) i];
				}else{
					o = new Unit();
					units.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			int totem_unitsCount = message.GetInt(offset++);
			if(totem_units == null){
				totem_units = new List<Unit>();
			}else{
				totem_units.Clear();
			}
			for(uint i = 0; i < totem_unitsCount; i++)
			{
				Unit o = default(Unit);
				if(totem_units.Count > i)
				{
					o = totem_units[(int) i];
				}else{
					o = new Unit();
					totem_units.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			int disabled_unitsCount = message.GetInt(offset++);
			if(disabled_units == null){
				disabled_units = new List<Unit>();
			}else{
				disabled_units.Clear();
			}
			for(uint i = 0; i < disabled_unitsCount; i++)
			{
				Unit o = default(Unit);
				if(disabled_units.Count > i)
				{
					o = disabled_units[(int) i];
				}else{
					o = new Unit();
					disabled_units.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			// unit_upgrade comes after the three unit lists, matching its position in Serialize.
			if(message.GetBoolean(offset++))
			{
				if(this.unit_upgrade == null)
				{
					this.unit_upgrade = new UnitUpgrade();
				}
				this.unit_upgrade.ParseFromMessage(message, ref offset);
			}
			gems = message.GetInt(offset++);
			int materialsCount = message.GetInt(offset++);
			if(materials == null){
				materials = new List<Material>();
			}else{
				materials.Clear();
			}
			for(uint i = 0; i < materialsCount; i++)
			{
				Material o = default(Material);
				if(materials.Count > i)
				{
					o = materials[(int) i];
				}else{
					o = new Material();
					materials.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			int tokensCount = message.GetInt(offset++);
			if(tokens == null){
				tokens = new List<Token>();
			}else{
				tokens.Clear();
			}
			for(uint i = 0; i < tokensCount; i++)
			{
				Token o = default(Token);
				if(tokens.Count > i)
				{
					o = tokens[(int) i];
				}else{
					o = new Token();
					tokens.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			// These two values sit between the tokens list and the gachas count in the message, so
			// they must be read exactly here.
			xp_level_up = message.GetBoolean(offset++);
			xp_level_up_nlevels = message.GetInt(offset++);
			int gachasCount = message.GetInt(offset++);
			if(gachas == null){
				gachas = new List<Gacha>();
			}else{
				gachas.Clear();
			}
			for(uint i = 0; i < gachasCount; i++)
			{
				Gacha o = default(Gacha);
				if(gachas.Count > i)
				{
					o = gachas[(int) i];
				}else{
					o = new Gacha();
					gachas.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			// Read as a string and converted back with StringDate.DateTime, mirroring the
			// StringDate.String call in Serialize.
			last_free_gacha = StringDate.DateTime(message.GetString(offset++));
			gacha_probability = message.GetFloat(offset++);
			unlock_preset = message.GetInt(offset++);
			gacha_unlocker_throws = message.GetInt(offset++);
			// A false flag leaves any existing guaranteed_box in place; a true flag refills it or
			// creates it first.
			if(message.GetBoolean(offset++))
			{
				if(this.guaranteed_box == null)
				{
					this.guaranteed_box = new GuaranteedGacha();
				}
				this.guaranteed_box.ParseFromMessage(message, ref offset);
			}
			season = message.GetInt(offset++);
			new_season = message.GetBoolean(offset++);
			last_season_rank = message.GetInt(offset++);
			initial_season_rank = message.GetInt(offset++);
			int questsCount = message.GetInt(offset++);
			if(quests == null){
				quests = new List<QuestProgress>();
			}else{
				quests.Clear();
			}
			for(uint i = 0; i < questsCount; i++)
			{
				QuestProgress o = default(QuestProgress);
				if(quests.Count > i)
				{
					o = quests[(int) i];
				}else{
					o = new QuestProgress();
					quests.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			int achievementsCount = message.GetInt(offset++);
			if(achievements == null){
				achievements = new List<Achievement>();
			}else{
				achievements.Clear();
			}
			for(uint i = 0; i < achievementsCount; i++)
			{
				Achievement o = default(Achievement);
				if(achievements.Count > i)
				{
					o = achievements[(int) i];
				}else{
					o = new Achievement();
					achievements.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
			int questRegisterCount = message.GetInt(offset++);
			if(questRegister == null){
				questRegister = new List<string>();
			}else{
				questRegister.Clear();
			}
			// String lists consume one value per entry. Since the list was just cleared, every
			// entry is appended in message order.
			for(uint i = 0; i < questRegisterCount; i++)
			{
				if(questRegister.Count > i)
				{
					questRegister[(int) i] = message.GetString(offset++);
				}else{
					questRegister.Add(message.GetString(offset++));
				}
			}
			int read_feedsCount = message.GetInt(offset++);
			if(read_feeds == null){
				read_feeds = new List<string>();
			}else{
				read_feeds.Clear();
			}
			for(uint i = 0; i < read_feedsCount; i++)
			{
				if(read_feeds.Count > i)
				{
					read_feeds[(int) i] = message.GetString(offset++);
				}else{
					read_feeds.Add(message.GetString(offset++));
				}
			}
			// Read as a plain string, matching how Serialize wrote timestamp without a date
			// conversion.
			timestamp = message.GetString(offset++);
			numSessions = message.GetInt(offset++);
			has_purchased = message.GetBoolean(offset++);
			last_purchase = StringDate.DateTime(message.GetString(offset++));
			int completed_tutorialsCount = message.GetInt(offset++);
			if(completed_tutorials == null){
				completed_tutorials = new List<string>();
			}else{
				completed_tutorials.Clear();
			}
			for(uint i = 0; i < completed_tutorialsCount; i++)
			{
				if(completed_tutorials.Count > i)
				{
					completed_tutorials[(int) i] = message.GetString(offset++);
				}else{
					completed_tutorials.Add(message.GetString(offset++));
				}
			}
			notification_token = message.GetString(offset++);
			// Same presence-flag handling as the other optional sub-objects; a false flag does not
			// reset sponsored.
			if(message.GetBoolean(offset++))
			{
				if(this.sponsored == null)
				{
					this.sponsored = new SponsoredHeroes();
				}
				this.sponsored.ParseFromMessage(message, ref offset);
			}
			server_version = message.GetString(offset++);
			int patchesCount = message.GetInt(offset++);
			if(patches == null){
				patches = new List<string>();
			}else{
				patches.Clear();
			}
			for(uint i = 0; i < patchesCount; i++)
			{
				if(patches.Count > i)
				{
					patches[(int) i] = message.GetString(offset++);
				}else{
					patches.Add(message.GetString(offset++));
				}
			}
			int devicesCount = message.GetInt(offset++);
			if(devices == null){
				devices = new List<string>();
			}else{
				devices.Clear();
			}
			for(uint i = 0; i < devicesCount; i++)
			{
				if(devices.Count > i)
				{
					devices[(int) i] = message.GetString(offset++);
				}else{
					devices.Add(message.GetString(offset++));
				}
			}
			// The four check times are read in the same order Serialize wrote them; swapping two
			// would silently exchange their values.
			last_inbox_check = StringDate.DateTime(message.GetString(offset++));
			last_clan_inbox_check = StringDate.DateTime(message.GetString(offset++));
			last_chat_check = StringDate.DateTime(message.GetString(offset++));
			last_sucessful_login = StringDate.DateTime(message.GetString(offset++));
			int clanRequestsCount = message.GetInt(offset++);
			if(clanRequests == null){
				clanRequests = new List<string>();
			}else{
				clanRequests.Clear();
			}
			for(uint i = 0; i < clanRequestsCount; i++)
			{
				if(clanRequests.Count > i)
				{
					clanRequests[(int) i] = message.GetString(offset++);
				}else{
					clanRequests.Add(message.GetString(offset++));
				}
			}
			int dismissed_global_messagesCount = message.GetInt(offset++);
			if(dismissed_global_messages == null){
				dismissed_global_messages = new List<string>();
			}else{
				dismissed_global_messages.Clear();
			}
			for(uint i = 0; i < dismissed_global_messagesCount; i++)
			{
				if(dismissed_global_messages.Count > i)
				{
					dismissed_global_messages[(int) i] = message.GetString(offset++);
				}else{
					dismissed_global_messages.Add(message.GetString(offset++));
				}
			}
			// Last block read. After it, offset sits just past the profile, matching the end of
			// Serialize.
			int campaignBattlesCount = message.GetInt(offset++);
			if(campaignBattles == null){
				campaignBattles = new List<CampaignBattle>();
			}else{
				campaignBattles.Clear();
			}
			for(uint i = 0; i < campaignBattlesCount; i++)
			{
				CampaignBattle o = default(CampaignBattle);
				if(campaignBattles.Count > i)
				{
					o = campaignBattles[(int) i];
				}else{
					o = new CampaignBattle();
					campaignBattles.Add(o);
				}
				o.ParseFromMessage(message, ref offset);
			}
		}

		#region Database

		/// <summary>
		/// Builds a keyed record whose key names are the field names. FromDatabaseObject reads the
		/// same keys back, so renaming a key on one side only loses that value on load. Each
		/// optional sub-object also gets a boolean key with an _is_null suffix, and each list
		/// becomes a DatabaseArray of nested records or plain strings. Lists are walked with
		/// ForEach and no null check, so every list field must be non-null when this runs.
		/// </summary>
		public DatabaseObject ToDatabaseObject()
		{
			DatabaseObject dbObject = new DatabaseObject();
			dbObject.Set("device_id", this.device_id);
			dbObject.Set("facebook_id", this.facebook_id);
			dbObject.Set("gameservice_id", this.gameservice_id);
			// Storing pub_is_null as true lets FromDatabaseObject clear pub explicitly. Without
			// the flag it could only leave pub untouched when the pub key is absent.
			dbObject.Set("pub_is_null", pub == null);
			if(pub != null)
			{
				dbObject.Set("pub", pub.ToDatabaseObject());
			}
			dbObject.Set("stars", this.stars);
			// This local DatabaseArray has the same name as the field. this.ranking_rewards is the
			// source list, while the bare name inside the lambda is the new array.
			DatabaseArray ranking_rewards = new DatabaseArray();
			this.ranking_rewards.ForEach((RankingRewards o) => ranking_rewards.Add(o.ToDatabaseObject()));
			dbObject.Set("ranking_rewards", ranking_rewards);
			dbObject.Set("accumulatedScore_is_null", accumulatedScore == null);
			if(accumulatedScore != null)
			{
				dbObject.Set("accumulatedScore", accumulatedScore.ToDatabaseObject());
			}
			dbObject.Set("numBattles", this.numBattles);
			dbObject.Set("currentArmy", this.currentArmy);
			DatabaseArray armies = new DatabaseArray();
			this.armies.ForEach((Army o) => armies.Add(o.ToDatabaseObject()));
			dbObject.Set("armies", armies);
			DatabaseArray units = new DatabaseArray();
			this.units.ForEach((Unit o) => units.Add(o.ToDatabaseObject()));
			dbObject.Set("units", units);
			DatabaseArray totem_units = new DatabaseArray();
			this.totem_units.ForEach((Unit o) => totem_units.Add(o.ToDatabaseObject()));
			dbObject.Set("totem_units", totem_units);
			DatabaseArray disabled_units = new DatabaseArray();
			this.disabled_units.ForEach((Unit o) => disabled_units.Add(o.ToDatabaseObject()));
			dbObject.Set("disabled_units", disabled_units);
			dbObject.Set("unit_upgrade_is_null", unit_upgrade == null);
			if(unit_upgrade != null)
			{
				dbObject.Set("unit_upgrade", unit_upgrade.ToDatabaseObject());
			}
			dbObject.Set("gems", this.gems);
			DatabaseArray materials = new DatabaseArray();
			this.materials.ForEach((Material o) => materials.Add(o.ToDatabaseObject()));
			dbObject.Set("materials", materials);
			DatabaseArray tokens = new DatabaseArray();
			this.tokens.ForEach((Token o) => tokens.Add(o.ToDatabaseObject()));
			dbObject.Set("tokens", tokens);
			dbObject.Set("xp_level_up", this.xp_level_up);
			dbObject.Set("xp_level_up_nlevels", this.xp_level_up_nlevels);
			DatabaseArray gachas = new DatabaseArray();
			this.gachas.ForEach((Gacha o) => gachas.Add(o.ToDatabaseObject()));
			dbObject.Set("gachas", gachas);
			// Dates are stored as DateTime values directly here, not converted through StringDate
			// as in the message form.
			dbObject.Set("last_free_gacha", this.last_free_gacha);
			dbObject.Set("gacha_probability", this.gacha_probability);
			dbObject.Set("unlock_preset", this.unlock_preset);
			dbObject.Set("gacha_unlocker_throws", this.gacha_unlocker_throws);
			dbObject.Set("guaranteed_box_is_null", guaranteed_box == null);
			if(guaranteed_box != null)
			{
				dbObject.Set("guaranteed_box", guaranteed_box.ToDatabaseObject());
			}
			dbObject.Set("season", this.season);
			dbObject.Set("new_season", this.new_season);
			dbObject.Set("last_season_rank", this.last_season_rank);
			dbObject.Set("initial_season_rank", this.initial_season_rank);
			DatabaseArray quests = new DatabaseArray();
			this.quests.ForEach((QuestProgress o) => quests.Add(o.ToDatabaseObject()));
			dbObject.Set("quests", quests);
			DatabaseArray achievements = new DatabaseArray();
			this.achievements.ForEach((Achievement o) => achievements.Add(o.ToDatabaseObject()));
			dbObject.Set("achievements", achievements);
			DatabaseArray questRegister = new DatabaseArray();
			// String lists are copied entry by entry as plain strings, not as nested records.
			this.questRegister.ForEach((string o) => questRegister.Add(o));
			dbObject.Set("questRegister", questRegister);
			DatabaseArray read_feeds = new DatabaseArray();
			this.read_feeds.ForEach((string o) => read_feeds.Add(o));
			dbObject.Set("read_feeds", read_feeds);
			dbObject.Set("timestamp", this.timestamp);
			dbObject.Set("numSessions", this.numSessions);
			dbObject.Set("has_purchased", this.has_purchased);
			dbObject.Set("last_purchase", this.last_purchase);
			DatabaseArray completed_tutorials = new DatabaseArray();
			this.completed_tutorials.ForEach((string o) => completed_tutorials.Add(o));
			dbObject.Set("completed_tutorials", completed_tutorials);
			dbObject.Set("notification_token", this.notification_token);
			dbObject.Set("sponsored_is_null", sponsored == null);
			if(sponsored != null)
			{
				dbObject.Set("sponsored", sponsored.ToDatabaseObject());
			}
			dbObject.Set("server_version", this.server_version);
			DatabaseArray patches = new DatabaseArray();
			this.patches.ForEach((string o) => patches.Add(o));
			dbObject.Set("patches", patches);
			DatabaseArray devices = new DatabaseArray();
			this.devices.ForEach((string o) => devices.Add(o));
			dbObject.Set("devices", devices);
			dbObject.Set("last_inbox_check", this.last_inbox_check);
			dbObject.Set("last_clan_inbox_check", this.last_clan_inbox_check);
			dbObject.Set("last_chat_check", this.last_chat_check);
			dbObject.Set("last_sucessful_login", this.last_sucessful_login);
			DatabaseArray clanRequests = new DatabaseArray();
			this.clanRequests.ForEach((string o) => clanRequests.Add(o));
			dbObject.Set("clanRequests", clanRequests);
			DatabaseArray dismissed_global_messages = new DatabaseArray();
			this.dismissed_global_messages.ForEach((string o) => dismissed_global_messages.Add(o));
			dbObject.Set("dismissed_global_messages", dismissed_global_messages);
			DatabaseArray campaignBattles = new DatabaseArray();
			this.campaignBattles.ForEach((CampaignBattle o) => campaignBattles.Add(o.ToDatabaseObject()));
			dbObject.Set("campaignBattles", campaignBattles);
			
			return dbObject;
		}
		
		/// <summary>
		/// Fills this instance from a record made by ToDatabaseObject. Missing scalars take the
		/// default given in each Get call, such as 0, false, string.Empty or the current UTC time.
		/// List items are appended to the existing lists without clearing them first: loading into
		/// a fresh instance yields exactly the stored items, while loading into a populated one
		/// adds to what is there. A missing array key leaves that list unchanged.
		/// </summary>
		public void FromDatabaseObject(DatabaseObject dbObject)
		{
			this.device_id = dbObject.GetString("device_id", string.Empty);
			this.facebook_id = dbObject.GetString("facebook_id", string.Empty);
			this.gameservice_id = dbObject.GetString("gameservice_id", string.Empty);
			// GetBool without a default returns a nullable value, and ?? false treats a missing
			// flag as false. There are three outcomes. A true flag sets pub to null. Otherwise, a
			// stored pub record is loaded into the existing PublicProfile or a new one. With
			// neither key present, pub is left as it was.
			if(dbObject.GetBool("pub_is_null") ?? false)
			{
				if(this.pub != null)
				{
					this.pub = null;
				}
			}else if(dbObject.Contains("pub"))
			{
				if(this.pub == null)
				{
					this.pub = new PublicProfile();
				}
				this.pub.FromDatabaseObject(dbObject.GetObject("pub"));
			}
			this.stars = dbObject.GetInt("stars", 0);
			DatabaseArray ranking_rewards = dbObject.GetArray("ranking_rewards");
			if(ranking_rewards != null)
			{
				// Each stored record becomes a new RankingRewards appended after any entries the
				// list already holds. For example, loading two stored rewards into a list that
				// already has one leaves three.
				for(int i = 0; i < ranking_rewards.Count(); ++i)
				{
					RankingRewards o = new RankingRewards();
					o.FromDatabaseObject(ranking_rewards.GetObject(i));
					this.ranking_rewards.Add(o);
				}
			}
			// Same three-way handling as pub: the flag clears the field, a stored record fills it,
			// and with neither key present it is untouched.
			if(dbObject.GetBool("accumulatedScore_is_null") ?? false)
			{
				if(this.accumulatedScore != null)
				{
					this.accumulatedScore = null;
				}
			}else if(dbObject.Contains("accumulatedScore"))
			{
				if(this.accumulatedScore == null)
				{
					this.accumulatedScore = new AccumulatedScore();
				}
				this.accumulatedScore.FromDatabaseObject(dbObject.GetObject("accumulatedScore"));
			}
			this.numBattles = dbObject.GetInt("numBattles", 0);
			this.currentArmy = dbObject.GetInt("currentArmy", 0);
			DatabaseArray armies = dbObject.GetArray("armies");
			if(armies != null)
			{
				for(int i = 0; i < armies.Count(); ++i)
				{
					Army o = new Army();
					o.FromDatabaseObject(armies.GetObject(i));
					this.armies.Add(o);
				}
			}
			DatabaseArray units = dbObject.GetArray("units");
			if(units != null)
			{
				for(int i = 0; i < units.Count(); ++i)
				{
					Unit o = new Unit();
					o.FromDatabaseObject(units.GetObject(i));
					this.units.Add(o);
				}
			}
			DatabaseArray totem_units = dbObject.GetArray("totem_units");
			if(totem_units != null)
			{
				for(int i = 0; i < totem_units.Count(); ++i)
				{
					Unit o = new Unit();
					o.FromDatabaseObject(totem_units.GetObject(i));
					this.totem_units.Add(o);
				}
			}
			DatabaseArray disabled_units = dbObject.GetArray("disabled_units");
			if(disabled_units != null)
			{
				for(int i = 0; i < disabled_units.Count(); ++i)
				{
					Unit o = new Unit();
					o.FromDatabaseObject(disabled_units.GetObject(i));
					this.disabled_units.Add(o);
				}
			}
			if(dbObject.GetBool("unit_upgrade_is_null") ?? false)
			{
				if(this.unit_upgrade != null)
				{
					this.unit_upgrade = null;
				}
			}else if(dbObject.Contains("unit_upgrade"))
			{
				if(this.unit_upgrade == null)
				{
					this.unit_upgrade = new UnitUpgrade();
				}
				this.unit_upgrade.FromDatabaseObject(dbObject.GetObject("unit_upgrade"));
			}
			this.gems = dbObject.GetInt("gems", 0);
			DatabaseArray materials = dbObject.GetArray("materials");
			if(materials != null)
			{
				for(int i = 0; i < materials.Count(); ++i)
				{
					Material o = new Material();
					o.FromDatabaseObject(materials.GetObject(i));
					this.materials.Add(o);
				}
			}
			DatabaseArray tokens = dbObject.GetArray("tokens");
			if(tokens != null)
			{
				for(int i = 0; i < tokens.Count(); ++i)
				{
					Token o = new Token();
					o.FromDatabaseObject(tokens.GetObject(i));
					this.tokens.Add(o);
				}
			}
			this.xp_level_up = dbObject.GetBool("xp_level_up", false);
			this.xp_level_up_nlevels = dbObject.GetInt("xp_level_up_nlevels", 0);
			DatabaseArray gachas = dbObject.GetArray("gachas");
			if(gachas != null)
			{
				for(int i = 0; i < gachas.Count(); ++i)
				{
					Gacha o = new Gacha();
					o.FromDatabaseObject(gachas.GetObject(i));
					this.gachas.Add(o);
				}
			}
			// A missing last_free_gacha falls back to the time of loading rather than to any
			// stored value.
			this.last_free_gacha = dbObject.GetDateTime("last_free_gacha", System.DateTime.UtcNow);
			this.gacha_probability = dbObject.GetFloat("gacha_probability", 0.0f);
			this.unlock_preset = dbObject.GetInt("unlock_preset", 0);
			this.gacha_unlocker_throws = dbObject.GetInt("gacha_unlocker_throws", 0);
			if(dbObject.GetBool("guaranteed_box_is_null") ?? false)
			{
				if(this.guaranteed_box != null)
				{
					this.guaranteed_box = null;
				}
			}else if(dbObject.Contains("guaranteed_box"))
			{
				if(this.guaranteed_box == null)
				{
					this.guaranteed_box = new GuaranteedGacha();
				}
				this.guaranteed_box.FromDatabaseObject(dbObject.GetObject("guaranteed_box"));
			}
			this.season = dbObject.GetInt("season", 0);
			this.new_season = dbObject.GetBool("new_season", false);
			this.last_season_rank = dbObject.GetInt("last_season_rank", 0);
			this.initial_season_rank = dbObject.GetInt("initial_season_rank", 0);
			DatabaseArray quests = dbObject.GetArray("quests");
			if(quests != null)
			{
				for(int i = 0; i < quests.Count(); ++i)
				{
					QuestProgress o = new QuestProgress();
					o.FromDatabaseObject(quests.GetObject(i));
					this.quests.Add(o);
				}
			}
			DatabaseArray achievements = dbObject.GetArray("achievements");
			if(achievements != null)
			{
				for(int i = 0; i < achievements.Count(); ++i)
				{
					Achievement o = new Achievement();
					o.FromDatabaseObject(achievements.GetObject(i));
					this.achievements.Add(o);
				}
			}
			DatabaseArray questRegister = dbObject.GetArray("questRegister");
			if(questRegister != null)
			{
				// String arrays are read with GetString per index and appended in stored order.
				for(int i = 0; i < questRegister.Count(); ++i)
				{
					this.questRegister.Add(questRegister.GetString(i));
				}
			}
			DatabaseArray read_feeds = dbObject.GetArray("read_feeds");
			if(read_feeds != null)
			{
				for(int i = 0; i < read_feeds.Count(); ++i)
				{
					this.read_feeds.Add(read_feeds.GetString(i));
				}
			}
			this.timestamp = dbObject.GetString("timestamp", string.Empty);
			this.numSessions = dbObject.GetInt("numSessions", 0);
			this.has_purchased = dbObject.GetBool("has_purchased", false);
			this.last_purchase = dbObject.GetDateTime("last_purchase", System.DateTime.UtcNow);
			DatabaseArray completed_tutorials = dbObject.GetArray("completed_tutorials");
			if(completed_tutorials != null)
			{
				for(int i = 0; i < completed_tutorials.Count(); ++i)
				{
					this.completed_tutorials.Add(completed_tutorials.GetString(i));
				}
			}
			this.notification_token = dbObject.GetString("notification_token", string.Empty);

			// sponsored follows the same null-flag and record handling as the other optional
			// sub-objects.
			if(dbObject.GetBool("sponsored_is_null") ?? false)
			{
				if(this.sponsored != null)
				{
					this.sponsored = null;
				}
			}else if(dbObject.Contains("sponsored"))
			{
				if(this.sponsored == null)
				{
					this.sponsored = new SponsoredHeroes();
				}
				this.sponsored.FromDatabaseObject(dbObject.GetObject("sponsored"));
			}

			this.server_version = dbObject.GetString("server_version", string.Empty);
			DatabaseArray patches = dbObject.GetArray("patches");
			if(patches != null)
			{
				for(int i = 0; i < patches.Count(); ++i)
				{
					this.patches.Add(patches.GetString(i));
				}
			}
			DatabaseArray devices = dbObject.GetArray("devices");
			if(devices != null)
			{
				for(int i = 0; i < devices.Count(); ++i)
				{
					this.devices.Add(devices.GetString(i));
				}
			}
			// All four check times fall back to the current UTC time when missing, so a loaded
			// record without these keys does not get the MinValue a new instance starts with.
			this.last_inbox_check = dbObject.GetDateTime("last_inbox_check", System.DateTime.UtcNow);
			this.last_clan_inbox_check = dbObject.GetDateTime("last_clan_inbox_check", System.DateTime.UtcNow);
			this.last_chat_check = dbObject.GetDateTime("last_chat_check", System.DateTime.UtcNow);
			this.last_sucessful_login = dbObject.GetDateTime("last_sucessful_login", System.DateTime.UtcNow);
			DatabaseArray clanRequests = dbObject.GetArray("clanRequests");
			if(clanRequests != null)
			{
				for(int i = 0; i < clanRequests.Count(); ++i)
				{
					this.clanRequests.Add(clanRequests.GetString(i));
				}
			}
			DatabaseArray dismissed_global_messages = dbObject.GetArray("dismissed_global_messages");
			if(dismissed_global_messages != null)
			{
				for(int i = 0; i < dismissed_global_messages.Count(); ++i)
				{
					this.dismissed_global_messages.Add(dismissed_global_messages.GetString(i));
				}
			}
			DatabaseArray campaignBattles = dbObject.GetArray("campaignBattles");
			if(campaignBattles != null)
			{
				for(int i = 0; i < campaignBattles.Count(); ++i)
				{
					CampaignBattle o = new CampaignBattle();
					o.FromDatabaseObject(campaignBattles.GetObject(i));
					this.campaignBattles.Add(o);
				}
			}
		}
		#endregion


		/// <summary>
		/// Determines whether the specified Object is equal to the current instance
		/// </summary>
		/// <param name="other">Object: other object to compare</param>
		/// <returns>bool: return true if the instances are equal. False otherwise</returns>
		public override bool Equals(object other)
		{
			// Compares every field that is serialized, joined with && so the first mismatch stops
			// the check. Scalars and strings use their own Equals, so this instance's string
			// fields must be non-null. Optional sub-objects match when both are null, or when this
			// side's Equals says so. Lists use SequenceEqual, which needs both lists non-null and
			// matches only the same items in the same order; [a, b] and [b, a] are not equal.
			PlayerProfileData compare = other as PlayerProfileData;
			return 
				compare != null &&
				this.device_id.Equals(compare.device_id) &&
				this.facebook_id.Equals(compare.facebook_id) &&
				this.gameservice_id.Equals(compare.gameservice_id) &&
				(this.pub == null ? compare.pub == null : this.pub.Equals(compare.pub)) &&
				this.stars.Equals(compare.stars) &&
				this.ranking_rewards.SequenceEqual(compare.ranking_rewards) &&
				(this.accumulatedScore == null ? compare.accumulatedScore == null : this.accumulatedScore.Equals(compare.accumulatedScore)) &&
				this.numBattles.Equals(compare.numBattles) &&
				this.currentArmy.Equals(compare.currentArmy) &&
				this.armies.SequenceEqual(compare.armies) &&
				this.units.SequenceEqual(compare.units) &&
				this.totem_units.SequenceEqual(compare.totem_units) &&
				this.disabled_units.SequenceEqual(compare.disabled_units) &&
				(this.unit_upgrade == null ? compare.unit_upgrade == null : this.unit_upgrade.Equals(compare.unit_upgrade)) &&
				this.gems.Equals(compare.gems) &&
				this.materials.SequenceEqual(compare.materials) &&
				this.tokens.SequenceEqual(compare.tokens) &&
				this.xp_level_up.Equals(compare.xp_level_up) &&
				this.xp_level_up_nlevels.Equals(compare.xp_level_up_nlevels) &&
				this.gachas.SequenceEqual(compare.gachas) &&
				this.last_free_gacha.Equals(compare.last_free_gacha) &&
				this.gacha_probability.Equals(compare.gacha_probability) &&
				this.unlock_preset.Equals(compare.unlock_preset) &&
				this.gacha_unlocker_throws.Equals(compare.gacha_unlocker_throws) &&
				(this.guaranteed_box == null ? compare.guaranteed_box == null : this.guaranteed_box.Equals(compare.guaranteed_box)) &&
				this.season.Equals(compare.season) &&
				this.new_season.Equals(compare.new_season) &&
				this.last_season_rank.Equals(compare.last_season_rank) &&
				this.initial_season_rank.Equals(compare.initial_season_rank) &&
				this.quests.SequenceEqual(compare.quests) &&
				this.achievements.SequenceEqual(compare.achievements) &&
				this.questRegister.SequenceEqual(compare.questRegister) &&
				this.read_feeds.SequenceEqual(compare.read_feeds) &&
				this.timestamp.Equals(compare.timestamp) &&
				this.numSessions.Equals(compare.numSessions) &&
				this.has_purchased.Equals(compare.has_purchased) &&
				this.last_purchase.Equals(compare.last_purchase) &&
				this.completed_tutorials.SequenceEqual(compare.completed_tutorials) &&
				this.notification_token.Equals(compare.notification_token) &&
				(this.sponsored == null ? compare.sponsored == null : this.sponsored.Equals(compare.sponsored)) &&
				this.server_version.Equals(compare.server_version) &&
				this.patches.SequenceEqual(compare.patches) &&
				this.devices.SequenceEqual(compare.devices) &&
				this.last_inbox_check.Equals(compare.last_inbox_check) &&
				this.last_clan_inbox_check.Equals(compare.last_clan_inbox_check) &&
				this.last_chat_check.Equals(compare.last_chat_check) &&
				this.last_sucessful_login.Equals(compare.last_sucessful_login) &&
				this.clanRequests.SequenceEqual(compare.clanRequests) &&
				this.dismissed_global_messages.SequenceEqual(compare.dismissed_global_messages) &&
				this.campaignBattles.SequenceEqual(compare.campaignBattles);
		}
		
		/// <summary>
		/// Combines the fields in the order Equals checks them: start at 13, then for each field
		/// multiply the running value by 7 and add that field's hash, with 0 for a null sub-object.
		/// For example, a device_id hash of 5 gives 13 * 7 + 5 = 96, and the next field then starts
		/// from 96 * 7 = 672. In an unchecked context the value wraps on overflow instead of
		/// throwing.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + this.device_id.GetHashCode();
			hash = (hash * 7) + this.facebook_id.GetHashCode();
			hash = (hash * 7) + this.gameservice_id.GetHashCode();
			hash = (hash * 7) + (this.pub == null ? 0 : this.pub.GetHashCode());
			hash = (hash * 7) + this.stars.GetHashCode();
			hash = (hash * 7) + this.ranking_rewards.GetHashCode();
			hash = (hash * 7) + (this.accumulatedScore == null ? 0 : this.accumulatedScore.GetHashCode());
			hash = (hash * 7) + this.numBattles.GetHashCode();
			hash = (hash * 7) + this.currentArmy.GetHashCode();
			hash = (hash * 7) + this.armies.GetHashCode();
			hash = (hash * 7) + this.units.GetHashCode();
			hash = (hash * 7) + this.totem_units.GetHashCode();
			hash = (hash * 7) + this.disabled_units.GetHashCode();
			hash = (hash * 7) + (this.unit_upgrade == null ? 0 : this.unit_upgrade.GetHashCode());
			hash = (hash * 7) + this.gems.GetHashCode();
			hash = (hash * 7) + this.materials.GetHashCode();
			hash = (hash * 7) + this.tokens.GetHashCode();
			hash = (hash * 7) + this.xp_level_up.GetHashCode();
			hash = (hash * 7) + this.xp_level_up_nlevels.GetHashCode();
			hash = (hash * 7) + this.gachas.GetHashCode();
			hash = (hash * 7) + this.last_free_gacha.GetHashCode();
			hash = (hash * 7) + this.gacha_probability.GetHashCode();
			hash = (hash * 7) + this.unlock_preset.GetHashCode();
			hash = (hash * 7) + this.gacha_unlocker_throws.GetHashCode();
			hash = (hash * 7) + (this.guaranteed_box == null ? 0 : this.guaranteed_box.GetHashCode());
			hash = (hash * 7) + this.season.GetHashCode();
			hash = (hash * 7) + this.new_season.GetHashCode();
			hash = (hash * 7) + this.last_season_rank.GetHashCode();
			hash = (hash * 7) + this.initial_season_rank.GetHashCode();
			hash = (hash * 7) + this.quests.GetHashCode();
			hash = (hash * 7) + this.achievements.GetHashCode();
			hash = (hash * 7) + this.questRegister.GetHashCode();
			hash = (hash * 7) + this.read_feeds.GetHashCode();
			hash = (hash * 7) + this.timestamp.GetHashCode();
			hash = (hash * 7) + this.numSessions.GetHashCode();
			hash = (hash * 7) + this.has_purchased.GetHashCode();
			hash = (hash * 7) + this.last_purchase.GetHashCode();
			hash = (hash * 7) + this.completed_tutorials.GetHashCode();
			hash = (hash * 7) + this.notification_token.GetHashCode();
			hash = (hash * 7) + (this.sponsored == null ? 0 : this.sponsored.GetHashCode());
			hash = (hash * 7) + this.server_version.GetHashCode();
			hash = (hash * 7) + this.patches.GetHashCode();
			hash = (hash * 7) + this.devices.GetHashCode();
			hash = (hash * 7) + this.last_inbox_check.GetHashCode();
			hash = (hash * 7) + this.last_clan_inbox_check.GetHashCode();
			hash = (hash * 7) + this.last_chat_check.GetHashCode();
			hash = (hash * 7) + this.last_sucessful_login.GetHashCode();
			hash = (hash * 7) + this.clanRequests.GetHashCode();
			hash = (hash * 7) + this.dismissed_global_messages.GetHashCode();
			hash = (hash * 7) + this.campaignBattles.GetHashCode();
			return hash;
		}

		#endregion
		/// <summary>
		/// Makes a deep copy by writing this profile into a new Message and parsing it into a fresh
		/// instance, so nested objects and lists in the copy are new objects rather than shared
		/// references. The fresh instance starts with null sub-objects, so a sub-object that is
		/// null here stays null in the copy. A null list here comes back as an empty list.
		/// </summary>
		public PlayerProfileData Copy()
		{
			Message message = Message.Create("PlayerProfileData");
			Serialize(message);
			PlayerProfileData instance = new PlayerProfileData();
			// Parsing starts at position 0 because the message holds only this profile.
			uint offset = 0;
			instance.ParseFromMessage(message, ref offset);
			return instance;
		}

		/*
		* Return a list of all the available units for that player
		*/
		public IEnumerable<Unit> AllAvailableUnits(bool includeTotemUnits = true, bool includeSponsored = true){
			// Starts from the units list itself. If neither Union below applies, the caller
			// receives that same list object, including any duplicates it holds.
			IEnumerable<Unit> allUnits = units;
			// Union is lazy and yields each distinct unit once, using Unit's equality, so
			// duplicates within and across the combined lists disappear. The lists are read when
			// the result is enumerated, not here. units must be non-null once a Union is applied.
			if (includeTotemUnits && totem_units != null){
				allUnits = allUnits.Union(totem_units);
			}
			if (sponsored != null){
				if (includeSponsored){
					// Sponsored units are merged last, so when a sponsored unit equals one already
					// owned, the owned instance is the one kept.
					allUnits = allUnits.Union(sponsored.ProfileUnits);
				}
			}
			return allUnits;
		}

		/// <summary>
		/// Keeps only units whose level is above 0 and returns their names, evaluated lazily; totem
		/// and sponsored units are not considered. For example, units at levels 0, 1 and 3 yield
		/// the names of the last two.
		/// </summary>
		public IEnumerable<string> AllUnlockedUnitNames() {
			return units.Where(unit => unit.level > 0).Select(unit => unit.name);
		}
	}
}
