/*
 * Drives the detection indicator from how strongly enemies are focusing on the player's
 * characters. GetHatredPercentage scans the detectors of both the Anling and Cody search targets,
 * keeps the highest focus percentage and ORs their found and lock-on flags. Update maps that to an
 * animator clip and a danger state. At 0 the character is undiscovered, and values below 1 scrub
 * the discover clip to that fraction. At 1 or above, lock-on picks the target clip, found alone
 * picks the finished discover clip, and neither picks the miss-target clip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Undying.Service;

namespace Undying
{
    public class HUD_MainHatred:HUDBase
    {
        private static HUD_MainHatred _instance;
        public static HUD_MainHatred Instance
        {
            get { return _instance; }
        }

        private Animator animator;
        /// <summary>
        /// Set to -1 on Awake and on enable so the next Update does not skip an unchanged value of
        /// 0.
        /// </summary>
        private float hateCache;
        private float clipLength;
        void Awake ()
        {
            _instance = this;
            this.animator = base.GetComponent<Animator>();
            this.hateCache = -1;
        }
        void OnEnable(){
            this.hateCache = -1;
        }
        void Update ()
        {
            bool _isFoundMainPlayer;
            bool _isLockOnPlayer;
            // A value of 1 is re-evaluated every frame even when unchanged, because the found and
            // lock-on flags decide which clip plays at full hatred.
            float percentIn = this.GetHatredPercentage(out _isFoundMainPlayer, out _isLockOnPlayer);
            // 仇恨值状态没改变，不重复插值动画
            if (percentIn == this.hateCache && percentIn != 1)
                return;
            this.hateCache = percentIn;
            if (percentIn == 0)
            {
                animator.speed = 1;
                animator.Play("MainHatredUndiscoverAnim",0,0);
                this._inDangerState = InDangerState.Normal;
                return ;
            }
            if (percentIn < 1)
            {
                animator.speed = 1;
                // The normalized time equals the percentage; for example, 0.4 jumps to 40% of the
                // discover clip, and the speed of 0 below freezes it there.
                animator.Play("MainHatredDiscoverAnim",0,percentIn);
                // 只有dis图标有动效，所以动态设置speed
                this.animator.speed = 0;
                this._inDangerState = InDangerState.Alert;
                return ;
            }

            // From here percentIn is at least 1, and lock-on takes precedence over merely being
            // found.
            if(_isLockOnPlayer){
                animator.speed = 1;
                animator.Play("MainHatredTargetAnim");
                this._inDangerState = InDangerState.Focused;
                return;
            }
            if(_isFoundMainPlayer && !_isLockOnPlayer){
                animator.speed = 1;
                animator.Play("MainHatredDiscoverAnim",0,1);
                this._inDangerState = InDangerState.Alert2;
                return ;
            } 
            // Full hatred with neither flag set counts as having lost the target.
            animator.speed = 1;
            animator.Play("MainHatredMissTarget");
            this._inDangerState = InDangerState.MissTarget;
        }
        #region 公共方法
        /// <summary>
        /// Returns 0 with both flags false when neither provider exists or nothing is detecting.
        /// </summary>
        public float GetHatredPercentage(out bool _isFound ,out bool _isLockOnPlayer )
        {
            float result = 0;
            _isFound = false;
            _isLockOnPlayer = false;

            float tempPercentage;
            ISearchTargetUserProvider anlingProvider = CharacterService.GetAnling() as ISearchTargetUserProvider;
            
            if(anlingProvider != null && anlingProvider.GetSearchTargetUser() is { } searchTargetUser)
            {
                foreach(var lis in searchTargetUser.GetDetectingMeList())
                {
                    bool _tempIsFoundMainPlayer;
                    bool _tempIsLockOnPlayer;
                    tempPercentage = lis.GetFocusPercentage(searchTargetUser, out _tempIsFoundMainPlayer, out _tempIsLockOnPlayer);
                    
                    // This acts as an OR: once true, a flag stays true across all detectors of
                    // both characters.
                    _isFound = _isFound? _isFound: _tempIsFoundMainPlayer;
                    _isLockOnPlayer = _isLockOnPlayer? _isLockOnPlayer: _tempIsLockOnPlayer;
                    // Keeps the maximum; for example, detectors at 0.3 and 0.7 give 0.7.
                    if(tempPercentage > result)result = tempPercentage;
                }

                    
           }
          

            // Cody's detectors are merged into the same result, so the indicator reflects
            // whichever character is noticed most.
            ISearchTargetUserProvider codyProvider = CharacterService.GetCody() as ISearchTargetUserProvider;

             if(codyProvider != null && codyProvider.GetSearchTargetUser() is { } searchTargetUser2)
            {
                foreach(var lis in searchTargetUser2.GetDetectingMeList())
                {
                    bool _tempIsFoundMainPlayer ;
                    bool _tempIsLockOnPlayer;
                    tempPercentage = lis.GetFocusPercentage(searchTargetUser2, out _tempIsFoundMainPlayer, out _tempIsLockOnPlayer);
                    
                    _isFound = _isFound? _isFound: _tempIsFoundMainPlayer;
                    _isLockOnPlayer = _isLockOnPlayer? _isLockOnPlayer: _tempIsLockOnPlayer;

                    if(tempPercentage > result)result = tempPercentage;
                }
           }
           return result;
        }
        #endregion
        /// <summary>
        /// Updated only when Update gets past its skip check, so it keeps its last value on skipped
        /// frames.
        /// </summary>
        public InDangerState _inDangerState;
        
    }
    
}
