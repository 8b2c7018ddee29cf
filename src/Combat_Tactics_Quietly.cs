/*
 * Formats the translated description for this skill, inserting parameter times level, scaled to
 * percent when isPercent is true and rounded to an integer.
 */
using UnityEngine;
using Undying;

public class Combat_Tactics_Quietly : MonoBehaviour, ISkillDescriptionProvider
{
    public string GetDescription(int level)
    {
        float value = parameter * level;
        if (isPercent)
        {
            value *= 100f;
        }
        // Example: parameter 0.07 at level 2 is 0.14, so the text receives "14".
        int rounded = Mathf.RoundToInt(value);
        string text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }

    public string descriptionOutput = string.Empty;
    public float parameter = 0.07f;
    public bool isPercent = true;
    public string DescriptionTerm = "Combat_Tactics_Quietly_Des";
}
