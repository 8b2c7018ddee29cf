/*
 * A scene component that creates detector and sound-target prefabs through SAssetsManager and
 * hands out effects from an SPool. The static creators do not use the instance: each one
 * instantiates a prefab by address, places it, and returns a component from it. Awake publishes
 * the component as the static Instance and OnDestroy withdraws it, so the pooled FX methods are
 * reached through that Instance while the object is alive.
 */
using UnityEngine;
using SF;
using DG.Tweening;
using Undying.GameData;
using Undying;

namespace Undying
{
    public class GameSpawn : MonoBehaviour
    {
        public static GameSpawn Instance;


        [SerializeField] SPool _pool;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            // The identity check keeps the destruction of an older GameSpawn from clearing an
            // Instance that a newer one has already claimed in its Awake.
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// The three wrappers differ only in prefab address and the component they fetch;
        /// GetComponent yields null if that prefab lacks the component.
        /// </summary>
        public static Detector CreateEnemyAttack(Transform parent, Vector3 localOffset = default)
        {
            return CreateDetect(parent, "EnemyAD.prefab", localOffset).GetComponent<Detector>();
        }

        public static AttackDetector CreateEnemyTargetV2(Transform parent, Vector3 localOffset = default)
        {
            return CreateDetect(parent, "EnemyATV2_DefaultEnemy.prefab", localOffset).GetComponent<AttackDetector>();
        }
        
        public static AttackDetector CreateEnemyTargetV2_Bear(Transform parent, Vector3 localOffset = default)
        {
            return CreateDetect(parent, "EnemyATV2_BeerEnemy.prefab", localOffset).GetComponent<AttackDetector>();
        }
        
        public static GameObject CreateDetect(Transform parent, string prefab, Vector3 localOffset = default)
        {
            GameObject detecter = SAssetsManager.Instance.Instantiate(prefab);
            // Assigning transform.parent keeps the world position, so localPosition is set
            // afterwards to place the detector at the offset relative to the parent; the default
            // offset puts it at the parent's origin.
            detecter.transform.parent = parent;
            detecter.transform.localPosition = localOffset;
            return detecter;
        }

        public static SearchTargetController CreateSoundTarget(float range, Vector3 pos)
        {
            // The point is created without a parent, placed at pos in world space, and made its
            // own sound holder, so it stays where the sound was made instead of following another
            // object.
            SearchTargetController soundPoint = SAssetsManager.Instance.Instantiate("SearchTargetController.prefab",null)
                .GetComponent<SearchTargetController>();
            var trans = soundPoint.transform;
            trans.position = pos;
            soundPoint.SetAsSound().SetSoundRadius(range).SetSoundHolder(trans);
            return soundPoint;
        }
        
        /// <summary>
        /// 固定用戶類型聲音
        /// </summary>
        /// <param name="handerTransform">持有對象</param>
        /// <param name="type">用戶類型(確保該Controller為指定用戶Type)</param>
        public static SearchTargetController CreateSoundTarget_AppointSearchType(float range, Vector3 pos,Transform handerTransform,SearchDetectorUserType type)
        {
            SearchTargetController soundPoint = SAssetsManager.Instance.Instantiate("SearchTargetController.prefab",null)
                .GetComponent<SearchTargetController>();
            var trans = soundPoint.transform;
            trans.position = pos;
            // Same as CreateSoundTarget except that SetAsSound_Appoint also receives the holder
            // transform and user type; the sound holder passed afterwards is still the point's own
            // transform.
            soundPoint.SetAsSound_Appoint(handerTransform,type).SetSoundRadius(range).SetSoundHolder(trans);
            return soundPoint;
        }

        #region FX

        public SEffect GetFX(string fxId)
        {
            // Null comes back in three cases: no pool assigned, no object obtained for the id, or
            // the obtained object has no SEffect.
            if (_pool == null) return null;
            Transform fx = _pool.Obtain(fxId);
            if (fx == null) return null;
            return fx.GetComponent<SEffect>();
        }

        public Transform GetSimpleFX(string fxId)
        {
            // Returns the pooled transform as-is, without looking for an SEffect component.
            return _pool.Obtain(fxId);
        }

        #endregion
    }
}
