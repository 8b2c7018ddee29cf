/*
 * Builds a localized skill description for a level from parameter × level. The value is scaled by
 * 100 only when isPercent is set, then rounded and formatted into the translated template.
 */
using UnityEngine;
using Undying;

/// <summary>
/// 效率制作
/// </summary>
public class Craft_Efficacy : MonoBehaviour, ISkillDescriptionProvider
{
    public bool isPercent;
    public string descriptionOutput = string.Empty;
    public float parameter = 1;
    public string DescriptionTerm = "Craft_Efficacy_Des";

    public string GetDescription(int level)
    {
        // With the defaults, isPercent is false and parameter is 1, so level 2 yields "2";
        // Inspector values replace these defaults.
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
