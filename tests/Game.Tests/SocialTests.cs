using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using game;
using Lanes.MiniJSON;
using LanesNetwork;
using LanesServer;
using UnityEngine;
using ServiceMessages;
using Xunit;
using Credentials = Model.Clans.Credentials;

namespace Game.Tests
{
    public class SocialTests : StartFixture
    {
        // The game is told it quits, as the host does at the end, so its connection doesn't outlive the test.
        public override void Dispose()
        {
            EngineLoop.BroadcastToAll("OnApplicationQuit", null);
            System.Threading.Thread.Sleep(250);
            base.Dispose();
        }

        /// <summary>A second device on the same lobby, driven at message level through the game's own network client.</summary>
        sealed class Device : IDisposable
        {
            readonly AsynchronousClient client;
            readonly List<Message> received = new List<Message>();
            public PlayerProfileData profile = new PlayerProfileData();

            public Device(GameServer server, string deviceId)
            {
                client = new AsynchronousClient(server.TcpPort, OnReceive, e => { });
                string login = Json.Serialize(new Dictionary<string, object> { { "deviceId", deviceId }, { "username", "Bee" }, { "language", "en" } });
                client.StartClient(() => Send("LoginExtended", login));
                Wait("LoginResponse");
                Send(Model.Profile.REQUEST);
                profile.ParseFromMessage(Wait(Model.Profile.LOADED));
            }

            public void Dispose()
            {
                client.ShutdownClient();
            }

            void OnReceive(byte[] bytes)
            {
                GameReply reply = (GameReply)new GameProtoSerializer().Deserialize(new MemoryStream(bytes), null, typeof(GameReply));
                lock (received) received.Add(new Message(reply));
            }

            public void Send(string type, params object[] values)
            {
                Send(Message.Create(type, values));
            }

            public void Send(Message m)
            {
                MemoryStream stream = new MemoryStream();
                new GameProtoSerializer().Serialize(stream, m.ToGameRequest());
                client.Send(stream.ToArray());
            }

            /// <summary>Runs the game's frames until a message of the type (and matching) arrives here; takes it.</summary>
            public Message Wait(string type, Func<Message, bool> match = null)
            {
                Message found = null;
                RunFrames(300, true, () =>
                {
                    lock (received) found = received.FirstOrDefault(m => m.Type == type && (match == null || match(m)));
                    return found != null;
                });
                Assert.True(found != null, "no " + type);
                lock (received) received.Remove(found);
                return found;
            }
        }

        void Until(Func<bool> condition)
        {
            RunFrames(300, true, condition);
            Assert.True(condition(), string.Join("\n", log.Skip(Math.Max(0, log.Count - 60))));
        }

        [Fact]
        public void TwoPlayersBefriendGiftJoinAClanChatAndSeeEachOthersProfiles()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            Lanes.ClientSession.instance.OnMessage += game.Add;
            Until(() => PlayerProfile.Instance.data != null && FriendsManager.Instance.FriendsLoaded);
            PlayerProfileData me = PlayerProfile.Instance.data;
            using (Device bee = new Device(server, "second-device"))
            {
                // Friends: the other finds this player by friend code and asks; the request shows on the friends
                // menu, which accepts it.
                GameObject.Find("Social").transform.Find("Friends").gameObject.SetActive(true);
                bee.Send("FriendsSearch", "NOSUCHCODE");
                Assert.Equal(1, bee.Wait("FriendsSearchAnswer").Count());
                bee.Send("FriendsSearch", me.pub.id.Substring(0, 8).ToLowerInvariant());
                PublicProfile found = new PublicProfile();
                found.ParseFromMessage(bee.Wait("FriendsSearchAnswer"));
                Assert.Equal(me.pub.id, found.id);
                bee.Send("FriendsRequest", found.id);
                Assert.True(bee.Wait("FriendsRequestAnswer").GetBoolean(0));
                PanelFriendsManager list = PanelFriendsManager.Instance;
                Until(() => list.grid_request.GetComponentsInChildren<FriendSlot>().Any(f => f.profile.id == bee.profile.pub.id));
                FriendsController.Instance.AcceptRequest(bee.profile.pub.id);
                bee.Wait("FriendsRefresh");
                Until(() => FriendsManager.Instance.IsFriend(bee.profile.pub.id) && FriendsManager.Instance.Requests.Count == 0);
                Assert.True(FriendsManager.Instance.IsFriendOnline(bee.profile.pub.id));
                bee.Send("FriendsSetBusy", true);
                Until(() => FriendsManager.Instance.IsFriendBusy(bee.profile.pub.id));

                // Gifts: this player asks for a token once (a second ask within GIFT_REQUEST_TIME is refused by the
                // menu and by the lobby), the friend sends some and the menu collects them into the profile.
                string token = Model.Gifts.TokensAllowedToRequest(Lanes.Content.Parser, me).First().id;
                int before = me.tokens.Where(t => t.id == token).Sum(t => t.quantity);
                GameWaits(Model.Gifts.STATUS_ANSWER);
                FriendsController.Instance.SetGiftRequest(token);
                Assert.True(GameWaits(Model.Gifts.REQUEST_ANSWER).GetBoolean(0));
                bee.Wait(Model.Gifts.USER_REQUEST);
                list.OnGiftRequestClick();
                Assert.False(list.panelGiftsRequest.activeSelf);
                Lanes.ClientSession.instance.Send(Model.Gifts.REQUEST, token);
                Assert.False(GameWaits(Model.Gifts.REQUEST_ANSWER).GetBoolean(0));
                Model.Gifts.AddGiftToProfile(bee.profile, token, 3);
                Message save = Message.Create(Model.Profile.SAVE);
                bee.profile.Serialize(save);
                bee.Send(save);
                bee.Send(Model.Gifts.SEND, me.pub.id, token, 2);
                Message sent = bee.Wait(Model.Gifts.SEND_ANSWER);
                Assert.True(sent.GetBoolean(0));
                Assert.Equal(2, sent.GetInt(2));
                GameWaits(Model.Gifts.RECEIVED);
                FriendsManager.Instance.NotifyRefresh();
                GameWaits(Model.Gifts.CLAIM_ANSWER);
                Assert.Equal(bee.profile.pub.id, list.panelGiftsCollect.GetComponentInChildren<GiftReceived>().name);
                Until(() => PlayerProfile.Instance.data.tokens.Where(t => t.id == token).Sum(t => t.quantity) == before + 2);
                me = PlayerProfile.Instance.data;

                // Clans: the editor refuses an empty name, then creates the clan for its gems; the friend is invited
                // through the menus' events.
                me.gems = 1000;
                PlayerProfile.Instance.Save();
                DynamicPanelsController.Instance.showClanCreate(string.Empty);
                ClanEditInfo editor = DynamicPanelsController.Instance.panelClanEdit.GetComponent<ClanEditInfo>();
                editor.createClan();
                Assert.True(editor.gameObject.activeSelf);
                DynamicPanelsController.Instance.showClanCreate("Titans");
                editor.createClan();
                Until(() => ClanManager.Instance.clan_loaded);
                ServiceMessages.Clan clan = ClanManager.Instance.clan;
                Assert.Equal("Titans", clan.info.name);
                Assert.Equal(Credentials.ADMIN, me.pub.clan.credentials);
                Assert.Equal(1000 - Lanes.Content.Parser.Globals.GetInt("COST_CREATE_CLAN"), me.gems);
                Assert.False(DynamicPanelsController.IsLoading);

                Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_INVITE, bee.profile.pub.id);
                Assert.True(ClanManager.Instance.recentActiviy("invite" + bee.profile.pub.id));
                uint offset = 0;
                ClanInboxMessage invite = InboxManager.Parse(bee.Wait(Model.Clans.NEW_INBOX_MESSAGE), ref offset);
                Assert.Equal(Model.Clans.INBOX_INVITE, invite.msg);
                Assert.Equal(clan.info.id, invite.sender.clan.id);
                bee.Send(Model.Clans.JOIN, clan.info.id);
                Assert.True(bee.Wait(Model.Clans.JOIN_ANSWER).GetBoolean(0));
                Until(() => ClanManager.Instance.clan.members.Count == 2);
                Assert.Contains(InboxManager.Instance.Messages, m => m.msg == Model.Clans.INBOX_MEMBER_JOINED && m.sender.id == bee.profile.pub.id);

                // Chat: lines reach every member.
                bee.Send(Model.Clans.CHAT_SPEAK, "hello");
                Until(() => ClanChatManager.Instance.Messages != null && ClanChatManager.Instance.Messages.msgs.Any(l => l.text == "hello"));
                ClanChatManager.Instance.Speak("welcome");
                ChatMessage line = new ChatMessage();
                line.ParseFromMessage(bee.Wait(Model.Clans.NEW_CHAT_MESSAGE, m => m.GetString(2) == "welcome"));
                Assert.Equal(me.pub.id, line.userId);

                // Roles, on the friend's profile as the leader views it: a member may be promoted or kicked, an elder
                // promoted or demoted; the lobby refuses an elder's kick of the leader and the kick of an elder.
                PublicProfile friend = FriendsManager.Instance.Friends.Single(p => p.id == bee.profile.pub.id);
                DynamicPanelsController.Instance.showPlayerProfile(friend);
                ClanInfoPlayerProfile roles = DynamicPanelsController.Instance.panelFriendProfile.GetComponent<ClanInfoPlayerProfile>();
                Func<string[]> offered = () => roles.buttons.Where(b => b.gameObject.activeSelf).Select(b => b.name).ToArray();
                Assert.Equal("Bee", DynamicPanelsController.Instance.panelFriendProfile.GetComponent<FillProfileFields>().labelName.text);
                Assert.Equal(new[] { "ButtonPromote", "ButtonKick" }, offered());
                roles.Promote();
                Assert.Equal(new[] { "ButtonPromote", "ButtonDemote" }, offered());
                PlayerClan beeClan = new PlayerClan();
                uint clanOffset = 1;
                beeClan.ParseFromMessage(bee.Wait(Model.Clans.UPDATE_PLAYER_CLAN_INFO, m => m.GetBoolean(0) && m.GetInt(4) == (int)Credentials.ELDER), ref clanOffset);
                Assert.Equal(clan.info.id, beeClan.id);
                bee.Send(Model.Clans.KICK, me.pub.id);
                Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_KICK, bee.profile.pub.id);
                roles.Demote();
                Assert.Equal(new[] { "ButtonPromote", "ButtonKick" }, offered());
                Until(() => ClanManager.Instance.clan.elders.Count == 0 && ClanManager.Instance.clan.members.Count == 2);
                roles.Kick();
                DynamicPanelsController.Instance.confirmationPopup.GetComponent<ConfirmationPopup>().ClickAccept();
                Until(() => ClanManager.Instance.clan.members.Count == 1);
                Assert.False(bee.Wait(Model.Clans.UPDATE_PLAYER_CLAN_INFO, m => !m.GetBoolean(0)).GetBoolean(0));

                // The kicked friend asks to join again; the leader accepts the request on the profile.
                bee.Send(Model.Clans.JOIN_REQUEST, clan.info.id);
                Until(() => ClanManager.Instance.isPlayerRequestingJoining(friend));
                DynamicPanelsController.Instance.showPlayerProfile(friend);
                Assert.Equal(new[] { "ButtonAcceptRequest" }, offered());
                roles.AcceptRequest();
                Until(() => ClanManager.Instance.clan.members.Count == 2);
                DynamicPanelsController.Instance.panelFriendProfile.SetActive(false);

                // Edit (description and visibility), then disband, on the editor.
                DynamicPanelsController.Instance.showClanEdit(ClanManager.Instance.clan);
                editor.clan_description.GetComponent<UIInput>().value = "We win";
                editor.changeTypeOfClanForward();
                editor.updateClan();
                Until(() => InboxManager.Instance.Messages.Any(m => m.msg == Model.Clans.INBOX_CLAN_VISIBILITY_UPDATE));
                Assert.Contains(InboxManager.Instance.Messages, m => m.msg == Model.Clans.INBOX_CLAN_DESCRIPTION_UPDATE);
                Assert.Equal(new object[] { "We win", Model.Clans.Access.PRIVATE }, new object[] { ClanManager.Instance.clan.info.desc, ClanManager.Instance.clan.info.access });
                bool left = false;
                Action onLeft = () => left = true;
                Messenger.AddListener(MessengerEventsEnum.CLAN_YOU_LEFT, onLeft);
                try
                {
                    DynamicPanelsController.Instance.showClanEdit(ClanManager.Instance.clan);
                    editor.TerminateClan();
                    Until(() => left);
                }
                finally
                {
                    Messenger.RemoveListener(MessengerEventsEnum.CLAN_YOU_LEFT, onLeft);
                }
                Assert.Null(ClanManager.Instance.clan);
                Assert.Null(PlayerProfile.Instance.data.pub.clan);
                Assert.False(bee.Wait(Model.Clans.UPDATE_PLAYER_CLAN_INFO, m => !m.GetBoolean(0)).GetBoolean(0));

                // Profiles: this player changes name (too short a name is refused), avatar and flag on the profile
                // panel; the friend sees them.
                UserProfileController panel = GameObject.Find("Social").transform.Find("PanelUserProfile").GetComponent<UserProfileController>();
                panel.OnShowProfile();
                UIInput name = panel.editableUserNameLabel.GetComponent<UIInput>();
                string oldName = me.pub.username;
                name.value = "Re";
                panel.SetPlayerName();
                Assert.Equal(oldName, me.pub.username);
                name.value = "Renamed";
                panel.SetPlayerName();
                panel.SetAvatar("avatar_2");
                panel.SetFlag("FR", null);
                Lanes.ClientSession.instance.Send(Model.Profile.FLUSH);
                GameWaits(Model.Profile.FLUSH);
                bee.Send("FriendsList");
                PublicProfileList seen = new PublicProfileList();
                seen.ParseFromMessage(bee.Wait("FriendsListAnswer"));
                PublicProfile mine = seen.profiles.Single();
                Assert.Equal(new[] { "Renamed", "avatar_2", "FR" }, new[] { mine.username, mine.avatar, mine.flag });
                Assert.Equal(bee.profile.pub.username, FriendsManager.Instance.Friends.Single().username);

                // Blocked and unblocked from the friends menu.
                FriendsController.Instance.SetBlocked(bee.profile.pub.id, true);
                Until(() => FriendsManager.Instance.IsBlocked(bee.profile.pub.id) && !FriendsManager.Instance.IsFriend(bee.profile.pub.id));
                FriendsController.Instance.SetBlocked(bee.profile.pub.id, false);
                Until(() => FriendsManager.Instance.IsFriend(bee.profile.pub.id) && !FriendsManager.Instance.IsBlocked(bee.profile.pub.id));

                // Paging: the list shows five rows a page, requests first, then friends.
                FriendsManager.Instance.Requests.Add(new PublicProfile { id = "asker", username = "Asker" });
                for (int i = 0; i < 7; i++) FriendsManager.Instance.Friends.Add(new PublicProfile { id = "friend" + i, username = "Friend" + i });
                Func<int[]> shown = () => new[] { list.grid_request, list.grid_friends }.Select(g => g.GetComponentsInChildren<FriendSlot>().Length).ToArray();
                FriendsManager.Instance.NotifyRefresh();
                RunFrames(2, true, () => false);
                Assert.Equal(new[] { 1, 4 }, shown());
                Assert.True(list.NextPageEnabled);
                list.NextPage();
                RunFrames(2, true, () => false);
                Assert.Equal(new[] { 0, 4 }, shown());
                Assert.False(list.NextPageEnabled);
                Assert.True(list.PrevPageEnabled);
            }
        }

        [Fact]
        public void GiftRequestsWaitTheirTimeAndReceivedTokensStopAtTheAskedTotal()
        {
            Lanes.MetaContentParser content = new Lanes.MetaContentParser();
            content.ParseContent(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "metagamecontent.tsv")));
            DateTime now = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            GiftStatus status = new GiftStatus { gift_request = "x", last_gift_request = now };
            int wait = content.Globals.GetInt("GIFT_REQUEST_TIME");

            Assert.False(Model.Gifts.CanRequestGift(content, status, now.AddSeconds(wait - 1)));
            Assert.True(Model.Gifts.CanRequestGift(content, status, now.AddSeconds(wait)));
            Assert.True(Model.Gifts.CanRequestGift(content, new GiftStatus(), now));

            status.gift_request_total = 5;
            Assert.Equal(0, Model.Gifts.ReceiveGift(status, "y", 3));
            Assert.Equal(3, Model.Gifts.ReceiveGift(status, "x", 3));
            Model.Gifts.ReceiveGift(status, "x", 3);
            Assert.Equal(5, status.gift_request_received);
        }

        [Fact]
        public void ClanRolesRiseFromMemberToCoLeaderAndOnlyLeadersManageOrEdit()
        {
            ServiceMessages.Clan clan = new ServiceMessages.Clan { admin = "lead" };
            PublicProfile member = new PublicProfile { id = "m" };
            clan.members.Add(member);

            Assert.True(Model.Clans.promote(clan, member));
            Assert.Equal(Credentials.ELDER, Model.Clans.getUserCredentials(clan, member));
            Assert.True(Model.Clans.promote(clan, member));
            Assert.Equal(Credentials.CO_ADMIN, Model.Clans.getUserCredentials(clan, member));
            Assert.False(Model.Clans.promote(clan, member));
            Assert.False(Model.Clans.promote(clan, new PublicProfile { id = "lead" }));
            Assert.True(Model.Clans.demote(clan, member));
            Assert.True(Model.Clans.demote(clan, member));
            Assert.False(Model.Clans.demote(clan, member));
            Assert.Equal(Credentials.MEMBER, Model.Clans.getUserCredentials(clan, member));

            Assert.Equal(new[] { true, true, false, false }, new[] { Credentials.ADMIN, Credentials.CO_ADMIN, Credentials.ELDER, Credentials.MEMBER }.Select(Model.CredentialsUtils.CanManage));
            Assert.Equal(new[] { true, false }, new[] { Credentials.ADMIN, Credentials.CO_ADMIN }.Select(Model.CredentialsUtils.CanEditClan));
            Assert.True(Model.CredentialsUtils.CanSendInvites(Credentials.MEMBER, Model.Clans.Access.PUBLIC));
            Assert.False(Model.CredentialsUtils.CanSendInvites(Credentials.MEMBER, Model.Clans.Access.PRIVATE));
            Assert.True(Model.CredentialsUtils.CanSendInvites(Credentials.ELDER, Model.Clans.Access.PRIVATE));
        }
    }
}
