/*
 * Sets the sprite to the image of the content box that matches the gacha's type.
 */
using UnityEngine;
using ServiceMessages;

public class QuestRewardItemController : MonoBehaviour
{
    public UISprite sprite;

    public void SetGacha(Gacha gacha)
    {
        sprite.spriteName = Lanes.Content.Boxes[gacha.type.ToString()].image;
    }
}
