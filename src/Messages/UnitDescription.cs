/*
 * Describes a unit by its name, two enum kinds, a level and four optional parts (stats, a passive
 * power and two unit powers), and converts it to and from a Message and a database object. Enums
 * are stored as their int values. In a Message each optional part comes after a boolean presence
 * flag, and in the database form it is paired with a key ending in _is_null, so a null part writes
 * nothing beyond its marker. ParseFromMessage must read the flags and parts in the order Serialize
 * writes them, with level last.
 */
using ServiceMessages;
using System.Linq;

namespace Messages
{
  public class UnitDescription
  {
    public string name = string.Empty;
    public Common.GameObjectType type;
    public Common.UnitType unitType;
    public UnitStats stats;
    public PassivePower passive;
    public UnitPower active;
    public UnitPower automatic;
    public int level;

    public UnitDescription ()
    {
    }

    /// <summary>
    /// Slot order: name, type and unitType, then a flag and part each for stats, passive, active
    /// and automatic, then level.
    /// </summary>
    public void Serialize (Message message)
    {
      message.Add (name);
      // Written as int and cast back to the enum when parsed, so changing the enum members'
      // numeric values changes the meaning of stored data.
      message.Add ((int)type);
      message.Add ((int)unitType);
      if (stats != null) {
        message.Add (true);
        stats.Serialize (message);
      } else {
        message.Add (false);
      }
      if (passive != null) {
        message.Add (true);
        passive.Serialize (message);
      } else {
        message.Add (false);
      }
      if (active != null) {
        message.Add (true);
        active.Serialize (message);
      } else {
        message.Add (false);
      }
      if (automatic != null) {
        message.Add (true);
        automatic.Serialize (message);
      } else {
        message.Add (false);
      }
      message.Add (level);
    }

    public void ParseFromMessage (Message message)
    {
      uint offset = 0;
      ParseFromMessage (message, ref offset);
    }

    /// <summary>
    /// Worked trace with every part null: name, type and unitType take slots 0 to 2, the four false
    /// flags take slots 3 to 6 and level takes slot 7, so offset ends at 8. A present part inserts
    /// its own slots right after its flag, which pushes the later slots along.
    /// </summary>
    public void ParseFromMessage (Message message, ref uint offset)
    {
      name = message.GetString (offset++);
      type = (Common.GameObjectType)message.GetInt (offset++);
      unitType = (Common.UnitType)message.GetInt (offset++);
      // A false flag skips the part and leaves the field as it was. A true flag reuses an existing
      // object or creates a new one.
      if (message.GetBoolean (offset++)) {
        if (stats == null) {
          stats = new UnitStats ();
        }
        stats.ParseFromMessage (message, ref offset);
      }
      if (message.GetBoolean (offset++)) {
        if (passive == null) {
          passive = new PassivePower ();
        }
        passive.ParseFromMessage (message, ref offset);
      }
      if (message.GetBoolean (offset++)) {
        if (active == null) {
          active = new UnitPower ();
        }
        active.ParseFromMessage (message, ref offset);
      }
      if (message.GetBoolean (offset++)) {
        if (automatic == null) {
          automatic = new UnitPower ();
        }
        automatic.ParseFromMessage (message, ref offset);
      }
      level = message.GetInt (offset++);
    }

    public Persistence.DatabaseObject ToDatabaseObject ()
    {
      var obj = new Persistence.DatabaseObject ();
      obj.Set ("name", name);
      obj.Set ("type", (int)type);
      obj.Set ("unitType", (int)unitType);
      // Each _is_null key is always written, so the reader can act on an explicit null even when
      // no nested object is stored.
      obj.Set ("stats_is_null", stats == null);
      if (stats != null) {
        obj.Set ("stats", stats.ToDatabaseObject ());
      }
      obj.Set ("passive_is_null", passive == null);
      if (passive != null) {
        obj.Set ("passive", passive.ToDatabaseObject ());
      }
      obj.Set ("active_is_null", active == null);
      if (active != null) {
        obj.Set ("active", active.ToDatabaseObject ());
      }
      obj.Set ("automatic_is_null", automatic == null);
      if (automatic != null) {
        obj.Set ("automatic", automatic.ToDatabaseObject ());
      }
      obj.Set ("level", level);
      return obj;
    }

    public void FromDatabaseObject (Persistence.DatabaseObject dbObject)
    {
      name = dbObject.GetString ("name", string.Empty);
      type = (Common.GameObjectType)dbObject.GetInt ("type");
      unitType = (Common.UnitType)dbObject.GetInt ("unitType");
      // For each optional part, a true flag clears the field. A false or missing flag loads the
      // nested object only when its key exists, and otherwise leaves the field unchanged.
      // trueValue is shared by all four checks.
      var stats_is_null = dbObject.GetBool ("stats_is_null");
      var trueValue = true;
      if (stats_is_null == trueValue && stats_is_null != null) {
        if (stats != null) {
          stats = null;
        }
      }
      else if (dbObject.Contains ("stats")) {
        if (stats == null) {
          stats = new UnitStats ();
        }
        stats.FromDatabaseObject (dbObject.GetObject ("stats"));
      }
      var passive_is_null = dbObject.GetBool ("passive_is_null");
      if (passive_is_null == trueValue && passive_is_null != null) {
        if (passive != null) {
          passive = null;
        }
      }
      else if (dbObject.Contains ("passive")) {
        if (passive == null) {
          passive = new PassivePower ();
        }
        passive.FromDatabaseObject (dbObject.GetObject ("passive"));
      }
      var active_is_null = dbObject.GetBool ("active_is_null");
      if (active_is_null == trueValue && active_is_null != null) {
        if (active != null) {
          active = null;
        }
      }
      else if (dbObject.Contains ("active")) {
        if (active == null) {
          active = new UnitPower ();
        }
        active.FromDatabaseObject (dbObject.GetObject ("active"));
      }
      var automatic_is_null = dbObject.GetBool ("automatic_is_null");
      if (automatic_is_null == trueValue && automatic_is_null != null) {
        if (automatic != null) {
          automatic = null;
        }
      }
      else if (dbObject.Contains ("automatic")) {
        if (automatic == null) {
          automatic = new UnitPower ();
        }
        automatic.FromDatabaseObject (dbObject.GetObject ("automatic"));
      }
      level = dbObject.GetInt ("level", 0);
    }

    public override bool Equals (object other)
    {
      var o = other as UnitDescription;
      if (o == null) {
        return false;
      }
      // Optional parts count as equal when both are null, or when the left one's Equals accepts
      // the right one. Enums and level compare by value.
      return name.Equals (o.name) &&
      type.Equals (o.type) &&
      unitType.Equals (o.unitType) &&
      (stats == null ? o.stats == null : stats.Equals (o.stats)) &&
      (passive == null ? o.passive == null : passive.Equals (o.passive)) &&
      (active == null ? o.active == null : active.Equals (o.active)) &&
      (automatic == null ? o.automatic == null : automatic.Equals (o.automatic)) &&
      level.Equals (o.level);
    }

    /// <summary>
    /// Uses the same 13-and-7 fold as the other message types, adding 0 for each null part.
    /// </summary>
    public override int GetHashCode ()
    {
      int hash = 13;
      hash = (hash * 7) + name.GetHashCode ();
      hash = (hash * 7) + type.GetHashCode ();
      hash = (hash * 7) + unitType.GetHashCode ();
      hash = (hash * 7) + (stats == null ? 0 : stats.GetHashCode ());
      hash = (hash * 7) + (passive == null ? 0 : passive.GetHashCode ());
      hash = (hash * 7) + (active == null ? 0 : active.GetHashCode ());
      hash = (hash * 7) + (automatic == null ? 0 : automatic.GetHashCode ());
      hash = (hash * 7) + level.GetHashCode ();
      return hash;
    }

    /// <summary>
    /// Serializes into a Message named after the runtime type and parses that into a new instance,
    /// so the copy's nested parts are new objects.
    /// </summary>
    public UnitDescription Copy ()
    {
      var m = Message.Create (GetType ().Name);
      Serialize (m);
      uint offset = 0;
      var copy = new UnitDescription ();
      copy.ParseFromMessage (m, ref offset);
      return copy;
    }
  }
}
