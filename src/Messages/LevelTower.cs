/*
 * Carries a tower's position, team and lane, written to and read from messages and database
 * objects.
 */
namespace Messages
{
  public class LevelTower
  {
    public float posx;
    public int team;
    public int lane;

    public LevelTower ()
    {
    }

    public void Serialize (ServiceMessages.Message message)
    {
      message.Add (posx);
      message.Add (team);
      message.Add (lane);
    }

    public void ParseFromMessage (ServiceMessages.Message message, ref uint offset)
    {
      // The order must match Serialize: posx as a float, then team and lane. The offset ends three
      // past where it began.
      posx = message.GetFloat (offset++);
      team = message.GetInt (offset++);
      lane = message.GetInt (offset++);
    }

    public Persistence.DatabaseObject ToDatabaseObject ()
    {
      var dbObject = new Persistence.DatabaseObject ();
      dbObject.Set ("posx", posx);
      dbObject.Set ("team", team);
      dbObject.Set ("lane", lane);
      return dbObject;
    }

    public void FromDatabaseObject (Persistence.DatabaseObject dbObject)
    {
      // Missing keys give 0.
      posx = dbObject.GetFloat ("posx", 0f);
      team = dbObject.GetInt ("team", 0);
      lane = dbObject.GetInt ("lane", 0);
    }

    /// <summary>
    /// Lets a tower from level content convert implicitly by copying its three fields.
    /// </summary>
    public static implicit operator LevelTower (Lanes.MetaContentParser.LevelData.Tower content)
    {
      return new LevelTower {
        posx = content.posx,
        team = content.team,
        lane = content.lane
      };
    }
  }
}
