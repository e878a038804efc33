/*
 * Holds a cooldown and an optional attack context. It writes them to a message and reads them back
 * in the same order: the cooldown, a presence flag, then the context's own fields when the flag is
 * true. It also stores them as a database object and compares them by value.
 */
using ServiceMessages;

namespace Messages {
	public class FractionedAttackState {
		public float cooldown = 0.0f;
		public AttackContextState attackContext = null;

		public FractionedAttackState() {
		}

		public void Serialize(ServiceMessages.Message message) {
			message.Add(cooldown);
			if(attackContext != null){
				message.Add(true);
				attackContext.Serialize(message);
			}else{
				message.Add(false);
			}
		}

		/// <summary>
		/// The offset moves past every field read, so the caller keeps reading after this state,
		/// and an existing context object is reused rather than replaced.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			cooldown = message.GetFloat(offset++);
			if(message.GetBoolean(offset++)){
				if(attackContext == null) attackContext = new AttackContextState();
				attackContext.ParseFromMessage(message, ref offset);
			}else{
				attackContext = null;
			}
		}

		public Persistence.DatabaseObject ToDatabaseObject() {
			var dbObject = new Persistence.DatabaseObject();
			dbObject.Set("cooldown", cooldown);
			dbObject.Set("attackContext_is_null", attackContext == null);
			if(attackContext != null){
				dbObject.Set("attackContext", attackContext.ToDatabaseObject());
			}
			return dbObject;
		}

		public override bool Equals(object other) {
			var el = other as FractionedAttackState;
			if(el == null){
				return false;
			}
			return cooldown.Equals(el.cooldown) && (attackContext == null ? el.attackContext == null : attackContext.Equals(el.attackContext));
		}

		public override int GetHashCode() {
			// Folds the fields as (13·7 + cooldown)·7 + context, with a null context counting 0,
			// so states that Equals calls equal also hash alike.
			int hash = 13;
			hash = (hash * 7) + cooldown.GetHashCode();
			hash = (hash * 7) + (attackContext == null ? 0 : attackContext.GetHashCode());
			return hash;
		}
	}
}
