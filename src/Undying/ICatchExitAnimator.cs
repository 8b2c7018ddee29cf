/*
 * Defines the animations that end a zombie catch: the caller calls Play once, then Update every
 * frame until Finished is true. The base class keeps the catch context, an optional timeline
 * player and the caught target as an IPusher. The push variant finishes once its 0.5 s protect
 * cooldown is over and the push animation has ended, and calls the zombie's push reaction once at
 * 0.4 s. The knife variant plays the timeline, hits the zombie at 0.29 s and pushes it at 1.1 s,
 * and finishes only when the timeline director stops.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
  /// <summary>
  /// 被抓住状态下的动画播放器
  /// </summary>
  public interface ICatchExitAnimator
  {
    /// <summary>
    /// 播放动画
    /// </summary>
    public void Play();

    /// <summary>
    /// 是否动画播完了
    /// </summary>
    public bool Finished { get; }

    /// <summary>
    /// 驱动动画执行
    /// </summary>
    /// <param name="deltaTime"></param>
    public void Update(float deltaTime);
  }

  /// <summary>
  /// 推僵尸的抓取退出动画
  /// </summary>
  public class PushZombieExitCatchAnimatorBase : ICatchExitAnimator
  {
    protected ZombieCatchContext _zombieCatchContext;
    protected TimelineAnimationPlayerV2 _pushAnimationPlayer;

    protected IPusher _pusher;

    public bool Finished { get; protected set; }
    virtual public void Update(float deltaTime)
    {
    }

    public PushZombieExitCatchAnimatorBase(ZombieCatchContext zombieCatchContext, TimelineAnimationPlayerV2 pushAnimationPlayer)
    {
      _zombieCatchContext = zombieCatchContext;
      _pushAnimationPlayer = pushAnimationPlayer;
      _pusher = _zombieCatchContext.CatcherTarget as IPusher;
    }

    virtual public void Play()
    {}
  }

  public class PushZombieExitCatchAnimator : PushZombieExitCatchAnimatorBase
  {
    private IPushTarget _bePushed;

    private Cooldown _exitProtectTime = new Cooldown(0.5f);

    /// <summary>
    /// 动画时间线的推
    /// </summary>
    private float _pushTimer;
    public bool Pushed { get; private set; }
    public bool OverPushTime => _pushTimer <= 0;

    public PushZombieExitCatchAnimator(ZombieCatchContext zombieCatchContext, TimelineAnimationPlayerV2 pushAnimationPlayer) : base(zombieCatchContext, pushAnimationPlayer)
    {
      _bePushed = zombieCatchContext.Catcher as EnemyController;
      _pushTimer = 0.4f;
    }

    public override void Play()
    {
      _pusher.OnPushStart();
      _exitProtectTime.EnterCooldown();
    }

    public override void Update(float deltaTime)
    {
      // Finishing needs both the cooldown and the end of the push animation; the animation is
      // checked only after the cooldown is over, and once Finished is set the push timer is no
      // longer advanced.
      if (_exitProtectTime.OverTime(deltaTime) && CheckPushAnimationOver())
      {
        Finished = true;
        return;
      }


      // The Pushed flag makes sure OnBePushed is called at most once.
      if (!Pushed)
      {
        _pushTimer -= deltaTime;

        if (OverPushTime)
        {
          Pushed = true;
          _bePushed.OnBePushed();
        }
      }
    }

    protected bool CheckPushAnimationOver()
    {
      if (_pushAnimationPlayer != null)
      {
        // With a timeline player, the animation counts as over once the timeline stops playing;
        // without one, the pusher is asked as a main character controller.
        return !_pushAnimationPlayer.Playing;
      }

      return (_pusher as AnlingMainCharacterController).CheckPushAnimationOver();
    }
  }

  public class KnifeAttackZombieExitCatchAnimator : PushZombieExitCatchAnimatorBase
  {
    private IPushTarget _bePushed;

    private Cooldown _exitProtectTime = new Cooldown(0.5f);

    private float _knifeAttackTimer;
    private float _pushTimer;
    public bool KnifeAttacked { get; private set; }
    public bool OverKnifeAttackTime => _knifeAttackTimer <= 0;

    public bool OverPushTime => _pushTimer <= 0;
    public bool Pushed { get; private set; }

    public KnifeAttackZombieExitCatchAnimator(ZombieCatchContext zombieCatchContext, TimelineAnimationPlayerV2 pushAnimationPlayer) : base(zombieCatchContext, pushAnimationPlayer)
    {
      _bePushed = zombieCatchContext.Catcher as IPushTarget;
      _knifeAttackTimer = 0.29f;
      _pushTimer = 1.1f;
    }

    public override void Play()
    {
      _exitProtectTime.EnterCooldown();
      _pushAnimationPlayer.Play();
      // Finished is set only by this stop callback, which also unsubscribes itself so it fires
      // once.
      _pushAnimationPlayer.Director.stopped += OnDirectorStopped;
    }

    public override void Update(float deltaTime)
    {
      _knifeAttackTimer -= deltaTime;

      if (!KnifeAttacked && OverKnifeAttackTime)
      {
        KnifeAttacked = true;
        // Only a catcher that is an EnemyController reacts to the knife hit; KnifeAttacked is set
        // either way.
        if (_bePushed is EnemyController enemy)
        {
          enemy.OnBeKnifeAttack();
        }
      }

      if (!Pushed)
      {
        _pushTimer -= deltaTime;

        if (OverPushTime)
        {
          Pushed = true;
          _bePushed.OnBePushed();
        }
      }
    }

    private void OnDirectorStopped(PlayableDirector director)
    {
      _pushAnimationPlayer.Director.stopped -= OnDirectorStopped;
      Finished = true;
    }
  }
}
