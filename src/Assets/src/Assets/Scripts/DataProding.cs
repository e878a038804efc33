/*
 * Scene-wide holder of display data for the local player and the opponent. Awake publishes the
 * instance through Instance. Populate fills both Player records from a game-start message, and the
 * string properties expose those fields for UI use.
 */
using System;
using System.Linq;
using UnityEngine;

using ServiceMessages;

public class DataProvider : MonoBehaviour
{
	[Serializable]
	public class Player
	{
		public string name;
		public string rank;
		public string flag;
		public string public_id;
		public string avatar;
	}

	public static DataProvider Instance { get; private set; }

	public Player player;
	public Player enemy;

	public string PlayerName { get { return player.name; } }
	public string PlayerRank { get { return player.rank; } }
	/// <summary>
	/// Rank is stored as a string, so it is parsed on each read. Rank "7" gives "8" here and "6"
	/// below. A non-integer rank throws.
	/// </summary>
	public string PlayerRankPlusOne { get { return (int.Parse(player.rank) + 1).ToString(); } }
	public string PlayerRankMinusOne { get { return (int.Parse(player.rank) - 1).ToString(); } }
	public string PlayerFlag { get { return player.flag.ToLower(); } }
	public string PlayerPublicId { get { return player.public_id; } }
	public string PlayerAvatar { get { return player.avatar; } }

	public string EnemyName { get { return enemy.name; } }
	public string EnemyRank { get { return enemy.rank; } }
	public string EnemyFlag { get { return enemy.flag.ToLower(); } }
	public string EnemyPublicId { get { return enemy.public_id; } }
	public string EnemyAvatar { get { return enemy.avatar; } }

	void Awake()
	{
		Instance = this;
	}

	public void Populate(Messages.GameStartInfo info)
	{
		PublicProfile profile = PlayerProfile.Instance.data.pub;
		// The enemy is the first config whose profile id differs from the local profile's. With no
		// such entry, First throws.
		FillPlayer(enemy, info.playersConfig.Where(p => p.profile.id != profile.id).First().profile);
		FillPlayer(player, profile);
	}

	private void FillPlayer(Player player, PublicProfile profile)
	{
		// Writes into the existing Player object, so the passed instance must be non-null.
		player.name = profile.username;
		player.rank = profile.rank.ToString();
		player.flag = profile.flag;
		player.public_id = profile.id;
		player.avatar = profile.avatar;
	}
}
