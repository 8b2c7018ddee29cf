/*
 * A pushable object that can also act as a noise source and carry an attack box. When hasSound is
 * set, OnAwake prepares soundTarget with its hatred cleared. LateUpdate turns atkBox off once the
 * body slows below 1 unit per second. While checkSpeed is on, LateUpdate also keeps soundTarget at
 * the item, stops the sound below soundLimitSpeed and otherwise refreshes hatred whenever
 * timer_freq has run out. EnableSound and DisableSound switch that state on and off, moving
 * soundTarget between oldParent and the item. OnTriggerEnter turns atkBox off when it touches an
 * active enemy detector.
 */
using UnityEngine;
using SF;

namespace Undying
{
    public class PushableItem : PushableItemBase
    {
        [SerializeField] private bool isProjectile;
    
        [Header("Sound")]
        [SerializeField] bool hasSound = false;
        [SerializeField] SearchTargetController soundTarget = null;
        AudioClip _clip = null;

        [Header("开关")]
        bool checkSpeed = false;

        [Header("Settings")]
        [SerializeField] BoxCollider rigidBox = null;
        [SerializeField] Rigidbody rigid = null;

        [Header("Fire")]
        [SerializeField] float pushForce = 10f;
        [SerializeField] float soundLimitSpeed = 3f;
        [SerializeField] float soundFreq = 0.2f;

        [Header("Attack")]
        [SerializeField] BoxCollider atkBox = null;
        private float curSpeed = 0f;
        private Coroutine releaseCoroutine;

        STimer timer_freq = new STimer();

        protected override void OnAwake()
        {
            if (hasSound)
            {
                // Needs soundTarget to be assigned whenever hasSound is set.
                soundTarget.InitSearchTargets(transform, SearchDetectorUserType.Unknown);
                soundTarget.ClearAndCloseHatred();
            }
        }

        void LateUpdate()
        {
            if (atkBox && atkBox.enabled)
            {
                // The attack box stays live only while the item moves at 1 unit per second or
                // faster.
                if (rigid.velocity.magnitude < 1)
                {
                    atkBox.enabled = false;
                }
            }

            // checkSpeed is set only by EnableSound and cleared by DisableSound; while it is off,
            // the sound logic is skipped.
            if (!checkSpeed) return;

            if (rigid.velocity.magnitude < soundLimitSpeed)
            {
                DisableSound();
            }
            else
            {
                if (timer_freq.overTime)
                {
                    PlaySound();
                }
            }

            // soundTarget is detached from the item while sound is on, so its position is copied
            // here every frame.
            soundTarget.transform.position = transform.position;
        }

        private void OnTriggerEnter(Collider other)
        {
            // The trigger does nothing when there is no attack box or the box is already off.
            if (atkBox && !atkBox.enabled) return;

            if (!atkBox) return;
            // 只有接触到了敌人才产生伤害
            if (other.CompareTag("enemy_detector") &&
            other.GetComponent<Detector>().IsDetectorActive() &&
            other.GetComponentInParent<EnemyController>() && atkBox)
            {
                // The first qualifying enemy contact turns the box off, so one push can hit only
                // once.
                atkBox.enabled = false;
            }
        }

        void EnableSound()
        {
            // Moving soundTarget under oldParent detaches it from the item; LateUpdate then moves
            // it by hand.
            soundTarget.transform.SetParent(oldParent);
            timer_freq.Restart(soundFreq);
            PlaySound();
            checkSpeed = true;
            soundTarget.EnableHatred(true);
        }

        void DisableSound()
        {
            timer_freq.Stop();
            checkSpeed = false;
            soundTarget.ClearAndCloseHatred();
            // Parenting it back under the item keeps it travelling with the item while inactive.
            soundTarget.transform.SetParent(transform);
        }

        void PlaySound()
        {
            soundTarget.RefreshHatred();
        }
    }
}
