/*
 * Syncs a search point's locked content with whether the point has been found. Refresh shows the
 * behaviour tree's LockedGameObject variable only once the point is found. It shows the visual
 * scripting SightTarget only while the point is unfound and the main player is Cody. Nothing
 * changes without both a SearchPointBehaviour and that variable.
 */
using Bolt;
using Undying.Actor;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class SearchPointLockedContentControl : MonoBehaviour
    {
        public void Refresh()
        {
            var searchPoint = GetComponent<SearchPointBehaviour>();
            var lockedGameObject = GetComponent<BehaviorTreeAuthoring>()?.GetGameObjectVariable("LockedGameObject");
            if (searchPoint != null && lockedGameObject != null)
            {
                lockedGameObject.SetActive(searchPoint.Found);
                var sightTarget = Variables.Object(gameObject).Get<GameObject>("SightTarget");
                if (sightTarget != null)
                {
                    // Both conditions are required; for any other member type the sight target
                    // stays hidden.
                    sightTarget.SetActive(false == searchPoint.Found && CharacterService.MainPlayerMemberType == Undying.MemberType.Cody);
                }
            }
        }
    }
}
