/*
 * Holds branch options keyed by Yarn title and lets callers find one and test whether its task
 * conditions allow it. Lookups scan data in order and take the first entry whose YarnTitle matches
 * exactly. Each option tests its condition ids through the imported CheckTaskPassed.
 */
using UnityEngine;
using static Undying.StorylineService;

[CreateAssetMenu(menuName = "Data/Yarn_BranchOption")]
public class BranchOptionsData : Undying.IGameData
{
    public OptionData[] data;

    /// <summary>
    /// The asset's name serves as its id.
    /// </summary>
    public override string GetId()
    {
        return name;
    }

    /// <summary>
    /// Returns true when any entry's YarnTitle equals titleId, using the same scan as GetYarnData.
    /// </summary>
    public bool TryGetYarnTitle(string titleId)
    {
        for (int i = 0; i < data.Length; i++)
        {
            if (titleId == data[i].YarnTitle)
            {
                return true;
            }
        }
        return false;
    }

    public OptionData GetYarnData(string titleId)
    {
        for (int i = 0; i < data.Length; i++)
        {
            if (titleId == data[i].YarnTitle)
            {
                return data[i];
            }
        }
        // No match yields null, so callers must check the result before using it.
        return null;
    }
}

[System.Serializable]
public class OptionData
{
    public string YarnTitle;
    [SerializeField] string[] StartTaskConditionId;
    [SerializeField] string[] EndTaskConditionId;

    /// <summary>
    /// Returns true as soon as one start id passes. An empty array gives false, so an option with
    /// no start conditions never opens.
    /// </summary>
    public bool CheckStartTaskCondition()
    {
        if (StartTaskConditionId.Length > 0)
        {
            for (int i = 0; i < StartTaskConditionId.Length; i++)
            {
                if (CheckTaskPassed(StartTaskConditionId[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Uses the inverse rule: any passed end id closes the option and returns false, while an empty
    /// array gives true.
    /// </summary>
    public bool CheckEndTaskCondition()
    {
        if (EndTaskConditionId.Length > 0)
        {
            for (int i = 0; i < EndTaskConditionId.Length; i++)
            {
                if (CheckTaskPassed(EndTaskConditionId[i]))
                {
                    return false;
                }
            }
        }
        return true;
    }
}
