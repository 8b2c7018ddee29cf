/*
 * Gives AI and effect code one view of an enemy: the Unity object and transforms to act on, flags
 * to read such as trapped or stealth, detection checks against a target object, patrol-root
 * access, paralysis callbacks and named event calls; it declares members only and holds no
 * behaviour of its own.
 */
using UnityEngine;

namespace Undying.GameCharacter.Enemy
{
    /// <summary>
    /// An enemy (or hostile NPC) controller as the AI and the effects see it.
    /// </summary>
    public interface IEnemyController
    {
        float MoveSpeedScale { get; }
        EnemyType GetEnemyType { get; }
        IEnemyEffectStateController GetEffectStateController { get; }
        GameObject Entity { get; }
        bool CheckTargetIsDetected(GameObject target);
        Transform GetPatrolRoot();
        Transform GetTransform_Head();
        IEnemyAiController GetEnemyAiController { get; }
        void SetEnableLook(bool enable);
        bool IsTrapped { get; }
        GameObject PickableItem { get; }
        float DestroyExp { get; }
        void OnEnterParalyzed();
        void SetParalyzedProgressBarValue(float value);
        void OnExitParalyzed();
        bool CheckTargetIsFound(GameObject target);
        void CallEvent(string eventName);
        void SetPatrolRoot(Transform root);
        bool IsStealth { get; }
    }
}
