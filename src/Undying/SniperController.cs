/*
 * Runs a laser-sight sniper. Once Cody exists, a target marker is parented to him. Each LateUpdate
 * raycasts a line from the muzzle toward the marker and widens it. When the width reaches its cap,
 * a bullet fires and the line hides for the cooldown. Hits come back through OnRaycastHit, which
 * scales damage by the zombie damage multiplier.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter.Player;
using Undying.Service;
using Undying.Sound;

namespace Undying
{
    public class SniperController : MonoBehaviour, DetectorUser, IAttacker, ISearchTargetUserProvider
    {
        [Header("Setting")]
        [SerializeField] private float speed = 2f;
        /// <summary>
        /// This cap is also the charge threshold. With speed 2 the multiplier climbs from 1 to 5 in
        /// (5−1)/2 = 2 seconds.
        /// </summary>
        [SerializeField] private float maxWidth = 5f;
        [SerializeField] private float fireCD = 3f;
        [SerializeField] private float pushBackForce = 10f;
        
        [SerializeField] private Transform startPos;
        [SerializeField] private Transform targetPos;
        [SerializeField] private LineRenderer lineRender;
        [SerializeField] private LayerMask hitLayers;
        [SerializeField] private LayerMask characterLayer;
        [SerializeField] private float damage;
        
        private Transform mainPlayer;
        /// <summary>
        /// Serves as both the ray length and the fallback line length when nothing is hit.
        /// </summary>
        private float maxDistance = 99f;
        private bool setTarget;
        /// <summary>
        /// Charge value kept in the range 1 to maxWidth. The drawn width is 0.01 times this value.
        /// </summary>
        private float lineMulti = 1f;
        /// <summary>
        /// Remaining cooldown. It starts at 0, so on the first frame the line is enabled and the
        /// charge is reset. After that it goes negative and is ignored until the next shot.
        /// </summary>
        private float tempCD;
        
        public SearchTargetUser GetSearchTargetUser()
        {
            return null;
        }

        public AttackerType GetAttackerType => AttackerType.Enemy_Threat;

        public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo)
        {
            return;
        }

        public void HandleAttack(IAttackDamage attackDamage)
        {
           
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public GameObject Entity => gameObject;

        public string GetAttackerId => gameObject.name;

        private void Start()
        {
            lineRender.SetPosition(0, startPos.transform.position);
            GetTarget();
        }

        /// <summary>
        /// Yields and rechecks until Cody exists. setTarget keeps LateUpdate idle until then.
        /// </summary>
        private async void GetTarget()
        {
            while(CharacterService.GetCody() == null)
            {
                await Task.Yield();
            }
            
            var player = CharacterService.GetCody();
            mainPlayer = player.GetTransform();
            // The marker follows Cody 1.2 units above his origin, and the sight aims there.
            targetPos.transform.SetParent(mainPlayer);
            targetPos.transform.localPosition = new Vector3(0, 1.2f, 0);
            
            setTarget = true;
        }

        private void LateUpdate()
        {
            if(!setTarget) return;
            lineRender.SetPosition(0, startPos.transform.position);
            
            var dir  = (targetPos.position - startPos.position).normalized;
            var ray = new Ray(startPos.position, dir);
            // The line ends at the first hit on hitLayers, or else maxDistance along the aim
            // direction.
            if (Physics.Raycast(ray, out var hit , maxDistance, hitLayers))
            {
                var hitPos = hit.point;
                lineRender.SetPosition(1, hitPos);
            }
            else
            {
                var hitPos = startPos.transform.position + dir * maxDistance;
                lineRender.SetPosition(1, hitPos);
            }

            lineMulti += Time.deltaTime * speed;
            lineMulti = Mathf.Clamp(lineMulti, 1f, maxWidth);
            lineRender.widthMultiplier = 0.01f * lineMulti;

            // Clamp returns exactly maxWidth once the value overshoots, so this equality check
            // does fire.
            if (lineMulti == maxWidth)
            {
                lineRender.enabled = false;
                lineMulti = 1f;
                FireSniperRifle();
                tempCD = fireCD;
            }


            // During cooldown the line stays hidden and the charge stays pinned at 1. Once the
            // timer crosses zero the line shows and charging resumes. With fireCD 3 and the
            // defaults, a full cycle is about 3 seconds dark plus 2 seconds charging.
            if (tempCD >= 0)
            {
                tempCD -= Time.deltaTime;
                lineMulti = 1f;
                if (tempCD <= 0)
                {
                    lineRender.enabled = true;
                }
            }
        
        }

        private void FireSniperRifle()
        {
            // The direction is recomputed at fire time, so the shot follows the marker's current
            // position.
            var dir  = (targetPos.position - startPos.position).normalized;
            
            var speed = 99f;

            var type = "type_gun";
            Bullet.Shot(this, "enemy_detector", startPos.position, dir, speed, type);

            // The shot sound plays at the player's position, not at the muzzle.
            SoundPlayer.PlayOneShot("event:/SFX/Weapons/Guns/Rifle Shoot", mainPlayer.position);
        }

        #region Attack

        void DetectorUser.OnAttack(IHurtBox hurtBox)
        {
        }
        
        /// <summary>
        /// Damage applies only when the hurt box's owner is an IAttackTarget. It carries
        /// pushBackForce and a bullet hit effect at the hit point and normal.
        /// </summary>
        void DetectorUser.OnRaycastHit(IHurtBox hurtBox, RaycastHit info)
        {
            AttackDamage attackDamage = new AttackDamage(this, info.point, damage * ZombieService.GetDamageMultiplier() );
            if (hurtBox.Owner is IAttackTarget attackTarget)
            {
                attackDamage.SetAttackDamage(this, info.point, damage * ZombieService.GetDamageMultiplier(), pushBackForce);
                attackDamage.SetSubInfo(AttackEffectType.HitBullet, info.point, info.normal, attackTarget.Entity.transform);
                attackTarget.OnDamage(attackDamage);
            }
        }

        #endregion
        

    }
}
