/*
 * Controls a zombie that explodes when it dies. Setup reads components from the parent object,
 * finds the explosion child, and caches the occlusion materials that are recoloured when the
 * zombie is aimed at. On death it plays the explosion's director and registers itself as the
 * attacker. After 3 seconds plus disapperTime it spawns a death effect, then sinks the parent and
 * destroys it. Hurt levels are capped at 3.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using SF;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;

namespace Undying
{
    /// <summary>
    /// 自爆僵尸的控制器
    /// </summary>
    public sealed class ExplodeZombieController : ZombieEnemyController
    {
        //特效
        [SerializeField] private GameObject explode;
        private bool waitTimelineDone = false;
        List<Material> _occlusionMats;
        //尸体消失时间
        [SerializeField] private float disapperTime = 3;

        protected override AttackDetector CreateEnemyAT()
        {
            //仅给玩家用的攻击矩阵
            return GameSpawn.CreateEnemyTargetV2_Bear(ModelTransform);
        }

        public override void Setup(bool navmeshAgentEnable, bool inHerd = false)
        {
            // The model sits under the object that carries the NavMeshAgent, Enemy and
            // CompLocomotion components, so all of them are read from the parent.
            Transform parent = transform.parent;
            NavAgent = parent.GetComponent<NavMeshAgent>();
            Enemy = parent.GetComponent<Enemy>();
            
            base.Setup(navmeshAgentEnable, inHerd);
            _inHerd = inHerd;
            _attacks = GetEnemyData().AttackDef;
            _locomotion = parent.GetComponent<CompLocomotion>();
            if (parent != null)
            {
                Enemy = parent.GetComponent<Enemy>();
            }

            if (Enemy)
            {
                SetMoveData(Enemy.MoveDatas);
            }

            // If the model has no ExplodeTrigger, explode keeps its serialized value; when that
            // value is also unset, OnDead skips the explosion.
            ExplodeTrigger tr = _modelTransform.GetComponentInChildren<ExplodeTrigger>();
            if (tr)
            {
                explode = tr.gameObject;
            }
            
            // The agent is switched on whatever navmeshAgentEnable was passed.
            NavAgent.enabled = true;
            
            _occlusionMats = new List<Material>();
            RendererSetting();
            var occ = _modelTransform.GetComponent<OcclusionRendererReference>();
            List<Material> mat = new List<Material>();
            // GetMaterials refills the same list on each pass. Only the second material slot of
            // each occlusion renderer is kept for recolouring, and renderers with fewer than two
            // materials add nothing.
            foreach (var VARIABLE in occ.Renderers)
            {
                VARIABLE.GetMaterials(mat);
                if (mat.Count > 1)
                {
                    _occlusionMats.Add(mat[1]);
                }
            }
        }

        public override void OnDead()
        {
            base.OnDead();
            if (explode)
            {
                explode.GetComponent<PlayableDirector>().Play();
                explode.GetComponent<TriggerAtk_Explosion>().SetAttacker(this);
            }

            StartCoroutine(WaitTimelineDone());
        }
        /// <summary>
        /// 僵尸被瞄准时的交互
        /// </summary>
        public override void OnBeAimed()
        {
            base.OnBeAimed();
            foreach (var VARIABLE in _occlusionMats)
            {
                // Aiming sets the colour property of each cached occlusion material to red.
                VARIABLE.SetColor("Color_F0D4C642", Color.red);
            }
        }
        /// <summary>
        /// 僵尸不被瞄准时的交互
        /// </summary>
        public override void OnBeAimedCancel()
        {
            base.OnBeAimedCancel();
            // A grey of 0.735 on each channel is the colour restored when aiming stops.
            var color = new Color(0.735f, 0.735f, 0.735f);
            foreach (var VARIABLE in _occlusionMats)
            {
                VARIABLE.SetColor("Color_F0D4C642", color);
            }           
        }

        protected override int CalculateHurtLevel(
            IAttackDamage damage, IEnemyRuntimeData enemyData, float toughDelta)
        {
            var level = base.CalculateHurtLevel(damage, enemyData, toughDelta);
            // Example: a base level of 5 becomes 3, while levels of 3 or lower pass through
            // unchanged.
            if (level > 3)
            {
                level = 3;
            }
            return level;
        }

        /// <summary>
        /// The fixed 3-second wait comes before disapperTime, so with the default of 3 the death
        /// effect appears 6 seconds after death.
        /// </summary>
        private IEnumerator WaitTimelineDone()
        {
            //等3秒，再开始执行死亡逻辑
            yield return new WaitForSeconds(3f);
            {
                StartCoroutine(DelayDisapper());
            }
        }

        private IEnumerator DelayDisapper()
        {
            yield return new WaitForSeconds(disapperTime);
            SUtils.InstantiatePrefabAsset(
                "Assets/_GameAssets/scenes/maps/common_fx_1/res_2/VFX_Enemy_Death.prefab", null, true)
                .transform.position = transform.position;
            // The parent Enemy object sinks one unit below this transform over 2 seconds and is
            // destroyed when the tween completes.
            var targetPos = transform.position + new Vector3(0, -1f, 0);
            Enemy.transform.DOMove(targetPos, 2f).OnComplete(() => Destroy(Enemy.gameObject));
        }
    }
}
