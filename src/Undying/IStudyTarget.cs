using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something Cody can be called to study, and where he stands to study it.
    /// </summary>
    public interface IStudyTarget
    {
        GameObject GameObject { get; }

        Transform StudyAnchor { get; }
    }
}
