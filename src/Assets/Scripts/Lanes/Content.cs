/*
 * Static cache of game content tables. LoadContent parses a text payload with a new
 * MetaContentParser, builds Globals from that same parser, and then sets Downloaded. Every table
 * property below just forwards to the current parser. Before the first LoadContent, parser is
 * null, so reading any table property throws a NullReferenceException; Globals returns null
 * instead.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Lanes {
[ExecuteInEditMode]
public class Content : MonoBehaviour {
	public static string ContentBucket = "dorrinia.lanes.content.prod";
	
	/// <summary>
	/// Set only in LoadContent and never cleared, so it stays null until the first load.
	/// </summary>
	static MetaContentParser parser = null;
	public static Globals Globals {
		get { return globals; }
	}
	/// <summary>
	/// Created right after parser in LoadContent, so it is built from the same parsed tables the
	/// properties expose.
	/// </summary>
	static Globals globals = null;

	public static Dictionary<string, UnitData> UnitsData {
		get {
			return Parser.unitsData;
		}
	}

	public static Dictionary<string, ServiceMessages.Material> Materials {
		get {
			return Parser.materials;
		}
	}
	public static Dictionary<string, ServiceMessages.Upgrade> Upgrades {
		get {
			return Parser.upgrades;
		}
	}
	public static Dictionary<string, ServiceMessages.Feed> Feeds {
		get {
			return Parser.feeds;
		}
	}
	public static Dictionary<string, TutorialStep> Tutorial {
		get {
			return Parser.tutorial;
		}
	}
	public static Dictionary<string, RankStar> RankStars {
		get {
			return Parser.rankStars;
		}
	}
	public static Dictionary<string, SeasonReward> SeasonRewards {
		get {
			return Parser.seasonRewards;
		}
	}
	public static Dictionary<string, Token> Tokens {
		get {
			return Parser.tokens;
		}
	}
	public static Dictionary<string, ShopItem> Shop {
		get {
			return Parser.shopItems;
		}
	}
	public static Dictionary<string, SKU> SKUs {
		get {
			return Parser.skus;
		}
	}
	public static Dictionary<string, Box> Boxes {
		get {
			return Parser.boxes;
		}
	}
	public static Dictionary<string, GuaranteedBox> GuaranteedBoxes {
		get {
			return Parser.guaranteedboxes;
		}

	}
	public static Dictionary<string, CountryFlag> CountryFlags {
		get {
			return Parser.countryFlags;
		}
	}
	public static Dictionary<string, ServiceMessages.Bundle> Bundles {
		get {
			return Parser.bundles;
		}
	}
	public static Dictionary<string, Model.Quest> Quests {
		get {
			return Parser.quests;
		}
	}
	public static Dictionary<string, Model.Condition> Conditions {
		get {
			return Parser.conditions;
		}
	}
	public static Dictionary<string, Model.Achievement> Achievements {
		get {
			return Parser.achievements;
		}
	}
	public static Dictionary<string, GUIElem> GUIElems {
		get {
			return Parser.guiElems;
		}
	}
	public static Dictionary<string, XPEntry> xp {
		get {
			return Parser.xp;
		}
	}
	public static Dictionary<string, BannedIDs> BannedIDs {
		get{ 
			return Parser.BannedIDs;
		}
	}
	public static Dictionary<string, ColorContent> ColorContent {
		get { 
			return Parser.ColorContent;
		}
	}
	public static Dictionary<string, MetaContentParser.LevelData> Scenes { 
		get { 
			return Parser.scenes;
		}
	}
	public static Dictionary<string, MetaContentParser.AssetBundle> AssetBundles { 
		get { 
			return Parser.assetBundles;
		}
	}
	
	public static Dictionary<string, MetaContentParser.CampaignBattle> CampaignPVE {
		get {
			return Parser.campaignPVE;
		}
	}
	
	/// <summary>
	/// Unlike the other tables this is a list, not a keyed dictionary, so rows are found by
	/// position or by scanning.
	/// </summary>
	public static List<UnlockOrderRow> UnlockOrder { 
		get { 
			return Parser.unlockOrder;
		}
	}

	/// <summary>
	/// The private setter means only LoadContent (true) and Invalidate (false) change it.
	/// </summary>
	public static bool Downloaded {
		get;
		private set;
	}

	public static MetaContentParser Parser {
		get {
			return parser;
		}
	}
	
	/// <summary>
	/// While Downloaded is true, text is ignored, so a second call without Invalidate keeps the old
	/// tables. The flag is set last: if ParseContent or the Globals constructor throws, Downloaded
	/// stays false and the next call parses again. In that case parser already refers to the new
	/// instance.
	/// </summary>
	public static void LoadContent(string text) {
		if( !Downloaded ) {
			parser = new MetaContentParser();
			parser.ParseContent(text, false);
			globals = new Globals(parser);
			Downloaded = true;
		}
		
		
		return;
	}

	/// <summary>
	/// Only clears the flag. The old parser and globals stay readable until the next LoadContent
	/// replaces them.
	/// </summary>
	public static void Invalidate() {
		Downloaded = false;
	}
}
}
