/// <summary>
/// A process-wide static string, null until something assigns it.
/// </summary>
public static class BannedID {
  public static string id;
}
