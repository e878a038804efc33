/*
 * Holds a unit's combat stats and three optional parameter groups (area attack, projectile, hit),
 * and converts each of them to and from two formats: a positional Message, where values sit in
 * numbered slots, and a keyed DatabaseObject. Serialize and ParseFromMessage must agree slot for
 * slot, and nested groups share one running offset, passed by ref, so a parent's reading continues
 * right after a child's fields. Optional groups and lists are written with a leading presence flag
 * or count so the reader knows how many slots to consume. Each type also has value equality, a
 * matching hash, and a deep Copy made by writing itself to a fresh Message and parsing that back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Persistence;
using Common;

namespace Messages {
    [System.Diagnostics.DebuggerDisplay("{name}.Stats")]
    public class UnitStats {
        #region messageMembers
        /// <summary>
        /// Starts non-null because Equals and GetHashCode call methods on name directly.
        /// </summary>
        public string name = string.Empty;
        public float range;
        public float hysteresis;
        public int dps;
        public int magic_dps;
        public float resistance;
        public float magic_resistance;
        public float speed;
        public float attack_rate;
        public float charge;
        public float recover;
        public float radius;
        public int hp;
        public int hp_regen;
        public float mana_reload_rate;
        public float shield;
        public float shield_regen;
        public float shield_regen_time;
        public int multiplicity;
        /// <summary>
        /// Written to a message as a count followed by one float per entry, so its length can vary
        /// from message to message.
        /// </summary>
        public List<float> tier_cooldowns = new List<float>();
        /// <summary>
        /// May be null. In a message it is preceded by a boolean presence flag; in the database it
        /// has a separate "_is_null" key.
        /// </summary>
        public AreaAttack areaAttack;
        public ProjectileParams projectile_params;
        public HitParams hitParams;
        public bool continuous;
        public List<string> statModifiers = new List<string>();
        /// <summary>
        /// Stored as its underlying int in both the message and the database.
        /// </summary>
        public Element element;
        #endregion
        /// <summary>
        /// Appends every field in a fixed order. The 19 scalars take slots 0 to 18 and the cooldown
        /// count takes slot 19, with everything after that shifting by the lengths of the lists and
        /// the optional groups.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(name);
            message.Add(range);
            message.Add(hysteresis);
            message.Add(dps);
            message.Add(magic_dps);
            message.Add(resistance);
            message.Add(magic_resistance);
            message.Add(speed);
            message.Add(attack_rate);
            message.Add(charge);
            message.Add(recover);
            message.Add(radius);
            message.Add(hp);
            message.Add(hp_regen);
            message.Add(mana_reload_rate);
            message.Add(shield);
            message.Add(shield_regen);
            message.Add(shield_regen_time);
            message.Add(multiplicity);
            // A null list is written as count 0, so the reader rebuilds it as empty. For example,
            // [1.5, 3] writes 2 into slot 19, then 1.5 and 3 into slots 20 and 21.
            message.Add(tier_cooldowns == null ? 0 : tier_cooldowns.Count());
            if (tier_cooldowns != null) {
                foreach (float o in tier_cooldowns)
                    message.Add(o);
            }
            // The flag tells ParseFromMessage whether to consume the group's fields. A present
            // AreaAttack adds 1 + 3 slots; an absent one adds only the flag.
            if (areaAttack != null) {
                message.Add(true);
                areaAttack.Serialize(message);
            } else {
                message.Add(false);
            }
            if (projectile_params != null) {
                message.Add(true);
                projectile_params.Serialize(message);
            } else {
                message.Add(false);
            }
            if (hitParams != null) {
                message.Add(true);
                hitParams.Serialize(message);
            } else {
                message.Add(false);
            }
            message.Add(continuous);
            // Uses the same count-then-items layout as tier_cooldowns, with one string per slot.
            message.Add(statModifiers == null ? 0 : statModifiers.Count());
            if (statModifiers != null) {
                foreach (string o in statModifiers)
                    message.Add(o);
            }
            message.Add((int)element);
        }
        /// <summary>
        /// Parses from slot 0, for a message that holds only this object.
        /// </summary>
        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads the fields in exactly the order Serialize wrote them, advancing offset by one per
        /// slot, including inside nested groups. On return, offset points just past element, so a
        /// caller can go on reading. With no cooldowns, no groups and no modifiers, 26 slots are
        /// read and offset ends at 26.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            name = message.GetString(offset++);
            range = message.GetFloat(offset++);
            hysteresis = message.GetFloat(offset++);
            dps = message.GetInt(offset++);
            magic_dps = message.GetInt(offset++);
            resistance = message.GetFloat(offset++);
            magic_resistance = message.GetFloat(offset++);
            speed = message.GetFloat(offset++);
            attack_rate = message.GetFloat(offset++);
            charge = message.GetFloat(offset++);
            recover = message.GetFloat(offset++);
            radius = message.GetFloat(offset++);
            hp = message.GetInt(offset++);
            hp_regen = message.GetInt(offset++);
            mana_reload_rate = message.GetFloat(offset++);
            shield = message.GetFloat(offset++);
            shield_regen = message.GetFloat(offset++);
            shield_regen_time = message.GetFloat(offset++);
            multiplicity = message.GetInt(offset++);
            // The existing list instance is reused rather than replaced, so other holders of the
            // reference see the new contents.
            int tier_cooldownsCount = message.GetInt(offset++);
            if (tier_cooldowns == null) {
                tier_cooldowns = new List<float>();
            } else {
                tier_cooldowns.Clear();
            }
            // Because the list was just cleared, it ends with exactly the serialized count of
            // entries.
            for (uint tier_cooldownsIndex = 0; tier_cooldownsIndex < tier_cooldownsCount; tier_cooldownsIndex++) {
                if (tier_cooldowns.Count > tier_cooldownsIndex) {
                    tier_cooldowns[(int)tier_cooldownsIndex] = message.GetFloat(offset++);
                } else {
                    tier_cooldowns.Add(message.GetFloat(offset++));
                }
            }
            // When the flag is set, an existing group instance is filled in place, or a new one is
            // created; the nested parse moves the shared offset past that group's fields.
            if (message.GetBoolean(offset++)) {
                if (areaAttack == null) areaAttack = new AreaAttack();
                areaAttack.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++)) {
                if (projectile_params == null) projectile_params = new ProjectileParams();
                projectile_params.ParseFromMessage(message, ref offset);
            }
            if (message.GetBoolean(offset++)) {
                if (hitParams == null) hitParams = new HitParams();
                hitParams.ParseFromMessage(message, ref offset);
            }
            continuous = message.GetBoolean(offset++);
            // Handled like tier_cooldowns: the list is cleared, then filled to exactly the
            // serialized count.
            int statModifiersCount = message.GetInt(offset++);
            if (statModifiers == null) {
                statModifiers = new List<string>();
            } else {
                statModifiers.Clear();
            }
            for (uint statModifiersIndex = 0; statModifiersIndex < statModifiersCount; statModifiersIndex++) {
                if (statModifiers.Count > statModifiersIndex) {
                    statModifiers[(int)statModifiersIndex] = message.GetString(offset++);
                } else {
                    statModifiers.Add(message.GetString(offset++));
                }
            }
            // The int is cast straight to Element, with no check against the defined values.
            element = (Element)message.GetInt(offset++);
        }
        /// <summary>
        /// Builds a keyed record in which order does not matter, unlike in the message. Each
        /// optional group gets an explicit boolean "_is_null" entry, and its sub-object is written
        /// only when it is present.
        /// </summary>
        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("name", name);
            dbObject.Set("range", range);
            dbObject.Set("hysteresis", hysteresis);
            dbObject.Set("dps", dps);
            dbObject.Set("magic_dps", magic_dps);
            dbObject.Set("resistance", resistance);
            dbObject.Set("magic_resistance", magic_resistance);
            dbObject.Set("speed", speed);
            dbObject.Set("attack_rate", attack_rate);
            dbObject.Set("charge", charge);
            dbObject.Set("recover", recover);
            dbObject.Set("radius", radius);
            dbObject.Set("hp", hp);
            dbObject.Set("hp_regen", hp_regen);
            dbObject.Set("mana_reload_rate", mana_reload_rate);
            dbObject.Set("shield", shield);
            dbObject.Set("shield_regen", shield_regen);
            dbObject.Set("shield_regen_time", shield_regen_time);
            dbObject.Set("multiplicity", multiplicity);
            // This local shadows the field; "this." refers to the field being copied from.
            DatabaseArray tier_cooldowns = new DatabaseArray();
            this.tier_cooldowns.ForEach(o => tier_cooldowns.Add(o));
            dbObject.Set("tier_cooldowns", tier_cooldowns);
            // The null flag is always written, so the reader can tell "was null" apart from "key
            // missing".
            dbObject.Set("areaAttack_is_null", areaAttack == null);
            if (areaAttack != null) {
                dbObject.Set("areaAttack", areaAttack.ToDatabaseObject());
            }
            dbObject.Set("projectile_params_is_null", projectile_params == null);
            if (projectile_params != null) {
                dbObject.Set("projectile_params", projectile_params.ToDatabaseObject());
            }
            dbObject.Set("hitParams_is_null", hitParams == null);
            if (hitParams != null) {
                dbObject.Set("hitParams", hitParams.ToDatabaseObject());
            }
            dbObject.Set("continuous", continuous);
            DatabaseArray statModifiers = new DatabaseArray();
            this.statModifiers.ForEach(o => statModifiers.Add(o));
            dbObject.Set("statModifiers", statModifiers);
            dbObject.Set("element", (int)element);
            return dbObject;
        }
        /// <summary>
        /// Loads the fields by key. Missing scalar keys fall back to 0, empty string or false,
        /// while missing arrays and optional groups leave the current values in place, so the
        /// result can depend on the instance's earlier state.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            name = dbObject.GetString("name", string.Empty);
            range = dbObject.GetFloat("range", 0);
            hysteresis = dbObject.GetFloat("hysteresis", 0);
            dps = dbObject.GetInt("dps", 0);
            magic_dps = dbObject.GetInt("magic_dps", 0);
            resistance = dbObject.GetFloat("resistance", 0);
            magic_resistance = dbObject.GetFloat("magic_resistance", 0);
            speed = dbObject.GetFloat("speed", 0);
            attack_rate = dbObject.GetFloat("attack_rate", 0);
            charge = dbObject.GetFloat("charge", 0);
            recover = dbObject.GetFloat("recover", 0);
            radius = dbObject.GetFloat("radius", 0);
            hp = dbObject.GetInt("hp", 0);
            hp_regen = dbObject.GetInt("hp_regen", 0);
            mana_reload_rate = dbObject.GetFloat("mana_reload_rate", 0);
            shield = dbObject.GetFloat("shield", 0);
            shield_regen = dbObject.GetFloat("shield_regen", 0);
            shield_regen_time = dbObject.GetFloat("shield_regen_time", 0);
            multiplicity = dbObject.GetInt("multiplicity", 0);
            // The current list is cleared and refilled only when the array exists in the record;
            // otherwise its contents are kept.
            DatabaseArray tier_cooldowns = dbObject.GetArray("tier_cooldowns");
            if (tier_cooldowns != null) {
                this.tier_cooldowns.Clear();
                for (int i = 0; i < tier_cooldowns.Count(); i++) {
                    this.tier_cooldowns.Add(tier_cooldowns.GetFloat(i));
                }
            }
            // The group is set to null only when the flag is stored as true. Otherwise it is
            // loaded if its key exists, reusing an existing instance, and is left unchanged if the
            // key does not exist.
            if (dbObject.GetBool("areaAttack_is_null") == true && dbObject.GetBool("areaAttack_is_null").HasValue) {
                if (areaAttack != null) areaAttack = null;
            } else if (dbObject.Contains("areaAttack")) {
                if (areaAttack == null) areaAttack = new AreaAttack();
                areaAttack.FromDatabaseObject(dbObject.GetObject("areaAttack"));
            }
            if (dbObject.GetBool("projectile_params_is_null") == true && dbObject.GetBool("projectile_params_is_null").HasValue) {
                if (projectile_params != null) projectile_params = null;
            } else if (dbObject.Contains("projectile_params")) {
                if (projectile_params == null) projectile_params = new ProjectileParams();
                projectile_params.FromDatabaseObject(dbObject.GetObject("projectile_params"));
            }
            if (dbObject.GetBool("hitParams_is_null") == true && dbObject.GetBool("hitParams_is_null").HasValue) {
                if (hitParams != null) hitParams = null;
            } else if (dbObject.Contains("hitParams")) {
                if (hitParams == null) hitParams = new HitParams();
                hitParams.FromDatabaseObject(dbObject.GetObject("hitParams"));
            }
            // A missing key gives false.
            continuous = dbObject.GetBool("continuous", false);
            DatabaseArray statModifiers = dbObject.GetArray("statModifiers");
            if (statModifiers != null) {
                this.statModifiers.Clear();
                for (int i = 0; i < statModifiers.Count(); i++) {
                    this.statModifiers.Add(statModifiers.GetString(i));
                }
            }
            // Unlike the other fields, this one has no default: it is read through .Value, so the
            // record is expected to contain an "element" entry.
            element = (Element)dbObject.GetInt("element").Value;
        }
        /// <summary>
        /// Compares values field by field. Floats use float.Equals, so NaN equals NaN. Lists must
        /// hold the same items in the same order, and an optional group equals the other side's
        /// only if both are null or its own Equals says so. A null or differently typed argument
        /// gives false.
        /// </summary>
        public override bool Equals(System.Object other) {
            var that = other as UnitStats;
            if (that == null) return false;
            return name.Equals(that.name) && range.Equals(that.range) && hysteresis.Equals(that.hysteresis) && dps.Equals(that.dps) && magic_dps.Equals(that.magic_dps) && resistance.Equals(that.resistance) && magic_resistance.Equals(that.magic_resistance) && speed.Equals(that.speed) && attack_rate.Equals(that.attack_rate) && charge.Equals(that.charge) && recover.Equals(that.recover) && radius.Equals(that.radius) && hp.Equals(that.hp) && hp_regen.Equals(that.hp_regen) && mana_reload_rate.Equals(that.mana_reload_rate) && shield.Equals(that.shield) && shield_regen.Equals(that.shield_regen) && shield_regen_time.Equals(that.shield_regen_time) && multiplicity.Equals(that.multiplicity) && tier_cooldowns.SequenceEqual(that.tier_cooldowns) && (areaAttack == null ? that.areaAttack == null : areaAttack.Equals(that.areaAttack)) && (projectile_params == null ? that.projectile_params == null : projectile_params.Equals(that.projectile_params)) && (hitParams == null ? that.hitParams == null : hitParams.Equals(that.hitParams)) && continuous.Equals(that.continuous) && statModifiers.SequenceEqual(that.statModifiers) && element.Equals(that.element);
        }
        /// <summary>
        /// Folds each field in the same order as Equals: start at 13, then multiply by 7 and add
        /// the next hash, so objects that are equal get equal hashes. Overflow wraps around in the
        /// default unchecked context. Lists are folded the same way starting from 0, and a null
        /// group or null modifier string adds 0.
        /// </summary>
        public override int GetHashCode() {
            int result = 13;
            result = (result * 7) + name.GetHashCode();
            result = (result * 7) + range.GetHashCode();
            result = (result * 7) + hysteresis.GetHashCode();
            result = (result * 7) + dps.GetHashCode();
            result = (result * 7) + magic_dps.GetHashCode();
            result = (result * 7) + resistance.GetHashCode();
            result = (result * 7) + magic_resistance.GetHashCode();
            result = (result * 7) + speed.GetHashCode();
            result = (result * 7) + attack_rate.GetHashCode();
            result = (result * 7) + charge.GetHashCode();
            result = (result * 7) + recover.GetHashCode();
            result = (result * 7) + radius.GetHashCode();
            result = (result * 7) + hp.GetHashCode();
            result = (result * 7) + hp_regen.GetHashCode();
            result = (result * 7) + mana_reload_rate.GetHashCode();
            result = (result * 7) + shield.GetHashCode();
            result = (result * 7) + shield_regen.GetHashCode();
            result = (result * 7) + shield_regen_time.GetHashCode();
            result = (result * 7) + multiplicity.GetHashCode();
            result = (result * 7) + tier_cooldowns.Aggregate(0, (h, c) => (h * 7) + c.GetHashCode());
            result = (result * 7) + (areaAttack == null ? 0 : areaAttack.GetHashCode());
            result = (result * 7) + (projectile_params == null ? 0 : projectile_params.GetHashCode());
            result = (result * 7) + (hitParams == null ? 0 : hitParams.GetHashCode());
            result = (result * 7) + continuous.GetHashCode();
            result = (result * 7) + statModifiers.Aggregate(0, (h, s) => (h * 7) + (s == null ? 0 : s.GetHashCode()));
            result = (result * 7) + element.GetHashCode();
            return result;
        }
        /// <summary>
        /// Makes a deep copy by round-tripping through a new Message. Parsing into a fresh
        /// UnitStats creates new lists and new group instances, so the copy shares no mutable state
        /// with the original.
        /// </summary>
        public UnitStats Copy() {
            var message = Message.Create("UnitStats");
            this.Serialize(message);
            UnitStats copy = new UnitStats();
            uint parseOffset = 0;
            copy.ParseFromMessage(message, ref parseOffset);
            return copy;
        }
        /// <summary>
        /// The part of one attack cycle left after charging and recovering. For example,
        /// attack_rate 1.0, charge 0.25 and recover 0.25 give 0.5. The value is not clamped, so it
        /// goes negative when charge plus recover exceeds attack_rate.
        /// </summary>
        public float attack_idle { get { return attack_rate - charge - recover; } }
    }
    /// <summary>
    /// Holds three floats in a fixed three-slot layout.
    /// </summary>
    public class AreaAttack {
        public float radius;
        public float first;
        public float others;
        /// <summary>
        /// Takes exactly three slots, which UnitStats counts on when it reads whatever follows.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(radius);
            message.Add(first);
            message.Add(others);
        }
        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads the three slots in write order, leaving offset 3 further on than it started.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            radius = message.GetFloat(offset++);
            first = message.GetFloat(offset++);
            others = message.GetFloat(offset++);
        }
        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("radius", radius);
            dbObject.Set("first", first);
            dbObject.Set("others", others);
            return dbObject;
        }
        /// <summary>
        /// Missing keys give 0.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            radius = dbObject.GetFloat("radius", 0);
            first = dbObject.GetFloat("first", 0);
            others = dbObject.GetFloat("others", 0);
        }
        /// <summary>
        /// Compares all three floats exactly, using float.Equals.
        /// </summary>
        public override bool Equals(System.Object other) {
            var that = other as AreaAttack;
            if (that == null) return false;
            return radius.Equals(that.radius) && first.Equals(that.first) && others.Equals(that.others);
        }
        /// <summary>
        /// With all three fields at 0, each float hash is 0, so the result is 13*7 = 91, then 637,
        /// then 4459.
        /// </summary>
        public override int GetHashCode() {
            int result = 13;
            result = (result * 7) + radius.GetHashCode();
            result = (result * 7) + first.GetHashCode();
            result = (result * 7) + others.GetHashCode();
            return result;
        }
        /// <summary>
        /// Copies by serializing to a new Message and parsing the result into a fresh instance.
        /// </summary>
        public AreaAttack Copy() {
            var message = Message.Create("AreaAttack");
            this.Serialize(message);
            AreaAttack copy = new AreaAttack();
            uint parseOffset = 0;
            copy.ParseFromMessage(message, ref parseOffset);
            return copy;
        }
    }
    /// <summary>
    /// Eight fields of mixed float and boolean type. Each slot must be read back with the getter
    /// for the type it was written as, so the order of types matters as much as the order of
    /// fields.
    /// </summary>
    public class ProjectileParams {
        public float speed;
        public float miss;
        public bool follow;
        public bool chain;
        public bool ride;
        public bool shootGround;
        public float groundTarget;
        public float stunTime;
        /// <summary>
        /// Writes eight slots in a fixed order.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(speed);
            message.Add(miss);
            message.Add(follow);
            message.Add(chain);
            message.Add(ride);
            message.Add(shootGround);
            message.Add(groundTarget);
            message.Add(stunTime);
        }
        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads the eight slots in write order, moving the shared offset forward by 8.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            speed = message.GetFloat(offset++);
            miss = message.GetFloat(offset++);
            follow = message.GetBoolean(offset++);
            chain = message.GetBoolean(offset++);
            ride = message.GetBoolean(offset++);
            shootGround = message.GetBoolean(offset++);
            groundTarget = message.GetFloat(offset++);
            stunTime = message.GetFloat(offset++);
        }
        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("speed", speed);
            dbObject.Set("miss", miss);
            dbObject.Set("follow", follow);
            dbObject.Set("chain", chain);
            dbObject.Set("ride", ride);
            dbObject.Set("shootGround", shootGround);
            dbObject.Set("groundTarget", groundTarget);
            dbObject.Set("stunTime", stunTime);
            return dbObject;
        }
        /// <summary>
        /// Missing keys give 0 for floats and false for booleans.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            speed = dbObject.GetFloat("speed", 0);
            miss = dbObject.GetFloat("miss", 0);
            follow = dbObject.GetBool("follow", false);
            chain = dbObject.GetBool("chain", false);
            ride = dbObject.GetBool("ride", false);
            shootGround = dbObject.GetBool("shootGround", false);
            groundTarget = dbObject.GetFloat("groundTarget", 0);
            stunTime = dbObject.GetFloat("stunTime", 0);
        }
        /// <summary>
        /// Compares all eight fields by value.
        /// </summary>
        public override bool Equals(System.Object other) {
            var that = other as ProjectileParams;
            if (that == null) return false;
            return speed.Equals(that.speed) && miss.Equals(that.miss) && follow.Equals(that.follow) && chain.Equals(that.chain) && ride.Equals(that.ride) && shootGround.Equals(that.shootGround) && groundTarget.Equals(that.groundTarget) && stunTime.Equals(that.stunTime);
        }
        /// <summary>
        /// Uses the same 13-then-times-7 fold as the other types, in Equals order.
        /// </summary>
        public override int GetHashCode() {
            int result = 13;
            result = (result * 7) + speed.GetHashCode();
            result = (result * 7) + miss.GetHashCode();
            result = (result * 7) + follow.GetHashCode();
            result = (result * 7) + chain.GetHashCode();
            result = (result * 7) + ride.GetHashCode();
            result = (result * 7) + shootGround.GetHashCode();
            result = (result * 7) + groundTarget.GetHashCode();
            result = (result * 7) + stunTime.GetHashCode();
            return result;
        }
        /// <summary>
        /// Deep copy by message round trip.
        /// </summary>
        public ProjectileParams Copy() {
            var message = Message.Create("ProjectileParams");
            this.Serialize(message);
            ProjectileParams copy = new ProjectileParams();
            uint parseOffset = 0;
            copy.ParseFromMessage(message, ref parseOffset);
            return copy;
        }
    }
    /// <summary>
    /// Fourteen fields, all scalar, in a fixed layout; fraction is the only int.
    /// </summary>
    public class HitParams {
        public float damage;
        public float magic_damage;
        public int fraction;
        public float fractionCooldown;
        public float heal;
        public float shield;
        public float stun_time;
        public bool shove_to_distance;
        public float shove_amount;
        public float shove_speed;
        public float health_leech;
        public float shield_leech;
        public float evade;
        public bool shield_piercing;
        /// <summary>
        /// Writes fourteen slots. Inside a UnitStats message they follow the hitParams presence
        /// flag.
        /// </summary>
        public void Serialize(Message message) {
            message.Add(damage);
            message.Add(magic_damage);
            message.Add(fraction);
            message.Add(fractionCooldown);
            message.Add(heal);
            message.Add(shield);
            message.Add(stun_time);
            message.Add(shove_to_distance);
            message.Add(shove_amount);
            message.Add(shove_speed);
            message.Add(health_leech);
            message.Add(shield_leech);
            message.Add(evade);
            message.Add(shield_piercing);
        }
        public void ParseFromMessage(Message message) {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }
        /// <summary>
        /// Reads the fourteen slots in write order, moving offset forward by 14. A UnitStats with
        /// only hitParams present therefore spans 26 + 14 = 40 slots.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset) {
            damage = message.GetFloat(offset++);
            magic_damage = message.GetFloat(offset++);
            fraction = message.GetInt(offset++);
            fractionCooldown = message.GetFloat(offset++);
            heal = message.GetFloat(offset++);
            shield = message.GetFloat(offset++);
            stun_time = message.GetFloat(offset++);
            shove_to_distance = message.GetBoolean(offset++);
            shove_amount = message.GetFloat(offset++);
            shove_speed = message.GetFloat(offset++);
            health_leech = message.GetFloat(offset++);
            shield_leech = message.GetFloat(offset++);
            evade = message.GetFloat(offset++);
            shield_piercing = message.GetBoolean(offset++);
        }
        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("damage", damage);
            dbObject.Set("magic_damage", magic_damage);
            dbObject.Set("fraction", fraction);
            dbObject.Set("fractionCooldown", fractionCooldown);
            dbObject.Set("heal", heal);
            dbObject.Set("shield", shield);
            dbObject.Set("stun_time", stun_time);
            dbObject.Set("shove_to_distance", shove_to_distance);
            dbObject.Set("shove_amount", shove_amount);
            dbObject.Set("shove_speed", shove_speed);
            dbObject.Set("health_leech", health_leech);
            dbObject.Set("shield_leech", shield_leech);
            dbObject.Set("evade", evade);
            dbObject.Set("shield_piercing", shield_piercing);
            return dbObject;
        }
        /// <summary>
        /// Missing keys give 0 for numbers and false for booleans.
        /// </summary>
        public void FromDatabaseObject(DatabaseObject dbObject) {
            damage = dbObject.GetFloat("damage", 0);
            magic_damage = dbObject.GetFloat("magic_damage", 0);
            fraction = dbObject.GetInt("fraction", 0);
            fractionCooldown = dbObject.GetFloat("fractionCooldown", 0);
            heal = dbObject.GetFloat("heal", 0);
            shield = dbObject.GetFloat("shield", 0);
            stun_time = dbObject.GetFloat("stun_time", 0);
            shove_to_distance = dbObject.GetBool("shove_to_distance", false);
            shove_amount = dbObject.GetFloat("shove_amount", 0);
            shove_speed = dbObject.GetFloat("shove_speed", 0);
            health_leech = dbObject.GetFloat("health_leech", 0);
            shield_leech = dbObject.GetFloat("shield_leech", 0);
            evade = dbObject.GetFloat("evade", 0);
            shield_piercing = dbObject.GetBool("shield_piercing", false);
        }
        /// <summary>
        /// Compares all fourteen fields by value.
        /// </summary>
        public override bool Equals(System.Object other) {
            var that = other as HitParams;
            if (that == null) return false;
            return damage.Equals(that.damage) && magic_damage.Equals(that.magic_damage) && fraction.Equals(that.fraction) && fractionCooldown.Equals(that.fractionCooldown) && heal.Equals(that.heal) && shield.Equals(that.shield) && stun_time.Equals(that.stun_time) && shove_to_distance.Equals(that.shove_to_distance) && shove_amount.Equals(that.shove_amount) && shove_speed.Equals(that.shove_speed) && health_leech.Equals(that.health_leech) && shield_leech.Equals(that.shield_leech) && evade.Equals(that.evade) && shield_piercing.Equals(that.shield_piercing);
        }
        /// <summary>
        /// Folds all fourteen fields in Equals order, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode() {
            int result = 13;
            result = (result * 7) + damage.GetHashCode();
            result = (result * 7) + magic_damage.GetHashCode();
            result = (result * 7) + fraction.GetHashCode();
            result = (result * 7) + fractionCooldown.GetHashCode();
            result = (result * 7) + heal.GetHashCode();
            result = (result * 7) + shield.GetHashCode();
            result = (result * 7) + stun_time.GetHashCode();
            result = (result * 7) + shove_to_distance.GetHashCode();
            result = (result * 7) + shove_amount.GetHashCode();
            result = (result * 7) + shove_speed.GetHashCode();
            result = (result * 7) + health_leech.GetHashCode();
            result = (result * 7) + shield_leech.GetHashCode();
            result = (result * 7) + evade.GetHashCode();
            result = (result * 7) + shield_piercing.GetHashCode();
            return result;
        }
        /// <summary>
        /// Deep copy by message round trip, like the other types.
        /// </summary>
        public HitParams Copy() {
            var message = Message.Create("HitParams");
            this.Serialize(message);
            HitParams copy = new HitParams();
            uint parseOffset = 0;
            copy.ParseFromMessage(message, ref parseOffset);
            return copy;
        }
    }
}
