/*
 * Builds quest parameters by picking one of the player's unlocked units under a chosen rule, and
 * fills placeholders such as {p0} in quest text with them. Create stores the unit's name, level
 * and power level in the parameter, so text later shows the values from when the parameter was
 * made. Apply walks the regex matches of {pN} and copies the text between them. A dot right after
 * a placeholder hands off to ApplyUnitParameter, which reads one property name and moves the
 * shared cursor past it.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;
using Lanes;
using Common;
using InGame.Utils;

namespace Model
{
    public static class QuestParameters
    {
        public enum Type
        {
            Unit,
            LowestLevelUnit,
            LowestPowerLevelUnit,
			LeastUsedUnit,
        	UnitWeightedByUsage,
        }

        public const string PARAM_PATTERN = @"\{p\d+\}";

        /// <summary>
        /// A unit counts as unlocked when its level is above zero and its unit data has a non-empty
        /// token_name; totem units are included, and profile units with no data entry of the same
        /// name are dropped by the join.
        /// </summary>
        static IEnumerable<ServiceMessages.Unit> UnlockedUnits(MetaContentParser metaContent, PlayerProfileData profile) {
        	return profile.units.Union(profile.totem_units)
        	    .Join(metaContent.unitsData.Values, up => up.name, ud => ud.id, (up, ud) => new { up, ud })
        	    .Where(a => a.up.level > 0 && !string.IsNullOrEmpty(a.ud.token_name))
        	    .Select(a => a.up);
        }

        public static QuestParameter Create(Type type, MetaContentParser metaContent, PlayerProfileData profile, System.Random random)
        {
            string value = null;
            int stateA = 0;
            int stateB = 0;
            switch (type) {
                case Type.Unit: {
                    var unit = UnlockedUnits(metaContent, profile).ElementAtChecked(random.Next());
                    if(unit != null) {
                        value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
                    }
                    break;
                }
                case Type.LowestLevelUnit: {
                    // Only units below level 10 are candidates, so a unit at level 10 or above is
                    // never picked by this rule.
                    var unit = UnlockedUnits(metaContent, profile)
                        .Where(u => u.level < 10)
                        .BestMany(u => u.level)
                        .ElementAtChecked(random.Next());
                    if(unit != null) {
                        value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
                    }
                    break;
                }
                case Type.LowestPowerLevelUnit: {
                    var unit = UnlockedUnits(metaContent, profile)
                        .Where(u => u.power_level < 10)
                        .BestMany(u => u.power_level)
                        .ElementAtChecked(random.Next());
                    if(unit != null) {
                        value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
                    }
                    break;
                }
				case Type.LeastUsedUnit: {
					var unit = UnlockedUnits(metaContent, profile)
						.BestMany(u => u.times_used)
						.ElementAtChecked(random.Next());
					if(unit != null) {
						value = unit.name;
                        stateA = unit.level;
                        stateB = unit.power_level;
					}
					break;
				}
				case Type.UnitWeightedByUsage: {
					var unit = UnlockedUnits(metaContent, profile)
                        .DrawRandomWeighted(u => 1 - u.times_used / System.Math.Max(1, profile.numBattles), random);
					if(unit != null) {
						value = unit.name;
						stateA = unit.level;
                        stateB = unit.power_level;
                    }
					break;
				}
            }
            // Null is returned whenever no unit was chosen, so callers get no parameter rather
            // than one with an empty value.
            return value == null ? null : new QuestParameter() { 
                type = type, value = value,
                stateA = stateA, stateB = stateB 
            };
        }

        public static string Apply(string s, List<QuestParameter> items, MetaContentParser metaContent, PlayerProfileData profile) {
            if(string.IsNullOrEmpty(s)) return s;

			string ans = string.Empty;
			int lastIndex = 0;
            // Text before each match is copied, then lastIndex moves past the placeholder; a
            // placeholder whose index is beyond items is dropped from the output entirely.
            foreach(System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(s, PARAM_PATTERN)) {
				ans += s.Substring(lastIndex, m.Index - lastIndex);
				// Strips "{p" and "}" to leave the digits, so "{p12}" gives 12.
				int itemIndex = int.Parse(m.Value.Substring(2, m.Length - 3));
				int nextChar = m.Index + m.Length;
				bool matchNextCharOfPropertyAccess = s.Length > nextChar  && s[nextChar]=='.';
				lastIndex = nextChar;
				
                if(itemIndex < items.Count) {
                    QuestParameter item = items[itemIndex];
                    // With a dot after the placeholder, the value itself is not written, only the
                    // property's value; for items[0] with stateA 4, "Reach {p0}.nextLevel" becomes
                    // "Reach 5".
                    if (matchNextCharOfPropertyAccess) {
                        switch (item.type) {
							case Type.Unit:
							case Type.LowestLevelUnit:
							case Type.LowestPowerLevelUnit:
							case Type.LeastUsedUnit:
							case Type.UnitWeightedByUsage: {
                                // .id , .tid
                                // .level
                                // .nextLevel
                                // .powerLevel
                                // .nextPowerLevel
                                ApplyUnitParameter(s, metaContent, profile, ref ans, ref lastIndex, nextChar, item);
								break;
                            }
                        }
                    }
                    else {
                        ans += item.value;
                    }
                }
            }
			return ans + s.Substring(lastIndex);
		}

        static void ApplyUnitParameter(string s, MetaContentParser metaContent, PlayerProfileData profile, ref string ans, ref int lastIndex, int nextChar, QuestParameter item) {
            // When a word follows the dot directly, the match starts at the dot and \w+ stops at
            // the first non-word character, so "{p0}.level!" reads ".level".
            var propertyMatch = System.Text.RegularExpressions.Regex.Match(s.Substring(nextChar), @".\w+");

            bool matched = false;
            switch (propertyMatch.Value)
            {
                case ".level":
                    matched = true;
                    ans += item.stateA;
                    break;

                case ".nextLevel":
                    matched = true;
                    ans += item.stateA + 1 ;
                    break;

                case ".powerLevel":
                    matched = true;
                    ans += item.stateB;
                    break;

                case ".nextPowerLevel":
                    matched = true;
                    ans += item.stateB + 1;
                    break;

                // Both look up unit data by the stored unit name; .id writes the data's id and
                // .tid its name. A missing unit logs an error and leaves matched false, so the
                // warning below is logged as well.
                case ".id":
                case ".tid":
                    UnitData itemU = metaContent.unitsData.ContainsKey(item.value) ?
                                        metaContent.unitsData[item.value] :
                                        null;
                    if (itemU != null)
                    {
                        switch (propertyMatch.Value)
                        {
                            case ".id":
                                matched = true;
                                ans += itemU.id;
                                break;

                            case ".tid":
                                matched = true;
                                ans += itemU.name;
                                break;
                        }
                    }
                    else {
                        Logger.LogError(item.type.ToString() + " parameter " + item.value + " : unit not found ");                    
                    }
                break;
            }
            // On a match the property text is consumed from the output; otherwise lastIndex stays
            // at the dot and the property is kept as literal text.
            if (matched)
                lastIndex += propertyMatch.Length;
            else {
				Common.Logger.LogWarning(string.Format("Quest parameter {0}{1} unknown. Ignoring \"{1}\"", item.value, propertyMatch.Value));               
            }
        }

    }
}
