/*
 * Defines Feed and FeedList. Feed is a single entry with text fields, order and type numbers, a
 * once flag, an optional reward Bundle, link strings, and a start and end time. FeedList wraps a
 * list of Feeds. Both convert to and from a positional Message and a DatabaseObject. FeedList
 * writes a count and then hands each element to Feed, whose advance of the offset tells FeedList
 * where the next entry starts. The two DateTime fields travel as strings through StringDate on the
 * wire but are stored as DateTime values in the database. Equality and hashing cover all thirteen
 * Feed fields.
 */
namespace ServiceMessages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
using Persistence;

    #region Serializable Classes
    /// <summary>
    /// The debugger shows a Feed by its id alone.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{id}")]
    public class Feed
    {

        public Feed()
        {
        }

        #region Public Fields

        public string id = string.Empty;
        public string icon = string.Empty;
        public string title = string.Empty;
        public string body = string.Empty;
        public int order = 0;
        public int type = 0;
        public bool once = false;
        public Bundle reward = null;
        public string image_url = string.Empty;
        public string link = string.Empty;
        /// <summary>
        /// Both dates default to the time of construction in UTC. Two Feeds built at different
        /// moments therefore fail Equals until their dates are assigned.
        /// </summary>
        public DateTime start_date = DateTime.UtcNow;
        public DateTime end_date = DateTime.UtcNow;
        public string link_alt = string.Empty;

        #endregion

        #region Public Methods

        public void Serialize(Message message)
        {

            // This slot order is the wire format. ParseFromMessage reads the same thirteen values,
            // with the reward Bundle's slots placed after its presence flag.
            message.Add(id);
            message.Add(icon);
            message.Add(title);
            message.Add(body);
            message.Add(order);
            message.Add(type);
            message.Add(once);
            if (reward!= null)
            {
                message.Add(true);
                reward.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
            message.Add(image_url);
            message.Add(link);
            // Each date is written as one string slot produced by StringDate and is read back with
            // StringDate.DateTime.
            message.Add(StringDate.String(start_date));
            message.Add(StringDate.String(end_date));
            message.Add(link_alt);
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {

            // Reads must follow Serialize's order exactly, because slots are found only by
            // position. Swapping two reads would give fields each other's values, or read a string
            // slot as an int.
            id = message.GetString(offset++);
            icon = message.GetString(offset++);
            title = message.GetString(offset++);
            body = message.GetString(offset++);
            order = message.GetInt(offset++);
            type = message.GetInt(offset++);
            once = message.GetBoolean(offset++);
            // On a false flag no Bundle slots follow and reward keeps its current value. On a true
            // flag an existing reward is refilled in place, or a new one is made.
            if (message.GetBoolean(offset++))
            {
                if (reward == null)
                {
                    reward = new Bundle();
                }
                reward.ParseFromMessage(message, ref offset);
            }
            image_url = message.GetString(offset++);
            link = message.GetString(offset++);
            start_date = StringDate.DateTime(message.GetString(offset++));
            end_date = StringDate.DateTime(message.GetString(offset++));
            link_alt = message.GetString(offset++);
        }

        #endregion

        #region Database related

        public DatabaseObject ToDatabaseObject()
        {
            var dbObj = new DatabaseObject();
            dbObj.Set("id", this.id);
            dbObj.Set("icon", this.icon);
            dbObj.Set("title", this.title);
            dbObj.Set("body", this.body);
            dbObj.Set("order", this.order);
            dbObj.Set("type", this.type);
            dbObj.Set("once", this.once);
            // The flag is written for every Feed, but "reward" itself is stored only when it is
            // set.
            dbObj.Set("reward_is_null", this.reward == null);
            if (this.reward != null)
            {
                dbObj.Set("reward", this.reward.ToDatabaseObject());
            }
            dbObj.Set("image_url", this.image_url);
            dbObj.Set("link", this.link);
            // Dates are stored here as DateTime values, unlike the string form used in Serialize.
            dbObj.Set("start_date", this.start_date);
            dbObj.Set("end_date", this.end_date);
            dbObj.Set("link_alt", this.link_alt);

            return dbObj;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            
            this.id = dbObject.GetString("id", string.Empty);
            this.icon = dbObject.GetString("icon", string.Empty);
            this.title = dbObject.GetString("title", string.Empty);
            this.body = dbObject.GetString("body", string.Empty);
            this.order = dbObject.GetInt("order", 0);
            this.type = dbObject.GetInt("type", 0);
            this.once = dbObject.GetBool("once", false);
            // A true flag clears reward. Otherwise a "reward" key, when present, fills an existing
            // or new Bundle, and a missing key leaves reward unchanged.
            var hasrewardObj = dbObject.GetBool("reward_is_null");
            if(hasrewardObj == true && hasrewardObj != null)
            {
                if (this.reward != null)
                {
                    this.reward = null;
                }
            }
            else
            {
                if (dbObject.Contains("reward"))
                {
                    if (this.reward == null)
                    {
                        this.reward = new Bundle();
                    }
                    this.reward.FromDatabaseObject(dbObject.GetObject("reward"));
                }
            }
            this.image_url = dbObject.GetString("image_url", string.Empty);
            this.link = dbObject.GetString("link", string.Empty);
            // A missing date falls back to the current UTC time at the moment of loading, not to a
            // fixed value.
            this.start_date = dbObject.GetDateTime("start_date", DateTime.UtcNow);
            this.end_date = dbObject.GetDateTime("end_date", DateTime.UtcNow);
            this.link_alt = dbObject.GetString("link_alt", string.Empty);

        }

        #endregion

        #region Compare

        public override bool Equals(System.Object other)
        {
            Feed otherItem = other as Feed;
            bool isEqual = true;
            if (otherItem == null)
                return false;
  
            isEqual &= this.id.Equals(otherItem.id);
            isEqual &= this.icon.Equals(otherItem.icon);
            isEqual &= this.title.Equals(otherItem.title);
            isEqual &= this.body.Equals(otherItem.body);
            isEqual &= this.order.Equals(otherItem.order);
            isEqual &= this.type.Equals(otherItem.type);
            isEqual &= this.once.Equals(otherItem.once);
            // A null reward matches only a null reward on the other side. A set reward defers to
            // Bundle.Equals.
            if(this.reward!= null)
            {
                isEqual &= this.reward.Equals(otherItem.reward);
            }
            else
            {
                isEqual &= otherItem.reward == null;
            }
            isEqual &= this.image_url.Equals(otherItem.image_url);
            isEqual &= this.link.Equals(otherItem.link);
            // DateTime.Equals compares ticks only, so two dates with the same ticks but a
            // different Kind still count as equal.
            isEqual &= this.start_date.Equals(otherItem.start_date);
            isEqual &= this.end_date.Equals(otherItem.end_date);
            isEqual &= this.link_alt.Equals(otherItem.link_alt);

            return isEqual;
        }

        public override int GetHashCode()
        {
            int foldHash = 13;
            // Each field folds in as running*7 + fieldHash, starting from 13. For example, with
            // once true (hash 1) and a running value h, that step gives 7h + 1.
            foldHash = foldHash * 7 + this.id.GetHashCode();
            foldHash = foldHash * 7 + this.icon.GetHashCode();
            foldHash = foldHash * 7 + this.title.GetHashCode();
            foldHash = foldHash * 7 + this.body.GetHashCode();
            foldHash = foldHash * 7 + this.order.GetHashCode();
            foldHash = foldHash * 7 + this.type.GetHashCode();
            foldHash = foldHash * 7 + this.once.GetHashCode();
            foldHash = foldHash * 7 + (this.reward == null ? 0 : this.reward.GetHashCode());
            foldHash = foldHash * 7 + this.image_url.GetHashCode();
            foldHash = foldHash * 7 + this.link.GetHashCode();
            foldHash = foldHash * 7 + this.start_date.GetHashCode();
            foldHash = foldHash * 7 + this.end_date.GetHashCode();
            foldHash = foldHash * 7 + this.link_alt.GetHashCode();

            return foldHash;
        }
        #endregion

        #region Copy

        /// <summary>
        /// Returns a deep copy of the instance of this type.
        /// Warning: May be very slow.
        /// </summary>
        public Feed Copy()
        {
            // The copy gets a new reward Bundle when one is set, and dates that have passed
            // through StringDate's string form.
            var message = Message.Create("Feed");
            Serialize(message);
            var instance = new Feed();
            uint offset = 0;
            instance.ParseFromMessage(message, ref offset);
            return instance;
        }

        #endregion

}
    /// <summary>
    /// Wraps a list of Feed entries and gives it the same Message, database, equality and copy
    /// operations as a single Feed, applied element by element in list order.
    /// </summary>
    public class FeedList
        {
            public FeedList()
            {
            }

            #region Public Fields

            public List<Feed> feeds = new List<Feed>();

            #endregion

            #region Public Methods

            public void Serialize(Message message)
            {

                // A null list writes a count of 0 and no Feed slots.
                message.Add(feeds== null? 0: feeds.Count());
                if (feeds != null)
                {
                    foreach (var o in feeds)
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
            /// The shared offset moves past each Feed's slots in turn, so entry i starts where
            /// entry i-1 finished.
            /// </summary>
            public void ParseFromMessage(Message message, ref uint offset)
            {

                {
                var count = message.GetInt(offset++);
                if (feeds == null)
                {
                    feeds= new List<Feed>();
                }
                else
                {
                    // The list is emptied before reading, so afterwards it holds exactly count
                    // newly parsed Feeds.
                    feeds.Clear();
                }
                for (uint i = 0; i < count; i++)
                {
                    Feed o = null;
                    if (feeds.Count > i)
                    {
                        o = (Feed)feeds[(int)i];
                    }
                    else
                    {
                        o = new Feed();
                        feeds.Add(o);
                    }
                    o.ParseFromMessage(message, ref offset);
                }            }
            }

            #endregion

            #region Database related

            public DatabaseObject ToDatabaseObject()
            {
                var dbObj = new DatabaseObject();
                DatabaseArray feedsArray = new DatabaseArray();
                // Each Feed is stored as a nested DatabaseObject inside the "feeds" array, in list
                // order.
                this.feeds.ForEach(o => { feedsArray.Add(o.ToDatabaseObject()); });
                dbObj.Set("feeds", feedsArray);

                return dbObj;
            }

            public void FromDatabaseObject(DatabaseObject dbObject)
            {
                
                {
                // A missing "feeds" array leaves the list as it is.
                var dbArray = dbObject.GetArray("feeds");
                if (dbArray != null)
                {
                    for (int i = 0; i < dbArray.Count(); i++)
                    {
                        var o = new Feed();
                        o.FromDatabaseObject(dbArray.GetObject(i));
                        feeds.Add(o);
                    }
                }
                }

            }

            #endregion

            #region Compare

            public override bool Equals(System.Object other)
            {
                FeedList otherItem = other as FeedList;
                bool isEqual = false;
                if (otherItem == null)
                    return false;
      
                // The lists are equal only when they have the same length and equal Feeds at each
                // position, using Feed.Equals.
                isEqual |= this.feeds.SequenceEqual(otherItem.feeds);

                return isEqual;
            }

            public override int GetHashCode()
            {
                int foldHash = 13;
                foldHash = foldHash * 7 + this.feeds.GetHashCode();

                return foldHash;
            }
            #endregion

            #region Copy

            /// <summary>
            /// Returns a deep copy of the instance of this type.
            /// Warning: May be very slow.
            /// </summary>
            public FeedList Copy()
            {
                // Each entry of the copy is a new Feed parsed from the shared message.
                var message = Message.Create("FeedList");
                Serialize(message);
                var instance = new FeedList();
                uint offset = 0;
                instance.ParseFromMessage(message, ref offset);
                return instance;
            }

            #endregion

    }

    #endregion

}
