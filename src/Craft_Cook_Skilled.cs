/*
 * Builds a localized skill description for a level: parameter × level, times 100 when isPercent is
 * set, rounded to a whole number and passed as the template's argument.
 */
using UnityEngine;
using Undying;

/// <summary>
/// 厨师精通
/// </summary>
public class Craft_Cook_Skilled : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.05f;
    public bool isPercent = true;
    public string DescriptionTerm = "Craft_Cook_Skilled_Des";

    public string GetDescription(int level)
    {
        // With the defaults, level 3 gives 0.05 × 3 = 0.15, then 15, so the text shows "15"; level
        // 0 shows "0".
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        // The result is also stored in descriptionOutput, which each call overwrites.
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
