// Stand-in for the lobby's friend challenges: relays a challenge and its answers between two players, and gives both one Photon room once both are ready; a friend challenged while offline is announced to the challenger (ChallengeAvailable) once available.
using System;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using ServiceMessages;

namespace LanesServer
{
    public partial class GameServer
    {
        /// <summary>The friends challenged while offline, each with the players who challenged them.</summary>
        readonly Dictionary<string, HashSet<string>> challengeNotifications = new Dictionary<string, HashSet<string>>();

        partial void HandleBattles(Connection c, Player player, Message m, ref bool handled)
        {
            string me = player.profile.pub.id;
            switch (m.Type)
            {
                case "ChallengeRequestNotification":
                    bool isFriend = Set(friends, me).Contains(m.GetString(0));
                    if (isFriend)
                    {
                        Set(challengeNotifications, m.GetString(0)).Add(me);
                    }
                    Send(c, Message.Create("ChallengeRequestNotificationAnswer", isFriend));
                    break;
                case "FriendsSetBusy":
                    if (!m.GetBoolean(0))
                    {
                        foreach (Player challenger in Set(challengeNotifications, me).Select(ById).Where(p => p != null && ConnectionOf(p) != null))
                        {
                            Push(challenger, Message.Create("ChallengeAvailable", me));
                        }
                        challengeNotifications.Remove(me);
                    }
                    return;
                case "ChallengeBroadcast":
                    List<Player> available = Set(friends, me).Select(ById).Where(p => p != null && ConnectionOf(p) != null && !busy.Contains(p.profile.pub.id)).ToList();
                    available.ForEach(p => Push(p, Message.Create("ChallengeRequest", me, player.profile.pub.username, player.profile.pub.avatar)));
                    Send(c, Message.Create("ChallengeBroadcastAnswer", available.Count));
                    break;
                case "ChallengeBroadcastCancel":
                    foreach (string friend in Set(friends, me))
                    {
                        Push(ById(friend), Message.Create("ChallengeRequestCancel", me));
                    }
                    break;
                case "ChallengeRequest":
                    Push(ById(m.GetString(0)), Message.Create("ChallengeRequest", me, player.profile.pub.username, player.profile.pub.avatar));
                    break;
                case "ChallengeRequestAccepted":
                    Push(ById(m.GetString(0)), Message.Create("ChallengeRequestAccepted", me, player.profile.pub.username, player.profile.pub.avatar));
                    break;
                case "ChallengeRequestCancel":
                case "ChallengeRequestRejected":
                case "ChallengeRequestReady":
                    Push(ById(m.GetString(0)), Message.Create(m.Type, me));
                    break;
                case "ChallengeAssignRoom":
                    Player rival = ById(m.GetString(0));
                    if (rival == null)
                    {
                        break;
                    }
                    BattleConfig config = BattleConfigurator.CreateConfig(new[] { player.profile, rival.profile }, metacontent);
                    Message assign = Message.Create("ChallengeAssignRoom", "Challenge" + Guid.NewGuid().ToString("N"), string.Empty,
                        string.Join(";", config.SerializeAsStrings(string.Empty).Select(kv => kv.Key + "=" + kv.Value)));
                    Send(c, assign);
                    Push(rival, assign);
                    Log("challenge between " + me + " and " + rival.profile.pub.id + " assigned a room");
                    break;
                default:
                    return;
            }
            handled = true;
        }
    }
}
