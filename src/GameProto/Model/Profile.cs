/*
 * Static rules for changing and checking a player's resources, plus the message type names and a
 * score formula. Reward adds tokens, materials, gachas, xp, gems and hero unlocks, Subtract takes
 * a cost away, and Have checks whether a bundle can be paid. The level comes from the xp table in
 * the meta content. Adding xp records how many levels were gained, so that ClaimLevelUpReward pays
 * one level's reward per call.
 */
using System.Linq;
using ServiceMessages;
namespace Model {
	public class Profile {
		public const string REQUEST = "ProfileRequest";
		public const string LOADED = "ProfileLoaded";
		public const string REFRESH = "ProfileRefresh";
		public const string FLUSH = "ProfileFlush";
		public const string SET_USERNAME = "ProfileSetUsername";
		public const string SET_WISH = "ProfileSetWish";
        public const string SET_LANGUAGE = "ProfileSetLanguage";
		public const string SAVE = "ProfileSave";
		public const string SAVE_ALL = "ProfileSaveAll";
        public const string RESET = "ProfileReset";
        public const string CLAIM_LEVEL_UP_REWARD = "ProfileClaimLevelUpReward";
		public const string CHECK_REWARD = "ProfileCheckReward";
        public const string TUTORIAL_COMPLETED = "ProfileTutorialCompleted";

        // PUBLIC
        public static void Reward (Bundle reward, PlayerProfileData profile, Lanes.MetaContentParser metacontent) {
            if (reward != null) { 
			    reward.tokens.ForEach (delegate(Token token) {
				    Add (token, profile);
			    });
                reward.materials.ForEach (delegate(Material material) {
				    Add (material, profile);
			    });
			
			    reward.gachas.ForEach (delegate(ServiceMessages.Gacha gacha) {
				    profile.gachas.Add(gacha);
			    });
			
			    Add (reward.xp, profile, metacontent); 
                AddGemsReward(profile, reward.gems);

                foreach (string heroId in reward.heroUnlocks)
                {
                    Unit.UnlockUnit(heroId, profile, metacontent);
                }
            }
		}

        public static void AddGemsReward(PlayerProfileData profile, int gems) { 
            profile.gems += gems;
        }

        public static void Subtract (Bundle resources, PlayerProfileData profile, Lanes.MetaContentParser metacontent) {
			if (resources == null)
				return;

			resources.tokens.ForEach (delegate(Token token) {
				Subtract (token, profile);
			});

            resources.materials.ForEach (delegate(Material material) {
				Subtract (material, profile);
			});

            // Gems can go negative here, while token and material counts are clamped at zero.
            profile.gems -= resources.gems;
        }

        public static void AddXP (Bundle resources, PlayerProfileData profile, Lanes.MetaContentParser metacontent) {
			Add (resources.xp, profile, metacontent);
		}

		/// <summary>
		/// A null bundle counts as affordable; otherwise the first token, material or gem shortfall
		/// returns false.
		/// </summary>
		public static bool Have (Bundle resources, PlayerProfileData profile) {
			if (resources == null)
				return true;

			foreach (Token token in resources.tokens) {
			    if (!Have(token, profile))
				return false;
			}

            foreach (Material mat in resources.materials) {
                if (!Have(mat, profile))
                    return false;
            }

            if (profile.gems < resources.gems)
                return false;

			return true;
		}

        public static void ClaimLevelUpReward(PlayerProfileData profile, Lanes.MetaContentParser metacontent)
        {
            if (!profile.xp_level_up)
                return;

            // Pending levels are paid oldest first: at level 5 with 2 pending, the first call pays
            // the reward keyed "4" and the next call pays "5".
            int rewardLevel = GetLevel(profile, metacontent) - profile.xp_level_up_nlevels + 1;
            Reward(metacontent.xp[rewardLevel.ToString()].reward, profile, metacontent);
            profile.xp_level_up_nlevels--;
            if (profile.xp_level_up_nlevels == 0)
                profile.xp_level_up = false;
        }

        public static int GetLevel (PlayerProfileData profile, Lanes.MetaContentParser metacontent) { 
            return GetLevel(profile.pub, metacontent);
        }

        public static int GetLevel (PublicProfile profile, Lanes.MetaContentParser metacontent) { 
            string levelstr;
            int ans;
            try {
                // Relies on the table enumerating in ascending threshold order: entries at or
                // below the player's xp are skipped and the first key left names the level, so
                // thresholds 1:0, 2:100, 3:250 with 120 xp give level 3. Past the last threshold
                // the last key is used. Any exception, such as a non-numeric key or an empty table
                // where Last throws, falls back to the entry count.
                var r = metacontent.xp.SkipWhile(p => p.Value.xp <= profile.xp);

                var entry = r.Any() ? r.First() : metacontent.xp.Last();
                levelstr = entry.Key;
				ans = int.Parse(levelstr);
			} catch { 
				ans = metacontent.xp.Count;
			}
			
			return ans;
        }

        // PRIVATE
        static void Add(int xp, PlayerProfileData profile, Lanes.MetaContentParser metacontent) {

            // Level is measured before and after the change; going from level 3 to 5 adds 2 to
            // xp_level_up_nlevels, which keeps adding up across calls until the levels are
            // claimed.
            int oldLevel = GetLevel(profile, metacontent);
            profile.pub.xp += xp;
            if (GetLevel(profile, metacontent) > oldLevel)
            {
                profile.xp_level_up = true;
                profile.xp_level_up_nlevels += GetLevel(profile, metacontent) - oldLevel;
            }
        }

        static void Add(Token token, PlayerProfileData profile) { 
			// Null tokens and the "None" id are skipped alike in Add, Subtract and Have.
			if (token == null || token.id == "None")
				return;

			Token tp = profile.tokens.Where(o => o.id == token.id).FirstOrDefault();
			if (tp == null) {
                tp = token.Copy();
                profile.tokens.Add(tp);
				return;
			}

			tp.quantity += token.quantity;
		}
		
		static void Add(Material material, PlayerProfileData profile) { 
			if (material == null || material.id == "None")
				return;
			
			Material tp = profile.materials.Where(o => o.id == material.id).FirstOrDefault();
			if (tp == null) {
				tp = material.Copy();
                profile.materials.Add(tp);
				return;
			}
			
			tp.quantity += material.quantity;
		}
		
		static void Subtract(Token token, PlayerProfileData profile) { 
			if (token == null || token.id == "None")
				return;

			Token tp = profile.tokens.Where(o => o.id == token.id).FirstOrDefault();
			if (tp != null) {
				// The count is clamped at zero, and an id the profile lacks stays absent rather
				// than being added with a negative count.
				tp.quantity -= token.quantity;
				if (tp.quantity < 0)
					tp.quantity = 0;
			}
		}
		
		static void Subtract(Material material, PlayerProfileData profile) { 
			if (material == null || material.id == "None")
				return;

			Material tp = profile.materials.Where(o => o.id == material.id).FirstOrDefault();
			if (tp != null) {
				tp.quantity -= material.quantity;
				if (tp.quantity < 0)
					tp.quantity = 0;
			}
		}

		static bool Have(Token token, PlayerProfileData profile) { 
			if (token == null || token.id == "None")
				return true;

			Token tp = profile.tokens.Where(o => o.id == token.id).FirstOrDefault();
			// With none held, only a requirement of zero or less is met.
			if (tp == null)
				return token.quantity <= 0;

			return tp.quantity >= token.quantity;
		}
		
		static bool Have(Material material, PlayerProfileData profile) { 
			if (material == null || material.id == "None")
				return true;

			Material tp = profile.materials.Where(o => o.id == material.id).FirstOrDefault();
			if (tp == null)
				return material.quantity <= 0;

			return tp.quantity >= material.quantity;
		}

		public static int getPlayerScore(PublicProfile profile)
		{
			// Elo counts only at rank 0; rank 5 gives 200 + 25 * 20 = 700, and rank 0 with elo
			// 1500 gives 200 + 625 + 1500 = 2325.
			int elo = profile.rank == 0 ? System.Convert.ToInt32(profile.elo) : 0;
			int score = 200 + 25 * (25 - profile.rank) + elo;
			return score;
		}
	}
}
