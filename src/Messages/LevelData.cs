/*
 * Holds one level's layout (identifiers, three lane measurements, towers, minion spawners and
 * three bonus lists) and converts it between a flat Message, a Persistence.DatabaseObject and a
 * parsed content type. Serialize writes one slot per scalar and, for each list, a count slot
 * followed by its items. ParseFromMessage must read the same slots in the same order, so a field
 * added to one needs the same change in the other. Copy depends on that pair, because it
 * round-trips through a fresh Message. Equals and GetHashCode cover every field, and they treat
 * lists in element order.
 */
using ServiceMessages;
using System.Collections.Generic;
using System.Linq;

namespace Messages
{
  public class LevelData
  {
    public string id = string.Empty;
    public string group = string.Empty;
    public string scene = string.Empty;
    public float laneLength;
    public float commonZone;
    public float invokerOffset;
    public List<LevelTower> towers = new List<LevelTower>();
    public List<LevelMinionSpawner> spawn = new List<LevelMinionSpawner>();
    public List<string> bonusPool = new List<string>();
    public List<float> bonusSpawnTimes = new List<float>();
    public List<string> bonusParameters = new List<string>();

    public LevelData ()
    {
    }

    /// <summary>
    /// Slot order here is the wire format: six scalars, then towers, spawn, bonusPool,
    /// bonusSpawnTimes and bonusParameters, each as a count followed by its elements.
    /// </summary>
    public void Serialize (Message message)
    {
      message.Add (id);
      message.Add (group);
      message.Add (scene);
      message.Add (laneLength);
      message.Add (commonZone);
      message.Add (invokerOffset);
      // A null list is written as count 0 with no elements, so it parses back as an empty list,
      // not as null.
      message.Add (towers == null ? 0 : towers.Count ());
      if (towers != null) {
        foreach (var o in towers) {
          // Each tower appends its own slots right after the count, so a reader has to parse every
          // tower before it can reach the spawn count.
          o.Serialize (message);
        }
      }
      message.Add (spawn == null ? 0 : spawn.Count ());
      if (spawn != null) {
        foreach (var o in spawn) {
          o.Serialize (message);
        }
      }
      message.Add (bonusPool == null ? 0 : bonusPool.Count ());
      if (bonusPool != null) {
        foreach (var o in bonusPool) {
          message.Add (o);
        }
      }
      message.Add (bonusSpawnTimes == null ? 0 : bonusSpawnTimes.Count ());
      if (bonusSpawnTimes != null) {
        foreach (var o in bonusSpawnTimes) {
          message.Add (o);
        }
      }
      message.Add (bonusParameters == null ? 0 : bonusParameters.Count ());
      if (bonusParameters != null) {
        foreach (var o in bonusParameters) {
          message.Add (o);
        }
      }
    }

    public void ParseFromMessage (Message message)
    {
      // Starts at slot 0, for a message that holds only this object.
      uint offset = 0;
      ParseFromMessage (message, ref offset);
    }

    /// <summary>
    /// offset moves past every slot consumed, including those read by nested towers and spawners,
    /// so a caller parsing several objects from one message passes the same variable on. Example:
    /// with every list empty, the six scalars take slots 0 to 5 and the five counts take slots 6 to
    /// 10, which leaves offset at 11.
    /// </summary>
    public void ParseFromMessage (Message message, ref uint offset)
    {
      id = message.GetString (offset++);
      group = message.GetString (offset++);
      scene = message.GetString (offset++);
      laneLength = message.GetFloat (offset++);
      commonZone = message.GetFloat (offset++);
      invokerOffset = message.GetFloat (offset++);
      int count_towers = message.GetInt (offset++);
      // The list is created or emptied first, so the parsed entries replace any earlier contents
      // instead of being added to them.
      if (towers == null) {
        towers = new List<LevelTower> ();
      } else {
        towers.Clear ();
      }
      for (uint i = 0; i < count_towers; i++) {
        LevelTower towers_temp = null;
        if (towers.Count > i) {
          towers_temp = towers [(int)i];
        } else {
          towers_temp = new LevelTower ();
          towers.Add (towers_temp);
        }
        // Passed by ref so that the next read starts at the slot after this tower's last one.
        towers_temp.ParseFromMessage (message, ref offset);
      }
      int count_spawn = message.GetInt (offset++);
      if (spawn == null) {
        spawn = new List<LevelMinionSpawner> ();
      } else {
        spawn.Clear ();
      }
      for (uint i = 0; i < count_spawn; i++) {
        LevelMinionSpawner spawn_temp = null;
        if (spawn.Count > i) {
          spawn_temp = spawn [(int)i];
        } else {
          spawn_temp = new LevelMinionSpawner ();
          spawn.Add (spawn_temp);
        }
        spawn_temp.ParseFromMessage (message, ref offset);
      }
      int count_bonusPool = message.GetInt (offset++);
      if (bonusPool == null) {
        bonusPool = new List<string> ();
      } else {
        bonusPool.Clear ();
      }
      // Strings sit directly in the slot sequence, one slot per entry.
      for (uint i = 0; i < count_bonusPool; i++) {
        if (bonusPool.Count > i) {
          bonusPool [(int)i] = message.GetString (offset++);
        } else {
          bonusPool.Add (message.GetString (offset++));
        }
      }
      int count_bonusSpawnTimes = message.GetInt (offset++);
      if (bonusSpawnTimes == null) {
        bonusSpawnTimes = new List<float> ();
      } else {
        bonusSpawnTimes.Clear ();
      }
      for (uint i = 0; i < count_bonusSpawnTimes; i++) {
        if (bonusSpawnTimes.Count > i) {
          bonusSpawnTimes [(int)i] = message.GetFloat (offset++);
        } else {
          bonusSpawnTimes.Add (message.GetFloat (offset++));
        }
      }
      int count_bonusParameters = message.GetInt (offset++);
      if (bonusParameters == null) {
        bonusParameters = new List<string> ();
      } else {
        bonusParameters.Clear ();
      }
      for (uint i = 0; i < count_bonusParameters; i++) {
        if (bonusParameters.Count > i) {
          bonusParameters [(int)i] = message.GetString (offset++);
        } else {
          bonusParameters.Add (message.GetString (offset++));
        }
      }
    }

    /// <summary>
    /// Each list becomes a DatabaseArray under a key that matches the field name, and towers and
    /// spawners are stored as nested objects.
    /// </summary>
    public Persistence.DatabaseObject ToDatabaseObject ()
    {
      var obj = new Persistence.DatabaseObject ();
      obj.Set ("id", id);
      obj.Set ("group", group);
      obj.Set ("scene", scene);
      obj.Set ("laneLength", laneLength);
      obj.Set ("commonZone", commonZone);
      obj.Set ("invokerOffset", invokerOffset);
      var towersDBArray = new Persistence.DatabaseArray ();
      towers.ForEach ((o) => {
        towersDBArray.Add (o.ToDatabaseObject ());
      });
      obj.Set ("towers", towersDBArray);
      var spawnDBArray = new Persistence.DatabaseArray ();
      spawn.ForEach ((o) => {
        spawnDBArray.Add (o.ToDatabaseObject ());
      });
      obj.Set ("spawn", spawnDBArray);
      var bonusPoolDBArray = new Persistence.DatabaseArray ();
      bonusPool.ForEach ((o) => {
        bonusPoolDBArray.Add (o);
      });
      obj.Set ("bonusPool", bonusPoolDBArray);
      var bonusSpawnTimesDBArray = new Persistence.DatabaseArray ();
      bonusSpawnTimes.ForEach ((o) => {
        bonusSpawnTimesDBArray.Add (o);
      });
      obj.Set ("bonusSpawnTimes", bonusSpawnTimesDBArray);
      var bonusParametersDBArray = new Persistence.DatabaseArray ();
      bonusParameters.ForEach ((o) => {
        bonusParametersDBArray.Add (o);
      });
      obj.Set ("bonusParameters", bonusParametersDBArray);
      return obj;
    }

    /// <summary>
    /// Missing scalar keys fall back to empty strings and 0f. List entries are appended to whatever
    /// the lists already hold, and a missing array key leaves its list unchanged. On a newly built
    /// instance the lists start empty, so the result matches the stored arrays.
    /// </summary>
    public void FromDatabaseObject (Persistence.DatabaseObject dbObject)
    {
      id = dbObject.GetString ("id", string.Empty);
      group = dbObject.GetString ("group", string.Empty);
      scene = dbObject.GetString ("scene", string.Empty);
      laneLength = dbObject.GetFloat ("laneLength", 0f);
      commonZone = dbObject.GetFloat ("commonZone", 0f);
      invokerOffset = dbObject.GetFloat ("invokerOffset", 0f);
      var towersDBArray = dbObject.GetArray ("towers");
      if (towersDBArray != null) {
        for (int i = 0; i < towersDBArray.Count (); i++) {
          var towersTemp = new LevelTower ();
          towersTemp.FromDatabaseObject (towersDBArray.GetObject (i));
          towers.Add (towersTemp);
        }
      }
      var spawnDBArray = dbObject.GetArray ("spawn");
      if (spawnDBArray != null) {
        for (int i = 0; i < spawnDBArray.Count (); i++) {
          var spawnTemp = new LevelMinionSpawner ();
          spawnTemp.FromDatabaseObject (spawnDBArray.GetObject (i));
          spawn.Add (spawnTemp);
        }
      }
      var bonusPoolDBArray = dbObject.GetArray ("bonusPool");
      if (bonusPoolDBArray != null) {
        for (int i = 0; i < bonusPoolDBArray.Count (); i++) {
          bonusPool.Add (bonusPoolDBArray.GetString (i));
        }
      }
      var bonusSpawnTimesDBArray = dbObject.GetArray ("bonusSpawnTimes");
      if (bonusSpawnTimesDBArray != null) {
        for (int i = 0; i < bonusSpawnTimesDBArray.Count (); i++) {
          bonusSpawnTimes.Add (bonusSpawnTimesDBArray.GetFloat (i));
        }
      }
      var bonusParametersDBArray = dbObject.GetArray ("bonusParameters");
      if (bonusParametersDBArray != null) {
        for (int i = 0; i < bonusParametersDBArray.Count (); i++) {
          bonusParameters.Add (bonusParametersDBArray.GetString (i));
        }
      }
    }

    /// <summary>
    /// Floats compare with float.Equals, which treats two NaN values as equal. Lists must match
    /// element by element, in the same order.
    /// </summary>
    public override bool Equals (object other)
    {
      var o = other as LevelData;
      if (o == null) {
        return false;
      }
      return id.Equals (o.id) && group.Equals (o.group) && scene.Equals (o.scene) && laneLength.Equals (o.laneLength) && commonZone.Equals (o.commonZone) && invokerOffset.Equals (o.invokerOffset) && towers.SequenceEqual (o.towers) && spawn.SequenceEqual (o.spawn) && bonusPool.SequenceEqual (o.bonusPool) && bonusSpawnTimes.SequenceEqual (o.bonusSpawnTimes) && bonusParameters.SequenceEqual (o.bonusParameters);
    }

    public override int GetHashCode ()
    {
      // Each step multiplies by 7 and adds the next field's hash. The int arithmetic wraps on
      // overflow in the default unchecked context.
      int hash = 13;
      hash = (hash * 7) + id.GetHashCode ();
      hash = (hash * 7) + group.GetHashCode ();
      hash = (hash * 7) + scene.GetHashCode ();
      hash = (hash * 7) + laneLength.GetHashCode ();
      hash = (hash * 7) + commonZone.GetHashCode ();
      hash = (hash * 7) + invokerOffset.GetHashCode ();
      hash = (hash * 7) + SequenceHash (towers);
      hash = (hash * 7) + SequenceHash (spawn);
      hash = (hash * 7) + SequenceHash (bonusPool);
      hash = (hash * 7) + SequenceHash (bonusSpawnTimes);
      hash = (hash * 7) + SequenceHash (bonusParameters);
      return hash;
    }

    /// <summary>
    /// Folds the element hashes in order with the same 13-and-7 scheme and counts a null element as
    /// 0. Example: an empty list hashes to 13, and a list holding one null hashes to 13 * 7 + 0 =
    /// 91.
    /// </summary>
    private static int SequenceHash<T> (List<T> list)
    {
      int hash = 13;
      foreach (var o in list) {
        hash = (hash * 7) + (o == null ? 0 : o.GetHashCode ());
      }
      return hash;
    }

    public LevelData Copy ()
    {
      // The message is named after the runtime type. The copy is rebuilt only from what Serialize
      // writes, so it gets its own list objects instead of sharing the original's.
      var m = Message.Create (GetType ().Name);
      Serialize (m);
      uint offset = 0;
      var copy = new LevelData ();
      copy.ParseFromMessage (m, ref offset);
      return copy;
    }

    #region — Implicit conversion operators ——————————————————————————

    /// <summary>
    /// Converts the parsed content form. Towers and spawners go through their own conversions into
    /// new lists, and the three bonus lists are assigned as they come.
    /// </summary>
    public static implicit operator LevelData (Lanes.MetaContentParser.LevelData content)
    {
      return new LevelData {
        id = content.id,
        group = content.group,
        scene = content.scene,
        laneLength = content.laneLength,
        commonZone = content.commonZone,
        invokerOffset = content.invokerOffset,
        towers = content.towers.Select ((t) => { return (LevelTower)t; }).ToList (),
        spawn = content.spawn.Select ((s) => { return (LevelMinionSpawner)s; }).ToList (),
        bonusPool = content.bonusPool,
        bonusSpawnTimes = content.bonusSpawnTimes,
        bonusParameters = content.bonusParameters
      };
    }

    #endregion
  }
}
