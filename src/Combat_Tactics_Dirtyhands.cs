/*
 * Produces a skill description string from parameter times level. The value is shown as a rounded
 * percentage when isPercent is set and stored in descriptionOutput.
 */
using UnityEngine;
using Undying;

public class Combat_Tactics_Dirtyhands : MonoBehaviour, ISkillDescriptionProvider
{
    public string GetDescription(int level)
    {
        float value = parameter * level;
        if (isPercent)
        {
            value *= 100f;
        }
        // Example: parameter 0.05 at level 3 gives 0.15, then 15 after scaling and rounding.
        int rounded = Mathf.RoundToInt(value);
        string text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }

    public string descriptionOutput = string.Empty;
    public float parameter = 0.05f;
    public bool isPercent = true;
    public string DescriptionTerm = "Combat_Tactics_Dirtyhands_Des";
}
