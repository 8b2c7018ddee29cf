/*
 * Controls one enemy in the bee minigame: it places the enemy at a spawn point, scales its stats
 * by level, fires aimed bullet fans, takes damage, rolls death drops and hands the enemy back to
 * Dialog_Bee. A spawn point calls one of the OnBorn overloads, which sets _start so that Update
 * runs OnUpdate_GunRabbit on each unpaused frame. A self-repeating two-second timer raises fire.
 * On the next frame the enemy is inside the vertical band, it shoots one fan from Dialog_Bee's
 * shared bullet queue and clears fire. OnHit leads to OnKill, and OnKilledFinish then returns the
 * enemy to the dialog.
 */
using System.Threading.Tasks;
using Undying.Service;
using UnityEngine;

namespace Undying.MiniGame.RabbitApocalypse
{
/// <summary>
/// 敌人具体控制
/// </summary>
public class Bee_EnemyCtrl : MonoBehaviour
{
    [SerializeField]
    private int Hp = 1;

    [SerializeField]
    private float Speed;

    [SerializeField]
    private Animator _animator;


    [SerializeField]
    public int Index;

    [SerializeField]
    private GameObject prefab_SuperBomb;

    [SerializeField]
    private GameObject prefab_DodgeBomb;

    [SerializeField]
    private GameObject prefab_IncreaseBombLimit;

    [SerializeField]
    private GameObject prefab_NormalBullet;

    /// <summary>
    /// Angle in degrees between neighbouring bullets in one fan.
    /// </summary>
    float bulletAngle = 30;

    private Bee_EnemyGenPoint currentGenPoint;

    private InputDirection _direction;

    private Vector3 moveDirection;

    private bool _start;

    /// <summary>
    /// Set only by the level overload of OnBorn, as is bulletSpeed.
    /// </summary>
    private int bulletCount;
    
    private float bulletSpeed;

    /// <summary>
    /// Fire raises this every two seconds and a shot clears it. While the enemy is outside the
    /// firing band it stays raised, so the enemy shoots as soon as it enters the band.
    /// </summary>
    private bool fire;

    private void Start()
    {
        // Replaces the inspector reference with the Animator on this same object.
        _animator = GetComponent<Animator>();
        Fire();
    }

    /// <summary>
    /// Waits 2000 ms, raises fire and calls itself again. It does not check Dialog_Bee.Pause, so
    /// the timer keeps running while the game is paused.
    /// </summary>
    private async void Fire()
    {
        await Task.Delay(2000);
        fire = true;
        Fire();
    }

    /// <summary>
    /// 受击
    /// </summary>
    /// <param name="damage"></param>
    public void OnHit(int damage)
    {
        SoundService.PlaySFX2D("event:/SFXV2/Minigame/Hit");
        // Hp can go below zero here. Any hit that brings it to zero or below calls OnKill.
        Hp -= damage;
        if ( Hp <= 0 )
        {
            OnKill();
        }
    }

    /// <summary>
    /// Places the enemy at the spawn point's local position under the point's grandparent and turns
    /// on its collider and Image again. This overload keeps the serialized Hp and does not record
    /// the spawn point, so OnKilledFinish will not destroy that point.
    /// </summary>
    public void OnBorn(Bee_EnemyGenPoint genPoint)
    {
        transform.SetParent(genPoint.transform.parent.parent);
        transform.localPosition = genPoint.transform.localPosition;
        transform.GetComponent<BoxCollider2D>().enabled = true;
        transform.GetComponent<UnityEngine.UI.Image>().enabled = true;
        _animator.Play(GetIdleAnimation(Index));
        moveDirection           = genPoint.moveDirection;
        _start                  = true;
        // An enemy entering from the top becomes the last sibling and draws over the others. Every
        // other direction puts it first, under them.
        switch ( genPoint._direction )
        {
            case InputDirection.Top:
                transform.SetAsLastSibling();

                break;
            case InputDirection.Down:
            case InputDirection.Left:
            case InputDirection.Right:
                transform.SetAsFirstSibling();
                break;
        }
    }


    /// <summary>
    /// Scales stats by level. For example, level 4 gives Index 0 Hp 4, (int)(1+1)=2 bullets at
    /// speed 1.9, and Index 1 Hp 8, (int)(2+1.2)=3 bullets at speed 2.3. Any other Index keeps its
    /// previous values.
    /// </summary>
    public void OnBorn(Bee_EnemyGenPoint genPoint, int level)
    {
        currentGenPoint         = genPoint;
        switch ( Index )
        {
            case 0:
                Hp                      = level;
                bulletCount             = (int)(1+level*.25f);
                bulletSpeed             = 1.5f+level*.1f; 

                break;
            case 1:
                Hp                      = 2 * level;
                bulletCount             = (int)(2 + level * .3f);
                bulletSpeed             = 1.5f + level * .2f;
                break;
        }
        transform.GetComponent<BoxCollider2D>().enabled = true;
        // In this overload the enemy becomes a child of the spawn point itself and takes that
        // point's world position.
        transform.SetParent(genPoint.transform);
        transform.position      = genPoint.transform.position;
        _animator.Play(GetIdleAnimation(Index));
        moveDirection           = genPoint.moveDirection;
        _start                  = true;
        switch ( genPoint._direction )
        {
            case InputDirection.Top:
                transform.SetAsLastSibling();

                break;
            case InputDirection.Down:
            case InputDirection.Left:
            case InputDirection.Right:
                transform.SetAsFirstSibling();
                break;
        }
    }

    string GetIdleAnimation(int index)
    {
        return index switch
               {
                   0 => "Bee_Enemy1_Idle",
                   1 => "Bee_Enemy2_Idle",
                   _ => string.Empty,
               };
    }

    string GetDieAnimation(int index)
    {
        return index switch
               {
                   0 => "Bee_Enemy1_Die",
                   1 => "Bee_Enemy2_Die",
                   _ => string.Empty,
               };
    }


    /// <summary>
    /// Turning off the collider stops further hits and player contact while the death animation
    /// plays. The two rolls are independent: a super bomb drops 5% of the time, and otherwise a
    /// bomb-limit pickup drops with a 5% chance, about 4.75% overall. A pickup goes under the
    /// enemy's grandparent at the enemy's world position.
    /// </summary>
    public void OnKill()
    {
        _animator.Play(GetDieAnimation(Index));
        var superProb  = Random.Range(0f, 1f);
        var bombProb     = Random.Range(0f, 1f);

        transform.GetComponent<BoxCollider2D>().enabled = false;

        if (superProb < 0.05f)
        {
            var bomb = GameObject.Instantiate(prefab_SuperBomb, transform.parent.parent);
            bomb.transform.position    = transform.position;
        }
        else if (bombProb < 0.05f)
        {
            var bomb = GameObject.Instantiate(prefab_IncreaseBombLimit, transform.parent.parent);
            bomb.transform.position    = transform.position;
        }
    }

    /// <summary>
    /// 被击杀动画结束回调
    /// </summary>
    public void OnKilledFinish()
    {
        Dialog_Bee.Instance.CountEnemyDown();
        Dialog_Bee.Instance.ReturnEnemy(this);

        // Destroys the spawn point this enemy came from, but only when the level overload of
        // OnBorn recorded one.
        if (currentGenPoint!=null)
        {
            Destroy(currentGenPoint.gameObject);
        }
    }

    private void Update()
    {
        if ( _start )
        {
            if(!Dialog_Bee.Instance.Pause)
                OnUpdate_GunRabbit();
        }
    }

    /// <summary>
    /// 枪法兔的逻辑，在画面范围内定时朝玩家方向发射子弹
    /// </summary>
    private void OnUpdate_GunRabbit()
    {
        // World-space vector from this enemy to the player's bee, used to aim every bullet in the
        // fan.
        Vector2 dis = (Vector2)(Dialog_Bee.Instance.bee.position - this.transform.position);

        // Only inside this world-space y band is the enemy tagged "enemy" and allowed to fire.
        // Outside the band it is Untagged.
        if (transform.position.y < 900 && transform.position.y > 0)
        {
            tag = "enemy";
            if (fire)
            {
                Bee_NormalBullet bulletInfo = null;
                int i = 0;
                // Local function that captures i, so each bullet takes its angle from the loop's
                // current index.
                void SetBullet(GameObject bullet)
                {
                    bullet.transform.position = transform.position;
                    bulletInfo = bullet.GetComponent<Bee_NormalBullet>();
                    bulletInfo.speed = bulletSpeed;
                    bulletInfo.OwnerTag = "enemy";
                    // An odd count puts one bullet on the aim line: 3 bullets give -30, 0 and +30
                    // degrees. An even count is shifted half a step so the fan straddles the line:
                    // 2 bullets give 30*(i-1)+15, that is -15 and +15 degrees.
                    if (bulletCount % 2 == 1)
                    {
                        bulletInfo.direction = Quaternion.AngleAxis(bulletAngle * (i - (bulletCount / 2)), Vector3.forward) * (Vector3)dis.normalized;
                    }
                    else
                    {
                        bulletInfo.direction = Quaternion.AngleAxis((bulletAngle * (i - (bulletCount / 2)) + (bulletAngle / 2)), Vector3.forward) * (Vector3)dis.normalized;
                    }
                    bullet.SetActive(true);
                }

                for (; i < bulletCount; i++)
                {
                    // All enemies share the bullet pool in Dialog_Bee.bullets. When the pool is
                    // empty, a new bullet is created under root_ExplodeBomb and added to the
                    // queue.
                    if (Dialog_Bee.Instance.bullets.Count == 0)
                    {
                        var bullet = GameObject.Instantiate(prefab_NormalBullet, Dialog_Bee.Instance.root_ExplodeBomb);
                        SetBullet(bullet);
                        Dialog_Bee.Instance.bullets.Enqueue(bullet);
                    }
                    else
                    {
                        // If the bullet at the front is still active, it goes back in the queue
                        // and a new bullet is created, queued and used in its place. An inactive
                        // bullet is reused directly.
                        var currBullet = Dialog_Bee.Instance.bullets.Dequeue() as GameObject;
                        if (currBullet.activeSelf)
                        {
                            Dialog_Bee.Instance.bullets.Enqueue(currBullet);
                            currBullet = GameObject.Instantiate(prefab_NormalBullet, Dialog_Bee.Instance.root_ExplodeBomb);
                            Dialog_Bee.Instance.bullets.Enqueue(currBullet);
                        }
                        SetBullet(currBullet);

                    }
                }
                fire = false;
            }
        }
        else
        {
            tag = "Untagged";
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only colliders tagged Player react; they report the hit to Dialog_Bee.
        string tag = collision.tag;
        switch ( tag )
        {
            case "Player":
            {
                Dialog_Bee.Instance.OnHit();
                break;
            }
        }
    }

}
}
