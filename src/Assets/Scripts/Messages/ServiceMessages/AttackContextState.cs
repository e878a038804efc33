/*
 * Holds who attacks whom in which round, with optional hit parameters and an element, and converts
 * that state to and from two forms: an ordered slot message and a keyed database object. Serialize
 * and ParseFromMessage must write and read the fields in the same order, because message values
 * are located only by position. Copy reuses that message path to build an independent instance.
 */
using ServiceMessages;
using Common;


namespace Messages {
	public class AttackContextState {
		public int attackerId = 0;
		public int enemyId = 0;
		public HitParams hitParams = null;
		public Element element = 0;
		public int currentRound = 0;

		public AttackContextState() {
		}

		public void Serialize(ServiceMessages.Message message) {
			message.Add(attackerId);
			message.Add(enemyId);
			// A boolean presence slot comes before the nested hit parameters so the reader knows
			// whether to consume their slots; when they are null, only the false slot is written.
			if(hitParams != null){
				message.Add(true);
				hitParams.Serialize(message);
			}else{
				message.Add(false);
			}
			message.Add((int)element);
			message.Add(currentRound);
		}

		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// Reads from offset and leaves it just past the last slot read, so a caller embedding this
		/// object can keep parsing from there; with null hit parameters, starting at 0 reads slots
		/// 0 to 4 and leaves offset at 5.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			attackerId = message.GetInt(offset++);
			enemyId = message.GetInt(offset++);
			if(message.GetBoolean(offset++)){
				// An existing HitParams instance is reused and overwritten rather than replaced.
				if(hitParams == null){
					hitParams = new HitParams();
				}
				hitParams.ParseFromMessage(message, ref offset);
			}else{
				hitParams = null;
			}
			element = (Element)message.GetInt(offset++);
			currentRound = message.GetInt(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject ret = new Persistence.DatabaseObject();
			ret.Set("attackerId", attackerId);
			ret.Set("enemyId", enemyId);
			ret.Set("hitParams_is_null", hitParams == null);
			if(hitParams != null){
				ret.Set("hitParams", hitParams.ToDatabaseObject());
			}
			ret.Set("element", (int)element);
			ret.Set("currentRound", currentRound);
			return ret;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			attackerId = dbObject.GetInt("attackerId", 0);
			enemyId = dbObject.GetInt("enemyId", 0);
			// The explicit null flag wins; if the flag is absent or false and no hitParams key
			// exists, the current hitParams is left as it is.
			if(dbObject.GetBool("hitParams_is_null") == true && dbObject.GetBool("hitParams_is_null").HasValue){
				hitParams = null;
			}else if(dbObject.Contains("hitParams")){
				if(hitParams == null){
					hitParams = new HitParams();
				}
				hitParams.FromDatabaseObject(dbObject.GetObject("hitParams"));
			}
			element = (Element)dbObject.GetInt("element").Value;
			currentRound = dbObject.GetInt("currentRound", 0);
		}

		public override bool Equals(object other) {
			AttackContextState el = other as AttackContextState;
			if(el == null){
				return false;
			}

			bool result =  (attackerId.Equals(el.attackerId))
 && (enemyId.Equals(el.enemyId))
 && (hitParams == null ? el.hitParams == null : hitParams.Equals(el.hitParams))
 && (element.Equals(el.element))
 && (currentRound.Equals(el.currentRound));

			return result;
		}

		/// <summary>
		/// Folds each field into a running value as hash*7 plus the field's hash, starting at 13;
		/// with all fields at their defaults this goes 13, 91, 637, 4459, 31213, 218491. Arithmetic
		/// is unchecked by default, so large values wrap.
		/// </summary>
		public override int GetHashCode() {
			int hash = 13;
			hash = (hash * 7) + attackerId.GetHashCode();
			hash = (hash * 7) + enemyId.GetHashCode();
			hash = (hash * 7) + (hitParams == null ? 0 : hitParams.GetHashCode());
			hash = (hash * 7) + element.GetHashCode();
			hash = (hash * 7) + currentRound.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Round-trips through a fresh message, and because the new instance starts with null
		/// hitParams, parsing allocates its own HitParams instead of sharing this one's.
		/// </summary>
		public AttackContextState Copy() {
			Message message = Message.Create("AttackContextState");
			this.Serialize(message);
			AttackContextState copy = new AttackContextState();
			uint offset = 0;
			copy.ParseFromMessage(message, ref offset);
			return copy;
		}
	}
}
