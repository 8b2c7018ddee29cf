/*
 * Gathers the EnemyTimelineHolder components under this object into a lookup keyed by title, and
 * sets each one up for the enemy's body type and animator. PlayTimeline and Stop then drive the
 * holders through that lookup. InitTimelineController must run first; until then the lookup is
 * empty and the character reference is null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Undying
{
    public class EnemyTimelineController : MonoBehaviour
    {
        private Dictionary<string, EnemyTimelineHolder> dic_timeLine = new Dictionary<string, EnemyTimelineHolder>();
        private LegacyZombieAndNPCCharacter ch;
        public void InitTimelineController(EnemyBodyType bodyType, Animator animator,LegacyZombieAndNPCCharacter _ch)
        {
            this.ch = _ch;
            EnemyTimelineHolder[] components = transform.GetComponentsInChildren<EnemyTimelineHolder>();
            foreach (EnemyTimelineHolder holder in components)
            {
                // When several holders share a title, only the first one GetComponentsInChildren
                // returns is kept and initialised; the later ones are skipped and never played.
                if (!dic_timeLine.ContainsKey(holder.GetTitle))
                {
                    dic_timeLine.Add(holder.GetTitle,holder);
                    holder.InitAsset(bodyType, animator);
                }
            }
        }

        public async Task PlayTimeline(string title)
        {
            // An unknown title plays nothing, and the returned task completes at once.
            if (dic_timeLine.TryGetValue(title, out var holder))
            {
                await holder.PlayAsset();
            }
        }

        public void Stop()
        {
            foreach (var elem in dic_timeLine.Values)
            {
                elem.Stop();
            }
        }

        /// <summary>
        /// Only these two event names toggle the character's equipment visibility; any other name
        /// is ignored.
        /// </summary>
        public void TimelineEvent(string eventName)
        {
            switch (eventName)
            {
                case "EnableWeapon":
                    ch.EquipmentVisible = true;
                    break;
                case "DisableWeapon":
                    ch.EquipmentVisible = false;
                    break;
            }
        }
    }
}
