using UnityEngine;

/// <summary>
/// Utility class for outputting gameplay logs to Unity console.
/// </summary>
public sealed class GameplayLogger
{
  /// <summary>
  /// Off by default, so logging must be switched on at runtime as well.
  /// </summary>
  public static bool enabled = false;

  /// <summary>
  /// Calls to these methods are removed from builds where UNITY_EDITOR is not defined, including
  /// evaluation of their arguments.
  /// </summary>
  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public static void Log(string name)
  {
    if (enabled)
      Debug.Log(name);
  }

  [System.Diagnostics.Conditional("UNITY_EDITOR")]
  public static void LogError(string name)
  {
    if (enabled)
      Debug.LogError(name);
  }
}
