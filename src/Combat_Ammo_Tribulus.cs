/*
 * Builds a skill description from parameter times level, scaled to a percentage only when
 * isPercent is set, then rounded and inserted into a translated text.
 */
using UnityEngine;
using Undying;

public class Combat_Ammo_Tribulus : MonoBehaviour, ISkillDescriptionProvider
{
    /// <summary>
    /// Left false by default, so with parameter 1, level 4 yields "4" rather than "400".
    /// </summary>
    public bool isPercent;

    public string GetDescription(int level)
    {
        float value = parameter * level;
        if (isPercent)
        {
            value *= 100f;
        }
        int rounded = Mathf.RoundToInt(value);
        string text = rounded.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), text);
        return descriptionOutput;
    }

    public string descriptionOutput = string.Empty;
    public float parameter = 1f;
    public string DescriptionTerm = "Combat_Ammo_Tribulus_Des";
}
