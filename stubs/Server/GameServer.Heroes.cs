// Stand-in for the lobby's hero services: training and upgrades, the battle team, the wish, the sponsored heroes and the ads' reward callback that readies one, gacha boxes, the box shop and the check of in-app purchase receipts.
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using Lanes.MiniJSON;
using ServiceMessages;

namespace LanesServer
{
    public partial class GameServer
    {
        public const string ReceiptRefused = "TID_IAP_RECEIPT_REFUSED";
        public const string AdReward = "adreward";

        readonly Random gachaRandom = new Random();

        partial void HandleHeroes(Connection c, Player player, Message m, ref bool handled)
        {
            PlayerProfileData profile = player.profile;
            DateTime now = DateTime.UtcNow;
            if (RenewGuaranteedBox(profile))
            {
                Store(c.deviceId, player);
            }
            handled = true;
            switch (m.Type)
            {
                case Model.Unit.UPGRADE:
                    if (CanStartUpgrade(profile, m.GetString(0)))
                    {
                        Model.Unit.Upgrade(m.GetString(0), profile, metacontent, now);
                    }
                    break;
                case Model.Unit.IS_UPGRADE_READY:
                    bool ready = profile.unit_upgrade != null && UpgradeEnd(profile) <= now;
                    if (ready)
                    {
                        FinishUpgrade(profile);
                    }
                    Send(c, Message.Create(Model.Unit.IS_UPGRADE_READY, ready));
                    break;
                case Model.Unit.FINISH_UPGRADE:
                    bool finished = false;
                    if (profile.unit_upgrade != null)
                    {
                        int cost = Math.Max(0, Model.Unit.CostToFinishUpgrade(profile, metacontent, now));
                        finished = profile.gems >= cost;
                        if (finished)
                        {
                            profile.gems -= cost;
                            FinishUpgrade(profile);
                        }
                    }
                    Send(c, Message.Create(Model.Unit.IS_UPGRADE_READY, finished));
                    break;
                case Model.Unit.LEVEL_UP_POWERUP:
                    Model.Unit.LevelUpPowerup(m.GetString(0), profile, metacontent);
                    break;
                case Model.Unit.LEVEL_UP_AUTO:
                    Model.Unit.LevelUpAuto(m.GetString(0), profile, metacontent);
                    break;
                case Model.Unit.LEVEL_UP_MINIONS:
                    Model.Unit.LevelUpMinions(m.GetString(0), profile, metacontent);
                    break;
                case Model.Unit.LEVEL_UP_TOWERS:
                    Model.Unit.LevelUpTowers(m.GetString(0), profile, metacontent);
                    break;
                case Model.Unit.UNIT_IS_NOT_NEW:
                    Model.Unit.UnitIsNotNew(m.GetString(0), profile);
                    break;
                case Model.Sponsored.GET_NEW_SPONSORED:
                    Model.Sponsored.GetNewSponsoredHeroes(profile, metacontent);
                    break;
                case Model.Sponsored.SPONSORED_RESTORE:
                    Model.Sponsored.SpnosoredHardReset(profile);
                    break;
                case Model.Profile.SET_WISH:
                    profile.pub.wish = m.GetString(0);
                    break;
                case Model.Army.UPDATE:
                    Model.Army.OnArmyUpdate(m, profile, metacontent);
                    break;
                case Model.Army.SELECT:
                    Model.Army.OnArmySelect(m, profile);
                    break;
                case Model.Gacha.THROW:
                    GachaAnswer answer = Model.Gacha.OnGachaThrow(m.GetInt(0), metacontent, profile, gachaRandom);
                    Message reply = Message.Create(Model.Gacha.ANSWER);
                    answer.Serialize(reply);
                    Send(c, reply);
                    break;
                case Model.Gacha.PURCHASE:
                    Model.Gacha.Purchase(m.GetString(0), profile, metacontent);
                    break;
                case Model.Shop.VALIDATE_RECEIPT:
                    bool paid = IsPaid(m.GetString(1)) && metacontent.skus.ContainsKey(m.GetString(0));
                    if (paid)
                    {
                        Model.Profile.Reward(metacontent.bundles[metacontent.skus[m.GetString(0)].items], profile, metacontent);
                        profile.has_purchased = true;
                        profile.last_purchase = now;
                    }
                    Send(c, Message.Create(Model.Shop.VALIDATE_RECEIPT, paid, paid ? string.Empty : ReceiptRefused));
                    break;
                default:
                    handled = false;
                    return;
            }
            Store(c.deviceId, player);
        }

        // A video ad watched to its end, as the ad network reports it: the sid "publicId_platform_hero" readies that
        // sponsored hero, and the player's devices get the profile.
        void RewardAd(string sid)
        {
            string[] fields = sid.Split(new[] { '_' }, 3);
            KeyValuePair<string, Player> entry;
            lock (sync)
            {
                entry = players.First(kv => kv.Value.profile.pub.id == fields[0]);
            }
            Model.Sponsored.SetReadytoEquip(entry.Value.profile, metacontent, fields[2]);
            Store(entry.Key, entry.Value);
            Message loaded = Message.Create(Model.Profile.LOADED);
            entry.Value.profile.Serialize(loaded);
            foreach (Connection c in Connections().Where(c => c.deviceId == entry.Key))
            {
                Send(c, loaded);
            }
        }

        // The guaranteed box the shop offers, drawn anew when the player has none or its offer has run out.
        bool RenewGuaranteedBox(PlayerProfileData profile)
        {
            if (profile.guaranteed_box == null)
            {
                profile.guaranteed_box = new GuaranteedGacha();
            }
            return Model.Gacha.changeGuaranteedBox(profile, metacontent);
        }

        bool CanStartUpgrade(PlayerProfileData profile, string unitName)
        {
            ServiceMessages.Unit unit = Model.Unit.FindUnit(unitName, profile);
            if (profile.unit_upgrade != null || unit == null || unit.level < 1 || unit.level >= metacontent.Globals.GetInt("MAX_UNIT_LEVEL"))
            {
                return false;
            }
            Upgrade upgrade = Model.Unit.FindUpgrade(unitName, profile, metacontent);
            return upgrade != null && Model.Profile.Have(upgrade.cost, profile);
        }

        DateTime UpgradeEnd(PlayerProfileData profile)
        {
            Upgrade upgrade = Model.Unit.FindUpgrade(profile.unit_upgrade.unit, profile, metacontent);
            return profile.unit_upgrade.started.AddSeconds(upgrade.time);
        }

        void FinishUpgrade(PlayerProfileData profile)
        {
            Upgrade upgrade = Model.Unit.FindUpgrade(profile.unit_upgrade.unit, profile, metacontent);
            Model.Unit.FindUnit(profile.unit_upgrade.unit, profile).level = upgrade.level;
            Model.Profile.AddXP(upgrade.cost, profile, metacontent);
            profile.unit_upgrade = null;
        }

        static bool IsPaid(string receipt)
        {
            Dictionary<string, object> fields = Json.Deserialize(receipt ?? string.Empty) as Dictionary<string, object>;
            object payload;
            return fields != null && fields.TryGetValue("Payload", out payload) && "paid".Equals(payload);
        }
    }
}
