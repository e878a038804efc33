/*
 * Contract a game mode implements over a match's life. It builds start info from a random source,
 * battle config and players, then starts the simulation using an object id counter passed by ref.
 * It reports when the match has finished and which team won. It then updates the winner, loser or
 * draw profiles and ELO, and it can create bots or replacement bots.
 */
using ServiceMessages;

using System;
using System.Collections.Generic;
using Messages;

namespace Common
{
	public interface GameMode
	{
		EGameMode Mode { get; }

		/// <summary>
		/// Both content parsers default to null, so callers may leave them out.
		/// </summary>
		GameStartInfo CreateGameStartInfo(System.Random random, BattleConfig battleConfig, List<LanePlayer> lanePlayers, ContentParser content = null, Lanes.MetaContentParser metaContent = null);

		/// <summary>
		/// ref lets the implementation update or replace the caller's counter variable.
		/// </summary>
		void Start(Simulation simulation, GameStartInfo info, ref GameObjectIdCounter objectIdCounter);

		bool Finished(Simulation simulation);
		PlayerTeam GetWinner(Simulation simulation);

		void UpdateWinnerProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation, PlayerTeam team);
		void UpdateLoserProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation, PlayerTeam team);
		void UpdateDrawProfile(PlayerProfileData profile, Lanes.MetaContentParser metaContent, Simulation simulation, PlayerTeam team);

		void UpdateELO(PlayerProfileData winner, PlayerProfileData loser);
		LanePlayer CreateBot(Lanes.MetaContentParser metaContent, int bot_id, int seed, PlayerTeam team, IEnumerable<LanePlayer> players, bool victim, BattleConfig battleConfig);

		LanePlayer CreateReplacementBot(Lanes.MetaContentParser metaContent, LanePlayer player);
	}
}
