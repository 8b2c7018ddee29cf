/*
 * Throws a grenade from a start point to an end point as a chain of hopping arcs, then explodes it
 * either on contact in flight or after a countdown once it lands. FireProjectile resets state and
 * starts DoFly, which splits the straight path into segments, moves along each arc per fixed step
 * and probes for overlaps. Without a hit it hands over to CountDownExploSetting, and FixedUpdate
 * advances that timer. Explosion enables the sphere collider for a short window, so OnTriggerEnter
 * damages hurt boxes touching it.
 */
using System.Collections;
using FMODUnity;
using Undying.Service;
using UnityEngine;
using Undying.GameCharacter;

namespace Undying
{
    //手榴彈應用
    public class ProjectileItem_Grenade : ProjectileItem_Base
    {
        [System.Serializable]
        public struct FlySetStruct
        {
            public float flyTime;
            public float bumpHeight;
        }

        private struct FlyStruct
        {
            public float costTime;
            public Vector3 endPos;
        }


        [Header("Grenade")]
        [SerializeField]
        FlySetStruct[] flySets; //每段飛行時間設定

        [SerializeField]
        Transform model;

        [SerializeField]
        ParticleSystem par_trail;

        [SerializeField]
        float rotateSpeed;

        [Header("CountDown")]
        [SerializeField]
        float time_explo = 3f;

        [SerializeField]
        ParticleSystem par_flare;

        /// <summary>
        /// Copied to the sphere collider radius in Awake, so changing it after Awake does not
        /// resize the damage area.
        /// </summary>
        [Header("Col")]
        [SerializeField]
        float range_explo = 2f;

        protected SphereCollider sphCol;

        WaitForFixedUpdate flyWait = new WaitForFixedUpdate();

        //起始點
        [Header("Private")]
        private Vector3 startP;

        //先設出手為目標
        [Header("Private")]
        private Vector3 endP;

        [Header("Private")]
        private Vector3 midP;

        bool swi_fire;
        bool swi_explo;

        /// <summary>
        /// Shared timer: DoFly uses it for each segment's elapsed time, and FixedUpdate uses it for
        /// the countdown once swi_explo is set. CountDownExploSetting resets it between the two
        /// uses.
        /// </summary>
        float t;
        AttackDamage _damage;

        void Awake()
        {
            sphCol = GetComponent<SphereCollider>();
            sphCol.radius = range_explo;
        }

        public void FixedUpdate()
        {
            if (swi_explo)
            {
                // Inside FixedUpdate this reads the fixed step, so the countdown runs in physics
                // time. With time_explo at 3, it fires on the first step where t reaches 3.
                t += Time.deltaTime;
                if (t >= time_explo)
                {
                    Explosion(endP + new Vector3(0, .1f, 0));
                }
            }
        }

        //發射榴彈
        public override void FireProjectile(
            ICharacter _user,
            EnemyWeaponData _weaponData,
            Vector3 startPos,
            Vector3 endPos
        )
        {
            user = _user;
            weaponData = _weaponData;
            // Half the throw distance, clamped to 0.1..6: a 4 m throw gives 2 and a 20 m throw
            // gives 6.
            float height = Vector3.Distance(startPos, endPos) / 2f;
            height = Mathf.Clamp(height, 0.1f, 6f);
            transform.position = startP = startPos; //起始點
            endP = endPos;
            midP = (startP + endP) * 0.5f + Vector3.up * height; //控制點
            t = 0;
            swi_fire = true;
            swi_explo = false;
            par_trail.gameObject.SetActive(true);
            model.LookAt(endPos);
            _damage = new AttackDamage(null, Vector3.zero, 0);
            StartCoroutine(DoFly());
            SoundService.PlaySFX3DOneShot("event:/SFXV2/Item/Grenade_Throw", transform.position);
        }

        IEnumerator DoFly()
        {
            Vector3 rotationStep;

            //做旗標物件
            FlyStruct[] flyParts = new FlyStruct[flySets.Length];
            Vector3 flyP = startP;
            float costAllTime = 0;

            //算出所有飛行時間
            for (int i = 0; i < flySets.Length; i++)
            {
                costAllTime += flySets[i].flyTime;
            }

            //拆解成各段抛物碰撞檢測線
            for (int i = 0; i < flyParts.Length; i++)
            {
                // Each segment covers a share of the straight line equal to its share of the total
                // flight time. With flyTimes 0.6, 0.3 and 0.1 and a throw from (0,0,0) to
                // (10,0,0), the segments end at (6,0,0), (9,0,0) and (10,0,0).
                flyP += (endP - startP) * (flySets[i].flyTime / costAllTime);
                flyParts[i] = new FlyStruct() { costTime = flySets[i].flyTime, endPos = flyP };
            }

            Vector3 setSt = startP;
            bool stop = false;
            Collider[] overlapResults = new Collider[32];

            for (int i = 0; i < flyParts.Length; i++)
            {
                float time = flyParts[i].costTime;
                Vector3 setEnd = flyParts[i].endPos;
                // The control point sits bumpHeight above the segment's midpoint, so each hop has
                // its own arc height.
                Vector3 setMid = (setSt + setEnd) * 0.5f + Vector3.up * flySets[i].bumpHeight;

                t = 0;
                while (t < time)
                {
                    // Small probe at the current position using the layer mask shown. Any collider
                    // found ends the flight with an immediate explosion.
                    int hitCount = Physics.OverlapSphereNonAlloc(
                        transform.position,
                        0.1f,
                        overlapResults,
                        134221824
                    );

                    rotationStep = new Vector3(
                        transform.rotation.x + rotateSpeed,
                        transform.rotation.y,
                        0
                    );
                    model.Rotate(rotationStep);

                    if (hitCount >= 1)
                    {
                        stop = true;
                        Explosion(transform.position);
                        break;
                    }

                    // t / time runs from 0 toward 1 within the segment. The position is set before
                    // the wait, so the next probe tests the point just reached.
                    transform.position = GetBezierPoint(t / time, setSt, setMid, setEnd);
                    yield return flyWait;

                    t += Time.fixedDeltaTime;
                }

                if (stop)
                {
                    break;
                }

                // The next hop starts where this one ended. The bounce sound also plays after the
                // last segment, before the countdown.
                setSt = setEnd;
                SoundService.PlaySFX3DOneShot("event:/SFXV2/Item/Grenade_Bounce", transform.position);
            }

            if (!stop)
            {
                CountDownExploSetting();
                // Snaps to the exact end point, because the last arc sample is taken while t is
                // still below the segment time.
                transform.position = endP;
            }
        }

        void CountDownExploSetting()
        {
            par_flare.gameObject.SetActive(true);
            par_flare.Play();
            swi_fire = false;
            swi_explo = true;
            t = 0;
        }

        void Explosion(Vector3 targetPos)
        {
            par_flare.Stop();
            FXService.CreateAnyFX(prefab_hit, targetPos);
            SoundService.PlaySFX3DOneShot("event:/SFXV2/Item/Explosion_Grenade", transform.position);
            // Turns on the sphere of radius range_explo, and contacts during the 0.1 s before
            // destruction reach OnTriggerEnter.
            sphCol.enabled = true;
            swi_explo = false;
            Destroy(gameObject, .1f);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.gameObject.TryGetComponent(out IHurtBox targetHitBox))
            {
                return;
            }
            IAttackTarget target = null;
            if(targetHitBox is IHurtBoxOld oldBox)
            {
                var owner = oldBox.GetDetector.Owner;

            
                if (owner is MonoBehaviour monoBehaviour && monoBehaviour.gameObject == _atker.Entity)
                {
                    return;
                }
                target = owner;

            }
            else if(targetHitBox.Owner is IAttackTarget attackTarget)
            {
                target = attackTarget;
            }

            if (target != null)
            {
                // Base attack scaled by the service multiplier: for example, a base of 40 and a
                // multiplier of 1.5 give 60.
                var damageValue = weaponData.BaseAtk * ZombieService.GetDamageMultiplier();
                AttackDamage atkDmg = new AttackDamage(_atker, _startPos, damageValue);
                atkDmg.SetAttackDamage(_atker, _startPos, damageValue, weaponData.Power);

            
                var startPos = transform.position;
                var effectPos = startPos + new Vector3(0, 1, 0);
                var dir = target.Position - startPos;
            
                atkDmg.SetSubInfo(weaponData._attackEffectType, effectPos, dir, target.Entity.transform);
                target.OnDamage(atkDmg);
            }
        }
    }
}
