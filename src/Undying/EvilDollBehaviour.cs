/*
 * A breakable doll that counts hits instead of tracking health. Each OnDamage call adds one hit
 * and sets the bar to the fraction of brokenDamageCount reached. The hit that makes the count
 * exactly equal to brokenDamageCount plays a voice sound at the doll and destroys its object.
 */
using UnityEngine;

namespace Undying
{
    public class EvilDollBehaviour : MonoBehaviour, IHurtBoxOwner, IExistable
    {
        [SerializeField] private int brokenDamageCount;
        [SerializeField] private ProgressBarUI hpBar;

        private int currentDamageCount;

        #region IExistable

        public bool IsActive => true;

        #endregion

        #region IEntityOwner

        public IAttackTarget AttackTarget => this;
        public Transform HeadTransform => transform;
        public Transform FootTransform => transform;

        #endregion

        #region IAttackTarget

        public AttackTargetType AttackTargetType => AttackTargetType.EvilDoll;
        public int HitCostEndurance => 1;
        public GameObject Entity => gameObject;
        public Vector3 Position => transform.position;
        public bool CanBeAttack => true;

        public void OnDamage(IAttackDamage attackDamage)
        {
            currentDamageCount++;
            // The bar fills up rather than down. With brokenDamageCount 4 it reads 0.25, 0.5, 0.75
            // and then 1 on the hit that breaks the doll.
            hpBar.SetValueAndShow(((float)currentDamageCount) / brokenDamageCount);
            if (currentDamageCount == brokenDamageCount)
            {
                Service.SoundService.PlaySFX3DOneShot("event:/SFXV2/Environment/HauntedHouseTricks/DollVoice", transform.position);
                Destroy(gameObject);       
            }
        }

        #endregion
    }
}
