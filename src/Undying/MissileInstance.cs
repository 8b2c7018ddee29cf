/*
 * Creates a thrown item's model from resources and flies it along a quadratic Bezier arc.
 * CreateMissileInstance loads the prefab named by missileData.ModelId under ItemPath, scales it by
 * ModelScale, then adds and initialises this component. Shot builds the arc, adds a Rigidbody
 * without gravity plus a BoxCollider, and starts the move coroutine, which advances the body once
 * per physics step. When the missile touches a roughly horizontal surface and the data defines an
 * OnGroundHit action, the flight stops and the action goes to handleAction.
 */
using System.Collections;
using System.Collections.Generic;
using Undying.Inventory;
using UnityEngine;

namespace Undying
{
    public class MissileInstance : MonoBehaviour
    {
        private const string ItemPath = "Arts/Models/Item/";
        public bool _inHand;
        public MissileData _missileData;
        public ItemReference bagItem;
        public Rigidbody _body;
        public BoxCollider _boxCollider;
        bool _lockForDestroy;
        private Transform _model;
        public Character _user;

        private SF.SBezier2Info _info;

        public static MissileInstance CreateMissileInstance(ItemReference itemReference, MissileData missileData,bool inHand)
        {
            var prefab = SF.SUtils.InstantiateResourcePrefab(SF.SFileUtils.GetPurePath(ItemPath + missileData.ModelId), null, true);
            prefab.transform.localScale *= missileData.ModelScale;
            var rtn = prefab.AddComponent<MissileInstance>();
            rtn.InitMissileInstance(itemReference, missileData, inHand);

            return rtn;
        }

        public Character User
        {
            get => _user;
            set => _user = value;
        }
        public bool EquipFlag => _user != null;

        /// <summary>
        /// Stopping coroutines and clearing the lock lets a reused instance start clean, ending any
        /// flight that is still running.
        /// </summary>
        public void InitMissileInstance(ItemReference itemReference, MissileData missileData,bool inHand)
        {
            _inHand = inHand;
            _missileData = missileData;
            bagItem = itemReference;
            StopAllCoroutines();
            _lockForDestroy = false;
        }

        public void Shot(Vector3 targetPos)
        {
            var midPos = (transform.position + targetPos) / 2f;

            // The control point sits 1.2 units above the midpoint, which gives an upward arc.
            // Example: from (0,0,0) to (4,0,0), the midpoint is (2,0,0) and the control point is
            // (2,1.2,0).
            _info = SF.SBezierUtils.CreateBezier2(transform.position, new Vector3(midPos.x,midPos.y + 1.2f,midPos.z), targetPos);

            _body = gameObject.AddComponent<Rigidbody>();
            // Gravity is off and rotation is frozen, so the body moves only where the coroutine
            // puts it.
            _body.useGravity = false;
            _body.freezeRotation = true;

            _boxCollider = gameObject.AddComponent<BoxCollider>();

            StartCoroutine(move());
        }

        private void OnCollisionEnter(Collision c)
        {
            // Collisions are ignored while _lockForDestroy is set.
            if(_lockForDestroy) return;
            
            foreach (var contact in c.contacts)
            {
                // A contact counts as ground when its normal is within about 36.9 degrees of
                // vertical, since the absolute dot product with up is at least 0.8; this also
                // matches downward-facing normals such as ceilings.
                var isGround = Mathf.Abs(Vector3.Dot(contact.normal, new Vector3(0, 1, 0))) >= 0.8f;
                if(isGround)
                {
                    var action = _missileData.FindAction(MissileData.MissileActionTriggerType.OnGroundHit);
                    if(action != null)
                    {
                        StopAllCoroutines();
                        SLog.Print("handle action > " + action._actionType.ToString());
                        handleAction(action);
                        // Returning on the first matching contact runs the action at most once per
                        // collision.
                        return;
                    }
                }
            }
        }

        void handleAction(MissileData.MissileAction action)
        {

        }

        IEnumerator move()
        {
            while (true)
            {
                // The step uses fixedDeltaTime times MoveRate and the loop yields once per
                // physics step, so the speed does not depend on the frame rate.
                var pos = _info.GetDelta(Time.fixedDeltaTime * _missileData.MoveRate);

                // Each step adds the Bezier delta to the body's current position, so the arc is
                // followed relative to where the body actually is.
                _body.MovePosition(_body.position + pos);
                yield return new WaitForFixedUpdate();
            }
        }
    }
}
