/*
 * Lets a scene GameObject hold a link to a quest task node.
 */
using UnityEngine;

namespace Undying.Storyline
{
    public class TaskNodeReference : MonoBehaviour
    {
        public TaskBaseNode taskNode;
    }
}
