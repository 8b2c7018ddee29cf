/*
 * GOAP action in which the partner studies what the main player is doing. It is usable only while
 * the main player runs an ILearnableCommand and the partner's current command is a running
 * StudyCommand. PrePerform stores that StudyCommand in _command and starts the animation. Perform
 * follows the command and its LearnableCommand to decide success or failure, and PostPerform or
 * OnFailed closes the command and clears _command. ActionAnchor picks where to stand with a
 * NavMesh path check, so Bind must have supplied the avoidance agent and Start must have created
 * _path.
 */
using SGoap;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;

namespace Undying
{
    public class StudyAction : AIBasicAction, IPerformingAction, IDataBind<ObstacleAvoidanceAgent>, IMoveActionFailedHandler
    {
        [SerializeField] private AnimationPlayer animationPlayer;
        /// <summary>
        /// Distance from the main player within which the partner stays where it is instead of
        /// walking to a study anchor.
        /// </summary>
        [SerializeField] private float aroundMainPlayerStopDistance = 1f;

        private ObstacleAvoidanceAgent _avoidanceAgent;
        private NavMeshPath _path;
        private StudyCommand _command;

        /// <summary>
        /// Returns a stand position, a facing and a fixed third value of 0.5. With no StudyCommand
        /// it keeps this action's own transform. Facing is the main player's forward unless the
        /// command's target has an object; then it points from the partner to that object.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var partnerCody = CharacterService.GetPartnerPlayer();
                var studyCommand = partnerCody.CurrentCommand as StudyCommand;
                
                if (studyCommand == null)
                {
                    var transform = this.transform;
                    return (transform.position, transform.forward, 0.5f);
                }
                
                var mainPlayer = CharacterService.GetMainPlayer();
                var mainPlayerForward = mainPlayer.GetTransform().forward;
                if (studyCommand.Target != null && studyCommand.Target.GameObject != null)
                {
                    var dir = studyCommand.Target.GameObject.transform.position - partnerCody.Position;
                    mainPlayerForward = dir.normalized;
                }
                
                // When the partner is already close to the main player, for example 0.8 against
                // the default 1, it stays at this action's position and only turns.
                if (Vector3.Distance(mainPlayer.Position, partnerCody.Position) < aroundMainPlayerStopDistance)
                {
                    return (transform.position, mainPlayerForward, 0.5f);
                }
                
                // Whenever the command has a target, the target's StudyAnchor is preferred over
                // the main player's position.
                var studyAnchor = mainPlayer.Position;
                if (studyCommand.Target != null)
                {
                    studyAnchor = studyCommand.Target.StudyAnchor.position;
                }

                // 看着能不能到
                if (_avoidanceAgent.NativeAgent.CalculatePath(studyAnchor, _path))
                {
                    return (studyAnchor, mainPlayerForward, 0.5f);
                }
                else
                {
                    return (mainPlayer.Position, mainPlayerForward, 0.5f);
                }
            }
        }

        public float MoveSpeed => 3f;
        public bool SetDestinationContinuously => true;

        public void Bind(ObstacleAvoidanceAgent context)
        {
            _avoidanceAgent = context;
        }

        /// <summary>
        /// When the move to the anchor fails, the partner's current StudyCommand, if there is one,
        /// is marked aborted. nextAction is not used.
        /// </summary>
        public void OnMoveActionFailed(IPerformingAction nextAction)
        {
            if (!(CharacterService.GetCody() is IPartnerCody partnerCody))
                return;
            
            if (!(partnerCody.CurrentCommand is StudyCommand studyCommand))
                return;
            
            studyCommand.SetAborted();
        }

        private void Start()
        {
            // Every ActionAnchor path check reuses this one _path instead of allocating a new one.
            _path = new NavMeshPath();
        }

        /// <summary>
        /// Both sides must hold: the main player busy with a running learnable command, and the
        /// partner holding a running StudyCommand. Only then does the base check decide.
        /// </summary>
        public override bool IsUsable()
        {
            if (!CheckAnlingIsWorking()) return false;
            
            if (CharacterService.GetCody() is IPartnerCody partnerCody)
            {
                if (partnerCody.CurrentCommand is StudyCommand studyCommand)
                {
                    if (studyCommand.Running)
                    {
                        return base.IsUsable();
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Fails when the partner has no StudyCommand. Otherwise it stores the command for Perform
        /// and PostPerform and plays the study animation on the partner.
        /// </summary>
        public override bool PrePerform()
        {
            var partner = CharacterService.GetPartnerPlayer();
            var studyCommand = partner.CurrentCommand as StudyCommand;
            if (studyCommand != null)
            {
                _command = studyCommand;
                animationPlayer.Play(cancellationToken: default, partner);
                return base.PrePerform();
            }
            
            return false;
        }

        public override EActionStatus Perform()
        {
            // An aborted study command, for example one aborted by OnMoveActionFailed, ends the
            // action as Failed.
            if (_command.Aborted)
            {
                return EActionStatus.Failed;
            }
            
            // Stops the base class Stopwatch once its elapsed Seconds component passes 3.
            if (Stopwatch.IsRunning)
            {
                if (Stopwatch.Elapsed.Seconds > 3)
                {
                    Stopwatch.Stop();
                }
            }

            // The outcome follows the learned command: its completion gives Success and its
            // abortion gives Failed. A LearnableCommand that is not a CharacterCommandBase leaves
            // the action running until the study command itself is aborted.
            if (_command.LearnableCommand is CharacterCommandBase character && character.Completed)
            {
                return EActionStatus.Success;
            }

            if (_command.LearnableCommand is CharacterCommandBase caStChacterCommand && caStChacterCommand.Aborted)
            {
                return EActionStatus.Failed;
            }
            
            return EActionStatus.Running;
        }
        
        public override bool PostPerform()
        {
            // Marks the study command complete before the events fire and before _command is
            // cleared.
            _command.SetComplete();
            animationPlayer.Stop();
            
            string eventName = "Study";
            int repeatCount = 1;
            
            // A craft command fires the Study event once per crafted item, so CraftItemCount 3
            // triggers it three times with the same StudyCommandType. Any other command fires it
            // once.
            if (_command.LearnableCommand is ICraftCommand craftCommand)
            {
                repeatCount = craftCommand.CraftItemCount;
            }
            
            for (int i = 0; i < repeatCount; ++i)
            {
                EventService.Trigger(eventName, _command.StudyCommandType);
            }

            if (Stopwatch.IsRunning)
                Stopwatch.Stop();
            
            _command = null;
            
            return base.PostPerform();
        }
        
        public override void OnFailed()
        {
            animationPlayer.Stop();
            // _command is still null when PrePerform failed, so the abort is conditional.
            _command?.SetAborted();
            if (Stopwatch.IsRunning)
                Stopwatch.Stop();
            
            _command = null;
        }

        /// <summary>
        /// True only when a main player exists and its current command is both running and an
        /// ILearnableCommand.
        /// </summary>
        private bool CheckAnlingIsWorking()
        {
            var player = CharacterService.GetMainPlayer();
            if (player == null)
                return false;
            var currCmd = player.CurrentCommand;
            return currCmd != null && currCmd.Running && player.CurrentCommand is ILearnableCommand;
        }

        /// <summary>
        /// A missing main player or a missing command counts as aborted; otherwise the command's
        /// Aborted flag is reported.
        /// </summary>
        private bool CheckAnlingCommandAborted()
        {
            var player = CharacterService.GetMainPlayer();
            if (player == null)
                return true;
            if (player.CurrentCommand != null)
            {
                var currCmd = player.CurrentCommand;
                return currCmd != null && currCmd.Aborted;
            }

            return true;
        }
        

        /// <summary>
        /// Interaction ids grouped by kind: platform operations here, repairs and upgrades in
        /// FixInteractIds, opening and unlocking in OpenLockInteractIds.
        /// </summary>
        private readonly System.Collections.Generic.List<string> CraftInteractIds =
            new System.Collections.Generic.List<string>()
            {
                "InteractData_Op_Plat_Tool",
                "InteractData_Op_Plat_Food",
                "InteractData_Op_Plat_Med",
            };

        private readonly System.Collections.Generic.List<string> FixInteractIds =
            new System.Collections.Generic.List<string>()
            {
                "InteractData_Repair_Plat_Disassemble",
                "InteractData_Repair_Plat_Tool",
                "InteractData_Repair_Plat_Food",
                "InteractData_Repair_Plat_Med",
                "InteractData_Repair_FrontDoor",
                "InteractData_Repair_PlayerCar",
                "InteractData_Repair_BackDoor",
                "InteractData_Repair_Window",
                "InteractData_Repair_WaterCollector",
                "InteractData_Repair_BackYardTarget",
                "InteractData_Repair_Faucet",
                "InteractData_Upgrade_Plat_Disassemble",
                "InteractData_Upgrade_Plat_Tool",
                "InteractData_Upgrade_Plat_Food",
                "InteractData_Upgrade_Plat_Med",
                "InteractData_Upgrade_Plat_StorageBox"
            };

        private readonly System.Collections.Generic.List<string> OpenLockInteractIds =
            new System.Collections.Generic.List<string>()
            {
                // 硬盖垃圾桶
                "InteractData_Open_HardLidTrashbin",
                // 卡住的门
                "InteractData_Open_JammedDoor",
                // 上锁的箱子
                "InteractData_Unlock_LockedSuitcase",
                // 锁住的门（房子）
                "InteractData_Unlock_LockedDoor",
                // 锁住的门（RV）
                "InteractData_Unlock_RvLockedDoor",
                // 上锁的箱子（储物柜）
                "InteractData_Unlock_LockedStorageBox",
                // 上锁的箱子（工具箱）
                "InteractData_Unlock_LockedToolKit",
                // 上锁的箱子（防火栓类型）
                "InteractData_Unlock_LockedFireHoseBox",
                // 上锁的箱子（抽屉类型）
                "InteractData_Unlock_LockedCabinet",
                // 上锁的箱子（文件柜）
                "InteractData_Unlock_LockedDrawer",
            };
    }
}
