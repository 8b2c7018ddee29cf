/*
 * A pickup that, on contact with a Player-tagged collider, calls BombBOOM on both the Bee and
 * Dentist dialog singletons and destroys itself.
 */
using UnityEngine;

namespace Undying
{
    public class RA_SuperBombItemCtrl : MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D collision)
        {
            switch (collision.tag)
            {
                case "Player":
                    Dialog_Bee.Instance.BombBOOM();
                    Dialog_Dentist.Instance.BombBOOM();
                    Destroy(gameObject);
                    break;
            }
        }


    }
}
