// Stand-in for the Omniata analytics SDK: events are written to the log and sent nowhere.
using System.Collections.Generic;
using UnityEngine;

namespace OmniataSDK
{
    public class Omniata : MonoBehaviour
    {
        public bool startManually;

        static string userId;

        public static void Initialize(string uid)
        {
            userId = uid;
            Debug.Log("Omniata: initialized for " + uid);
        }

        public static void TrackLoad()
        {
            Track("om_load", new Dictionary<string, string>());
        }

        public static void Track(string eventType, Dictionary<string, string> parameters)
        {
            Debug.Log("Omniata: " + eventType + " " + userId + " " + string.Join(", ", parameters));
        }

        public static void TrackRevenue(double total, string currencyCode, Dictionary<string, string> parameters)
        {
            Debug.Log("Omniata: om_revenue " + total + " " + currencyCode);
        }
    }
}
