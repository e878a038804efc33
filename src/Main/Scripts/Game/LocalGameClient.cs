/*
 * Implements GameClient without a network: Send handles each message type on the device and
 * answers through OnMessage. A bot request builds one Battle of the local player against a bot and
 * answers with GameStartInfo. GameDataAck then answers GameStart and sets running, after which
 * FixedUpdate steps the battle once per physics tick. Finish runs when the battle ends, on a
 * surrender or on a debug end; it updates and saves the profile and answers GameFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using Lanes;
using Messages;
using ServiceMessages;
using UnityEngine;

// Plays the game server's part on the device: the battle runs in a simulation of its own, with the game's rules.
public class LocalGameClient : MonoBehaviour, GameClient
{
    /// <summary>
    /// Fixed ids for the two players of a local battle: the red player is 1 and the blue bot is 2.
    /// </summary>
    private const int PLAYER_ID = 1;
    private const int BOT_ID = 2;

    public event MessageHandler OnMessage;

    private Battle battle;
    private LanePlayer player;
    private LanePlayer bot;
    private bool running;
    /// <summary>
    /// Set by DevelopmentSetTimeScale. FixedUpdate only checks whether it is zero or below, which
    /// stops stepping.
    /// </summary>
    private float timeScale = 1.0f;

    private IEnumerator Start()
    {
        // The do-while waits at least one frame, then keeps waiting until the profile has loaded
        // before reporting the room as joined.
        do
        {
            yield return null;
        }
        while (!PlayerProfile.IsLoaded);
        Messenger.Broadcast(MessengerEventsEnum.GAME_ROOM_JOINED);
    }

    public void Disconnect()
    {
        // Once battle is null again, a later bot request builds a new battle.
        running = false;
        battle = null;
    }

    public void Send(string type, params object[] parameters)
    {
        Send(Message.Create(type, parameters));
    }

    public void Send(Message m)
    {
        // Message types not listed here are dropped without an answer.
        switch (m.Type)
        {
            case "AskForDummyBot":
            case "DevelopmentAskForBot":
                CreateBattle();
                break;
            case "GameDataAck":
                // The battle starts only once; a repeated ack while it runs sends nothing.
                if (battle != null && !running)
                {
                    running = true;
                    Reply(Message.Create("GameStart"));
                }
                break;
            case "PlayerButtonClick":
                if (battle != null)
                    battle.InjectCommand(m, player);
                break;
            case "BotButtonClick":
                if (battle != null)
                    battle.InjectCommand(m, bot);
                break;
            case "DevelopmentSetTimeScale":
                timeScale = m.GetFloat(0);
                // The message itself is echoed back as the answer.
                Reply(m);
                break;
            case "DevelopmentKill":
                if (running)
                    battle.Kill(m.GetInt(0));
                break;
            case "Surrender":
                // The surrender is answered even when no battle is running; when one is running,
                // the bot's team wins.
                Reply(Message.Create("Surrender", player.GetUserId()));
                if (running)
                    Finish(bot.GetTeam());
                break;
            case "DevelopmentEndMatch":
                // PlayerTeam.None makes the result a draw in UpdateProfile.
                if (running)
                    Finish(PlayerTeam.None);
                break;
            case "DevelopmentRestore":
                if (running)
                    Reply(battle.Restore());
                break;
        }
    }

    private void CreateBattle()
    {
        // Only one battle exists at a time, so a second bot request while one exists does nothing.
        if (battle != null)
            return;

        MetaContentParser metaContent = Content.Parser;
        BattleConfig battleConfig = PhotonGameClient.BattleConfig;
        // One unseeded Random supplies the bot's seed and, through Battle, the start info and the
        // simulation's seed.
        System.Random random = new System.Random();

        GameMode gameMode = GameModeFactory.Create(GameManager.NextGameMode);
        // The player holds PlayerProfile.Instance.data itself, so Finish updates the live profile.
        player = new LocalPlayer(PLAYER_ID, PlayerTeam.Red, PlayerProfile.Instance.data, gameMode.Mode);
        bool victim = Bot.ShouldFightAgainstVictimBot(player.GetProfile(), metaContent);
        bot = gameMode.CreateBot(metaContent, BOT_ID, random.Next(), PlayerTeam.Blue, new[] { player }, victim, battleConfig);
        // Battle's constructor sends GameStartInfo through Reply right away, so subscribers
        // receive it during this Send call.
        battle = new Battle(gameMode, battleConfig, new List<LanePlayer> { player, bot }, random, CoreContent.ContentParser, metaContent, Reply);
    }

    private void FixedUpdate()
    {
        if (!running || timeScale <= 0.0f)
            return;

        // Step returns true once the simulation has finished, and the winner is then taken from
        // the simulation.
        if (battle.Step())
            Finish(battle.simulation.GetWinner());
    }

    private void Finish(PlayerTeam winner)
    {
        // Cleared first so that FixedUpdate stops stepping the finished battle.
        running = false;

        PlayerProfileData profile = player.GetProfile();
        battle.UpdateProfile(profile, player.GetTeam(), winner, Content.Parser);

        // The profile is saved only when a client session exists.
        if (ClientSession.instance != null)
            PlayerProfile.Instance.Save();

        // The answer carries the updated profile.
        Reply(Battle.GameFinished(winner, profile));
    }

    private void Reply(Message m)
    {
        if (OnMessage != null)
            OnMessage(this, m);
    }

    /// <summary>
    /// The server's part of one battle, as the game server plays it: the simulation with the game's rules, the
    /// players' commands (a chat message echoed to all), the state sent every few frames and the profiles' update
    /// (the battle counted, and the game mode's result).
    /// </summary>
    public class Battle
    {
        /// <summary>
        /// A GameStateUpdate is sent when the frame is a multiple of 25, for example at frames 25
        /// and 50 but not at 51.
        /// </summary>
        private const int STATE_UPDATE_FRAMES = 25;

        public readonly GameMode gameMode;
        public readonly GameStartInfo info;
        public readonly Simulation simulation;
        public readonly List<LanePlayer> players;
        /// <summary>
        /// Server commands raised by the simulation, kept in order so that Restore can replay them;
        /// chat commands are not stored.
        /// </summary>
        public readonly List<PlayerCommand> commands = new List<PlayerCommand>();
        private readonly Action<Message> send;

        public Battle(GameMode gameMode, BattleConfig battleConfig, List<LanePlayer> players, System.Random random, ContentParser content, MetaContentParser metaContent, Action<Message> send)
        {
            this.gameMode = gameMode;
            this.players = players;
            this.send = send;
            info = gameMode.CreateGameStartInfo(random, battleConfig, players, content, metaContent);
            // The start info is built first because the simulation is created from it. The event
            // handler is attached before Start so that events raised by Start are caught.
            simulation = new Simulation(info, gameMode, random.Next());
            simulation.IsAuthority = true;
            simulation.OnEvent += OnSimulationEvent;
            simulation.Start();

            Message m = Message.Create("GameStartInfo");
            info.Serialize(m);
            send(m);
        }

        public void InjectCommand(Message m, LanePlayer from)
        {
            if (from == null)
                return;

            PlayerCommand command = new PlayerCommand();
            command.ParseFromMessage(m);
            // The sender's id and the current frame replace whatever the message carried.
            command.playerId = from.GetId();
            command.frame = simulation.GetFrame();
            // A chat command is echoed as a ServerCreateCommand and never reaches the simulation
            // or the commands list.
            if (command.buttonId == GameButton.Chat)
            {
                Message chat = Message.Create("ServerCreateCommand");
                command.Serialize(chat);
                send(chat);
                return;
            }
            simulation.InjectInput(command);
        }

        /// <summary>The debug panel's kill of an object of the battle.</summary>
        public void Kill(int gameObjectId)
        {
            // Kills the first object with that id through the usual death handling, with no
            // attacker; an unknown id does nothing.
            Common.GameObject killed = simulation.GetObjects().FirstOrDefault(o => o.gameObjectId == gameObjectId);
            if (killed != null)
                GameUtils.OnUnitDied(new AttackContext(null, killed, simulation, new HitParams()));
        }

        /// <summary>The battle so far, as a player who rejoins it gets it.</summary>
        public Message Restore()
        {
            GameStateRestore restore = new GameStateRestore();
            restore.startInfo = info;
            restore.state = simulation.GetGameState();
            // Only server commands are included, because players' commands are not recorded.
            restore.commands.AddRange(commands);
            Message m = Message.Create("GameStateRestore");
            restore.Serialize(m);
            return m;
        }

        /// <summary>Plays one frame; true once the battle is over.</summary>
        public bool Step()
        {
            foreach (LanePlayer p in players)
            {
                // Each player's command for this frame is injected before the step. LocalPlayer
                // returns null here, because its input arrives through InjectCommand.
                simulation.InjectInput(p.GetCommand(simulation));
            }
            simulation.Step();

            // A finished battle returns before the periodic update, so the last frame sends no
            // GameStateUpdate.
            if (simulation.Finished())
                return true;

            if (simulation.GetFrame() % STATE_UPDATE_FRAMES == 0)
            {
                Message m = Message.Create("GameStateUpdate");
                simulation.GetGameState().Serialize(m);
                send(m);
            }
            return false;
        }

        public void UpdateProfile(PlayerProfileData profile, PlayerTeam team, PlayerTeam winner, MetaContentParser metaContent)
        {
            // Every outcome counts the battle; the game mode then applies a win, a draw or a loss,
            // with None meaning a draw.
            profile.numBattles++;
            if (winner == team)
                gameMode.UpdateWinnerProfile(profile, metaContent, simulation, team);
            else if (winner == PlayerTeam.None)
                gameMode.UpdateDrawProfile(profile, metaContent, simulation, team);
            else
                gameMode.UpdateLoserProfile(profile, metaContent, simulation, team);
        }

        public static Message GameFinished(PlayerTeam winner, PlayerProfileData profile)
        {
            GameResult result = new GameResult();
            result.winner = winner;
            result.profile = profile;
            Message m = Message.Create("GameFinished");
            result.Serialize(m);
            return m;
        }

        private void OnSimulationEvent(object sender, SimulationEvent e)
        {
            // Only events that carry a server command are recorded and sent.
            if (e.serverCommand == null)
                return;

            commands.Add(e.serverCommand);
            Message m = Message.Create("ServerCreateCommand");
            e.serverCommand.Serialize(m);
            send(m);
        }
    }

    /// <summary>
    /// The device's own player. Its id and mode are fixed, its team can be changed, and its army is
    /// the profile's current one. It produces no commands, and its Send methods do nothing.
    /// </summary>
    public class LocalPlayer : LanePlayer
    {
        private readonly int id;
        private PlayerTeam team;
        private readonly PlayerProfileData profile;
        private readonly EGameMode mode;

        public LocalPlayer(int id, PlayerTeam team, PlayerProfileData profile, EGameMode mode)
        {
            this.id = id;
            this.team = team;
            this.profile = profile;
            this.mode = mode;
        }

        public int GetId() { return id; }

        public string GetUserId() { return profile.pub.id; }

        public PlayerTeam GetTeam() { return team; }

        public void SetTeam(PlayerTeam playerTeam) { team = playerTeam; }

        public Army GetArmy() { return profile.armies[profile.currentArmy]; }

        public PlayerProfileData GetProfile() { return profile; }

        public EGameMode GameMode() { return mode; }

        public PlayerCommand GetCommand(Simulation simulation) { return null; }

        public void Send(object message) { }

        public void Send(string type, params object[] parameters) { }

        public bool IsBot() { return false; }
    }
}
