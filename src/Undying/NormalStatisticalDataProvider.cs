/*
 * Statistic provider that reads a recorded value by its serialized type-name string from
 * StatisticsService, and returns the translated term with the value as text.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Statistics/NormalStatisticalDataProvider")]
    public class NormalStatisticalDataProvider : StatisticalDataProvider
    {
        [SerializeField]
        private string statisticalDataType;
        [SerializeField]
        private string term;
        /// <summary>
        /// Returns the names of every StatisticalDataType member as strings.
        /// </summary>
        public string[] StatisticalDataTypeStrings => System.Enum.GetNames(typeof(StatisticalDataType));
        public override (string, string) GetDataString()
        {
    
            var recordValue = StatisticsService.GetRecordValue(statisticalDataType);
            return (LanguageService.GetTranslation(term), recordValue.ToString());
        }
    }
}
