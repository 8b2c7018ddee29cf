/*
 * Tracks which registered sight targets are near the main player through a Unity CullingGroup, and
 * tells each target when it enters or leaves sight. Targets keep fixed slots in a static list.
 * Each OnUpdate builds one radius-1 sphere per slot, moves the distance reference to the player,
 * refreshes the band limits and calls SightUpdate on targets in bands 0 and 1. The group's
 * callback sends distance changes and enter or exit events, and _takenOverSlots links the two
 * paths when a slot changes owner.
 */
using System.Collections.Generic;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/SightSystem")]
    public class SightSystem : GameSystem.GameSystemBase
    {
        private static readonly List<SightTarget> _allSightTargets =  new List<SightTarget>();

        static BoundingSphere[] _boundingSpheres;
        static int _boundingSphereCount;
        /// <summary>
        /// Copy of each slot's target as of the last OnUpdate; the group callback and the
        /// SightUpdate calls read this copy.
        /// </summary>
        static SightTarget[] _sightTargets;
        static readonly HashSet<int> _takenOverSlots = new HashSet<int>();

        private CullingGroup _cullingGroup;
        [SerializeField] private float normalRadius = 3;
        [SerializeField] private float rainRadius = 1.5f;
        private float[] _boundingDistances;
        
        protected override void OnLoad()
        {

        
            _allSightTargets.Clear();
            _cullingGroup = new CullingGroup();
            _cullingGroup.targetCamera = Camera.main;
            //给每一段距离中填充要检测的距离 超出这些距离分组同样会被设置可见 只不过详细可见性改变将会反映当前比较近的距离分组
            _boundingDistances = new float[] { 0.7f, 10f, 12f};
            _cullingGroup.SetBoundingDistances(_boundingDistances);
        
            // Fixed capacity of 1000 slots; RegisterSightTarget refuses slots past it with a
            // warning, and it needs OnLoad to have allocated this array.
            _boundingSpheres = new BoundingSphere[1000];
            _sightTargets = new SightTarget[1000];
            _boundingSphereCount = 0;
            _takenOverSlots.Clear();

            _cullingGroup.onStateChanged = OnCullingStateChanged;
        }

        protected override void OnUpdate()
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            if(mainPlayer == null)
                return;

            if(_cullingGroup == null)
                return;
            _cullingGroup.SetDistanceReferencePoint(mainPlayer.GetTransform());

            bool isRain = WeatherService.CheckCurrentLevelIsRaining();
            var visibleRadius = isRain ? rainRadius : normalRadius;
            // Band 0 lies within the visible radius (3, or 1.5 in rain), band 1 within the
            // player's interact distance, band 2 within 12, and index 3 beyond all of them. With a
            // visible radius of 3 and an interact distance of 8, a target between them is in band
            // 1 and in sight, while one between 8 and 12 is in band 2 and out of sight.
            _boundingDistances[0] = visibleRadius;
            _boundingDistances[1] = mainPlayer.GetInteractTargetFoundDistance();
            _boundingDistances[2] = 12f;
            _cullingGroup.SetBoundingDistances(_boundingDistances);

            int previousCount = _boundingSphereCount;
            // Recounted from zero each frame; it ends equal to the list length, null slots
            // included.
            _boundingSphereCount = 0;
            // Sphere indices match list indices; null entries keep their slot (and last sphere)
            // so other targets never shift.
            for (int i = 0; i < _allSightTargets.Count; i++)
            {
                if (_allSightTargets[i] != null)
                {
                    _boundingSpheres[i] = new BoundingSphere(_allSightTargets[i].transform.position,
                        1f);
                    // A target new to a slot the group tracks finds there the band of the one before
                    // it. The group's first change of that band counts from out of range; with no
                    // change by the next frame, the target is told the band as if it had come in.
                    if (_takenOverSlots.Remove(i) && _sightTargets[i] == _allSightTargets[i])
                    {
                        int band = _cullingGroup.GetDistance(i);
                        if (band < _boundingDistances.Length)
                            _allSightTargets[i].OnDistanceChanged(band);
                        // Bands 0 and 1 count as in sight, the same border that
                        // OnCullingStateChanged tests.
                        if (band < 2)
                            _allSightTargets[i].EnterSight();
                    }
                    else if (i < previousCount && _sightTargets[i] != _allSightTargets[i])
                    {
                        _takenOverSlots.Add(i);
                    }
                }
                _sightTargets[i] = _allSightTargets[i];
                _boundingSphereCount++;
            }
            _cullingGroup.SetBoundingSpheres(_boundingSpheres);
            _cullingGroup.SetBoundingSphereCount(_boundingSphereCount);
            
            // Runs every frame for in-sight targets, separately from the change events.
            for (int i = 0; i < _boundingSphereCount; i++)
            {
                if (_cullingGroup.GetDistance(i) < 2 && _sightTargets[i] != null)
                {
                    _sightTargets[i].SightUpdate();
                }
            }
        }

        
        protected override void OnUnload()
        {
            if(_cullingGroup != null)
                _cullingGroup.Dispose();
            
            _cullingGroup = null;
        }

        public static void RegisterSightTarget(SightTarget sightTarget)
        {
            // Freed slots are reused first, so existing targets never change index.
            int freeIndex = _allSightTargets.FindIndex(t => t == null);
            if (freeIndex >= 0)
            {
                _allSightTargets[freeIndex] = sightTarget;
                return;
            }
            if (_allSightTargets.Count >= _boundingSpheres.Length)
            {
                Debug.LogWarning("_sightTargets数量超出_boundingSpheres数组容量");
                return;
            }
            _allSightTargets.Add(sightTarget);
        }

        public static void UnRegisterSightTarget(SightTarget sightTarget)
        {
            int index = _allSightTargets.IndexOf(sightTarget);
            // The slot is nulled rather than removed to keep indices stable, and the removed
            // target gets no ExitSight here.
            if (index >= 0)
                _allSightTargets[index] = null;
        }
        
        /// <summary>
        /// Enter and exit fire only when a target crosses the band-2 border. A taken-over slot's
        /// first change counts from out of range.
        /// </summary>
        private void OnCullingStateChanged(CullingGroupEvent evt)
        {
            // A taken-over slot is treated as coming from index 3, beyond all bands, so its new
            // owner gets EnterSight if it lands in band 0 or 1.
            int previousDistance = _takenOverSlots.Remove(evt.index) ? _boundingDistances.Length : evt.previousDistance;
            if (evt.currentDistance != previousDistance && _sightTargets[evt.index] != null)
            {
                _sightTargets[evt.index].OnDistanceChanged(evt.currentDistance);
                if (evt.currentDistance < 2 && previousDistance >= 2)
                {
                    _sightTargets[evt.index].EnterSight();
                }
                else if (evt.currentDistance >= 2 && previousDistance < 2)
                {
                    _sightTargets[evt.index].ExitSight();
                }
            }
        }
        
    }
}
