/*
 * Controls one chasing enemy of the dentist minigame. After OnBorn places it at a spawn point,
 * each unpaused frame moves it straight toward Dialog_Dentist's dentist. Hp works as a threshold
 * rather than a pool: a hit at least as large as Hp kills at once, and a weaker hit only knocks
 * the enemy back against its spawn direction. Death rolls pickup drops, returns the enemy to
 * Dialog_Dentist and counts it down.
 */
using Undying.Service;
using UnityEngine;

namespace Undying.MiniGame.RabbitApocalypse
{
/// <summary>
/// 敌人具体控制
/// </summary>
public class Dentist_EnemyCtrl : MonoBehaviour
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
    private GameObject prefab_IncreaseBombLimit;

    float bulletAngle = 30;

    private Dentist_EnemyGenPoint currentGenPoint;

    private InputDirection _direction;

    private Vector3 moveDirection;

    private bool _start;

    private bool fire;
    

    // Start is called before the first frame update
    void Start()
    {
        _animator = GetComponent<Animator>();
    }

    // 受击
    public void OnHit(int damage)
    {
        // Hp is never reduced, so repeated weak hits only ever cause knockback.
        if (damage >= Hp)
        {
            OnKill();
        }
        else
        {
            OnPushBack();
        }
    }

    public void OnBorn(Dentist_EnemyGenPoint genPoint)
    {
        // The enemy becomes a child of the spawn point at its world position. Enemies entering
        // from the top draw last, all others first.
        transform.SetParent(genPoint.transform);
        transform.position      = genPoint.transform.position;
        _animator.Play("Dentist_Enemy_Move");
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

    /// <summary>
    /// Moves the enemy 150 UI units against moveDirection. For example, moveDirection (0,-1,0)
    /// makes it jump 150 up.
    /// </summary>
    void OnPushBack()
    {

        (transform as RectTransform).anchoredPosition -= (Vector2)moveDirection * 150;



        SoundService.PlaySFX2D("event:/SFXV2/Minigame/Charge");
    }


    /// <summary>
    /// 直接击杀
    /// </summary>
    private void OnKill()
    {
        // Uses the same independent 5% rolls as the bee enemy, but the pickup goes under
        // root_ExplodeBomb and copies the enemy's local position.
        var superProb  = Random.Range(0f, 1f);
        var bombProb     = Random.Range(0f, 1f);

        if (superProb < 0.05f)
        {
            var bomb = GameObject.Instantiate(prefab_SuperBomb, Dialog_Dentist.Instance.root_ExplodeBomb);
            bomb.transform.localPosition    = transform.localPosition;
        }
        else if (bombProb < 0.05f)
        {
            var bomb = GameObject.Instantiate(prefab_IncreaseBombLimit, Dialog_Dentist.Instance.root_ExplodeBomb);
            bomb.transform.localPosition    = transform.localPosition;
        }
        Dialog_Dentist.Instance.ReturnEnemy(this);
        Dialog_Dentist.Instance.CountEnemyDown();
        if (currentGenPoint != null)
        {
            Destroy(currentGenPoint.gameObject);
        }
    }


    // Update is called once per frame
    void Update()
    {
        if ( _start )
        {
            if(!Dialog_Dentist.Instance.Paused)
                OnUpdate_SuperBombFarmer();
        }
    }

    private void OnUpdate_SuperBombFarmer()
    {
        // Moves Speed UI units per real second toward the dentist. Unscaled time keeps
        // Time.timeScale from changing the chase speed. The move animation is replayed every
        // frame, and z is then forced back to 0.
        var dir = Dialog_Dentist.Instance.dentist.position - transform.position;
        (transform as RectTransform).anchoredPosition += ((Vector2)dir).normalized*Speed * Time.unscaledDeltaTime;
        _animator.Play("Dentist_Enemy_Move");
        transform.position = new Vector3(transform.position.x, transform.position.y, 0);

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        string tag = collision.tag;
        switch ( tag )
        {
            // Only colliders tagged Player react; they report the hit to Dialog_Dentist.
            case "Player":
            {
                Dialog_Dentist.Instance.OnHit();
                break;
            }
        }
    }

}
}
