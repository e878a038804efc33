/*
 * Wraps a single integer score with the same Message, DatabaseObject, equality and copy operations
 * as the other component states, using one message slot.
 */
using System;
using Common;
using Persistence;
using ServiceMessages;
using UnityEngine;

namespace Messages
{
    public class ScoreComponentState
    {
        public int score;

        public ScoreComponentState() {
        }

        public void Serialize(Message message)
        {
            message.Add(score);
        }

        public void ParseFromMessage(Message message) {
            uint offset = 0;
            this.ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {
            // Advances offset by exactly one so a caller can read further fields after the score.
            score = message.GetInt(offset++);
        }

        public DatabaseObject ToDatabaseObject() {
            DatabaseObject dbObject = new DatabaseObject();
            dbObject.Set("score", score);
            return dbObject;
        }

        public void FromDatabaseObject(DatabaseObject dbObject) {
            // A record without a score key loads as 0.
            this.score = dbObject.GetInt("score", 0);
        }

        override public bool Equals(object other)
        {
            ScoreComponentState o = other as ScoreComponentState;
            if (o is ScoreComponentState)
            {
                return false
                        || !this.score.Equals(o.score)
                        ? false : true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // For an int the hash is the value itself, so score 5 gives 13 × 7 + 5 = 96.
            var hash = 13;
            hash = (hash * 7) + this.score.GetHashCode();
            return hash;
        }

        public ScoreComponentState Copy()
        {
            // Writes the score into a new Message and parses it back from offset 0, returning a
            // separate instance.
            Message msg = Message.Create("ScoreComponentState");
            this.Serialize(msg);
            ScoreComponentState res = new ScoreComponentState();
            uint offset = 0; res.ParseFromMessage(msg, ref offset);
            return res;
        }
    }
}
