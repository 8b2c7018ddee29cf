/*
 * Statistic provider that shows the number of passed locations over a fixed total of 625, as
 * count/625, with no clamping.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/VisitedLocationsStatisticalDataProvider")]
    public class VisitedLocationsStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string term;
        public override (string, string) GetDataString()
        {
            var passedLocation = Undying.World.GameWorldBase.Instance.passedLocation.Count;
            return (LanguageService.GetTranslation(term), $"{passedLocation}/625");
        }
    }
}
