/*
 * Enemy controller that reports itself as a male human character and joins ZombieUpdateSystem's
 * shared list only while the component is enabled.
 */
using UnityEngine;
using System;
using Cysharp.Threading.Tasks;
using Undying;
using UnityEngine.AI;
using UnityEngine.Events;
using Sirenix.OdinInspector;
using Undying.Item;
using Undying.Inventory;
using DG.Tweening;
using Undying.Actor;
using Undying.HFSM;
using SRandom = System.Random;


namespace Undying
{
    public class HumanEnemyController : EnemyController,IHuman
    {
        public override CharacterType CharacterType => CharacterType.Human;

        public GenderType Gender => GenderType.Male;

        protected override void OnEnable()
        {
            base.OnEnable();
            // The base enable and disable run first, and adding here is mirrored by removing in
            // OnDisable, so membership follows the enabled state.
            ZombieUpdateSystem.Instance.AddZombie(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            ZombieUpdateSystem.Instance.RemoveZombie(this);
        }
    }
}
