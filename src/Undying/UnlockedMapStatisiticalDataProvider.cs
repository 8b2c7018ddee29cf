/*
 * Statistic provider that shows the unlocked locations out of the location database's total, as
 * count/total.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/UnlockedMapStatisiticalDataProvider")]
    public class UnlockedMapStatisiticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string term;
        [SerializeField]
        private LocationDatabase locationDatabase;
        public override (string, string) GetDataString()
        {
            var unlockedLocation = Undying.World.GameWorldBase.Instance.hasUnlockedLocations.Count;
            var mapCount = locationDatabase.Locations.Count;
            // Clamps to the database size so the count never exceeds the total; e.g. 12 unlocked
            // of 10 shows 10/10.
            unlockedLocation = Mathf.Clamp(unlockedLocation, 0, mapCount);
            return (LanguageService.GetTranslation(term), $"{unlockedLocation}/{mapCount}");
        }
    }
}
