// Stand-in for the Photon game server: on 127.0.0.1, matches the players who join "MatchMaking", assigns them a room, and runs each room's battle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Lanes;
using ServiceMessages;

namespace LanesServer
{
    public class PhotonServer
    {
        public const string MatchMakingRoom = "MatchMaking";
        const byte GameMessageEvent = 15;
        const short ErrorReturnCode = -1;
        const float TickSeconds = 1f / 30f;

        readonly GameServer lobby;
        readonly object sync = new object();
        readonly Dictionary<string, PhotonRoom> rooms = new Dictionary<string, PhotonRoom>();
        readonly List<Peer> waiting = new List<Peer>();
        readonly Random random = new Random();
        readonly PhotonTeamLobby teams;
        TcpListener tcp;
        volatile bool running;

        internal class Peer
        {
            public TcpClient client;
            public NetworkStream stream;
            public string userId;
            public PhotonRoom room;
            public int actorNr;

            public void Send(Message m)
            {
                EventData ev = new EventData { Code = GameMessageEvent };
                foreach (DictionaryEntry kv in m.ToHashtable())
                {
                    ev.Parameters[Convert.ToByte(kv.Key)] = kv.Value;
                }
                Send(ev);
            }

            public void Send(EventData ev)
            {
                try
                {
                    Protocol.WriteEvent(stream, ev);
                }
                catch (Exception)
                {
                    client.Close();
                }
            }
        }

        public PhotonServer(GameServer lobby)
        {
            this.lobby = lobby;
            teams = new PhotonTeamLobby(lobby);
        }

        /// <summary>host:port, as the LoginResponse's gameURLs gives it.</summary>
        public string Address { get; private set; }

        public void Start(int port = 0)
        {
            // Only TCP on the loopback address is served, while Photon clients connect over UDP
            // unless they are set to TCP or WebSockets.
            tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            Address = "127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port;
            lobby.PhotonAddress = Address;
            running = true;
            new Thread(Accept) { IsBackground = true, Name = "Photon accept" }.Start();
            new Thread(Tick) { IsBackground = true, Name = "Photon rooms" }.Start();
            Log("listening on " + Address);
        }

        public void Stop()
        {
            running = false;
            tcp.Stop();
            lock (sync)
            {
                foreach (PhotonRoom room in rooms.Values)
                {
                    room.Close();
                }
                waiting.ForEach(p => p.client.Close());
            }
        }

        internal static void Log(string text)
        {
            Console.WriteLine("[photon] " + text);
        }

        void Accept()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = tcp.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                client.NoDelay = true;
                Peer peer = new Peer { client = client, stream = client.GetStream() };
                new Thread(() => Serve(peer)) { IsBackground = true, Name = "Photon peer" }.Start();
            }
        }

        void Serve(Peer peer)
        {
            try
            {
                object item;
                while ((item = Protocol.Read(peer.stream)) != null)
                {
                    OperationRequest request = item as OperationRequest;
                    if (request != null)
                    {
                        lock (sync)
                        {
                            Handle(peer, request);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is System.IO.IOException)) Log("peer error: " + e);
            }
            lock (sync)
            {
                waiting.Remove(peer);
                teams.Leave(peer);
                if (peer.room != null)
                {
                    peer.room.Leave(peer);
                    if (peer.room.IsOver)
                    {
                        rooms.Remove(peer.room.Id);
                    }
                }
            }
            peer.client.Close();
        }

        void Handle(Peer peer, OperationRequest request)
        {
            OperationResponse response = new OperationResponse { OperationCode = request.OperationCode };
            switch (request.OperationCode)
            {
                case OperationCode.Authenticate:
                    peer.userId = (string)request.Parameters[ParameterCode.UserId];
                    Respond(peer, response);
                    break;
                case OperationCode.JoinLobby:
                    Respond(peer, response);
                    break;
                case OperationCode.JoinGame:
                    Join(peer, (string)request.Parameters[ParameterCode.RoomName], (Hashtable)request.Parameters[ParameterCode.GameProperties], response);
                    break;
                case OperationCode.RaiseEvent:
                    Dictionary<byte, object> content = new Dictionary<byte, object>();
                    // The event code the client raised with is never read: the data becomes a
                    // Message for the room or team lobby logic on this server, while Photon itself
                    // relays a raised event to the other actors in the room.
                    foreach (KeyValuePair<object, object> kv in (Hashtable)request.Parameters[ParameterCode.Data])
                    {
                        content[Convert.ToByte(kv.Key)] = kv.Value;
                    }
                    if (peer.room != null)
                    {
                        peer.room.Receive(peer, Message.Create(content));
                    }
                    else
                    {
                        teams.Relay(peer, Message.Create(content));
                    }
                    break;
            }
        }

        void Join(Peer peer, string name, Hashtable properties, OperationResponse response)
        {
            PlayerProfileData profile = lobby.ProfileOf(peer.userId);
            if (profile == null)
            {
                Log("join of " + name + " refused: no profile for " + peer.userId);
                response.ReturnCode = ErrorReturnCode;
                Respond(peer, response);
                return;
            }
            PhotonRoom room = null;
            if (name != MatchMakingRoom && name != WarLobby.TeamLobbyClient.Room)
            {
                if (!rooms.TryGetValue(name, out room))
                {
                    room = new PhotonRoom(lobby, name, properties);
                    rooms[name] = room;
                }
                if (!room.Accepts(peer.userId))
                {
                    Log("join of " + name + " refused: the room is full");
                    response.ReturnCode = ErrorReturnCode;
                    Respond(peer, response);
                    return;
                }
            }
            peer.actorNr = room == null ? waiting.Count + 1 : room.ActorNr(peer.userId);
            response.Parameters[ParameterCode.ActorNr] = peer.actorNr;
            Respond(peer, response);
            // This Join event goes only to the joining peer and carries only its actor number,
            // while Photon sends Join to every actor in the room.
            EventData joined = new EventData { Code = EventCode.Join };
            joined.Parameters[ParameterCode.ActorNr] = peer.actorNr;
            peer.Send(joined);
            Log(peer.userId + " joined " + name);
            if (name == WarLobby.TeamLobbyClient.Room)
            {
                teams.Join(peer);
            }
            else if (room == null)
            {
                waiting.RemoveAll(p => p.userId == peer.userId);
                waiting.Add(peer);
                Match();
            }
            else
            {
                peer.room = room;
                room.Join(peer, profile);
            }
        }

        void Match()
        {
            while (waiting.Count >= 2)
            {
                List<Peer> pair = waiting.Take(2).ToList();
                waiting.RemoveRange(0, 2);
                Messages.MatchMakingResponse matchMaking = new Messages.MatchMakingResponse();
                matchMaking.roomId = "Room" + random.Next().ToString(CultureInfo.InvariantCulture);
                matchMaking.profiles = pair.Select(p => lobby.ProfileOf(p.userId)).ToList();
                matchMaking.config = BattleConfigurator.CreateConfig(matchMaking.profiles, lobby.MetaContent);
                Message m = Message.Create("MatchMakingAssignRoom");
                matchMaking.Serialize(m);
                Log("matched " + string.Join(", ", pair.Select(p => p.userId)) + " in " + matchMaking.roomId + " on " + matchMaking.config.sceneId);
                pair.ForEach(p => p.Send(m));
            }
        }

        static void Respond(Peer peer, OperationResponse response)
        {
            try
            {
                Protocol.WriteResponse(peer.stream, response);
            }
            catch (Exception)
            {
                peer.client.Close();
            }
        }

        void Tick()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long ticks = 0;
            while (running)
            {
                lock (sync)
                {
                    foreach (PhotonRoom room in rooms.Values.ToList())
                    {
                        try
                        {
                            room.Tick();
                        }
                        catch (Exception e)
                        {
                            Log("room " + room.Id + " failed: " + e);
                            room.Close();
                        }
                        if (room.IsOver)
                        {
                            rooms.Remove(room.Id);
                        }
                    }
                }
                ticks++;
                int ahead = (int)(ticks * TickSeconds * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) Thread.Sleep(ahead);
            }
        }
    }
}
