/*
 * Tracks whether the character from CharacterService.GetAnling is aiming or caught, mirrors that
 * into the agent's named state each frame, and keeps FightTarget on the object that character last
 * attacked. Attack events set FightTarget; Update clears it when aiming stops or when the target's
 * ICharacter reports Dead.
 */
using SGoap;
using Undying;
using Undying.GameCharacter;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class AnlingFightSensor : AIBasicSensor
{
    [SerializeField] private GameObjectPairEventReference attackEvent;
    [SerializeField] private string state = "AnlingFighting";

    private bool aiming;

    public bool AnlingIsFighting { get; private set; }
    public GameObject FightTarget { get; set; }
    public override bool Value => AnlingIsFighting;

    private void Start()
    {
        attackEvent.Event.Register(OnAttackEvent);
    }

    private void OnDestroy()
    {
        attackEvent.Event.Unregister(OnAttackEvent);
    }

    private void Update()
    {
        var anling = CharacterService.GetAnling() as IPlayerControlledMainCharacter;
        // A null result also fails this pattern, so without an Anling the sensor leaves its states
        // and FightTarget untouched.
        if (!(anling is IFightable))
        {
            return;
        }

        if (Agent == null)
        {
            return;
        }

        aiming = anling.Aiming;
        // Being caught counts as fighting even while not aiming, but it does not keep FightTarget,
        // which the next check clears.
        bool caught = anling is ICatcherTarget catcherTarget && catcherTarget.CatchContext != null;
        AnlingIsFighting = aiming || caught;
        if (AnlingIsFighting)
        {
            Agent.States.AddState(state, 1f);
        }
        else
        {
            Agent.States.RemoveState(state);
        }

        if (!aiming)
        {
            FightTarget = null;
            return;
        }

        if (FightTarget != null && FightTarget.TryGetComponent<ICharacter>(out var character) && character.Dead)
        {
            FightTarget = null;
        }
    }

    private void OnAttackEvent(GameObjectPair pair)
    {
        var attacker = pair.Item1;
        var target = pair.Item2;
        var anling = CharacterService.GetAnling();
        // Only Anling's own attacks retarget, and an attack on a different object replaces the
        // previous FightTarget.
        if (attacker == anling.GetTransform().gameObject && target != FightTarget)
        {
            FightTarget = target;
        }
    }
}
