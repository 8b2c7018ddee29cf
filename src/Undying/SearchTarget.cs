/*
 * Gives an owner a sphere-collider probe of one source type, which registers itself with
 * SearchDetectService while enabled and records detectors in the owner's shared detecting set.
 * InitTarget stores the owner, user type and info, sizes the collider, picks a layer by source
 * type and activates the object. When the object starts inactive, that activation runs Awake and
 * OnEnable, so registration happens with the info already set.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Serialization;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// Detection settings for one probe. Instances are held by reference, so a change through
    /// ChangeGrowValue reaches every holder of the same info.
    /// </summary>
    [Serializable]
    public class SearchTargetInfo
    {
        public SearchSourceType _searchSourceType;
        public float _growValue; //施加探测范围增长速度
        public float _initValue; //初始半径
        public float _radius;
    }

    public class SearchTarget : MonoBehaviour
    {
        public static bool GizmosEnable = false;

        private SearchTargetUser searchTargetUser;
        private SearchDetectorUserType searchTargetUserType;

        private SearchTargetInfo searchTargetInfo;
        private SphereCollider col;

        private List<SearchDetect> _tempClearHatredList = new List<SearchDetect>();

        private bool _initialized;

        /// <summary>
        /// Caches the SphereCollider. InitTarget also calls this because Awake has not run on an
        /// inactive object.
        /// </summary>
        private void Initialize()
        {
            if (!_initialized)
            {
                col = GetComponent<SphereCollider>();
            }
        }

        private void Awake()
        {
            Initialize();
        }

        private void Update()
        {
            if (GizmosEnable)
            {
                DrawGizmos();
            }
        }

        public void InitTarget(SearchTargetUser _user, SearchDetectorUserType _userType,
            SearchTargetInfo _searchTargetInfo)
        {
            Initialize();
            searchTargetUser = _user;
            searchTargetUserType = _userType;
            this.searchTargetInfo = _searchTargetInfo;
            gameObject.name = "SearchTarget_" + _userType + "_" + _searchTargetInfo._searchSourceType;

            // search target
            col.radius = searchTargetInfo._radius;
            // Source types without a case, such as Heat, keep layer 0.
            var layer = 0;
            switch (_searchTargetInfo._searchSourceType)
            {
                case SearchSourceType.Sight:
                    layer = Layers.SearchTargetSight;
                    break;
                case SearchSourceType.Sound:
                    layer = Layers.SearchTargetSound;
                    break;
                case SearchSourceType.Smell:
                    layer = Layers.SearchTargetHeat;
                    break;
            }

            gameObject.layer = layer;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Refuses when the owner's detecting set is at capacity, even for a detector already in
        /// it; otherwise it adds the detector if new and returns true. With capacity 36 and 36
        /// entries, every call returns false.
        /// </summary>
        public bool AddToDetectMe(SearchDetect detector)
        {
            var detectingMeList = searchTargetUser.GetDetectingMeList();

            //如果被探测数量达到最大，则一律返回false
            if (detectingMeList.Count >= searchTargetUser.GetCapacity())
            {
                return false;
            }

            if (!detectingMeList.Contains(detector))
            {
                detectingMeList.Add(detector);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Adds the detector without any capacity check.
        /// </summary>
        public void TryAddToDetectMe(SearchDetect detector)
        {
            var detectingMeList = searchTargetUser.GetDetectingMeList();
            if (!detectingMeList.Contains(detector))
            {
                detectingMeList.Add(detector);
            }
        }

        private void EnableCol(bool enable)
        {
            col.enabled = enable;
        }

        /// <summary>
        /// Registration follows the component's enabled state, so toggling enabled adds this target
        /// to or removes it from the system's table.
        /// </summary>
        private void OnEnable()
        {
            SearchDetectService.AddSearchTarget(this);
        }

        private void OnDisable()
        {
            SearchDetectService.RemoveSearchTarget(this);
        }

        /// <summary>
        /// Changes only the collider. GetRadius still reads the info's _radius, which the system
        /// uses for its distance test.
        /// </summary>
        public void ChangeRadius(float toRadius)
        {
            col.radius = toRadius;
        }

        public void ChangeGrowValue(float toValue)
        {
            searchTargetInfo._growValue = toValue;
        }

        public SearchDetectorUserType SearchTargetUserType
        {
            get { return searchTargetUserType; }
            set { searchTargetUserType = value; }
        }

        public SearchTargetUser GetSearchTargetUser => searchTargetUser;

        public SearchTargetInfo GetSearchTargetInfo => searchTargetInfo;

        public SearchSourceType GetSearchSourceType => searchTargetInfo._searchSourceType;

        public float GetRadius => searchTargetInfo._radius;

        #region Gizmos

        /// <summary>
        /// Draws a circle at the info radius; Heat and other unlisted types use white.
        /// </summary>
        public void DrawGizmos()
        {
            var _radius = searchTargetInfo._radius;
            var _color = Color.white;
            switch (searchTargetInfo._searchSourceType)
            {
                case SearchSourceType.Sight:
                    _color = Color.yellow;
                    break;
                case SearchSourceType.Sound:
                    _color = Color.blue;
                    break;
                case SearchSourceType.Smell:
                    _color = Color.red;
                    break;
            }

            GizmosUtils.DrawCircle(transform.position, _radius, _color);
        }

        #endregion
    }
}
