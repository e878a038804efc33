// Stand-in for the lobby server's account linking: a Facebook or Google Play id names one profile, which a device can link to or move to.
using System.Collections.Generic;
using System.Linq;
using ServiceMessages;

namespace LanesServer
{
    public partial class GameServer
    {
        readonly Dictionary<string, string> socialLinks = new Dictionary<string, string>();

        /// <summary>The language the client last told the server (ProfileSetLanguage).</summary>
        public string LanguageOf(string deviceId)
        {
            Player player = Find(deviceId);
            return player == null ? null : player.language;
        }

        /// <summary>The public id of the profile a Facebook or Google Play id is linked to; null if none.</summary>
        public string LinkedProfile(string socialId)
        {
            lock (sync)
            {
                string id;
                return socialLinks.TryGetValue(socialId, out id) ? id : null;
            }
        }

        partial void HandleMenu(Connection c, Player player, Message m, ref bool handled)
        {
            switch (m.Type)
            {
                case "AccountLinkSocial":
                    LinkSocial(c, player, m.GetString(0), m.GetBoolean(1));
                    break;
                case "AccountUpdateSocialId":
                    Link(m.GetString(0), player);
                    Send(c, Message.Create("AccountUpdateSocialIdAnswer"));
                    break;
                default:
                    return;
            }
            handled = true;
        }

        void LinkSocial(Connection c, Player player, string socialId, bool force)
        {
            Player linked;
            lock (sync)
            {
                string id = LinkedProfile(socialId);
                linked = players.Values.FirstOrDefault(p => p != player && p.profile.pub.id == id);
            }
            if (linked == null)
            {
                Link(socialId, player);
                Send(c, Message.Create("AccountUpdateSocialIdAnswer"));
            }
            else if (!force)
            {
                Message summary = Message.Create("AccountLinkSocialProfile");
                new AccountSummary { pub = linked.profile.pub, gems = linked.profile.gems }.Serialize(summary);
                Send(c, summary);
            }
            else
            {
                lock (sync)
                {
                    players[c.deviceId] = linked;
                }
                if (!linked.profile.devices.Contains(c.deviceId))
                {
                    linked.profile.devices.Add(c.deviceId);
                }
                Store(c.deviceId, linked);
                Send(c, Message.Create("AccountLinkSocialAnswer", true));
            }
        }

        void Link(string socialId, Player player)
        {
            lock (sync)
            {
                socialLinks[socialId] = player.profile.pub.id;
            }
            Log("social id " + socialId + " linked to " + player.profile.pub.id);
        }
    }
}
