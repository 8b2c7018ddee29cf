using UnityEngine;
using UnityEngine.Playables;

namespace Undying
{
    /// <summary>
    /// The scene object of one dungeon event; DungeonEventManager activates the chosen one and
    /// starts it, which plays the event's timeline on this object.
    /// </summary>
    public class DungeonEventDirector : MonoBehaviour
    {
        public DungeonEventBase dungeonEvent;

        public void StartEvent()
        {
            Debug.Log($"Dungeon event {(dungeonEvent != null ? dungeonEvent.eventId : name)} started");
            var director = GetComponent<PlayableDirector>();
            if (director != null)
            {
                director.Play();
            }
        }
    }
}
