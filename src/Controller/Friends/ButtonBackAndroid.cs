using System.Collections.Generic;
using UnityEngine;

// The device's back key clicks the button of the most recently enabled ButtonBackAndroid, once per press; one that
// hands the key on (the main menu's own, under every panel) tells BACK_BUTTON_CLICKED's listeners instead.
public class ButtonBackAndroid : MonoBehaviour
{
    static readonly List<ButtonBackAndroid> enabledButtons = new List<ButtonBackAndroid>();
    static int handledFrame = -1;

    public bool handOn;

    void OnEnable()
    {
        enabledButtons.Remove(this);
        enabledButtons.Add(this);
    }

    void OnDisable()
    {
        enabledButtons.Remove(this);
    }

    void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape) || handledFrame == Time.frameCount || enabledButtons[enabledButtons.Count - 1] != this)
        {
            return;
        }
        handledFrame = Time.frameCount;
        if (handOn)
        {
            Messenger.Broadcast(MessengerEventsEnum.BACK_BUTTON_CLICKED);
            return;
        }
        gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }
}
