/*
 * Two public pairs drive it: CanCraft/CannotCraft swap which of two roots is active, and
 * SetTime/SetTimeEmpty fill or clear the time text; each pair works alone, so changing one leaves
 * the other as it was.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying.Plants
{
    /// <summary>
    /// One character's line on the planting screen: whether that character can plant, and how many
    /// days the crop takes.
    /// </summary>
    public class CraftRole : MonoBehaviour
    {
        [SerializeField] private GameObject canCraftRoot;
        [SerializeField] private GameObject cannotCraftRoot;
        [SerializeField] private Text timeText;

        public void CanCraft()
        {
            SetState(true);
        }

        public void CannotCraft()
        {
            SetState(false);
        }

        public void SetTime(float days)
        {
            if (timeText != null)
            {
                // The "0.#" format keeps at most one decimal and rounds: 2.46 shows as 2.5, 3 as
                // 3.
                timeText.text = days.ToString("0.#");
            }
        }

        public void SetTimeEmpty()
        {
            if (timeText != null)
            {
                timeText.text = string.Empty;
            }
        }

        /// <summary>
        /// Unassigned roots are skipped, so the other still switches.
        /// </summary>
        private void SetState(bool canCraft)
        {
            if (canCraftRoot != null)
            {
                canCraftRoot.SetActive(canCraft);
            }

            if (cannotCraftRoot != null)
            {
                cannotCraftRoot.SetActive(!canCraft);
            }
        }
    }
}
