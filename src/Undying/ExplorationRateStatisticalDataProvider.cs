/*
 * Statistic provider that adds up one minus the resource ratio of each available location, divides
 * the sum by the configured total location count, and clamps the result to 0..1. It returns the
 * value as a percentage with two decimals.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/LocationExplorationRateStatisticalDataProvider")]
    public class ExplorationRateStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string term;
        [SerializeField]
        private int totalLocationCount;


        public override (string, string) GetDataString()
        {
            float resourceRatioSum = 0.0f;
            var availableLocationIdArray = GameLocationService.GetAllAvailableLocations();
            foreach (var locationId in availableLocationIdArray)
            {
                resourceRatioSum += 1 - WorldService.GetLocationResourceRatio(locationId);
            }
            // e.g. ratios 0.25 and 0.5 with a total count of 4 give (0.75 + 0.5) / 4 = 0.3125,
            // shown as 31.25%.
            var globalResourceRatio = Mathf.Clamp01(resourceRatioSum / totalLocationCount);
            return (LanguageService.GetTranslation(term), $"{globalResourceRatio * 100:F2}%");
        }
    }
}
