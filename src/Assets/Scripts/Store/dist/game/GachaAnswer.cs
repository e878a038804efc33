/*
 * Holds a list of reward Bundles and converts it to and from two forms: a flat positional Message,
 * where one count slot comes before every Bundle's own slots, and a DatabaseObject holding a
 * "rewards" array. Serialize and ParseFromMessage must walk the same order, because parsing reads
 * slots only by position through a shared offset. Copy is built on that pair, and Equals compares
 * the two lists element by element through Bundle.Equals.
 */
namespace ServiceMessages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
using Persistence;

    #region Serializable Classes

    public class GachaAnswer
    {

        public GachaAnswer()
        {
        }

        #region Public Fields

        public List<Bundle> rewards = new List<Bundle>();

        #endregion

        #region Public Methods

        public void Serialize(Message message)
        {

            // A null list is written as a count of 0 with no Bundle slots after it, so it parses
            // back as an empty list rather than null.
            message.Add(rewards== null? 0: rewards.Count());
            if (rewards != null)
            {
                foreach (var o in rewards)
                {
                    o.Serialize(message);
                }
            }
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        /// <summary>
        /// The offset is passed by reference because each Bundle uses a variable number of slots.
        /// After the call it points at the first slot past this object, so a caller that embeds a
        /// GachaAnswer can go on parsing from there.
        /// </summary>
        public void ParseFromMessage(Message message, ref uint offset)
        {

            {
            // This reads the count slot written by Serialize. A count of 0 or less runs no
            // iterations and leaves the list empty.
            var count = message.GetInt(offset++);
            if (rewards == null)
            {
                rewards= new List<Bundle>();
            }
            else
            {
                // The list is emptied first, so each pass of the loop below creates a new Bundle,
                // and afterwards the list holds exactly count entries.
                rewards.Clear();
            }
            for (uint i = 0; i < count; i++)
            {
                Bundle o = null;
                if (rewards.Count > i)
                {
                    o = (Bundle)rewards[(int)i];
                }
                else
                {
                    o = new Bundle();
                    rewards.Add(o);
                }
                o.ParseFromMessage(message, ref offset);
            }            }
        }

        #endregion

        #region Database related

        public DatabaseObject ToDatabaseObject()
        {
            var dbObj = new DatabaseObject();
            DatabaseArray rewardsArray = new DatabaseArray();
            // Each Bundle becomes its own nested DatabaseObject, and the array keeps the list
            // order.
            this.rewards.ForEach(o => { rewardsArray.Add(o.ToDatabaseObject()); });
            dbObj.Set("rewards", rewardsArray);

            return dbObj;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            
            {
            // A missing "rewards" array leaves the list as it is.
            var dbArray = dbObject.GetArray("rewards");
            if (dbArray != null)
            {
                for (int i = 0; i < dbArray.Count(); i++)
                {
                    var o = new Bundle();
                    o.FromDatabaseObject(dbArray.GetObject(i));
                    rewards.Add(o);
                }
            }
            }

        }

        #endregion

        #region Compare

        public override bool Equals(System.Object other)
        {
            GachaAnswer otherItem = other as GachaAnswer;
            bool isEqual = false;
            if (otherItem == null)
                return false;
  
            // SequenceEqual is true only when both lists have the same length and equal Bundles at
            // each position, in the same order.
            isEqual |= this.rewards.SequenceEqual(otherItem.rewards);

            return isEqual;
        }

        public override int GetHashCode()
        {
            int foldHash = 13;
            foldHash = foldHash * 7 + this.rewards.GetHashCode();

            return foldHash;
        }
        #endregion

        #region Copy

        /// <summary>
        /// Returns a deep copy of the instance of this type.
        /// Warning: May be very slow.
        /// </summary>
        public GachaAnswer Copy()
        {
            // The copy is only as deep as Bundle's own Serialize and ParseFromMessage make it.
            var message = Message.Create("GachaAnswer");
            Serialize(message);
            var instance = new GachaAnswer();
            uint offset = 0;
            instance.ParseFromMessage(message, ref offset);
            return instance;
        }

        #endregion

}

    #endregion

}
