/*
 * A box shown for collection toward a target from GetWorldPosition. init stores the target and
 * shows the object, a guaranteed token shows the sprite token + "_token2d", and a click hides the
 * box.
 */
using UnityEngine;

public class GachaBoxCollecting : MonoBehaviour
{
    public UISprite box_sprite;
    public UISprite token_sprite;

    public GetWorldPosition.Objects target { get; private set; }

    public void init(GetWorldPosition.Objects target)
    {
        this.target = target;
        gameObject.SetActive(true);
    }

    public void setGuaranteedToken(string token)
    {
        if (token_sprite == null)
            return;
        token_sprite.spriteName = token + "_token2d";
        token_sprite.gameObject.SetActive(true);
    }

    void OnClick()
    {
        gameObject.SetActive(false);
    }
}
