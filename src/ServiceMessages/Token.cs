/*
 * Pairs a token id with a quantity and converts it to and from a positional Message and a
 * Persistence.DatabaseObject. Bundle.Pack merges tokens that share an id by summing their
 * quantities, and Copy round-trips a token through a Message.
 */
namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplayAttribute("{quantity} x {id}")]
	public class Token
	{
		
		public string id = string.Empty;
		
		public int quantity = default(int);
		
		public Token ()  {
		}
		
		public void Serialize(Message message) {
			message.Add(id);
			message.Add(quantity);
		}
		
		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message,ref offset);
		}
		
		/// <summary>
		/// Takes two slots, id then quantity, and leaves offset after them for the enclosing Bundle
		/// parse.
		/// </summary>
		public void ParseFromMessage(Message message,ref uint offset) {
			this.id = (string)message.GetString(offset++);
			this.quantity = (int)message.GetInt(offset++);
		}
		
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("id", id);
			dbObject.Set("quantity", quantity);
			return dbObject;
		}
		
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			this.quantity = dbObject.GetInt("quantity", default(int));
		}
		
		public override bool Equals(object other) {
			var p = other as Token;
			if (p == null) return false;
			return id.Equals(p.id)	&&	quantity.Equals(p.quantity);
		}
		/// <summary>
		/// For an id hash h and quantity q the result is (13*7 + h)*7 + q, wrapping on int
		/// overflow.
		/// </summary>
		public override int GetHashCode() {
			var hash = 13;
			hash = (hash * 7) + this.id.GetHashCode();
			hash = (hash * 7) + this.quantity.GetHashCode();
			return hash;
		}
		
		public Token Copy() {
			var message = Message.Create("Token");
			Serialize(message);
			var v = new Token();
			uint offset = 0;
			v.ParseFromMessage(message,ref offset);
			return v;
		}
	}
}
