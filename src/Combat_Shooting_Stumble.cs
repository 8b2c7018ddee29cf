/*
 * Formats a translated skill description with parameter times level, as a rounded percentage when
 * isPercent is set, and caches the text in descriptionOutput.
 */
using UnityEngine;
using Undying;

public class Combat_Shooting_Stumble : MonoBehaviour, ISkillDescriptionProvider
{
    public string GetDescription(int level)
    {
        float value = parameter * level;
        if (isPercent)
        {
            value *= 100f;
        }
        // Example: parameter 0.1 at level 2 is 0.2, which times 100 rounds to 20.
        int rounded = Mathf.RoundToInt(value);
        string text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }

    public string descriptionOutput = string.Empty;
    public float parameter = 0.1f;
    public bool isPercent = true;
    public string DescriptionTerm = "Combat_Shooting_Stumble_Des";
}
