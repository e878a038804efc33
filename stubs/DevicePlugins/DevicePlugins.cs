// Stand-in for the device plugins iOSDeviceId (the saved device id in the iOS keychain) and UniAndroidPermission (Android runtime permissions): this machine keeps no keychain id and needs no permission.
using System;

public static class iOSDeviceId
{
    public static void deleteDeviceUID() { }
}

public enum AndroidPermission
{
    WRITE_EXTERNAL_STORAGE
}

public static class UniAndroidPermission
{
    public static void RequestPermission(AndroidPermission permission, Action onAllow, Action onDeny)
    {
        if (onAllow != null) onAllow();
    }
}
