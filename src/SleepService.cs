using System;
using Undying;

/// <summary>
/// Sleeping: what a sleep would do, and starting one; the rest system assigns the *Impl
/// delegates.
/// </summary>
public static class SleepService
{
    public static Action ClearSleepInfoImpl;
    public static Func<bool> GetIsFromSleepImpl;
    public static Func<float, SleepAttributeInfo> PredictAttributeChangeInfoImpl;
    public static Action<float, string> SetSleepImpl;

    public static SleepAttributeInfo PredictAttributeChangeInfo(float sleepMinutes)
    {
        return PredictAttributeChangeInfoImpl(sleepMinutes);
    }

    public static void SetSleep(float minutes, string sleepLevelId)
    {
        SetSleepImpl?.Invoke(minutes, sleepLevelId);
    }
}
