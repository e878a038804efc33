// Stand-in for the lobby server's account services and the debug panel's requests: a Facebook or Google Play id names one profile, which a device can link to, move to or leave; a profile can be reset and given a new guaranteed box.
using System.IO;
using System.Linq;
using ServiceMessages;

namespace LanesServer
{
    public partial class GameServer
    {
        /// <summary>The language the client last told the server (ProfileSetLanguage).</summary>
        public string LanguageOf(string deviceId)
        {
            Player player = Find(deviceId);
            return player == null ? null : player.language;
        }

        /// <summary>The public id of the profile a Facebook or Google Play id is linked to; null if none.</summary>
        public string LinkedProfile(string socialId)
        {
            Player player = LinkedPlayer(socialId);
            return player == null ? null : player.profile.pub.id;
        }

        // The links are kept with the profiles, a line "social id, tab, device of the profile" each; the last one counts.
        string LinksPath
        {
            get { return Path.Combine(dataFolder, "profiles", "links.tsv"); }
        }

        Player LinkedPlayer(string socialId)
        {
            string device;
            lock (sync)
            {
                device = socialId == null || !File.Exists(LinksPath) ? null : File.ReadLines(LinksPath).Select(l => l.Split('\t')).Where(l => l[0] == socialId).Select(l => l[1]).LastOrDefault();
            }
            return device == null ? null : Find(device);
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
                case "AccountLinkRestore":
                    if (player.profile.device_id != c.deviceId)
                    {
                        player.profile.devices.Remove(c.deviceId);
                        Store(player.profile.device_id, player);
                        Create(c.deviceId, player.profile.pub.username, player.language);
                    }
                    break;
                case Model.Profile.RESET:
                    Create(c.deviceId, player.profile.pub.username, player.language);
                    break;
                case Model.Gacha.GUARANTEED:
                    Model.Gacha.changeGuaranteedBox(player.profile, metacontent, false);
                    Store(c.deviceId, player);
                    break;
                default:
                    return;
            }
            handled = true;
        }

        void LinkSocial(Connection c, Player player, string socialId, bool force)
        {
            Player linked = LinkedPlayer(socialId);
            if (linked != null && linked.profile.pub.id == player.profile.pub.id)
            {
                linked = null;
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
                Directory.CreateDirectory(Path.GetDirectoryName(LinksPath));
                File.AppendAllText(LinksPath, socialId + "\t" + player.profile.device_id + "\n");
            }
            Log("social id " + socialId + " linked to " + player.profile.pub.id);
        }
    }
}
