/*
 * Rounds parameter times level, scaled by 100 when isPercent is set, and formats it into the
 * translated term. For example, 0.1 at level 1 gives 10. The result is also cached in
 * descriptionOutput.
 */
using Undying;
using UnityEngine;

public class Survival_FishNHunt_Pisces : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.1f;
    public bool isPercent = true;
    public string DescriptionTerm = "Survival_FishNHunt_Pisces_Des";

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
