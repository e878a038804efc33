/*
 * Displays the player's wished-for item as either a material icon or a unit token icon. Start
 * clears both and shows the wish stored in the profile. SetWish ignores null or empty names and
 * sends ProfileSetWish only when the name differs from the stored wish. It then decides the kind
 * by checking material icons first and unit token names second.
 */
namespace Inventory
{
    using System.Linq;
    using Lanes;
    using ServiceMessages;
    using UnityEngine;

    public class WishController : MonoBehaviour
    {
        public UISprite materialSprite;
        public UISprite tokenSprite;
        public GameObject materialGameObject;
        public GameObject tokenGameObject;        

        public void Start()
        {
            Clear();

            PlayerProfileData profile = PlayerProfile.Instance.data;
            SetWish(profile.pub.wish);
        }

        public void SetWish(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            PlayerProfileData profile = PlayerProfile.Instance.data;
            // Skipped when the name equals the stored wish, so Start re-showing the saved wish
            // sends nothing.
            if (name != profile.pub.wish)
            {
                ClientSession.instance.Send("ProfileSetWish", new object[]{name});
            }

            Clear();

            if (Content.Materials.Values.Any(m => m.icon == name))
            {
                ServiceMessages.Material material = Content.Materials.Where(m => m.Value.icon == name).Select(m => m.Value).FirstOrDefault();
                materialSprite.spriteName = material.icon;
                materialGameObject.SetActive(true);
            }
            else
            {
                UnitData token = Content.UnitsData.Values.Where(o => o.token_name == name).FirstOrDefault();
                if(token != null)
                {
                    // The sprite name is the token name with "_token2d" appended. If the name
                    // matches neither a material nor a token, both icons stay hidden.
                    tokenSprite.spriteName = name + "_token2d";
                    tokenGameObject.SetActive(true);
                }
            }
        }

        public void Clear()
        {
            materialGameObject.SetActive(false);
            tokenGameObject.SetActive(false);
        }
    }
}
