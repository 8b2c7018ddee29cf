/*
 * Moves a drifting object in the scene toward the point its DriftActor's progress marks on the
 * path, and shows an item that can be picked up when the entry carries an ItemActor. Bind places
 * the object and wires the pick callback back to DriftAreaBehaviour. FixedUpdate then reads the
 * shared record each physics step and eases the object toward that point along a speed curve.
 */
using Undying;
using Undying.EventBus;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Undying.Actor
{
    public class DriftInstance : MonoBehaviour
    {
        /// <summary>
        /// Vertical offset from the water plane height, used for most of the path.
        /// </summary>
        [SerializeField] private float waterPlaneOffset = -0.4f;
        [SerializeField] Transform actorInstanceRoot;
        [SerializeField] AssetReference itemInstancePrefab;
        [SerializeField] AnimationCurve moveSpeedCurve;

        Vector3 _startPos;
        Vector3 _endPos;
        DriftActor _driftActor;
        Vector3 _targetPos;

        public void Bind(DriftAreaBehaviour driftArea, DriftActor actor)
        {
            _driftActor = actor;
            _startPos = actor.startPos;
            _endPos = actor.endPos;
            // Places the object straight at its saved point, so a reloaded entry appears where it
            // left off and does not glide there from the prefab origin.
            transform.position = Vector3.Lerp(_startPos, _endPos, actor.progress);
            if (_driftActor.actor is ItemActor itemActor)
            {
                var itemInstance = itemInstancePrefab.InstantiateAsync(actorInstanceRoot, false).WaitForCompletion()
                    .GetComponent<ItemInstance>();
                // Picking the item removes the whole drift entry through the area, which also
                // destroys this object, and then raises the global pick event.
                itemInstance.OnPickedEvent += () =>
                {
                    driftArea.DestroyDriftInstance(this);
                    EventService.TriggerPickDriftItemEvent();
                };
                itemInstance.Bind(itemActor);
            }
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }

        void FixedUpdate()
        {
            if (_driftActor == null)
            {
                return;
            }

            // Path ends are read again each step, so path data assigned after Bind is still
            // followed.
            var progress = _driftActor.progress;

            _startPos = _driftActor.startPos;
            _endPos = _driftActor.endPos;

            _targetPos = Vector3.Lerp(_startPos, _endPos, progress);

            // Up to 98% progress the object floats at water level; after that it takes the path's
            // own height, for example to come ashore at endPos.
            if (progress < 0.98)
            {
                _targetPos.y = WaterPlane.WaterPlaneY + waterPlaneOffset;
            }

            var currentPos = transform.position;
            // Copying the target height means the distance below covers only the horizontal gap,
            // and the height changes at once.
            currentPos.y = _targetPos.y;
            var distance = Vector3.Distance(currentPos, _targetPos);
            // The curve turns the remaining gap into speed, for example slowing down as the object
            // gets near its target.
            var speed = moveSpeedCurve.Evaluate(distance);
            currentPos = Vector3.MoveTowards(currentPos, _targetPos, speed * Time.fixedDeltaTime);
            transform.position = currentPos;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawSphere(_targetPos, 0.1f);
        }
    }
}
