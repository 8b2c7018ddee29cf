/*
 * Shows or hides the level's whole player root object when the task starts, according to the hide
 * field, then succeeds on the first update.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Service;

public class HidePlayer : Action
{
    [SerializeField] private bool hide;

    public override void OnStart()
    {
        var anling = CharacterService.GetMainPlayer();
        var cody = CharacterService.GetPartnerPlayer();
        if (hide)
        {
            // Deactivating the root also disables every child object beneath it.
            LevelBase.Instance.PlayerRoot.gameObject.SetActive(false);
        }
        else
        {
            LevelBase.Instance.PlayerRoot.gameObject.SetActive(true);
        }
    }

    public override TaskStatus OnUpdate()
    {
        return TaskStatus.Success;
    }
}
