/*
 * Succeeds when an assigned box collider contains a zombie according to the zombie service. It
 * fails when the collider is unassigned or holds no zombie.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;

[TaskCategory("Undying/Zombie")]
public class CheckBoxAreaHasZombie : Conditional
{
    [SerializeField] private BoxCollider BoxArea;
    public override TaskStatus OnUpdate()
    {
        if (BoxArea && ZombieService.CheckBoxAreaHasZombie(BoxArea))
        {
            return TaskStatus.Success;
        }
        return TaskStatus.Failure;
    }
}
