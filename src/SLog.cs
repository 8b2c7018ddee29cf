using UnityEngine;

/// <summary>
/// The game's log helper: a message with an optional tag or context object.
/// </summary>
public static class SLog
{
    public static void Print(string message)
    {
        Debug.Log(message);
    }

    public static void Warning(string tag, string message)
    {
        Debug.LogWarning($"[{tag}] {message}");
    }

    public static void Error(string message)
    {
        Debug.LogError(message);
    }

    public static void Error(string tag, object message)
    {
        Debug.LogError($"[{tag}] {message}");
    }

    public static void Error(Object context, string message)
    {
        Debug.LogError(message, context);
    }
}
