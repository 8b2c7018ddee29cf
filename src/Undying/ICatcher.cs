using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something that catches characters (zombies, vines, insects).
    /// </summary>
    public interface ICatcher : IExistable
    {
        CatchContextBase CatchContext { get; }
        Vector3 Position { get; }
        void OnCatchStart(CatchContextBase context);
        void OnCatchEnd();
        float GetCatchTime();
        Vector3 GetDesiredCatcherTargetPosition();
        void OnCatchStartExit();
    }
}
