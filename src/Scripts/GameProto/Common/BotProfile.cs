/*
 * Bot data: Bot fills a profile's unit lists from its current army and its leader's totem, and
 * BotNames maps a seed to one fixed name and flag.
 */
namespace Common {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Lanes;
	using ServiceMessages;

	public partial class Bot {
		// Gives the profile, at the given level, each unit of its current army it doesn't own yet,
		// and the tower and minion of its leader's totem.
		public static void FillProfileUnitsWithArmy(MetaContentParser metaContent, PlayerProfileData profile, int level) {
			List<string> heroes = profile.armies[profile.currentArmy].heroes;
			foreach (string hero in heroes) {
				AddUnit(profile.units, hero, level);
			}
			MetaContentParser.TotemData totem;
			// The first hero counts as the leader; an empty army, or a leader absent from totems,
			// adds no totem units.
			if (heroes.Count > 0 && metaContent.totems.TryGetValue(heroes[0], out totem)) {
				AddUnit(profile.totem_units, totem.tower, level);
				AddUnit(profile.totem_units, totem.minion, level);
			}
		}

		static void AddUnit(List<ServiceMessages.Unit> units, string name, int level) {
			// A unit already present keeps its level; the given level is not applied to it.
			if (units.Any(u => u.name == name)) {
				return;
			}
			units.Add(new ServiceMessages.Unit { name = name, level = level, power_level = level, auto_level = level });
		}
	}

	public static class BotNames {
		public struct PlayerFlag {
			public string name;
			public string flag;

			public PlayerFlag(string name, string flag) {
				this.name = name;
				this.flag = flag;
			}
		}

		static readonly PlayerFlag[] players = {
			new PlayerFlag("Jake", "us"),
			new PlayerFlag("Oliver", "gb"),
			new PlayerFlag("Lucia", "es"),
			new PlayerFlag("Camille", "fr"),
			new PlayerFlag("Lukas", "de"),
			new PlayerFlag("Giulia", "it"),
			new PlayerFlag("Tiago", "pt"),
			new PlayerFlag("Rafaela", "br"),
			new PlayerFlag("Dmitri", "ru"),
		};

		public static PlayerFlag GetPlayerFlag(int seed) {
			// Math.Abs undoes a negative remainder: seed -10 gives -10 % 9 = -1, so index 1.
			return players[Math.Abs(seed % players.Length)];
		}
	}
}
