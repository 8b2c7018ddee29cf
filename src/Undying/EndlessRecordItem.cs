/*
 * Displays one endless-mode record as a row of texts, or hides its content when empty. RecordIndex
 * and SlotIndex are set by the caller, and a RecordIndex of -1 marks the item as empty.
 */
using UnityEngine;

using UnityEngine.UI;

using System.Globalization;
using System.Collections.Generic;
namespace Undying
{
    public class EndlessRecordItem : MonoBehaviour
    {
        [SerializeField]
        private Text _txtDay;
        [SerializeField]
        private Text _txtDie;
        [SerializeField]
        private Text _txtSymptoms;
        [SerializeField]
        private Text _txtDecline;
        [SerializeField]
        private Text _txtMaps;
        [SerializeField]
        private Text _txtDate;

        [SerializeField]
        private GameObject _contentRoot;

        /// <summary>
        /// Death reasons paired with their localisation keys; a reason not listed here makes the
        /// lookup in SetRecord throw.
        /// </summary>
        private static Dictionary<GameOverReason, string> s_GameOverReasonTextKeyMap = new Dictionary<GameOverReason, string>()
        {
            { GameOverReason.Battle, "UI/CauseOfDeath/Combat" },
            { GameOverReason.Sick, "UI/CauseOfDeath/Sick" },
            { GameOverReason.Infection, "UI/CauseOfDeath/Infection" },
            { GameOverReason.Food, "UI/CauseOfDeath/Food" },
            { GameOverReason.Water, "UI/CauseOfDeath/Water" },
            { GameOverReason.Symptom, "UI/CauseOfDeath/Symtom" },
            { GameOverReason.Timing, "UI/CauseOfDeath/LateNight" },
            { GameOverReason.None, "UI/CauseOfDeath/Other" },
        };

        public int RecordIndex { get; set; }
        public int SlotIndex { get; set; }
        

        public void SetEmpty()
        {
            // -1 makes HasRecord return false.
            RecordIndex = -1;
            _contentRoot.SetActive(false);
        }

        private EndlessModeRecord record;
        public void SetRecord(int recordIdx, EndlessModeRecord record)
        {
            // A negative recordIdx keeps the current RecordIndex, so the content is shown while
            // HasRecord still reflects the earlier value.
            if (recordIdx >= 0)
            {
                RecordIndex = recordIdx;
            }
            
            _contentRoot.SetActive(true);
            this.record = record;

            string diedTerm = s_GameOverReasonTextKeyMap[record.dieReason];
            _txtDie.text = LanguageService.GetTranslation(diedTerm);
            _txtDay.text = string.Format("{0}", record.day);
            _txtSymptoms.text = string.Format("{0}", record.symptomCount);
            _txtDecline.text = string.Format("{0}", record.declineCount);
            _txtMaps.text = string.Format("{0}", record.unlockedLocationCount);
            // Uses the general date and long time pattern of the player's current culture.
            _txtDate.text = record.RecordRealTime.ToString("G", CultureInfo.CurrentCulture);
        }

        public EndlessModeRecord GetRecord()
        {
            return record;
        }

        public bool HasRecord()
        {
            // True for any index of 0 or above.
            return RecordIndex >= 0;
        }
    }
}
