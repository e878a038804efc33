/*
 * Shows the active pickup modifier of the player's or the enemy's invoker. Each FixedUpdate takes
 * the largest remaining modifier time and hides the widget when that time is zero. When the widget
 * first appears, the icon and label are set from the first modifier, and that time is stored as
 * the full-bar value. The bar then drains as the remaining time over that stored maximum.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class PickupController : MonoBehaviour
{
    public enum Team
    {
        Player = 0,
        Enemy = 1,
    }

    public UISprite sprite;
    public UISprite icon;
    public UILabel label;
    public Team team;

    [Tooltip("The game object that will be enabled/disabled according to the pickup state")]
    public GameObject widget;

    private Common.GameObject invoker;
    private float maxValue;

    void Start ()
    {
        widget.SetActive(false);
        // The invoker is fetched once here. If it is null, PickupTime returns 0 and the widget
        // stays hidden.
        invoker = (team == Team.Player ? GameManager.Instance.GetPlayerInvoker() : GameManager.Instance.GetEnemyInvoker());
    }
    
    void FixedUpdate ()
    {
        float value = PickupTime();

        if (value <= 0 && widget.activeSelf)
        {
            widget.SetActive(false);
        }
        
        if (value > 0)
        {
            if (!widget.activeSelf)
            {
                widget.SetActive(true);
                SetIcon();
                SetLabel();
                // The maximum is set only when the widget appears. If it appears with 10 seconds
                // and 4 seconds remain, the fill is 0.4.
                maxValue = value;
            }
            
            sprite.fillAmount = value / maxValue;
        }
    }

    private float PickupTime()
    {
        if (invoker == null)
        {
            return 0f;
        }

        // DefaultIfEmpty makes an empty modifier list yield 0 instead of Max throwing.
        return invoker.SummonerComponent.Modifiers.Select(o => o.time).DefaultIfEmpty(0f).Max();
    }

    private void SetIcon()
    {
        if (invoker.SummonerComponent.Modifiers.Count == 0)
        {
            return;
        }

        string pickupId = invoker.SummonerComponent.Modifiers[0].powerId;

        Dictionary<string, string> dictionary = new Dictionary<string, string>()
        {
            {"Pickup_Mana", "icon_pickup_mana"},
            {"Pickup_Invincible", "icon_pickup_shield"},
            {"Pickup_Damage", "icon_pickup_damage"}
        };

        // An unknown powerId leaves the icon unchanged; SetLabel treats an unknown ID the same
        // way.
        if (dictionary.ContainsKey(pickupId))
        {
            icon.spriteName = dictionary[pickupId];
        }
    }

    private void SetLabel()
    {
        if (invoker.SummonerComponent.Modifiers.Count == 0)
        {
            return;
        }

        string pickupId = invoker.SummonerComponent.Modifiers[0].powerId;

        Dictionary<string, string> dictionary = new Dictionary<string, string>()
        {
            {"Pickup_Mana", "Double Mana"},
            {"Pickup_Invincible", "Invincibility"},
            {"Pickup_Damage", "Double Damage"}
        };

        if (dictionary.ContainsKey(pickupId))
        {
            label.text = dictionary[pickupId];
        }
    }
}
