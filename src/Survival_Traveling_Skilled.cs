/*
 * Produces the description value as parameter times level, turned into a rounded percentage when
 * isPercent is set. For example, 0.05 at level 10 gives 50. It is inserted into the translated
 * term and stored in descriptionOutput.
 */
using Undying;
using UnityEngine;

public class Survival_Traveling_Skilled : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.05f;
    public bool isPercent = true;
    public string DescriptionTerm = "Survival_Traveling_Skilled_Des";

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
