/*
 * GOAP sensor that reports whether this object stands within aroundDistance of the partner's
 * hold-hand anchor, measured on the ground plane. Every frame it mirrors the result into the
 * agent's states, setting the entry or removing it.
 */
using SGoap;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Anling是否在牵手位置周围
    /// </summary>
    public class AroundHoldHandsPositionSensor : AIBasicSensor
    {
        [SerializeField] private HoldHandService holdHandService;
        [SerializeField] private float aroundDistance = 0.2f;
        [SerializeField] private string state = "AroundHoldHandsPosition";

        public bool AroundHoldHandsPosition { get; private set; }

        public override bool Value => AroundHoldHandsPosition;

        private void Update()
        {
            if (holdHandService == null)
            {
                return;
            }
            if (Agent == null)
            {
                return;
            }
            
            var holdHandPosition = holdHandService.GetPartnerHoldHandAnchor().position;
            var offset = holdHandPosition - transform.position;
            // Height is ignored: an offset of (0.1, 1, 0.15) gives about 0.18, inside the default
            // 0.2.
            offset.y = 0f;
            var distance = offset.magnitude;
            AroundHoldHandsPosition = distance < aroundDistance;
            if (AroundHoldHandsPosition)
            {
                Agent.States.SetState(state, 1f);
            }
            else
            {
                Agent.States.RemoveState(state);
            }
        }
    }
}
