/*
 * Once a save is loaded, switches a shooting tutorial area between two colliders from blackboard
 * flags each physics step. It also tells the attached Bolt graph to move between its tutorial and
 * normal states.
 */
using Bolt;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityAtoms.BaseAtoms;

public class ShotTrainAreaBehaviour : MonoBehaviour
{
    [SerializeField]
    private Collider shootTrainTargetCollider;
    
    [SerializeField]
    private Collider checkCollider;

    private ShotTrainAreaState _currentState;

    private void FixedUpdate()
    {
        if (!SaveService.SaveLoaded)
        {
            return;
        }
        // While shooting is allowed, only the target collider is enabled; otherwise only the check
        // collider is.
        if (BlackboardService.GetBool("ShotTutorial_CanShot"))
        {
            ShootMode();
        }
        else
        {
            CheckMode();
        }

        // The event is sent every step until SyncState records the matching state, since
        // _currentState changes only through SyncState.
        if (_currentState != ShotTrainAreaState.Normal)
        {
            if (BlackboardService.GetBool("ShotTutorial_Finish"))
            {
                CustomEvent.Trigger(gameObject, "TutorialToNormal");
            }
        }
        else
        {
            if (!BlackboardService.GetBool("ShotTutorial_Finish"))
            {
                CustomEvent.Trigger(gameObject, "NormalToTutorial");
            }
        }
    }
    
    public void CheckMode()
    {
        if (!checkCollider.enabled)
        {
            checkCollider.enabled = true;
        }
        if (shootTrainTargetCollider.enabled)
        {
            shootTrainTargetCollider.enabled = false;
        }
    }

    public void ShootMode()
    {
        if (checkCollider.enabled)
        {
            checkCollider.enabled = false;
        }
        if (!shootTrainTargetCollider.enabled)
        {
            shootTrainTargetCollider.enabled = true;
        }
    }

    /// <summary>
    /// Sets the state that FixedUpdate compares against ShotTutorial_Finish.
    /// </summary>
    public void SyncState(ShotTrainAreaState state) => _currentState = state;
}
