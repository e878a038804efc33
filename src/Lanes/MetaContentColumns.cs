/*
 * Lists, for each content table, its column names as enum members. Members take the default values
 * 0, 1, 2 in declaration order, so UnitDataColumn.strength is 8. Inserting or reordering a member
 * shifts the value of every later member.
 */
namespace Lanes {
	public enum UnitDataColumn {
		id,
		name,
		category,
		element,
		rarity,
		prefab,
		token_name,
		Tags,
		strength,
		weakness,
		id_skill0,
		name_skill0,
		id_skill1,
		name_skill1,
		id_skill0_powerup,
		name_skill0_powerup,
		id_skill1_powerup,
		name_skill1_powerup,
		hero_desc,
		powerup_desc,
		auto_desc,
		regular_hit_fx,
		auto_hit_fx,
		powerup_hit_fx,
		order,
		powerup_title,
		auto_title,
		disabled,
		deployText,
	}

	public enum UpgradeColumn {
		ID,
		Hero,
		Level,
		CostMaterials,
		CostPowerUp,
		CostAuto,
		Time,
	}

	public enum BundleColumns {
		id,
		tokens,
		gems,
		materials,
		gachas,
		xp,
		avatars,
	}

	/// <summary>
	/// Each quest stage takes four members in a row: Stage1Condition is 10 and Stage2Condition is
	/// 14.
	/// </summary>
	public enum QuestColumn {
		Id,
		ParentQuestName,
		Icon,
		TimePass,
		TimeNext,
		Slot,
		Filter,
		Chain,
		Obtain,
		Parameters,
		Stage1Condition,
		Stage1Reward,
		Stage1Text,
		Stage1TextArgs,
		Stage2Condition,
		Stage2Reward,
		Stage2Text,
		Stage2TextArgs,
		Stage3Condition,
		Stage3Reward,
		Stage3Text,
		Stage3TextArgs,
	}

	public enum AchievementColumn {
		ID,
		Name,
		Image,
		IdIOSGameCenter,
		IdGooglePlay,
		Order,
		Condition,
		Reward,
		Text,
		TextArgs,
		Hidden,
	}

	public enum ShopItemColumn {
		Id,
		BoxId,
		Type,
		Cost,
		Timer,
		StartDate,
		EndDate,
		Active,
		Sparks,
	}

	/// <summary>
	/// The members slot0 to slot4 have the values 8 to 12.
	/// </summary>
	public enum ShopBoxColumn {
		id,
		boxImg,
		boxName,
		boxDescription,
		resourceTypes,
		amount,
		lvlToUnlock,
		tokenPercents,
		slot0,
		slot1,
		slot2,
		slot3,
		slot4,
	}

	public enum GuaranteedBoxColumn {
		id,
		name,
		images,
		token,
		isActive,
		tier1,
		tier2,
		tier3,
	}

	public enum CountryFlagColumn {
		Id,
		Name,
		IconPath,
	}

	public enum GUIElemColumns {
		idElem,
		idTID,
		idObj,
	}

	public enum BannedIDColumn {
		id,
	}

	public enum ColorColumn {
		Id,
		Normal,
		Hover,
		Pressed,
		Disabled,
	}
}
