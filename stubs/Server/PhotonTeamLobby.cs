// Stand-in for the Photon team lobby: pairs the players who join it two by two as team mates, tells each the other's public profile, carries each one's messages to the other and tells one that the other left.
using System.Collections.Generic;
using ServiceMessages;
using Peer = LanesServer.PhotonServer.Peer;

namespace LanesServer
{
    class PhotonTeamLobby
    {
        readonly GameServer lobby;
        readonly Dictionary<Peer, Peer> mates = new Dictionary<Peer, Peer>();
        Peer waiting;

        public PhotonTeamLobby(GameServer lobby)
        {
            this.lobby = lobby;
        }

        public void Join(Peer peer)
        {
            if (waiting == null)
            {
                waiting = peer;
                return;
            }
            mates[peer] = waiting;
            mates[waiting] = peer;
            Introduce(peer, waiting);
            Introduce(waiting, peer);
            PhotonServer.Log("team mates " + peer.userId + ", " + waiting.userId);
            waiting = null;
        }

        void Introduce(Peer to, Peer mate)
        {
            Message m = Message.Create("TeamLobbyPlayerJoin");
            lobby.ProfileOf(mate.userId).pub.Serialize(m);
            to.Send(m);
        }

        public void Relay(Peer peer, Message m)
        {
            Peer mate;
            if (mates.TryGetValue(peer, out mate))
            {
                mate.Send(m);
            }
        }

        public void Leave(Peer peer)
        {
            if (waiting == peer)
            {
                waiting = null;
            }
            Peer mate;
            if (mates.TryGetValue(peer, out mate))
            {
                mates.Remove(peer);
                mates.Remove(mate);
                mate.Send(Message.Create("TeamLobbyPlayerLeft"));
            }
        }
    }
}
