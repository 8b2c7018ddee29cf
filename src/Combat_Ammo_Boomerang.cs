/*
 * Builds a skill description by scaling parameter by level. The result is made a percentage when
 * isPercent is set, rounded, and inserted into the translated text for DescriptionTerm.
 */
using UnityEngine;
using Undying;

public class Combat_Ammo_Boomerang : MonoBehaviour, ISkillDescriptionProvider
{
    public string GetDescription(int level)
    {
        float value = parameter * level;
        if (isPercent)
        {
            value *= 100f;
        }
        // Example: parameter 0.04 at level 3 gives 0.12, which times 100 is 12, so "12" fills the
        // {0} slot.
        int rounded = Mathf.RoundToInt(value);
        string text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }

    public string descriptionOutput = string.Empty;
    public float parameter = 0.04f;
    public bool isPercent = true;
    public string DescriptionTerm = "Combat_Ammo_Boomerang_Des";
}
