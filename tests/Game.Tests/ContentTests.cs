using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Lanes;
using Xunit;

namespace Game.Tests
{
    public class ContentTests
    {
        static Dictionary<string, object> Tables(string file)
        {
            // ContentParser.Create and MetaContentParser.Create read <base directory>/Content/<file>.
            return TSV.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", file)));
        }

        static List<List<object>> Rows(Dictionary<string, object> tables, string name)
        {
            return ((List<object>)tables[name]).Cast<List<object>>().ToList();
        }

        [Fact]
        public void ShippedContentHoldsTheTablesTheParsersRead()
        {
            Dictionary<string, object> battle = Tables("content.tsv");
            foreach (string table in new[] { "Influences", "Powers", "Passives", "Units", "UnitsLevels", "Bonuses", "Tiers", "Globals" })
            {
                Assert.True(battle.ContainsKey(table), table);
            }
            List<List<object>> units = Rows(battle, "Units");
            Assert.All(units, u => Assert.Equal(31, u.Count));
            Assert.Contains(units, u => (string)u[1] == "Merlin" && (string)u[24] == "Invoker" && (string)u[28] == "MERLIN_RALLY");
            Assert.Equal(4, Rows(battle, "Tiers").Count);

            Dictionary<string, object> meta = Tables("metagamecontent.tsv");
            Assert.Equal(28, meta.Count);
            List<List<object>> unitsData = Rows(meta, "UnitsData");
            Assert.All(unitsData, u => Assert.Equal(Enum.GetValues(typeof(UnitDataColumn)).Length, u.Count));
            Assert.All(Rows(meta, "Quests"), q => Assert.Equal(Enum.GetValues(typeof(QuestColumn)).Length, q.Count));
            List<string> starting = Rows(meta, "UnlockOrder").Where(r => (string)r[0] == "0").Select(r => (string)r[1]).ToList();
            Assert.Equal(new[] { "Merlin", "Knight", "Vee", "Druid", "Golem" }, starting);
            Assert.All(starting, name => Assert.Contains(units, u => (string)u[1] == name));

            LocalizationParser localization = new LocalizationParser(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "localization.tsv")));
            Assert.All(unitsData, u =>
            {
                string tid = (string)u[(int)UnitDataColumn.name];
                Assert.NotEqual(tid, localization.Localize(tid, "en"));
            });
            Assert.Equal("Version {0} is out. Please update.", localization.Localize("TID_NEW_UPDATE_FORCED", "en"));
        }

        [Fact]
        public void TsvDropsHeadersAndPadsShortRows()
        {
            Dictionary<string, object> tables = TSV.Parse("[A]\r\nid\tx\ty\r\na\t1\r\n\r\n[B]\nid\nb\n");
            Assert.Equal(new object[] { "a", "1", "" }, Rows(tables, "A")[0]);
            Assert.Equal(new object[] { "b" }, Rows(tables, "B").Single());
        }
    }
}
