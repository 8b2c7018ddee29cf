/*
 * Holds a scene's cat anchor points and registers itself with CatService on Awake so other code
 * can query it. Callers read the spawn point, wander center, sleep reward point and bowl, look up
 * teleport positions by scene id, and list or randomly pick entrance entries. RegistCatPerform
 * binds a cat Animator into the scene's timelines and hands the camera object to CatService.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using Undying.Service;

namespace Undying
{
    public class CatSceneInfo : MonoBehaviour, ICatSceneInfo
    {
        [SerializeField] private CatBowlBehaviour catBowl;                          //猫碗
        [SerializeField] private SceneTelePoint[] sceneTelePoint;                   //场景传送点
        [SerializeField] private Transform trans_Spawn;                             //猫的生成点
        [SerializeField] private Transform trans_WanderCenter;                      //猫猫的游荡中心
        [SerializeField] private Transform trans_sleepRewardPoint;                  //睡醒奖励点
        [SerializeField] private PlayableDirector[] directors;                      //场景中导演
        [FormerlySerializedAs("camera")] [SerializeField] private GameObject cameraRef;                                //相机
        [System.Serializable]
        public class SceneTelePoint
        {
            public string sceneId;
            public Transform pointTrans;
        }

        /// <summary>
        /// This assigns rather than adds, so CatService holds whichever scene info woke last.
        /// </summary>
        private void Awake() => CatService.GetCatSceneInfo = this;

        public void InitCatBowl()
        {
            if (catBowl != null)
            {
                catBowl.InitCatBowl();
            }
        }

        public Vector3 GetCatWanderCenter => trans_WanderCenter.position;

        public Vector3 GetCatSpawnPoint => trans_Spawn.transform.position;

        public CatBowlBehaviour GetCatBowl => catBowl;

        /// <summary>
        /// The other bowl members read catBowl directly; only InitCatBowl and this property test it
        /// for null.
        /// </summary>
        public bool HaveCatBowl => catBowl != null;

        public Vector3 GetCatBowlAnchorPos => catBowl._anchor.position;

        public Transform GetCatBowlTrans => catBowl.transform;

        public void EnableCatBowl(bool enable)
        {
            catBowl.EnableCatBowl(enable);
        }

        public bool HaveSleepRewardPoint => trans_sleepRewardPoint != null;

        public Vector3 GetSleepRewardPos => trans_sleepRewardPoint.transform.position;

        /// <summary>
        /// 获得传送点
        /// </summary>
        public bool GetEntrancePoint(string lvId, out Vector3 pointPos)
        {
            // Returns the first entry whose id matches. On a miss the out value stays Vector3.zero
            // and the result is false. So with ids [a, b, a], a lookup of a uses the first a's
            // transform.
            pointPos = Vector3.zero;
            foreach (SceneTelePoint item in sceneTelePoint)
            {
                if (item.sceneId == lvId)
                {
                    pointPos = item.pointTrans.position;
                    return true;
                }
            }
            return false;
        }

        public List<string> GetEntrancePoints()
        {
            //获取当前场景id
            var currentId = LevelService.GetCurrentLevelId();
            //获取除了当前场景外的入口点
            List<string> entrancePointIDs = new List<string>();
            foreach (SceneTelePoint item in sceneTelePoint)
            {
                // Keeps order and duplicates; if every entry matches the current level id, the
                // list is empty.
                if (item.sceneId != currentId)
                {
                    entrancePointIDs.Add(item.sceneId);
                }
            }
            return entrancePointIDs;
        }

        public SceneTelePoint GetRandomEntrancePoint()
        {
            // The int overload of Random.Range excludes its max, so with three entries the index
            // is 0, 1 or 2.
            var rIndex = Random.Range(0, sceneTelePoint.Length);
            return sceneTelePoint[rIndex];
        }

        #region 猫猫演出相关

        public void RegistCatPerform(Animator catAnimator)
        {
            foreach (var item in directors)
            {
                // Binds the animator to every output track named Cat in every director, so several
                // tracks can drive the same cat.
                foreach (var track in (item.playableAsset as UnityEngine.Timeline.TimelineAsset).GetOutputTracks())
                {
                    if (track.name == "Cat")
                    {
                        item.SetGenericBinding(track, catAnimator);
                    }
                }
            }

            if (cameraRef != null)
            {
                // Skipped when no camera is assigned; the directors are still bound.
                CatService.RegistCineMachine(cameraRef.gameObject);
            }
        }

        #endregion
    }
}
