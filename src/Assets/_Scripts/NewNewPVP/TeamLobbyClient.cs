using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace WarLobby
{
    /// <summary>
    /// The team mate finder's connection: waits in the Photon team lobby for a random mate, then carries what the two
    /// war lobbies send each other (the mate, the team, ready and chat) to CoopManager.
    /// </summary>
    public class TeamLobbyClient : PhotonBaseClient
    {
        public const string Room = "TeamLobby";

        public CoopManager coop;

        protected override void OnConnected()
        {
            CreateJoinRoom(Room, new List<string>(), new Hashtable(), 2);
        }

        protected override void OnRoomMessage(Message m)
        {
            switch (m.Type)
            {
                case "TeamLobbyPlayerJoin":
                    coop.PlayerJoin(m);
                    break;
                case "TeamLobbyPlayerLeft":
                    coop.PlayerLeft();
                    break;
                case "TeamLobbyTeamSelected":
                    coop.TeamSelected(Enumerable.Range(0, m.Count()).Select(i => m.GetString((uint)i)).ToList());
                    break;
                case "TeamLobbyReady":
                    coop.PlayerReady();
                    break;
                case "TeamLobbyChat":
                    coop.ChatMsgReceived(m.GetString(0));
                    break;
            }
        }

        public void Leave()
        {
            if (connection != null)
            {
                Disconnect();
            }
        }
    }
}
