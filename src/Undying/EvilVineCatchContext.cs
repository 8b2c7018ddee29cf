/*
 * Drives a vine catch that drags its target toward the catcher and can later shove it back.
 * CatchStart records the target's start position. Each CatchUpdate blends from that point toward
 * the catcher's desired position by a weight that StartTakeOverCharacterPosition tweens to 1, and
 * turns the target to face the catcher. PushTargetBack zeroes the weight and sets the push flag,
 * after which CatchUpdate no longer moves the target.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Undying
{
  public class EvilVineCatchContext : CatchContextBase
  {
    private float _characterPositionWeight;
    private Vector3 _targetStartPos;
    private bool _pushBacked;

    public bool IsTakingOverCharacterPosition => _characterPositionWeight > 0;

    public bool PushBacked => _pushBacked;

    public float _pushBackSpeed;

    private float _catchRemainTime;

    public float CatchRemainTime
    {
      get { return _catchRemainTime; }
      set
      {
        if (value < 0)
        {
          _catchRemainTime = 0;
        }
        else
        {
          _catchRemainTime = value;
        }
      }
    }

    public float CatchTotalTime { get; set; }

    public float CatchRemainTimeNormalized => CatchRemainTime / CatchTotalTime;


    public override void CatchStart()
    {
      base.CatchStart();
      _targetStartPos = CatcherTarget.Position;
    }

    public override void CatchUpdate(float deltaTime)
    {
      if (_pushBacked)
      {
        //开始后退之后，不再受角色影响
        return;
      }

      Vector3 newPos = Catcher.GetDesiredCatcherTargetPosition();
      // Weight 0 keeps the target at its start, 1 puts it on the desired point, and 0.5 puts it
      // halfway between.
      CatcherTarget.SetPosition(Vector3.Lerp(_targetStartPos, newPos, _characterPositionWeight));

      Vector3 lookat = Catcher.Position - CatcherTarget.Position;
      lookat.y = 0;
      lookat.Normalize();
      CatcherTarget.SetRotation(Quaternion.LookRotation(lookat));
    }

    public override void CatchEnd()
    {
      Debug.Log("OnCatchEnd");
      base.CatchEnd();
      // After a push, PushTargetBack has already zeroed the weight.
      if (!PushBacked)
      {
        ReleaseCharacterPosition();
      }
    }

    public void StartTakeOverCharacterPosition()
    {
      Debug.Log("开始接管角色位置");
      DOTween.To(() => _characterPositionWeight, (x) => _characterPositionWeight = x, 1, 0.333f);
    }

    public void ReleaseCharacterPosition()
    {
      Debug.Log("停止接管角色位置");
      _characterPositionWeight = 0;
    }

    public void PushTargetBack()
    {
      ReleaseCharacterPosition();
      _pushBacked = true;
      float timer = 0;
      float moveSpeed = _pushBackSpeed;
      Vector3 backDir = -CatcherTarget.Forward;
      backDir.y = 0;
      backDir.Normalize();
      // The tweened timer only supplies a per-frame callback for 0.8 s; each call moves the target
      // speed × frame time along the flattened back direction, so it travels about speed × 0.8.
      DOTween.To(() => timer, (x) =>
      {
        timer = x;
        //推后
        CatcherTarget.SetPosition(CatcherTarget.Position + backDir * moveSpeed * Time.deltaTime);
      }, 1f, 0.8f).OnComplete(() =>
      {
        Debug.Log("Push Back Complete");
      });
    }

    public void ReduceRemainTimePercent(float percent)
    {
      percent = Mathf.Clamp01(percent);
      // With a total of 10 and a percent of 0.3 the remaining time drops by 3; the setter raises
      // any result below 0 to 0.
      CatchRemainTime -= CatchTotalTime * percent;
    }
  }
}
