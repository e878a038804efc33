// Stand-in for the lobby's social services: friends, gifts, clans, clan chat and clan inbox between the profiles this server holds (kept while it runs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using ServiceMessages;
using Model;
using Credentials = Model.Clans.Credentials;

namespace LanesServer
{
    using GiftReceived = ServiceMessages.GiftReceived;

    public partial class GameServer
    {
        const int ClanCapacity = 50;

        readonly Dictionary<string, HashSet<string>> friends = new Dictionary<string, HashSet<string>>();
        readonly Dictionary<string, HashSet<string>> friendRequests = new Dictionary<string, HashSet<string>>();
        readonly Dictionary<string, HashSet<string>> blocked = new Dictionary<string, HashSet<string>>();
        readonly HashSet<string> busy = new HashSet<string>();
        readonly Dictionary<string, GiftStatus> giftStatus = new Dictionary<string, GiftStatus>();
        readonly Dictionary<string, List<GiftReceived>> giftsReceived = new Dictionary<string, List<GiftReceived>>();
        readonly Dictionary<string, Clan> clans = new Dictionary<string, Clan>();
        readonly Dictionary<string, ChatLog> clanChats = new Dictionary<string, ChatLog>();
        readonly Dictionary<string, List<ClanInboxMessage>> inboxes = new Dictionary<string, List<ClanInboxMessage>>();

        partial void HandleSocial(Connection c, Player player, Message m, ref bool handled)
        {
            lock (sync)
            {
                handled = m.Type.StartsWith("Friends") ? HandleFriends(c, player, m)
                    : m.Type.StartsWith("Gifts") ? HandleGifts(c, player, m)
                    : m.Type.StartsWith("Clan") && HandleClans(c, player, m);
            }
        }

        #region Friends

        bool HandleFriends(Connection c, Player player, Message m)
        {
            string me = player.profile.pub.id;
            string id = m.Count() > 0 ? m.GetString(0) : null;
            Player other = id != null ? ById(id) : null;
            switch (m.Type)
            {
                case "FriendsList":
                    Message list = Message.Create("FriendsListAnswer");
                    ProfileList(Set(friends, me)).Serialize(list);
                    ProfileList(Set(friendRequests, me)).Serialize(list);
                    ProfileList(Set(blocked, me)).Serialize(list);
                    List<string> busyFriends = Set(friends, me).Where(busy.Contains).ToList();
                    list.Add(busyFriends.Count);
                    busyFriends.ForEach(list.Add);
                    Send(c, list);
                    PushOnlineStatus(player);
                    break;
                case "FriendsSetBusy":
                    if (m.GetBoolean(0)) busy.Add(me); else busy.Remove(me);
                    PushOnlineStatus(player);
                    break;
                case "FriendsSearch":
                    Player found = AllPlayers().FirstOrDefault(p => p != player && string.Equals(CodeOf(p.profile.pub), id, StringComparison.OrdinalIgnoreCase));
                    Message answer = Message.Create("FriendsSearchAnswer");
                    if (found != null) Pub(found).Serialize(answer); else answer.Add(false);
                    Send(c, answer);
                    break;
                case "FriendsSearchFacebook":
                    Message facebook = Message.Create("FriendsSearchFacebookAnswer");
                    new PublicProfileList().Serialize(facebook);
                    Send(c, facebook);
                    break;
                case "FriendsRequest":
                    bool ok = other != null && other != player && !Set(friends, me).Contains(id) && !Set(blocked, id).Contains(me);
                    if (ok)
                    {
                        Set(friendRequests, id).Add(me);
                        Push(other, Message.Create("FriendsRequestReceived", me, player.profile.pub.username));
                    }
                    Send(c, ok ? Message.Create("FriendsRequestAnswer", true) : Message.Create("FriendsRequestAnswer", false, "invalid_request"));
                    break;
                case "FriendsAcceptRequest":
                    bool accepted = Set(friendRequests, me).Remove(id);
                    if (accepted)
                    {
                        Befriend(me, id);
                        Push(other, Message.Create("FriendsRefresh"));
                    }
                    Send(c, accepted ? Message.Create("FriendsAcceptRequestAnswer", true) : Message.Create("FriendsAcceptRequestAnswer", false, "invalid_request"));
                    break;
                case "FriendsDeclineRequest":
                    Set(friendRequests, me).Remove(id);
                    Send(c, Message.Create("FriendsDeclineRequestAnswer", true));
                    break;
                case "FriendsUnfriend":
                    Unfriend(me, id);
                    Push(other, Message.Create("FriendsRefresh"));
                    Send(c, Message.Create("FriendsUnfriendAnswer", true));
                    break;
                case "FriendsBlock":
                    bool block = m.GetBoolean(1);
                    bool done = other != null && other != player && (block ? Set(blocked, me).Add(id) : Set(blocked, me).Remove(id));
                    if (done)
                    {
                        if (block) Unfriend(me, id); else Befriend(me, id);
                        Push(other, Message.Create("FriendsRefresh"));
                    }
                    Send(c, done ? Message.Create("FriendsBlock", true) : Message.Create("FriendsBlock", false, "invalid_request"));
                    break;
                default:
                    return false;
            }
            return true;
        }

        void Befriend(string a, string b)
        {
            Set(friends, a).Add(b);
            Set(friends, b).Add(a);
        }

        void Unfriend(string a, string b)
        {
            Set(friends, a).Remove(b);
            Set(friends, b).Remove(a);
        }

        void Left(Connection c)
        {
            Player player = c.deviceId != null ? Find(c.deviceId) : null;
            if (player != null && ConnectionOf(player) == null)
            {
                busy.Remove(player.profile.pub.id);
                PushOnlineStatus(player);
            }
        }

        void PushOnlineStatus(Player player)
        {
            string me = player.profile.pub.id;
            foreach (string friend in Set(friends, me))
            {
                Push(ById(friend), Message.Create("FriendsOnlineStatus", me, ConnectionOf(player) != null, busy.Contains(me)));
            }
        }

        #endregion

        #region Gifts

        bool HandleGifts(Connection c, Player player, Message m)
        {
            string me = player.profile.pub.id;
            switch (m.Type)
            {
                case Model.Gifts.STATUS:
                    Message status = Message.Create(Model.Gifts.STATUS_ANSWER);
                    GiftStatusOf(me).Serialize(status);
                    Send(c, status);
                    break;
                case Model.Gifts.USER_STATUS:
                    Message user = Message.Create(Model.Gifts.USER_STATUS_ANSWER);
                    GiftStatusOf(m.GetString(0)).Serialize(user);
                    Send(c, user);
                    break;
                case Model.Gifts.FRIENDS_STATUS:
                    Message statuses = Message.Create(Model.Gifts.FRIENDS_STATUS_ANSWER);
                    new GiftStatusList { giftStatus = Set(friends, me).Select(GiftStatusOf).ToList() }.Serialize(statuses);
                    Send(c, statuses);
                    break;
                case Model.Gifts.LIST:
                    Message gifts = Message.Create(Model.Gifts.LIST_ANSWER);
                    new GiftReceivedList { gifts = GiftsOf(me).ToList() }.Serialize(gifts);
                    Send(c, gifts);
                    break;
                case Model.Gifts.REQUEST:
                    bool requested = Model.Gifts.SetRequestGift(metacontent, player.profile, GiftStatusOf(me), m.GetString(0), DateTime.UtcNow);
                    Send(c, Message.Create(Model.Gifts.REQUEST_ANSWER, requested));
                    if (requested)
                    {
                        foreach (string friend in Set(friends, me)) Push(ById(friend), Message.Create(Model.Gifts.USER_REQUEST, me));
                    }
                    break;
                case Model.Gifts.SEND:
                    string friendId = m.GetString(0);
                    string tokenId = m.GetString(1);
                    int amount = m.GetInt(2);
                    Player receiver = ById(friendId);
                    GiftStatus wanted = GiftStatusOf(friendId);
                    bool sent = receiver != null && Set(friends, me).Contains(friendId) && wanted.gift_request_received < wanted.gift_request_total
                        && Model.Gifts.CanSendGift(player.profile, tokenId, amount);
                    int received = sent ? Model.Gifts.ReceiveGift(wanted, tokenId, amount) : 0;
                    sent = received > 0;
                    if (sent)
                    {
                        Model.Gifts.SendGift(player.profile, metacontent, tokenId, received);
                        GiftsOf(friendId).Add(new GiftReceived { profile = Pub(player), token = new Token { id = tokenId, quantity = received } });
                        Push(receiver, Message.Create(Model.Gifts.RECEIVED));
                    }
                    Send(c, Message.Create(Model.Gifts.SEND_ANSWER, sent, friendId, received));
                    break;
                case Model.Gifts.CLAIM:
                    foreach (GiftReceived gift in GiftsOf(me))
                    {
                        Model.Gifts.AddGiftToProfile(player.profile, gift.token.id, gift.token.quantity);
                    }
                    GiftsOf(me).Clear();
                    Store(c.deviceId, player);
                    Send(c, Message.Create(Model.Gifts.CLAIM_ANSWER, true));
                    break;
                default:
                    return false;
            }
            return true;
        }

        GiftStatus GiftStatusOf(string id)
        {
            GiftStatus status;
            if (!giftStatus.TryGetValue(id, out status))
            {
                giftStatus[id] = status = new GiftStatus { user_id = id };
            }
            return status;
        }

        List<GiftReceived> GiftsOf(string id)
        {
            List<GiftReceived> list;
            if (!giftsReceived.TryGetValue(id, out list))
            {
                giftsReceived[id] = list = new List<GiftReceived>();
            }
            return list;
        }

        #endregion

        #region Clans

        bool HandleClans(Connection c, Player player, Message m)
        {
            string me = player.profile.pub.id;
            Clan mine = player.profile.pub.clan != null ? ClanById(player.profile.pub.clan.id) : null;
            Credentials rights = mine != null ? Model.Clans.CredentialsOf(mine, me) : Credentials.NOT_MEMBER;
            string id = m.Count() > 0 && !(m.Type == Model.Clans.CREATE_CLAN || m.Type == Model.Clans.UPDATE_INFO) ? m.GetString(0) : null;
            Player other = id != null ? ById(id) : null;
            Credentials theirs = mine != null && other != null ? Model.Clans.CredentialsOf(mine, id) : Credentials.NOT_MEMBER;
            switch (m.Type)
            {
                case Model.Clans.CREATE_CLAN:
                    ClanInfo info = new ClanInfo();
                    info.ParseFromMessage(m);
                    int cost = metacontent.Globals.GetInt("COST_CREATE_CLAN");
                    if (string.IsNullOrEmpty(info.name) || mine != null || player.profile.gems < cost)
                    {
                        Send(c, Message.Create(Model.Clans.JOIN_ANSWER, false, (int)Model.Clans.MessageResult.InvalidRequest));
                        break;
                    }
                    player.profile.gems -= cost;
                    info.id = Guid.NewGuid().ToString("N");
                    info.maxCapacity = ClanCapacity;
                    Clan created = new Clan { info = info, admin = me, created_timestamp = StringDate.String(DateTime.UtcNow) };
                    clans[info.id] = created;
                    clanChats[info.id] = new ChatLog();
                    AddMember(created, player);
                    Inbox(player, Model.Clans.INBOX_CLAN_CREATED, player);
                    break;
                case Model.Clans.LOAD_CLAN:
                    Clan loaded = ClanById(id);
                    if (loaded != null) Send(c, ClanMessage(loaded));
                    break;
                case Model.Clans.SEARCH_CLAN:
                case Model.Clans.SUGGEST_CLAN:
                    Message found = Message.Create(m.Type);
                    new ClanInfoList
                    {
                        clan_info = clans.Values.Where(k => k.info.access != Model.Clans.Access.HIDDEN && (m.Type == Model.Clans.SEARCH_CLAN
                            ? k.info.name.IndexOf(id, StringComparison.OrdinalIgnoreCase) >= 0 : k != mine && Model.Clans.hasCapacity(k))).Select(k => k.info).ToList()
                    }.Serialize(found);
                    Send(c, found);
                    break;
                case Model.Clans.JOIN:
                    Clan joined = ClanById(id);
                    bool invited = joined != null && Inbox(me).Any(i => i.msg == Model.Clans.INBOX_INVITE && i.sender.clan != null && i.sender.clan.id == id);
                    Model.Clans.MessageResult result = joined == null ? Model.Clans.MessageResult.ClanNotFound
                        : !Model.Clans.hasCapacity(joined) ? Model.Clans.MessageResult.ClanFull
                        : mine == joined ? Model.Clans.MessageResult.AlreadyInAClan
                        : joined.info.access != Model.Clans.Access.PUBLIC && !invited ? Model.Clans.MessageResult.BadCredentials
                        : Model.Clans.MessageResult.Success;
                    if (result == Model.Clans.MessageResult.Success)
                    {
                        if (mine != null) RemoveMember(mine, player, Model.Clans.INBOX_MEMBER_LEFT);
                        Inbox(me).RemoveAll(i => i.msg == Model.Clans.INBOX_INVITE && i.sender.clan != null && i.sender.clan.id == id);
                        AddMember(joined, player);
                    }
                    Send(c, Message.Create(Model.Clans.JOIN_ANSWER, result == Model.Clans.MessageResult.Success, (int)result));
                    break;
                case Model.Clans.JOIN_REQUEST:
                    Clan asked = ClanById(id);
                    if (asked != null && asked != mine)
                    {
                        foreach (PublicProfile member in asked.members) Inbox(ById(member.id), Model.Clans.INBOX_REQUEST, player);
                    }
                    break;
                case Model.Clans.JOIN_REQUEST_ACCEPTED:
                    if (rights.CanAcceptRequest() && other != null && Inbox(me).Any(i => i.msg == Model.Clans.INBOX_REQUEST && i.sender.id == id)
                        && other.profile.pub.clan == null && Model.Clans.hasCapacity(mine))
                    {
                        foreach (PublicProfile member in mine.members) Inbox(member.id).RemoveAll(i => i.msg == Model.Clans.INBOX_REQUEST && i.sender.id == id);
                        AddMember(mine, other);
                    }
                    break;
                case Model.Clans.LEAVE:
                    if (mine != null) RemoveMember(mine, player, Model.Clans.INBOX_MEMBER_LEFT);
                    break;
                case Model.Clans.INVITE:
                    if (mine != null && other != null && rights.CanSendInvites(mine.info.access) && theirs == Credentials.NOT_MEMBER)
                    {
                        Inbox(other, Model.Clans.INBOX_INVITE, player);
                    }
                    break;
                case Model.Clans.PROMOTE_PLAYER:
                case Model.Clans.DEMOTE_PLAYER:
                case Model.Clans.KICK:
                    if (!MayChange(rights, theirs, m.Type)) break;
                    if (m.Type == Model.Clans.KICK)
                    {
                        RemoveMember(mine, other, Model.Clans.INBOX_MEMBER_KICKED);
                        Inbox(other, Model.Clans.INBOX_PLAYER_KICKED, player);
                        break;
                    }
                    if (m.Type == Model.Clans.PROMOTE_PLAYER) Model.Clans.promote(mine, other.profile.pub); else Model.Clans.demote(mine, other.profile.pub);
                    SetPlayerClan(other, mine);
                    foreach (PublicProfile member in mine.members) Inbox(ById(member.id), Model.Clans.INBOX_MEMBER_CREDENTIALS, other);
                    ClanChanged(mine);
                    break;
                case Model.Clans.UPDATE_INFO:
                    ClanInfoUpdate update = new ClanInfoUpdate();
                    update.ParseFromMessage(m);
                    if (mine == null || !rights.CanEditClan() || string.IsNullOrEmpty(update.info.name)) break;
                    update.info.id = mine.info.id;
                    update.info.maxCapacity = mine.info.maxCapacity;
                    mine.info = update.info;
                    foreach (PublicProfile member in mine.members.ToList())
                    {
                        SetPlayerClan(ById(member.id), mine);
                        if ((update.flags & Model.Clans.UpdateInfo.Banner) != 0) Inbox(ById(member.id), Model.Clans.INBOX_CLAN_BANNER_UPDATE, player);
                        if ((update.flags & Model.Clans.UpdateInfo.Description) != 0) Inbox(ById(member.id), Model.Clans.INBOX_CLAN_DESCRIPTION_UPDATE, player);
                        if ((update.flags & Model.Clans.UpdateInfo.Visibility) != 0) Inbox(ById(member.id), Model.Clans.INBOX_CLAN_VISIBILITY_UPDATE, player);
                    }
                    ClanChanged(mine);
                    break;
                case Model.Clans.TERMINATE:
                    if (rights != Credentials.ADMIN) break;
                    foreach (PublicProfile member in mine.members.ToList())
                    {
                        Player left = ById(member.id);
                        SetPlayerClan(left, null);
                        Inbox(left, Model.Clans.INBOX_CLAN_TERMINATED, player);
                    }
                    clans.Remove(mine.info.id);
                    break;
                case Model.Clans.CHAT_LOG:
                    Message log = Message.Create(Model.Clans.CHAT_LOG);
                    (mine != null ? clanChats[mine.info.id] : new ChatLog()).Serialize(log);
                    Send(c, log);
                    break;
                case Model.Clans.CHAT_SPEAK:
                    if (mine == null) break;
                    ChatMessage line = new ChatMessage { timestamp = StringDate.String(DateTime.UtcNow), userId = me, text = m.GetString(0) };
                    clanChats[mine.info.id].msgs.Add(line);
                    Message said = Message.Create(Model.Clans.NEW_CHAT_MESSAGE);
                    line.Serialize(said);
                    foreach (PublicProfile member in mine.members) Push(ById(member.id), said);
                    break;
                case Model.Clans.CHAT_READ:
                    player.profile.last_chat_check = DateTime.UtcNow;
                    break;
                case Model.Clans.INBOX:
                    Message inbox = Message.Create(Model.Clans.INBOX_ANSWER, Inbox(me).Count);
                    Inbox(me).ForEach(i => InboxManager.Serialize(i, inbox));
                    Send(c, inbox);
                    break;
                case Model.Clans.INBOX_READ:
                    player.profile.last_inbox_check = DateTime.UtcNow;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Who may promote, demote or kick whom, as the clan profile's buttons offer it: the leader and co-leaders act on
        /// those below them (only the leader demotes a co-leader), promotion stops at co-leader and only members are kicked.
        /// </summary>
        static bool MayChange(Credentials actor, Credentials target, string action)
        {
            if (!actor.CanManage() || target == Credentials.ADMIN || target == Credentials.NOT_MEMBER) return false;
            if (target == Credentials.CO_ADMIN && actor != Credentials.ADMIN) return false;
            switch (action)
            {
                case Model.Clans.PROMOTE_PLAYER: return target != Credentials.CO_ADMIN;
                case Model.Clans.DEMOTE_PLAYER: return target != Credentials.MEMBER;
                default: return target == Credentials.MEMBER;
            }
        }

        Clan ClanById(string id)
        {
            Clan clan;
            return id != null && clans.TryGetValue(id, out clan) ? clan : null;
        }

        /// <summary>The clan as the lobby sends it: its members' profiles as they are now.</summary>
        Message ClanMessage(Clan clan)
        {
            clan.members = clan.members.Select(p => Pub(ById(p.id))).ToList();
            clan.info.currentCapacity = clan.members.Count;
            Message m = Message.Create(Model.Clans.LOAD_CLAN_ANSWER);
            clan.Serialize(m);
            return m;
        }

        void ClanChanged(Clan clan)
        {
            Message m = ClanMessage(clan);
            foreach (PublicProfile member in clan.members) Push(ById(member.id), m);
        }

        void AddMember(Clan clan, Player player)
        {
            foreach (PublicProfile member in clan.members) Inbox(ById(member.id), Model.Clans.INBOX_MEMBER_JOINED, player);
            clan.members.Add(player.profile.pub);
            SetPlayerClan(player, clan);
            ClanChanged(clan);
        }

        /// <summary>Takes the player out of the clan; a leaving leader hands the clan to the highest ranked member, the last one ends it.</summary>
        void RemoveMember(Clan clan, Player player, string inboxType)
        {
            string id = player.profile.pub.id;
            clan.members.RemoveAll(p => p.id == id);
            clan.co_admins.Remove(id);
            clan.elders.Remove(id);
            SetPlayerClan(player, null);
            if (clan.members.Count == 0)
            {
                clans.Remove(clan.info.id);
                return;
            }
            if (clan.admin == id)
            {
                clan.admin = clan.co_admins.Concat(clan.elders).Concat(clan.members.Select(p => p.id)).First();
                clan.co_admins.Remove(clan.admin);
                clan.elders.Remove(clan.admin);
                SetPlayerClan(ById(clan.admin), clan);
            }
            foreach (PublicProfile member in clan.members) Inbox(ById(member.id), inboxType, player);
            ClanChanged(clan);
        }

        /// <summary>Sets the clan the profile shows and tells its owner.</summary>
        void SetPlayerClan(Player player, Clan clan)
        {
            PlayerClan playerClan = clan == null ? null : new PlayerClan
            {
                id = clan.info.id,
                name = clan.info.name,
                banner = clan.info.banner,
                credentials = Model.Clans.CredentialsOf(clan, player.profile.pub.id)
            };
            player.profile.pub.clan = playerClan;
            Store(player.profile.device_id, player);
            Message m = Message.Create(Model.Clans.UPDATE_PLAYER_CLAN_INFO, playerClan != null);
            if (playerClan != null) playerClan.Serialize(m);
            Push(player, m);
        }

        List<ClanInboxMessage> Inbox(string id)
        {
            List<ClanInboxMessage> list;
            if (!inboxes.TryGetValue(id, out list))
            {
                inboxes[id] = list = new List<ClanInboxMessage>();
            }
            return list;
        }

        void Inbox(Player to, string type, Player sender)
        {
            if (to == null) return;
            ClanInboxMessage message = new ClanInboxMessage
            {
                msg = type,
                sender = Pub(sender),
                timestamp = StringDate.DBTimestampFromDateTime(DateTime.UtcNow)
            };
            Inbox(to.profile.pub.id).Add(message);
            Message m = Message.Create(Model.Clans.NEW_INBOX_MESSAGE);
            InboxManager.Serialize(message, m);
            Push(to, m);
        }

        #endregion

        #region Players

        IEnumerable<Player> AllPlayers()
        {
            string folder = Path.Combine(dataFolder, "profiles");
            if (!Directory.Exists(folder)) return Enumerable.Empty<Player>();
            return Directory.GetFiles(folder, "*.profile").Select(f => Find(Path.GetFileNameWithoutExtension(f))).Where(p => p != null).ToList();
        }

        Player ById(string id)
        {
            return AllPlayers().FirstOrDefault(p => p.profile.pub.id == id);
        }

        Connection ConnectionOf(Player player)
        {
            return player == null ? null : Connections().FirstOrDefault(c => c.deviceId == player.profile.device_id);
        }

        void Push(Player player, Message m)
        {
            Connection c = ConnectionOf(player);
            if (c != null) Send(c, m);
        }

        /// <summary>The friend code: the one the profile has, else the first eight letters of its id.</summary>
        static string CodeOf(PublicProfile pub)
        {
            return string.IsNullOrEmpty(pub.usercode) ? pub.id.Substring(0, 8).ToUpperInvariant() : pub.usercode;
        }

        /// <summary>A player's public profile as others see it, with its friend code, its unlocked heroes and whether it is online.</summary>
        PublicProfile Pub(Player player)
        {
            PublicProfile pub = player.profile.pub;
            pub.usercode = CodeOf(pub);
            pub.unlocked_heroes = player.profile.units.Where(u => u.level > 0).Select(u => u.name).ToList();
            pub.is_online = ConnectionOf(player) != null;
            return pub;
        }

        PublicProfileList ProfileList(IEnumerable<string> ids)
        {
            return new PublicProfileList { profiles = ids.Select(ById).Where(p => p != null).Select(Pub).ToList() };
        }

        static HashSet<string> Set(Dictionary<string, HashSet<string>> sets, string id)
        {
            HashSet<string> set;
            if (!sets.TryGetValue(id, out set))
            {
                sets[id] = set = new HashSet<string>();
            }
            return set;
        }

        #endregion
    }
}
