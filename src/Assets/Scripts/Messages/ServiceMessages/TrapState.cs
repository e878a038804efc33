/*
 * Holds a trap's state: an attacker id, optional hit parameters and influence, a list of stat
 * modifier strings, hit and cooldown counters, the power id and type, a team, and a position given
 * by posx, lane and depth. It converts to and from a positional message and a keyed database
 * object, nesting HitParams and Influence in both forms. In the message form, each optional object
 * is preceded by a presence flag and the list by its length. ParseFromMessage must consume slots
 * in exactly the order Serialize writes them, and Copy relies on that symmetry to produce a
 * detached instance.
 */
using ServiceMessages;
using Common;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Linq;


namespace Messages {
	public class TrapState {
		public int attackerId = 0;
		public HitParams hitParams = null;
		public Influence influence = null;
		/// <summary>
		/// Starts as an empty list, so serializing a fresh instance writes a length of 0 and no
		/// strings.
		/// </summary>
		public System.Collections.Generic.List<System.String> statModifiers = new System.Collections.Generic.List<System.String>();
		public int hits_left = 0;
		public float hit_cooldown = 0.0f;
		public float cooldown = 0.0f;
		public string powerId = string.Empty;
		public PowerType powerType = 0;
		public PlayerTeam team = 0;
		public float posx = 0.0f;
		public int lane = 0;
		public int depth = 0;
		public float attackerSpeed = 0.0f;

		public TrapState() {
		}

		public void Serialize(ServiceMessages.Message message) {
			message.Add(attackerId);
			if(hitParams != null){
				message.Add(true);
				hitParams.Serialize(message);
			}else{
				message.Add(false);
			}
			if(influence != null){
				message.Add(true);
				influence.Serialize(message);
			}else{
				message.Add(false);
			}
			// The length prefix is written before the strings; a null list is written as length 0,
			// which parses back as an empty list rather than null.
			message.Add(statModifiers == null ? 0 : statModifiers.Count());
			if(statModifiers != null) {
				foreach(System.String msg in statModifiers){
					message.Add(msg);
				}
			}
			message.Add(hits_left);
			message.Add(hit_cooldown);
			message.Add(cooldown);
			message.Add(powerId);
			message.Add((int)powerType);
			message.Add((int)team);
			message.Add(posx);
			message.Add(lane);
			message.Add(depth);
			message.Add(attackerSpeed);
		}

		public void ParseFromMessage(ServiceMessages.Message message) {
			uint offset = 0;
			ParseFromMessage(message, ref offset);
		}

		/// <summary>
		/// With both nested objects null and two modifiers, the slots are attackerId at 0, presence
		/// flags at 1 and 2, the length at 3, the strings at 4 and 5, then the ten remaining
		/// scalars at 6 to 15, leaving offset at 16.
		/// </summary>
		public void ParseFromMessage(ServiceMessages.Message message, ref uint offset) {
			attackerId = message.GetInt(offset++);
			if(message.GetBoolean(offset++)){
				if(hitParams == null){
					hitParams = new HitParams();
				}
				hitParams.ParseFromMessage(message, ref offset);
			}else{
				hitParams = null;
			}
			// When an influence is present, its ten slots are consumed here through the shared
			// offset before the list length is read.
			if(message.GetBoolean(offset++)){
				if(influence == null){
					influence = new Influence();
				}
				influence.ParseFromMessage(message, ref offset);
			}else{
				influence = null;
			}
			// The list is emptied before it is refilled, so modifiers from an earlier parse never
			// survive into the new state.
			int statModifiers_length = message.GetInt(offset++);
			if(statModifiers == null){
				statModifiers = new System.Collections.Generic.List<System.String>();
			} else {
				statModifiers.Clear();
			}
			for(uint statModifiers_index=0; statModifiers_index < statModifiers_length; statModifiers_index++){
				if(statModifiers.Count > statModifiers_index){
					statModifiers[(int)statModifiers_index] = message.GetString(offset++);
				}else{
					statModifiers.Add(message.GetString(offset++));
				}
			}
			hits_left = message.GetInt(offset++);
			hit_cooldown = message.GetFloat(offset++);
			cooldown = message.GetFloat(offset++);
			powerId = message.GetString(offset++);
			powerType = (PowerType)message.GetInt(offset++);
			team = (PlayerTeam)message.GetInt(offset++);
			posx = message.GetFloat(offset++);
			lane = message.GetInt(offset++);
			depth = message.GetInt(offset++);
			attackerSpeed = message.GetFloat(offset++);
		}

		public Persistence.DatabaseObject ToDatabaseObject() {
			Persistence.DatabaseObject ret = new Persistence.DatabaseObject();
			ret.Set("attackerId", attackerId);
			ret.Set("hitParams_is_null", hitParams == null);
			if(hitParams != null){
				ret.Set("hitParams", hitParams.ToDatabaseObject());
			}
			ret.Set("influence_is_null", influence == null);
			if(influence != null){
				ret.Set("influence", influence.ToDatabaseObject());
			}

			// This local array shadows the field, so the field is reached through this; the
			// strings are copied into the array in list order.
			Persistence.DatabaseArray statModifiers = new Persistence.DatabaseArray();
			this.statModifiers.ForEach(o => statModifiers.Add(o));
			ret.Set("statModifiers", statModifiers);
			ret.Set("hits_left", hits_left);
			ret.Set("hit_cooldown", hit_cooldown);
			ret.Set("cooldown", cooldown);
			ret.Set("powerId", powerId);
			ret.Set("powerType", (int)powerType);
			ret.Set("team", (int)team);
			ret.Set("posx", posx);
			ret.Set("lane", lane);
			ret.Set("depth", depth);
			ret.Set("attackerSpeed", attackerSpeed);
			return ret;
		}

		public void FromDatabaseObject(Persistence.DatabaseObject dbObject) {
			attackerId = dbObject.GetInt("attackerId", 0);
			if(dbObject.GetBool("hitParams_is_null") == true && dbObject.GetBool("hitParams_is_null").HasValue){
				hitParams = null;
			}else if(dbObject.Contains("hitParams")){
				if(hitParams == null){
					hitParams = new HitParams();
				}
				hitParams.FromDatabaseObject(dbObject.GetObject("hitParams"));
			}
			if(dbObject.GetBool("influence_is_null") == true && dbObject.GetBool("influence_is_null").HasValue){
				influence = null;
			}else if(dbObject.Contains("influence")){
				if(influence == null){
					influence = new Influence();
				}
				influence.FromDatabaseObject(dbObject.GetObject("influence"));
			}

			// If the key is missing, the existing modifiers are kept; otherwise they are replaced
			// by the stored strings in order.
			Persistence.DatabaseArray statModifiers = dbObject.GetArray("statModifiers");
			if(statModifiers != null){
				this.statModifiers.Clear();
				for(int i=0; i < statModifiers.Count(); i++){
					this.statModifiers.Add(statModifiers.GetString(i));
				}
			}
			hits_left = dbObject.GetInt("hits_left", 0);
			hit_cooldown = dbObject.GetFloat("hit_cooldown", 0.0f);
			cooldown = dbObject.GetFloat("cooldown", 0.0f);
			powerId = dbObject.GetString("powerId", string.Empty);
			powerType = (PowerType)dbObject.GetInt("powerType").Value;
			team = (PlayerTeam)dbObject.GetInt("team").Value;
			posx = dbObject.GetFloat("posx", 0.0f);
			lane = dbObject.GetInt("lane", 0);
			depth = dbObject.GetInt("depth", 0);
			attackerSpeed = dbObject.GetFloat("attackerSpeed", 0.0f);
		}

		/// <summary>
		/// object.Equals treats two null nested objects as equal and a null against a non-null as
		/// unequal; the modifier lists must match element by element and in order.
		/// </summary>
		public override bool Equals(object other) {
			TrapState el = other as TrapState;
			if(el == null){
				return false;
			}

			bool result =  (attackerId.Equals(el.attackerId))
 && (object.Equals(hitParams, el.hitParams))
 && (object.Equals(influence, el.influence))
 && (statModifiers.SequenceEqual(el.statModifiers))
 && (hits_left.Equals(el.hits_left))
 && (hit_cooldown.Equals(el.hit_cooldown))
 && (cooldown.Equals(el.cooldown))
 && (powerId.Equals(el.powerId))
 && (powerType.Equals(el.powerType))
 && (team.Equals(el.team))
 && (posx.Equals(el.posx))
 && (lane.Equals(el.lane))
 && (depth.Equals(el.depth))
 && (attackerSpeed.Equals(el.attackerSpeed));

			return result;
		}

		public override int GetHashCode() {
			int hash = 13;
			hash = (hash * 7) + attackerId.GetHashCode();
			hash = (hash * 7) + (hitParams == null ? 0 : hitParams.GetHashCode());
			hash = (hash * 7) + (influence == null ? 0 : influence.GetHashCode());
			// The list adds its own fold that starts at 0 and multiplies by 7, so the result
			// depends on order, and a null entry contributes 0.
			hash = (hash * 7) + statModifiers.Aggregate(0, (h, s) => (h * 7) + (s == null ? 0 : s.GetHashCode()));
			hash = (hash * 7) + hits_left.GetHashCode();
			hash = (hash * 7) + hit_cooldown.GetHashCode();
			hash = (hash * 7) + cooldown.GetHashCode();
			hash = (hash * 7) + powerId.GetHashCode();
			hash = (hash * 7) + powerType.GetHashCode();
			hash = (hash * 7) + team.GetHashCode();
			hash = (hash * 7) + posx.GetHashCode();
			hash = (hash * 7) + lane.GetHashCode();
			hash = (hash * 7) + depth.GetHashCode();
			hash = (hash * 7) + attackerSpeed.GetHashCode();
			return hash;
		}

		/// <summary>
		/// The copy gets its own HitParams, Influence and list instances, because parsing into a
		/// fresh TrapState allocates each of them.
		/// </summary>
		public TrapState Copy() {
			Message message = Message.Create("TrapState");
			this.Serialize(message);
			TrapState copy = new TrapState();
			uint offset = 0;
			copy.ParseFromMessage(message, ref offset);
			return copy;
		}
	}
}
