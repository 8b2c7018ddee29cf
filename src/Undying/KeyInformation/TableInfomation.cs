/*
 * Two asset types that each hold a list of table rows together with a spreadsheet path and sheet
 * name; they contain no logic.
 */
using System.Collections.Generic;
using Undying;
using UnityEngine;

namespace Undying.KeyInformation
{
    [CreateAssetMenu(menuName = "Undying/Database/EndShowKeyInfoDatabase")]
    public class EndShowKeyInfoDatabase : ScriptableObject
    {
        [SerializeField] public string excelPath = "";
        [SerializeField] public string sheetName = "";
        /// <summary>
        /// Rows of end-show key information, editable in the inspector.
        /// </summary>
        [SerializeField] public List<EndShowKeyInfo> EndingShowKeyInformationDatas = new List<EndShowKeyInfo>();
    }

    [CreateAssetMenu(menuName = "Undying/Database/KeyInformationDatabase")]
    public class KeyInformationDatabase : ScriptableObject
    {
        [SerializeField] public string excelPath = "";
        [SerializeField] public string sheetName = "";
        [SerializeField] public List<KeyInfomationData> KeyInformationDatas = new List<KeyInfomationData>();
    }
}
