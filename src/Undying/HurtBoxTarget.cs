/*
 * Hurt box on one body-part collider that reports the owner of its shared AttackDetector, and
 * registers itself with that detector when the detector is assigned.
 */
using UnityEngine;

namespace Undying
{
	public class HurtBoxTarget : MonoBehaviour, IHurtBoxOld, IHurtBox
	{
		AttackDetector _targetDetector;
		AttackDetector IHurtBoxOld.GetDetector { get => _targetDetector; }
		public IHurtBoxOwner Owner => _targetDetector.Owner;
		public Vector3 Position => transform.position;
		public Vector3 ClosestPoint(Vector3 pos) => col.ClosestPoint(pos);

		private BoxCollider col;

		/// <summary>
		/// Write-only: each assignment calls AddHitBox on the detector, so assigning twice
		/// registers the box twice.
		/// </summary>
		public AttackDetector targetDetector
		{
			set
			{
				_targetDetector = value;
				_targetDetector.AddHitBox(this);
			}
		}

        private void Awake()
        {
			// Cached collider that both ClosestPoint and EnableCol use.
			col = transform.GetComponent<BoxCollider>();
        }
		public void EnableCol(bool enable)
        {
			col.enabled = enable;
        }
    }
}
