/*
 * Shows a named avatar on a target by turning on one of its sprite, 2D sprite or texture and
 * turning the others off. A name with the Facebook marker, or a missing component of the asked
 * sprite type, falls back to the texture set to the empty avatar.
 */
using Lanes;
using UnityEngine;

public class AvatarManager
{
    public enum Type
    {
        sprite,
        sprite2d
    }

    const string FACEBOOK_AVATAR_ID = "<fb>";

    public static readonly AvatarManager Instance = new AvatarManager();

    public void Show(GameObject target, string avatarName, Type type)
    {
        if (target == null)
            return;
        // The true arguments also find inactive children, which matters because Show deactivates
        // the parts it hides.
        Show(target.GetComponentInChildren<UISprite>(true), target.GetComponentInChildren<UI2DSprite>(true), target.GetComponentInChildren<UITexture>(true), avatarName, type);
    }

    public void Show(UISprite sprite, UI2DSprite sprite2d, UITexture texture, string avatarName, Type type)
    {
        bool facebook = avatarName != null && avatarName.StartsWith(FACEBOOK_AVATAR_ID);
        bool showSprite = !facebook && type == Type.sprite && sprite != null;
        bool showSprite2d = !facebook && type == Type.sprite2d && sprite2d != null;
        if (sprite != null)
        {
            sprite.gameObject.SetActive(showSprite);
            if (showSprite)
                sprite.spriteName = avatarName + "_avatar";
        }
        if (sprite2d != null)
        {
            sprite2d.gameObject.SetActive(showSprite2d);
            if (showSprite2d)
                sprite2d.sprite2D = avatarName.GetUnitAvatar(Lanes.Avatar.Circle);
        }
        if (texture != null)
        {
            // The texture is on exactly when neither sprite is, for example for a Facebook name.
            texture.gameObject.SetActive(!showSprite && !showSprite2d);
            if (!showSprite && !showSprite2d)
                texture.mainTexture = Resources.Load<Texture2D>("Avatars/empty");
        }
    }
}
