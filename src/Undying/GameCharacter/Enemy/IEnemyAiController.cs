namespace Undying.GameCharacter.Enemy
{
    /// <summary>
    /// The wander and patrol AI of an enemy, as its controller hands it out.
    /// </summary>
    public interface IEnemyAiController
    {
        bool IsWanderStopDone { get; }

        void SetPatrolPoints();

        void NextPatrolPoint();
    }
}
