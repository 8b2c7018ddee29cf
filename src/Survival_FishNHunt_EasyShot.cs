/*
 * Description value is parameter times level, times 100 when isPercent is set, then rounded. For
 * example, 0.1 at level 5 gives 50. It is inserted into the translated term and stored in
 * descriptionOutput.
 */
using Undying;
using UnityEngine;

public class Survival_FishNHunt_EasyShot : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public float parameter = 0.1f;
    public bool isPercent = true;
    public string DescriptionTerm = "Survival_FishNHunt_EasyShot_Des";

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
