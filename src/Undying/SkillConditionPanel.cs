/*
 * Shows either a learned marker or a list of unlock conditions, filling a fixed set of text slots.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class SkillConditionPanel : MonoBehaviour
    {
        [SerializeField] private GameObject alreadyLearned;
        [SerializeField] [UnityEngine.Serialization.FormerlySerializedAs("conditions")] private GameObject conditionsRoot;
        [SerializeField] private Text[] conditionItems;

        public void Refresh(bool learned, IEnumerable<string> conditionContents)
        {
            alreadyLearned.SetActive(learned);
            conditionsRoot.SetActive(!learned);
            if (!learned)
            {
                // Reuses the sequence when it is already an array, so it is enumerated once.
                var contents = conditionContents as string[] ?? conditionContents.ToArray();
                // An empty list still shows one line, the translated fallback text.
                if (contents.Length == 0)
                {
                    contents = new[] { LanguageService.GetTranslation("UI/CodySkill/EALock")};
                }
                // Extra contents beyond the slot count are dropped. For example, with 3 slots and
                // 2 contents, slots 0 and 1 show text and slot 2 is hidden.
                for (int i = 0; i < conditionItems.Length; i++)
                {
                    if (i < contents.Length)
                    {
                        if (!conditionItems[i].gameObject.activeSelf)
                        {
                            conditionItems[i].gameObject.SetActive(true);
                        }
                        conditionItems[i].text = contents[i];
                    }
                    else if (conditionItems[i].gameObject.activeSelf)
                    {
                        conditionItems[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the learned marker as it is.
        /// </summary>
        public void Hide()
        {
            conditionsRoot.SetActive(false);
        }
    }
}
