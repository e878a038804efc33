/*
 * Round-trip checks for the data layer, each built on its own fresh values. The tests carry a
 * Message over GameProtoSerializer, and a PlayerProfileData through a Message and through its
 * database object. They also check content equality and hashing of unit stats and object states,
 * and how the cost to finish a unit upgrade changes as time passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using game;
using ServiceMessages;
using Xunit;

namespace Game.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void MessageSurvivesTheWireAsGameReply()
        {
            // Seven values here plus the two added below make nine entries, read back by index 0
            // to 8 in the order they were put in.
            Message sent = Message.Create("Mixed", 7, 9L, 1.5f, 2.25, true, "text", string.Empty);
            // The enum comes back only as its int, read with GetInt at index 7.
            sent.Add(Common.PlayerTeam.Blue);
            // A null keeps its slot: index 8 reads back as null, kept apart from the empty string
            // at index 6.
            sent.Add(null);

            MemoryStream stream = new MemoryStream();
            // Written as a GameRequest but read as a GameReply, so the test passes only while both
            // messages parse the same bytes into the same values.
            new GameProtoSerializer().Serialize(stream, sent.ToGameRequest());
            // Rewinding is needed: after writing, the stream sits at its end and the read would
            // find nothing.
            stream.Position = 0;
            GameReply reply = (GameReply)new GameProtoSerializer().Deserialize(stream, null, typeof(GameReply));
            Message received = new Message(reply);

            Assert.Equal("Mixed", received.Type);
            Assert.Equal(9, received.Count());
            Assert.Equal(7, received.GetInt(0));
            Assert.Equal(9L, received.GetLong(1));
            Assert.Equal(1.5f, received.GetFloat(2));
            Assert.Equal(2.25, received.GetDouble(3));
            Assert.True(received.GetBoolean(4));
            Assert.Equal("text", received.GetString(5));
            Assert.Equal(string.Empty, received.GetString(6));
            Assert.Equal((int)Common.PlayerTeam.Blue, received.GetInt(7));
            Assert.Null(received.GetString(8));
        }

        [Fact]
        public void PlayerProfileDataSurvivesMessageAndDatabase()
        {
            PlayerProfileData profile = new PlayerProfileData();
            profile.pub = new PublicProfile { id = "p1", username = "Ann" };
            profile.pub.clan = new PlayerClan { id = "c1", name = "Lions", banner = "1-2-3", credentials = Model.Clans.Credentials.ADMIN };
            profile.units.Add(new Unit { name = "knight", level = 3, power_level = 1, auto_level = 2, isNew = true, times_used = 5 });
            profile.units.Add(new Unit { name = "archer", level = 1 });
            // A null hero between two names checks that an empty army slot survives both paths.
            profile.armies.Add(new Army { heroes = new List<string> { "knight", null, "archer" } });
            profile.unit_upgrade = new UnitUpgrade { unit = "knight", upgrade_id = "knight_4", started = new DateTime(2020, 1, 2, 3, 4, 5) };

            Message message = Message.Create("PlayerProfileData");
            profile.Serialize(message);
            PlayerProfileData parsed = new PlayerProfileData();
            parsed.ParseFromMessage(message);
            // Assert.Equal calls Equals, so this passes only if PlayerProfileData, and on the next
            // line PlayerClan, compare by content.
            Assert.Equal(profile, parsed);
            Assert.Equal(profile.pub.clan, parsed.pub.clan);

            PlayerProfileData loaded = new PlayerProfileData();
            loaded.FromDatabaseObject(profile.ToDatabaseObject());
            Assert.Equal(profile.units, loaded.units);
            Assert.Equal(profile.armies, loaded.armies);
            Assert.Equal(profile.unit_upgrade, loaded.unit_upgrade);
            Assert.Equal("Ann", loaded.pub.username);
        }

        [Fact]
        public void UnitStatsAndUnitStatesCompareAndHashByContent()
        {
            Messages.UnitStats stats = new Messages.UnitStats { name = "knight", hp = 10, tier_cooldowns = new List<float> { 1.5f }, statModifiers = new List<string> { "hp+1" } };
            Messages.UnitStats copy = stats.Copy();
            Assert.Equal(stats, copy);
            Assert.Equal(stats.GetHashCode(), copy.GetHashCode());
            // Loading the original's database object into the copy must leave the copy equal.
            copy.FromDatabaseObject(stats.ToDatabaseObject());
            Assert.Equal(stats, copy);

            Messages.GameObjectState moving = new Messages.GameObjectState { id = 1, moveState = new Messages.MoveComponentState() };
            Messages.GameObjectState still = new Messages.GameObjectState { id = 1 };
            // Compared both ways, so each side's Equals must handle a moveState that is set on one
            // object and null on the other.
            Assert.False(still.Equals(moving));
            Assert.False(moving.Equals(still));
        }

        [Fact]
        public void UpgradeSkipCostFallsWithTheTimeLeft()
        {
            Lanes.MetaContentParser meta = Lanes.MetaContentParser.Create();
            PlayerProfileData profile = new PlayerProfileData();
            profile.units.Add(new Unit { name = "Merlin", level = 2 });
            DateTime start = new DateTime(2020, 1, 1);
            // From level 2 the upgrade id is the unit name, an underscore and the next level, 3.
            Model.Unit.Upgrade("Merlin", profile, meta, start);
            Assert.Equal("Merlin_3", profile.unit_upgrade.upgrade_id);

            int atStart = Model.Unit.CostToFinishUpgrade(profile, meta, start);
            int halfway = Model.Unit.CostToFinishUpgrade(profile, meta, start.AddMinutes(30));
            // The cost is largest at the start, smaller but above zero 30 minutes in, and zero one
            // hour in.
            Assert.True(atStart > halfway && halfway > 0);
            Assert.Equal(0, Model.Unit.CostToFinishUpgrade(profile, meta, start.AddHours(1)));
        }
    }
}
