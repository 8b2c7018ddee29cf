/*
 * Moves a NavMeshAgent-driven player across an off-mesh link by playing an animation instead of
 * the agent's built-in traversal. FixedUpdate starts one async sequence per link. The sequence
 * turns the agent toward the link, lerps it to the link start, then plays the AnimationPlayer on
 * the link's object. Once the agent is back on the navmesh it completes the link and restores the
 * original destination.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class OffMeshLinkHandler : MonoBehaviour
    {
        private NavMeshAgent agentCache;
        private AnlingMainCharacterController playerCache;
        private NavMeshLink linkCache;

        [SerializeField] private float lerpTime = 0.5f;

        private bool linkAnimationPlaying;

        private void Awake()
        {
            agentCache = GetComponent<NavMeshAgent>();
            playerCache = GetComponent<AnlingMainCharacterController>();
        }

        private void FixedUpdate()
        {
            if(agentCache == null || playerCache == null)
                return;
            
            // linkAnimationPlaying keeps a second sequence from starting while one is still
            // running on the same link.
            if (!linkAnimationPlaying && agentCache.isOnOffMeshLink)
            {
                PlayLinkAnimation();
            }
        }

        private async void PlayLinkAnimation()
        {
            Debug.LogError("LinkAnimation开始");
            linkAnimationPlaying = true;

            var linkData = agentCache.currentOffMeshLinkData;
            // The agent's navMeshOwner must be a NavMeshLink, since the animation player is read
            // from it.
            linkCache = (NavMeshLink) agentCache.navMeshOwner;

            var destination = agentCache.destination;
            
            // Vertical difference is dropped so the agent only turns around the vertical axis.
            var direction = (linkData.endPos - linkData.startPos).normalized;
            direction.y = 0;
            
            agentCache.transform.forward = direction;
            var startPos = transform.position;
            var t = 0f;
            // With lerpTime 0.5, t grows by twice the frame time each step and reaches 1 after
            // about half a second.
            var perSecond = 1f / lerpTime;
            while (t < 1f)
            {
                t += Time.deltaTime * perSecond;
                agentCache.transform.position = Vector3.Lerp(startPos, linkData.startPos, t);

                await Task.Yield();
            }

            var offMeshLinkAnimationPlayer = linkCache.GetComponent<AnimationPlayer>();
            var cts = new System.Threading.CancellationTokenSource();
            await offMeshLinkAnimationPlayer.Play(cts.Token, playerCache);

            while (offMeshLinkAnimationPlayer.Playing)
            {
                if (!Application.isPlaying)
                    return;
                await Task.Yield();
            }

            // After the animation the agent may still be off the navmesh. Completing the link is
            // delayed until it is back on. Both waits stop when play mode ends.
            while (!agentCache.isOnNavMesh)
            {
                if (!Application.isPlaying)
                    return;
                await Task.Yield();
            }

            agentCache.CompleteOffMeshLink();
            linkAnimationPlaying = false;
            
            Debug.LogError("LinkAnimation结束");
            
            // The destination is read before traversal and set again here so the agent resumes its
            // original path.
            agentCache.SetDestination(destination);
        }
    }
}
