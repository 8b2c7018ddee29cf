/*
 * A pickup that, when a Player-tagged collider enters it, raises stats in whichever minigame
 * dialogs are shown, plays a sound and destroys itself.
 */
using UnityEngine;

namespace Undying
{
    public class RA_IncreaseBombLimitCtrl : MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D collision)
        {
            switch (collision.tag)
            {
                case "Player":

                    if (GameUI.Instance.Dialog.IsShow("Dialog_Dentist"))
                    {
                        // The dropped-bomb limit is capped at 3, but the speed gain below has no
                        // cap.
                        if (Dialog_Dentist.Instance.DropedBombLimit < 3)
                            Dialog_Dentist.Instance.DropedBombLimit++;

                        Dialog_Dentist.Instance.moveSpeed += 0.5f;
                    }
                    if (GameUI.Instance.Dialog.IsShow("Dialog_Bee"))
                    {
                        Dialog_Bee.Instance.bulletDamage++;
                        Dialog_Bee.Instance.bulletFrequent++;
                        Dialog_Bee.Instance.moveSpeed += 0.5f;
                        // bulletSpeed only increments while below 3, so from 2 it reaches 3 and
                        // stops; damage, frequency and move speed keep growing with every pickup.
                        if(Dialog_Bee.Instance.bulletSpeed < 3)
                            Dialog_Bee.Instance.bulletSpeed++;
                    }

                    Service.SoundService.PlaySFX2D("event:/SFXV2/Minigame/Extra");
                    Destroy(gameObject);
                    break;
            }
        }
    }
}
