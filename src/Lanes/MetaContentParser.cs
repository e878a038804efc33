/*
 * Loads game content from a single tab-separated text file into public lookup tables, one per
 * sheet. TSV.Parse turns the text into a dictionary of sheets, each a list of rows, and each row
 * is a list of cells. ParseDict then runs one parser per sheet in a fixed order, and each parser
 * fills its own dictionary keyed by id. The order matters because later sheets look entries up in
 * earlier ones: totems check units, bundles use materials, and upgrades, feeds, ranks,
 * achievements, XP and campaign battles read bundles, while quest stages read conditions. A
 * failure is logged per row or per sheet, and parsing then carries on.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using ServiceMessages;
using Common;
using Model;
using InGame.Utils;
using System.Diagnostics;
using System.Globalization;
using Lanes.MiniJSON;
using Achievement = Model.Achievement;

namespace Lanes {
	/// <summary>
	/// Holds every parsed content table; an instance is filled by ParseContent, usually through
	/// Create.
	/// </summary>
	public class MetaContentParser {
		/// <summary>
		/// Built in the constructor with a reference back to this parser.
		/// </summary>
		public Globals Globals;

		public MetaContentParser() {
			Globals = new Globals(this);
		}

		/// <summary>
		/// Finds the content file by climbing parent folders from the application base directory,
		/// then parses it as non-custom content.
		/// </summary>
		public static MetaContentParser Create() {
			var parser = new MetaContentParser();

			string contentPath = "/Content/metagamecontent.tsv.gz";
			// The literal ends in ".gz", so the suffix is removed and the plain-text file is read
			// instead. For example, "/Content/metagamecontent.tsv.gz" becomes
			// "/Content/metagamecontent.tsv".
			if(contentPath.EndsWith(".gz")) {
				contentPath = contentPath.Substring(0, contentPath.Length - 3);
			}

			// Adds "../" up to 16 times until the relative path exists; if it is never found,
			// ReadAllText throws a file-not-found exception out of Create.
			int pathFallback = 0;
			var path1 = AppDomain.CurrentDomain.BaseDirectory;
			while(!File.Exists(path1 + contentPath) && pathFallback < 16) {
				path1 += "../";
				pathFallback++;
			}
			// The whole file is read into memory as one string before parsing.
			var content = File.ReadAllText(path1 + contentPath);
			parser.ParseContent(content, false);
			return parser;
		}

		/// <summary>
		/// Keyed by the totem name in column 0; each entry's minion and tower ids are checked
		/// against unitsData.
		/// </summary>
		public Dictionary<string, TotemData> totems = new Dictionary<string, TotemData>();
		/// <summary>
		/// Raw key and value strings from the Globals sheet, with no type conversion.
		/// </summary>
		public Dictionary<string, string> globals = new Dictionary<string, string>();
		public Dictionary<string, UnitData> unitsData = new Dictionary<string, UnitData>();
		/// <summary>
		/// Material templates keyed by id; ParseBundle looks them up by id and calls Copy on each.
		/// </summary>
		public Dictionary<string, Material> materials = new Dictionary<string, Material>();
		public Dictionary<string, Upgrade> upgrades = new Dictionary<string, Upgrade>();
		public Dictionary<string, Feed> feeds = new Dictionary<string, Feed>();
		/// <summary>
		/// Keyed by a generated counter string, not by any column of the sheet.
		/// </summary>
		public Dictionary<string, TutorialStep> tutorial = new Dictionary<string, TutorialStep>();
		public Dictionary<string, RankStar> rankStars = new Dictionary<string, RankStar>();
		/// <summary>
		/// Keyed by the rank after int parsing and back to text, so a cell "07" is stored under
		/// "7".
		/// </summary>
		public Dictionary<string, SeasonReward> seasonRewards = new Dictionary<string, SeasonReward>();
		public Dictionary<string, Token> tokens = new Dictionary<string, Token>();
		public Dictionary<string, Condition> conditions = new Dictionary<string, Condition>();
		public Dictionary<string, Quest> quests = new Dictionary<string, Quest>();
		public Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
		public Dictionary<string, UnitFilter> unitFilters = new Dictionary<string, UnitFilter>();
		public Dictionary<string, ShopItem> shopItems = new Dictionary<string, ShopItem>();
		public Dictionary<string, SKU> skus = new Dictionary<string, SKU>();
		public Dictionary<string, Box> boxes = new Dictionary<string, Box>();
		public Dictionary<string, GuaranteedBox> guaranteedboxes = new Dictionary<string, GuaranteedBox>();
		public Dictionary<string, CountryFlag> countryFlags = new Dictionary<string, CountryFlag>();
		/// <summary>
		/// Filled before upgrades, feeds, rank stars, season rewards, achievements, XP and campaign
		/// battles, which all look bundles up by id.
		/// </summary>
		public Dictionary<string, Bundle> bundles = new Dictionary<string, Bundle>();
		public Dictionary<string, GUIElem> guiElems = new Dictionary<string, GUIElem>();
		/// <summary>
		/// Kept in sheet order, because the rows have no id column.
		/// </summary>
		public List<UnlockOrderRow> unlockOrder = new List<UnlockOrderRow>();
		public Dictionary<string, XPEntry> xp = new Dictionary<string, XPEntry>();
		public Dictionary<string, BannedIDs> BannedIDs = new Dictionary<string, BannedIDs>();
		public Dictionary<string, ColorContent> ColorContent = new Dictionary<string, ColorContent>();
		public Dictionary<string, LevelData> scenes = new Dictionary<string, LevelData>();
		public Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
		public Dictionary<string, CampaignBattle> campaignPVE = new Dictionary<string, CampaignBattle>();

		/// <summary>
		/// Records the flag passed to the most recent ParseContent call.
		/// </summary>
		public bool IsCustom { get; private set; }

		/// <summary>
		/// None of the tables is cleared here. On a second call with the same content, each Add
		/// throws for any id already present, so load one content string per instance.
		/// </summary>
		public void ParseContent(string tsv, bool custom = false) {
			IsCustom = custom;
			ParseDict(TSV.Parse(tsv));
		}

		private void ParseDict(Dictionary<string, object> dict) {
			// The order of this array is the load order. A parser that reads another table must
			// come after that table's parser, or its lookups fail or quietly find nothing.
			var parsers = new Action<Dictionary<string, object>>[] {
				ParseGlobals,
				ParseUnits,
				ParseTotems,
				ParseScenes,
				ParseMaterials,
				ParseTokens,
				ParseBundles,
				ParseUpgrades,
				ParseFeeds,
				ParseTutorial,
				ParseRankStars,
				ParseSeasonRewards,
				ParseUnitFilters,
				ParseConditions,
				ParseQuests,
				ParseAchievements,
				ParseShopItems,
				ParseSKUs,
				ParseBoxes,
				ParseGuaranteedBoxes,
				ParseCountryFlags,
				ParseGUIElems,
				ParseUnlockOrder,
				ParseXP,
				ParseBannedIDs,
				ParseColors,
				ParseAssetBundles,
				ParseCampaignPVE,
			};

			// Each sheet parser runs inside its own try. A missing sheet, a bad cast or an
			// unhandled row error stops only that sheet. Rows added before the throw stay in their
			// table.
			foreach(var parser in parsers) {
				try {
					parser(dict);
				}
				catch(Exception e) {
					Logger.LogError("Error parsing content " +
												  parser.Method.Name + "\n" +
												  e.Message);
				}
			}
		}

		/// <summary>
		/// Returns defaultValue for empty text or text that int.TryParse rejects. For example, "12"
		/// gives 12, while "abc" and "1.5" give 0. A null cell is not handled, because ToString is
		/// called on it.
		/// </summary>
		private int ParseInt(object obj, int defaultValue = 0) {
			var strValue = obj.ToString();
			if(string.IsNullOrEmpty(strValue)) {
				return defaultValue;
			}

			int result;
			return int.TryParse(strValue, out result) ? result : defaultValue;
		}

		/// <summary>
		/// Rows with an empty id are skipped. A throwing row is logged and skipped, so the other
		/// quests still load. Conditions must already be parsed.
		/// </summary>
		private void ParseQuests(Dictionary<string, object> dict) {
			var quests = (List<object>) dict["Quests"];
			foreach(List<object> row in quests) {
				try {
					if(string.IsNullOrEmpty(row[(int)QuestColumn.Id].ToString()))
						continue;

					ParseQuest(row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Error parsing quest " + row[(int)QuestColumn.Id] + "\n" + e.Message);
				}
			}
		}

		/// <summary>
		/// Skips rows whose name cell is empty, and logs the message and stack trace of any row
		/// that throws.
		/// </summary>
		private void ParseTotems(Dictionary<string, object> dict) {
			var totem = (List<object>) dict["Totems"];
			foreach(List<object> row in totem) {
				if(string.IsNullOrEmpty(row[0].ToString()))
					continue;

				try {
					ParseTotem(row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Totem: " + row[0] + ": " + e.Message + "\n" +
					                       e.StackTrace);
				}
			}
		}

		/// <summary>
		/// The totem is registered before its fields are parsed and checked. A row that throws
		/// afterwards stays in the table with the fields set up to that point.
		/// </summary>
		private void ParseTotem(List<object> data) {
			var totem = new TotemData();

			totem.totem = data[0].ToString();
			totems.Add(totem.totem, totem);

			totem.minion = data[(int) TotemAttribute.Minion].ToString();
			totem.tower = data[(int) TotemAttribute.Tower].ToString();

			// Spaces, tabs and newlines are stripped, then the text is split on ';'. For example,
			// "3; 5;8" gives [3, 5, 8]. An empty cell or a trailing ';' leaves an empty piece, and
			// int.Parse throws on it.
			totem.poolSize = TextUtils.RemoveChars(data[(int)TotemAttribute.PoolSize].ToString(), new[] { ' ', '\n', '\r', '\t' }).Split(new[] { ';' })
					.Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();

			totem.poolCooldown = TextUtils.RemoveChars(data[(int) TotemAttribute.PoolCooldown].ToString(), new[] {' ', '\n', '\r', '\t'})
				.Split(new[] { ';' }).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();

			totem.poolStep = TextUtils.RemoveChars(data[(int) TotemAttribute.PoolStep].ToString(), new[] {' ', '\n', '\r', '\t'})
				.Split(new[] { ';' }).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();

			// Column PoolStart is a required integer and AutoStartCooldown a required float, both
			// read with the invariant culture.
			totem.minionSpawnInit = new MinionSpawnInitialize();
			totem.minionSpawnInit.startingPoolAmount =
				int.Parse(data[(int) TotemAttribute.PoolStart].ToString(), CultureInfo.InvariantCulture);

			totem.minionSpawnInit.startingAutoCooldown =
				float.Parse(data[(int) TotemAttribute.AutoStartCooldown].ToString(), CultureInfo.InvariantCulture);

			// Both referenced ids must be non-empty and already in unitsData. This works only
			// because ParseUnits runs before ParseTotems.
			foreach(var name in new string[] { totem.minion, totem.tower }) {
				if(string.IsNullOrEmpty(name)) {
					throw new Exception(
						string.Format("Missing reference in totem '{0}' ", totem.totem));
				}
				if(!unitsData.ContainsKey(name)) {
					throw new Exception(
						string.Format("Missing reference to unit '{0}' in totem '{1}'",
									 name, totem.totem));
				}
			}
		}

		/// <summary>
		/// Builds a quest from one row and registers it only after every field and stage has
		/// parsed, so a failing row adds nothing.
		/// </summary>
		private void ParseQuest(List<object> row) {
			var quest = new Quest();
			quest.id = row[(int)QuestColumn.Id].ToString();
			quest.name = row[(int)QuestColumn.ParentQuestName].ToString();
			quest.icon = row[(int)QuestColumn.Icon].ToString();
			quest.timePass = float.Parse(row[(int)QuestColumn.TimePass].ToString(), CultureInfo.InvariantCulture);
			quest.timeNext = float.Parse(row[(int)QuestColumn.TimeNext].ToString(), CultureInfo.InvariantCulture);
			quest.slot = int.Parse(row[(int)QuestColumn.Slot].ToString(), CultureInfo.InvariantCulture);
			quest.filter = row[(int)QuestColumn.Filter].ToString();
			quest.chain = row[(int)QuestColumn.Chain].ToString();
			// Enum.Parse here is case-sensitive, so the cell must match a Quest.Obtain name
			// exactly.
			quest.obtain = (Quest.Obtain) System.Enum.Parse(typeof(Quest.Obtain), row[(int)QuestColumn.Obtain].ToString());
			// A comma-separated list with whitespace removed and empty items dropped. For example,
			// "A, ,B" becomes the two names A and B, each parsed as a QuestParameters.Type.
			quest.parameters = TextUtils.RemoveChars(row[(int)QuestColumn.Parameters].ToString(), new[] { ' ', '\n', '\r', '\t' })
				.Split(new[] { ',' })
				.Where(s => !string.IsNullOrEmpty(s))
				.Select(type => (QuestParameters.Type) Enum.Parse(typeof(QuestParameters.Type), type))
				.ToList();

			// Holds up to three stages. A stage is added only when its condition cell is
			// non-empty, so filling only stage 2 gives a list with one entry.
			quest.stages = new List<Quest.Stage>();

			if(!string.IsNullOrEmpty(row[(int)QuestColumn.Stage1Condition].ToString())) {
				try {
					quest.stages.Add(CreateStage(row[(int)QuestColumn.Stage1Condition].ToString(),
					                             row[(int)QuestColumn.Stage1Reward].ToString(),
					                             row[(int)QuestColumn.Stage1Text].ToString(),
					                             row[(int)QuestColumn.Stage1TextArgs].ToString()));
				}
				catch {
					throw;
				}
			}

			if(!string.IsNullOrEmpty(row[(int)QuestColumn.Stage2Condition].ToString())) {
				try {
					quest.stages.Add(CreateStage(row[(int)QuestColumn.Stage2Condition].ToString(),
					                             row[(int)QuestColumn.Stage2Reward].ToString(),
					                             row[(int)QuestColumn.Stage2Text].ToString(),
					                             row[(int)QuestColumn.Stage2TextArgs].ToString()));
				}
				catch {
					throw;
				}
			}

			if(!string.IsNullOrEmpty(row[(int)QuestColumn.Stage3Condition].ToString())) {
				try {
					quest.stages.Add(CreateStage(row[(int)QuestColumn.Stage3Condition].ToString(),
					                             row[(int)QuestColumn.Stage3Reward].ToString(),
					                             row[(int)QuestColumn.Stage3Text].ToString(),
					                             row[(int)QuestColumn.Stage3TextArgs].ToString()));
				}
				catch {
					throw;
				}
			}

			quests.Add(quest.id, quest);
		}

		/// <summary>
		/// Skips rows with an empty id and logs and skips any row that throws.
		/// </summary>
		private void ParseAchievements(Dictionary<string, object> dict) {
			var rows = (List<object>) dict["Achievements"];
			foreach(List<object> row in rows) {
				try {
					if(string.IsNullOrEmpty(row[(int)AchievementColumn.ID].ToString()))
						continue;

					ParseAchievement(row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Error parsing achievement " + row[(int) AchievementColumn.ID] +
					                       "\n" + e.Message);
				}
			}
		}

		/// <summary>
		/// Hidden rows return before anything is created, so they never appear in achievements.
		/// </summary>
		private void ParseAchievement(List<object> row) {
			var hidden = row[(int)AchievementColumn.Hidden].ToString();
			// The comparison lowercases the cell, so "Yes" and "YES" also hide the row.
			if(!string.IsNullOrEmpty(hidden) && hidden.ToLower() == "yes")
				return;

			var achievement = new Achievement();
			achievement.id = row[(int)AchievementColumn.ID].ToString();
			// Registered before the remaining fields, so a later failure, such as an unknown
			// reward bundle, leaves a partly filled entry.
			achievements.Add(achievement.id, achievement);
			achievement.name = row[(int) AchievementColumn.Name].ToString();
			achievement.image = row[(int) AchievementColumn.Image].ToString();
			achievement.idIOSGameCenter = row[(int) AchievementColumn.IdIOSGameCenter].ToString();
			achievement.idGooglePlay = row[(int) AchievementColumn.IdGooglePlay].ToString();
			// A blank or non-numeric order becomes 0.
			achievement.order = ParseInt(row[(int) AchievementColumn.Order]);
			achievement.condition = row[(int) AchievementColumn.Condition].ToString();
			// The reward id must name an existing bundle, or the indexer throws
			// KeyNotFoundException.
			achievement.reward = bundles[row[(int)AchievementColumn.Reward].ToString()];
			achievement.text = row[(int)AchievementColumn.Text].ToString();
			achievement.textArgs = Common.Parameter.Split(row[(int)AchievementColumn.TextArgs].ToString());
		}
		
		/// <summary>
		/// Resolves each condition id through the conditions table. An unknown id throws, which
		/// makes ParseQuest skip the whole quest. The Condition objects are shared by reference
		/// among every stage that names them.
		/// </summary>
		private Quest.Stage CreateStage(string conditions,
									   string reward,
									   string text,
									   string textArgs) {
			var stage = new Quest.Stage();
			stage.conditions = new List<Condition>();
			var ids = Common.Parameter.Split(conditions);
			foreach(var id in ids) {
				stage.conditions.Add(this.conditions[id]);
			}

			stage.reward = reward;
			stage.text = text;
			stage.textArgs = Common.Parameter.Split(textArgs);			
			return stage;
		}

		/// <summary>
		/// Column positions in the Conditions sheet, numbered from 0 in the order listed.
		/// </summary>
		enum ConditionColumn {
			Id,
			Trigger,
			Target,
			With,
			Without,
			Repeat,
			Eval_Last,
			Modes,
			ContextExpression,
		}

		private void ParseConditions(Dictionary<string, object> dict) {
			var rows = (List<object>) dict["Conditions"];
			foreach(List<object> row in rows) {
				try {
					if(string.IsNullOrEmpty(row[(int)ConditionColumn.Id].ToString()))
						continue;

					ParseCondition(row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Error parsing condition " + row[(int)ConditionColumn.Id] +
					                       "\n" + e.Message);
				}
			}
		}

		/// <summary>
		/// Registered before its fields are read. Repeat and eval-last are kept as raw strings.
		/// </summary>
		private void ParseCondition(List<object> row) {
			var condition = new Condition();
			condition.id = row[(int)ConditionColumn.Id].ToString();
			conditions.Add(condition.id, condition);
			condition.trigger = row[(int)ConditionColumn.Trigger].ToString();
			condition.target = row[(int)ConditionColumn.Target].ToString();
			condition.with = row[(int)ConditionColumn.With].ToString();
			condition.without = row[(int)ConditionColumn.Without].ToString();
			condition.repeat_str = row[(int)ConditionColumn.Repeat].ToString();
			condition.eval_last_str = row[(int)ConditionColumn.Eval_Last].ToString();
			condition.contextExpression = row[(int)ConditionColumn.ContextExpression].ToString();
			var modes = row[(int)ConditionColumn.Modes].ToString();
			// Modes are parsed as flags only when the cell is non-empty. A blank cell leaves the
			// field at its default.
			if(!string.IsNullOrEmpty(modes)) {
				condition.modes = (EGameModeUtils.Flags) TextUtils.ParseFlags<EGameModeUtils.Flags>(modes, TextUtils.FirstCaps);
			}
		}

		/// <summary>
		/// Column positions in the UnitFilters sheet, numbered from 0 in the order listed.
		/// </summary>
		private enum UnitFiltersColumns {
			id,
			by_team,
			by_category,
			by_token,
			by_element,
			by_tags,
			team,
			category,
			token,
			element,
			name,
			level,
			auto_level,
			power_level,
		};

		/// <summary>
		/// There is no per-row try and no blank-row skip. The first row that throws, including a
		/// second row with the same or a blank id, ends the sheet, and ParseDict logs it.
		/// </summary>
		private void ParseUnitFilters(Dictionary<string, object> dict) {
			var parent = (List<object>) dict["UnitFilters"];
			foreach(List<object> row in parent) {
				UnitFilter filter = new UnitFilter();
				filter.id = row[(int)UnitFiltersColumns.id].ToString();
				unitFilters.Add(filter.id, filter);
				filter.by_team = row[(int) UnitFiltersColumns.by_team].ToString();
				filter.by_category = row[(int) UnitFiltersColumns.by_category].ToString();
				filter.by_token = row[(int) UnitFiltersColumns.by_token].ToString();
				filter.by_element = row[(int) UnitFiltersColumns.by_element].ToString();
				// Tags are normalised as unit tags are in ParseUnit: whitespace removed,
				// lowercased, split on ',' and empty items dropped. This lets the two be compared
				// directly.
				filter.by_tags = TextUtils.RemoveChars(row[(int) UnitFiltersColumns.by_tags].ToString(), new[] { ' ', '\n', '\r', '\t' }).ToLowerInvariant().Split(new[] { ',' })
					.Where(s => !string.IsNullOrEmpty(s)).ToArray();
				filter.team = row[(int) UnitFiltersColumns.team].ToString();
				filter.category = row[(int) UnitFiltersColumns.category].ToString();
				filter.token = row[(int) UnitFiltersColumns.token].ToString();
				filter.element = row[(int) UnitFiltersColumns.element].ToString();
				filter.name = row[(int) UnitFiltersColumns.name].ToString();
				filter.level = row[(int) UnitFiltersColumns.level].ToString();
				filter.auto_level = row[(int) UnitFiltersColumns.auto_level].ToString();
				filter.power_level = row[(int) UnitFiltersColumns.power_level].ToString();
			}
		}

		/// <summary>
		/// Column 0 is the id and column 1 the name. There is no row guard, so a duplicate id ends
		/// the sheet.
		/// </summary>
		private void ParseTokens(Dictionary<string, object> dict) {
			var parent = (List<object>) dict["Tokens"];
			foreach(List<object> row in parent) {
				Token token = new Token();
				token.id = row[0].ToString();
				tokens.Add(token.id, token);
				token.name = row[1].ToString();
			}
		}

		/// <summary>
		/// Every row is parsed, including blank ones. A failing row is logged by its first cell and
		/// skipped.
		/// </summary>
		private void ParseBundles(Dictionary<string, object> dict) {
			var parent = (List<object>) dict["Bundles"];
			foreach(List<object> row in parent) {
				try {
					ParseBundle(row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Error Parsing " + row[0] + "\n" + e.Message);
				}
			}
		}

		/// <summary>
		/// Registered first, so a row that fails later stays in bundles with the parts filled so
		/// far. Lookups from later sheets then still succeed.
		/// </summary>
		private void ParseBundle(List<object> row) {
			var bundle = new Bundle();
			bundle.id = row[(int) BundleColumns.id].ToString();

			bundles.Add(bundle.id, bundle);

			//tokens
			bundle.materials = new List<Material>();
			bundle.tokens = new List<ServiceMessages.Token>();
			// Each named token gets its own ServiceMessages.Token, with the quantity read for that
			// name from the same parameter list.
			var tokenParams = Common.Parameter.Split(row[(int) BundleColumns.tokens].ToString());
			var tokenIds = Common.Parameter.GetNames(tokenParams);
			foreach(var tokenId in tokenIds) {
				var token = new ServiceMessages.Token();
				token.id = tokenId;
				bundle.tokens.Add(token);
				token.quantity = Common.Parameter.ParseInt(tokenParams, tokenId);
			}

			// A blank or non-numeric gem cell gives 0 gems.
			bundle.gems = ParseInt(row[(int) BundleColumns.gems]);

			var materialParams = Common.Parameter.Split(row[(int) BundleColumns.materials].ToString());
			var materialIds = Common.Parameter.GetNames(materialParams);
			foreach(var materialId in materialIds) {
				// Each material name must exist in materials, which ParseMaterials fills earlier.
				// An unknown name throws and stops this bundle partway through.
				var material = materials[materialId].Copy();
				bundle.materials.Add(material);
				material.quantity = Common.Parameter.ParseInt(materialParams, materialId);
			}

			var gachaParams = Common.Parameter.Split(row[(int) BundleColumns.gachas].ToString());
			var gachaTypes = Common.Parameter.GetNames(gachaParams);
			// The count is expanded into separate entries. For example, a gacha type with count 3
			// adds three Gacha objects of that type, and a count of 0 or less adds none.
			foreach(var gachaType in gachaTypes) {
				//Fill the Gacha list with the correspondent number of Gachas
				var gachaNum = Common.Parameter.ParseInt(gachaParams, gachaType);
				for(var i = 0; i < gachaNum; i++) {
					var gacha = new ServiceMessages.Gacha();
					bundle.gachas.Add(gacha);
					gacha.type = gachaType;
				}
			}

			bundle.xp = ParseInt(row[(int) BundleColumns.xp]);

			//avatar unlocks
			bundle.avatars = TextUtils.RemoveChars(row[(int) BundleColumns.avatars].ToString(), new[] { ' ', '\n', '\r', '\t' }).Split(new[] { ',' })
				.Where(s => !string.IsNullOrEmpty(s)).ToList();
		}

		/// <summary>
		/// There is no per-row try, so a non-numeric rank ends the sheet. An unknown bundle id
		/// leaves reward unset without any error.
		/// </summary>
		private void ParseSeasonRewards(Dictionary<string, object> dict) {
			var rewards = (List<object>) dict["SeasonRewards"];
			foreach(List<object> row in rewards) {
				var reward = new SeasonReward();
				reward.rank = int.Parse(row[0].ToString());
				seasonRewards.Add(reward.rank.ToString(), reward);
				if(bundles.ContainsKey(row[1].ToString())) {
					reward.reward = bundles[row[1].ToString()];
				}
			}
		}
		/// <summary>
		/// Column positions in the RankStars sheet, numbered from 0 in the order listed.
		/// </summary>
		private enum RankStarColumns {
			rank,
			stars,
			title,
			TID_title,
			reward,
			instant_reward,
			defeat_before_bot,
			among,
			victim_skill,
			regular_bot_skill,
		}

		/// <summary>
		/// Keyed by the raw text of column 0, unlike season rewards, which are keyed by the parsed
		/// number.
		/// </summary>
		private void ParseRankStars(Dictionary<string, object> dict) {
			var ranks = (List<object>) dict["RankStars"];
			foreach(List<object> row in ranks) {
				var rank = new RankStar();
				// Added before the int parsing, so a bad rank or star count leaves an empty entry
				// and ends the sheet.
				rankStars.Add(row[0].ToString(), rank);
				rank.rank = int.Parse(row[0].ToString());
				rank.stars = int.Parse(row[1].ToString());
				// Index 3 is the TID_title column in RankStarColumns, not the title column.
				rank.title = row[3].ToString();
				// Both reward bundles are optional. An id that is missing or unknown leaves the
				// field unset.
				if(bundles.ContainsKey(row[(int) RankStarColumns.reward].ToString())) {
					rank.season_reward = bundles[row[(int) RankStarColumns.reward].ToString()];
				}
				if(bundles.ContainsKey(row[(int) RankStarColumns.instant_reward].ToString())) {
					rank.instant_reward = bundles[row[(int) RankStarColumns.instant_reward].ToString()];
				}
				rank.defeats_before_bot = ParseInt(row[(int) RankStarColumns.defeat_before_bot]);
				rank.defeats_before_bot_among = ParseInt(row[(int) RankStarColumns.among]);
				rank.victim_skill = ParseInt(row[(int) RankStarColumns.victim_skill]);
				rank.regular_skill = ParseInt(row[(int) RankStarColumns.regular_bot_skill]);
			}
		}

		/// <summary>
		/// Runs first. A row with a duplicate key throws and ends the sheet, so later globals are
		/// not loaded.
		/// </summary>
		private void ParseGlobals(Dictionary<string, object> dict) {
			var globs = (List<object>) dict["Globals"];
			foreach(List<object> row in globs) {
				globals.Add(row[0].ToString(), row[1].ToString());
			}
		}

		/// <summary>
		/// Skips placeholder rows named "None" and rows with an empty id, and logs and skips any
		/// row that throws.
		/// </summary>
		private void ParseUnits(Dictionary<string, object> dict) {
			var unitRows = (List<object>) dict["UnitsData"];
			foreach(List<object> row in unitRows) {
				if(row[0].ToString() == "None" || string.IsNullOrEmpty(row[0].ToString())) {
					continue;
				}

				try {
					ParseUnit(row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Error ParseUnits " + row[0] + "\n" + e.Message);
				}
			}
		}

		/// <summary>
		/// The unit is registered first, so a failure later in the row leaves a partial entry.
		/// Totem checks and unlock-order lookups still see that id.
		/// </summary>
		private UnitData ParseUnit(List<object> row) {
			var unit = new UnitData();

			unit.id = row[0].ToString();
			unitsData.Add(unit.id, unit);
			unit.name = row[(int) UnitDataColumn.name].ToString();
			// Category and element go through case-sensitive Enum.Parse, so the cells must match
			// the enum names exactly.
			unit.category = (Category) System.Enum.Parse(typeof(Category), row[(int) UnitDataColumn.category].ToString());
			unit.element = (Element) System.Enum.Parse(typeof(Element), row[(int) UnitDataColumn.element].ToString());
			unit.prefab = row[(int) UnitDataColumn.prefab].ToString();
			unit.rarity = (Rarity)TextUtils.ParseEnum<Rarity>(row[(int) UnitDataColumn.rarity].ToString(), true);
			unit.token_name = row[(int) UnitDataColumn.token_name].ToString();
			
			
			//1. Filter out symbols
			//2. Split by [,]
			//3. Remove empty entries
			unit.tags =
				TextUtils.RemoveChars(row[(int)UnitDataColumn.Tags].ToString(), new[] { ' ', '\n', '\r', '\t' }).ToLowerInvariant().Split(new[] { ',' })
					.Where(s => !string.IsNullOrEmpty(s)).ToArray();

			// Strength and weakness are optional. A blank cell keeps the default and skips
			// Enum.Parse, which would throw on empty text.
			if(!string.IsNullOrEmpty(row[(int) UnitDataColumn.strength].ToString())) {
				unit.strength =
				(UnitData.HeroProperty) System.Enum.Parse(typeof(UnitData.HeroProperty), row[(int) UnitDataColumn.strength].ToString());
			}

			if(!string.IsNullOrEmpty(row[(int) UnitDataColumn.weakness].ToString())) {
				unit.weakness =
				(UnitData.HeroProperty) System.Enum.Parse(typeof(UnitData.HeroProperty), row[(int) UnitDataColumn.weakness].ToString());
			}

			// Exactly two regular skills and two power-up skills are always added, even when their
			// id and name cells are empty.
			unit.skills = new List<UnitData.Skill>();
			var skill1 = new UnitData.Skill();
			skill1.id = row[(int) UnitDataColumn.id_skill0].ToString();
			skill1.name = row[(int) UnitDataColumn.name_skill0].ToString();
			unit.skills.Add(skill1);
			var skill2 = new UnitData.Skill();
			skill2.id = row[(int) UnitDataColumn.id_skill1].ToString();
			skill2.name = row[(int) UnitDataColumn.name_skill1].ToString();
			unit.skills.Add(skill2);

			unit.skills_pwp = new List<UnitData.Skill>();
			var skill1pwp = new UnitData.Skill();
			skill1pwp.id = row[(int) UnitDataColumn.id_skill0_powerup].ToString();
			skill1pwp.name = row[(int) UnitDataColumn.name_skill0_powerup].ToString();
			unit.skills_pwp.Add(skill1pwp);
			var skill2pwp = new UnitData.Skill();
			skill2pwp.id = row[(int) UnitDataColumn.id_skill1_powerup].ToString();
			skill2pwp.name = row[(int) UnitDataColumn.name_skill1_powerup].ToString();
			unit.skills_pwp.Add(skill2pwp);

			unit.hero_desc = row[(int) UnitDataColumn.hero_desc].ToString();
			unit.powerup_desc = row[(int) UnitDataColumn.powerup_desc].ToString();
			unit.auto_desc = row[(int) UnitDataColumn.auto_desc].ToString();
			unit.regular_hit_fx = row[(int) UnitDataColumn.regular_hit_fx].ToString();
			unit.auto_hit_fx = row[(int) UnitDataColumn.auto_hit_fx].ToString();
			unit.powerup_hit_fx = row[(int) UnitDataColumn.powerup_hit_fx].ToString();
			// Order is parsed only when present. A blank cell keeps the default.
			if(!string.IsNullOrEmpty(row[(int)UnitDataColumn.order].ToString())) {
				unit.order = int.Parse(row[(int) UnitDataColumn.order].ToString());
			}
			unit.powerup_title = row[(int) UnitDataColumn.powerup_title].ToString();
			unit.auto_title = row[(int) UnitDataColumn.auto_title].ToString();
			// Lowercased before comparing, so any casing of "yes" disables the unit.
			unit.disabled = row[(int) UnitDataColumn.disabled].ToString().ToLowerInvariant() == "yes";
			unit.deployText = row[(int) UnitDataColumn.deployText].ToString();

			return unit;
		}

		/// <summary>
		/// Column 1 names a hero and carries down the rows. For example, rows (A, hero1), (B,
		/// blank), (C, hero2) give A and B to hero1 and C to hero2. Rows before the first hero get
		/// null.
		/// </summary>
		private void ParseUpgrades(Dictionary<string, object> dict) {
			var units = (List<object>) dict["Upgrades"];

			string curHero = null;
			foreach(List<object> row in units) {
				try {
					if(string.IsNullOrEmpty(row[0].ToString()))
						continue;

					// Reaches this check only for rows whose id cell is non-empty, so blank rows
					// neither change curHero nor add an upgrade.
					if(row[1].ToString().Length > 0) {
						curHero = row[1].ToString();
					}

					ParseUpgrade(curHero, row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Error parsing '" + row[0] + "'\n" + e.Message);
				}
			}
		}

		/// <summary>
		/// Registered before the bundle lookups, so an unknown cost id leaves a partial upgrade and
		/// logs the error.
		/// </summary>
		private void ParseUpgrade(string hero, List<object> row) {
			var upgradeData = new Upgrade();
			upgradeData.id = row[(int) UpgradeColumn.ID].ToString();
			upgrades.Add(upgradeData.id, upgradeData);
			upgradeData.unit_id = hero;
			upgradeData.level = int.Parse(row[(int) UpgradeColumn.Level].ToString());

			upgradeData.cost = bundles[row[(int) UpgradeColumn.CostMaterials].ToString()];
			// The power-up cost is the only optional bundle. A blank cell stores null, while blank
			// material or auto cost ids throw.
			upgradeData.powerup_cost = string.IsNullOrEmpty(row[(int) UpgradeColumn.CostPowerUp].ToString())
				? null
				: bundles[row[(int) UpgradeColumn.CostPowerUp].ToString()];

			upgradeData.auto_cost = bundles[row[(int) UpgradeColumn.CostAuto].ToString()];
			upgradeData.time = int.Parse(row[(int) UpgradeColumn.Time].ToString());
		}

		/// <summary>
		/// Skips only rows named "None". There is no per-row try, so a blank or duplicate id ends
		/// the sheet.
		/// </summary>
		private void ParseMaterials(Dictionary<string, object> dict) {
			var mats = (List<object>) dict["Materials"];
			foreach(List<object> row in mats) {
				if(row[0].ToString() == "None") {
					continue;
				}

				var material = new Material();
				material.id = row[0].ToString();
				materials.Add(material.id, material);
				material.element = row[1].ToString();
				material.icon = row[2].ToString();
				material.tid_name = row[3].ToString();
				material.text_long = row[4].ToString();
			}
		}

		/// <summary>
		/// Reads 13 fixed columns by index. A blank or unparseable start or end date throws and
		/// ends the sheet for the rest of the rows.
		/// </summary>
		private void ParseFeeds(Dictionary<string, object> dict) {
			var feedsDict = (List<object>)dict["Feeds"];

			foreach(List<object> row in feedsDict) {
				Feed feed = new Feed();
				feed.id = row[0].ToString();
				feeds.Add(feed.id, feed);
				feed.icon = row[1].ToString();
				feed.title = row[2].ToString();
				feed.body = row[3].ToString();
				feed.order = ParseInt(row[4]);
				// Lowercased before comparing, so any casing of "yes" marks the feed as shown
				// once.
				feed.once = row[5].ToString().ToLowerInvariant() == "yes";
				feed.reward = !string.IsNullOrEmpty(row[6].ToString())
				              ? bundles[row[6].ToString()]
				              : null;
				feed.image_url = row[7].ToString();
				feed.link = row[8].ToString();
				feed.link_alt = row[9].ToString();
				feed.start_date = DateTime.Parse(row[10].ToString(), CultureInfo.InvariantCulture);
				feed.end_date = DateTime.Parse(row[11].ToString(), CultureInfo.InvariantCulture);
				feed.type = ParseInt(row[12]);
			}
		}

		private void ParseTutorial(Dictionary<string, object> dict) {
			ParseTutorialCommon(dict, "Tutorial", tutorial);
		}

		/// <summary>
		/// Ids are generated, not read. The counter starts at 2 and goes up only for kept rows. For
		/// example, kept, skipped, kept gives ids "2" and "3". Rows with an empty action cell are
		/// skipped without using up an id.
		/// </summary>
		private void ParseTutorialCommon(Dictionary<string, object> dict, string spreadsheetTab,
		                                 Dictionary<string, TutorialStep> tutorialDict) {
			int id = 2; //NOTE: hardcoded initial value to match metagamecontent id's

			var tuts = (List<object>) dict[spreadsheetTab];

			foreach(List<object> row in tuts) {
				if(string.IsNullOrEmpty(row[2].ToString()))
					continue;

				var step = new TutorialStep();
				step.id = id.ToString();
				tutorialDict.Add(step.id, step);
				step.tutorial_id = row[1].ToString();
				step.action = row[2].ToString();
				step.param = row[3].ToString();
				step.text = row[4].ToString();
				id++;
			}
		}

		/// <summary>
		/// Skips "None" rows and logs and skips any row that throws.
		/// </summary>
		private void ParseShopItems(Dictionary<string, object> dict) {
			var items = (List<object>) dict["Shop"];

			foreach(List<object> row in items) {
				if(row[0].ToString() == "None") {
					continue;
				}

				try {
					ParseShopItem(row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Shop Item: " + row[0] + "\n" + e.Message);
				}
			}
		}

		/// <summary>
		/// Registered first, so a failure in the enum or date parsing leaves a partial entry.
		/// </summary>
		private void ParseShopItem(List<object> row) {
			var item = new ShopItem();
			item.id = row[(int) ShopItemColumn.Id].ToString();
			shopItems.Add(item.id, item);
			item.box_id = row[(int) ShopItemColumn.BoxId].ToString();
			item.type = (ShopItem.Type) System.Enum.Parse(typeof(ShopItem.Type), row[(int) ShopItemColumn.Type].ToString());
			item.cost = ParseInt(row[(int) ShopItemColumn.Cost]);
			item.timer = ParseInt(row[(int) ShopItemColumn.Timer]);


			// Dates must match yyyy-MM-dd exactly, for example "2020-01-31". A blank cell leaves
			// the field at its default.
			if(!string.IsNullOrEmpty(row[(int) ShopItemColumn.StartDate].ToString())) {
				item.start_date = DateTime.ParseExact(row[(int) ShopItemColumn.StartDate].ToString(), "yyyy-MM-dd",
				                                      CultureInfo.InvariantCulture);
			}

			if(!string.IsNullOrEmpty(row[(int) ShopItemColumn.EndDate].ToString())) {
				item.end_date =
				DateTime.ParseExact(row[(int) ShopItemColumn.EndDate].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
			}
			
			// These checks are case-sensitive, so only lowercase "yes" counts, unlike the
			// lowercased checks for units and feeds.
			item.isActive = row[(int)ShopItemColumn.Active].ToString() == "yes";
			item.sparks = row[(int)ShopItemColumn.Sparks].ToString() == "yes";
		}

		/// <summary>
		/// Reads 13 fixed columns with no per-row try. A bad USD value, parsed with decimal.Parse
		/// in the current culture, ends the sheet.
		/// </summary>
		private void ParseSKUs(Dictionary<string, object> dict) {
			var items = (List<object>) dict["SKUs"];

			foreach(List<object> row in items) {
				if(row[0].ToString() == "None") {
					continue;
				}

				var sku = new SKU();
				sku.id = row[0].ToString();
				skus.Add(sku.id.ToString(), sku);
				sku.name_TID = row[1].ToString();
				sku.desc_TID = row[2].ToString();
				sku.icon = row[3].ToString();
				sku.items = row[4].ToString();
				sku.tier = ParseInt(row[5]);
				sku.USD_equiv = decimal.Parse(row[6].ToString());
				sku.gems = ParseInt(row[7]);
				sku.extra_gems = ParseInt(row[8]);
				sku.sparks = row[9].ToString() == "yes";
				sku.google_sku_id = row[10].ToString();
				sku.ios_sku_id = row[11].ToString();
				sku.clan_reward = ParseInt(row[12]);
			}
		}

		/// <summary>
		/// A failing box is logged by id only. The exception message is not included.
		/// </summary>
		private void ParseBoxes(Dictionary<string, object> dict) {
			var boxRows = (List<object>) dict["Boxes"];
			foreach(List<object> row in boxRows) {
				if(row[0].ToString() == "None") {
					continue;
				}

				try {
					ParseBox(row);
				}
				catch(Exception) {
					Common.Logger.LogError("Parsing box: " + row[0]);
				}
			}
		}

		/// <summary>
		/// The box is added only at the end, so a row that fails any slot check is left out
		/// completely.
		/// </summary>
		private void ParseBox(List<object> row) {
			var box = new Box();
			box.id = row[(int) ShopBoxColumn.id].ToString();
			box.image = row[(int) ShopBoxColumn.boxImg].ToString();
			box.box_name = row[(int) ShopBoxColumn.boxName].ToString();
			box.description = row[(int) ShopBoxColumn.boxDescription].ToString();
			var resParams = Common.Parameter.Split(row[(int) ShopBoxColumn.resourceTypes].ToString());
			box.resource_types = Common.Parameter.GetNames(resParams);
			box.amount = row[(int) ShopBoxColumn.amount].ToString();
			box.unlock = ParseInt(row[(int) ShopBoxColumn.lvlToUnlock]);
			// Rarity percentages for common, rare and epic are read once per box, then copied into
			// every slot.
			var tokenPercents = Common.Parameter.Split(row[(int) ShopBoxColumn.tokenPercents].ToString());
			var commmon  = Common.Parameter.ParseFloat(tokenPercents, "common");
			var rare  = Common.Parameter.ParseFloat(tokenPercents, "rare");
			var epic = Common.Parameter.ParseFloat(tokenPercents, "epic");

			box.slots = new List<Box.Slot>();
			// Reads every column from slot0 through slot4 inclusive, by index, and skips blank
			// cells. A box can therefore have zero to five slots.
			for(int i = (int) ShopBoxColumn.slot0; i < (int) ShopBoxColumn.slot4 + 1; i++) {
				if(string.IsNullOrEmpty(row[i].ToString()))
					continue;

				var slotParams = Common.Parameter.Split(row[i].ToString());

				var slot = new Box.Slot();

				slot.gems = Common.Parameter.ParseInt(slotParams, "gems");
				// Entered as a percentage and stored as a fraction, so gems_p 25 becomes 0.25.
				slot.gems_p = Common.Parameter.ParseFloat(slotParams, "gems_p") / 100.0f;
				slot.gems_r = Common.Parameter.ParseInt(slotParams, "gems_r");
				// A positive amount needs a positive chance. The range value may equal the amount,
				// so gems 10 with gems_r 10 passes, but gems_r 12 throws. Tokens and materials
				// below follow the same rule.
				if(slot.gems > 0 && slot.gems_p <= 0)
					throw new Exception("gems_p must be > 0");
				if(slot.gems < slot.gems_r)
					throw new Exception("gems_r must be < gems");

				slot.tokens = Common.Parameter.ParseInt(slotParams, "tokens");
				slot.tokens_p = Common.Parameter.ParseFloat(slotParams, "tokens_p") / 100.0f;
				slot.tokens_r = Common.Parameter.ParseInt(slotParams, "tokens_r");
				if(slot.tokens > 0 && slot.tokens_p <= 0)
					throw new Exception("tokens_p must be > 0");
				if(slot.tokens < slot.tokens_r)
					throw new Exception("tokens_r must be < tokens");

				slot.materials = Common.Parameter.ParseInt(slotParams, "materials");
				slot.materials_p = Common.Parameter.ParseFloat(slotParams, "materials_p") / 100.0f;
				slot.materials_r = Common.Parameter.ParseInt(slotParams, "materials_r");
				if(slot.materials > 0 && slot.materials_p <= 0)
					throw new Exception("materials_p must be > 0");
				if(slot.materials < slot.materials_r)
					throw new Exception("materials_r must be < materials");

				slot.commonTok_p = commmon;
				slot.rareTok_p = rare;
				slot.epicTok_p = epic;

				box.slots.Add(slot);
			}

			boxes.Add(box.id.ToString(), box);
		}

		/// <summary>
		/// Skips "None" rows. A failing row is logged by id only.
		/// </summary>
		private void ParseGuaranteedBoxes(Dictionary<string, object> dict) {
			var boxRows = (List<object>) dict["GuaranteedBoxes"];
			foreach(List<object> row in boxRows) {
				if(row[0].ToString() == "None") {
					continue;
				}

				try {
					ParseGuaranteedBox(row);
				}
				catch(Exception) {
					Common.Logger.LogError("Parsing Guaranteed box: " + row[0]);
				}
			}
		}

		/// <summary>
		/// The key is the raw id text, while box.id is its parsed value, which is 0 when the text
		/// is not numeric. The box is registered first, so failed rows stay partly filled.
		/// </summary>
		private void ParseGuaranteedBox(List<object> row) {
			var box = new GuaranteedBox();
			guaranteedboxes.Add(row[(int) GuaranteedBoxColumn.id].ToString(), box);
			box.id = ParseInt(row[(int) GuaranteedBoxColumn.id]);
			var imagePars = Common.Parameter.Split(row[(int) GuaranteedBoxColumn.images].ToString());
			box.images = Common.Parameter.GetNames(imagePars);
			box.token = row[(int) GuaranteedBoxColumn.token].ToString();
			// Case-sensitive. Only uppercase "YES" activates the box, unlike the lowercase "yes"
			// used by shop items.
			box.isActive = row[(int) GuaranteedBoxColumn.isActive].ToString() == "YES";

			box.tiers = new List<GuaranteedBox.Tier>();

			// Reads columns tier1 through tier3 inclusive and skips blank cells.
			for(int i = (int) GuaranteedBoxColumn.tier1; i < (int) GuaranteedBoxColumn.tier3 + 1; i++) {
				if(string.IsNullOrEmpty(row[i].ToString()))
					continue;

				var tierPars = Common.Parameter.Split(row[i].ToString());

				var tier = new GuaranteedBox.Tier();
				tier.guaranteed = Common.Parameter.ParseInt(tierPars, "guaranteed");
				tier.guaranteed_r = Common.Parameter.ParseInt(tierPars, "guaranteed_r");
				tier.tokens = Common.Parameter.ParseInt(tierPars, "tokens");
				tier.tokens_r = Common.Parameter.ParseInt(tierPars, "tokens_r");
				tier.tokens_slots = Common.Parameter.ParseInt(tierPars, "tokens_slots");
				tier.materials = Common.Parameter.ParseInt(tierPars, "materials");
				tier.materials_r = Common.Parameter.ParseInt(tierPars, "materials_r");
				tier.materials_slots = Common.Parameter.ParseInt(tierPars, "materials_slots");
				tier.cost = Common.Parameter.ParseInt(tierPars, "cost");
				// Each pair may be equal, because only a negative difference throws. For example,
				// tokens 5 with tokens_r 5 passes, but tokens_r 6 fails.
				if(tier.guaranteed - tier.guaranteed_r < 0)
					throw new Exception(
						"GuaranteedBox Parser error: tier.guaranteed - tier.guaranteed_r must be > 0");
				if(tier.tokens - tier.tokens_r < 0)
					throw new Exception(
						"GuaranteedBox Parser error: tier.tokens - tier.tokens_r  must be > 0");
				if(tier.materials - tier.materials_r < 0)
					throw new Exception(
						"GuaranteedBox Parser error: tier.materials - tier.materials_rmust be > 0");

				box.tiers.Add(tier);
			}

			// Set after the tier loop, so a box that fails a tier check keeps no name.
			box.box_name = row[(int) GuaranteedBoxColumn.name].ToString();
		}

		/// <summary>
		/// Skips rows whose id is empty or "None". There is no per-row try, so a duplicate id ends
		/// the sheet.
		/// </summary>
		private void ParseCountryFlags(Dictionary<string, object> dict) {
			var flags = (List<object>) dict["Flags"];

			foreach(List<object> row in flags) {
				var id = row[(int)CountryFlagColumn.Id].ToString();
				if(string.IsNullOrEmpty(id) || id == "None")
					continue;
				var flag = new CountryFlag();
				flag.id = id;
				countryFlags.Add(flag.id, flag);
				flag.name = row[(int) CountryFlagColumn.Name].ToString();
				flag.icon = row[(int) CountryFlagColumn.IconPath].ToString();
			}
		}
		
		/// <summary>
		/// Skips "None" rows. There is no per-row try, so a duplicate id ends the sheet.
		/// </summary>
		private void ParseGUIElems(Dictionary<string, object> dict) {
			var gui = (List<object>) dict["GUIElem"];

			foreach(List<object> row in gui) {
				if(row[0].ToString() == "None") {
					continue;
				}
				
				var guiElem = new GUIElem();
				guiElem.id = row[(int) GUIElemColumns.idElem].ToString();
				guiElems.Add(guiElem.id, guiElem);
				guiElem.tid = row[(int) GUIElemColumns.idTID].ToString();
				guiElem.obj = row[(int) GUIElemColumns.idObj].ToString();
			}
		}
		
		private void ParseBannedIDs(Dictionary<string, object> dict) {
			var IDs = (List<object>) dict["BannedIDs"];

			foreach(List<object> row in IDs) {
				if(row[0].ToString() == "None") {
					continue;
				}

				try {
					ParseBannedID(row);
				}
				catch(Exception) {
					Common.Logger.LogError("Parsing Banned ID: " + row[0]);
				}
			}
		}
		
		/// <summary>
		/// Only the id column is stored. A duplicate id throws, and the caller logs it and skips
		/// the row.
		/// </summary>
		private void ParseBannedID(List<object> row) {
			var IDs = new BannedIDs();
			IDs.id = row[(int) BannedIDColumn.id].ToString();
			this.BannedIDs.Add(IDs.id, IDs);
		}
		
		/// <summary>
		/// Reads the UIColors sheet. Skips "None" rows and logs the id of any row that fails.
		/// </summary>
		private void ParseColors(Dictionary<string, object> dict) {
			var Colors = (List<object>) dict["UIColors"];

			foreach(List<object> row in Colors) {
				if(row[0].ToString() == "None") {
					continue;
				}

				try {
					ParseColor(row);
				}
				catch(Exception) {
					Common.Logger.LogError("Parsing Color: " + row[0]);
				}
			}
		}
		
		/// <summary>
		/// All four state colours are kept as raw strings. The entry is added last, so a failed row
		/// adds nothing.
		/// </summary>
		private void ParseColor(List<object> row) {
			var color = new ColorContent();
			color.id = row[(int) ColorColumn.Id].ToString();
			color.normal = row[(int) ColorColumn.Normal].ToString();
			color.hover = row[(int) ColorColumn.Hover].ToString();
			color.pressed = row[(int) ColorColumn.Pressed].ToString();
			color.disabled = row[(int) ColorColumn.Disabled].ToString();

			this.ColorContent.Add(color.id, color);
		}
		
		/// <summary>
		/// Column 0 holds a throw count, parsed with a default of 0. The unit ids that follow are
		/// collected until the first cell that is not a known unit. For example, "5, u1, u2, , u3"
		/// gives 5 throws with tokens u1 and u2.
		/// </summary>
		private void ParseUnlockOrder(Dictionary<string, object> dict) {
			var rows = (List<object>) dict["UnlockOrder"];

			foreach(List<object> row in rows) {
				var entry = new UnlockOrderRow();
				// Added before its cells are read, so every row produces an entry, even a blank
				// one.
				unlockOrder.Add(entry);

				entry.throws = ParseInt(row[0]);
				for(int i = 1; i < row.Count; i++) {
					var id = row[i].ToString();
					if(unitsData.ContainsKey(id)) {
						entry.tokens.Add(id);
						continue;
					}
					
					break;					
				}
			}
		}
		
		/// <summary>
		/// Keyed by the raw text of column 0. A non-numeric XP value or an unknown reward id throws
		/// and ends the sheet.
		/// </summary>
		private void ParseXP(Dictionary<string, object> dict) {
			var rows = (List<object>) dict["XP"];

			foreach(List<object> row in rows) {
				var entry = new XPEntry();
				xp.Add(row[0].ToString(), entry);
				entry.xp = int.Parse(row[1].ToString());
				entry.reward = !string.IsNullOrEmpty(row[2].ToString()) ? bundles[row[2].ToString()] : null;
			}
		}

		/// <summary>
		/// Column positions in the Scenes sheet, numbered from 0 in the order listed.
		/// </summary>
		private enum SceneRow {
			id,
			lane_length,
			common_zone,
			invoker_offset,
			tower_json,
			group,
			unityScene,
			parameters,
			bonus_times,
			bonus_pool,
			bonus_parameters,
			minion_json,
			unlock_by_level,
			name,
			description,
			image,
		}

		/// <summary>
		/// Parses every row, including blank ones, and logs the message and stack trace of any row
		/// that fails.
		/// </summary>
		private void ParseScenes(Dictionary<string, object> dict) {
			var parent = (List<object>) dict["Scenes"];
			foreach(List<object> row in parent) {
				try {
					ParseScene(row);
				}
				catch(Exception e) {
					Common.Logger.LogError("Scene: " + row[0] + ": " + e.Message + "\n" +
					                       e.StackTrace);
				}
			}
		}

		/// <summary>
		/// Registered first. Lane length, common zone and invoker offset must be integer text,
		/// because int.Parse is used, even though the fields hold floats.
		/// </summary>
		private void ParseScene(List<object> row) {
			var scene = new LevelData();
			scene.id = row[(int) SceneRow.id].ToString();
			scenes.Add(scene.id, scene);
			scene.group = row[(int) SceneRow.group].ToString();
			scene.scene = row[(int) SceneRow.unityScene].ToString();
			scene.laneLength = int.Parse(row[(int) SceneRow.lane_length].ToString());
			scene.commonZone = int.Parse(row[(int) SceneRow.common_zone].ToString());
			scene.invokerOffset = int.Parse(row[(int) SceneRow.invoker_offset].ToString());

			scene.bonusParameters = Common.Parameter.Split(row[(int) SceneRow.bonus_parameters].ToString());

			// Comma-separated seconds with whitespace removed and empty items dropped, parsed with
			// the invariant culture. For example, "10, 20.5" gives 10 and 20.5.
			var times = TextUtils.RemoveChars(row[(int) SceneRow.bonus_times].ToString(), new[] {' ', '\n', '\r', '\t'})
				.Split(new[] {','})
				.Where(s => !string.IsNullOrEmpty(s));

			foreach(var time in times) {
				scene.bonusSpawnTimes.Add(float.Parse(time, CultureInfo.InvariantCulture));
			}

			// Empty items are not filtered here, so a blank cell gives a pool holding one empty
			// string.
			scene.bonusPool = TextUtils.RemoveChars(row[(int) SceneRow.bonus_pool].ToString(), new[] { ' ', '\n', '\r', '\t' }).Split(new[] { ',' }).ToList();

			// Expects a JSON array of objects with lane, posx and team. The integer casts need
			// whole numbers. posx is unboxed as a double, which MiniJSON produces only for numbers
			// written with a decimal point, such as 3.0.
			var str = row[(int)SceneRow.tower_json].ToString();
			var tower = Json.Deserialize(str);
			foreach(var tow in tower as List<object>) {
				var d = tow as Dictionary<string, object>;
				var pwr = new LevelData.Tower();
				pwr.lane = (int) (long) d["lane"];
				pwr.posx = (float) (double) d["posx"];
				pwr.team = (int) (long) d["team"];

				scene.towers.Add(pwr);
			}

			// Expects a JSON array of objects with integer lane and team. A blank cell makes the
			// foreach fail, so the scene keeps only the fields set up to that point.
			str = row[(int) SceneRow.minion_json].ToString();
			var minions = Json.Deserialize(str);
			foreach(var min in minions as List<object>) {
				var d = min as Dictionary<string, object>;
				var pwr = new LevelData.MinionSpawner();
				pwr.lane = (int) (long) d["lane"];
				pwr.team = (int) (long) d["team"];

				scene.spawn.Add(pwr);
			}
			
			scene.unlock_by_level = ParseInt(row[(int) SceneRow.unlock_by_level]);
			scene.name = row[(int) SceneRow.name].ToString();
			scene.description = row[(int) SceneRow.description].ToString();
			scene.image = row[(int) SceneRow.image].ToString();
		}

		/// <summary>
		/// Column 0 is the id, column 1 the version, and column 2 a number whose value above 0
		/// turns preload on. A duplicate id ends the sheet.
		/// </summary>
		private void ParseAssetBundles(Dictionary<string, object> dict) {
			var parent = (List<object>) dict["AssetBundles"];
			foreach(List<object> row in parent) {
				var data = new AssetBundle();
				data.id = row[0].ToString();
				data.version = ParseInt(row[1]);
				data.preload = ParseInt(row[2]) > 0;
				assetBundles.Add(data.id, data);  
			}
		}
		
		/// <summary>
		/// Column positions in the CampaignPVE sheet, numbered from 0 in the order listed.
		/// </summary>
		private enum CampaignPVEColumns {
			id,
			reward,
			hero,
			team,
			level,
			skill,
			scene,
			botname,
		}
		
		/// <summary>
		/// One campaign battle: a reward bundle, a hero, a team of heroes with levels, a skill
		/// value, a scene and a bot name.
		/// </summary>
		public class CampaignBattle {
			public string id;
			public Bundle reward;
			public List<TeamUnit> team = new List<TeamUnit>();
			public string hero;
			public int skill;
			public string scene;
			public string botname;

			/// <summary>
			/// A value type, so each unit is filled completely in ParseCampaignPVEQuest before
			/// being added to the team list.
			/// </summary>
			public struct TeamUnit {
				public string hero;
				public int level;
			}
		}

		/// <summary>
		/// Logs the row id with the whole exception text, including its stack trace, and moves on
		/// to the next row.
		/// </summary>
		private void ParseCampaignPVE(Dictionary<string, object> dict) {
			var parent = (List<object>) dict["CampaignPVE"];
			foreach(List<object> row in parent) {
				try {
					ParseCampaignPVEQuest(row);
				}
				catch(Exception e) {
					Logger.LogError(row[0].ToString() + ", " + e.ToString());
				}
			}
		}

		/// <summary>
		/// Registered first. The reward id must name an existing bundle, or the row fails with a
		/// partial entry.
		/// </summary>
		private void ParseCampaignPVEQuest(List<object> row) {
			var campBattle = new CampaignBattle();
			campBattle.id = row[(int) CampaignPVEColumns.id].ToString();
			campaignPVE.Add(campBattle.id, campBattle);
			campBattle.reward = bundles[row[(int) CampaignPVEColumns.reward].ToString()];
			campBattle.hero = row[(int) CampaignPVEColumns.hero].ToString();
			
			var teamParams = Parameter.Split(row[(int) CampaignPVEColumns.team].ToString());
			var levelParams = Parameter.Split(row[(int) CampaignPVEColumns.level].ToString());
			// The team and level lists are paired by position. For example, the second team name
			// takes the second level. A list with fewer levels than names, or a non-numeric level,
			// throws.
			for(int i = 0; i < teamParams.Count; ++i) {
				CampaignBattle.TeamUnit unit;
				unit.hero = teamParams[i];
				unit.level = int.Parse(levelParams[i]);
				campBattle.team.Add(unit);
			}

			// A blank or non-numeric skill becomes 0.
			campBattle.skill = ParseInt(row[(int) CampaignPVEColumns.skill]);
			campBattle.scene = row[(int) CampaignPVEColumns.scene].ToString();
			campBattle.botname = row[(int) CampaignPVEColumns.botname].ToString();
		}

		/// <summary>
		/// The debugger shows each instance by its totem name.
		/// </summary>
		[DebuggerDisplay("{totem}")]
		public class TotemData {
			public string totem;
			public string minion;
			public string tower;
			/// <summary>
			/// Holds one value per ';'-separated item of the PoolCooldown cell, in cell order.
			/// </summary>
			public float[] poolCooldown;
			public int[] poolSize;
			public int[] poolStep;
			public MinionSpawnInitialize minionSpawnInit;
		}

		/// <summary>
		/// Starting spawn values read from a totem row's PoolStart and AutoStartCooldown cells.
		/// </summary>
		public class MinionSpawnInitialize {
			public int startingPoolAmount;
			public float startingAutoCooldown;
		}

		/// <summary>
		/// Column positions in the Totems sheet. Name is index 0, matching the data[0] read in
		/// ParseTotem.
		/// </summary>
		private enum TotemAttribute {
			Name,
			Tower,
			Minion,
			PoolSize,
			PoolCooldown,
			PoolStep,
			PoolStart,
			AutoStartCooldown
		}

		/// <summary>
		/// Strings default to empty and lists are created up front, so ParseScene can add to them
		/// directly.
		/// </summary>
		public class LevelData {
			public string id = string.Empty;
			public string group = string.Empty;
			public string scene = string.Empty;
			public float laneLength;
			public float commonZone;
			public float invokerOffset;
			public List<Tower> towers = new List<Tower>();
			public List<MinionSpawner> spawn = new List<MinionSpawner>();
			public List<string> bonusPool = new List<string>();
			public List<float> bonusSpawnTimes = new List<float>();
			public List<string> bonusParameters = new List<string>();
			public int unlock_by_level;
			public string name;
			public string description;
			public string image;

			public class Tower {
				public float posx;
				public int team;
				public int lane;
				/// <summary>
				/// ParseScene never sets subteam, so it stays 0 for loaded towers.
				/// </summary>
				public int subteam;
			}

			public class MinionSpawner {
				public int team;
				public int lane;
				/// <summary>
				/// ParseScene sets only team and lane, so subteam stays 0 for loaded spawners.
				/// </summary>
				public int subteam;
			}
		}

		/// <summary>
		/// One row of the AssetBundles sheet: an id, a version number, and whether the bundle is
		/// preloaded.
		/// </summary>
		public class AssetBundle {
			public string id;
			public int version;
			public bool preload;
		}
	}
}
