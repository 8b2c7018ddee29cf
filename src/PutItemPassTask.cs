/*
 * Trigger zone that accepts one of the listed items. The entering collider must carry a
 * TrapPlacedMark when _isPlaced is set, or an ItemInstance otherwise, and its id must be in
 * _putItemId. On a match, the zone completes the configured storyline task if that task is
 * running, sets isPassed, disables the entering collider and removes the item's visual cues.
 * isPassed makes the zone fire once, and CheckItemPut reports it.
 */
using System.Threading.Tasks;
using Undying;
using Undying.UI;
using UnityEngine;

public class PutItemPassTask : MonoBehaviour
{
    [SerializeField] private string _taskId;
    
    [SerializeField] private string _questId;
    
    [SerializeField] private bool _isPlaced;
    
    [SerializeField] private string[] _putItemId;
    
    
    [HideInInspector] public bool isPassed;

    private async void OnTriggerEnter(Collider other)
    {
        // An empty list can match nothing, so the zone returns immediately.
        if (_putItemId.Length == 0)
        {
            return;
        }

        if (isPassed)
        {
            return;
        }
        
        var item = other.transform;
        var trap = item.GetComponent<TrapPlacedMark>();
        var needItem = item.GetComponent<ItemInstance>();
        if (trap == null && needItem == null)
        {
            return;
        }

        // The task is completed only when both ids are set and the task is Running. Passing the
        // zone itself does not depend on the task.
        if (!string.IsNullOrEmpty(_taskId) && !string.IsNullOrEmpty(_questId)
            && StorylineService.GetTaskState(_questId, _taskId) == QuestState.Running)
        {
            if (_isPlaced)
            {
                if (trap != null && CheckItemIsCorrect(trap.TrapItemId))
                {
                    StorylineService.SetTaskState(_questId, _taskId, QuestState.Completed);
                }
            }
            else
            {
                if (needItem != null && CheckItemIsCorrect(needItem.ItemId))
                {
                    StorylineService.SetTaskState(_questId, _taskId, QuestState.Completed);
                }
            }
        }

        // _isPlaced decides which component counts: the trap's TrapItemId or the item's ItemId.
        if (_isPlaced)
        {
            if (trap != null && CheckItemIsCorrect(trap.TrapItemId))
            {
                isPassed = true;
                // Disabling the entering collider stops the same object from triggering the zone
                // again.
                other.enabled = false;

                Icon3D icon = null;
                // Polls each frame until an Icon3D child exists. It then destroys that icon and
                // the GameObject of the first child ParticleSystem.
                while (icon == null)
                {
                    icon = item.GetComponentInChildren<Icon3D>();
                    await Task.Yield();
                }
                
                Destroy(icon.gameObject);
                Destroy(item.GetComponentInChildren<ParticleSystem>().gameObject);
            }
        }
        else
        {
            if (needItem != null && CheckItemIsCorrect(needItem.ItemId))
            {
                isPassed = true;
                other.enabled = false;
                // Waits 100 ms before deactivating the item's SightTarget child.
                await Task.Delay(100);
                item.GetComponentInChildren<SightTarget>().gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The match is an exact string comparison against each configured id.
    /// </summary>
    bool CheckItemIsCorrect(string itemId)
    {
        for (int i = 0; i < _putItemId.Length; i++)
        {
            if (itemId == _putItemId[i])
            {
                return true;
            }
        }

        return false;
    }

    public bool CheckItemPut()
    {
        return isPassed;
    }
}
