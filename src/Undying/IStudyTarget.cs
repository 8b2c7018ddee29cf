using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Something Cody can be called to study, with the anchors where each character stands.
    /// </summary>
    public interface IStudyTarget
    {
        GameObject GameObject { get; }

        Transform StudyAnchor { get; }

        Transform AnlingAnchor { get; }

        Transform CodyAnchor { get; }
    }
}
