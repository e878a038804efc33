/*
 * Static helpers for gift tokens: a player asks for tokens of a unit they have unlocked, other
 * players send tokens out of their own profiles, and the request status counts arrivals up to a
 * cap. A request goes through SetRequestGift, which checks the cooldown in CanRequestGift and the
 * unlocked units in TokensAllowedToRequest, then takes its cap from MaxTokensToRequest. SendGift
 * takes the tokens from the sender and raises quest and achievement triggers. ReceiveGift clamps
 * what arrives to the remaining room, and AddGiftToProfile credits the tokens. Caps and cooldown
 * are read from the content globals.
 */
namespace Model
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ServiceMessages;
	using Lanes;
	using Token = ServiceMessages.Token;

	public class Gifts {
		
		public const string REQUEST                     = "GiftsRequest";
		public const string REQUEST_ANSWER              = "GiftsRequestAnswer";
		public const string USER_REQUEST                = "GiftsUserRequest";
		public const string SEND                        = "GiftsSend";
		public const string SEND_ANSWER                 = "GiftsSendAnswer";
		public const string STATUS                      = "GiftsStatus";
		public const string STATUS_ANSWER               = "GiftsStatusAnswer";
		public const string USER_STATUS 				= "GiftsUserStatus";
		public const string USER_STATUS_ANSWER 			= "GiftsUserStatusAnswer";		
		public const string FRIENDS_STATUS 				= "GiftsFriendsStatus";
		public const string FRIENDS_STATUS_ANSWER 		= "GiftsFriendsStatusAnswer";
		public const string LIST                        = "GiftsList";
		public const string LIST_ANSWER                 = "GiftsListAnswer";
		public const string CLAIM 						= "GiftsClaim";
		public const string CLAIM_ANSWER 				= "GiftsClaimAnswer";
		public const string RECEIVED 					= "GiftsReceived";
		public const string SPEEDUP_REQUEST 			= "GiftsSpeedupRequest";	

		private const string GIFTS_TABLE_NAME 	   = "Gifts";
		private const string USERS_TABLE_NAME 	   = "Users";

		/// <summary>
		/// Finds the first unit whose token_name equals tokenId and picks a cap key by category and
		/// rarity. A rarity other than Common, Rare or Epic leaves quantity unset.
		/// </summary>
		public static Token MaxTokensToRequest(MetaContentParser content, string tokenId)
		{
			Token ret = new Token() { id = tokenId };

			UnitData data = content.unitsData.Values.FirstOrDefault( data1 =>  data1.token_name == tokenId);

			switch(data.category)
			{
			case Common.Category.TitanDps:
			case Common.Category.TitanSupport:
			case Common.Category.TitanTank:
				switch (data.rarity)
				{
				case Common.Rarity.Common: ret.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_COMMON_TOKENS"); break;
				case Common.Rarity.Rare:   ret.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_RARE_TOKENS"); break;
				case Common.Rarity.Epic:   ret.quantity = content.Globals.GetInt("GIFT_MAX_TITAN_EPIC_TOKENS"); break;
				}
				break;
			// Invoker units use one cap key whatever their rarity.
			case Common.Category.Invoker:
				ret.quantity = content.Globals.GetInt("GIFT_MAX_TOTEM_TOKENS");
				break;
			// Every category that is neither a titan nor Invoker uses the hero keys.
			default:
				switch (data.rarity)
				{
				case Common.Rarity.Common: ret.quantity = content.Globals.GetInt("GIFT_MAX_HERO_COMMON_TOKENS"); break;
				case Common.Rarity.Rare:   ret.quantity = content.Globals.GetInt("GIFT_MAX_HERO_RARE_TOKENS"); break;
				case Common.Rarity.Epic:   ret.quantity = content.Globals.GetInt("GIFT_MAX_HERO_EPIC_TOKENS"); break;
				}
				break;
			}

			return ret;
		}

		/// <summary>
		/// A unit counts as unlocked when its level is above 0. Its token names are de-duplicated
		/// and empty names are dropped. For example, two unlocked units that share token "X" yield
		/// a single entry for "X", carrying its cap.
		/// </summary>
		public static List<Token> TokensAllowedToRequest(MetaContentParser content, PlayerProfileData profile)
		{
			IEnumerable<ServiceMessages.Unit> unlockedUnits = profile.units.Where(u => u.level > 0);

			IEnumerable<string> unlockedTokenNames = content.unitsData.Values.Where(u => unlockedUnits.Select(inner => inner.name).Contains(u.id)).Select(u => u.token_name).Distinct().Where(t => !string.IsNullOrEmpty(t));

			List<Token> ret = new List<Token>();
			foreach (var tokenId in unlockedTokenNames)
			{
				Token currentToken = MaxTokensToRequest(content, tokenId);
				ret.Add (currentToken);
			}

			return ret;
		}

		/// <summary>
		/// Blocks only while a request is open (gift_request is not empty) and fewer than
		/// GIFT_REQUEST_TIME seconds have passed since last_gift_request. For example, with a value
		/// of 3600, a request made 1000 s ago gives false; with no open request the answer is true.
		/// </summary>
		public static bool CanRequestGift(MetaContentParser content, GiftStatus profile, DateTime now)
		{
			if (!string.IsNullOrEmpty(profile.gift_request))
			{
				int currentGiftCooltime = content.Globals.GetInt("GIFT_REQUEST_TIME");
				if(( now - profile.last_gift_request).TotalSeconds < currentGiftCooltime)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Both the cooldown and the unlocked-token check must pass.
		/// </summary>
		public static bool CanRequestGiftToken(MetaContentParser content, PlayerProfileData profile, GiftStatus status, string tokenId ,DateTime now)
		{
			if (!CanRequestGift(content, status, now))
				return false;

			List<Token> tokensAllowed = TokensAllowedToRequest(content, profile);

			if (tokensAllowed.FirstOrDefault(token => token.id == tokenId) != null)
				return true;

			return false;
		}

		/// <summary>
		/// On success this replaces any open request: received goes back to 0, total becomes the
		/// cap, and the timestamp restarts the cooldown. On failure the status is not changed.
		/// </summary>
		public static bool SetRequestGift(MetaContentParser content, PlayerProfileData profile, GiftStatus status, string tokenId, DateTime now)
		{
			if (!CanRequestGiftToken(content, profile, status, tokenId, now))
				return false;

			Token maxTokens = MaxTokensToRequest(content, tokenId);
			status.user_id = profile.pub.id;
			status.gift_request = tokenId;
			status.gift_request_received = 0;
			status.gift_request_total = maxTokens.quantity;
			status.last_gift_request = now;

			return true;
		}

		/// <summary>
		/// True when any profile token with this id holds at least amount.
		/// </summary>
		public static bool CanSendGift(PlayerProfileData profile, string tokenId, int amount)
		{
			IEnumerable<Token> tokens = profile.tokens.Where(t => t.id == tokenId && t.quantity >= amount);
			return tokens.Count() > 0;
		}

		public static void SendGift(PlayerProfileData profile, MetaContentParser content, string tokenId, int amount)
		{
			// When the tokens can't be sent, nothing is deducted and no trigger fires.
			if (CanSendGift(profile, tokenId, amount))
			{
				Token token = profile.tokens.First(t => t.id == tokenId);
				// First returns the first token with this id, which may not be the entry that
				// passed CanSendGift, so the quantity is checked again before deducting.
				if (token != null && token.quantity >= amount)
				{
					token.quantity -= amount;
				}

				TriggerContext context = new TriggerContext();
				context.trigger = "gift";
				// The amount is stored twice, once under the generic key "tokens" and once under
				// the token id, so that triggers can match either key.
				context.contextValues.Add("tokens", (float)amount);
				context.contextValues.Add(tokenId, (float)amount);
				context.value = 0;

				Quests.OnTrigger(Common.EGameMode.None, profile, content, context);
				Achievements.OnTrigger(Common.EGameMode.None, profile, content, context);
			}
		}

		/// <summary>
		/// Returns how many tokens the request accepts. The result is 0 when tokenId is not the
		/// open request.
		/// </summary>
		public static int ReceiveGift(GiftStatus status, string tokenId, int amount)
		{
			if (status.gift_request != tokenId)
				return 0;

			int ret = amount;
			status.gift_request_received += amount;

			// Control the remotion of more tokens than needed
			if (status.gift_request_received > status.gift_request_total)
			{
				// Keeps only the room that was left. With total 10, received 8 and amount 5:
				// received becomes 13, ret = 10 - (13 - 5) = 2, and received is clamped to 10.
				ret = status.gift_request_total - (status.gift_request_received - amount);
				status.gift_request_received = status.gift_request_total;
			}

			return ret;
		}

		/// <summary>
		/// Adds to the first token with this id, or appends a new token entry when the profile has
		/// none.
		/// </summary>
		public static void AddGiftToProfile(PlayerProfileData profile, string tokenId, int amount)
		{
			Token token = profile.tokens.FirstOrDefault(t => t.id == tokenId);
			if ((token != null) && (token.id == tokenId))
			{
				token.quantity += amount;
			}
			else
			{
				profile.tokens.Add(new Token(){ id = tokenId, quantity = amount });
			}
		}

	}
}
