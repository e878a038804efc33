/*
 * Plain data rows for shop content: timed or offered shop items, purchasable SKUs with gem amounts
 * and per-store ids, XP reward thresholds, unlock order rows, boxes with per-slot resource
 * settings, and guaranteed boxes with cost tiers. None of the classes has behaviour. List fields
 * other than UnlockOrderRow.tokens start as null until assigned.
 */
using System;
using System.Collections.Generic;
using Common;
using ServiceMessages;
using System.Diagnostics;
namespace Lanes
{
	[DebuggerDisplay("{id}")]
	public class ShopItem
	{
		public enum Type
		{
			time, premium, temporal_offer, guaranteed
		}

		public string	id;
		public string	box_id;
		public ShopItem.Type type;
		public int		cost;
		public int		timer;
		public DateTime start_date;
		public DateTime end_date;
		public bool 	isActive;
		public bool		sparks;
	}

	[DebuggerDisplay("{id}")]
	public class SKU
	{
		public string	id;
		public string	name_TID;
		public string	desc_TID;
		public string	icon;
		public int		gems;
		public int		extra_gems;
		public string	items;
		public int		tier;
		/// <summary>
		/// decimal keeps the exact decimal digits of a price, which float would not.
		/// </summary>
		public decimal	USD_equiv;
		public bool		sparks;
		public string   google_sku_id;
		public string   ios_sku_id;
		public int      clan_reward;	
	}

	[DebuggerDisplay("{xp}")]
	public class XPEntry
	{
		public int			xp;
		public Bundle		reward;
	}

	public class UnlockOrderRow
	{
		public int throws;
		/// <summary>
		/// Initialised empty so tokens can be appended without a null check.
		/// </summary>
		public List<string> tokens = new List<string>();
	}

	[DebuggerDisplay("{id}({box_name})")]
	public class Box
	{
		/// <summary>
		/// Each resource has an int amount plus float and int variants with suffixes; commonTok_p,
		/// rareTok_p and epicTok_p are kept per token rarity.
		/// </summary>
		public class Slot
		{
			public int gems;
			public int tokens;
			public int materials;

			public float gems_p;
			public float tokens_p;
			public float materials_p;

			public int tokens_r;
			public int gems_r;
			public int materials_r;

			public float commonTok_p;
			public float rareTok_p;
			public float epicTok_p;
		}

		public string			id;
		public string			image;
		public string			box_name;
		public string			description;

		public List<string>		resource_types;
		public string			amount;

		public List<Slot>		slots;

		public int unlock;
	}

	[DebuggerDisplay("{id}({box_name})")]
	public class GuaranteedBox
	{
		public class Tier
		{
			public int guaranteed;
			public int guaranteed_r;
			public int tokens;
			public int tokens_slots;
			public int tokens_r;
			public int materials;
			public int materials_slots;
			public int materials_r;
			public int cost;
		}

		/// <summary>
		/// This id is an int, while Box.id is a string.
		/// </summary>
		public int				id;
		public List<string>		images;
		public string			box_name;
		public string			token;
		public bool				isActive;
		public List<Tier>		tiers;
	}
}
