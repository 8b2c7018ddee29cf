/*
 * Base animal with a fixed 10 HP that drops to 0 once Kill marks it dead. It can be attacked or
 * hunted only while alive and outside a nest. It stores the spawn position, wander position and
 * nest object set by its spawner, and collects death handlers in OnDieEvent.
 */
using System;
using Undying.Service;
using UnityEngine;

namespace Undying.Animal
{
    public class Animal : MonoBehaviour, IAnimal, ILife, IDestructible
    {
        public int Hp => Dead ? 0 : 10;
        public int HpUpperLimit => 10;
        public bool Dead { get; protected set; }
        public virtual bool InNest => false;
        protected Action OnDieEvent;

        protected GameObject _nest;

        public virtual Vector3 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Vector3 SpawnPosition { get; private set; }
        public Vector3 WanderPosition { get; private set; }

        /// <summary>
        /// False inside a nest or once dead; CanBeHunt follows this unless a subclass overrides it.
        /// </summary>
        public virtual bool CanBeAttack => !InNest && !Dead;

        public GameObject Entity => gameObject;

        public virtual bool CanBeHunt => CanBeAttack;

        public void SetName(string name)
        {
            base.name = name;
        }

        public void SetSpawnPosition(Vector3 position)
        {
            SpawnPosition = position;
        }

        public void SetWanderPosition(Vector3 position)
        {
            WanderPosition = position;
        }

        public virtual void SetNest(GameObject nest)
        {
            _nest = nest;
        }

        public virtual void Kill()
        {
            Dead = true;
        }

        public virtual void ForceLeaveNest()
        {
        }

        public void OnDeadCallback(Action action)
        {
            // Each call adds one more handler with +=, so registering twice runs the action twice.
            OnDieEvent += action;
        }

        /// <summary>
        /// Destruction state mirrors Dead.
        /// </summary>
        public bool Destructed => Dead;


        public float DestroyExp => 2f;

        public bool CanBeAttackWhenDestructed => false;
    }
}
