/*
 * Raid behaviour for an NPC: draws its weapon, warns the target, opens a search trade window, then
 * puts the weapon away or gives up. OnStart subscribes to enemy callbacks and enters Notice only
 * if the NPC has _willRaid pending; otherwise the task fails on its first update. Notice turns
 * toward the target until timer_Dialog runs out, then opens the NpcSearch window and waits in
 * Dialog. From Dialog, only enemy events move the task on: raidSuccess plays the put-away clip and
 * enters End, and raidCancel enters Cancel. Damage, loss or stop events set _interrupt at any
 * point, and OnEnd removes the callback.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Undying.Service;
using Undying;
using FMODUnity;
using Undying.GameCharacter;
using SF;

namespace Undying
{
    public class BHAN_TryRaid : BHA_PlayAnima
    {
        public SharedTransform _targetTrans;
        /// <summary>
        /// Set by OnStart when no raid is pending, or by enemy events; OnUpdate checks it first, so
        /// it overrides any state.
        /// </summary>
        private bool _interrupt;
        private NPCController npcUser;
        /// <summary>
        /// Notice is advanced by update_Main; End and Cancel are set by enemyEventsHandler.
        /// </summary>
        private RaidState _state;

        /// <summary>
        /// Length of the Notice state: timer_Dialog is restarted with it, and the trade window
        /// opens once it runs out.
        /// </summary>
        [SerializeField] float _waitTime = 1.5f;//演出后等待时间
        STimer timer_Dialog = new STimer();

        public override void OnStart()
        {
            // The subscription is made before the _willRaid check, so the unsubscribe in OnEnd is
            // matched even when the task fails at once.
            user._enemyCallbacks += enemyEventsHandler;

            npcUser = user as NPCController;
            // _willRaid is consumed: it is cleared once Notice starts, so a later run fails unless
            // something sets it again.
            if (!npcUser._willRaid)
            {
                _interrupt = true;
                return;
            }
            _interrupt = false;
            EnterState_Notice();
            npcUser._willRaid = false;
        }

        public override void OnEnd()
        {
            user._enemyCallbacks -= enemyEventsHandler;
        }

        public override TaskStatus OnUpdate()
        {
            if (_interrupt)
            {
                return TaskStatus.Failure;
            }

            if (update_Main())
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }

        /// <summary>
        /// Returns true when the task should succeed, either after the End animation or on Cancel.
        /// Dialog has no case, so the task stays Running there until an event changes _state.
        /// </summary>
        bool update_Main()
        {
            switch (_state)
            {
                case RaidState.Notice:
                    if (UpdateState_Notice())
                    {
                        EnterState_Dialog();
                    }
                    break;

                case RaidState.End:
                    if (UpdateState_End())
                    {
                        return true;
                    }
                    break;

                case RaidState.Cancel:
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Stops every kind of movement so nothing overrides the bring-out clip and the turn.
        /// Weapon types not listed get no clip but still get the bubble and the timer.
        /// </summary>
        void EnterState_Notice()
        {
            user.Locomotion.StopPathFind();
            user.Locomotion.StopMoveTo();
            user.Locomotion.StopDirectXZ();
            _state = RaidState.Notice;

            user.EquipmentVisible = true;
            // Handgun and longArms use _handGunSpeed as the take-out speed, while LGun and
            // slingshot use _LGunSpeed.
            switch (user.MeleeWeapon.WeaponData.AnimaType)
            {
                case WeaponAnimaType.handgun:
                    SetAnimPara("atk_weaponTakeOut", user._handGunSpeed);
                    PlayAnimaDirect("handgun_bringout");
                    break;

                case WeaponAnimaType.LGun:
                    SetAnimPara("atk_weaponTakeOut", user._LGunSpeed);
                    PlayAnimaDirect("rifle_bringout");
                    break;

                case WeaponAnimaType.slingshot:
                    SetAnimPara("atk_weaponTakeOut", user._LGunSpeed);
                    PlayAnimaDirect("slingshot_bringout");
                    break;

                case WeaponAnimaType.longArms:
                    SetAnimPara("atk_weaponTakeOut", user._handGunSpeed);
                    PlayAnimaDirect("aim_body_bringout_longarms");
                    break;
            }

            // _targetTrans must be set, because its position is read here and on every Notice
            // tick.
            user.Locomotion.StartRotYTo(_targetTrans.Value.position);
            var config = SingletonData.NpcConfig;
            DialogueService.ShowDialogueBubble(gameObject, config.Text_RaidWarning, new Vector3(0, 0, 0));

            timer_Dialog.Restart(_waitTime);
        }

        /// <summary>
        /// Keeps turning toward the target each tick because it may move, and returns true once the
        /// timer reports overTime.
        /// </summary>
        bool UpdateState_Notice()
        {
            if (timer_Dialog.overTime)
            {
                return true;
            }

            user.Locomotion.StartRotYTo(_targetTrans.Value.position);
            return false;
        }

        void EnterState_Dialog()
        {
            // After this, the task sits in Dialog; only the raidSuccess or raidCancel events
            // handled below move it on.
            UIService.OpenTradeWindow(Undying.TradeType.NpcSearch, user as NPCController);
            _state = RaidState.Dialog;
        }

        bool UpdateState_End()
        {
            // Hiding gear and clearing the detector wait until the put-away clip is past 90%. For
            // example, at 0.95 the task finishes, but at exactly 0.9 it waits another tick.
            if (animaNormalizedTime > 0.9f)
            {
                user.EquipmentVisible = false;
                npcUser.GetDetector.Clear();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs from the enemy callback list while the task is subscribed. Damage, lose and stop
        /// events abort whatever the state, while success and cancel set the End or Cancel state
        /// directly.
        /// </summary>
        void enemyEventsHandler(string ev, object[] args)
        {
            if (ev == "hurt" || ev == "enemy_stop" || ev == "lose" || ev == "zeroHurtLevelHurt")
                _interrupt = true;
            if (ev == "raidSuccess")
            {
                var config = SingletonData.NpcConfig;
                DialogueService.ShowDialogueBubble(gameObject, config.Text_RaidSuccess, new Vector3(0, 0, 0));

                // Uses the same weapon-type mapping as EnterState_Notice but plays the _inv clips;
                // UpdateState_End then waits on this animation.
                switch (user.MeleeWeapon.WeaponData.AnimaType)
                {
                    case WeaponAnimaType.handgun:
                        SetAnimPara("atk_weaponTakeOut", user._handGunSpeed);
                        PlayAnimaDirect("handgun_bringout_inv");
                        break;

                    case WeaponAnimaType.LGun:
                        SetAnimPara("atk_weaponTakeOut", user._LGunSpeed);
                        PlayAnimaDirect("rifle_bringout_inv");
                        break;

                    case WeaponAnimaType.slingshot:
                        SetAnimPara("atk_weaponTakeOut", user._LGunSpeed);
                        PlayAnimaDirect("slingshot_bringout_inv");
                        break;

                    case WeaponAnimaType.longArms:
                        SetAnimPara("atk_weaponTakeOut", user._handGunSpeed);
                        PlayAnimaDirect("aim_body_bringout_longarms_inv");
                        break;
                }

                _state = RaidState.End;
            }
            if (ev == "raidCancel")
            {
                var config = SingletonData.NpcConfig;
                DialogueService.ShowDialogueBubble(gameObject, config.Text_RaidCancel, new Vector3(0, 0, 0));

                _state = RaidState.Cancel;
            }
        }

        /// <summary>
        /// Dialog has no update branch and is left only through events.
        /// </summary>
        private enum RaidState
        {
            Notice,
            Dialog,
            End,
            Cancel
        }
    }
}
