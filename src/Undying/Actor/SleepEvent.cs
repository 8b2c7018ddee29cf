/*
 * Payloads that pick BedBehaviour's sleep branch: a dream chosen by id, or an intercom performance
 * asset.
 */
using UnityEngine;

namespace Undying.Actor
{
    public abstract class SleepEvent
    {
    }

    public class DreamSleepEvent : SleepEvent
    {
        public string DreamId { get; set; }
    }

    public class IntercomSleepEvent : SleepEvent
    {
        public AssetReferenceWrapper Performance;
    }
}
