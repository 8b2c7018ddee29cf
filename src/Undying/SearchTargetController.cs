/*
 * Owns the SearchTarget probes of one character or sound source, acts as their SearchTargetUser,
 * and switches the hatred side on and off. InitSearchTargets clones one probe per targetInfos
 * entry under this transform and hands each the same info object. Later radius edits on
 * targetInfos therefore reach the probes' GetRadius. The shared list_detectMe set holds the
 * detectors tracking this user, and clearing hatred asks each of them to drop the holder. Each
 * FixedUpdate also lists this object as a HUD noise source for the main and partner players within
 * the sound probe's radius.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Undying.Service;

namespace Undying
{
    public class SearchTargetController : MonoBehaviour, SearchTargetUser
    {
        [Header("Setting")]
        [SerializeField] private int _capacity = 36; //被探测上限

        [SerializeField] private SearchDetectorUserType searchTargetUserType;
        [SerializeField] private float _atkMaxHatredValue = 80; //受击造成最大仇恨值

        [SerializeField] private SearchTargetInfo[] targetInfos;

        [Header("Prefab")] [SerializeField] private SearchTarget searchTargetPrefab;

        [Header("SearchTargetUser")] 
        [SerializeField] private Transform holderTrans;

        private HashSet<SearchDetect> list_detectMe = new HashSet<SearchDetect>();
        private List<SearchTarget> list_searchTargets = new List<SearchTarget>();

        private Coroutine autoDisablehatred;

        public void FixedUpdate()
        {
            if (HUD_RoleUI.Instance == null)
            {
                return;
            }
            // In these two levels the object is never listed as a noise source.
            if (LevelService.GetCurrentLevelId() == "AnLing_House_L1" || LevelService.GetCurrentLevelId() == "AnLing_House_L2")
            {
                HUD_RoleUI.Instance.RemoveMainPlayerNoiseSource(this);
                HUD_RoleUI.Instance.RemovePartnerPlayerNoiseSource(this);
                return;
            }
            float radius;
            if (CheckSearchTargetEnable(out radius))
            {
                // Distance is measured on the XZ plane, so height is ignored. With a sound radius
                // of 5 and a player 3 away, 3 - 5 <= 0, so the player is listed.
                var pos = new Vector2(transform.position.x, transform.position.z);
                if (CharacterService.GetMainPlayer() is not null)
                {
                    var playerPos = CharacterService.GetMainPlayer().GetTransform().position;
                    var offset = new Vector2(playerPos.x, playerPos.z) - pos;
                    if (offset.magnitude - radius <= 0)
                    {
                        HUD_RoleUI.Instance.AddMainPlayerNoiseSource(this);
                    }
                    else
                    {
                        HUD_RoleUI.Instance.RemoveMainPlayerNoiseSource(this);
                    }
                }
                if (CharacterService.GetPartnerPlayer() is not null)
                {
                    var playerPos = CharacterService.GetPartnerPlayer().GetTransform().position;
                    var offset = new Vector2(playerPos.x, playerPos.z) - pos;
                    if (offset.magnitude - radius <= 0)
                    {
                        HUD_RoleUI.Instance.AddPartnerPlayerNoiseSource(this);
                    }
                    else
                    {
                        HUD_RoleUI.Instance.RemovePartnerPlayerNoiseSource(this);
                    }
                }
            }
            else
            {
                HUD_RoleUI.Instance.RemoveMainPlayerNoiseSource(this);
                HUD_RoleUI.Instance.RemovePartnerPlayerNoiseSource(this);
            }
        }

        /// <summary>
        /// The user type is updated on every call, but probes are built only while holderTrans is
        /// null. Once holderTrans is set, later calls return before building anything.
        /// </summary>
        public void InitSearchTargets(Transform _holderTrans,SearchDetectorUserType userType)
        {
            searchTargetUserType = userType;
            if (this.holderTrans != null)
            {
                return;
            }

            this.holderTrans = _holderTrans;
            // Clones of an inactive prefab start inactive, so each probe runs Awake and registers
            // only when InitTarget activates it, after its info is set.
            searchTargetPrefab.gameObject.SetActive(false);
            foreach (var target in list_searchTargets)
            {
                Destroy(target);
            }

            list_searchTargets.Clear();
            for (var i = 0; i < targetInfos.Length; i++)
            {
                SearchTarget instance = Instantiate(searchTargetPrefab, transform);
                list_searchTargets.Add(instance);

                SearchTargetInfo info = targetInfos[i];
                instance.transform.localPosition = Vector3.zero;
                instance.InitTarget(this, searchTargetUserType, info);
            }
        }

        /// <summary>
        /// Builds a single Sound probe with radius 1, no holder and the Unknown user type.
        /// </summary>
        public SearchTargetController SetAsSound()
        {
            var info = new SearchTargetInfo()
            {
                _searchSourceType = SearchSourceType.Sound,
                _growValue = 0,
                _initValue = 9,
                _radius = 1
            };

            this.targetInfos = new[] { info };
            InitSearchTargets(null, SearchDetectorUserType.Unknown);
            EnableSearchTarget(SearchSourceType.Sound, true);
            return this;
        }

        public SearchTargetController SetAsSound_Appoint(Transform handerTrans,SearchDetectorUserType type)
        {
            var info = new SearchTargetInfo()
            {
                _searchSourceType = SearchSourceType.Sound,
                _growValue = 0,
                _initValue = 9,
                _radius = 1
            };
            
            this.targetInfos = new[] { info };
            InitSearchTargets(handerTrans, type);
            EnableSearchTarget(SearchSourceType.Sound, true);
            
            return this;
        }

        public SearchTargetController SetSoundRadius(float radius)
        {
            // Edits the info object the Sound probe also holds, so the system's range test changes
            // while the collider radius stays as it was. targetInfos must not be empty.
            targetInfos[0]._radius = radius;
            return this;
        }

        public SearchTargetController SetSoundHolder(Transform holder)
        {
            holderTrans = holder;
            return this;
        }

        public SearchTargetController SetAutoDestroy(float time, SearchTargetController instance = null)
        {
            StartCoroutine(DelayDestroy(time, instance));
            return this;
        }

        public void DisableImmediately()
        {
            ClearAndCloseHatred();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Ends hatred before destroying the object, so detectors drop this user first. OnDisable
        /// stops all coroutines, so a disabled controller is not destroyed by this timer.
        /// </summary>
        private IEnumerator DelayDestroy(float time, SearchTargetController instance = null)
        {
            yield return new WaitForSeconds(time);
            ClearAndCloseHatred();
            Destroy(gameObject);
        }

        #region SearchTargetUser

        int SearchTargetUser.GetCapacity()
        {
            return _capacity;
        }

        /// <summary>
        /// The holder, not this object, is what detectors and the system compare and inspect for a
        /// Character.
        /// </summary>
        Transform SearchTargetUser.GetTransform()
        {
            return holderTrans;
        }

        public HashSet<SearchDetect> GetDetectingMeList()
        {
            return list_detectMe;
        }

        #endregion SearchTargetUser

        private List<SearchDetect> list_tempClearHate = new List<SearchDetect>();

        /// <summary>
        /// Disables hatred, then copies list_detectMe into a list before calling each detector, so
        /// the detectors can change the set without breaking the iteration.
        /// </summary>
        public void ClearAndCloseHatred()
        {
            EnableHatred(false);

            list_tempClearHate.Clear();
            foreach (var detect in list_detectMe)
            {
                list_tempClearHate.Add(detect);
            }

            for (var i = 0; i < list_tempClearHate.Count; i++)
            {
                list_tempClearHate[i].RemoveTargetFromList(holderTrans);
            }
        }

        //外部开关整个仇恨系统
        public void EnableHatred(bool enable = true)
        {
            // Disabling this component also stops FixedUpdate and, through OnDisable, all its
            // coroutines. Each probe's OnDisable removes that probe from the system table.
            enabled = enable;
            for (var i = 0; i < list_searchTargets.Count; i++)
            {
                var item = list_searchTargets[i];
                item.enabled = enable;
            }
        }

        /// <summary>
        /// Returns true whenever a Sound probe exists. The radius is set only when that probe is
        /// enabled and stays -1 otherwise, which makes the HUD distance test fail and removes the
        /// noise source.
        /// </summary>
        private bool CheckSearchTargetEnable(out float radius)
        {
            radius = -1;
            for (var i = 0; i < list_searchTargets.Count; i++)
            {
                var target = list_searchTargets[i];
                if (target.GetSearchSourceType == SearchSourceType.Sound)
                {
                    if (target.enabled)
                    {
                        radius = target.GetRadius;
                    }
                    return true;
                }
            }

            return false;
        }

        //自动控制关闭，但是每次启动只会计算一次，后续不会根据此计时再进行关闭系统。
        public void EnableHatredWithDuration(float duration)
        {
            // Stopping the previous timer means only the latest duration counts. For example,
            // calling with 5 and then with 3 one second later disables hatred 3 seconds after the
            // second call.
            if (autoDisablehatred is not null)
            {
                StopCoroutine(autoDisablehatred);
            }

            EnableHatred(true);
            RefreshHatred();
            autoDisablehatred = StartCoroutine(AutoDisableHatred(duration));
        }

        private IEnumerator AutoDisableHatred(float duration)
        {
            yield return new WaitForSeconds(duration);
            EnableHatred(false);
            autoDisablehatred = null;
        }

        public SearchDetectorUserType GetSearchTargetUserType => searchTargetUserType;

        public void RefreshHatred()
        {
            foreach (var detect in GetDetectingMeList())
            {
                detect.RefreshHatred(this);
            }
        }

        public void ChangeSize(float toRadius)
        {
            for (var i = 0; i < list_searchTargets.Count; i++)
            {
                var target = list_searchTargets[i];
                target.ChangeRadius(toRadius);
            }
        }

        public void ChangeSize(SearchSourceType sourceType, float toRadius)
        {
            foreach (var t in list_searchTargets)
            {
                if (t.GetSearchSourceType == sourceType)
                {
                    t.ChangeRadius(toRadius);
                }
            }
        }

        public void ChangeSizeMulti(float multi)
        {
            for (var i = 0; i < list_searchTargets.Count; i++)
            {
                var target = list_searchTargets[i];
                // Scales from targetInfos rather than the current collider, so repeated calls do
                // not compound; radius 4 with multi 1.5 gives 6 every time. Probes and infos share
                // indices because InitSearchTargets builds them in the same loop.
                var radius = targetInfos[i]._radius * multi;
                target.ChangeRadius(radius);
            }
        }

        public void ChangeGrowValue(float toValue)
        {
            for (var i = 0; i < list_searchTargets.Count; i++)
            {
                var target = list_searchTargets[i];
                target.ChangeGrowValue(toValue);
            }
        }

        public void EnableSearchTarget(SearchSourceType _searchSourceType, bool enable)
        {
            SearchTarget FindSearchTarget(SearchSourceType type)
            {
                for (var i = 0; i < list_searchTargets.Count; i++)
                {
                    var target = list_searchTargets[i];
                    if (target.GetSearchSourceType == type)
                    {
                        return target;
                    }
                }

                return null;
            }

            var searchTarget = FindSearchTarget(_searchSourceType);

            // Acts only on a state change. Turning a probe off also removes it from every detector
            // that tracks this user.
            if (searchTarget && searchTarget.enabled != enable)
            {
                searchTarget.enabled = enable;
                if (!enable)
                {
                    list_tempClearHate.Clear();
                    foreach (var detect in list_detectMe)
                    {
                        list_tempClearHate.Add(detect);
                    }

                    for (var i = 0; i < list_tempClearHate.Count; i++)
                    {
                        list_tempClearHate[i].RemoveSearchTargetFromList(searchTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Only the probes change; the controller field returned by GetSearchTargetUserType keeps
        /// its value.
        /// </summary>
        public void SetSearchTargetUserType(SearchDetectorUserType type)
        {
            foreach (var target in list_searchTargets)
            {
                target.SearchTargetUserType = type;
            }
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
            if (HUD_RoleUI.Instance != null)
            {
                HUD_RoleUI.Instance.RemoveMainPlayerNoiseSource(this);
                HUD_RoleUI.Instance.RemovePartnerPlayerNoiseSource(this);
            }
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            if (HUD_RoleUI.Instance != null)
            {
                HUD_RoleUI.Instance.RemoveMainPlayerNoiseSource(this);
                HUD_RoleUI.Instance.RemovePartnerPlayerNoiseSource(this);
            }
        }
    }
}
