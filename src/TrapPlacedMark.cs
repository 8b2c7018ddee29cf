/*
 * Holds a placed trap's item id, which PutItemPassTask matches, plus quest and task id strings.
 */
using UnityEngine;

public class TrapPlacedMark : MonoBehaviour
{
    public string TrapItemId;
    public string questId;
    public string taskId;
}
