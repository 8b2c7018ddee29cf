/*
 * A dropped bomb in the Dentist minigame. While it exists, its trigger hurts the player or deals 2
 * damage to Dentist enemies. After 2.8 real-time seconds it decrements Dialog_Dentist's
 * dropped-bomb count, plays a bomb sound and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Undying.MiniGame.RabbitApocalypse;

namespace Undying
{
    public class Ra_BombCtrl : MonoBehaviour
    {
        private void Start()
        {
            StartCoroutine("Explode");



        }
        private void OnTriggerEnter2D(Collider2D collision)
        {
            switch (collision.tag)
            {
                case "Player":
                    Dialog_Dentist.Instance.OnHit();
                    break;

                case "enemy":
                    collision.GetComponent<Dentist_EnemyCtrl>().OnHit(2);
                    break;
            }
        }

        IEnumerator Explode()
        {

            yield return new WaitForSecondsRealtime(2.8f);
            Dialog_Dentist.Instance.BombDropedCount--;

            Undying.Sound.SoundPlayer.PlayOneShot2D("event:/SFXV2/Minigame/Bomb");
            Destroy(this.gameObject);
        }
    }
}
