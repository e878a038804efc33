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
            Message sent = Message.Create("Mixed", 7, 9L, 1.5f, 2.25, true, "text", string.Empty);
            sent.Add(Common.PlayerTeam.Blue);
            sent.Add(null);

            MemoryStream stream = new MemoryStream();
            new GameProtoSerializer().Serialize(stream, sent.ToGameRequest());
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
    }
}
