// Stand-in for the game server's side of the Photon rooms: the profiles and content that PhotonServer's rooms read and update.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanes;
using ServiceMessages;

namespace LanesServer
{
    public partial class GameServer
    {
        Common.ContentParser coreContent;

        /// <summary>The Photon master address (host:port) that the LoginResponse's gameURLs gives.</summary>
        public string PhotonAddress { get; set; }

        public MetaContentParser MetaContent { get { return metacontent; } }

        public Common.ContentParser CoreContent
        {
            get
            {
                lock (sync)
                {
                    if (coreContent == null)
                    {
                        coreContent = new Common.ContentParser(File.ReadAllText(Path.Combine(contentFolder, "content.tsv")));
                    }
                    return coreContent;
                }
            }
        }

        /// <summary>The profile of a player known to the server, by public id; null if none.</summary>
        public PlayerProfileData ProfileOf(string publicId)
        {
            lock (sync)
            {
                Player player = players.Values.FirstOrDefault(p => p.profile.pub.id == publicId);
                return player == null ? null : player.profile;
            }
        }

        /// <summary>Keeps a profile that a battle changed, as the client's next ProfileRequest will read it.</summary>
        public void SaveProfile(PlayerProfileData profile)
        {
            KeyValuePair<string, Player> entry;
            lock (sync)
            {
                entry = players.FirstOrDefault(kv => kv.Value.profile.pub.id == profile.pub.id);
                if (entry.Value == null)
                {
                    return;
                }
                entry.Value.profile = profile;
            }
            Store(entry.Key, entry.Value);
        }
    }
}
