/*
 * Action in which an armed NPC draws its weapon, aims at the main player and follows them until an
 * enemy event interrupts it. OnStart subscribes to enemy callbacks, plays the bring-out clip and
 * enters the aiming idle. Each OnUpdate then chooses between chasing by pathfinding and standing
 * still to turn toward the player. The task never returns Success: a catch, hurt, stop or lose
 * event makes it fail, and OnEnd undoes the aim layer, the leg weight, the weapon display,
 * movement and the subscription.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Undying.Service;
using Undying.GameCharacter;
using SF;

namespace Undying
{
    public class BHAN_TryThreaten : BHA_PlayAnima
    {

        bool _interrupt;

        /// <summary>
        /// Chase threshold in world units. At 2.0 or more from the player the NPC paths toward
        /// them; below that it stands and aims.
        /// </summary>
        float _threatCloseToDis = 2.0f;
        public override void OnStart()
        {
            user._enemyCallbacks += enemyEventsHandler;

            BringOutGun();
            _interrupt = false;
            EnterIdleState();
        }



        /// <summary>
        /// Reverses what EnterIdleState and BringOutGun set up; playing "none" on animator layer 1
        /// clears the aim pose on that layer.
        /// </summary>
        public override void OnEnd()
        {
            user.legControl.SetWeight(0.0f);
            user.AnimatorProxy.get_animator().Play("none", 1);
            user.EquipmentVisible = false;
            user.Locomotion.StopRotYTo();
            user.Locomotion.StopPathFind();
            user.Locomotion.StopMoveTo();
            user.Locomotion.StopDirectXZ();
            user._enemyCallbacks -= enemyEventsHandler;
        }

        public override TaskStatus OnUpdate()
        {
            if (_interrupt)
            {
                return TaskStatus.Failure;
            }

            OnUpdate_State();
            return TaskStatus.Running;
        }


        /// <summary>
        /// Halts movement, faces the player, removes the move locomotion action, and starts "aim"
        /// on layer 1 with full leg weight.
        /// </summary>
        void EnterIdleState()
        {
            user.Locomotion.StopPathFind();
            user.Locomotion.StopMoveTo();
            user.Locomotion.StopDirectXZ();
            user.Locomotion.StartRotYTo(CharacterService.GetMainPlayer().GetTransform().position);
            user.Locomotion.RemoveLocomotionAction(SF.Locomotion.LocomotionType.Action_Move);
            user.AnimatorProxy.get_animator().Play("aim", 1);
            user.legControl.SetWeight(1.0f);
        }

        void BringOutGun()
        {
            user.EquipmentVisible = true;
            // Reads CurrentWeapon. GrenadeLauncher shares the LGun path and RocketLauncher shares
            // the longArms path; handgun and longArms use PlayAnima with 0.15 instead of a direct
            // bring-out clip.
            switch (user.CurrentWeapon.WeaponData.AnimaType)
            {
                case WeaponAnimaType.handgun:
                    SetAnimPara("atk_weaponTakeOut", user._handGunSpeed);
                    PlayAnima("aim_handgun", 0.15f);
                    break;
                case WeaponAnimaType.LGun:
                case WeaponAnimaType.GrenadeLauncher:
                    SetAnimPara("atk_weaponTakeOut", user._LGunSpeed);
                    PlayAnimaDirect("rifle_bringout");
                    break;
                case WeaponAnimaType.slingshot:
                    SetAnimPara("atk_weaponTakeOut", user._LGunSpeed);
                    PlayAnimaDirect("slingshot_bringout");
                    break;
                case WeaponAnimaType.longArms:
                case WeaponAnimaType.RocketLauncher:
                    SetAnimPara("atk_weaponTakeOut", user._handGunSpeed);
                    PlayAnima("aim_longarms", 0.15f);
                    break;
            }
        }

        void EnterMoveState()
        {
            user.Locomotion.StartRotYTo(CharacterService.GetMainPlayer().GetTransform().position);
            user.Locomotion.StartPathFind(CharacterService.GetMainPlayer().GetTransform().position);
        }

        void OnUpdate_State()
        {
            // Worked example with the 2.0 threshold: at 3.0 away the NPC starts or refreshes
            // pathfinding to the player; at 1.5 it drops to idle if it was pathing, and otherwise
            // only turns.
            if (Vector3.Distance(CharacterService.GetMainPlayer().GetTransform().position, user.Position) >= _threatCloseToDis)
            {
                if (!user.Locomotion.IsPathFindRunning())
                {
                    EnterMoveState();
                }
                else
                {
                    // Issuing StartPathFind again each tick keeps the destination on the moving
                    // player.
                    user.Locomotion.StartPathFind(CharacterService.GetMainPlayer().GetTransform().position);
                }
            }
            else
            {
                if (user.Locomotion.IsPathFindRunning())
                {
                    EnterIdleState();
                }
                else
                {
                    user.Locomotion.StartRotYTo(CharacterService.GetMainPlayer().GetTransform().position);
                }
            }
        }

        /// <summary>
        /// Any of these events sets _interrupt, so the next OnUpdate returns Failure; this list
        /// adds catch to the events the raid task handles.
        /// </summary>
        void enemyEventsHandler(string ev, object[] args)
        {
            if (ev == "catch")
                _interrupt = true;
            if (ev == "hurt" || ev == "enemy_stop" || ev == "lose" || ev == "zeroHurtLevelHurt")
                _interrupt = true;
        }
    }
}
