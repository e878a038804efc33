/*
 * Data rows for units and ranked play: unit definitions with category, rarity, token and skills,
 * rank and star steps with rewards and matchmaking numbers, season rewards per rank, token names
 * and gacha rewards. Inside namespace Lanes, the Token declared here takes precedence over
 * ServiceMessages.Token, which is why Gifts aliases Token to the ServiceMessages type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Common;
using ServiceMessages;

namespace Lanes
{
	[DebuggerDisplay("{id}")]
	public class UnitData
	{
		public enum HeroProperty
		{
			Range, Health, Damage, Shield, Mana, Speed
		}

		[DebuggerDisplay("{id}(name)")]
		public class Skill
		{
			public string id;
			public string name;
		}

		public string	    id;
		public string	    name;
		public Category	    category;
		public Element	    element;
		public string[]	    tags;
		public string	    prefab;
		public Rarity	    rarity;
		/// <summary>
		/// Links a unit to its token. Gifts matches on this field, and several units may share one
		/// name.
		/// </summary>
		public string	    token_name;
		public string	    powerup_desc;
		public string	    auto_desc;
		public string	    hero_desc;
		/// <summary>
		/// strength and weakness each name one HeroProperty.
		/// </summary>
		public HeroProperty strength;
		public HeroProperty weakness;
		public List<Skill>  skills;
		public List<Skill>  skills_pwp;

		public string		        regular_hit_fx;
		public string               auto_hit_fx;		
		public string               powerup_hit_fx;
		public int			        order;
		public string		        powerup_title;
		public string               auto_title;
		public bool                 disabled;
		public string               deployText;
	}

	[DebuggerDisplay("{rank}.{stars}")]
	public class RankStar
	{
		public int		 rank;
		public int		 stars;
		public string	 title;
		public Bundle	 instant_reward;
		public Bundle	 season_reward;
		public int		 defeats_before_bot;
		public int		 defeats_before_bot_among;
		public int		 victim_skill;
		public int		 regular_skill;
	}

	[DebuggerDisplay("Rank {rank}")]
	public class SeasonReward
	{
		public int		rank;
		public Bundle	reward;
	}

	/// <summary>
	/// Has no quantity field, unlike the ServiceMessages.Token that Gifts uses.
	/// </summary>
	[DebuggerDisplay("{id}")]
	public class Token
	{
		public string	id;
		public string	name;
	}

	[DebuggerDisplay("{id}({type})")]
	public class Gacha
	{
		public string	id;
		public string	type;			// Gacha type
		public Bundle	reward;			// Reward contents
	}
}
