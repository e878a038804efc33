/*
 * Builds the display strings for hero stats: a value with a bracketed color-tagged modifier or
 * upgrade gain, a localized per-second or seconds suffix, and localized range, speed and rarity
 * words. Every method is static and keeps no state, reading only its arguments and the
 * localization lookup. The profile panels below combine setColorRarity with setRarity or a
 * localized name, putting the color tag in front of the text.
 */
using UnityEngine;

public static class HeroStatsTexts
{
    /// <summary>
    /// Starts from the preformatted value and adds a colored gain and then a unit suffix chosen by
    /// the stat key. For example, s "hp_regen", value "12" and modifier 3 give
    /// "12[B5FF49FF]+3[FFFFFFFF]" followed by the localized per-second text.
    /// </summary>
    public static string statsText(string s, string value, float modifier)
    {
        string text = value;
        // A zero or negative modifier adds nothing. A fractional one is printed with float
        // ToString, so 2.5 gives "+2.5".
        if (modifier > 0f)
            text = text + "[B5FF49FF]+" + modifier;

        // Keys not listed in either check get no suffix.
        if (s == "hp_regen" || s == "magicdps")
            text = text + "[FFFFFFFF]" + InGame.Utils.LocUtils.Localize("TID_SLASH_SEC");

        if (s == "stun_time" || s == "attack_speed" || s == "mvt_speed")
            text = text + "[FFFFFFFF]" + InGame.Utils.LocUtils.Localize("TID_GEN_TIME_SECONDS_ABR");

        return text;
    }

    /// <summary>
    /// Shows the current value followed by the gain to the next value. For example, 100 and 120
    /// give "100[B5FF49FF]+20", and equal values give just "100".
    /// </summary>
    public static string upgradeStatsText(int value, int valueMod, bool dps)
    {
        string difference = value != valueMod ? "[B5FF49FF]+" + (valueMod - value).ToString() : string.Empty;
        string text = value.ToString() + difference;
        if (dps)
            text = text + "[FFFFFFFF]" + InGame.Utils.LocUtils.Localize("TID_SLASH_SEC");
        return text;
    }

    /// <summary>
    /// Both thresholds are inclusive: 8 is melee, 8.1 and 15 are medium, and anything above 15 is
    /// long.
    /// </summary>
    public static string rangeStatsText(float stat)
    {
        string text;
        if (stat <= 8f)
            text = InGame.Utils.LocUtils.Localize("TID_RANGE_MELEE");
        else if (stat <= 15f)
            text = InGame.Utils.LocUtils.Localize("TID_RANGE_MEDIUM");
        else
            text = InGame.Utils.LocUtils.Localize("TID_RANGE_LONG");
        return text;
    }

    public static string speedStatsText(float stat)
    {
        string text;
        // The second bound is strict while the others are inclusive: 5.5 is very slow, 6.4 slow,
        // 6.5 and 7.5 average, 8.5 fast, and 8.6 very fast.
        if (stat <= 5.5f)
            text = InGame.Utils.LocUtils.Localize("TID_SPEED_VERYSLOW");
        else if (stat < 6.5f)
            text = InGame.Utils.LocUtils.Localize("TID_SPEED_SLOW");
        else if (stat <= 7.5f)
            text = InGame.Utils.LocUtils.Localize("TID_SPEED_AVERAGE");
        else if (stat <= 8.5f)
            text = InGame.Utils.LocUtils.Localize("TID_SPEED_FAST");
        else
            text = InGame.Utils.LocUtils.Localize("TID_SPEED_VERYFAST");
        return text;
    }

    /// <summary>
    /// Joins a category prefix and a rarity suffix into one localization key. For example, Rare
    /// with TitanTank gives "TID_TITAN_RARITY_RARE", and Epic with any non-titan, non-Invoker
    /// category gives "TID_HERO_RARITY_EPIC".
    /// </summary>
    public static string setRarity(Common.Rarity rarity, Common.Category category)
    {
        string raritySuffix = string.Empty;
        string categoryKey = string.Empty;

        // A rarity not listed here leaves the suffix empty, so the key is the bare category
        // prefix.
        switch (rarity)
        {
            case Common.Rarity.Epic:
                raritySuffix = "_EPIC";
                break;
            case Common.Rarity.Rare:
                raritySuffix = "_RARE";
                break;
            case Common.Rarity.None:
            case Common.Rarity.Common:
                raritySuffix = "_COMMON";
                break;
        }

        switch (category)
        {
            case Common.Category.Invoker:
                categoryKey = "TID_TOTEM_RARITY";
                break;
            case Common.Category.TitanDps:
            case Common.Category.TitanSupport:
            case Common.Category.TitanTank:
                categoryKey = "TID_TITAN_RARITY";
                break;
            default:
                categoryKey = "TID_HERO_RARITY";
                break;
        }

        return InGame.Utils.LocUtils.Localize(categoryKey + raritySuffix);
    }

    public static string setColorRarity(Common.Rarity rarity)
    {
        // Rarities not listed below keep this default tag.
        string color = "[FFFFFFFF]";
        switch (rarity)
        {
            case Common.Rarity.Epic:
                color = "[FF34FF]";
                break;
            case Common.Rarity.Rare:
                color = "[00BCFDFF]";
                break;
            case Common.Rarity.None:
            case Common.Rarity.Common:
                color = "[AEAEAEFF]";
                break;
        }
        return color;
    }
}
