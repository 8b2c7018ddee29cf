using System;

/// <summary>
/// Something whose durability a bar shows: the value from 0 to 1, a dirty flag set when it
/// changes, and events to refresh or show the bar.
/// </summary>
public interface IDurableSource
{
    float DurableValue { get; }
    bool DurableValueDirty { get; set; }
    event Action OnDurableValueChange;
    event Action<bool> OnManualShowDurable;
}
