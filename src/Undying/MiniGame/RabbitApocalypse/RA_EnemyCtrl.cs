/*
 * Drives one enemy in the rabbit minigames. A spawn point starts it through OnBorn, which copies
 * the point's direction and vector, and from then on Update moves it each frame unless the dialog
 * is paused. How a hit is handled depends on Dialog_RabbitApocalypse.Instance.gameName: GunRabbit
 * subtracts hit points, while other modes either kill the enemy at once or push it back. A kill
 * may drop a pickup, adds to the dialog's kill count and hands the enemy back to the dialog.
 * Touching the "Player" tag reports a hit to the dialog.
 */
using System;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Undying.MiniGame.RabbitApocalypse
{
    public class RA_EnemyCtrl : MonoBehaviour
    {
        [SerializeField] private int Hp = 1;
        [SerializeField] private float Speed;
        [SerializeField] private Animator _animator;
        [SerializeField] public int Index;
        [SerializeField] private GameObject prefab_SuperBomb;
        [SerializeField] private GameObject prefab_DodgeBomb;
        [SerializeField] private GameObject prefab_IncreaseBombLimit;
        [SerializeField] private GameObject prefab_NormalBullet;

        private RA_EnemyGenPoint currentGenPoint;
        
        private InputDirection _direction;
        private Vector3 moveDirection;
        private bool _start;
        private int bulletCount = 0;
        private float bulletAngle = 30;
        private float bulletSpeed;
        private bool fire;
        
        /// <summary>
        /// In GunRabbit, Hp goes down by the damage and the enemy dies at zero or below. In every
        /// other mode Hp is never reduced, so each hit is judged alone: Hp 3 hit for 1 pushes it
        /// back and Hp stays 3, while a hit for 3 or more kills it.
        /// </summary>
        public void OnHit(int damage)
        {
            if (Dialog_RabbitApocalypse.Instance.gameName == Dialog_RabbitApocalypse.MiniGameName.GunRabbit)
            {
                Hp -= damage;
                if (Hp <= 0)
                    OnKill();
                return;
            }
            if(damage >= Hp)
                OnKill();
            else
                OnPushBack();
        }
        
        /// <summary>
        /// Parents the enemy to the spawn point and snaps it to the point's world position. Setting
        /// _start is what lets Update begin moving it.
        /// </summary>
        public void OnBorn(RA_EnemyGenPoint genPoint)
        {
            transform.SetParent(genPoint.transform);
            transform.position = genPoint.transform.position;
            _animator.Play(GetAnimation(genPoint._direction));
            moveDirection = genPoint.moveDirection;
            _start = true;
            _direction = genPoint._direction;

            // Sibling order sets UI draw order: enemies from the Top point become the last child
            // and draw over their siblings, and the other directions go first and draw behind.
            switch (genPoint._direction)
            {
                case InputDirection.Down:
                case InputDirection.Left:
                case InputDirection.Right:
                    transform.SetAsFirstSibling();
                    break;
                case InputDirection.Top:
                    transform.SetAsLastSibling();
                    break;
            }


        }

        /// <summary>
        /// Maps a direction to an animator state name; any value outside the four cases falls back
        /// to the Down animation.
        /// </summary>
        private string GetAnimation(InputDirection _direct)
        {
            switch (_direct)
            {
                case InputDirection.Down:
                    return "Anim_Enemy_01_Down";
                case InputDirection.Top:
                    return "Anim_Enemy_01_Top";
                case InputDirection.Left:
                    return "Anim_Enemy_01_Left";
                case InputDirection.Right:
                    return "Anim_Enemy_01_Right";
                default:
                    return "Anim_Enemy_01_Down";
            }
        }

        /// <summary>
        /// Moves the enemy 150 anchored units back against its travel vector; a moveDirection of
        /// (0,-1,0) shifts it up by 150.
        /// </summary>
        private void OnPushBack()
        {
            (transform as RectTransform).anchoredPosition -= (Vector2)moveDirection * 150;
            SoundService.PlaySFX2D("event:/SFXV2/Minigame/Charge");
        }

        /// <summary>
        /// The bomb roll and the limit roll each pass 5% of the time. The limit is only tried when
        /// the bomb roll fails, so at most one item drops, and the limit's real chance is 0.95 ×
        /// 0.05 = 4.75%. Any other game mode drops nothing.
        /// </summary>
        private void OnKill()
        {
            switch (Dialog_RabbitApocalypse.Instance.gameName)
            {
                case Dialog_RabbitApocalypse.MiniGameName.GunRabbit:
                    float bombRate = Random.Range(0f, 1f);
                    float limitRate = Random.Range(0f, 1f);
                    
                    if (bombRate < 0.05f)
                    {
                        // The drop goes under the enemy's grandparent, not under the spawn point,
                        // and gets the enemy's world position.
                        GameObject bomb = Instantiate(prefab_SuperBomb , transform.parent.parent);
                        bomb.transform.position = transform.position;
                        // This break still runs the kill count, the pooling and the spawn point
                        // removal when a super bomb drops.
                        break;
                    }else if (limitRate < 0.05f)
                    {
                        GameObject limit = Instantiate(prefab_IncreaseBombLimit , transform.parent.parent);
                        limit.transform.position = transform.position;
                    }
                    break;
                case Dialog_RabbitApocalypse.MiniGameName.SuperBombFarmer:
                    float _bombRate = Random.Range(0f, 1f);
                    float _limitRate = Random.Range(0f, 1f);
                    
                    if (_bombRate < 0.05f)
                    {
                        // In this mode drops go under root_ExplodeBomb, and the enemy's local
                        // position is copied instead of its world position.
                        GameObject bomb = Instantiate(prefab_SuperBomb , Dialog_RabbitApocalypse.Instance.root_ExplodeBomb);
                        bomb.transform.localPosition = transform.localPosition;
                        break;
                    }else if (_limitRate < 0.05f)
                    {
                        GameObject limit = Instantiate(prefab_IncreaseBombLimit , Dialog_RabbitApocalypse.Instance.root_ExplodeBomb);
                        limit.transform.localPosition = transform.localPosition;
                    }
                    break;
            }
            
            // The kill is counted before the enemy is handed back through ReturnEnemy.
            Dialog_RabbitApocalypse.Instance.CountEnemyDown();
            Dialog_RabbitApocalypse.Instance.ReturnEnemy(this);
            if (currentGenPoint != null)
                Destroy(currentGenPoint.gameObject);
        }

        /// <summary>
        /// Does nothing until OnBorn has set _start, and does nothing while the dialog is paused.
        /// </summary>
        private void Update()
        {
            if (!_start || Dialog_RabbitApocalypse.Instance.Paused)
                return;
            OnUpdate_DefenceRabbit();
        }

        

        /// <summary>
        /// The animation state is played again every frame. Movement uses unscaledDeltaTime, so
        /// Time.timeScale has no effect and only the Paused flag stops it. With Speed 100,
        /// moveDirection (1,0,0) and a 0.02 s frame, the enemy moves 2 anchored units.
        /// </summary>
        private void OnUpdate_DefenceRabbit()
        {
            
            float posX = 0;
            
            _animator.Play(GetAnimation(_direction));
            
            (transform as RectTransform).anchoredPosition += (Vector2)moveDirection * Speed* Time.unscaledDeltaTime;

            // Forces the world z to zero each frame; the variable posX holds that z value.
            transform.position = new Vector3(transform.position.x, transform.position.y, posX);
        }


        /// <summary>
        /// Contact with the player only reports the hit; the enemy itself is not removed here.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            switch (collision.tag)
            {
                case "Player":
                    Dialog_RabbitApocalypse.Instance.OnHit();
                    break;
            }
        }
    }
}
