using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A collider area of a character that receives hits for its owner (the hurt box owner found
    /// on this object or above it, unless one is set).
    /// </summary>
    public class HurtBox : MonoBehaviour, IHurtBox
    {
        private IHurtBoxOwner _owner;
        private Collider _collider;

        public IHurtBoxOwner Owner
        {
            get
            {
                if (_owner == null)
                {
                    _owner = GetComponentInParent<IHurtBoxOwner>();
                }
                return _owner;
            }
            set => _owner = value;
        }

        public Vector3 Position => transform.position;

        public Vector3 ClosestPoint(Vector3 pos)
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }
            return _collider != null ? _collider.ClosestPoint(pos) : transform.position;
        }
    }
}
