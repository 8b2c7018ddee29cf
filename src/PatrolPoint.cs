/*
 * Patrol waypoint placed in the scene. It exposes its world position, a facing flag, a stand
 * animation name and a stay time (3 by default), and it returns a random talk line when its talk
 * type is Manual.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Undying;

/// <summary> 巡逻点类 </summary>
public class PatrolPoint : MonoBehaviour
{
    [Header("面向蓝色箭头")]
    public bool lookForward;
    
    public Vector3 pos => transform.position;

    [Header("对话")]
    [SerializeField] private PatroalTalkType _type = PatroalTalkType.None;
    public NPCData_TalkGroup talkGroup = null;

    [Header("Animation")]
    [SerializeField]
    private string standAnimationName;

    /// <summary> 获取巡逻对话 </summary>
    public string GetTalkContent()
    {
        // None yields no line, and so does any value outside the enum.
        switch (_type)
        {
            case PatroalTalkType.None:
                return null;
            case PatroalTalkType.Manual:
                {
                    // Manual also yields no line when no talk group is assigned.
                    if (talkGroup == null)
                        return null;
                    // The integer overload of Random.Range excludes its upper bound, so with three
                    // terms it picks index 0, 1 or 2 with equal chance.
                    return talkGroup._terms[Random.Range(0, talkGroup._terms.Count)];
                }
            default:
                return null;
        }
    }
    
    public string GetStandAnimationName => standAnimationName;

    /// <summary> NPC停留时间 </summary>
    public float stayTime = 3f;

    /// <summary> 巡逻对话类型 </summary>
    public enum PatroalTalkType 
    {
        None,
        Manual
    }
}
