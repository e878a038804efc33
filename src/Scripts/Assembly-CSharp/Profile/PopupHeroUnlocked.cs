/*
 * Shows the hero-unlocked popup for CurrentHero.id, with the rarity color tag in front of both its
 * rarity and its name and the token icon. Closing it brings the back button back and asks
 * navigation to show the hero profile.
 */
using UnityEngine;
using Lanes;

public class PopupHeroUnlocked : MonoBehaviour
{

    public UILabel heroName;
    public UISprite icon;
    public UILabel rarity;
    public GameObject back_button;

    void OnEnable()
    {
		string rarityColor = HeroStatsTexts.setColorRarity(Content.UnitsData[CurrentHero.id].rarity);
        rarity.text = rarityColor + HeroStatsTexts.setRarity(Content.UnitsData[CurrentHero.id].rarity, Content.UnitsData[CurrentHero.id].category);
		heroName.text = rarityColor + InGame.Utils.LocUtils.Localize(Content.UnitsData[CurrentHero.id].name);

		// The icon sprite name is the unit's token name followed by "_token2d", the same as on the
		// locked panel.
		string nameIcon = Content.UnitsData[CurrentHero.id].token_name;
		icon.spriteName = nameIcon +"_token2d";
		PlayTweens.ResetAndPlay(gameObject, 5);
    }

    void OnDisable()
    {
        // Brings back the back button that the profile manager hides for new heroes.
        back_button.SetActive(true);
        Common.Parameters parameters = new Common.Parameters();
        parameters.Add("action", "show");
        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.HERO_PROFILE_NAVIGATION, parameters);
    }

}
