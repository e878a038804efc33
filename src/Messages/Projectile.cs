/*
 * Records a projectile's integer id and float position. It writes them to and reads them from a
 * Message as two slots in that order, or stores them in a database object under keys that match
 * the field names.
 */
using ServiceMessages;

namespace Messages
{
	public class Projectile
	{
		public int id;
		public float posx;

		public Projectile ()
		{
		}

		public void Serialize (Message message)
		{
			message.Add (id);
			message.Add (posx);
		}

		public void ParseFromMessage (Message message)
		{
			uint offset = 0;
			ParseFromMessage (message, ref offset);
		}

		/// <summary>
		/// Reads id and then posx, leaving offset two slots further on so an enclosing parser can
		/// continue after it.
		/// </summary>
		public void ParseFromMessage (Message message, ref uint offset)
		{
			id = message.GetInt (offset++);
			posx = message.GetFloat (offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject ()
		{
			var obj = new Persistence.DatabaseObject ();
			obj.Set ("id", id);
			obj.Set ("posx", posx);
			return obj;
		}

		public void FromDatabaseObject (Persistence.DatabaseObject dbObject)
		{
			id = dbObject.GetInt ("id", 0);
			posx = dbObject.GetFloat ("posx", 0f);
		}

		public override bool Equals (object other)
		{
			var o = other as Projectile;
			if (o == null) {
				return false;
			}
			return id.Equals (o.id) && posx.Equals (o.posx);
		}

		public override int GetHashCode ()
		{
			int hash = 13;
			hash = (hash * 7) + id.GetHashCode ();
			hash = (hash * 7) + posx.GetHashCode ();
			return hash;
		}

		/// <summary>
		/// Round-trips through a fresh Message to produce a separate instance with the same values.
		/// </summary>
		public Projectile Copy ()
		{
			var m = Message.Create (GetType ().Name);
			Serialize (m);
			uint offset = 0;
			var copy = new Projectile ();
			copy.ParseFromMessage (m, ref offset);
			return copy;
		}
	}
}
