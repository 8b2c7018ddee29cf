using System.Collections.Generic;
using System.Threading.Tasks;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying.UI
{
    /// <summary>
    /// ScriptableObject game system that shows pooled bubble icons for the partner character and
    /// for registered targets. OnLoad publishes the static Instance and installs delegates on
    /// UIService, and OnStartRunning then fetches the pooler and creates the partner bubble. After
    /// that, each OnUpdate projects the tracked positions through UIService.CameraCache. Targets
    /// that are off screen get their bubble pinned to the screen edge, pointing toward them.
    /// OnUnload returns every live bubble to the pool and clears the shared state.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/BubbleSystem")]
    public class BubbleSystem : GameSystem.GameSystemBase
    {
        /// <summary>
        /// Set in OnLoad and cleared in OnUnload, so the static ShowCodyHeadBubble returns null
        /// outside that window.
        /// </summary>
        private static BubbleSystem Instance;

        /// <summary>
        /// The same key is used to take bubbles from the pool and to return them, so the two must
        /// match.
        /// </summary>
        [SerializeField] private string bubblePoolName = "Bubble";
        [SerializeField] private Vector3 hideBubbleOffset = new Vector3(0f, 1f, 0f);
        /// <summary>
        /// Added to the tracked world position before projecting, so the icon aims a little above
        /// the target.
        /// </summary>
        [SerializeField] private Vector3 bubbleWorldOffset = new Vector3(0f, 2f, 0f);
        [SerializeField] private Vector2 spriteSize = new Vector2(50f, 100f);
        [SerializeField] private CameraVariable mainCamera;
        [SerializeField] private Sprite codyHeadSprite;
        [SerializeField] private Sprite anlingHeadSprite;
        [SerializeField] private Sprite robotSprite;
        [SerializeField] private FloatReference anlingCodyDistance;
        [SerializeField] private FloatReference tipCodyAroundMaxDistance;

        /// <summary>
        /// Every bubble taken from the pool is added here; HideBubble takes it out.
        /// </summary>
        private List<Bubble> aliveBubbles;
        private GameObjectPooler bubblePooler;

        /// <summary>
        /// Used only in OnUnload as a snapshot. HideBubble removes from aliveBubbles, so looping
        /// over aliveBubbles directly would change it during enumeration.
        /// </summary>
        private List<Bubble> willBeRemovedBubbles;
        private List<Bubble> offScreenBubbleTips = new List<Bubble>();
        private Bubble partnerOffScreenBubble;

        
        
        public static bool temp = false;
        public static Bubble ShowCodyHeadBubble(Transform target)
        {
            return Instance?.ShowCodyHeadBubbleInstanced(target);
        }

        protected override void OnLoad()
        {
            temp = true;
            Instance = this;
            aliveBubbles = new List<Bubble>();
            willBeRemovedBubbles = new List<Bubble>();
            UIService.RegistOffScreenBubbleTipImpl = RegistOffScreenBubbleTip;
            UIService.BubbleSystemReadyImpl = BubbleSystemReady;
        }

        /// <summary>
        /// Polls once per frame until GameUI exists, then gets the pooler from HUD_Bubble.
        /// BubbleSystemReady stays false, and no bubble can be made, until this finishes. The
        /// partner bubble is created with a null target.
        /// </summary>
        protected override async void OnStartRunning()
        {
            while (GameUI.Instance == null)
                await Task.Yield();
            bubblePooler = HUD_Bubble.Instance.GetComponent<GameObjectPooler>();
            partnerOffScreenBubble = ShowCodyHeadBubble(null);
        }

        private bool BubbleSystemReady()
        {
            return bubblePooler != null;
        }

        /// <summary>
        /// Snapshots the live bubbles before hiding them, because HideBubble edits aliveBubbles.
        /// </summary>
        protected override void OnUnload()
        {
            willBeRemovedBubbles.AddRange(aliveBubbles);
            foreach (var b in willBeRemovedBubbles)
                HideBubble(b);
            aliveBubbles.Clear();
            aliveBubbles = null;
            willBeRemovedBubbles.Clear();
            willBeRemovedBubbles = null;
            offScreenBubbleTips.Clear();
            bubblePooler = null;
            Instance = null;
        }

        protected override void OnUpdate()
        {
            UpdatePartnerBubble();
            OnUpdate_OutScreenBubbleTips();
        }

        /// <summary>
        /// Takes an object from the pool, activates it and records it as alive, then sets the Cody
        /// icon and manual disappearance so it stays until returned.
        /// </summary>
        public Bubble ShowCodyHeadBubbleInstanced(Transform target)
        {
            var bubbleObject = bubblePooler.GetPooledObject(bubblePoolName);
            bubbleObject.SetActive(true);
            var bubble = bubbleObject.GetComponent<Bubble>();
            aliveBubbles.Add(bubble);
            bubble.SetIcon(codyHeadSprite);
            bubble.SetDisapperType(Bubble.DisapperControlType.Manual);
            bubble.SetTrackTarget(target);
            bubble.SetWorldOffset(hideBubbleOffset);
            return bubble;
        }

        /// <summary>
        /// Null input is ignored. Otherwise the bubble leaves the alive list and goes back to the
        /// pool under the shared key.
        /// </summary>
        private void HideBubble(Bubble bubble)
        {
            if (bubble == null) return;
            aliveBubbles.Remove(bubble);
            bubblePooler.ReturnToPool(bubble.gameObject, bubblePoolName);
        }

        /// <summary>
        /// Projects the direction from the viewport centre onto the border of the unit square. The
        /// angle from up, in degrees, is folded into 0..45, and 0.5 / cos of it is the distance to
        /// the edge. For (1.5,0.5), the angle 90 folds to 0 and the length is 0.5, giving anchor
        /// (1,0.5). For (2,2), the angle is 45 and the length is 0.707, giving the corner (1,1).
        /// Setting pivot equal to anchor keeps the bubble fully inside the screen.
        /// </summary>
        private void SetBubblePosition(Bubble bubble, Vector3 viewportPos)
        {
            if (bubble.RectTransform == null)
                return;
            var center = new Vector3(0.5f, 0.5f);
            var normalizedViewportPos = new Vector3(viewportPos.x, viewportPos.y, 0);
            var relativeVector = normalizedViewportPos - center;
            var radAngle = Vector3.Angle(relativeVector, Vector3.up);
            if (radAngle > 90f)
                radAngle = 180 - radAngle;
            if (radAngle > 45f)
                radAngle = 90f - radAngle;
            var projectedRatio = Mathf.Cos(Mathf.Deg2Rad * radAngle);
            var projectedLength = Mathf.Abs(0.5f / projectedRatio);
            relativeVector = relativeVector.normalized * projectedLength;
            var anchor = center + relativeVector;
            bubble.RectTransform.anchorMin = anchor;
            bubble.RectTransform.anchorMax = anchor;
            bubble.RectTransform.pivot = anchor;
            bubble.RectTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Anchors the bubble straight at the viewport point with no edge clamping; pivot equal to
        /// anchor keeps it inside at the borders.
        /// </summary>
        private void SetBubblePositionInScreen(Bubble bubble, Vector3 viewportPos)
        {
            if (bubble.RectTransform == null)
                return;
            var anchor = new Vector2(viewportPos.x, viewportPos.y);
            bubble.RectTransform.anchorMin = anchor;
            bubble.RectTransform.anchorMax = anchor;
            bubble.RectTransform.pivot = anchor;
            bubble.RectTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Hides the bubble when there is no camera, no partner, or a partner that is an
        /// ISickPartner.
        /// </summary>
        private void UpdatePartnerBubble()
        {
            if (partnerOffScreenBubble == null)
                return;
            if (UIService.CameraCache == null)
            {
                SetBubbleEnable(partnerOffScreenBubble, false);
                return;
            }

            var partner = CharacterService.GetPartnerPlayer();
            if (partner == null || partner is GameCharacter.ISickPartner)
            {
                SetBubbleEnable(partnerOffScreenBubble, false);
                return;
            }

            var partnerViewportPos = Vector3.zero;
            var partnerWorldPos = partner.Position + bubbleWorldOffset;
            partnerViewportPos = UIService.CameraCache.WorldToViewportPoint(partnerWorldPos);

            // Points behind the camera come out of the projection mirrored through the viewport
            // centre; flipping x and y back makes the icon point toward the right side, and such a
            // point counts as off screen.
            if (partnerViewportPos.z < 0)
            {
                partnerViewportPos.x = 1f - partnerViewportPos.x;
                partnerViewportPos.y = 1f - partnerViewportPos.y;
            }

            // When Cody has left, the icon shows only while anlingCodyDistance is above 3 and no
            // more than the tip maximum. In that case it is edge-pinned whether or not Cody is on
            // screen.
            if (partner is GameCharacter.ICody cody && GameCharacter.CodyService.HasLeave)
            {
                if (anlingCodyDistance.Value <= tipCodyAroundMaxDistance.Value && anlingCodyDistance.Value > 3f)
                {
                    SetBubbleEnable(partnerOffScreenBubble, true);
                    SetBubblePosition(partnerOffScreenBubble, partnerViewportPos);
                    partnerOffScreenBubble.SetIcon(codyHeadSprite);
                }
                else
                    SetBubbleEnable(partnerOffScreenBubble, false);
            }
            else
            {
                // The bounds are inclusive, so a point exactly on x = 0 or x = 1 already counts as
                // off screen.
                var inOffScreenArea = partnerViewportPos.z < 0 || partnerViewportPos.x <= 0f || partnerViewportPos.x >= 1f
                                      || partnerViewportPos.y <= 0f || partnerViewportPos.y >= 1f;
                // A Cody in a hide point who is still on screen gets the icon placed over him
                // rather than at the edge.
                if (partner is GameCharacter.ICody codyPartner && codyPartner.CheckInHidePoint() && !inOffScreenArea)
                {
                    SetBubbleEnable(partnerOffScreenBubble, true);
                    SetBubblePositionInScreen(partnerOffScreenBubble, partnerViewportPos);
                    partnerOffScreenBubble.SetIcon(codyHeadSprite);
                    return;
                }
                if (inOffScreenArea)
                {
                    SetBubbleEnable(partnerOffScreenBubble, true);
                    SetBubblePosition(partnerOffScreenBubble, partnerViewportPos);
                    partnerOffScreenBubble.SetIcon(partner.GetMemberType() == MemberType.Anling
                        ? anlingHeadSprite
                        : codyHeadSprite);
                }
                else
                    SetBubbleEnable(partnerOffScreenBubble, false);
            } 
        }

        /// <summary>
        /// Calls SetActive only when the state actually changes.
        /// </summary>
        private void SetBubbleEnable(Bubble bubble, bool value)
        {
            if (bubble == null) return;
            if (bubble.gameObject.activeSelf != value)
                bubble.gameObject.SetActive(value);
        }

        /// <summary>
        /// Installed as UIService.RegistOffScreenBubbleTipImpl. It creates a robot-icon bubble for
        /// the target, so it needs the pooler from OnStartRunning.
        /// </summary>
        private void RegistOffScreenBubbleTip(Transform target)
        {
            offScreenBubbleTips.Add(GetOutScreenBubbleTip(target));
        }

        private Bubble GetOutScreenBubbleTip(Transform target)
        {
            var bubbleObject = bubblePooler.GetPooledObject(bubblePoolName);
            bubbleObject.SetActive(true);
            var bubble = bubbleObject.GetComponent<Bubble>();
            aliveBubbles.Add(bubble);
            bubble.SetIcon(robotSprite);
            bubble.SetDisapperType(Bubble.DisapperControlType.Manual);
            bubble.SetTrackTarget(target);
            bubble.SetWorldOffset(hideBubbleOffset);
            return bubble;
        }
        
        

        /// <summary>
        /// Updates each registered tip the same way as the off-screen partner path, but it has no
        /// in-screen placement.
        /// </summary>
        private void OnUpdate_OutScreenBubbleTips()
        {
            for (int i = 0; i < offScreenBubbleTips.Count; i++)
            {
				var bubble = offScreenBubbleTips[i];
                // A destroyed target removes its tip and returns it to the pool. The return then
                // ends this pass, so at most one tip is removed per frame and the later tips wait
                // for the next frame.
                if (bubble.TrackTarget == null)
                {
                    offScreenBubbleTips.RemoveAt(i);
                    HideBubble(bubble);
                    return; 
                }
                var bubbleViewportPos = Vector3.zero;
                var bubbleWorldPos = bubble.TrackTarget.position + bubbleWorldOffset;
                // Like the partner path, the bubble is hidden while CameraCache is null.
                if (UIService.CameraCache == null)
                {
                    SetBubbleEnable(bubble, false);
                    continue;
                }
                bubbleViewportPos = UIService.CameraCache.WorldToViewportPoint(bubbleWorldPos);


                // The same flip as the partner path for points behind the camera.
                if (bubbleViewportPos.z < 0)
                {
                    bubbleViewportPos.x = 1f - bubbleViewportPos.x;
                    bubbleViewportPos.y = 1f - bubbleViewportPos.y;
                }
                
                var offRange = bubbleViewportPos.z < 0 || bubbleViewportPos.x <= 0f || bubbleViewportPos.x >= 1f
                                                     || bubbleViewportPos.y <= 0f || bubbleViewportPos.y >= 1f;
                if (offRange)
                {
                    SetBubbleEnable(bubble, true);
                    SetBubblePosition(bubble, bubbleViewportPos);
                }
                else
                {
                    SetBubbleEnable(bubble, false);
                }
            }
        }
    }
}
