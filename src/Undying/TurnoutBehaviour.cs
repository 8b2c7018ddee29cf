/*
 * Rail switch the player interacts with to route a rail cart between two paths. Toggle calls
 * Switch, which refuses and shows a bubble talk while the cart is inside the cross-area distance
 * range. Otherwise it flips the path selector between index 0 and 1 and plays a crank sound.
 * SwitchTo keeps the selector, the two stopper objects and both animations in step, and Start sets
 * index 0.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using System;
using Undying.Actor;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    /// <summary>
    /// 道岔
    /// </summary>
    public class TurnoutBehaviour : MonoBehaviour, IInteractTarget, IToggleDevice
    {
        /// <summary>
        /// Cross-fade length in seconds for both the handle and the rail animation.
        /// </summary>
        [SerializeField]
        private float animationTime = 1;

        [SerializeField]
        private PathSelector pathSelector;

        [SerializeField]
        private RailCartBehaviour railCart;

        [SerializeField]
        private string titleTerm = "道岔";

        [SerializeField]
        private string leftTerm = "向左";

        [SerializeField]
        private string rightTerm = "向右";

        /// <summary>
        /// Index 0 hides path1Stopper and shows path2Stopper; index 1 does the reverse.
        /// </summary>
        [SerializeField]
        private GameObject path1Stopper;

        [SerializeField]
        private GameObject path2Stopper;

        [FormerlySerializedAs("switchAnimation")] [SerializeField]
        private Animation handleAnimation;

        [SerializeField]
        private Animation railwayAnimation;

        /// <summary>
        /// 禁止切换的区间
        /// </summary>
        [SerializeField]
        private Vector2 crossAreaRange = new Vector2(15, 28);

        public bool Available => true;

        public float InteractDistance => 10;

        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Never casts: returns false with a null target.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public void CostPower(float power)
        {
        }

        /// <summary>
        /// On means the selector is at path index 1, the right-hand setting in SwitchTo.
        /// </summary>
        public bool IsOn => pathSelector.CurrentPathIndex == 1;

        public bool HasPower => true;

        public bool CanToggle => true;

        public void Toggle()
        {
            Switch();
        }

        public string TurnOnInteractId => String.Empty;

        public string TurnOffInteractId => String.Empty;

        public string LeftTerm => leftTerm;

        public string RightTerm => rightTerm;

        /// <summary>
        /// 在禁止交互的区间内
        /// </summary>
        public bool InCrossArea
        {
            // Blocks only on paths named Path1 or Path2 and only strictly inside the range. With
            // the default (15, 28), distance 20 blocks, while exactly 15 or 28 allows switching.
            // Other path names never block, and the cart's current path must not be null.
            get
            {
                bool inCrossArea = false;
                if(railCart.CurrentPath.name == "Path1" && railCart.CurrentDistance > crossAreaRange.x && railCart.CurrentDistance < crossAreaRange.y)
                {
                    inCrossArea = true;
                }
                else if (railCart.CurrentPath.name == "Path2" && railCart.CurrentDistance > crossAreaRange.x && railCart.CurrentDistance < crossAreaRange.y)
                {
                    inCrossArea = true;
                }
                return inCrossArea;
            }
        }

        public Vector2 CrossAreaRange => crossAreaRange;

        void Start()
        {
            // Start resets to index 0 whatever the selector held, so each load begins on the left
            // setting.
            SwitchTo(0);
        }

        void Switch()
        {
            // Checked first, so a blocked attempt changes nothing and plays no crank sound.
            if (InCrossArea)
            {
                Debug.Log("禁止区间内不可切换");
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Special, "RailSwitch_Block_WrongArea_Tip", null);
                return;
            }

            // Only indices 0 and 1 flip; any other index keeps its value, but the crank sound
            // still plays.
            if (pathSelector.CurrentPathIndex == 0)
            {
                SwitchTo(1);
            }
            else if (pathSelector.CurrentPathIndex == 1)
            {
                SwitchTo(0);
            }

            Undying.Service.SoundService.PlaySFX3DOneShot("event:/SFXV2/Environment/Forest/Railroad_crank", transform.position);
        }

        void SwitchTo(int index)
        {
            // Indices other than 0 or 1 change no objects or animations but are still written to
            // the selector.
            if (index == 0)
            {
                path1Stopper.gameObject.SetActive(false);
                path2Stopper.gameObject.SetActive(true);
                handleAnimation.CrossFade("RailwayHandleLeft" ,animationTime);
                railwayAnimation.CrossFade("RailwayLeft" ,animationTime);
            }
            else if (index == 1)
            {
                path1Stopper.gameObject.SetActive(true);
                path2Stopper.gameObject.SetActive(false);
                handleAnimation.CrossFade("RailwayHandleRight" ,animationTime);
                railwayAnimation.CrossFade("RailwayRight" ,animationTime);
            }

            // The selector is written after the stoppers and animations, so IsOn reflects the new
            // index once the call returns.
            pathSelector.CurrentPathIndex = index;
        }

    }
}
