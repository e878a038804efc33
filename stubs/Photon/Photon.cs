// Stand-in for the Photon client SDK (ExitGames.Client.Photon): only the part that ClientSession's PhotonGameClient needs to compile; no game server is reached yet.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol { Udp = 0, Tcp = 1 }

    public class Hashtable : Dictionary<object, object>
    {
    }

    public class EventCode
    {
        public const byte Join = 255;
        public const byte Leave = 254;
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
        public bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
        {
            return false;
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
        public LoadBalancingPeer loadBalancingPeer = new LoadBalancingPeer();

        public LoadBalancingClient(ConnectionProtocol protocol)
        {
            State = ClientState.Uninitialized;
        }

        public ClientState State { get; private set; }
        public DisconnectCause DisconnectedCause { get; private set; }
        public string CurrentServerAddress { get { return MasterServerAddress; } }
        public bool IsConnected { get { return State != ClientState.Uninitialized && State != ClientState.Disconnected; } }

        public bool Connect()
        {
            return false;
        }

        public bool ConnectToRegionMaster(string region)
        {
            return false;
        }

        public void Disconnect()
        {
            State = ClientState.Disconnected;
            if (OnStateChangeAction != null) OnStateChangeAction(State);
        }

        public void Service()
        {
        }

        public bool OpJoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby lobby, string[] expectedUsers)
        {
            return false;
        }

        public virtual void OnOperationResponse(OperationResponse operationResponse)
        {
        }

        public virtual void OnEvent(EventData photonEvent)
        {
        }
    }
}
