/*
 * Tracks whether a character on the given layer stands on a forklift's board by testing a box
 * overlap each physics step. It also exposes the board as an interaction target that is always
 * available.
 */
using Undying.Entity;
using Undying.Interaction;
using UnityEngine;
using UnityAtoms.BaseAtoms;

public class ForkLiftBoardBehaviour : MonoBehaviour, IInteractTarget
{
    [SerializeField]
    private ForkliftBehaviour forkLift;

    public ForkliftBehaviour ForkLift => forkLift;

    [SerializeField]
    private BoxCollider onBoardCheckCollider;

    [SerializeField] 
    private LayerMask codyLayer;

    public bool CodyOnBoard { get; private set; }

    private Collider[] _checkResult;

    private void Start()
    {
        // One slot is enough, since only whether any collider overlaps matters.
        _checkResult = new Collider[1];
    }

    private void FixedUpdate()
    {
        CodyOnBoard = CheckCodyOnBoard();
    }

    private bool CheckCodyOnBoard()
    {
        if (onBoardCheckCollider == null)
        {
            return false;
        }
        // Rebuilds the box in world space from the collider's center, half its size and its
        // rotation.
        if (Physics.OverlapBoxNonAlloc(onBoardCheckCollider.transform.TransformPoint(onBoardCheckCollider.center), onBoardCheckCollider.size / 2, _checkResult, onBoardCheckCollider.transform.rotation, codyLayer.value) > 0)
        {
            return true;
        }

        return false;
    }

    #region IInteractTarget

    public bool Available => true;

    public float InteractDistance => 10f;

    public int Priority => 0;

    public string GetDialogTitle()
    {
        return string.Empty;
    }

    public Vector3 GetOperationTipPosition()
    {
        return transform.position;
    }

    /// <summary>
    /// Never converts to another type, so any caller asking for a specific type gets false.
    /// </summary>
    public bool TryCast<T>(out T target) where T : class
    {
        target = default(T);
        return false;
    }

    #endregion
}
