/*
 * Shows pickup progress as a fill that shrinks as value grows, and picks the icon sprite from a
 * fixed table of pickup IDs.
 */
using System.Collections.Generic;

using UnityEngine;
using InGame.Utils;

public class PickupAnticipationUI : MonoBehaviour
{
    public UISprite sprite;
    public UISprite icon;

    public void SetValue(float value)
    {
        // A value of 0.25 gives a fill of 0.75.
        sprite.fillAmount = 1f - value;
    }

    public void SetIcon(string pickupId)
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>()
        {
            {"PICKUP_MANA", "icon_pickup_mana"},
            {"PICKUP_INVINCIBLE", "icon_pickup_shield"},
            {"PICKUP_DMG", "icon_pickup_damage"}
        };

        // An unknown ID leaves the current sprite as it is.
        if (dictionary.ContainsKey(pickupId))
        {
            icon.spriteName = dictionary[pickupId];
        }
    }
}
