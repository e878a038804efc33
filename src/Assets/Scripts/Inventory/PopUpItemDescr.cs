/*
 * Fills the description popup for a token or a material from the id passed to Initialize, each
 * time the popup is enabled. Initialize must run before the popup is activated, or OnEnable sees
 * the old id. Token popups show name, icon, owned amount and the heroes that use that token, with
 * their element backgrounds. Material popups show name, long description, icon and owned amount.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopUpItemDescr : MonoBehaviour {
    public enum item_types {
        TOKEN,
        MATERIAL
    }

    /// <summary>
    /// Set in the inspector; picks which OnEnable branch runs.
    /// </summary>
    public item_types item_type;
    //  Title
    public UILabel title;
    //  expansion image
    public UISprite item_icon;
    //  Label value
    public UILabel label_value;
    //  containers with heroes images
    public UI2DSprite[] heroes_sprites;
    //  Adding description label only for Materials------------------------
    public UILabel materialDescription;
    private string item_id;
    //---------------------------------------------------------------------

    public void Initialize(string item_id)
    {
        this.item_id = item_id;
    }

    private void OnEnable()
    {
        if(item_type == item_types.TOKEN && !string.IsNullOrEmpty(item_id))
        {
            title.text = InGame.Utils.LocUtils.Localize(Lanes.Content.Tokens[item_id].name);
            item_icon.spriteName = item_id + "_token2d";
            int token_amount = Lanes.UnitExtensions.GetNumTokens(PlayerProfile.Instance.data, item_id);
            label_value.text = token_amount.ToString();
            // Only token popups list heroes; material popups fill materialDescription instead.
            FillContainerHeroes();
        }
        else if(item_type == item_types.MATERIAL && item_id != string.Empty)
        {
            title.text = InGame.Utils.LocUtils.Localize(Lanes.Content.Materials[item_id].tid_name);
            materialDescription.text = InGame.Utils.LocUtils.Localize(Lanes.Content.Materials[item_id].text_long);
            item_icon.spriteName = Lanes.Content.Materials[item_id].icon;
            int material_amount = Lanes.UnitExtensions.GetNumMaterials(PlayerProfile.Instance.data, Lanes.Content.Parser, item_id);
            label_value.text = material_amount.ToString();
        }
    }

    /// <summary>
    /// Hides every slot first, then fills slots in order for each unit whose token_name matches the
    /// id; slots beyond the matches stay hidden.
    /// </summary>
    private void FillContainerHeroes()
    {
        foreach(UI2DSprite item in heroes_sprites)
            item.transform.gameObject.SetActive(false);
        List<KeyValuePair<string, Lanes.UnitData>> list_keys = Lanes.Content.UnitsData.ToList().FindAll( o => o.Value.token_name == item_id);
        int pos_container = 0;
        foreach(KeyValuePair<string, Lanes.UnitData> item in list_keys)
        {
            ServiceMessages.Unit unit = Model.Unit.FindUnit(item.Value.prefab, PlayerProfile.Instance.data, false);
            heroes_sprites[pos_container].sprite2D = Lanes.UnitExtensions.GetAvatarS(unit, Lanes.Avatar.Button);
            heroes_sprites[pos_container].transform.gameObject.SetActive(true);
            // Uses the same element lookup as the cards, so unknown units show the nature
            // background.
            string element = Inventory.CardController.GetElement(item.Value.id);
            SetColorElement(heroes_sprites[pos_container].transform, element);
            pos_container++;
        }
    }

    /// <summary>
    /// Expects each hero slot to have children "bg_Blue", "bg_Green" and "bg_Red"; exactly one is
    /// shown for water, fire or nature.
    /// </summary>
    private void SetColorElement(Transform obj, string element)
    {
        Transform transform_blue = obj.FindChild("bg_Blue");
        Transform transform_green = obj.FindChild("bg_Green");
        Transform transform_red = obj.FindChild("bg_Red");
        transform_blue.gameObject.SetActive(element == "water");
        transform_red.gameObject.SetActive(element == "fire");
        transform_green.gameObject.SetActive(element == "nature");
    }
}
