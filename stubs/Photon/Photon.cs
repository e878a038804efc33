// Stand-in for the Photon client SDK (ExitGames.Client.Photon, .LoadBalancing): connects over TCP to the Photon stand-in server, joins rooms and carries events.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol { Udp = 0, Tcp = 1 }

    /// <summary>
    /// A missing key throws KeyNotFoundException through the Dictionary indexer here, whereas
    /// Photon's Hashtable returns null for it.
    /// </summary>
    public class Hashtable : Dictionary<object, object>
    {
    }

    public class EventCode
    {
        public const byte Join = 255;
        public const byte Leave = 254;
    }

    public class OperationCode
    {
        public const byte Authenticate = 230;
        public const byte JoinLobby = 229;
        public const byte JoinGame = 226;
        public const byte RaiseEvent = 253;
    }

    public class ParameterCode
    {
        public const byte RoomName = 255;
        public const byte ActorNr = 254;
        public const byte GameProperties = 248;
        public const byte Code = 244;
        public const byte Data = 245;
        public const byte UserId = 225;
        public const byte MaxPlayers = 255;
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
    }
}

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState { Uninitialized, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }

    public enum DisconnectCause { None, ExceptionOnConnect, DisconnectByServer, TimeoutDisconnect, Exception }

    public class Player
    {
        public string NickName;
    }

    public class TypedLobby
    {
    }

    public class RaiseEventOptions
    {
    }

    public class RoomOptions
    {
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
        public bool PublishUserId;
        public byte MaxPlayers;
    }

    public class LoadBalancingPeer
    {
        readonly LoadBalancingClient client;

        public LoadBalancingPeer(LoadBalancingClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// sendReliable and raiseEventOptions are ignored, so the request carries only the event
        /// code and content.
        /// </summary>
        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            OperationRequest request = new OperationRequest { OperationCode = OperationCode.RaiseEvent };
            request.Parameters[ParameterCode.Code] = eventCode;
            request.Parameters[ParameterCode.Data] = customEventContent;
            return client.SendOperation(request);
        }
    }

    public class LoadBalancingClient
    {
        public string AppId;
        public string AppVersion;
        public string UserId;
        public string MasterServerAddress;
        public Player LocalPlayer = new Player();
        public Action<ClientState> OnStateChangeAction;
        public LoadBalancingPeer loadBalancingPeer;

        TcpClient socket;
        NetworkStream stream;
        readonly Queue<object> incoming = new Queue<object>();
        bool closedByServer;

        /// <summary>
        /// The protocol argument is ignored, and this stub always uses TCP.
        /// </summary>
        public LoadBalancingClient(ConnectionProtocol protocol)
        {
            loadBalancingPeer = new LoadBalancingPeer(this);
            State = ClientState.Uninitialized;
        }

        public ClientState State { get; private set; }
        public DisconnectCause DisconnectedCause { get; private set; }
        /// <summary>
        /// Always the master address, even in a room, where the SDK reports the game server.
        /// </summary>
        public string CurrentServerAddress { get { return MasterServerAddress; } }
        public bool IsConnected { get { return socket != null && State != ClientState.Uninitialized && State != ClientState.Disconnected; } }

        /// <summary>
        /// Unlike the SDK's asynchronous connect, this blocks while TCP connects to
        /// MasterServerAddress, returns false unless that address has the form host:port, and sends
        /// Authenticate at once.
        /// </summary>
        public bool Connect()
        {
            string[] parts = (MasterServerAddress ?? string.Empty).Split(':');
            int port;
            if (parts.Length != 2 || !int.TryParse(parts[1], out port))
            {
                return false;
            }
            try
            {
                socket = new TcpClient();
                socket.NoDelay = true;
                socket.Connect(parts[0], port);
            }
            catch (SocketException)
            {
                socket = null;
                DisconnectedCause = DisconnectCause.ExceptionOnConnect;
                return false;
            }
            stream = socket.GetStream();
            closedByServer = false;
            DisconnectedCause = DisconnectCause.None;
            NetworkStream reading = stream;
            new Thread(() => Receive(reading)) { IsBackground = true, Name = "Photon client" }.Start();
            SetState(ClientState.ConnectingToMasterserver);
            OperationRequest auth = new OperationRequest { OperationCode = OperationCode.Authenticate };
            auth.Parameters[ParameterCode.UserId] = UserId;
            return SendOperation(auth);
        }

        /// <summary>
        /// Always false here, whereas the SDK reaches the region's master through the name server.
        /// </summary>
        public bool ConnectToRegionMaster(string region)
        {
            return false;
        }

        /// <summary>
        /// The state reaches Disconnected at once here, whereas in the SDK it arrives later through
        /// Service.
        /// </summary>
        public void Disconnect()
        {
            if (socket == null)
            {
                return;
            }
            SetState(ClientState.Disconnecting);
            Close();
            DisconnectedCause = DisconnectCause.None;
            SetState(ClientState.Disconnected);
        }

        /// <summary>Delivers what arrived since the last call: responses, events, and a drop by the server.</summary>
        public void Service()
        {
            // Operations are written to the socket as soon as they are called, so Service only
            // delivers; the SDK holds them until Service sends them.
            while (true)
            {
                object item;
                lock (incoming)
                {
                    if (incoming.Count == 0)
                    {
                        break;
                    }
                    item = incoming.Dequeue();
                }
                if (socket == null)
                {
                    return;
                }
                if (item is OperationResponse)
                {
                    OnOperationResponse((OperationResponse)item);
                }
                else if (item is EventData)
                {
                    OnEvent((EventData)item);
                }
            }
            bool dropped;
            lock (incoming)
            {
                dropped = closedByServer && incoming.Count == 0;
            }
            if (dropped && socket != null)
            {
                Close();
                DisconnectedCause = DisconnectCause.DisconnectByServer;
                SetState(ClientState.Disconnected);
            }
        }

        /// <summary>
        /// lobby, expectedUsers, PublishUserId and CustomRoomPropertiesForLobby are not sent, and
        /// MaxPlayers goes into the property table.
        /// </summary>
        public bool OpJoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby, string[] expectedUsers)
        {
            Hashtable properties = new Hashtable();
            if (roomOptions.CustomRoomProperties != null)
            {
                foreach (KeyValuePair<object, object> kv in roomOptions.CustomRoomProperties)
                {
                    properties[kv.Key] = kv.Value;
                }
            }
            properties[ParameterCode.MaxPlayers] = roomOptions.MaxPlayers;
            OperationRequest request = new OperationRequest { OperationCode = OperationCode.JoinGame };
            request.Parameters[ParameterCode.RoomName] = roomName;
            request.Parameters[ParameterCode.GameProperties] = properties;
            if (!SendOperation(request))
            {
                return false;
            }
            SetState(ClientState.Joining);
            return true;
        }

        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
            if (operationResponse.ReturnCode != 0)
            {
                return;
            }
            switch (operationResponse.OperationCode)
            {
                case OperationCode.Authenticate:
                    SetState(ClientState.ConnectedToMaster);
                    SendOperation(new OperationRequest { OperationCode = OperationCode.JoinLobby });
                    break;
                case OperationCode.JoinLobby:
                    SetState(ClientState.JoinedLobby);
                    break;
                case OperationCode.JoinGame:
                    SetState(ClientState.Joined);
                    break;
            }
        }

        /// <summary>
        /// Empty in this stub, whereas the SDK's base OnEvent updates the room's players on Join
        /// and Leave.
        /// </summary>
        public virtual void OnEvent(EventData photonEvent)
        {
        }

        internal bool SendOperation(OperationRequest request)
        {
            if (stream == null)
            {
                return false;
            }
            try
            {
                Protocol.WriteRequest(stream, request);
                return true;
            }
            catch (Exception)
            {
                lock (incoming)
                {
                    closedByServer = true;
                }
                return false;
            }
        }

        void Receive(NetworkStream from)
        {
            try
            {
                object item;
                while ((item = Protocol.Read(from)) != null)
                {
                    lock (incoming)
                    {
                        incoming.Enqueue(item);
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (incoming)
            {
                if (from == stream)
                {
                    closedByServer = true;
                }
            }
        }

        void Close()
        {
            lock (incoming)
            {
                incoming.Clear();
                stream = null;
            }
            socket.Close();
            socket = null;
        }

        void SetState(ClientState state)
        {
            State = state;
            if (OnStateChangeAction != null) OnStateChangeAction(state);
        }
    }
}
