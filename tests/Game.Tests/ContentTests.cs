/*
 * Parses the shipped battle, meta and localization tables and fails if any warning or error is
 * logged while parsing. It then cross-checks the tables: the starting army and the bots' armies
 * against battle units and upgrades, the unit and totem settings, the scene layout, the menu
 * tables, and the English texts of unit and token names. The counts asserted are those of the
 * shipped content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Lanes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ContentTests
    {
        [Fact]
        public void ShippedContentParsesIntoBattleAndMenuTables()
        {
            List<string> problems = new List<string>();
            // Any log entry that is not a plain Log counts as a problem; the handler is removed in
            // the finally block because logMessageReceived is a static event.
            Application.LogCallback record = (text, stack, type) => { if (type != LogType.Log) problems.Add(text); };
            Application.logMessageReceived += record;
            ContentParser content;
            MetaContentParser meta;
            LocalizationParser localization;
            try
            {
                content = ContentParser.Create();
                meta = MetaContentParser.Create();
                localization = new LocalizationParser(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "localization.tsv")));
            }
            finally
            {
                Application.logMessageReceived -= record;
            }
            Assert.Empty(problems);

            // A new player's army (invoker, three heroes, titan) and both bots' armies exist as battle units with their powers.
            List<string> army = meta.unlockOrder.Where(r => r.throws == 0).Select(r => r.tokens[0]).ToList();
            // The rows of the unlock order with zero throws make up the starting army, and the
            // invoker comes first.
            Assert.Equal(5, army.Count);
            Assert.Equal(Category.Invoker, meta.unitsData[army[0]].category);
            Assert.Equal(GameObjectType.Invoker, content.units[army[0]].type);
            // Both the starting army and the heroes of campaign battle "2" need an active power
            // and at least one upgrade row.
            foreach (string name in army.Concat(meta.campaignPVE["2"].team.Select(u => u.hero)))
            {
                Assert.NotNull(content.units[name].active);
                Assert.Contains(meta.upgrades.Values, u => u.unit_id == name);
            }
            Messages.UnitDescription vee = content.units["Vee"];
            Assert.Equal(GameObjectType.Unit, vee.type);
            Assert.Equal(ActionType.Projectile, vee.active.action);
            Assert.NotNull(vee.active.projectile_influence);
            Assert.Equal(10, vee.active.levels.Count);
            Assert.Equal("onAttack", vee.automatic.trigger);
            // Vee has one cooldown for each tier, so the cooldown list must grow with the tier
            // table.
            Assert.Equal(content.tiers.Count, vee.stats.tier_cooldowns.Count);
            Assert.Equal(GameObjectType.Pickup, content.units["PICKUP_DMG"].type);

            Assert.Equal(4, content.tiers.Count);
            Assert.Equal(180f, content.globals["MAX_GAME_DURATION_SECONDS"]);
            foreach (MetaContentParser.TotemData totem in meta.totems.Values)
            {
                Assert.Equal(GameObjectType.Tower, content.units[totem.tower].type);
                Assert.Equal(GameObjectType.Minion, content.units[totem.minion].type);
                // Every totem has one pool size for each of the 4 tiers.
                Assert.Equal(content.tiers.Count, totem.poolSize.Length);
            }
            MetaContentParser.LevelData castles = meta.scenes["castles"];
            Assert.Equal(4, castles.towers.Count);
            // Sorting the teams and comparing them with {1, 2} requires exactly two spawns on
            // castles, one for each team.
            Assert.Equal(new[] { 1, 2 }, castles.spawn.Select(s => s.team).OrderBy(t => t));
            Assert.True(meta.scenes.ContainsKey("Tutorial"));

            // The tables the menus read: quests for each slot, achievements, shop, boxes, ranks, campaign, XP, globals.
            int slots = meta.Globals.GetInt("NUM_QUESTS");
            // Every quest slot from 0 to NUM_QUESTS minus 1 must have at least one quest.
            for (int slot = 0; slot < slots; slot++)
            {
                Assert.Contains(meta.quests.Values, q => q.slot == slot);
            }
            // Every reward named by a quest stage, and each shop item's box, must exist in its
            // table.
            Assert.All(meta.quests.Values.SelectMany(q => q.stages), s => Assert.True(meta.bundles.ContainsKey(s.reward)));
            Assert.All(meta.achievements.Values, a => Assert.NotNull(a.reward));
            Assert.All(meta.shopItems.Values, i => Assert.True(meta.boxes.ContainsKey(i.box_id)));
            Assert.Equal(4, meta.boxes["BOX_GOLD"].slots.Count);
            Assert.Equal(3, meta.guaranteedboxes["1"].tiers.Count);
            Assert.Equal(26, meta.rankStars.Count);
            Assert.Equal(6, meta.campaignPVE.Count);
            Assert.Equal(10, meta.xp.Count);
            Assert.True(meta.bundles.ContainsKey(meta.Globals.GetString("BATTLE_WIN_REWARD")));
            Assert.True(meta.bundles.ContainsKey(meta.Globals.GetString("TUTORIAL_1_BUNDLE")));
            Assert.Single(meta.bundles["TUTORIAL_1"].gachas);

            // Every unit and token name that the menus show has an English text.
            IEnumerable<string> tids = meta.unitsData.Values.Select(u => u.name).Concat(meta.tokens.Values.Select(t => t.name));
            // A lookup that returns the name unchanged counts as a missing English text.
            Assert.All(tids, tid => Assert.NotEqual(tid, localization.Localize(tid, "en")));
        }
    }
}
