/*
 * Builds a localized skill description for a level from parameter × level. The value is scaled by
 * 100 when isPercent is set, then rounded and formatted into the translated template.
 */
using UnityEngine;
using Undying;

public class Craft_Germicidal : MonoBehaviour, ISkillDescriptionProvider
{
    public bool isPercent;
    public string descriptionOutput = string.Empty;
    public float parameter = 1;
    public string DescriptionTerm = "Craft_Germicidal_Des";

    public string GetDescription(int level)
    {
        // With the defaults, isPercent is false and parameter is 1, so level 5 yields "5".
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
