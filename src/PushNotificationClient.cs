/*
 * Awake makes this component the static Instance, replacing any earlier one, and sets LaunchType
 * to "default".
 */
using UnityEngine;

public class PushNotificationClient : MonoBehaviour
{
    public static PushNotificationClient Instance { get; private set; }

    public string LaunchType { get; private set; }

    public bool HasDeviceToken { get; private set; }

    private void Awake()
    {
        Instance = this;
        LaunchType = "default";
    }
}
