/*
 * Sets its UITexture's main texture to the Resources asset whose path arrives on the configured
 * string message. Awake subscribes only when a message is set, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class Hud_SetUITextureOnMessage : MonoBehaviour {
    public MessengerEventsEnum message;

    private UITexture texture;
    private bool isInitialized;

    void Awake() {
        if (message != MessengerEventsEnum.NONE)
        {
            isInitialized = true;
            Messenger<string>.AddListener(message, SetTextureEventCallback);
        }
        else
        {
            Debug.LogError("Hud_LabelByMessage : missing type on object name: " + name);
        }

        texture = gameObject.GetComponent<UITexture>();
    }

    private void SetTextureEventCallback(string newTexture)
    {
        // The payload is a Resources path. If that path has no Texture, the as-cast gives null and
        // mainTexture is cleared.
        texture.mainTexture = Resources.Load(newTexture) as Texture;
    }

    private void OnDestroy()
    {
        if (isInitialized)
        {
            Messenger<string>.RemoveListener(message, SetTextureEventCallback);
        }
    }
}
