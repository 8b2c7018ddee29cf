/*
 * Helpers for aiming at targets. One is a comparison that orders aim targets by distance from the
 * main player. The other two switch a renderer's highlight on and off through a shader keyword and
 * a layer change.
 */
using System;
using UnityEngine;
using Undying;

namespace Undying.Service
{
    public static class PlayerLockOnService
    {
        #region Fields
        /// <summary>
        /// Delegate slot, assigned elsewhere, that supplies the current assisted-aim target.
        /// </summary>
        public static Func<IAimTarget> GetAssistAimingTargetImpl;
        #endregion
        #region Fields

        private const float AtkSupportCoverAngle = 360;
        
        #endregion
        #region Methods
        
        
        private static bool InFanRange(Vector3 targetPosition, Vector3 userPosition, Vector3 userForward)
        {
            Vector3 targetToUserVector = userForward * 7;//fan 距离
            Vector3 userToTargetVector = targetPosition - userPosition;
            float cosBetweenTargetAndUser = Vector3.Dot(targetToUserVector.normalized, userToTargetVector.normalized);
            float angleBetweenTargetAndUser = 0;
            if (cosBetweenTargetAndUser < 1)
            {
                angleBetweenTargetAndUser = Mathf.Acos(Vector3.Dot(targetToUserVector.normalized, userToTargetVector.normalized))*Mathf.Rad2Deg;
            }
            
            if (angleBetweenTargetAndUser<=AtkSupportCoverAngle/2)
            {
                return true;
            }
            return false;
        }
       

        #endregion

        /// <summary>
        /// Matches Comparison&lt;IAimTarget&gt;, so it can be passed to List.Sort for nearest-first
        /// order. The player position is fetched on every comparison, and equal distances compare
        /// as 0.
        /// </summary>
        public static int Sort_ByDis(IAimTarget a, IAimTarget b)
        {
            Vector3 userPosition = CharacterService.GetMainPlayer().Position;
            Vector3 aim1Position = a.GetAimBodyPosition; 
            Vector3 aim2Position = b.GetAimBodyPosition;
                
            float dis1= Vector3.Distance(userPosition, aim1Position);
            float dis2= Vector3.Distance(userPosition, aim2Position);
            return dis1.CompareTo(dis2);
        }


        public static void EnableMeshHighlight(Renderer skinRenderer)
        {
            if (skinRenderer == null)
            {
                return;
            }
            // Using material rather than sharedMaterial affects only this renderer's own material
            // instance.
            skinRenderer.material.EnableKeyword("_HIGHLIGHT_ON");
            skinRenderer.gameObject.layer=11;
        }

        public static void DisableMeshHighlight(Renderer skinRenderer)
        {
            if (skinRenderer == null)
            {
                return;
            }
            skinRenderer.material.DisableKeyword("_HIGHLIGHT_ON");
            // Layers 11 and 10 are the two values these methods swap between, so changing the
            // number in one needs the matching change in the other.
            skinRenderer.gameObject.layer=10;
        }
    }
}
