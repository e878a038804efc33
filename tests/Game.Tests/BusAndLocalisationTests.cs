/*
 * Checks the static Messenger, whose broadcasts must match the argument types of the listeners on
 * an event, and the LocUtils table's lookups.
 */
using System;
using System.IO;
using InGame.Utils;
using Xunit;

namespace Game.Tests
{
    public class BusAndLocalisationTests
    {
        [Fact]
        public void MessengerDeliversUntilRemovedAndFollowsMode()
        {
            int received = 0;
            Action<int> listener = value => received += value;
            Messenger<int>.AddListener(MessengerEventsEnum.HUD_RESERVED, listener);
            Messenger<int>.Broadcast(MessengerEventsEnum.HUD_RESERVED, 2);
            // A broadcast without an argument on an event whose listener takes an int throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Messenger.Broadcast(MessengerEventsEnum.HUD_RESERVED));
            Messenger<int>.RemoveListener(MessengerEventsEnum.HUD_RESERVED, listener);
            Messenger<int>.Broadcast(MessengerEventsEnum.HUD_RESERVED, 3);
            // The broadcast of 3 came after the listener was removed, so only the first 2 was
            // counted.
            Assert.Equal(2, received);

            // With no listener left, a plain broadcast is allowed, but REQUIRE_LISTENER mode
            // throws.
            Messenger.Broadcast(MessengerEventsEnum.HUD_RESERVED);
            Assert.Throws<InvalidOperationException>(() => Messenger.Broadcast(MessengerEventsEnum.HUD_RESERVED, MessengerMode.REQUIRE_LISTENER));
        }

        [Fact]
        public void LocUtilsFillsArgumentsAndAnswersMissingKeysWithTheKey()
        {
            LocUtils.Load(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Content", "localization.tsv")));
            LocUtils.SetLanguage("en");

            Assert.True(LocUtils.Downloaded);
            Assert.Equal("Destroy 5 enemies", LocUtils.Localize("TID_ACH_SLAYER_TEXT", 5));
            Assert.Equal("You", "TID_YOU".Localize());
            Assert.True(LocUtils.HasKey("TID_YOU"));
            Assert.False(LocUtils.HasKey("TID_NOT_IN_TABLE"));
            // A key missing from the table comes back as the key itself.
            Assert.Equal("TID_NOT_IN_TABLE", LocUtils.Localize("TID_NOT_IN_TABLE"));
        }
    }
}
