/*
 * Shows a floating damage number at a world position through the UI popup named
 * "DamageNumberPopup". It does this only while the static ShowDamage flag is on, and the flag
 * starts off.
 */
using UnityEngine;

namespace Undying
{
    public static class DamageNumberService
    {
        public static bool ShowDamage = false;

        /// <summary>
        /// Runs at subsystem registration, so the flag returns to false at the start of each play
        /// session even when domain reload is disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reload()
        {
            ShowDamage = false;
        }

        public static void PopupDamageNumber(int value, Vector3 worldPosition)
        {
            if (!ShowDamage)
                return;
            
            UIPopup uiPopup = UIPopup.Get("DamageNumberPopup");
            uiPopup.SetTexts(value.ToString());
            RectTransform rectTransform = uiPopup.GetComponent<RectTransform>();
            // Detaching from any previous parent keeps the popup at worldPosition instead of
            // moving with that parent.
            rectTransform.SetParent(null);
            rectTransform.position = worldPosition;
            uiPopup.Show(true);
        }
    }
}
