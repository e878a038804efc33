/*
 * Defines Prize, an id with an integer amount. It converts to and from a two-slot positional
 * Message and a DatabaseObject with "id" and "amount" keys. ParseFromMessage reads id and then
 * amount, matching Serialize, and advances a shared offset so a Prize can sit inside a larger
 * message. Copy round-trips through a Message.
 */
namespace ServiceMessages
{
    using System;
    using Common;
using Persistence;

    #region Serializable Classes
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class Prize
    {
        public Prize()
        {
        }

        #region Public Fields

        public string id = string.Empty;
        public int amount = 0;

        #endregion

        #region Public Methods

        public void Serialize(Message message)
        {

            message.Add(id);
            message.Add(amount);
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// Consumes exactly two slots, leaving offset two past where it started.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {

            id = message.GetString(offset++);
            amount = message.GetInt(offset++);
        }

        #endregion

        #region Database related

        public DatabaseObject ToDatabaseObject()
        {
            var dbObj = new DatabaseObject();
            dbObj.Set("id", this.id);
            dbObj.Set("amount", this.amount);

            return dbObj;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            
            this.id = dbObject.GetString("id", string.Empty);
            // Missing keys give an empty id and an amount of 0.
            this.amount = dbObject.GetInt("amount", 0);

        }

        #endregion

        #region Compare

        public override bool Equals(System.Object other)
        {
            Prize otherItem = other as Prize;
            bool isEqual = true;
            if (otherItem == null)
                return false;
  
            isEqual &= this.id.Equals(otherItem.id);
            isEqual &= this.amount.Equals(otherItem.amount);

            return isEqual;
        }

        public override int GetHashCode()
        {
            int foldHash = 13;
            // For an id hash h and an amount of 5, the result is (13*7 + h)*7 + 5 = 642 + 7h, with
            // int arithmetic wrapping on overflow in the default unchecked context.
            foldHash = foldHash * 7 + this.id.GetHashCode();
            foldHash = foldHash * 7 + this.amount.GetHashCode();

            return foldHash;
        }
        #endregion

        #region Copy

        /// <summary>
        /// Returns a deep copy of the instance of this type.
        /// Warning: May be very slow.
        /// </summary>
        public Prize Copy()
        {
            // The new Prize is filled from the same two slots Serialize just wrote.
            var message = Message.Create("Prize");
            Serialize(message);
            var instance = new Prize();
            uint offset = 0;
            instance.ParseFromMessage(message, ref offset);
            return instance;
        }

        #endregion

}

    #endregion

}
