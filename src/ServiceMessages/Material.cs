/*
 * Describes one material reward with display metadata and a quantity, and converts it to and from
 * a positional Message and a Persistence.DatabaseObject. Serialize and the offset-taking
 * ParseFromMessage share the same six-slot order, which Copy depends on for its round trip. Bundle
 * embeds materials in its own message through the shared offset.
 */
namespace ServiceMessages
{
	[System.Diagnostics.DebuggerDisplayAttribute("{quantity} x {id}")]
	public class Material
	{
		
		public string id = string.Empty;
		
		public string element = string.Empty;
		
		/// <summary>
		/// Asset path referencing the icon corresponding to this material.
		/// </summary>
		public string icon = string.Empty;
		
		/// <summary>
		/// Translatable string ID for the material name.
		/// </summary>
		public string tid_name = string.Empty;
		
		/// <summary>
		/// Translatable string ID for the material long description.
		/// </summary>
		public string text_long = string.Empty;
		
		public int quantity = default(int);
		
		public Material ()  {
		}
		
		/// <summary>
		/// Always writes exactly six slots in this order; changing the order or the count shifts
		/// every slot that follows in an enclosing Bundle message.
		/// </summary>
		public void Serialize(Message message) {
			message.Add(id);
			message.Add(element);
			message.Add(icon);
			message.Add(tid_name);
			message.Add(text_long);
			message.Add(quantity);
		}
		
		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage(message,ref offset);
		}
		
		/// <summary>
		/// Consumes six slots and leaves offset just after this material, so the caller's next
		/// field lines up.
		/// </summary>
		public void ParseFromMessage(Message message,ref uint offset) {
			this.id = (string)message.GetString(offset++);
			this.element = (string)message.GetString(offset++);
			this.icon = (string)message.GetString(offset++);
			this.tid_name = (string)message.GetString(offset++);
			this.text_long = (string)message.GetString(offset++);
			this.quantity = (int)message.GetInt(offset++);
		}
		
		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject dbObject = new Persistence.DatabaseObject();
			dbObject.Set("id", id);
			dbObject.Set("element", element);
			dbObject.Set("icon", icon);
			dbObject.Set("tid_name", tid_name);
			dbObject.Set("text_long", text_long);
			dbObject.Set("quantity", quantity);
			return dbObject;
		}
		
		/// <summary>
		/// Each missing key falls back to an empty string or 0.
		/// </summary>
		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			this.id = dbObject.GetString("id", string.Empty);
			this.element = dbObject.GetString("element", string.Empty);
			this.icon = dbObject.GetString("icon", string.Empty);
			this.tid_name = dbObject.GetString("tid_name", string.Empty);
			this.text_long = dbObject.GetString("text_long", string.Empty);
			this.quantity = dbObject.GetInt("quantity", default(int));
		}
		
		public override bool Equals(object other) {
			var p = other as Material;
			if (p == null) return false;
			return id.Equals(p.id)	&&	element.Equals(p.element)	&&	icon.Equals(p.icon)	&&	tid_name.Equals(p.tid_name)	&&	text_long.Equals(p.text_long)	&&	quantity.Equals(p.quantity);
		}
		/// <summary>
		/// Starts at 13, then multiplies by 7 and adds each field hash in turn, wrapping on int
		/// overflow; every field that Equals compares is included.
		/// </summary>
		public override int GetHashCode() {
			var hash = 13;
			hash = (hash * 7) + this.id.GetHashCode();
			hash = (hash * 7) + this.element.GetHashCode();
			hash = (hash * 7) + this.icon.GetHashCode();
			hash = (hash * 7) + this.tid_name.GetHashCode();
			hash = (hash * 7) + this.text_long.GetHashCode();
			hash = (hash * 7) + this.quantity.GetHashCode();
			return hash;
		}
		
		public Material Copy() {
			var message = Message.Create("Material");
			Serialize(message);
			var v = new Material();
			uint offset = 0;
			v.ParseFromMessage(message,ref offset);
			return v;
		}
	}
}
