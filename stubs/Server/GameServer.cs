// Stand-in for the game's lobby proxy, content host and lobby server: answers the requests of the start on 127.0.0.1, keeping one profile per device in a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using game;
using Lanes;
using Lanes.MiniJSON;
using LanesNetwork;
using ServiceMessages;

namespace LanesServer
{
    public partial class GameServer
    {
        public const string Version = "1.4";
        static readonly string[] ContentFiles = { Globals.ContentFile, Globals.MetaContentFile, Globals.LocalizationFile };

        readonly string dataFolder;
        readonly string contentFolder;
        readonly Dictionary<string, byte[]> gzipped = new Dictionary<string, byte[]>();
        readonly Dictionary<string, string> checksums = new Dictionary<string, string>();
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        readonly List<Connection> connections = new List<Connection>();
        readonly object sync = new object();
        MetaContentParser metacontent;
        HttpListener http;
        TcpListener tcp;

        public int HttpPort { get; private set; }
        public int TcpPort { get; private set; }

        /// <summary>Sent as the LoginResponse's error when set.</summary>
        public string LoginError { get; set; }
        /// <summary>The version the LoginResponse names.</summary>
        public string LoginVersion { get; set; }

        class Player
        {
            public PlayerProfileData profile;
            public string language = "en";
        }

        class Connection
        {
            public TcpClient client;
            public Stream stream;
            public string deviceId;
        }

        public GameServer(string dataFolder, string contentFolder = null)
        {
            this.dataFolder = dataFolder;
            this.contentFolder = contentFolder ?? Path.Combine(AppContext.BaseDirectory, "Content");
            LoginVersion = Version;
        }

        public string LobbyAddress { get { return "127.0.0.1:" + HttpPort; } }

        public void Start(int httpPort = 0, int tcpPort = 0)
        {
            LoadContent();
            tcp = new TcpListener(IPAddress.Loopback, tcpPort);
            tcp.Start();
            TcpPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
            HttpPort = httpPort != 0 ? httpPort : FreePort();
            http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + HttpPort + "/");
            http.Start();
            new Thread(AcceptTcp) { IsBackground = true, Name = "Server TCP" }.Start();
            new Thread(AcceptHttp) { IsBackground = true, Name = "Server HTTP" }.Start();
            Log("listening: lobby proxy http://" + LobbyAddress + ", lobby tcp 127.0.0.1:" + TcpPort);
        }

        public void Stop()
        {
            http.Close();
            tcp.Stop();
            DropConnections();
        }

        /// <summary>Sends m to every logged-in client.</summary>
        public void Broadcast(Message m)
        {
            foreach (Connection c in Connections())
            {
                Send(c, m);
            }
        }

        /// <summary>Closes every client connection, as a server restart would.</summary>
        public void DropConnections()
        {
            foreach (Connection c in Connections())
            {
                c.client.Close();
            }
        }

        List<Connection> Connections()
        {
            lock (sync)
            {
                return connections.ToList();
            }
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static void Log(string text)
        {
            Console.WriteLine("[server] " + text);
        }

        #region Content

        /// <summary>The MD5 of each gzipped content file, as the LoginResponse's chk gives it.</summary>
        public Dictionary<string, object> ContentChecksums()
        {
            return checksums.ToDictionary(kv => kv.Key, kv => (object)kv.Value);
        }

        /// <summary>Where each content file is served, as the LoginResponse's contentURLs gives it.</summary>
        public Dictionary<string, object> ContentURLs()
        {
            return checksums.ToDictionary(kv => kv.Key, kv => (object)("http://" + LobbyAddress + "/content/" + kv.Key));
        }

        void LoadContent()
        {
            foreach (string filename in ContentFiles)
            {
                byte[] text = File.ReadAllBytes(Path.Combine(contentFolder, filename.Substring(0, filename.Length - 3)));
                MemoryStream packed = new MemoryStream();
                using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress, true))
                {
                    gzip.Write(text, 0, text.Length);
                }
                gzipped[filename] = packed.ToArray();
                using (MD5 md5 = MD5.Create())
                {
                    checksums[filename] = BitConverter.ToString(md5.ComputeHash(gzipped[filename])).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
            metacontent = new MetaContentParser();
            metacontent.ParseContent(File.ReadAllText(Path.Combine(contentFolder, "metagamecontent.tsv")));
        }

        #endregion

        #region HTTP

        void AcceptHttp()
        {
            while (http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Log("HTTP error: " + e.Message);
                }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            byte[] body;
            if (path.Length == 2 && path[0] == "content" && gzipped.TryGetValue(path[1], out body))
            {
                Log("HTTP content " + path[1]);
            }
            else if (path[0] == "AssetBundles")
            {
                string bundle = Path.Combine(contentFolder, string.Join("/", path));
                if (!File.Exists(bundle))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                Log("HTTP asset bundle " + bundle);
                body = File.ReadAllBytes(bundle);
            }
            else if (path[0] == AdReward)
            {
                Log("HTTP ad reward for " + context.Request.QueryString["sid"]);
                RewardAd(context.Request.QueryString["sid"]);
                body = Encoding.UTF8.GetBytes("1");
            }
            else if (path.Length == 2)
            {
                Log("HTTP lobby proxy for " + path[0] + " " + path[1]);
                body = Encoding.UTF8.GetBytes("127.0.0.1:" + TcpPort);
            }
            else
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        #endregion

        #region TCP

        void AcceptTcp()
        {
            while (true)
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
                Connection c = new Connection { client = client, stream = client.GetStream() };
                lock (sync)
                {
                    connections.Add(c);
                }
                new Thread(() => Serve(c)) { IsBackground = true, Name = "Server client" }.Start();
            }
        }

        void Serve(Connection c)
        {
            try
            {
                byte[] data;
                while ((data = Framing.Read(c.stream)) != null)
                {
                    GameRequest request = (GameRequest)new GameProtoSerializer().Deserialize(new MemoryStream(data), null, typeof(GameRequest));
                    Handle(c, ToMessage(request.type, request.parameters));
                }
            }
            catch (Exception e)
            {
                Log("connection ended: " + (e is IOException ? e.Message : e.ToString()));
            }
            lock (sync)
            {
                connections.Remove(c);
                Left(c);
            }
            c.client.Close();
        }

        static Message ToMessage(string type, List<GameParameter> parameters)
        {
            return new Message(new GameReply { type = type, parameters = parameters });
        }

        void Send(Connection c, Message m)
        {
            GameRequest wire = m.ToGameRequest();
            MemoryStream stream = new MemoryStream();
            new GameProtoSerializer().Serialize(stream, new GameReply { type = wire.type, parameters = wire.parameters });
            try
            {
                lock (c)
                {
                    Framing.Write(c.stream, stream.ToArray());
                }
            }
            catch (Exception e)
            {
                Log("send failed: " + e.Message);
            }
        }

        void Handle(Connection c, Message m)
        {
            Log("<- " + m.Type + (c.deviceId == null ? string.Empty : " from " + c.deviceId));
            if (m.Type == "LoginExtended")
            {
                Login(c, m.GetString(0));
                return;
            }
            if (c.deviceId == null)
            {
                return;
            }
            Player player = Find(c.deviceId);
            switch (m.Type)
            {
                case Model.Profile.REQUEST:
                    Message loaded = Message.Create(Model.Profile.LOADED);
                    player.profile.Serialize(loaded);
                    Send(c, loaded);
                    break;
                case Model.Profile.SAVE:
                case Model.Profile.SAVE_ALL:
                    PlayerProfileData saved = new PlayerProfileData();
                    saved.ParseFromMessage(m);
                    saved.pub.id = player.profile.pub.id;
                    saved.device_id = player.profile.device_id;
                    player.profile = saved;
                    Store(c.deviceId, player);
                    break;
                case Model.Profile.FLUSH:
                    Store(c.deviceId, player);
                    Send(c, Message.Create(Model.Profile.FLUSH));
                    break;
                case Model.Profile.SET_LANGUAGE:
                    player.language = m.GetString(0);
                    Store(c.deviceId, player);
                    break;
                case "Ping":
                    Send(c, Message.Create("Received"));
                    break;
                default:
                    bool handled = false;
                    HandleHeroes(c, player, m, ref handled);
                    HandleProgress(c, player, m, ref handled);
                    HandleSocial(c, player, m, ref handled);
                    HandleMenu(c, player, m, ref handled);
                    HandleBattles(c, player, m, ref handled);
                    break;
            }
        }

        partial void HandleHeroes(Connection c, Player player, Message m, ref bool handled);
        partial void HandleProgress(Connection c, Player player, Message m, ref bool handled);
        partial void HandleSocial(Connection c, Player player, Message m, ref bool handled);
        partial void HandleMenu(Connection c, Player player, Message m, ref bool handled);
        partial void HandleBattles(Connection c, Player player, Message m, ref bool handled);

        void Login(Connection c, string loginString)
        {
            Dictionary<string, object> login = Json.Deserialize(loginString) as Dictionary<string, object>;
            Dictionary<string, object> reply = new Dictionary<string, object>();
            if (LoginError != null)
            {
                reply["error"] = LoginError;
            }
            else
            {
                string deviceId = login["deviceId"].ToString();
                Player player = Find(deviceId) ?? Create(deviceId, login["username"].ToString(), login["language"].ToString());
                c.deviceId = deviceId;
                Log("login of " + deviceId + " as " + player.profile.pub.id);
                reply["version"] = LoginVersion;
                reply["chk"] = ContentChecksums();
                reply["contentURLs"] = ContentURLs();
                if (PhotonAddress != null) reply["gameURLs"] = new List<object> { PhotonAddress };
            }
            Send(c, Message.Create("LoginResponse", Json.Serialize(reply)));
        }

        #endregion

        #region Profiles

        string ProfilePath(string deviceId)
        {
            return Path.Combine(dataFolder, "profiles", deviceId + ".profile");
        }

        Player Find(string deviceId)
        {
            lock (sync)
            {
                Player player;
                if (players.TryGetValue(deviceId, out player))
                {
                    return player;
                }
                string path = ProfilePath(deviceId);
                if (!File.Exists(path))
                {
                    return null;
                }
                GameRequest stored = (GameRequest)new GameProtoSerializer().Deserialize(new MemoryStream(File.ReadAllBytes(path)), null, typeof(GameRequest));
                Message m = ToMessage(stored.type, stored.parameters);
                player = new Player { language = m.GetString(0), profile = new PlayerProfileData() };
                uint offset = 1;
                player.profile.ParseFromMessage(m, ref offset);
                players[deviceId] = player;
                return player;
            }
        }

        Player Create(string deviceId, string username, string language)
        {
            PlayerProfileData profile = new PlayerProfileData();
            profile.device_id = deviceId;
            profile.devices.Add(deviceId);
            profile.pub = new PublicProfile { id = Guid.NewGuid().ToString("N"), username = username, flag = "NO_FLAG" };
            profile.pub.usercode = profile.pub.id.Substring(0, 8).ToUpperInvariant();
            profile.pub.rank = Model.Rank.MAX_RANK;
            profile.pub.elo = Model.Rank.DEFAULT_ELO;
            Model.Sponsored.Validate(profile);
            Model.ResultScreenReward.Validate(profile);
            Model.Unit.ValidateProfileUnits(profile, metacontent);
            foreach (string name in Model.Unit.StartingUnits(profile, metacontent).ToList())
            {
                Model.Unit.FindUnit(name, profile).level = 1;
                if (metacontent.unitsData[name].category == Common.Category.Invoker)
                {
                    Model.Unit.UnlockTotemUnits(name, profile, metacontent);
                }
            }
            Model.Army.CreateNew(profile, metacontent);
            Player player = new Player { profile = profile, language = language };
            lock (sync)
            {
                players[deviceId] = player;
            }
            Store(deviceId, player);
            Log("new profile " + profile.pub.id + " for " + deviceId);
            return player;
        }

        void Store(string deviceId, Player player)
        {
            Message m = Message.Create("Player", player.language);
            player.profile.Serialize(m);
            MemoryStream stream = new MemoryStream();
            new GameProtoSerializer().Serialize(stream, m.ToGameRequest());
            Directory.CreateDirectory(Path.GetDirectoryName(ProfilePath(deviceId)));
            File.WriteAllBytes(ProfilePath(deviceId), stream.ToArray());
        }

        #endregion
    }
}
