/*
 * Builds a localized skill description for a level: parameter × level, times 100 when isPercent is
 * set, rounded and formatted into the translated template.
 */
using UnityEngine;
using Undying;

public class Craft_Saving : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.1f;
    public bool isPercent = true;
    public string DescriptionTerm = "Craft_Saving_Des";

    public string GetDescription(int level)
    {
        // With the default 0.1, level 2 gives 0.2, then 20, so the text shows "20".
        float value = parameter * level;
        if (isPercent) value *= 100;
        var rounded = Mathf.RoundToInt(value);
        var text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }
}
