/*
 * Moves a bullet in the Bee minigame each frame and passes it to Dialog_Bee.DestoryBullet after
 * five real-time seconds, or when a player-owned bullet strikes an enemy. Movement and the
 * lifetime coroutine run only while the application has focus and Dialog_Bee is not paused. Losing
 * either one stops the coroutine, and resuming starts a fresh one, so the five seconds begin
 * again. OwnerTag decides which collider tag the bullet reacts to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Undying.MiniGame.RabbitApocalypse;

namespace Undying
{
    public class Bee_NormalBullet : MonoBehaviour
    {
        public Vector3 direction;
        public float speed;
        public string OwnerTag;
        public int damage;

        private Coroutine coroutine;

        private void Update()
        {
            if (Application.isFocused && !Dialog_Bee.Instance.Pause)
            {
                if (coroutine == null)
                    coroutine = StartCoroutine("BulletDestroy");

                // The step is per frame and not scaled by deltaTime, so speed is in units per
                // frame.
                transform.position += direction * speed;
                return;
            }

            if (coroutine != null)
                StopCoroutine(coroutine);
            coroutine = null;
        }

        private void OnEnable()
        {
            coroutine = StartCoroutine("BulletDestroy");
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            switch (collision.tag)
            {
                case "Player":
                    // Hitting the player does not remove the bullet here; only a player bullet
                    // hitting an enemy does.
                    if (OwnerTag == "enemy")
                        Dialog_Bee.Instance.OnHit();
                    break;

                case "enemy":
                    if (OwnerTag == "Player")
                    {
                        collision.GetComponent<Bee_EnemyCtrl>().OnHit(damage);
                        Dialog_Bee.Instance.DestoryBullet(this);
                    }
                    break;
            }
        }

        private void OnDestroy()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        private void OnDisable()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        IEnumerator BulletDestroy()
        {
            yield return new WaitForSecondsRealtime(5f);
            Dialog_Bee.Instance.DestoryBullet(this);
        }
    }
}
