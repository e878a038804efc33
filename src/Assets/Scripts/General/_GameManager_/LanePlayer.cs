/*
 * Contract for a match participant, human or bot (IsBot), exposing id, user id, team, army,
 * profile, game mode and a per-simulation command.
 */
using ServiceMessages;
using Common;
using Messages;

namespace Common
{
    public interface LanePlayer
    {
        int GetId();
        string GetUserId();
        PlayerTeam GetTeam();
        void SetTeam(PlayerTeam playerTeam);
        Army GetArmy();
        PlayerProfileData GetProfile();
        EGameMode GameMode();
        PlayerCommand GetCommand(Simulation simulation);

        /// <summary>
        /// Two send forms: a whole message object, or a type name with loose parameters.
        /// </summary>
        void Send(object message);
        void Send(string type, params object[] parameters);
        bool IsBot();
    }
}
