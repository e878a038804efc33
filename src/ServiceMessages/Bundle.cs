/*
 * Holds one reward bundle (currency amounts, item lists and unlock ids) and moves it between a
 * flat positional Message, a Persistence.DatabaseObject and other Bundle instances. Serialize and
 * the offset-taking ParseFromMessage must visit fields in the same order, because the message
 * carries no field names. Nested Token, Material and Gacha objects read and write their own slots
 * through the same shared offset. Copy relies on that pairing to build a deep copy. Pack merges
 * many bundles into one, and Unpack splits one into single-reward bundles.
 */
using System.Linq;

namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplayAttribute("{id}")]
	public class Bundle
	{
		
		public string id = string.Empty;
		
		public System.Collections.Generic.List<Token> tokens = new System.Collections.Generic.List<Token>();
		
		public int gems = default(int);
		
		public System.Collections.Generic.List<Material> materials = new System.Collections.Generic.List<Material>();
		
		public System.Collections.Generic.List<Gacha> gachas = new System.Collections.Generic.List<Gacha>();
		
		public int xp = default(int);
		
		/// <summary>
		/// Avatar ids collection
		/// </summary>
		public System.Collections.Generic.List<string> avatars = new System.Collections.Generic.List<string>();
		
		public System.Collections.Generic.List<string> heroUnlocks = new System.Collections.Generic.List<string>();
		
		public Bundle ()  {
		}
		
		/// <summary>
		/// Writes values by position: id, token count then each token's fields, gems, material
		/// count and materials, gacha count and gachas, xp, avatar count and ids, then hero unlock
		/// count and ids. A null list is written as count 0, so the reader still finds the next
		/// field.
		/// </summary>
		public void Serialize(Message message) {
			message.Add(id);
			message.Add(tokens == null ? 0 : tokens.Count());
			if (tokens != null) foreach (var item in tokens) {
				item.Serialize(message);
			}
			message.Add(gems);
			message.Add(materials == null ? 0 : materials.Count());
			if (materials != null) foreach (var item in materials) {
				item.Serialize(message);
			}
			message.Add(gachas == null ? 0 : gachas.Count());
			if (gachas != null) foreach (var item in gachas) {
				item.Serialize(message);
			}
			message.Add(xp);
			message.Add(avatars == null ? 0 : avatars.Count());
			if (avatars != null) foreach (var item in avatars) {
				message.Add(item);
			}
			message.Add(heroUnlocks == null ? 0 : heroUnlocks.Count());
			if (heroUnlocks != null) foreach (var item in heroUnlocks) {
				message.Add(item);
			}
		}
		
		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message,ref offset);
		}
		
		/// <summary>
		/// Reads fields in exactly the order Serialize wrote them and advances offset past every
		/// slot it consumes, including slots read by nested items, so on return offset points just
		/// after this bundle. For example, a bundle with one token starting at 0 reads id at 0 and
		/// the count at 1, the token fills slots 2 and 3, and gems is read at 4.
		/// </summary>
		public void ParseFromMessage(Message message,ref uint offset) {
			this.id = (string)message.GetString(offset++);
			int count_tokens = (int)message.GetInt(offset++);
			// The list is cleared first, so on each loop pass Count is not greater than i and a
			// new instance is appended; parsed items never reuse old objects.
			if (tokens == null) tokens = new System.Collections.Generic.List<Token>();
			else tokens.Clear();
			for (uint i = 0; i < count_tokens; ++i) {
				Token item = null;
				if (tokens.Count > i) item = tokens[(int)i];
				else {
					item = new Token();
					tokens.Add(item);
				}
				item.ParseFromMessage(message,ref offset);
			}
			this.gems = (int)message.GetInt(offset++);
			int count_materials = (int)message.GetInt(offset++);
			if (materials == null) materials = new System.Collections.Generic.List<Material>();
			else materials.Clear();
			for (uint i = 0; i < count_materials; ++i) {
				Material item = null;
				if (materials.Count > i) item = materials[(int)i];
				else {
					item = new Material();
					materials.Add(item);
				}
				item.ParseFromMessage(message,ref offset);
			}
			int count_gachas = (int)message.GetInt(offset++);
			if (gachas == null) gachas = new System.Collections.Generic.List<Gacha>();
			else gachas.Clear();
			for (uint i = 0; i < count_gachas; ++i) {
				Gacha item = null;
				if (gachas.Count > i) item = gachas[(int)i];
				else {
					item = new Gacha();
					gachas.Add(item);
				}
				item.ParseFromMessage(message,ref offset);
			}
			this.xp = (int)message.GetInt(offset++);
			int count_avatars = (int)message.GetInt(offset++);
			if (avatars == null) avatars = new System.Collections.Generic.List<string>();
			else avatars.Clear();
			for (uint i = 0; i < count_avatars; ++i) {
				if (avatars.Count > i) avatars[(int)i] = message.GetString(offset++);
				else avatars.Add(message.GetString(offset++));
			}
			int count_heroUnlocks = (int)message.GetInt(offset++);
			if (heroUnlocks == null) heroUnlocks = new System.Collections.Generic.List<string>();
			else heroUnlocks.Clear();
			for (uint i = 0; i < count_heroUnlocks; ++i) {
				if (heroUnlocks.Count > i) heroUnlocks[(int)i] = message.GetString(offset++);
				else heroUnlocks.Add(message.GetString(offset++));
			}
		}
		
		/// <summary>
		/// The local arrays share the field names, so this. is needed to read the fields. String
		/// lists are stored as plain string entries, while object lists hold one nested
		/// DatabaseObject per element.
		/// </summary>
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("id", id);
			var tokens = new Persistence.DatabaseArray();
			this.tokens.ForEach(o => {tokens.Add(o.ToDatabaseObject());});
			dbObject.Set("tokens", tokens);
			dbObject.Set("gems", gems);
			var materials = new Persistence.DatabaseArray();
			this.materials.ForEach(o => {materials.Add(o.ToDatabaseObject());});
			dbObject.Set("materials", materials);
			var gachas = new Persistence.DatabaseArray();
			this.gachas.ForEach(o => {gachas.Add(o.ToDatabaseObject());});
			dbObject.Set("gachas", gachas);
			dbObject.Set("xp", xp);
			var avatars = new Persistence.DatabaseArray();
			this.avatars.ForEach(o => {avatars.Add(o);});
			dbObject.Set("avatars", avatars);
			var heroUnlocks = new Persistence.DatabaseArray();
			this.heroUnlocks.ForEach(o => {heroUnlocks.Add(o);});
			dbObject.Set("heroUnlocks", heroUnlocks);
			return dbObject;
		}
		
		/// <summary>
		/// A missing scalar key falls back to an empty string or 0, and a missing array leaves its
		/// list untouched. Arrays that are present are appended to the existing lists rather than
		/// replacing them.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			var tokens = dbObject.GetArray("tokens");
			if (tokens != null) {
				for (int i = 0; i < tokens.Count(); ++i) {
					var item = new Token();
					item.FromDatabaseObject(tokens.GetObject(i));
					this.tokens.Add(item);
				}
			}
			this.gems = dbObject.GetInt("gems", default(int));
			var materials = dbObject.GetArray("materials");
			if (materials != null) {
				for (int i = 0; i < materials.Count(); ++i) {
					var item = new Material();
					item.FromDatabaseObject(materials.GetObject(i));
					this.materials.Add(item);
				}
			}
			var gachas = dbObject.GetArray("gachas");
			if (gachas != null) {
				for (int i = 0; i < gachas.Count(); ++i) {
					var item = new Gacha();
					item.FromDatabaseObject(gachas.GetObject(i));
					this.gachas.Add(item);
				}
			}
			this.xp = dbObject.GetInt("xp", default(int));
			var avatars = dbObject.GetArray("avatars");
			if (avatars != null) {
				for (int i = 0; i < avatars.Count(); ++i) {
					this.avatars.Add(avatars.GetString(i));
				}
			}
			var heroUnlocks = dbObject.GetArray("heroUnlocks");
			if (heroUnlocks != null) {
				for (int i = 0; i < heroUnlocks.Count(); ++i) {
					this.heroUnlocks.Add(heroUnlocks.GetString(i));
				}
			}
		}
		
		public override bool Equals(object other) {
			var p = other as Bundle;
			if (p == null) return false;
			// Lists are compared element by element in order, so the same rewards in a different
			// order make two bundles unequal.
			return id.Equals(p.id)	&&	tokens.SequenceEqual(p.tokens)	&&	gems.Equals(p.gems)	&&	materials.SequenceEqual(p.materials)	&&	gachas.SequenceEqual(p.gachas)	&&	xp.Equals(p.xp)	&&	avatars.SequenceEqual(p.avatars)	&&	heroUnlocks.SequenceEqual(p.heroUnlocks);
		}
		/// <summary>
		/// Starts at 13, then for each field multiplies by 7 and adds that field's hash; int
		/// arithmetic wraps on overflow in the default unchecked context. List fields go through
		/// ListHash, so lists with the same elements in the same order contribute the same value.
		/// </summary>
		public override int GetHashCode() {
			var hash = 13;
			hash = (hash * 7) + this.id.GetHashCode();
			hash = (hash * 7) + ListHash(this.tokens);
			hash = (hash * 7) + this.gems.GetHashCode();
			hash = (hash * 7) + ListHash(this.materials);
			hash = (hash * 7) + ListHash(this.gachas);
			hash = (hash * 7) + this.xp.GetHashCode();
			hash = (hash * 7) + ListHash(this.avatars);
			hash = (hash * 7) + ListHash(this.heroUnlocks);
			return hash;
		}
		
		/// <summary>
		/// Folds element hashes in order, counting a null element as 0 and hashing a null list to
		/// 0. Order matters: element hashes 1 then 2 give (0*7+1)*7+2 = 9, while 2 then 1 give 15.
		/// </summary>
		private static int ListHash<T>(System.Collections.Generic.List<T> list) {
			var h = 0;
			if (list == null) return h;
			foreach (var item in list) {
				h = (h * 7) + (item == null ? 0 : item.GetHashCode());
			}
			return h;
		}
		
		/// <summary>
		/// Makes a deep copy by a round trip through a fresh Message, so any field left out of
		/// Serialize or ParseFromMessage is lost in the copy.
		/// </summary>
		public Bundle Copy() {
			var message = Message.Create("Bundle");
			Serialize(message);
			var v = new Bundle();
			uint offset = 0;
			v.ParseFromMessage(message,ref offset);
			return v;
		}
		
		/// <summary>
		/// Concatenates every list and sums xp and gems, then merges tokens and materials by id and
		/// drops duplicate avatar and hero unlock ids. Gachas are kept one entry per source entry,
		/// and the result's id stays empty.
		/// </summary>
		public static Bundle Pack(System.Collections.Generic.List<Bundle> rewards) {
			var b = new ServiceMessages.Bundle();
			rewards.ForEach(o => {
				b.gachas.AddRange(o.gachas);
				b.tokens.AddRange(o.tokens);
				b.materials.AddRange(o.materials);
				b.avatars.AddRange(o.avatars);
				b.heroUnlocks.AddRange(o.heroUnlocks);
				b.xp += o.xp;
				b.gems += o.gems;
			});
			// Tokens sharing an id become one new token with the summed quantity; for example
			// {a,2},{a,3},{b,1} becomes {a,5},{b,1}. Groups keep the order in which each id first
			// appears.
			b.tokens = b.tokens.GroupBy(t => t.id).Select(g => new ServiceMessages.Token{id=g.Key, quantity=g.Sum(t=>t.quantity)}).ToList();
			// Each merged material takes its element, icon and text ids from the first material
			// with that id; only quantity is summed.
			b.materials = b.materials.GroupBy(m => m.id).Select(g => new ServiceMessages.Material{id=g.Key, element=g.First().element, icon=g.First().icon, tid_name=g.First().tid_name, text_long=g.First().text_long, quantity=g.Sum(m=>m.quantity)}).ToList();
			b.heroUnlocks = b.heroUnlocks.Distinct().ToList();
			b.avatars = b.avatars.Distinct().ToList();
			return b;
		}
		
		/// <summary>
		/// Produces one bundle per gacha, token, material, avatar and hero unlock, plus one bundle
		/// for xp and one for gems when they are positive. The order is gachas, tokens, materials,
		/// xp, gems, avatars, then hero unlocks. Each part holds the same element object as this
		/// bundle; for example, two tokens and xp 50 give three bundles.
		/// </summary>
		public System.Collections.Generic.List<ServiceMessages.Bundle> Unpack() {
			var b = new System.Collections.Generic.List<ServiceMessages.Bundle>();
			foreach(var g in gachas) {
				b.Add(new ServiceMessages.Bundle{gachas=new System.Collections.Generic.List<ServiceMessages.Gacha>{g}});
			}
			foreach(var t in tokens) {
				b.Add(new ServiceMessages.Bundle{tokens=new System.Collections.Generic.List<ServiceMessages.Token>{t}});
			}
			foreach(var m in materials) {
				b.Add(new ServiceMessages.Bundle{materials=new System.Collections.Generic.List<ServiceMessages.Material>{m}});
			}
			if (xp > 0) {
				b.Add(new ServiceMessages.Bundle{xp=xp});
			}
			if (gems > 0) {
				b.Add(new ServiceMessages.Bundle{gems=gems});
			}
			foreach(var a in avatars) {
				b.Add(new ServiceMessages.Bundle{avatars=new System.Collections.Generic.List<string>{a}});
			}
			foreach(var a in heroUnlocks) {
				b.Add(new ServiceMessages.Bundle{heroUnlocks=new System.Collections.Generic.List<string>{a}});
			}
			return b;
		}
	}
}
