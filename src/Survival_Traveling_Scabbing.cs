/*
 * Rounds parameter times level, scaled by 100 only when isPercent is set, and formats it into the
 * translated term. For example, 1 at level 2 gives "2". The result is also kept in
 * descriptionOutput.
 */
using Undying;
using UnityEngine;

public class Survival_Traveling_Scabbing : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 1;
    public bool isPercent = false;

    public string DescriptionTerm = "Survival_Traveling_Scabbing_Des";

    public string GetDescription(int level)
    {
        var result = parameter * level;
        if (isPercent)
        {
            result *= 100;
        }

        var roundedOfCost = Mathf.RoundToInt(result);
        var finalFormattedValue = roundedOfCost.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), finalFormattedValue);
        return descriptionOutput;
    }
}
