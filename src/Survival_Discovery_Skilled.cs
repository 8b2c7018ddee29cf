/*
 * Builds a localized skill description for a level: parameter × level, times 100 when isPercent is
 * set, rounded to a whole number and formatted into the translated template.
 */
using UnityEngine;
using Undying;

public class Survival_Discovery_Skilled : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.05f;
    public bool isPercent = true;
    public string DescriptionTerm = "Survival_Discovery_Skilled_Des";

    public string GetDescription(int level)
    {
        // With the defaults, level 2 gives 0.05 × 2 = 0.1, then 10, so the text shows "10".
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
