/*
 * Builds a localized skill description for a level: parameter × level, times 100 when isPercent is
 * set, rounded and formatted into the translated template.
 */
using UnityEngine;
using Undying;

/// <summary>
/// 资源回收精通
/// </summary>
public class Craft_Recycle_Skilled : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.05f;
    public bool isPercent = true;
    public string DescriptionTerm = "Craft_Recycle_Skilled_Des";

    public string GetDescription(int level)
    {
        // With the defaults, level 5 gives 0.05 × 5 = 0.25, then 25, so the text shows "25".
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        // The result is also kept in descriptionOutput, which each call overwrites.
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
