/*
 * Runs a zombie grab with an optional QTE struggle. CatchStart takes the struggle time from the
 * catcher and starts a QTE with 1 beat when a knife is used, or 18 otherwise. CatchUpdate ends the
 * catch if either side is dead, counts the timer down, latches QTE success and turns the target to
 * face the catcher. Ending the catch or starting the exit stops the QTE.
 */
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

namespace Undying
{
  public sealed class ZombieCatchContext : CatchContextBase
  {
    private float _struggleRemainTime;


    private readonly bool _withQte;
    private int _qteCount;

    public bool QteFinished { get; private set; }

    private bool UseKnife { get; }

    public bool OverTime => _struggleRemainTime <= 0;

    /// <summary>
    /// CatchStart overwrites this default with the catcher's catch time.
    /// </summary>
    private float _struggleDuration = 10f;

    public ZombieCatchContext(ICatcher catcher, ICatcherTarget catcherTarget, bool withQte, bool withKnife)
    {
      Catcher = catcher;
      CatcherTarget = catcherTarget;
      _withQte = withQte;
      UseKnife = withKnife;
    }

    public override void CatchStart()
    {
      base.CatchStart();
      _struggleDuration = Catcher.GetCatchTime();
      if (_withQte)
      {
        _qteCount = UseKnife ? 1 : 18;
        QTEService.StartQTEBeat(_struggleDuration, Catcher as ICharacter, _qteCount);
      }

      _struggleRemainTime = _struggleDuration;
      QteFinished = false;
    }

    public override void CatchUpdate(float deltaTime)
    {
      base.CatchUpdate(deltaTime);
      // Only a side that is an ILife can end the catch by dying.
      if (Catcher is ILife catcher && catcher.Dead)
      {
        CatchEnd();
        return;
      }

      if (CatcherTarget is ILife target && target.Dead)
      {
        CatchEnd();
        return;
      }

      // While exiting, the timer, the QTE check and the facing are all frozen.
      if (Exiting) return;
      _struggleRemainTime -= deltaTime;
      if (_withQte && !QteFinished)
      {
        // Once success is seen it stays true, because the check is skipped afterwards.
        QteFinished = QTEService.CheckQteState() == QTEState.Success;
      }

      if (Catcher != null)
      {
        Vector3 lookDirection = Catcher.Position - CatcherTarget.Position;
        lookDirection.y = 0;
        CatcherTarget.SetRotation(Quaternion.LookRotation(lookDirection));
      }
    }

    public override void CatchEnd()
    {
      base.CatchEnd();
      if (_withQte)
      {
        QTEService.StopQte();
      }
    }

    protected override void CatchStartExit()
    {
      base.CatchStartExit();
      QTEService.StopQte();
    }

    public void IncreaseCaughtQteCount(int count)
    {
      QTEService.AddQTECount(count);
    }

    public void IncreaseHalfQteCount()
    {
      // Adds half the starting beats rounded up: 18 gives 9, and 1 gives 1.
      QTEService.AddQTECount(Mathf.CeilToInt(_qteCount / 2f));
    }
  }
}
