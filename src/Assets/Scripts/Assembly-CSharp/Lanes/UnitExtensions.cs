using System.Linq;
using UnityEngine;

namespace Lanes {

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

		public static int GetLevel(this ServiceMessages.PlayerProfileData profile, MetaContentParser content) {
			return Model.Profile.GetLevel(profile, content);
		}

		public static int GetLevel(this ServiceMessages.PublicProfile profile, MetaContentParser content) {
			return Model.Profile.GetLevel(profile, content);
		}

		static Sprite GetAvatarS(string image, Avatar format) {
			string name = format == Avatar.Default ? image + "_avatar" : image + "_avatar_" + format.ToString().ToLower();
			return Resources.LoadAll<Sprite>("Avatars/avatar/" + image + "_avatar").FirstOrDefault(s => s.name == name);
		}
	}
}
