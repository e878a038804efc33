/*
 * Defines three message types. GiftStatus is a per-user record of gift request counts, a request
 * string and the time of the last request. GiftStatusList is a list of those. Gift is a user id
 * paired with an optional Token. Each type converts to and from a positional Message, read back
 * through a shared offset in the order it was written, and to and from a DatabaseObject keyed by
 * field name. GiftStatusList writes a count and then hands each element to GiftStatus, and Gift
 * records whether its Token is present before writing it.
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
    /// The debugger shows user_id and gift_request separated by a comma.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{user_id}, {gift_request}")]
    public class GiftStatus
    {

        public GiftStatus()
        {
        }

        #region Public Fields

        public int gift_request_total = 0;
        public int gift_request_received = 0;
        public string user_id = string.Empty;
        public string gift_request = string.Empty;
        /// <summary>
        /// Defaults to the time of construction in UTC unless parsing or loading sets it.
        /// </summary>
        public DateTime last_gift_request = DateTime.UtcNow;

        #endregion

        #region Public Methods

        public void Serialize(Message message)
        {

            // The wire order differs from the declaration order: user_id and gift_request are
            // written before the two counters, and ParseFromMessage relies on that order.
            message.Add(user_id);
            message.Add(gift_request);
            message.Add(gift_request_total);
            message.Add(gift_request_received);
            // The last request time goes into a single string slot produced by StringDate.
            message.Add(StringDate.String(last_gift_request));
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {

            // This must mirror Serialize exactly: two strings, two ints, then the date string. In
            // total it consumes five slots.
            user_id = message.GetString(offset++);
            gift_request = message.GetString(offset++);
            gift_request_total = message.GetInt(offset++);
            gift_request_received = message.GetInt(offset++);
            last_gift_request = StringDate.DateTime(message.GetString(offset++));
        }

        #endregion

        #region Database related

        public DatabaseObject ToDatabaseObject()
        {
            var dbObj = new DatabaseObject();
            dbObj.Set("user_id", this.user_id);
            dbObj.Set("gift_request", this.gift_request);
            dbObj.Set("gift_request_total", this.gift_request_total);
            dbObj.Set("gift_request_received", this.gift_request_received);
            // Stored as a DateTime, whereas the wire form is a string.
            dbObj.Set("last_gift_request", this.last_gift_request);

            return dbObj;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            
            this.user_id = dbObject.GetString("user_id", string.Empty);
            this.gift_request = dbObject.GetString("gift_request", string.Empty);
            // Missing counter keys load as 0 and missing strings as empty, matching the field
            // initializers.
            this.gift_request_total = dbObject.GetInt("gift_request_total", 0);
            this.gift_request_received = dbObject.GetInt("gift_request_received", 0);
            // A missing key gives the current UTC time at the moment of loading.
            this.last_gift_request = dbObject.GetDateTime("last_gift_request", DateTime.UtcNow);

        }

        #endregion

        #region Compare

        public override bool Equals(System.Object other)
        {
            GiftStatus otherItem = other as GiftStatus;
            bool isEqual = true;
            if (otherItem == null)
                return false;
  
            isEqual &= this.user_id.Equals(otherItem.user_id);
            isEqual &= this.gift_request.Equals(otherItem.gift_request);
            isEqual &= this.gift_request_total.Equals(otherItem.gift_request_total);
            isEqual &= this.gift_request_received.Equals(otherItem.gift_request_received);
            // Compared with DateTime.Equals, which looks at ticks only.
            isEqual &= this.last_gift_request.Equals(otherItem.last_gift_request);

            return isEqual;
        }

        public override int GetHashCode()
        {
            int foldHash = 13;
            // Each field folds in as running*7 + fieldHash, starting from 13. For example, with
            // gift_request_total 2 and a running value h, that step gives 7h + 2.
            foldHash = foldHash * 7 + this.user_id.GetHashCode();
            foldHash = foldHash * 7 + this.gift_request.GetHashCode();
            foldHash = foldHash * 7 + this.gift_request_total.GetHashCode();
            foldHash = foldHash * 7 + this.gift_request_received.GetHashCode();
            foldHash = foldHash * 7 + this.last_gift_request.GetHashCode();

            return foldHash;
        }
        #endregion

        #region Copy

        /// <summary>
        /// Returns a deep copy of the instance of this type.
        /// Warning: May be very slow.
        /// </summary>
        public GiftStatus Copy()
        {
            // A fresh GiftStatus is filled from the five slots just written.
            var message = Message.Create("GiftStatus");
            Serialize(message);
            var instance = new GiftStatus();
            uint offset = 0;
            instance.ParseFromMessage(message, ref offset);
            return instance;
        }

        #endregion

}
    /// <summary>
    /// Wraps a list of GiftStatus records. It writes a count and then each record in list order,
    /// and reads them back the same way through one shared offset.
    /// </summary>
    public class GiftStatusList
        {
            public GiftStatusList()
            {
            }

            #region Public Fields

            public List<GiftStatus> giftStatus = new List<GiftStatus>();

            #endregion

            #region Public Methods

            public void Serialize(Message message)
            {

                // A null list writes a count of 0 and no element slots.
                message.Add(giftStatus== null? 0: giftStatus.Count());
                if (giftStatus != null)
                {
                    foreach (var o in giftStatus)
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

            public void ParseFromMessage(Message message, ref uint offset)
            {

                {
                var count = message.GetInt(offset++);
                if (giftStatus == null)
                {
                    giftStatus= new List<GiftStatus>();
                }
                else
                {
                    // The list is emptied before reading, so afterwards it holds exactly count
                    // newly parsed records. A count of 0 or less leaves it empty.
                    giftStatus.Clear();
                }
                for (uint i = 0; i < count; i++)
                {
                    GiftStatus o = null;
                    if (giftStatus.Count > i)
                    {
                        o = (GiftStatus)giftStatus[(int)i];
                    }
                    else
                    {
                        o = new GiftStatus();
                        giftStatus.Add(o);
                    }
                    // Each record advances the shared offset by its five slots before the next one
                    // is read.
                    o.ParseFromMessage(message, ref offset);
                }            }
            }

            #endregion

            #region Database related

            public DatabaseObject ToDatabaseObject()
            {
                var dbObj = new DatabaseObject();
                DatabaseArray giftStatusArray = new DatabaseArray();
                // Each record becomes a nested DatabaseObject in the "giftStatus" array, in list
                // order.
                this.giftStatus.ForEach(o => { giftStatusArray.Add(o.ToDatabaseObject()); });
                dbObj.Set("giftStatus", giftStatusArray);

                return dbObj;
            }

            public void FromDatabaseObject(DatabaseObject dbObject)
            {
                
                {
                // A missing "giftStatus" array leaves the list as it is.
                var dbArray = dbObject.GetArray("giftStatus");
                if (dbArray != null)
                {
                    for (int i = 0; i < dbArray.Count(); i++)
                    {
                        var o = new GiftStatus();
                        o.FromDatabaseObject(dbArray.GetObject(i));
                        giftStatus.Add(o);
                    }
                }
                }

            }

            #endregion

            #region Compare

            public override bool Equals(System.Object other)
            {
                GiftStatusList otherItem = other as GiftStatusList;
                bool isEqual = false;
                if (otherItem == null)
                    return false;
      
                // The lists are equal only when they have the same length and the records at each
                // position are equal under GiftStatus.Equals.
                isEqual |= this.giftStatus.SequenceEqual(otherItem.giftStatus);

                return isEqual;
            }

            public override int GetHashCode()
            {
                int foldHash = 13;
                foldHash = foldHash * 7 + this.giftStatus.GetHashCode();

                return foldHash;
            }
            #endregion

            #region Copy

            /// <summary>
            /// Returns a deep copy of the instance of this type.
            /// Warning: May be very slow.
            /// </summary>
            public GiftStatusList Copy()
            {
                // Each record in the copy is a new GiftStatus parsed from the shared message.
                var message = Message.Create("GiftStatusList");
                Serialize(message);
                var instance = new GiftStatusList();
                uint offset = 0;
                instance.ParseFromMessage(message, ref offset);
                return instance;
            }

            #endregion

    }
    /// <summary>
    /// The debugger shows a Gift by its user_id.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{user_id}")]
    public class Gift
    {

        public Gift()
        {
        }

        #region Public Fields

        /// <summary>
        /// Null means there is no token. The flag written before it in Serialize and the
        /// "token_is_null" key in the database record that absence.
        /// </summary>
        public Token token = null;
        public string user_id = string.Empty;

        #endregion

        #region Public Methods

        public void Serialize(Message message)
        {

            message.Add(user_id);
            // The presence flag comes before the token's slots, so a reader knows whether to parse
            // a Token or stop after the flag.
            if (token!= null)
            {
                message.Add(true);
                token.Serialize(message);
            }
            else
            {
                message.Add(false);
            }
        }

        public void ParseFromMessage(Message message)
        {
            uint offset = 0;
            ParseFromMessage(message, ref offset);
        }

        public void ParseFromMessage(Message message, ref uint offset)
        {

            user_id = message.GetString(offset++);
            // On a false flag only the flag slot is consumed and token keeps its current value. On
            // a true flag an existing Token is refilled in place, or a new one is made.
            if (message.GetBoolean(offset++))
            {
                if (token == null)
                {
                    token = new Token();
                }
                token.ParseFromMessage(message, ref offset);
            }
        }

        #endregion

        #region Database related

        public DatabaseObject ToDatabaseObject()
        {
            var dbObj = new DatabaseObject();
            dbObj.Set("user_id", this.user_id);
            // The flag is written for every Gift, but "token" itself is stored only when it is
            // set.
            dbObj.Set("token_is_null", this.token == null);
            if (this.token != null)
            {
                dbObj.Set("token", this.token.ToDatabaseObject());
            }

            return dbObj;
        }

        public void FromDatabaseObject(DatabaseObject dbObject)
        {
            
            this.user_id = dbObject.GetString("user_id", string.Empty);
            // A true flag clears token. Otherwise a "token" key, when present, fills an existing
            // or new Token, and a missing key leaves token unchanged.
            var hastokenObj = dbObject.GetBool("token_is_null");
            if(hastokenObj == true && hastokenObj != null)
            {
                if (this.token != null)
                {
                    this.token = null;
                }
            }
            else
            {
                if (dbObject.Contains("token"))
                {
                    if (this.token == null)
                    {
                        this.token = new Token();
                    }
                    this.token.FromDatabaseObject(dbObject.GetObject("token"));
                }
            }

        }

        #endregion

        #region Compare

        public override bool Equals(System.Object other)
        {
            Gift otherItem = other as Gift;
            bool isEqual = true;
            if (otherItem == null)
                return false;
  
            isEqual &= this.user_id.Equals(otherItem.user_id);
            // A null token matches only a null token on the other side. A set token defers to
            // Token.Equals.
            if(this.token!= null)
            {
                isEqual &= this.token.Equals(otherItem.token);
            }
            else
            {
                isEqual &= otherItem.token == null;
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            int foldHash = 13;
            foldHash = foldHash * 7 + this.user_id.GetHashCode();
            // A null token adds 0, so it contributes nothing beyond the multiply by 7.
            foldHash = foldHash * 7 + (this.token == null ? 0 : this.token.GetHashCode());

            return foldHash;
        }
        #endregion

        #region Copy

        /// <summary>
        /// Returns a deep copy of the instance of this type.
        /// Warning: May be very slow.
        /// </summary>
        public Gift Copy()
        {
            // The copy gets a new Token instance when one is set, because the fresh Gift starts
            // with token null.
            var message = Message.Create("Gift");
            Serialize(message);
            var instance = new Gift();
            uint offset = 0;
            instance.ParseFromMessage(message, ref offset);
            return instance;
        }

        #endregion

}

    #endregion

}
