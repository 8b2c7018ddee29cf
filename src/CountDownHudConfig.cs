/*
 * An asset of tuning values for a countdown HUD: the warning threshold and colour, how often the
 * heartbeat grows, and hour ranges that each have their own beat interval.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Conf/CountDownHubConfig")]
public class CountDownHudConfig : ScriptableObject
{
    [Tooltip("剩余多少小时倒计时变为红色")]
    public int warningHour;

    [Tooltip("每隔几小时心跳效果变大一次")]
    public int hoursPerPulse;

    [Tooltip("不同阶段的时间区间")]
    public TimeRangePulse[] timeRange;

    [Tooltip("WarningHour的时候倒计时颜色")]
    public Color timeColor;

    [Tooltip("Hr字母的大小")]
    public int hrSize;
}
/// <summary>
/// Marked Serializable so that timeRange entries can be edited in the inspector and saved with the
/// asset.
/// </summary>
[Serializable]
public class TimeRangePulse{
    [Tooltip("起始时间")]
    public int startHour;
    
    [Tooltip("结束时间")]
    public int endHour;

    [Tooltip("此区间心跳频率（每几秒跳一次）")]
    public float heartFrequency;
}
