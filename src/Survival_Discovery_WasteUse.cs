/*
 * Builds the localized skill description for a level. It scales parameter linearly, turns the
 * result into a whole percentage when isPercent is set, and formats it into the translated term.
 * For example, 0.1 at level 3 gives 30. The last result is also kept in descriptionOutput.
 */
using Undying;
using UnityEngine;

public class Survival_Discovery_WasteUse : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.1f;
    public bool isPercent = true;
    public string DescriptionTerm = "Survival_Discovery_WasteUse_Des";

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
