/*
 * Holds a list of projectiles plus an optional riding projectile, and converts them to and from a
 * Message and a database object. In a Message the list is a count followed by each projectile's
 * slots. The optional projectile is a boolean presence flag, and its slots follow only when that
 * flag is true. The database form uses a ridingProjectile_is_null key in place of the flag, stored
 * next to the nested object.
 */
using ServiceMessages;
using System.Collections.Generic;
using System.Linq;

namespace Messages
{
  public class ProjectileComponentState
  {
    public List<Projectile> projectiles = new List<Projectile>();
    public Projectile ridingProjectile = null;

    public ProjectileComponentState ()
    {
    }

    public void Serialize (Message message)
    {
      message.Add (projectiles == null ? 0 : projectiles.Count ());
      if (projectiles != null) {
        foreach (var o in projectiles) {
          o.Serialize (message);
        }
      }
      // The flag tells the reader whether projectile slots follow, since a null field writes
      // nothing else.
      if (ridingProjectile != null) {
        message.Add (true);
        ridingProjectile.Serialize (message);
      } else {
        message.Add (false);
      }
    }

    public void ParseFromMessage (Message message)
    {
      uint offset = 0;
      ParseFromMessage (message, ref offset);
    }

    public void ParseFromMessage (Message message, ref uint offset)
    {
      int count_projectiles = message.GetInt (offset++);
      if (projectiles == null) {
        projectiles = new List<Projectile> ();
      } else {
        // Clearing first makes the parsed list replace any earlier contents.
        projectiles.Clear ();
      }
      for (uint i = 0; i < count_projectiles; i++) {
        Projectile projectiles_temp = null;
        if (projectiles.Count > i) {
          projectiles_temp = projectiles [(int)i];
        } else {
          projectiles_temp = new Projectile ();
          projectiles.Add (projectiles_temp);
        }
        projectiles_temp.ParseFromMessage (message, ref offset);
      }
      // Consumes the presence flag. When it is true, an existing instance is reused, or a new one
      // is created, before its slots are read.
      if (message.GetBoolean (offset++)) {
        if (ridingProjectile == null) {
          ridingProjectile = new Projectile ();
        }
        ridingProjectile.ParseFromMessage (message, ref offset);
      }
    }

    public Persistence.DatabaseObject ToDatabaseObject ()
    {
      var obj = new Persistence.DatabaseObject ();
      var projectilesDBArray = new Persistence.DatabaseArray ();
      projectiles.ForEach ((o) => {
        projectilesDBArray.Add (o.ToDatabaseObject ());
      });
      obj.Set ("projectiles", projectilesDBArray);
      // Written even when the projectile exists, so a reader can tell an explicit null apart from
      // a missing key.
      obj.Set ("ridingProjectile_is_null", ridingProjectile == null);
      if (ridingProjectile != null) {
        obj.Set ("ridingProjectile", ridingProjectile.ToDatabaseObject ());
      }
      return obj;
    }

    public void FromDatabaseObject (Persistence.DatabaseObject dbObject)
    {
      var projectilesDBArray = dbObject.GetArray ("projectiles");
      if (projectilesDBArray != null) {
        for (int i = 0; i < projectilesDBArray.Count (); i++) {
          var projectilesTemp = new Projectile ();
          projectilesTemp.FromDatabaseObject (projectilesDBArray.GetObject (i));
          projectiles.Add (projectilesTemp);
        }
      }
      // The flag is read as a nullable bool. True clears the field, while false or a missing flag
      // falls through to loading the nested object if its key exists. Example: with no flag and no
      // ridingProjectile key, the field keeps whatever it held.
      var ridingProjectile_is_null = dbObject.GetBool ("ridingProjectile_is_null");
      var trueValue = true;
      if (ridingProjectile_is_null == trueValue && ridingProjectile_is_null != null) {
        if (ridingProjectile != null) {
          ridingProjectile = null;
        }
      }
      else if (dbObject.Contains ("ridingProjectile")) {
        if (ridingProjectile == null) {
          ridingProjectile = new Projectile ();
        }
        ridingProjectile.FromDatabaseObject (dbObject.GetObject ("ridingProjectile"));
      }
    }

    public override bool Equals (object other)
    {
      var o = other as ProjectileComponentState;
      if (o == null) {
        return false;
      }
      return projectiles.SequenceEqual (o.projectiles) && (ridingProjectile == null ? o.ridingProjectile == null : ridingProjectile.Equals (o.ridingProjectile));
    }

    public override int GetHashCode ()
    {
      int hash = 13;
      hash = (hash * 7) + projectiles.GetHashCode ();
      // A null riding projectile adds 0 to the 13-and-7 hash.
      hash = (hash * 7) + (ridingProjectile == null ? 0 : ridingProjectile.GetHashCode ());
      return hash;
    }

    public ProjectileComponentState Copy ()
    {
      var m = Message.Create (GetType ().Name);
      Serialize (m);
      uint offset = 0;
      var copy = new ProjectileComponentState ();
      copy.ParseFromMessage (m, ref offset);
      return copy;
    }
  }
}
