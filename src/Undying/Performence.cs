/*
 * Asset pairing a timeline with a list of actor tags; binding assigns the timeline to a director
 * and then passes both to TimelineBindService.
 */
using Sirenix.OdinInspector;
using UnityAtomsCustom;
using UnityEngine.Timeline;

namespace Undying
{
    using System.Collections.Generic;
    using Undying.GameSystem;
    using UnityEngine;
    using UnityEngine.Playables;

    [CreateAssetMenu(menuName = "Undying/Story/Performence")]
    public class Performence : ScriptableObject
    {
        [Header("演员")]
        [SerializeField]
        private List<StringConstant> actorTags;

        [Header("时间线")]
        [SerializeField]
        private TimelineAsset timeline;

        public List<StringConstant> ActorTags => actorTags;

        TimelineAsset Timeline => timeline;

        public void BindSelf(PlayableDirector director)
        {
            Bind(director, this);
        }

        /// <summary>
        /// Static form lets a caller bind any Performence to any director; BindSelf passes this
        /// instance.
        /// </summary>
        public static void Bind(PlayableDirector director, Performence performence)
        {
            director.playableAsset = performence.timeline;
            TimelineBindService.Bind(director, performence.timeline);
        }
    }
}
