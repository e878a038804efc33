// Stand-in for a Photon game room on the game server: plays the server's part of one battle with the game's own rules, as LocalGameClient does on the device.
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ExitGames.Client.Photon;
using Lanes;
using Messages;
using ServiceMessages;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Peer = LanesServer.PhotonServer.Peer;

namespace LanesServer
{
    class PhotonRoom
    {
        const int PING_TICKS = 30;

        readonly GameServer lobby;
        readonly EGameMode mode;
        readonly BattleConfig config = new BattleConfig();
        readonly int maxPlayers;
        readonly List<Member> members = new List<Member>();
        readonly Random random = new Random();
        LocalGameClient.Battle battle;
        LanePlayer bot;
        bool running;
        bool finished;
        PlayerTeam surrendered = PlayerTeam.None;
        bool closed;
        float timeScale = 1.0f;
        int ticks;

        public PhotonRoom(GameServer lobby, string id, Hashtable properties)
        {
            this.lobby = lobby;
            Id = id;
            mode = (EGameMode)Enum.Parse(typeof(EGameMode), (string)properties["gamemode"]);
            maxPlayers = Convert.ToInt32(properties[ParameterCode.MaxPlayers]);
            config.DeserializeFromString(string.Join(";", properties.Keys.OfType<string>().Where(k => k.StartsWith("cfg.")).Select(k => k.Substring(4) + "=" + properties[k])));
        }

        public string Id { get; private set; }

        /// <summary>Finished or closed, and no player is left connected.</summary>
        public bool IsOver { get { return closed || (finished || battle == null) && members.All(m => m.peer == null); } }

        public bool Accepts(string userId)
        {
            return members.Any(m => m.GetUserId() == userId) || (battle == null && members.Count < maxPlayers);
        }

        public int ActorNr(string userId)
        {
            Member member = members.FirstOrDefault(m => m.GetUserId() == userId);
            return member != null ? member.GetId() : members.Count + 1;
        }

        public void Join(Peer peer, PlayerProfileData profile)
        {
            Member member = members.FirstOrDefault(m => m.GetUserId() == peer.userId);
            if (member == null)
            {
                member = new Member(members.Count + 1, members.Count % 2 == 0 ? PlayerTeam.Red : PlayerTeam.Blue, profile, mode);
                members.Add(member);
            }
            member.peer = peer;
            if (battle == null)
            {
                if (members.Count == maxPlayers || mode == EGameMode.Campaign)
                {
                    CreateBattle(mode == EGameMode.Campaign);
                }
            }
            else if (!finished)
            {
                PhotonServer.Log(peer.userId + " restored to " + Id + " at frame " + battle.simulation.GetFrame());
                peer.Send(battle.Restore());
            }
        }

        public void Leave(Peer peer)
        {
            Member member = members.FirstOrDefault(m => m.peer == peer);
            if (member == null)
            {
                return;
            }
            member.peer = null;
            Broadcast(Message.Create("UserLeft", member.GetUserId()));
        }

        public void Close()
        {
            closed = true;
            running = false;
            foreach (Member member in members.Where(m => m.peer != null))
            {
                member.peer.client.Close();
            }
        }

        public void Receive(Peer peer, Message m)
        {
            Member member = members.FirstOrDefault(p => p.peer == peer);
            if (member == null)
            {
                return;
            }
            switch (m.Type)
            {
                case "AskForDummyBot":
                case "DevelopmentAskForBot":
                    if (battle == null)
                    {
                        CreateBattle(true);
                    }
                    break;
                case "GameDataAck":
                    member.acked = true;
                    if (battle != null && !running && !finished && members.All(p => p.acked))
                    {
                        running = true;
                        Broadcast(Message.Create("GameStart"));
                    }
                    break;
                case "PlayerButtonClick":
                    InjectCommand(m, member);
                    break;
                case "BotButtonClick":
                    InjectCommand(m, bot);
                    break;
                case "DevelopmentSetTimeScale":
                    timeScale = m.GetFloat(0);
                    Broadcast(m);
                    break;
                case "DevelopmentKill":
                    if (battle != null && !finished)
                    {
                        battle.Kill(m.GetInt(0));
                    }
                    break;
                case "DevelopmentEndMatch":
                    if (battle != null && !finished)
                    {
                        Finish(PlayerTeam.None);
                    }
                    break;
                case "DevelopmentRestore":
                    if (battle != null && !finished)
                    {
                        peer.Send(battle.Restore());
                    }
                    break;
                case "Surrender":
                    surrendered = member.GetTeam();
                    Broadcast(Message.Create("Surrender", member.GetUserId()));
                    if (battle != null && !finished)
                    {
                        Finish(member.GetTeam() == PlayerTeam.Red ? PlayerTeam.Blue : PlayerTeam.Red);
                    }
                    break;
            }
        }

        public void Tick()
        {
            if (++ticks % PING_TICKS == 0)
            {
                Broadcast(Message.Create("Ping", (double)DateTime.UtcNow.Ticks));
            }
            if (!running || timeScale <= 0.0f)
            {
                return;
            }
            if (battle.Step())
            {
                Finish(battle.simulation.GetWinner());
            }
        }

        void CreateBattle(bool withBot)
        {
            MetaContentParser metaContent = lobby.MetaContent;
            GameMode gameMode = GameModeFactory.Create(mode);
            List<LanePlayer> players = members.Cast<LanePlayer>().ToList();
            if (withBot)
            {
                bool victim = Bot.ShouldFightAgainstVictimBot(members[0].GetProfile(), metaContent);
                // The bot's connection id becomes its leader's object id: it stays below the ids the simulation gives units.
                bot = gameMode.CreateBot(metaContent, members.Count + 1, random.Next(), PlayerTeam.Blue, players.ToArray(), victim, config);
                players.Add(bot);
            }
            PhotonServer.Log("battle in " + Id + ": " + mode + " on " + config.sceneId + " between " + string.Join(", ", players.Select(p => p.GetUserId())));

            battle = new LocalGameClient.Battle(gameMode, config, players, random, lobby.CoreContent, metaContent, Broadcast);
        }

        void InjectCommand(Message m, LanePlayer from)
        {
            if (battle != null && !finished)
            {
                battle.InjectCommand(m, from);
            }
        }

        void Finish(PlayerTeam winner)
        {
            running = false;
            finished = true;
            MetaContentParser metaContent = lobby.MetaContent;
            Dictionary<Member, PlayerProfileData> profiles = members.ToDictionary(p => p, p => lobby.ProfileOf(p.GetUserId()) ?? p.GetProfile());
            Member won = members.FirstOrDefault(p => p.GetTeam() == winner);
            Member lost = members.FirstOrDefault(p => winner != PlayerTeam.None && p.GetTeam() != winner);
            if (won != null && lost != null)
            {
                battle.gameMode.UpdateELO(profiles[won], profiles[lost]);
            }
            foreach (Member member in members)
            {
                PlayerProfileData profile = profiles[member];
                battle.UpdateProfile(profile, member.GetTeam(), winner, metaContent);
                profile.accumulatedScore.score += QuestTrigger.GetInvoker(profile, battle.simulation).ScoreComponent.GetScore();
                lobby.SaveProfile(profile);
                if (member.peer != null)
                {
                    member.peer.Send(LocalGameClient.Battle.GameFinished(winner, profile));
                }
            }
            lobby.RecordBattle(BattleRecord(profiles));
            PhotonServer.Log("battle in " + Id + " finished, winner " + winner);
        }

        void Broadcast(Message m)
        {
            foreach (Member member in members.Where(p => p.peer != null))
            {
                member.peer.Send(m);
            }
        }

        /// <summary>The battle as the battle log lists it: each side's players, the stars it took, its invoker's fall, its surrender.</summary>
        ServiceMessages.BattleLog BattleRecord(Dictionary<Member, PlayerProfileData> profiles)
        {
            ServiceMessages.BattleLog record = new ServiceMessages.BattleLog();
            foreach (PlayerTeam team in new[] { PlayerTeam.Red, PlayerTeam.Blue })
            {
                Common.GameObject invoker = battle.simulation.GetObjectsByType(GameObjectType.Invoker).FirstOrDefault(o => o.team == team);
                BattleLogTeam side = new BattleLogTeam { stars = invoker == null ? 0 : invoker.ScoreComponent.GetScore(), invokerDestroyed = invoker == null, hasRetreated = surrendered == team };
                foreach (LanePlayer player in battle.players.Where(p => p.GetTeam() == team))
                {
                    Member member = player as Member;
                    PublicProfile pub = member != null ? profiles[member].pub : player.GetProfile().pub;
                    side.players.Add(new BattleLogPlayer { uid = pub.id, name = pub.username, avatar = pub.avatar, rank = pub.rank, flag = pub.flag, army = player.GetArmy(), gameMode = mode.ToString() });
                }
                record.teams.Add(side);
            }
            return record;
        }

        class Member : LocalGameClient.LocalPlayer
        {
            public Peer peer;
            public bool acked;

            public Member(int id, PlayerTeam team, PlayerProfileData profile, EGameMode mode) : base(id, team, profile, mode)
            {
            }
        }
    }
}
