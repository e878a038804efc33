/*
 * Hides its object at startup and shows it again when a chosen Messenger event fires, optionally
 * fading an attached UIPanel in.
 */
using UnityEngine;

public class Hud_ActivateOnMessage : MonoBehaviour
{
    public MessengerEventsEnum message;
    public bool forceChildActivate;
    public bool withAlphaTween;
    private bool isInitialized = false;

    private void Awake()
    {
        if (message != Messenger.INVALID)
        {
            isInitialized = true;
            // The listener is removed only in OnDestroy, so it keeps working while the object is
            // inactive.
            Messenger.AddListener(message, EnableEventCallback);
        }
        else
        {
            Debug.LogError("Hud_ActivateOnMessage : missing type on object name: " + this.name);
        }

        if (forceChildActivate)
        {
            foreach (Transform child in this.transform)
            {
                child.gameObject.SetActive(true);
            }
        }

        // Runs after registering, so the object waits hidden for the message.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (isInitialized)
        {
            Messenger.RemoveListener(message, EnableEventCallback);
        }
    }

    private void EnableEventCallback()
    {
        this.gameObject.SetActive(true);

        if (withAlphaTween == true)
        {
            UIPanel panel = gameObject.GetComponent<UIPanel>();
            if (panel != null)
            {
                // The panel starts fully transparent and fades to full alpha over half a second.
                panel.alpha = 0f;
            }
            TweenAlpha.Begin(gameObject, 0.5f, 1f);
        }
    }
}
