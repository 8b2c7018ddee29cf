/*
 * Unlike the other description providers, this one counts down as parameter minus level with no
 * rounding. For example, 13 at level 3 gives "10", and levels above 13 give negative numbers.
 */
using Undying;
using UnityEngine;

public class Survival_Gather_Converge : MonoBehaviour, ISkillDescriptionProvider
{
    public string descriptionOutput = string.Empty;
    public int parameter = 13;
    public bool isPercent = false;
    public string DescriptionTerm = "Survival_Gather_Converge_Des";

    public string GetDescription(int level)
    {
        var result = parameter - level;
        var finalFormattedValue = result.ToString();
        descriptionOutput = string.Format(LanguageService.GetTranslation(DescriptionTerm), finalFormattedValue);
        return descriptionOutput;
    }
}
