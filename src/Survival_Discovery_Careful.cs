/*
 * Builds a localized skill description for a level: parameter × level, times 100 when isPercent is
 * set, rounded to a whole number and formatted into the translated template.
 */
using UnityEngine;
using Undying;

/// <summary>
/// 收集功能加成
/// </summary>
public class Survival_Discovery_Careful : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.05f;
    public bool isPercent = true;
    public string DescriptionTerm = "Survival_Discovery_Careful_Des";

    public string GetDescription(int level)
    {
        // With the defaults, level 6 gives 0.05 × 6 = 0.3, then 30, so the text shows "30".
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        // The result is also kept in descriptionOutput, which each call overwrites.
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
