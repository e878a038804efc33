/*
 * Holds three gifting UI components. GiftReceived fills a row from one received gift. GiftToken
 * and GiftTokenCard each display something the player can ask friends for, and a click passes a
 * token id or unit name to FriendsController.SetGiftRequest. GiftTokenCard.initialize must run
 * before any click, because it is the only place the unit is set. It looks the hero up in the
 * player profile and shows either the owned token count or the upgrade cost. It also sets a
 * progress bar, a rarity frame and an optional particle effect.
 */
using UnityEngine;
using System.Linq;

public class GiftReceived : MonoBehaviour
{
	public PlayerAvatarDisplay avatar;
	public UILabel labelName;
	public UILabel labelValue;
	public UISprite iconToken;

	public void LoadReceivedGift( ServiceMessages.GiftReceived gift )
	{
		if( labelName )
		{
			labelName.text = gift.profile.username;
		}

		if( labelValue )
		{
			// A quantity of 5 is shown as "x5".
			labelValue.text = string.Format( "x{0}", gift.token.quantity );
		}

		if( iconToken )
		{
			iconToken.spriteName = string.Format( "{0}_token2d", gift.token.id );;
		}

		if ( avatar )
		{
			avatar.SetAvatar( gift.profile, true );
		}
	}
}

public class GiftToken : MonoBehaviour
{
	public UILabel labelValue;
	public UISprite iconToken;
	string tokenId;

	public void LoadTokenGift (string tokenId, int amount)
	{
		this.tokenId = tokenId;
		labelValue.text = amount.ToString ();
		iconToken.spriteName = string.Format ("{0}_avatar_long",tokenId);
	}

	void OnClick()
	{
		FriendsController.Instance.SetGiftRequest(tokenId);
	}
}

public class GiftTokenCard : MonoBehaviour
{
	private enum FrameRarity
	{
		Common = 0,
		Rare = 1,
		Epic = 2,
		Legend = 3
	}

	private enum CardBackground
	{
		Unlocked = 0,
		Locked = 1
	}

	public GameObject container_hero_data;
	public UILabel maxQuantity;
	public UISprite avatar;
	public UILabel tks_quantity;
	public UISprite bar_fill;
	public UISprite token_icon;
	public GameObject[] card_background;
	public GameObject[] frame_rarity;

	private GameObject fx;
	private ServiceMessages.Unit unit;

	public void initialize( string heroName, int maxQ )
	{
		maxQuantity.text = maxQ.ToString();
		ServiceMessages.PlayerProfileData player = PlayerProfile.Instance.data;
		unit = Model.Unit.FindUnit(heroName, player, false);

		avatar.spriteName = heroName + "_avatar_long";
		bar_fill.fillAmount = FillBarRequeriments.fillBar(heroName, FillBarRequeriments.Type.Unit, false);
		// At level 0 or at the max level this shows the plain owned token count. Otherwise it
		// shows the colour-coded owned/needed string from setUpgradeCost.
		tks_quantity.text = unit.level == 0 || unit.level >= Lanes.Content.Globals.GetInt("MAX_UNIT_LEVEL")
			? Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Lanes.Content.Parser, unit.name).ToString()
			: setUpgradeCost(unit.name);

		string token_name = Lanes.Content.UnitsData[heroName].token_name;
		token_icon.spriteName = token_name + "_token2d";
		container_hero_data.SetActive(true);
		// The progress bar is hidden once the unit reaches the max level.
		bar_fill.gameObject.SetActive(unit.level < Lanes.Content.Globals.GetInt("MAX_UNIT_LEVEL"));
		setBackground();
		setFrameRarity();
		setParticlesFX();
	}

	private void setParticlesFX()
	{
		// Removes any effect from an earlier initialize call, so that calling initialize again
		// does not stack effects.
		DeleteFx();
		
		GameObject obj = Resources.Load("Avatars/fx/" + unit.name + "_fx") as GameObject;
		
		// An effect is added only when a prefab exists at Avatars/fx/<unit>_fx and the unit's
		// level is not 0.
		if(obj != null  && unit.level != 0)
		{
			fx = NGUITools.AddChild(this.gameObject,obj);
		}
	}

	private void DeleteFx()
	{
		if( fx != null )
		{
			GameObject.Destroy(fx);
		}
	}

	/// <summary>
	/// Builds an NGUI colour-tagged "owned/needed" string for the next upgrade. With 3 owned and 10
	/// needed it gives "[D51D1DFF]3[FFFFFFFF]/10", which is red because the player has too few.
	/// Only the last nonzero cost token is kept, and the string is empty if there is none.
	/// </summary>
	private string setUpgradeCost(string unitName)
	{
		var data = Lanes.Content.Parser;
		string tokenColor = string.Empty;			
		
		ServiceMessages.Upgrade upgrade = Model.Unit.FindUpgrade(unitName, PlayerProfile.Instance.data, data);
		int tokenAmount = Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, Lanes.Content.Parser, unitName);
		
		foreach(ServiceMessages.Token t in upgrade.cost.tokens)
		{
			if(t.quantity != 0)
			{
				string color = tokenAmount < t.quantity ? "[D51D1DFF]" : "[B5FF49FF]";
				tokenColor = color + tokenAmount.ToString() + "[FFFFFFFF]/" + t.quantity.ToString();
			}
		}

		return tokenColor;
	}

	private void setBackground()
	{
		// This card always shows the unlocked background.
		card_background[(int)GiftTokenCard.CardBackground.Locked].SetActive(false);
		card_background[(int)GiftTokenCard.CardBackground.Unlocked].SetActive(true);
	}
	
	private void setFrameRarity()
	{
		Common.Rarity rarity = Lanes.Content.UnitsData[unit.name].rarity;
		FrameRarity r;
		
		// Any rarity other than Common, Rare or Epic falls to the Common frame, so this switch
		// never selects Legend.
		switch(rarity)
		{
		case Common.Rarity.Common:
			r = FrameRarity.Common;
			break;
		case Common.Rarity.Rare:
			r = FrameRarity.Rare;
			break;
		case Common.Rarity.Epic:
			r = FrameRarity.Epic;
			break;
		default:
			r = FrameRarity.Common;
			break;
		}

		// Exactly the frame whose index equals the enum value is active. For example, Epic leaves
		// only index 2 on.
		for( int i = 0; i < frame_rarity.Count(); i++)
		{
			frame_rarity[i].SetActive((int)r == i);		
		}
	}

	private void OnClick()
	{
		FriendsController.Instance.SetGiftRequest( unit.name );
	}
}
