using Undying;

/// <summary>
/// The effect state of an enemy (normal, stunned, asleep, ...).
/// </summary>
public interface IEnemyEffectStateController
{
    EnemyState GetCurrentState { get; }

    void TryChangeState(EnemyState _toState, float time = 0);

    void SetSlowDown(float time, float factor);

    bool IsBlind { get; }
}
