/*
 * Draws a control bar whose fill is set by SetDomination. For half a second after any change,
 * FixedUpdate shows an overlay and tints the gaining side with its dominating color. After that,
 * both sides return to their normal colors. SetIcon maps known pickup ids to sprite names and
 * leaves the icon unchanged for any other id.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlBonusUI : MonoBehaviour
{
    public UISprite sprite;
    public UISprite dominatingSprite;

    public UISprite icon;

    public UISprite playerSprite;
    public Color playerColor;
    public Color playerColorDominating;

    public UISprite enemySprite;
    public Color enemyColor;
    public Color enemyColorDominating;

    private bool invert;
    /// <summary>
    /// Starts at 1, past the 0.5-second window, so no overlay shows before the first change.
    /// </summary>
    private float timeSinceLastChange = 1;


    public void SetIcon(string pickupId)
    {
        var converterMap = new Dictionary<string, string>();
        converterMap.Add("PICKUP_MANA", "icon_pickup_mana");
        converterMap.Add("PICKUP_INVINCIBLE", "icon_pickup_shield");
        converterMap.Add("PICKUP_DMG", "icon_pickup_damage");

        if (converterMap.ContainsKey(pickupId))
        {
            icon.spriteName = converterMap[pickupId];
        }
    }

    public void SetDomination(float value)
    {
		// Setting the same value does not restart the highlight. A decrease sets invert, which the
		// enemy side treats as gaining.
		if (sprite.fillAmount != value) {
			invert = sprite.fillAmount > value;
			sprite.fillAmount = value;
			timeSinceLastChange = 0;
		}
    }

    void FixedUpdate()
    {
        bool isChanging = timeSinceLastChange < 0.5;
        dominatingSprite.gameObject.SetActive(isChanging);

        if (!isChanging)
        {
            if (playerSprite)
            {
                playerSprite.color = playerColor;
            }
            if(enemySprite)
            {
                enemySprite.color = enemyColor;
            }
        }
        else
        {
            if (invert)
            {
                if (playerSprite)
                {
                    playerSprite.color = playerColor;
                }
                if (enemySprite)
                {
                    enemySprite.color = enemyColorDominating;
                }
            }
            else
            {
                if (playerSprite)
                {
                    playerSprite.color = playerColorDominating;
                }
                if (enemySprite)
                {
                    enemySprite.color = enemyColor;
                }
            }
        }

        if (isChanging)
        {
            dominatingSprite.invert = invert;
            // When inverted, the overlay covers the other part of the bar, drawn from the opposite
            // end; a drop to 0.3 gives 0.7.
            dominatingSprite.fillAmount = !invert ? sprite.fillAmount : 1.0f - sprite.fillAmount;
            // Time only advances while changing, so the timer stops at the first value of 0.5 or
            // more.
            timeSinceLastChange += Time.fixedDeltaTime;
        }
    }
}
