/*
 * Tests for the hero meta game: shop purchases and box opening, the team editor, the inventory
 * wish, hero training and abilities, hero profile pages, army rules, box reward tables and
 * sponsored hero trials. The UI tests start a local GameServer and reach the main menu. They then
 * hold two copies of one profile: `mine`, the game's PlayerProfile data, and `kept`, the server's
 * copy read through ProfileOf. They drive widgets with Tap, UICamera.Click and Drag, wait with
 * RunFrames until `kept` shows the change, and check that both copies agree. The model tests skip
 * the UI and call Model functions on a profile built by StartingProfile from the content file that
 * Content reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Inventory;
using LanesServer;
using ServiceMessages;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// StartServer, ReachMainMenu, Tap, RunFrames and log are used unqualified, so they come from
    /// the StartFixture base.
    /// </summary>
    public class HeroesTests : StartFixture
    {
        // The lobby connection is kept in a static across scenes; it must not outlive this device's server.
        [Fact]
        public void BoxIsBoughtWithGemsOnlyWhenThereAreEnoughThenOpenedAndAGemsPurchaseLeftUnpaidGivesNothing()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            PlayerProfileData mine = PlayerProfile.Instance.data;
            // Any setup written below goes to both copies, so the game and the server judge each
            // action from the same state.
            PlayerProfileData kept = server.ProfileOf(mine.pub.id);
            // Baseline box count; every later box count is checked against it.
            int boxes = mine.gachas.Count;

            Tap("ButtonShop");
            ShopController shop = Object.FindObjectOfType<ShopController>();
            // The silver box button and the item panel's buy button are found once and reused for
            // every purchase in this test.
            ShopButtonCtrl silver = shop.GetComponentsInChildren<ShopButtonCtrl>().First(b => b.id == "SHOP_SILVER");
            GameObject buy = shop.shopItemCtrl.transform.Find("ButtonBuy").gameObject;
            Assert.Contains(shop.GetComponentsInChildren<ShopButtonCtrl>(), b => b.id == "SHOP_OFFER");
            UICamera.Click(shop.GetComponentsInChildren<ShopButtonCtrl>().First(b => b.id == "SHOP_GUARANTEED").gameObject);
            Assert.True(shop.shopItemCtrl.gameObject.activeSelf);
            // The price shown for the guaranteed offer is looked up in content by the profile's
            // current guaranteed box id and tier, so the test follows whichever offer the profile
            // holds.
            Assert.Equal(Lanes.Content.GuaranteedBoxes[mine.guaranteed_box.id.ToString()].tiers[mine.guaranteed_box.tier].cost.ToString(), shop.shopItemCtrl.cost.text);
            // With 10 gems the silver purchase is expected to fail: gems and box count stay the
            // same and the item panel closes anyway.
            mine.gems = kept.gems = 10;
            UICamera.Click(silver.gameObject);
            UICamera.Click(buy);
            Assert.Equal(10, mine.gems);
            Assert.Equal(boxes, mine.gachas.Count);
            Assert.False(shop.shopItemCtrl.gameObject.activeSelf);

            mine.gems = kept.gems = 100;
            // Each pass buys one silver box and waits for the server copy to reach boxes + i
            // (boxes + 1, then boxes + 2) before the next click, so two purchases are never in
            // flight at once.
            for (int i = 1; i <= 2; i++)
            {
                UICamera.Click(silver.gameObject);
                UICamera.Click(buy);
                RunFrames(100, true, () => kept.gachas.Count == boxes + i);
            }
            Assert.False(shop.shopItemCtrl.gameObject.activeSelf);
            // The two boxes are expected to use up all 100 gems on both copies.
            Assert.Equal(new[] { 0, 0 }, new[] { mine.gems, kept.gems });
            Assert.Equal("BOX_SILVER", mine.gachas.Last().type);
            Assert.Equal(boxes + 2, kept.gachas.Count);

            // The second box of a new player unlocks a hero (the content's unlock order), shown on the altar.
            Tap("ButtonAltar");
            GachaController gacha = Object.FindObjectOfType<GachaController>();
            // Baseline of tokens, materials and gems together, compared after both boxes are
            // opened.
            int items = Items(mine);
            for (int i = 1; i <= 2; i++)
            {
                // Opening a box is a drag of the altar's box onto the end collider. It is done by
                // hand here, the same way as the Drag helper.
                GameObject box = gacha.gatchaBoxDragDrop.gameObject;
                box.SendMessage("OnDragStart");
                UICamera.hoveredObject = gacha.endpos_collider.gameObject;
                box.SendMessage("OnDragEnd");
                RunFrames(300, true, () => gacha.RewardsReady);
                Assert.True(gacha.RewardsReady);
                // Each opening removes one box on the server: boxes + 1 remain after the first and
                // boxes after the second.
                Assert.Equal(boxes + 2 - i, kept.gachas.Count);
                // The menu asks for the profile once a box's rewards are taken: the game's own copy is read anew.
                mine = PlayerProfile.Instance.data;
                // The totals and the per-token id+quantity strings must match between the server
                // copy and the reloaded game copy.
                Assert.Equal(Items(kept), Items(mine));
                Assert.Equal(kept.tokens.Select(t => t.id + t.quantity), mine.tokens.Select(t => t.id + t.quantity));
                // The reward view is clicked away only after the first box. The second is left
                // open for the hero-unlock checks below.
                if (i == 1) UICamera.Click(gacha.gameObject);
            }
            Assert.True(Items(mine) > items);
            // The unlocked hero is the first token of the unlock order row whose throws value is
            // 2.
            string unlocked = Lanes.Content.UnlockOrder.First(r => r.throws == 2).tokens[0];
            Assert.Equal(1, Model.Unit.FindUnit(unlocked, mine).level);
            Assert.True(gacha.panelNewHeroUnlocked.activeSelf);
            // Its model takes the texture of the hero's material, downloaded as a DLC bundle.
            SkinnedMeshRenderer model = gacha.rewardHeroUnlockAnchor.GetComponentInChildren<SkinnedMeshRenderer>();
            // The texture can arrive some frames after the model, so the test waits for the
            // material to have _MainTex.
            RunFrames(100, true, () => model.sharedMaterial.HasProperty("_MainTex"));
            Assert.True(model.sharedMaterial.HasProperty("_MainTex"));
            Tap("ButtonViewNow");
            PanelProfileHeroManager profile = Object.FindObjectOfType<PanelProfileHeroManager>();
            Assert.Equal(unlocked, profile.hero.name);
            // The profile that the altar asks for comes back with the hero still new: the popup shows once more.
            for (int i = 0; i < 2; i++)
            {
                RunFrames(300, true, () => GameObject.Find("PanelProfileHero/PopupHeroUnlocked") != null);
                Tap("PanelProfileHero/PopupHeroUnlocked/ButtonClose");
            }
            Assert.True(profile.panelProfileHero.activeSelf);
            // The rarity label must show localized text, not a raw TID_ key.
            Assert.DoesNotContain("TID_", profile.GetComponentInChildren<PopupHeroUnlocked>(true).rarity.text);
            // The game copy clears isNew at once. The server copy clears it later, hence the wait.
            Assert.False(Model.Unit.FindUnit(unlocked, PlayerProfile.Instance.data).isNew);
            RunFrames(100, true, () => !Model.Unit.FindUnit(unlocked, kept).isNew);
            Assert.False(Model.Unit.FindUnit(unlocked, kept).isNew);
            Tap("PanelHeader/ButtonBack");
            // The first back press returns to the altar. The second one, below, goes on to the
            // shop.
            Assert.True(gacha.gameObject.activeInHierarchy);

            Tap("PanelHeader/ButtonBack");
            int before = mine.gems;
            ShopGemsButton gems = shop.gridGems.GetComponentsInChildren<ShopGemsButton>().First();
            Assert.Equal("$0.01 USD", gems.label_cost.text);
            IAPpopups popups = Object.FindObjectOfType<IAPpopups>();
            // The amount label must equal the gems of the bundle that the GEMS_SMALL SKU points
            // to.
            Assert.Equal(Lanes.Content.Bundles[Lanes.Content.SKUs["GEMS_SMALL"].items].gems.ToString(), gems.label_amount.text);
            UICamera.Click(gems.gameObject);
            // In the test setup a gems purchase is not paid. The failure popup must appear, no
            // purchase may stay in progress, and neither copy may gain gems or be marked as having
            // purchased.
            RunFrames(100, true, () => popups.fail.activeSelf);
            Assert.True(popups.fail.activeSelf);
            Assert.Equal("The purchase was not paid.", popups.label_error.text);
            Assert.False(IAPManager.PurchaseInProgress);
            Assert.Equal(new[] { before, before }, new[] { mine.gems, kept.gems });
            Assert.False(kept.has_purchased);

            // The game copy is read again, because it may have been replaced since it was last
            // taken.
            mine = PlayerProfile.Instance.data;
            Lanes.GuaranteedBox offer = Lanes.Content.GuaranteedBoxes[mine.guaranteed_box.id.ToString()];
            foreach (PlayerProfileData copy in new[] { mine, kept })
            {
                copy.gachas.Clear();
                // Both copies hold exactly the cost of the current tier, with no other boxes, so
                // the purchase below must leave one Guaranteed box and 0 gems.
                copy.gems = offer.tiers[mine.guaranteed_box.tier].cost;
            }
            UICamera.Click(shop.GetComponentsInChildren<ShopButtonCtrl>().First(b => b.id == "SHOP_GUARANTEED").gameObject);
            UICamera.Click(buy);
            RunFrames(100, true, () => kept.gachas.Count == 1);
            // The log is cleared so that the exception check at the end covers only this box
            // opening.
            log.Clear();
            Tap("ButtonAltar");
            Drag(gacha.gatchaBoxDragDrop, gacha.endpos_collider);
            RunFrames(300, true, () => gacha.RewardsReady);
            Assert.Empty(kept.gachas);
            // Opening the guaranteed box must give the token of its offer.
            Assert.Contains(mine.tokens, t => t.id == offer.token);
            Assert.DoesNotContain(log, l => l.Contains("Exception"));
        }

        [Fact]
        public void TeamChangedInTheEditorAndTheWishSetInTheInventoryAreKeptAfterARestartAndALockedHeroCannotJoinIt()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            PlayerProfileData mine = PlayerProfile.Instance.data;
            PlayerProfileData kept = server.ProfileOf(mine.pub.id);
            // The newcomer is the first locked Champion. The locked hero is another locked
            // Champion, so both differ only in that the newcomer is then unlocked on both copies.
            string newcomer = mine.units.First(u => u.level == 0 && Model.Unit.GetTier(u.name, Lanes.Content.Parser) == Model.Unit.Tier.Champion).name;
            string locked = mine.units.First(u => u.level == 0 && u.name != newcomer && Model.Unit.GetTier(u.name, Lanes.Content.Parser) == Model.Unit.Tier.Champion).name;
            Model.Unit.UnlockUnit(newcomer, mine, Lanes.Content.Parser);
            Model.Unit.UnlockUnit(newcomer, kept, Lanes.Content.Parser);
            // Slot 1 of the current army is the hero the newcomer will replace.
            string leaving = mine.armies[mine.currentArmy].heroes[1];

            Tap("ButtonHeroes");
            PanelEditTeam team = Object.FindObjectOfType<PanelEditTeam>();
            // Units marked disabled in content must not appear among the editor's cards.
            Assert.DoesNotContain(team.cardsPool, c => Lanes.Content.UnitsData[c.name].disabled);
            // Dropping a locked card onto a team member must not change the team. Dropping the
            // unlocked newcomer on the same member must swap it in.
            Drag(Card(team, locked), Card(team, leaving));
            Assert.False(Card(team, locked).isInTeam);
            Drag(Card(team, newcomer), Card(team, leaving));
            Assert.True(Card(team, newcomer).isInTeam);
            Assert.False(Card(team, leaving).isInTeam);

            // Leaving the editor for the inventory saves the team. The game copy changes at once
            // and the server copy after some frames.
            Tap("Button Inventory");
            Assert.Equal(newcomer, mine.armies[mine.currentArmy].heroes[1]);
            RunFrames(100, true, () => kept.armies[kept.currentArmy].heroes[1] == newcomer);

            StorageController storage = Object.FindObjectOfType<StorageController>();
            // The wish is stored as the material's icon name, and inventory items are matched by
            // that same name.
            string fire = Lanes.Content.Materials["FireMat"].icon;
            WishController wish = storage.GetComponentInChildren<WishController>();
            Drag(storage.grid.GetComponentsInChildren<InventoryItem>().First(i => i.ItemName() == fire), wish);
            Assert.True(wish.materialGameObject.activeSelf);
            RunFrames(100, true, () => kept.pub.wish == fire);
            Assert.Equal(fire, kept.pub.wish);

            // The Vee token opens its description popup, and the popup must show at least its
            // first hero sprite.
            UICamera.Click(storage.grid.GetComponentsInChildren<InventoryToken>().First(t => t.tokenName == "Vee").gameObject);
            Assert.True(storage.popupTokenDescr.activeSelf);
            Assert.True(storage.popupTokenDescr.GetComponent<PopUpItemDescr>().heroes_sprites[0].gameObject.activeSelf);
            // A hero card in the storage view opens that hero's profile. Back must return to
            // storage.
            UICamera.Click(storage.GetComponentsInChildren<CardController>().First(c => c.name == "card_" + newcomer).gameObject);
            Assert.Equal(newcomer, Object.FindObjectOfType<PanelProfileHeroManager>().hero.name);
            Tap("PanelHeader/ButtonBack");
            Assert.True(storage.gameObject.activeInHierarchy);

            // Clearing the private static s_data by reflection drops the loaded profile, so the
            // restart below has to load it from the server again.
            typeof(PlayerProfile).GetField("s_data", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Host.Program.Start();
            // The restart is done once the main menu scene is active and a profile is loaded. The
            // team and wish must then come back from the server.
            RunFrames(300, true, () => SceneManager.GetActiveScene().name == "Main_Menu" && PlayerProfile.IsLoaded);
            List<string> heroes = PlayerProfile.Instance.data.armies[PlayerProfile.Instance.data.currentArmy].heroes;
            Assert.Equal(newcomer, heroes[1]);
            Assert.DoesNotContain(leaving, heroes);
            Assert.Equal(fire, PlayerProfile.Instance.data.pub.wish);
        }

        [Fact]
        public void HeroesTrainAndCollectAfterTheWaitOrWithGemsAbilitiesUpgradeAHeroAtTheTopLevelCannotTrain()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            PlayerProfileData mine = PlayerProfile.Instance.data;
            PlayerProfileData kept = server.ProfileOf(mine.pub.id);
            foreach (PlayerProfileData profile in new[] { mine, kept })
            {
                // Both copies get 20 of each material, enough for the training steps below.
                profile.materials.Add(new ServiceMessages.Material { id = "NatureMat", quantity = 20 });
                profile.materials.Add(new ServiceMessages.Material { id = "WaterMat", quantity = 20 });
            }
            // The wait goes on until the server time has arrived. Before that, the time reads as a
            // default DateTime, whose year is 1.
            RunFrames(100, true, () => CurrentServerTime.Instance.now().Year > 2000);

            Tap("ButtonHeroes");
            // The first hero at level 0 that is not sponsored must open the locked panel, not the
            // profile.
            string locked = mine.units.First(u => u.level == 0 && !Model.Sponsored.IsSponsored(mine, Lanes.Content.Parser, u.name)).name;
            PanelProfileHeroManager panel = OpenProfile(locked);
            Assert.True(panel.panelLocked.activeSelf);
            Assert.False(panel.panelProfileHero.activeSelf);
            Assert.EndsWith(InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[locked].name), panel.panelLocked.GetComponent<PanelHeroLocked>().unit_name.text);

            OpenProfile("Vee");
            Assert.True(panel.panelProfileHero.activeSelf);
            ContainerHeroLevel level = panel.GetComponentInChildren<ContainerHeroLevel>();
            Assert.True(level.containerUpgrade.activeSelf);
            // Levelling Vee starts a training on the game copy at once and shows the speed-up
            // button. The server must then hold the training and all 20 NatureMat spent.
            UICamera.Click(level.buttonLevelup);
            Assert.Equal("Vee", mine.unit_upgrade.unit);
            Assert.True(level.buttonSpeedup.activeSelf);
            RunFrames(100, true, () => kept.unit_upgrade != null);
            Assert.Equal(0, kept.materials.Where(m => m.id == "NatureMat").Sum(m => m.quantity));

            // Twenty frames with a condition that never holds simply let time pass. The training
            // is not done, so no completion popup may show.
            RunFrames(20, true, () => false);
            Assert.False(panel.popupUpgradeCompleted.activeSelf);
            OpenProfile("Knight");
            UICamera.Click(level.buttonLevelup);
            // Only one training runs at a time: starting Knight while Vee trains shows the busy
            // popup.
            Assert.True(panel.popupTrainingBusy.activeSelf);
            // Moving the start 300 seconds back on both copies makes Vee's training due. The model
            // test below expects the speed-up cost to be 0 at 300 seconds.
            kept.unit_upgrade.started = mine.unit_upgrade.started = mine.unit_upgrade.started.AddSeconds(-300);
            RunFrames(300, true, () => GameObject.Find("PanelProfileHero/PopupTrainingBusy/Content/ButtonReady") != null);
            Tap("PanelProfileHero/PopupTrainingBusy/Content/ButtonReady");
            Assert.False(panel.popupTrainingBusy.activeSelf);
            RunFrames(300, true, () => panel.popupUpgradeCompleted.activeSelf);
            Assert.True(panel.popupUpgradeCompleted.activeSelf);
            Assert.Equal(2, Model.Unit.FindUnit("Vee", PlayerProfile.Instance.data).level);
            Assert.Equal(2, Model.Unit.FindUnit("Vee", kept).level);
            RunFrames(100, true, () => kept.unit_upgrade != null);
            // Vee reaches level 2 on both copies, and the server then holds a training for Knight.
            Assert.Equal("Knight", kept.unit_upgrade.unit);

            ContainerHeroPowerup ability = panel.GetComponentInChildren<ContainerHeroPowerup>();
            int power = Model.Unit.FindUnit("Vee", PlayerProfile.Instance.data).power_level;
            foreach (PlayerProfileData profile in new[] { PlayerProfile.Instance.data, kept })
            {
                // 30 MAT_ARCANE on both copies pays for one ability level. The game copy rises by
                // one at once and the server copy after a wait.
                profile.materials.Add(new ServiceMessages.Material { id = "MAT_ARCANE", quantity = 30 });
            }
            UICamera.Click(ability.buttonLevelup);
            Assert.Equal(power + 1, Model.Unit.FindUnit("Vee", PlayerProfile.Instance.data).power_level);
            Assert.True(panel.popupAbilityUpgradeCompleted.activeSelf);
            RunFrames(100, true, () => Model.Unit.FindUnit("Vee", kept).power_level == power + 1);
            Assert.Equal(power + 1, Model.Unit.FindUnit("Vee", kept).power_level);

            foreach (PlayerProfileData profile in new[] { PlayerProfile.Instance.data, kept })
            {
                profile.gems = 100;
            }
            OpenProfile("Knight");
            // The speed-up price is computed from the server copy at the current time and must lie
            // in 1..99, so 100 gems cover it.
            int cost = Model.Unit.CostToFinishUpgrade(kept, Lanes.Content.Parser, System.DateTime.UtcNow);
            Assert.InRange(cost, 1, 99);
            UICamera.Click(level.buttonSpeedup);
            RunFrames(100, true, () => panel.popupUpgradeCompleted.activeSelf);
            Assert.Equal("2", level.current_level.text);
            Assert.False(level.buttonSpeedup.activeSelf);
            Assert.Equal(2, Model.Unit.FindUnit("Knight", PlayerProfile.Instance.data).level);
            Assert.Null(kept.unit_upgrade);
            // The server may charge one gem more than the price read above. With a price of 40,
            // the server must hold 59 or 60 gems, and the game copy must match it.
            Assert.InRange(kept.gems, 100 - cost - 1, 100 - cost);
            Assert.Equal(kept.gems, PlayerProfile.Instance.data.gems);

            int top = Lanes.Content.Globals.GetInt("MAX_UNIT_LEVEL");
            // At MAX_UNIT_LEVEL the upgrade container is hidden and the max level panel shows.
            Model.Unit.FindUnit("Vee", PlayerProfile.Instance.data).level = Model.Unit.FindUnit("Vee", kept).level = top;
            OpenProfile("Vee");
            Assert.False(level.containerUpgrade.activeSelf);
            Assert.True(level.max_level_panel.activeSelf);
            // Sending UPGRADE and IS_UPGRADE_READY straight to the session must leave the server
            // with no training and the level still at the top.
            Lanes.ClientSession.instance.Send(Model.Unit.UPGRADE, "Vee");
            Lanes.ClientSession.instance.Send(Model.Unit.IS_UPGRADE_READY);
            RunFrames(100, true, () => false);
            Assert.Null(kept.unit_upgrade);
            Assert.Equal(top, Model.Unit.FindUnit("Vee", kept).level);
        }

        [Fact]
        public void AHerosProfileShowsItsNamePagesThroughTheHeroesAndShowsItsInfoAndATotemsMinionsAreUpgradedFromIt()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            PlayerProfileData kept = server.ProfileOf(PlayerProfile.Instance.data.pub.id);
            foreach (PlayerProfileData profile in new[] { PlayerProfile.Instance.data, kept })
            {
                Model.Unit.FindUnit("Merlin", profile).level = 2;
                // Merlin is set to level 2 on both copies, and each is given exactly the materials
                // of Merlin's auto_cost, enough for one minion upgrade.
                profile.materials.AddRange(Model.Unit.FindUpgrade("Merlin", profile, Lanes.Content.Parser).auto_cost.materials.Select(m => new ServiceMessages.Material { id = m.id, quantity = m.quantity }));
            }

            Tap("ButtonHeroes");
            PanelProfileHeroManager panel = OpenProfile("Vee");
            ProfileHero title = panel.GetComponentInChildren<ProfileHero>();
            Assert.EndsWith(InGame.Utils.LocUtils.Localize("TID_UNIT_VEE"), title.unit_name.text);
            Assert.EndsWith(InGame.Utils.LocUtils.Localize("TID_HERO_RARITY_COMMON"), title.rarity.text);
            Assert.Equal(new[] { InGame.Utils.LocUtils.Localize("TID_DPS"), "icon_Dps" }, new[] { title.unit_category_label.text, title.unit_category_icon.spriteName });
            Assert.NotEmpty(title.unit_range.text + title.unit_speed.text);
            List<string> heroes = PanelEditTeam.Instance.cardsPool.Select(c => c.name).ToList();
            // Next wraps around the editor's card order. If Vee is last of five cards, next is the
            // card at index 0.
            string next = heroes[(heroes.IndexOf("Vee") + 1) % heroes.Count];
            Tap("PanelProfileHero/Navigation/ButtonNext");
            // Paging must move both CurrentHero.id and the menu camera's hero model. Prev must
            // return to Vee.
            Assert.Equal(next, CurrentHero.id);
            Assert.Equal(next, MainMenuCamera.instance.currentProfileHeroController.name);
            Assert.EndsWith(InGame.Utils.LocUtils.Localize(Lanes.Content.UnitsData[next].name), title.unit_name.text);
            Tap("PanelProfileHero/Navigation/ButtonPrev");
            Assert.Equal("Vee", CurrentHero.id);
            Assert.Equal("Vee", MainMenuCamera.instance.currentProfileHeroController.name);
            Assert.EndsWith(InGame.Utils.LocUtils.Localize("TID_UNIT_VEE"), title.unit_name.text);
            Tap("PanelProfileHero/Navigation/ButtonInfo");
            PanelInfo info = Object.FindObjectOfType<PanelInfo>();
            // The info panel replaces the profile panel until it is closed.
            Assert.False(panel.panelProfileHero.activeSelf);
            Assert.Equal(InGame.Utils.LocUtils.Localize("TID_DESC_VEE"), info.unit_desc.text);
            Tap("PanelProfileHero/PanelInfo/ButtonClose");
            Assert.False(info.gameObject.activeSelf);
            Assert.True(panel.panelProfileHero.activeSelf);
            Assert.DoesNotContain(log, l => l.Contains("Exception"));
            // A profile opened from a card shows that hero's model and category.
            OpenProfile("Druid");
            Assert.Equal("Druid", MainMenuCamera.instance.currentProfileHeroController.name);
            Assert.Equal(InGame.Utils.LocUtils.Localize("TID_SUPPORT"), title.unit_category_label.text);

            OpenProfile("Merlin");
            ContainerHeroPowerup minions = panel.GetComponentInChildren<ContainerHeroPowerup>();
            // Merlin's minion level shows 1. One upgrade must raise Goblin, looked up with the
            // extra true argument, to level 2 and Merlin's auto_level to 2 on the server.
            Assert.Equal("1", minions.current_level.text);
            UICamera.Click(minions.buttonLevelup);
            RunFrames(100, true, () => Model.Unit.FindUnit("Goblin", kept, true).level == 2);
            Assert.Equal(2, Model.Unit.FindUnit("Goblin", kept, true).level);
            Assert.Equal(2, Model.Unit.FindUnit("Merlin", kept).auto_level);
            Assert.Equal("2", minions.current_level.text);
        }

        [Fact]
        public void ArmyRulesRefuseALockedHeroAndFillAMissingOneByTier()
        {
            Lanes.MetaContentParser content = Content();
            PlayerProfileData profile = StartingProfile(content);
            // The profile holds one army of the five heroes that StartingProfile unlocks.
            profile.armies = new List<Army> { new Army { heroes = new List<string> { "Merlin", "Knight", "Vee", "Druid", "Golem" } } };

            // Berserker is still locked in this profile, so the whole update is refused and the
            // army keeps Knight.
            ArmyUpdate locked = new ArmyUpdate { index = 0, heroes = new List<string> { "Merlin", "Berserker", "Vee", "Druid", "Golem" } };
            Message m = Message.Create(Model.Army.UPDATE);
            locked.Serialize(m);
            Model.Army.OnArmyUpdate(m, profile, content);
            Assert.Equal(new[] { "Merlin", "Knight", "Vee", "Druid", "Golem" }, profile.armies[0].heroes);

            // Validation fills the null slot. The test expects Knight, the hero that left the
            // slot.
            List<string> missing = Model.Army.lastArmyValidation(new List<string> { "Merlin", null, "Vee", "Druid", "Golem" }, profile, content);
            Assert.Equal(new[] { "Merlin", "Knight", "Vee", "Druid", "Golem" }, missing);

            // CreateNew adds a second army. Updating index 1 with the first army reversed must
            // change only that army and leave army 0 as it was.
            Model.Army.CreateNew(profile, content);
            List<string> first = new List<string>(profile.armies[0].heroes);
            List<string> second = Enumerable.Reverse(first).ToList();
            m = Message.Create(Model.Army.UPDATE);
            new ArmyUpdate { index = 1, heroes = second }.Serialize(m);
            Model.Army.OnArmyUpdate(m, profile, content);
            Assert.Equal(second, profile.armies[1].heroes);
            Assert.Equal(first, profile.armies[0].heroes);
        }

        [Fact]
        public void SpeedUpCostsFewerGemsAsTheTrainingNearsItsEnd()
        {
            Lanes.MetaContentParser content = Content();
            PlayerProfileData profile = StartingProfile(content);
            // The fixed start time makes the costs below depend only on the given offsets.
            System.DateTime start = new System.DateTime(2020, 1, 1);
            profile.materials.Add(new ServiceMessages.Material { id = "NatureMat", quantity = 20 });
            Model.Unit.Upgrade("Vee", profile, content, start);

            // Costs are read 0, 100, 250, 299 and 300 seconds after the start. They must never
            // rise, must drop between 0 and 299, and must be 0 at 300.
            int[] costs = new[] { 0, 100, 250, 299, 300 }.Select(s => Model.Unit.CostToFinishUpgrade(profile, content, start.AddSeconds(s))).ToArray();
            Assert.Equal(costs.OrderByDescending(c => c), costs);
            Assert.True(costs[0] > costs[3]);
            Assert.Equal(0, costs[4]);
            // Starting Vee's training spent all 20 NatureMat, the only material in the profile.
            Assert.Equal(0, profile.materials.Single().quantity);
        }

        [Fact]
        public void BoxesGiveWhatTheirTableAllowsForUnlockedHeroesAndTheGuaranteedBoxItsHero()
        {
            Lanes.MetaContentParser content = Content();
            PlayerProfileData profile = StartingProfile(content);
            // A fixed seed gives the same rewards on every run.
            System.Random random = new System.Random(7);
            Lanes.Box gold = content.boxes["BOX_GOLD"];
            List<string> heroUnlocks = new List<string>();
            for (int i = 0; i < 20; i++)
            {
                // The unlocked set is taken before each throw, so a box's tokens may only belong
                // to heroes unlocked before that box.
                HashSet<string> unlocked = new HashSet<string>(profile.units.Where(u => u.level > 0).Select(u => content.unitsData[u.name].token_name));
                profile.gachas.Add(new Gacha { type = "BOX_GOLD" });
                GachaAnswer answer = Model.Gacha.OnGachaThrow(1, content, profile, random);
                // Rewards without a hero unlock are counted, and there must be between 1 and the
                // gold box's slot count of them.
                Assert.InRange(answer.rewards.Count(r => r.heroUnlocks.Count == 0), 1, gold.slots.Count);
                Assert.All(answer.rewards.SelectMany(r => r.tokens), t => Assert.Contains(t.id, unlocked));
                Assert.All(answer.rewards.SelectMany(r => r.materials), m => Assert.Equal(content.materials[m.id].icon, m.icon));
                heroUnlocks.AddRange(answer.rewards.SelectMany(r => r.heroUnlocks));
            }
            Assert.Empty(profile.gachas);
            // Over the 20 throws the unlocks must match, in order, the first token of each unlock
            // order row with throws above 0. Each unlocked hero must be at level 1.
            Assert.Equal(content.unlockOrder.Where(r => r.throws > 0).Select(r => r.tokens[0]), heroUnlocks);
            Assert.All(heroUnlocks, h => Assert.Equal(1, Model.Unit.FindUnit(h, profile).level));

            profile.guaranteed_box = new GuaranteedGacha();
            HashSet<int> offered = new HashSet<int>();
            for (int i = 0; i < 30; i++)
            {
                // Thirty changes of the guaranteed box must between them offer every id in the
                // content's guaranteedboxes.
                Model.Gacha.changeGuaranteedBox(profile, content, false);
                offered.Add(profile.guaranteed_box.id);
            }
            Assert.Equal(content.guaranteedboxes.Keys.Select(int.Parse).OrderBy(i => i), offered.OrderBy(i => i));
            Lanes.GuaranteedBox offer = content.guaranteedboxes[profile.guaranteed_box.id.ToString()];
            profile.gems = offer.tiers[profile.guaranteed_box.tier].cost;
            // The purchase costs the exact tier price, leaves one box of type Guaranteed, and
            // throwing it must add the offer's token.
            Model.Gacha.Purchase("SHOP_GUARANTEED", profile, content);
            Assert.Equal(0, profile.gems);
            Assert.Equal("Guaranteed", profile.gachas.Single().type);
            int tokens = profile.tokens.Where(t => t.id == offer.token).Sum(t => t.quantity);
            GachaAnswer guaranteed = Model.Gacha.OnGachaThrow(1, content, profile, random);
            Assert.Contains(guaranteed.rewards.SelectMany(r => r.tokens), t => t.id == offer.token);
            Assert.True(profile.tokens.Where(t => t.id == offer.token).Sum(t => t.quantity) > tokens);
        }

        /// <summary>
        /// Reads metagamecontent.tsv from the Content folder beside the test binaries. A new parser
        /// is made on each call, so no test sees another's content.
        /// </summary>
        static Lanes.MetaContentParser Content()
        {
            Lanes.MetaContentParser content = new Lanes.MetaContentParser();
            content.ParseContent(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Content", "metagamecontent.tsv")));
            return content;
        }

        /// <summary>
        /// The validate calls fill the empty profile with its units and sponsored data. Only the
        /// five named heroes are raised to level 1, and the army test relies on a hero such as
        /// Berserker staying locked.
        /// </summary>
        static PlayerProfileData StartingProfile(Lanes.MetaContentParser content)
        {
            PlayerProfileData profile = new PlayerProfileData { pub = new PublicProfile() };
            Model.Sponsored.Validate(profile);
            Model.Unit.ValidateProfileUnits(profile, content);
            foreach (string name in new[] { "Merlin", "Knight", "Vee", "Druid", "Golem" })
            {
                Model.Unit.FindUnit(name, profile).level = 1;
            }
            return profile;
        }

        // The hero's card tapped in the team editor, after the header's back button when a profile is open.
        static PanelProfileHeroManager OpenProfile(string hero)
        {
            // With a profile open, the header's back button is pressed first, because the cards
            // belong to the team editor.
            if (GameObject.Find("PanelHeader/ButtonBack") != null)
            {
                Tap("PanelHeader/ButtonBack");
            }
            UICamera.Click(Card(Object.FindObjectOfType<PanelEditTeam>(), hero).gameObject);
            // Five frames with a condition that never holds let the profile panel open before it
            // is looked up.
            RunFrames(5, true, () => false);
            return Object.FindObjectOfType<PanelProfileHeroManager>();
        }

        static HeroCardManager Card(PanelEditTeam team, string hero)
        {
            // Matches by heroName. First throws if the editor has no card for that hero.
            return team.cardsPool.Select(c => c.GetComponent<HeroCardManager>()).First(c => c.heroName == hero);
        }

        static void Drag(Component card, Component onto)
        {
            // The drop target is read from UICamera.hoveredObject, so it is set between the drag
            // start and end messages.
            card.gameObject.SendMessage("OnDragStart");
            UICamera.hoveredObject = onto.gameObject;
            card.gameObject.SendMessage("OnDragEnd");
        }

        static int Items(PlayerProfileData profile)
        {
            // Adds every token, every material and the gems into one number. It only shows whether
            // the total rose, not what was gained.
            return profile.tokens.Sum(t => t.quantity) + profile.materials.Sum(t => t.quantity) + profile.gems;
        }

        [Fact]
        public void ASponsoredHeroIsTriedAfterAVideoAdAndRefusedWhenNoAdIsAvailable()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            PlayerProfileData kept = server.ProfileOf(PlayerProfile.Instance.data.pub.id);
            foreach (PlayerProfileData profile in new[] { PlayerProfile.Instance.data, kept })
            {
                // Four battles on both copies. Turning SponsoredCheck off and on again runs its
                // activation, after which the game copy must receive the same sponsored units as
                // the server.
                profile.numBattles = 4;
            }
            GameObject check = Object.FindObjectOfType<SponsoredCheck>().gameObject;
            check.SetActive(false);
            check.SetActive(true);
            RunFrames(300, true, () => PlayerProfile.Instance.data.sponsored.units.Count > 0);
            Assert.Equal(kept.sponsored.units.Select(u => u.name), PlayerProfile.Instance.data.sponsored.units.Select(u => u.name));
            // The trials are sponsored heroes still locked on the server. The test uses the first
            // two.
            string[] trials = kept.sponsored.units.Where(u => Model.Unit.FindUnit(u.name, kept).level == 0).Select(u => u.name).ToArray();
            Tap("ButtonHeroes");
            // On Android the ad path is used. The platform and adReady are static, so the finally
            // block restores them for later tests even if an assert fails.
            Application.platform = RuntimePlatform.Android;
            try
            {
                PanelProfileHeroManager panel = OpenProfile(trials[0]);
                SponsoredController sponsored = panel.panelSponsoredProfile.GetComponent<SponsoredController>();
                Assert.True(panel.panelSponsoredProfile.activeSelf);
                // After the ad the player is not left in a playing ad, the available label
                // replaces the button, and both copies must allow the hero to be equipped.
                UICamera.Click(sponsored.buttonViewAd);
                Assert.False(AdsController.IsPlaying);
                Assert.True(sponsored.labelAvailable.activeSelf);
                Assert.False(sponsored.buttonViewAd.activeSelf);
                RunFrames(300, true, () => Model.Sponsored.CanEquip(PlayerProfile.Instance.data, Lanes.Content.Parser, trials[0]));
                Assert.True(Model.Sponsored.CanEquip(kept, Lanes.Content.Parser, trials[0]));

                // With no ad ready, the second trial shows the no-video message and a disabled
                // button, and a click on it changes nothing.
                UnityEngine.Advertisements.Advertisement.adReady = false;
                OpenProfile(trials[1]);
                Assert.Equal("No video available", sponsored.labelMessage.text);
                Assert.False(sponsored.buttonViewAd.GetComponent<UIButton>().isEnabled);
                UICamera.Click(sponsored.buttonViewAd);
                RunFrames(20, true, () => false);
                Assert.False(sponsored.labelAvailable.activeSelf);
                Assert.True(sponsored.buttonViewAd.activeSelf);
            }
            finally
            {
                Application.platform = RuntimePlatform.LinuxPlayer;
                UnityEngine.Advertisements.Advertisement.adReady = true;
            }
            Tap("PanelHeader/ButtonBack");
            PanelEditTeam team = Object.FindObjectOfType<PanelEditTeam>();
            // The tried hero is dropped onto slot 1. Leaving for the inventory saves it to both
            // copies, while the refused trial stays out of both armies.
            Drag(Card(team, trials[0]), Card(team, PlayerProfile.Instance.data.armies[kept.currentArmy].heroes[1]));
            Tap("Button Inventory");
            RunFrames(100, true, () => kept.armies[kept.currentArmy].heroes[1] == trials[0]);
            Assert.Equal(trials[0], PlayerProfile.Instance.data.armies[kept.currentArmy].heroes[1]);
            foreach (PlayerProfileData profile in new[] { PlayerProfile.Instance.data, kept })
            {
                Assert.False(Model.Sponsored.CanEquip(profile, Lanes.Content.Parser, trials[1]));
                Assert.DoesNotContain(trials[1], profile.armies[profile.currentArmy].heroes);
            }
        }
    }
}
