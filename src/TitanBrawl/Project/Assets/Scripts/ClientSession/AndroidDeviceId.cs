using System;
using UnityEngine;

public static class AndroidDeviceId {
  const string DeviceIdPref = "AndroidDeviceId";

  /// <summary>
  /// An id made once for this install and kept in the PlayerPrefs, so the device stays the same across runs.
  /// </summary>
  public static string generateDeviceUniqueIdentifier() {
    string id = PlayerPrefs.GetString(DeviceIdPref, string.Empty);
    if (string.IsNullOrEmpty(id)) {
      id = Guid.NewGuid().ToString("N");
      PlayerPrefs.SetString(DeviceIdPref, id);
      PlayerPrefs.Save();
    }
    return id;
  }
}
