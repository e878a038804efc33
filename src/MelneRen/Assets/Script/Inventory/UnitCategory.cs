/*
 * Maps a unit's content category to an icon sprite name and a text ID, folding each Titan category
 * into its plain counterpart first.
 */
using System.Runtime.CompilerServices;
using Common;

public static class UnitCategory
{

    public static string spriteName(string name)
    {
        var category = parse(Lanes.Content.UnitsData[name].category);
        // For example, TitanDps becomes Dps and gives "icon_Dps".
        return "icon_" + category;
    }

    public static string tid(string name)
    {
        var category = parse(Lanes.Content.UnitsData[name].category);
        // For example, TitanTank gives "TID_CATEGORY_TANK".
        return "TID_CATEGORY_" + category.ToString().ToUpper();
    }

    private static Category parse(Category category)
    {
        switch (category)
        {
            case Category.TitanDps:
                return Category.Dps;

            case Category.TitanSupport:
                return Category.Support;

            case Category.TitanTank:
                return Category.Tank;

            default:
                return category;
        }
    }
}
