/*
 * Defines six data classes that each move their fields along two paths: positional
 * Serialize/ParseFromMessage over a Message, and keyed ToDatabaseObject/FromDatabaseObject over a
 * Persistence.DatabaseObject. On the message path the reader must take values in exactly the order
 * Serialize wrote them, passing one offset through nested objects; a boolean flag comes before
 * each nullable member and a count before each list. On the database path each nullable member
 * gets its own "_is_null" key. Copy builds a deep copy by writing into a fresh message and parsing
 * it back into a new instance. Equals and GetHashCode combine the fields with a 13/7 scheme.
 */
using System;
using System.Collections.Generic;
using Message = ServiceMessages.Message;
using System.Linq;
using Persistence;
using Model;

namespace ServiceMessages
{
    /// <summary>
    /// Holds an optional PublicProfile and an optional Token, and either one may be null.
    /// </summary>
    public class GiftReceived
    {
		public PublicProfile profile;
		public Token token;

		public GiftReceived()
		{
		}
		/// <summary>
		/// Writes a presence flag before each member so the reader knows whether to parse it. For
		/// example, a null profile and a set token give false, then true, then the token's values.
		/// </summary>
		public void Serialize(Message message) {
			if(profile != null)
			{
				message.Add(true);
				profile.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			if(token != null)
			{
				message.Add(true);
				token.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
		}
		/// <summary>
		/// Parses from the start of the message. Use the ref overload when this object sits inside
		/// a larger message.
		/// </summary>
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// Reads in the same order as Serialize and moves offset past everything it consumes, so a
		/// caller parsing a list continues at the next element. A false flag leaves the existing
		/// member as it was rather than setting it to null.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset) {
			if(message.GetBoolean(offset++))
			{
				// Reuses the existing profile instance if there is one, otherwise allocates a new
				// one before filling it.
				if(profile == null) profile = new PublicProfile();
				profile.ParseFromMessage(message, ref offset);
			}
			if(message.GetBoolean(offset++))
			{
				if(token == null) token = new Token();
				token.ParseFromMessage(message, ref offset);
			}
		}

		#region struct
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();

			// The explicit null marker lets FromDatabaseObject tell a stored null apart from a key
			// that is simply absent.
			dbObject.Set("profile_is_null", (profile == null));
			if(profile != null) {
				dbObject.Set("profile", profile.ToDatabaseObject());
			}
			dbObject.Set("token_is_null", (token == null));
			if(token != null) {
				dbObject.Set("token", token.ToDatabaseObject());
			}

			return dbObject;
		}
		/// <summary>
		/// A true profile_is_null clears the member. Otherwise the member is filled only if the
		/// profile key exists, and if neither holds the current value is kept.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			var isProfileNull = dbObject.GetBool("profile_is_null");
			if(isProfileNull == true) {
				if(profile != null) {
			        profile = null;
				}
			}
			else if(dbObject.Contains("profile")) {
				if(profile == null) profile = new PublicProfile();
				profile.FromDatabaseObject(dbObject.GetObject("profile"));
			}
			var isTokenNull = dbObject.GetBool("token_is_null");
			if(isTokenNull == true) {
				if(token != null) {
			        token = null;
				}
			}
			else if(dbObject.Contains("token")) {
				if(token == null) token = new Token();
				token.FromDatabaseObject(dbObject.GetObject("token"));
			}
		}
		#endregion
		/// <summary>
		/// Uses the static object.Equals, so two null members count as equal and a null member
		/// never equals a non-null one.
		/// </summary>
		public override bool Equals(object other)
		{
			var data = other as GiftReceived;
			if(data == null) return false;
			
			return (object.Equals(profile, data.profile) && object.Equals(token, data.token));
		}
		
		/// <summary>
		/// Starts at 13, and for each member multiplies by 7 and adds the member's hash, using 0
		/// for null. With both members null this gives (13*7+0)*7+0 = 637.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + (profile == null ? 0 : profile.GetHashCode());
			hash = (hash * 7) + (token == null ? 0 : token.GetHashCode());
			return hash;
		}
		/// <summary>
		/// Makes a deep copy by round trip: it serializes into a fresh message named after the type
		/// and parses that into a new instance, whose null members make ParseFromMessage allocate
		/// new nested objects.
		/// </summary>
		public GiftReceived Copy()
		{
			var msg = Message.Create("GiftReceived");
			Serialize(msg);
			var newData = new GiftReceived();
			uint offset = 0;
			newData.ParseFromMessage(msg, ref offset);
			return newData;
		}
    }
    public class GiftReceivedList
    {
		public List<GiftReceived> gifts = new List<GiftReceived>();
		/// <summary>
		/// Writes the element count first, then each element in order. A null list is written as
		/// count 0 with no elements.
		/// </summary>
		public void Serialize(Message message) {
			message.Add(gifts == null ? 0 : gifts.Count());
			if(gifts != null) foreach(GiftReceived msg in gifts) { msg.Serialize(message); }
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// Reads the count, then parses that many elements from the moving offset. Because the list
		/// is cleared first, the reuse branch below never finds an existing element, so every
		/// element is newly created.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset) {
			// sequence
			int gifts_length = message.GetInt(offset++);
			if(gifts == null) gifts = new System.Collections.Generic.List<GiftReceived>();
			else gifts.Clear();

			for(uint gifts_index = 0; gifts_index < gifts_length; gifts_index++)
			{
				GiftReceived gifts_element = null;
				if(gifts.Count > gifts_index)
				{
					gifts_element = gifts[(int)gifts_index];
				}
				else
				{
					gifts_element = new GiftReceived();
					gifts.Add(gifts_element);
				}
				gifts_element.ParseFromMessage(message, ref offset);
			}// end sequence

		}

		#region struct
		/// <summary>
		/// Stores each element's database object in a DatabaseArray under the gifts key. this.gifts
		/// tells the field apart from the local array of the same name.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();

			var gifts = new Persistence.DatabaseArray();
			this.gifts.ForEach(delegate(GiftReceived o) {
				gifts.Add(o.ToDatabaseObject());
			});dbObject.Set("gifts", gifts);

			return dbObject;
		}
		/// <summary>
		/// Appends the loaded elements to the existing list without clearing it, so loading into a
		/// non-empty instance keeps the earlier entries. A missing gifts array leaves the list as
		/// it is.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			var gifts = dbObject.GetArray("gifts");
			if(gifts != null) {
				for(var i = 0; i < gifts.Count(); i++) {
					var element = new GiftReceived();
					element.FromDatabaseObject(gifts.GetObject(i));
					this.gifts.Add(element);
				}
			}
		}
		#endregion
		/// <summary>
		/// SequenceEqual compares element by element with GiftReceived.Equals, so both order and
		/// count matter.
		/// </summary>
		public override bool Equals(object other)
		{
			var data = other as GiftReceivedList;
			if(data == null) return false;
			
			return (gifts.SequenceEqual(data.gifts));
		}
		
		/// <summary>
		/// Mixes in the hash of the List instance itself rather than the hashes of its elements.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + gifts.GetHashCode();
			return hash;
		}
		public GiftReceivedList Copy()
		{
			var msg = Message.Create("GiftReceivedList");
			Serialize(msg);
			var newData = new GiftReceivedList();
			uint offset = 0;
			newData.ParseFromMessage(msg, ref offset);
			return newData;
		}
    }
    public class AccountSummary
    {
		public PublicProfile pub;
		public int gems;
		/// <summary>
		/// Defaults to the UTC time at which the instance was created.
		/// </summary>
		public DateTime timestamp = DateTime.UtcNow;
		/// <summary>
		/// Message layout: a presence flag and the optional profile, then gems, then the timestamp
		/// turned into a string by Common.StringDate.
		/// </summary>
		public void Serialize(Message message) {
			if(pub != null)
			{
				message.Add(true);
				pub.Serialize(message);
			}
			else
			{
				message.Add(false);
			}
			message.Add(gems);
			message.Add(Common.StringDate.String(timestamp));
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// Mirrors Serialize. The third value read is a string, which Common.StringDate.DateTime
		/// turns back into the timestamp.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset) {
			if(message.GetBoolean(offset++))
			{
				if(pub == null) pub = new PublicProfile();
				pub.ParseFromMessage(message, ref offset);
			}
			gems = message.GetInt(offset++);
			timestamp = Common.StringDate.DateTime(message.GetString(offset++));
		}

		#region struct
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();

			dbObject.Set("pub_is_null", (pub == null));
			if(pub != null) {
				dbObject.Set("pub", pub.ToDatabaseObject());
			}
			dbObject.Set("gems", gems);
			// The database path stores the DateTime directly, while the message path stores a
			// string.
			dbObject.Set("timestamp", timestamp);

			return dbObject;
		}
		/// <summary>
		/// A missing gems value defaults to 0, and a missing timestamp defaults to the current UTC
		/// time.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			var isPubNull = dbObject.GetBool("pub_is_null");
			if(isPubNull == true) {
				if(pub != null) {
			        pub = null;
				}
			}
			else if(dbObject.Contains("pub")) {
				if(pub == null) pub = new PublicProfile();
				pub.FromDatabaseObject(dbObject.GetObject("pub"));
			}
			gems = dbObject.GetInt("gems", 0);
			timestamp = dbObject.GetDateTime("timestamp", DateTime.UtcNow);
		}
		#endregion
		public override bool Equals(object other)
		{
			var data = other as AccountSummary;
			if(data == null) return false;
			
			// A null pub equals only a null pub, otherwise PublicProfile.Equals decides. The
			// timestamps must match exactly.
			return ((pub == null ? data.pub == null : pub.Equals(data.pub)) && gems.Equals(data.gems) && timestamp.Equals(data.timestamp));
		}
		
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + (pub == null ? 0 : pub.GetHashCode());
			hash = (hash * 7) + gems.GetHashCode();
			hash = (hash * 7) + timestamp.GetHashCode();
			return hash;
		}
		public AccountSummary Copy()
		{
			var msg = Message.Create("AccountSummary");
			Serialize(msg);
			var newData = new AccountSummary();
			uint offset = 0;
			newData.ParseFromMessage(msg, ref offset);
			return newData;
		}
    }
    public class AccumulatedScore
    {
		public int score;
		public DateTime started = DateTime.UtcNow;
		public int last_box;
		/// <summary>
		/// Fixed three-value layout: score, then started as a StringDate string, then last_box.
		/// ParseFromMessage reads the same three in this order.
		/// </summary>
		public void Serialize(Message message) {
			message.Add(score);
			message.Add(Common.StringDate.String(started));
			message.Add(last_box);
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			score = message.GetInt(offset++);
			started = Common.StringDate.DateTime(message.GetString(offset++));
			last_box = message.GetInt(offset++);
		}

		#region struct
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();

			dbObject.Set("score", score);
			dbObject.Set("started", started);
			dbObject.Set("last_box", last_box);

			return dbObject;
		}
		/// <summary>
		/// Absent keys fall back to 0 for score and last_box, and to the current UTC time for
		/// started.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			score = dbObject.GetInt("score", 0);
			started = dbObject.GetDateTime("started", DateTime.UtcNow);
			last_box = dbObject.GetInt("last_box", 0);
		}
		#endregion
		public override bool Equals(object other)
		{
			var data = other as AccumulatedScore;
			if(data == null) return false;
			
			return (score.Equals(data.score) && started.Equals(data.started) && last_box.Equals(data.last_box));
		}
		
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + score.GetHashCode();
			hash = (hash * 7) + started.GetHashCode();
			hash = (hash * 7) + last_box.GetHashCode();
			return hash;
		}
		public AccumulatedScore Copy()
		{
			var msg = Message.Create("AccumulatedScore");
			Serialize(msg);
			var newData = new AccumulatedScore();
			uint offset = 0;
			newData.ParseFromMessage(msg, ref offset);
			return newData;
		}
    }
    public class ChatMessage
    {
		public Model.Clans.ChatMessageType type;
		/// <summary>
		/// The string fields start out empty rather than null, so Equals and GetHashCode can call
		/// methods on them for a freshly made instance.
		/// </summary>
		public string timestamp = string.Empty;
		public string userId = string.Empty;
		public string text = string.Empty;
		/// <summary>
		/// Writes type last even though it is declared first. ParseFromMessage also reads it last,
		/// so the two methods must change together.
		/// </summary>
		public void Serialize(Message message) {
			message.Add(timestamp);
			message.Add(userId);
			message.Add(text);
			message.Add((int)type);
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		public void ParseFromMessage(Message message, ref uint offset) {
			timestamp = message.GetString(offset++);
			userId = message.GetString(offset++);
			text = message.GetString(offset++);
			type = (Model.Clans.ChatMessageType)message.GetInt(offset++);
		}

		#region struct
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();

			dbObject.Set("timestamp", timestamp);
			dbObject.Set("userId", userId);
			dbObject.Set("text", text);
			dbObject.Set("type", (int)type);

			return dbObject;
		}
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			timestamp = dbObject.GetString("timestamp", string.Empty);
			userId = dbObject.GetString("userId", string.Empty);
			text = dbObject.GetString("text", string.Empty);
			// Unlike the string fields, type is read through .Value and is given no default.
			type = (Model.Clans.ChatMessageType)dbObject.GetInt("type").Value;
		}
		#endregion
		public override bool Equals(object other)
		{
			var data = other as ChatMessage;
			if(data == null) return false;
			
			// All four fields must match, and the strings are compared with the default
			// case-sensitive ordinal Equals.
			return (timestamp.Equals(data.timestamp) && userId.Equals(data.userId) && text.Equals(data.text) && type.Equals(data.type));
		}
		
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + timestamp.GetHashCode();
			hash = (hash * 7) + userId.GetHashCode();
			hash = (hash * 7) + text.GetHashCode();
			hash = (hash * 7) + type.GetHashCode();
			return hash;
		}
		public ChatMessage Copy()
		{
			var msg = Message.Create("ChatMessage");
			Serialize(msg);
			var newData = new ChatMessage();
			uint offset = 0;
			newData.ParseFromMessage(msg, ref offset);
			return newData;
		}
    }
    public class ChatLog
    {
		public List<ChatMessage> msgs = new List<ChatMessage>();
		/// <summary>
		/// Uses the same count-then-elements layout as GiftReceivedList, with ChatMessage elements.
		/// </summary>
		public void Serialize(Message message) {
			message.Add(msgs == null ? 0 : msgs.Count());
			if(msgs != null) foreach(ChatMessage msg in msgs) { msg.Serialize(message); }
		}
		public void ParseFromMessage(Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}
		/// <summary>
		/// Clears any existing messages, then creates and parses one ChatMessage for each counted
		/// entry, leaving offset just past the last one.
		/// </summary>
		public void ParseFromMessage(Message message, ref uint offset) {
			// sequence
			int msgs_length = message.GetInt(offset++);
			if(msgs == null) msgs = new System.Collections.Generic.List<ChatMessage>();
			else msgs.Clear();

			for(uint msgs_index = 0; msgs_index < msgs_length; msgs_index++)
			{
				ChatMessage msgs_element = null;
				if(msgs.Count > msgs_index)
				{
					msgs_element = msgs[(int)msgs_index];
				}
				else
				{
					msgs_element = new ChatMessage();
					msgs.Add(msgs_element);
				}
				msgs_element.ParseFromMessage(message, ref offset);
			}// end sequence

		}

		#region struct
		public Persistence.DatabaseObject ToDatabaseObject()
		{
			var dbObject = new Persistence.DatabaseObject();

			var msgs = new Persistence.DatabaseArray();
			this.msgs.ForEach(delegate(ChatMessage o) {
				msgs.Add(o.ToDatabaseObject());
			});dbObject.Set("msgs", msgs);

			return dbObject;
		}
		/// <summary>
		/// Appends to msgs without clearing, in the same way as
		/// GiftReceivedList.FromDatabaseObject.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject)
		{
			var msgs = dbObject.GetArray("msgs");
			if(msgs != null) {
				for(var i = 0; i < msgs.Count(); i++) {
					var element = new ChatMessage();
					element.FromDatabaseObject(msgs.GetObject(i));
					this.msgs.Add(element);
				}
			}
		}
		#endregion
		public override bool Equals(object other)
		{
			var data = other as ChatLog;
			if(data == null) return false;
			
			return (msgs.SequenceEqual(data.msgs));
		}
		
		/// <summary>
		/// Hashes the List instance rather than the messages it holds.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + msgs.GetHashCode();
			return hash;
		}
		/// <summary>
		/// Makes a deep copy by a message round trip, like the other Copy methods.
		/// </summary>
		public ChatLog Copy()
		{
			var msg = Message.Create("ChatLog");
			Serialize(msg);
			var newData = new ChatLog();
			uint offset = 0;
			newData.ParseFromMessage(msg, ref offset);
			return newData;
		}
    }
}
