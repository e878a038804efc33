/*
 * Extension helpers for unit and profile messages: avatar sprite lookup, unit tier and
 * availability, token and material counts, and player level. Every avatar overload passes a name
 * to the private GetAvatarS; the rest delegate to Content data or Model helpers.
 */
using System.Linq;
using UnityEngine;

namespace Lanes {

	/// <summary>
	/// Avatar sprite variants; every value except Default is lowercased into the sprite name's
	/// suffix.
	/// </summary>
	public enum Avatar {
		Default,
		Button,
		Circle,
		Hud
	}

	public static class UnitExtensions {

		public static Sprite GetAvatarS(this Messages.UnitDescription unit, Avatar format) {
			return GetAvatarS(unit.name, format);
		}

		public static Sprite GetAvatarS(this ServiceMessages.Unit unit, Avatar format) {
			return GetAvatarS(unit.name, format);
		}

		public static Sprite GetAvatarS(this UnitData unit, Avatar format) {
			return GetAvatarS(unit.id, format);
		}

		public static Sprite GetUnitAvatar(this string unitName, Avatar format) {
			return GetAvatarS(unitName, format);
		}

		public static int GetTier(this ServiceMessages.Unit unit) {
			return (int)Model.Unit.GetTier(unit.name, Content.Parser);
		}

		public static bool isAvailable(this ServiceMessages.Unit unit) {
			UnitData data;
			return Content.UnitsData.TryGetValue(unit.name, out data) && !data.disabled;
		}

		public static int GetNumTokens(this ServiceMessages.PlayerProfileData profile, MetaContentParser content, string unitName) {
			UnitData data;
			return content.unitsData.TryGetValue(unitName, out data) ? GetNumTokens(profile, data.token_name) : 0;
		}

		/// <summary>
		/// Sums the quantities of every token entry with this id, so duplicate entries add together
		/// and an unknown id gives 0.
		/// </summary>
		public static int GetNumTokens(this ServiceMessages.PlayerProfileData profile, string tokenId) {
			return profile.tokens.Where(t => t.id == tokenId).Sum(t => t.quantity);
		}

		public static int GetNumMaterials(this ServiceMessages.PlayerProfileData profile, MetaContentParser content, string materialId) {
			return profile.materials.Where(m => m.id == materialId).Sum(m => m.quantity);
		}

		public static int GetLevel(this ServiceMessages.PlayerProfileData profile, MetaContentParser content) {
			return Model.Profile.GetLevel(profile, content);
		}

		public static int GetLevel(this ServiceMessages.PublicProfile profile, MetaContentParser content) {
			return Model.Profile.GetLevel(profile, content);
		}

		static Sprite GetAvatarS(string image, Avatar format) {
			// For example image "knight" with Circle looks for the sprite "knight_avatar_circle"
			// inside "Avatars/avatar/knight_avatar", and Default looks for "knight_avatar" itself;
			// the result is null when no sprite matches.
			string name = format == Avatar.Default ? image + "_avatar" : image + "_avatar_" + format.ToString().ToLower();
			return Resources.LoadAll<Sprite>("Avatars/avatar/" + image + "_avatar").FirstOrDefault(s => s.name == name);
		}
	}
}
