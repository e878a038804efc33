/*
 * Plain data holder for a clan summary. Strings start empty and the role lists start as empty
 * lists, so Clans.CredentialsOf can call Contains without null checks; it holds counts but no
 * member list.
 */
using System.Collections.Generic;

namespace Model {
    public class ExtendedClanInfo {
        public string id = string.Empty;
        public string name = string.Empty;
        public string banner = string.Empty;
        public string desc = string.Empty;
        public string countryflag = string.Empty;
        public string admin = string.Empty;
        public List<string> co_admins = new List<string>();
        public string created_timestamp = string.Empty;
        public Clans.Access access;
        public List<string> elders = new List<string>();
        public int maxCapacity;
        public int currentCapacity;
        public int points;
    }
}
