/*
 * Fills a player profile from content data and then sorts it. Every enabled unit that is not a
 * minion or tower, and that the profile holds in neither list, is added at power level 1 and auto
 * level 1. Then, for each invoker the profile holds, its totem's tower and minion are added to
 * totem_units unless FindUnit already finds them.
 */
using System.Linq;
using Common;
using Lanes;
using ServiceMessages;

namespace Model
{
    public partial class Unit
    {
        static void Fill(PlayerProfileData profile, MetaContentParser content)
        {
            // Names from both the enabled and disabled lists, so a unit held in either one is
            // never added again.
            var owned = profile.units.Union(profile.disabled_units).Select(u => u.name).ToList();
            foreach (var data in content.unitsData.Values)
            {
                if (data.disabled || data.category == Category.Minion || data.category == Category.Tower || owned.Contains(data.id)) continue;
                profile.units.Add(new ServiceMessages.Unit { name = data.id, power_level = 1, auto_level = 1 });
            }

            foreach (var totem in profile.units.Where(u => content.unitsData[u.name].category == Category.Invoker).ToList())
            {
                var totemData = content.totems[totem.name];
                foreach (var name in new[] { totemData.tower, totemData.minion })
                {
                    // A companion comes in at level 1 when its invoker's level is above 0, and at
                    // level 0 otherwise.
                    if (FindUnit(name, profile, true) == null)
                        profile.totem_units.Add(new ServiceMessages.Unit { name = name, level = totem.level > 0 ? 1 : 0 });
                }
            }

            Sort(profile, content);
        }
    }
}
