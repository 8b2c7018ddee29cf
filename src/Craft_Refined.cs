/*
 * Builds a localized skill description for a level: parameter × level, times 100 when isPercent is
 * set, rounded and formatted into the translated template.
 */
using UnityEngine;
using Undying;

/// <summary>
/// 物品精炼
/// </summary>
public class Craft_Refined : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.1f;
    public bool isPercent = true;
    public string DescriptionTerm = "Craft_Refined_Des";

    public string GetDescription(int level)
    {
        // With the default 0.1, level 3 gives 0.3, then 30, so the text shows "30".
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        // The result is also kept in descriptionOutput, which each call overwrites.
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
