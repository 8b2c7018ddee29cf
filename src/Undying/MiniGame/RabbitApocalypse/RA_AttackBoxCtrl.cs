/*
 * Trigger hitbox that deals _damage to RA_EnemyCtrl objects tagged "enemy" on contact; EnableCol
 * switches the collider on and off, and SetDamage changes the damage it deals.
 */
using UnityEngine;

namespace Undying.MiniGame.RabbitApocalypse
{
    public class RA_AttackBoxCtrl : MonoBehaviour
    {
        
        [SerializeField] private int _damage = 1;
        [SerializeField] private Collider2D _col;

        public bool ColEnable => _col.enabled;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Only the "enemy" tag reacts; any other tag falls through the switch and does
            // nothing.
            switch (collision.tag)
            {
                case "enemy":
                    collision.GetComponent<RA_EnemyCtrl>().OnHit(_damage);
                    break;
                    
            }
        }

        public void EnableCol(bool enable)
        {
            _col.enabled = enable;
        }
        
        public void SetDamage(int value)
        {
            _damage = value;
        }


        public void OnDestroy()
        {
            Debug.Log("Destory!!!!!!!!!!!");
        }
    }
}
