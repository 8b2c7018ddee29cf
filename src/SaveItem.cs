using System;

/// <summary>
/// What a save slot shows of its save: when in the game it was made, what it holds and whether
/// it can be loaded.
/// </summary>
[Serializable]
public class SaveItem
{
    /// <summary>
    /// The item of a slot that holds no save.
    /// </summary>
    public static SaveItem Empty => new SaveItem { empty = true };

    private bool empty;

    public int id;
    public int day;
    public int hour;
    public int minute;
    public int itemCount;
    public int sceneCount;
    public int difficultyLevel;
    public DateTime saveTime;
    public bool isAutoSave;
    public bool isEndlessModeSave;
    public bool isBroken;
    public int remainRetryCount;

    public bool isEmpty() => empty;
}
