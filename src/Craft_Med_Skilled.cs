/*
 * Builds a localized skill description for a level: parameter × level, times 100 when isPercent is
 * set, rounded and formatted into the translated template.
 */
using UnityEngine;
using Undying;

/// <summary>
/// 药师精通
/// </summary>
public class Craft_Med_Skilled : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.05f;
    public bool isPercent = true;
    public string DescriptionTerm = "Craft_Med_Skilled_Des";

    public string GetDescription(int level)
    {
        // With the defaults, level 2 gives 0.05 × 2 = 0.1, then 10, so the text shows "10".
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        // The result is also kept in descriptionOutput, which each call overwrites.
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
