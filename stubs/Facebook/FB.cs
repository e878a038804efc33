// Stand-in for the Facebook SDK's sign-in and friend list: the device has a Facebook account only when one is set.
using System;
using System.Collections.Generic;

namespace Facebook
{
    public static class FB
    {
        /// <summary>The Facebook account signed in on this device (id and name), or null when there is none.</summary>
        public static string AccountId;
        public static string AccountName;

        /// <summary>The ids of the account's friends.</summary>
        public static readonly List<string> Friends = new List<string>();

        public static bool IsLoggedIn { get; private set; }

        public static void LogIn(Action<bool> callback)
        {
            IsLoggedIn = AccountId != null;
            callback(IsLoggedIn);
        }

        public static void GetFriends(Action<List<object>> callback)
        {
            List<object> data = new List<object>();
            foreach (string id in Friends)
            {
                data.Add(new Dictionary<string, object> { { "id", id } });
            }
            callback(data);
        }
    }
}
