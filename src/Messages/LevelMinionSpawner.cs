/*
 * Carries a minion spawner's team and lane, written to and read from messages and database objects
 * in the same field order.
 */
namespace Messages
{
  public class LevelMinionSpawner
  {
    public int team;
    public int lane;

    public LevelMinionSpawner ()
    {
    }

    public void Serialize (ServiceMessages.Message message)
    {
      message.Add (team);
      message.Add (lane);
    }

    public void ParseFromMessage (ServiceMessages.Message message, ref uint offset)
    {
      // Reads team and then lane, in the order Serialize wrote them, and moves offset past both so
      // the caller can read on.
      team = message.GetInt (offset++);
      lane = message.GetInt (offset++);
    }

    public Persistence.DatabaseObject ToDatabaseObject ()
    {
      var dbObject = new Persistence.DatabaseObject ();
      dbObject.Set ("team", team);
      dbObject.Set ("lane", lane);
      return dbObject;
    }

    public void FromDatabaseObject (Persistence.DatabaseObject dbObject)
    {
      // Missing keys give 0.
      team = dbObject.GetInt ("team", 0);
      lane = dbObject.GetInt ("lane", 0);
    }

    /// <summary>
    /// Lets a spawner from level content be assigned directly wherever a LevelMinionSpawner is
    /// expected.
    /// </summary>
    public static implicit operator LevelMinionSpawner (Lanes.MetaContentParser.LevelData.MinionSpawner content)
    {
      return new LevelMinionSpawner {
        team = content.team,
        lane = content.lane
      };
    }
  }
}
