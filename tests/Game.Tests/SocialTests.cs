/*
 * UI-level tests of the friends, gifts, clans and profile menus, plus two tests of the model rules
 * alone. Each UI scenario starts a local server, brings the game to its main menu with the base
 * fixture, and opens a Device: a second client that logs in on the server's TCP port, loads its
 * profile and then trades protobuf messages, queuing each reply until Wait takes it. The game is
 * driven by Tap, which clicks a widget that must be on screen and runs a few frames, and by Until,
 * which runs frames until a condition holds. Wait and Until both advance the game's frames while
 * polling, so the device's replies and the game's reactions progress together. Server profiles are
 * also edited directly through ProfileOf, for example to give gems.
 */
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
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class SocialTests : StartFixture
    {
        // The game is told it quits, as the host does at the end, so its connection doesn't outlive the test.
        public override void Dispose()
        {
            // The quit broadcast is sent before base.Dispose, and the pause gives it time before
            // the fixture tears down.
            EngineLoop.BroadcastToAll("OnApplicationQuit", null);
            System.Threading.Thread.Sleep(250);
            base.Dispose();
        }

        /// <summary>A second device on the same lobby, driven at message level through the game's own network client.</summary>
        sealed class Device : IDisposable
        {
            readonly AsynchronousClient client;
            /// <summary>
            /// Filled by OnReceive from the client's callback and read by Wait, so both sides take
            /// the lock.
            /// </summary>
            readonly List<Message> received = new List<Message>();
            /// <summary>
            /// Set from the profile the server sends at login; the tests match rows and codes by
            /// its pub id and usercode.
            /// </summary>
            public PlayerProfileData profile = new PlayerProfileData();

            public Device(GameServer server, string deviceId)
            {
                // Connection errors are ignored here; a missing reply shows up as a failed Wait
                // instead.
                client = new AsynchronousClient(server.TcpPort, OnReceive, e => { });
                string login = Json.Serialize(new Dictionary<string, object> { { "deviceId", deviceId }, { "username", "Bee" }, { "language", "en" } });
                // Login is sent from the start callback, once the connection is up.
                client.StartClient(() => Send("LoginExtended", login));
                // The constructor blocks until the login answer, then loads the profile, so a new
                // Device is ready to send.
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
                // Replies arrive as serialized GameReply bytes and are wrapped as Messages for
                // type matching.
                GameReply reply = (GameReply)new GameProtoSerializer().Deserialize(new MemoryStream(bytes), null, typeof(GameReply));
                lock (received) received.Add(new Message(reply));
            }

            public void Send(string type, params object[] values)
            {
                Send(Message.Create(type, values));
            }

            public void Send(Message m)
            {
                // Each request is serialized to its own buffer and sent as one byte array.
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
                    // The oldest matching message is taken, so repeated Waits for one type get
                    // replies in arrival order; others stay queued.
                    lock (received) found = received.FirstOrDefault(m => m.Type == type && (match == null || match(m)));
                    return found != null;
                });
                // After 300 frames without a match the test fails naming the type.
                Assert.True(found != null, "no " + type);
                // Removing it lets a later Wait for the same type find the next reply, not this
                // one.
                lock (received) received.Remove(found);
                return found;
            }
        }

        void Until(Func<bool> condition)
        {
            RunFrames(300, true, condition);
            // The condition is checked again because RunFrames can stop at its frame cap; on
            // failure the last 60 log entries explain why.
            Assert.True(condition(), string.Join("\n", log.Skip(Math.Max(0, log.Count - 60))));
        }

        /// <summary>A player's tap on what the screen shows at path under parent, and the frames the menu takes to answer.</summary>
        static GameObject Tap(GameObject parent, string path)
        {
            Transform found = parent.transform.Find(path);
            // A widget that exists but is hidden fails here, as a player could not tap it.
            Assert.True(found != null && found.gameObject.activeInHierarchy, path + " is not on the screen");
            UICamera.Click(found.gameObject);
            // The condition is never true, so all 5 frames always run.
            RunFrames(5, true, () => false);
            return found.gameObject;
        }

        static FriendSlot Row(GameObject grid, Device player)
        {
            // Rows are matched by profile id; null when the player has no row in that grid.
            return grid.GetComponentsInChildren<FriendSlot>().FirstOrDefault(f => f.profile.id == player.profile.pub.id);
        }

        /// <summary>On the friends menu: types the friend code of player and taps search; returns the row found.</summary>
        FriendSlot Search(Device player)
        {
            Tap("ButtonSearch");
            PanelSearchFriendsManager search = Object.FindObjectOfType<PanelSearchFriendsManager>();
            // The code is typed in lower case, so the search is expected to match it regardless of
            // case.
            search.GetComponentInChildren<UIInput>().value = player.profile.pub.usercode.ToLowerInvariant();
            Tap("ButtonSearchCode");
            Until(() => Row(search.grid, player) != null);
            return Row(search.grid, player);
        }

        /// <summary>The other player asks this one for friendship; the friends menu's row accepts it.</summary>
        void Befriend(Device player)
        {
            // The device asks by this game's player id, and the server must accept the request.
            player.Send("FriendsRequest", PlayerProfile.Instance.data.pub.id);
            Assert.True(player.Wait("FriendsRequestAnswer").GetBoolean(0));
            PanelFriendsManager list = PanelFriendsManager.Instance;
            Until(() => Row(list.grid_request, player) != null);
            // The row appears in the requests grid and moves to the friends grid once accepted.
            Tap(Row(list.grid_request, player).gameObject, "PanelRequest/ButtonAccept");
            Until(() => Row(list.grid_friends, player) != null);
        }

        /// <summary>From the Clans tab: the create button, the name popup and the editor's create button.</summary>
        PanelClanManager CreateClan(string name)
        {
            Tap("ButtonClans");
            PanelClanManager clans = Object.FindObjectOfType<PanelClanManager>();
            Tap(clans.panelNoClan, "ContainerSuggested/ButtonCreateClan");
            clans.panelNoClan.GetComponentInChildren<UIInput>().value = name;
            Tap(clans.panelNoClan, "ContainerCreated/ButtonAccept");
            ClanEditInfo editor = DynamicPanelsController.Instance.panelClanEdit.GetComponent<ClanEditInfo>();
            // The name typed in the popup must reach the editor before creation.
            Assert.Equal(name, editor.clan_name.text);
            Tap(editor.gameObject, "ContainerEdit/ButtonCreate");
            // Creation counts as done only when the clan is loaded under this name and its panel
            // shows.
            Until(() => ClanManager.Instance.clan_loaded && ClanManager.Instance.clan.info.name == name && clans.panelClan.activeSelf);
            return clans;
        }

        /// <summary>The other player creates a clan of this name; returns its id.</summary>
        static string CreateClan(GameServer server, Device player, string name)
        {
            // Gems are set on the server profile so the clan creation can be paid.
            server.ProfileOf(player.profile.pub.id).gems = 1000;
            Message create = Message.Create(Model.Clans.CREATE_CLAN);
            // The clan info is serialized into the message after its type.
            new ClanInfo { name = name }.Serialize(create);
            player.Send(create);
            // Only an update whose first value is true counts as the clan being joined.
            player.Wait(Model.Clans.UPDATE_PLAYER_CLAN_INFO, m => m.GetBoolean(0));
            return server.ProfileOf(player.profile.pub.id).pub.clan.id;
        }

        static int Tokens(PlayerProfileData profile, string token)
        {
            // Sums every entry of that token id; 0 when the profile holds none.
            return profile.tokens.Where(t => t.id == token).Sum(t => t.quantity);
        }

        [Fact]
        public void AFriendIsFoundByCodeAskedAndThenBlockedUnblockedAndRemovedFromTheFriendsMenu()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            string me = PlayerProfile.Instance.data.pub.id;
            using (Device bee = new Device(server, "second-device"))
            {
                Tap("Button Friends");
                FriendsContainerHelp help = Object.FindObjectOfType<FriendsContainerHelp>();
                Until(() => help.container.activeSelf);
                // With no friends the help text shows this player's own code, and the search view
                // shows it in shorter form.
                Assert.Equal("No friends yet. Your ID: " + PlayerProfile.Instance.data.pub.usercode, help.title.text);
                Tap("ButtonSearch");
                Assert.Equal("ID: " + PlayerProfile.Instance.data.pub.usercode, help.title.text);
                PanelSearchFriendsManager search = Object.FindObjectOfType<PanelSearchFriendsManager>();
                // A code no player holds must show the no-results text and list no rows.
                search.GetComponentInChildren<UIInput>().value = "NOSUCHCODE";
                Tap("ButtonSearchCode");
                Until(() => help.container.activeSelf);
                Assert.Equal("No results", help.title.text);
                Assert.Empty(search.grid.GetComponentsInChildren<FriendSlot>());

                // The search row's add button sends the request; the device accepts it as the
                // other side.
                Tap(Search(bee).gameObject, "PanelFriend/ButtonAddFriend");
                bee.Wait("FriendsRequestReceived");
                bee.Send("FriendsAcceptRequest", me);
                Assert.True(bee.Wait("FriendsAcceptRequestAnswer").GetBoolean(0));
                Tap("ButtonFriends");
                PanelFriendsManager list = PanelFriendsManager.Instance;
                Until(() => Row(list.grid_friends, bee) != null);

                Tap(Row(list.grid_friends, bee).gameObject, "ButtonProfile");
                Tap("ButtonBlock");
                // Blocking must both move the row to the blocked grid and mark the id blocked.
                Until(() => Row(list.grid_blocked, bee) != null && FriendsManager.Instance.IsBlocked(bee.profile.pub.id));
                Tap(Row(list.grid_blocked, bee).gameObject, "PanelBlocked/ButtonUnblock");
                // Unblocking a former friend returns the row to the friends grid.
                Until(() => Row(list.grid_friends, bee) != null && FriendsManager.Instance.IsFriend(bee.profile.pub.id));
                Tap(Row(list.grid_friends, bee).gameObject, "ButtonProfile");
                Tap("ButtonUnfriend");
                // Unfriending must also clear the friendship on the server, checked from the
                // device's own friends list.
                Until(() => !FriendsManager.Instance.IsFriend(bee.profile.pub.id) && Row(list.grid_friends, bee) == null);
                bee.Send("FriendsList");
                PublicProfileList friends = new PublicProfileList();
                friends.ParseFromMessage(bee.Wait("FriendsListAnswer"));
                Assert.Empty(friends.profiles);

                // The lobby answers from what it holds: no request to accept, no such player to block.
                bee.Send("FriendsAcceptRequest", me);
                Assert.False(bee.Wait("FriendsAcceptRequestAnswer").GetBoolean(0));
                bee.Send("FriendsBlock", "nobody", true);
                Assert.False(bee.Wait("FriendsBlock").GetBoolean(0));
            }
        }

        [Fact]
        public void AGiftIsAskedForOnTheFriendsMenuCollectedWithItsSendersNameAndSentFromAFriendsRow()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            string me = PlayerProfile.Instance.data.pub.id;
            using (Device bee = new Device(server, "second-device"))
            {
                Tap("Button Friends");
                Befriend(bee);
                PanelFriendsManager list = PanelFriendsManager.Instance;
                // The first token this player may request; its count is checked after the gift
                // arrives.
                string token = Model.Gifts.TokensAllowedToRequest(Lanes.Content.Parser, PlayerProfile.Instance.data).First().id;
                int before = Tokens(PlayerProfile.Instance.data, token);
                // The request button appears only after the friendship, so the test waits for it.
                Until(() => list.buttonGiftRequest.gameObject.activeInHierarchy);
                Tap("ButtonGiftRequest");
                // Choosing a token closes the panel at once and the request reaches the device.
                Tap(list.panelGiftsRequest, "Grid/" + token);
                Assert.False(list.panelGiftsRequest.activeSelf);
                bee.Wait(Model.Gifts.USER_REQUEST);
                // The device gets 3 tokens on the server and sends 2, so the received count is 2,
                // not 3.
                Model.Gifts.AddGiftToProfile(server.ProfileOf(bee.profile.pub.id), token, 3);
                bee.Send(Model.Gifts.SEND, me, token, 2);
                Assert.True(bee.Wait(Model.Gifts.SEND_ANSWER).GetBoolean(0));

                // The menu collects what was received as it opens.
                Tap("Button War Lobby");
                Tap("Button Friends");
                Until(() => list.panelGiftsCollect.GetComponentInChildren<GiftReceived>() != null);
                GiftReceived gift = list.panelGiftsCollect.GetComponentInChildren<GiftReceived>();
                // The collected gift shows the sender's username and the quantity as x2.
                Assert.Equal(new[] { "Bee", "x2" }, new[] { gift.labelName.text, gift.labelValue.text });
                Until(() => Tokens(PlayerProfile.Instance.data, token) == before + 2);

                // The friend asks for a token; two taps on its row send this player's one after the row's delay.
                string wanted = Model.Gifts.TokensAllowedToRequest(Lanes.Content.Parser, bee.profile).Last().id;
                bee.Send(Model.Gifts.REQUEST, wanted);
                Assert.True(bee.Wait(Model.Gifts.REQUEST_ANSWER).GetBoolean(0));
                // The token is added on the server and in the local profile, so both sides see
                // that this player holds one to send.
                Model.Gifts.AddGiftToProfile(server.ProfileOf(me), wanted, 1);
                Model.Gifts.AddGiftToProfile(PlayerProfile.Instance.data, wanted, 1);
                FriendSlot row = Row(list.grid_friends, bee);
                // The row learns of the request only through its gift status, so the test waits
                // for it.
                Until(() => row.giftStatus != null && row.giftStatus.gift_request == wanted);
                Tap(row.gameObject, "PanelFriend/ButtonSendGift");
                Tap(row.gameObject, "PanelFriend/ButtonSendGift");
                bee.Wait(Model.Gifts.RECEIVED);
                bee.Send(Model.Gifts.STATUS);
                GiftStatus status = new GiftStatus();
                status.ParseFromMessage(bee.Wait(Model.Gifts.STATUS_ANSWER));
                // The device's status counts exactly one received, from the single token held.
                Assert.Equal(1, status.gift_request_received);

                // The friend's device leaves: its row turns offline.
                Assert.True(Row(list.grid_friends, bee).ImageOnline.activeSelf);
                // Closing the device's connection is what the row must show as offline.
                bee.Dispose();
                // The row must stay in the friends grid while switching to offline.
                Until(() => Row(list.grid_friends, bee) != null && Row(list.grid_friends, bee).ImageOffline.activeSelf);
            }
        }

        [Fact]
        public void AClanInvitationIsAcceptedOnTheInvitersProfileThenTheClanIsLeftAndANewOneCreatedOnTheClansTab()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            string me = PlayerProfile.Instance.data.pub.id;
            using (Device bee = new Device(server, "second-device"))
            {
                // The device creates the clan and then invites this player; the invitation lands
                // in the inbox.
                CreateClan(server, bee, "Bees");
                bee.Send(Model.Clans.INVITE, me);
                Until(() => InboxManager.Instance.Messages.Any(m => m.msg == Model.Clans.INBOX_INVITE));

                // The inviter's profile, found by code: its clan banner opens the clan, whose member row opens the
                // profile again, now with the invitation to accept.
                Tap("Button Friends");
                Tap(Search(bee).gameObject, "ButtonProfile");
                GameObject profile = DynamicPanelsController.Instance.panelFriendProfile;
                Tap(profile, "Clan/ClanBanner");
                GameObject clan = DynamicPanelsController.Instance.panelFriendClan;
                Until(() => clan.GetComponentInChildren<SlotClanMember>() != null);
                // Clicked without Tap, so no frames run between this click and the tap below.
                UICamera.Click(clan.GetComponentInChildren<SlotClanMember>().gameObject);
                Tap(profile, "ClanButtons/ButtonAcceptInvitation");
                // Accepting the invitation must load the inviter's clan.
                Until(() => ClanManager.Instance.clan_loaded && ClanManager.Instance.clan.info.name == "Bees");

                // The clan's header leaves it, once the popup is accepted.
                Tap("Button War Lobby");
                Tap("ButtonClans");
                PanelClanManager clans = Object.FindObjectOfType<PanelClanManager>();
                Until(() => clans.panelClan.activeSelf);
                Tap(clans.panelClan, "Header/ButtonLeave");
                // Leaving takes effect only after the confirmation popup's accept.
                Tap(DynamicPanelsController.Instance.confirmationPopup, "ButtonAccept");
                // After leaving, the profile has no clan and the tab shows the no-clan panel.
                Until(() => PlayerProfile.Instance.data.pub.clan == null && clans.panelNoClan.activeSelf);

                // Gems are set locally and on the server so both agree the player can pay.
                PlayerProfile.Instance.data.gems = server.ProfileOf(me).gems = 1000;
                CreateClan("Titans");
                Assert.Equal("Titans", clans.panelClan.GetComponentInChildren<SlotHeaderClanInfo>().clan_name.text);
                // The server charges the content's creation cost from the 1000 gems.
                Assert.Equal(1000 - Lanes.Content.Parser.Globals.GetInt("COST_CREATE_CLAN"), server.ProfileOf(me).gems);

                // The friend joins; its member row opens its profile, which promotes it.
                bee.Send(Model.Clans.JOIN, ClanManager.Instance.clan.info.id);
                Assert.True(bee.Wait(Model.Clans.JOIN_ANSWER).GetBoolean(0));
                // Member rows are named by player id, so the device's row is found by path.
                Until(() => clans.panelClan.transform.Find("Members/Grid/" + bee.profile.pub.id) != null);
                Tap(clans.panelClan, "Members/Grid/" + bee.profile.pub.id);
                Tap(profile, "ClanButtons/ButtonPromote");
                PlayerClan beeClan = new PlayerClan();
                uint offset = 1;
                // Parsing starts at index 1, after the leading boolean, and only an update with
                // ELDER at index 4 counts as the promotion.
                beeClan.ParseFromMessage(bee.Wait(Model.Clans.UPDATE_PLAYER_CLAN_INFO, m => m.GetBoolean(0) && m.GetInt(4) == (int)Credentials.ELDER), ref offset);
                Assert.Equal("Titans", beeClan.name);
            }
        }

        [Fact]
        public void AClanAnotherPlayerCreatedIsFoundByNameOnTheClansTabAndJoinedFromItsRow()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            using (Device bee = new Device(server, "second-device"))
            {
                string id = CreateClan(server, bee, "Bees");

                Tap("ButtonClans");
                Tap(Object.FindObjectOfType<PanelClanManager>().panelNoClan, "ContainerSuggested/ButtonSearchClan");
                GameObject search = DynamicPanelsController.Instance.panelClanSearch;
                // Suggested as the search opens; a name that no clan holds lists none.
                Until(() => search.transform.Find("Grid/" + id) != null);
                search.GetComponentInChildren<UIInput>().value = "ants";
                Tap(search, "ButtonSearch");
                // An unmatched name must empty the grid of clan rows.
                Until(() => search.GetComponentInChildren<SlotClan>() == null);
                // A lower-case prefix of the name must find the clan again.
                search.GetComponentInChildren<UIInput>().value = "bee";
                Tap(search, "ButtonSearch");
                Until(() => search.transform.Find("Grid/" + id) != null);
                Tap(search, "Grid/" + id + "/ButtonJoin");
                // Joining from the row must load that clan with both players as members.
                Until(() => ClanManager.Instance.clan_loaded && ClanManager.Instance.clan.info.id == id && ClanManager.Instance.clan.members.Count == 2);
            }
        }

        [Fact]
        public void ALineTypedInTheClanChatReachesTheClanAndTheInboxListsItsEntries()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            // Gems are set locally and on the server so the clan can be created through the menu.
            PlayerProfile.Instance.data.gems = server.ProfileOf(PlayerProfile.Instance.data.pub.id).gems = 1000;
            using (Device bee = new Device(server, "second-device"))
            {
                // The true argument finds the chat panel even while it is inactive.
                PanelClanChat chat = CreateClan("Titans").panelClan.GetComponentInChildren<PanelClanChat>(true);
                bee.Send(Model.Clans.JOIN, ClanManager.Instance.clan.info.id);
                Assert.True(bee.Wait(Model.Clans.JOIN_ANSWER).GetBoolean(0));
                // The chat shows only once the clan has a second member.
                Until(() => chat.chat.gameObject.activeInHierarchy);
                Func<GameObject, string[]> lines = grid => grid.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();

                chat.input.value = "welcome";
                Tap(chat.gameObject, "ContainerInput/ButtonSend");
                // Sending clears the input, and the line reaches the other member.
                Assert.Equal(string.Empty, chat.input.value);
                ChatMessage said = new ChatMessage();
                said.ParseFromMessage(bee.Wait(Model.Clans.NEW_CHAT_MESSAGE));
                Assert.Equal("welcome", said.text);
                bee.Send(Model.Clans.CHAT_SPEAK, "hello");
                // Lines from both members appear in the order they were spoken.
                Until(() => lines(chat.chat.grid.gameObject).SequenceEqual(new[] { "welcome", "hello" }));

                Tap(chat.gameObject, "ButtonInbox");
                // The inbox replaces the chat view.
                Assert.False(chat.chat.gameObject.activeSelf);
                // Inbox entries are named by their message type: the clan's creation first, then
                // the join.
                Assert.Equal(new[] { Model.Clans.INBOX_CLAN_CREATED, Model.Clans.INBOX_MEMBER_JOINED }, chat.inbox.grid.GetChildList().Select(t => t.name));
                // The join entry ends with the joining player's username.
                Assert.Equal("Bee", lines(chat.inbox.grid.gameObject).Last());
            }
        }

        [Fact]
        public void TheProfileButtonRenamesThePlayerAndSetsItsFlagAndAnotherPlayersProfileListsItsHeroes()
        {
            GameServer server = StartServer();
            ReachMainMenu();
            PlayerProfileData mine = PlayerProfile.Instance.data;
            string oldName = mine.pub.username;
            Tap("Button Profile");
            UIInput name = UserProfileController.Instance.editableUserNameLabel.GetComponent<UIInput>();
            name.value = "Re";
            name.Submit();
            // A two-letter name is refused and the field reverts to the old name.
            Assert.Equal(oldName, name.value);
            name.value = "Renamed";
            name.Submit();
            Tap("flagSelect_France");
            // Waits up to 100 frames for the flag to reach the server; the assertion below fails
            // if it never does.
            RunFrames(100, true, () => server.ProfileOf(mine.pub.id).pub.flag == "fr");
            Assert.Equal(new[] { "Renamed", "fr" }, new[] { server.ProfileOf(mine.pub.id).pub.username, server.ProfileOf(mine.pub.id).pub.flag });
            Assert.Equal("Renamed", UserProfileController.Instance.editableUserNameLabel.text);

            using (Device bee = new Device(server, "second-device"))
            {
                Tap("Button Friends");
                Tap(Search(bee).gameObject, "ButtonProfile");
                GameObject profile = DynamicPanelsController.Instance.panelFriendProfile;
                Assert.Equal("Bee", profile.GetComponent<FillProfileFields>().labelName.text);
                // Only units above level 0 count as heroes on the profile.
                Assert.Equal(bee.profile.units.Count(u => u.level > 0), profile.transform.Find("Heroes").childCount);
            }
        }

        [Fact]
        public void GiftRequestsWaitTheirTimeAndReceivedTokensStopAtTheAskedTotal()
        {
            Lanes.MetaContentParser content = new Lanes.MetaContentParser();
            // The content is read from the test's output folder, outside any running game.
            content.ParseContent(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "metagamecontent.tsv")));
            DateTime now = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            GiftStatus status = new GiftStatus { gift_request = "x", last_gift_request = now };
            int wait = content.Globals.GetInt("GIFT_REQUEST_TIME");

            // One second short of the wait is refused, the exact wait is allowed, and a status
            // with no request is allowed at once.
            Assert.False(Model.Gifts.CanRequestGift(content, status, now.AddSeconds(wait - 1)));
            Assert.True(Model.Gifts.CanRequestGift(content, status, now.AddSeconds(wait)));
            Assert.True(Model.Gifts.CanRequestGift(content, new GiftStatus(), now));

            status.gift_request_total = 5;
            // A token other than the one asked for adds nothing; of the asked token, 3 then 2
            // arrive before the total of 5 caps it.
            Assert.Equal(0, Model.Gifts.ReceiveGift(status, "y", 3));
            Assert.Equal(3, Model.Gifts.ReceiveGift(status, "x", 3));
            Assert.Equal(2, Model.Gifts.ReceiveGift(status, "x", 3));
            Assert.Equal(5, status.gift_request_received);
        }

        [Fact]
        public void ClanRolesRiseFromMemberToCoLeaderAndOnlyLeadersManageOrEdit()
        {
            ServiceMessages.Clan clan = new ServiceMessages.Clan { admin = "lead" };
            PublicProfile member = new PublicProfile { id = "m" };
            clan.members.Add(member);

            // Each promote climbs one step from member to elder to co-leader, and a further one
            // fails.
            Assert.True(Model.Clans.promote(clan, member));
            Assert.Equal(Credentials.ELDER, Model.Clans.getUserCredentials(clan, member));
            Assert.True(Model.Clans.promote(clan, member));
            Assert.Equal(Credentials.CO_ADMIN, Model.Clans.getUserCredentials(clan, member));
            Assert.False(Model.Clans.promote(clan, member));
            // The clan's admin cannot be promoted.
            Assert.False(Model.Clans.promote(clan, new PublicProfile { id = "lead" }));
            Assert.True(Model.Clans.demote(clan, member));
            // Two demotes bring the co-leader back to member; a third fails.
            Assert.True(Model.Clans.demote(clan, member));
            Assert.False(Model.Clans.demote(clan, member));
            Assert.Equal(Credentials.MEMBER, Model.Clans.getUserCredentials(clan, member));

            // Only admin and co-admin may manage, and only admin may edit the clan.
            Assert.Equal(new[] { true, true, false, false }, new[] { Credentials.ADMIN, Credentials.CO_ADMIN, Credentials.ELDER, Credentials.MEMBER }.Select(Model.CredentialsUtils.CanManage));
            Assert.Equal(new[] { true, false }, new[] { Credentials.ADMIN, Credentials.CO_ADMIN }.Select(Model.CredentialsUtils.CanEditClan));
            // Any member may invite to a public clan; a private clan needs at least elder.
            Assert.True(Model.CredentialsUtils.CanSendInvites(Credentials.MEMBER, Model.Clans.Access.PUBLIC));
            Assert.False(Model.CredentialsUtils.CanSendInvites(Credentials.MEMBER, Model.Clans.Access.PRIVATE));
            Assert.True(Model.CredentialsUtils.CanSendInvites(Credentials.ELDER, Model.Clans.Access.PRIVATE));
        }
    }
}
