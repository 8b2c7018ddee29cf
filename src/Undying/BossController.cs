/*
 * Drives a staged boss on top of the zombie enemy controller. Damage comes through AddHP, which
 * keeps lowering HP until a hit would reach zero or below. That hit either ends the fight through
 * the generator on the last stage, or starts the switch to the next stage. A stage switch halts
 * movement, plays the stage's own transition object and waits until it turns itself off. It then
 * swaps in the next stage's behaviour tree and enemy data. SetBossData must be called first to
 * provide the stage table and the generator.
 */
using BehaviorDesigner.Runtime;
using SF;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Cysharp.Threading.Tasks;
using Undying.Service;

namespace Undying
{
    public class BossController : ZombieEnemyController
    {
        [Header("Boss")]
        [SerializeField]
        AnimationPlayer timeLine_SmokeBomb;

        [SerializeField] BossGenerator bossGenerator;

        int currentBossStage;

        BossStageInfo[] bossStageInfos;

        void AddHP(int delta)
        {
            var currentHp = Enemy.Hp;
            var newHp = currentHp + delta;

            // While the result stays above zero, only HP and the bar change.
            if (newHp > 0)
            {
                Enemy.Hp = newHp;
                OnHpBarChange();
                return;
            }

            var MaxStage = bossStageInfos.Length;

            // With three stages, MaxStage is 3, so only index 2 counts as the last stage and kills
            // the boss; lower stages advance instead, and HP is not written on that path.
            if (currentBossStage >= MaxStage - 1)
            {
                Enemy.Hp = newHp;
                OnHpBarChange();
                bossGenerator.BossDie();
                return;
            }

            ChangeToNextStage();
        }

        /// <summary>
        /// Called without being awaited, so AddHP returns before the transition finishes; the stage
        /// index is raised first so the smoke move reads the new stage's settings.
        /// </summary>
        async void ChangeToNextStage()
        {
            currentBossStage++;

            await ChangeState_SmokeMove();

            Enemy.enemyData = bossStageInfos[currentBossStage]._enemyData;

            EnemyTryEquipWeapon();

            OnHpBarChange();
        }

        public async void SetBossData(BossStageInfo[] _bossStages, BossGenerator _bossGenerator)
        {
            bossStageInfos = _bossStages;
            currentBossStage = 0;
            bossGenerator = _bossGenerator;

            // Waits one frame at a time until the model exists, before configuring the behaviour
            // tree.
            while (ModelTransform == null)
            {
                await Task.Yield();
            }

            // The stage 0 teleport points are copied into a list, the form in which they are
            // handed to the behaviour tree's TeleportPoint variable.
            List< Transform> transforms = new List< Transform>();
            foreach (var _transform in bossStageInfos[0]._newPosition)
            {
                transforms.Add(_transform);
            }

            _bt.ExternalBehavior = bossStageInfos[0]._AIbt;
            _bt.SetVariableValue("TeleportPoint", transforms);
        }

        /// <summary>
        /// 切換狀態：煙霧彈移動
        /// </summary>
        private async Task ChangeState_SmokeMove()
        {
            // All movement is stopped and attacks are blocked while the transition object plays.
            Locomotion.StopDirectXZ();
            Locomotion.StopPathFind();
            Locomotion.StopRotYTo();
            Locomotion.StopMoveTo();
            AttackDetector.SetDetectorActive(false);
            var bt = bossStageInfos[currentBossStage]._bt;
            if (bt != null)
            {
                bt.gameObject.SetActive(true);
                // Polls every frame; the transition ends only when something deactivates that
                // object.
                while (bt.gameObject.activeSelf)
                {
                    await Task.Yield();
                }
            }
            AttackDetector.SetDetectorActive(true);
            Debug.LogError(_bt.GetVariable("CurrentPointIndex").GetValue());
            _bt.ExternalBehavior = bossStageInfos[currentBossStage]._AIbt;
            // The new stage's tree gets ForceTeleportCount 1 right after it is assigned.
            _bt.SetVariableValue("ForceTeleportCount", 1);
        }

        private void OnTimelineStopped(PlayableDirector director)
        {
        }
    }
}
