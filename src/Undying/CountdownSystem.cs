/*
 * Every sixty ticks, marks countdowns whose end time has passed in game seconds, raises a
 * completion event with each one's key, then removes all ended countdowns. The list lives on the
 * game world, so this system keeps no state of its own.
 */
using System.Collections.Generic;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Countdown/CountdownSystem")]
    public class CountdownSystem : GameSystemBase
    {
        public List<Countdown> Countdowns
        {
            get
            {
                if (GameWorldBase.Instance != null)
                {
                    return GameWorldBase.Instance.Countdowns;
                }
                return null;
            }
        }
        protected override void OnUpdatePerSixtyTick()
        {
            uint gameTotalSeconds = TimeService.GetGameTotalSeconds();
            foreach (Countdown countdown in GameWorldBase.Instance.Countdowns)
            {
                // The comparison is strictly greater: a countdown starting at 100 with duration 30
                // ends on the first check after second 130.
                if (!countdown.ended && gameTotalSeconds > countdown.startTime + countdown.duration)
                {
                    countdown.ended = true;
                    EventService.Trigger("CountdownComplete", countdown.key);
                }
            }
            // Removal runs backwards so RemoveAt does not shift entries not yet visited.
            for (int i = GameWorldBase.Instance.Countdowns.Count - 1; i >= 0; i--)
            {
                if (GameWorldBase.Instance.Countdowns[i].ended)
                {
                    GameWorldBase.Instance.Countdowns.RemoveAt(i);
                }
            }
        }
    }
}
