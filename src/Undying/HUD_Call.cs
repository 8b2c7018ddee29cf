/*
 * Each physics tick, this code picks at most one contextual action for the main player (helping or
 * calling the partner, struggling, interrupting madness, sneak attacks, leaving a carousel). It
 * shows that action as a HUD prompt with localized text and the bound button's icon, and runs it
 * when a button event fires. FixedUpdate checks the conditions in a fixed priority order and
 * writes CurrentCommand. Update reads that value every frame to show or hide the prompt. The
 * rescue and call-partner button events, registered only while the component is enabled, dispatch
 * on the same value, and input device changes re-pick the icon sprite.
 */
using FMODUnity;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory.Core;
using Undying.Item;
using Undying.Service;
using Undying.Sound;

namespace Undying
{
    /// <summary>
    /// Implements IInputDeviceChangeListener so that InputService calls OnSwitchInputDevice when
    /// the player switches devices; the listener is registered in Start and removed in OnDestroy.
    /// </summary>
    public class HUD_Call : HUDBase, IInputDeviceChangeListener
    {
        /// <summary>
        /// None hides the prompt. CallCody and CallAnling act on the call-partner button; HelpCody,
        /// HelpAnling, CallCodyStudy, InterruptMad, CallCodyHelp, AppeaseAnling, StalkingAttack,
        /// CallCodyRescue and InterruptPlayCarousel act on the rescue button.
        /// </summary>
        private enum CallCommand
        {
            None,
            HelpCody,
            CallCody,
            CallCodyHelpAnling,
            CallCodyStudy,
            CallCodyHelp,
            InterruptMad,
            StalkingAttack,
            NeedLockOn,
            CallCodyRescue,
            HelpAnling,
            CallAnling,
            Struggle,
            AppeaseAnling,
            InterruptPlayCarousel
        }

        public GameObject interaction;
        public Image icon;

        private CallCommand _currentCommand;

        /// <summary>
        /// The setter refreshes the icon only when the value changes to a non-None command, so
        /// while hidden the icon keeps the previous command's sprite.
        /// </summary>
        private CallCommand CurrentCommand
        {
            get => _currentCommand;
            set
            {
                if (_currentCommand != value)
                {
                    if (value != CallCommand.None)
                    {
                        SetIcon(value);
                    }

                    _currentCommand = value;
                }
            }
        }

        [Header("Language")]
        [SerializeField]
        private Text text_show;

        [SerializeField]
        private string key_HelpCody;

        [SerializeField]
        private Animator _animator;

        /// <summary>
        /// Read only when Cody has left: false leads to the CallCody prompt (outside two listed
        /// levels), true leads to the distance check for HelpCody.
        /// </summary>
        [SerializeField]
        private BoolReference foundCody;

        /// <summary>
        /// Compared against helpCodyDistanceLimit; HelpCody is offered when this is greater than or
        /// equal to the limit.
        /// </summary>
        [SerializeField]
        private FloatVariable codyAnlingDistance;

        /// <summary>
        /// Raised when the rescue button is pressed; OnRescueButton handles it while the component
        /// is enabled.
        /// </summary>
        [SerializeField]
        private VoidEvent rescueButtonEvent = default;

        [SerializeField]
        private VoidEvent callPartnerHelpButtonEvent = default;

        [SerializeField]
        private float helpCodyDistanceLimit;

        /// <summary>
        /// Registration happens here rather than in Start so that a disabled HUD ignores button
        /// presses; a command kept from before disabling gets its icon re-applied.
        /// </summary>
        private void OnEnable()
        {
            rescueButtonEvent.Register(OnRescueButton);
            callPartnerHelpButtonEvent.Register(OnCallPartnerHelpButton);
            if (CurrentCommand != CallCommand.None)
            {
                SetIcon(CurrentCommand);
            }
        }

        private void OnDisable()
        {
            rescueButtonEvent.Unregister(OnRescueButton);
            callPartnerHelpButtonEvent.Unregister(OnCallPartnerHelpButton);
        }

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        [Header("HelpPartnerCommand")]
        private NavMeshAgent _anlingAgent;

        private CallCommand _cachedCommand;

        /// <summary>
        /// Filled through the out parameter of CheckCanCallCodyHelp on every tick that reaches that
        /// check, and read by SetText for the CallCodyHelp label; a failed check resets it to null.
        /// </summary>
        private string _assistInteractId;

        /// <summary>
        /// Probe commands passed only to CheckCanPushCommand, to ask whether the player could start
        /// appeasing or rescuing right now; they are never run here.
        /// </summary>
        private CharacterCommandBase _appeaseAnlingCheckCommand;

        private GeneralCommand _rescueCheckCommand;

        /// <summary>
        /// Hides the prompt first, syncs the icon with the current device and builds the probe
        /// commands that FixedUpdate passes to CheckCanPushCommand.
        /// </summary>
        void Start()
        {
            SetState(false);

            OnInitInputDeviceListen();

            _appeaseAnlingCheckCommand = new InterruptableGeneralCommand() { CommandType = "AppeaseAnling" };
            _rescueCheckCommand = new InterruptableGeneralCommand() { CommandType = "Rescue" };
        }

        /// <summary>
        /// Text and icon are re-applied every frame, so language changes and binding changes show
        /// up without waiting for CurrentCommand to change.
        /// </summary>
        void Update()
        {
            if (CurrentCommand == CallCommand.None)
            {
                SetState(false);
                return;
            }

            SetText(CurrentCommand);
            SetIcon(CurrentCommand);
            SetState(true);
        }

        /// <summary>
        /// Conditions are checked in priority order and the first match wins through an early
        /// return: partner needs help, then member-specific partner checks, struggle, Anling-only
        /// checks, stalking and carousel. When nothing matches, the prompt is set to None.
        /// </summary>
        void FixedUpdate()
        {
            var player = CharacterService.GetMainPlayer();
            var partner = CharacterService.GetPartnerPlayer();
            // Without a main player no action is possible, so the prompt is cleared.
            if (player == null)
            {
                CurrentCommand = CallCommand.None;
                return;
            }

            var memberType = player.GetMemberType();
            if (partner != null)
            {
                // The partner must need help, the player must be allowed to help, and the rescue
                // probe must be accepted by the player's command queue.
                if (partner.NeedHelp
                    && player.CanHelpPartner
                    && player.CheckCanPushCommand(_rescueCheckCommand))
                {
                    // An Anling player helps Cody; any other member type gets HelpAnling.
                    CurrentCommand = memberType == MemberType.Anling ? CallCommand.HelpCody : CallCommand.HelpAnling;
                    return;
                }

                if (memberType == MemberType.Anling)
                {
                    // Matches only when the player needs rescue, is not already being rescued, and
                    // the partner can act as a rescuer.
                    if (player is IRescueTarget {NeedBeRescued: true, BeRescuing: false}
                        && partner is IRescuer)
                    {
                        CurrentCommand = CallCommand.CallCodyRescue;
                        return;
                    }
                    // The main-player id is discarded. The assist id lands in _assistInteractId
                    // for SetText.
                    if (CheckCanCallCodyHelp(out var mainPlayerInteractId, out _assistInteractId))
                    {
                        // Assigns the backing field directly, so the setter's SetIcon is skipped.
                        // Update still refreshes the icon on the next frame.
                        _currentCommand = CallCommand.CallCodyHelp;
                        return;
                    }
                    if (CheckCanCallCodyStudy())
                    {
                        CurrentCommand = CallCommand.CallCodyStudy;
                        return;
                    }
                }
                else if (memberType == MemberType.Cody)
                {
                    if (partner is IPartnerAnling partnerAnling)
                    {
                        var command = player.CurrentCommand;
                        // Appeasing needs an idle player, an accepted probe, a mad but not stunned
                        // partner, and a distance under 10. The call check below needs a distance
                        // over 10, so at exactly 10.0 neither prompt appears and evaluation falls
                        // through.
                        if ((command == null || !command.Running)
                            && player.CheckCanPushCommand(_appeaseAnlingCheckCommand)
                            && Vector3.Distance(partnerAnling.Position, player.Position) < 10f
                            && partnerAnling.IsMad
                            && !partnerAnling.IsStun)
                        {
                            CurrentCommand = CallCommand.AppeaseAnling;
                            return;
                        }

                        command = player.CurrentCommand;
                        if ((command == null || !command.Running)
                            && Vector3.Distance(partnerAnling.Position, player.Position) > 10f)
                        {
                            CurrentCommand = CallCommand.CallAnling;
                            return;
                        }
                    }
                }
            }

            // Applies to any member type, but only after the partner checks above found nothing.
            if (player is ICatcherTarget catcherTarget
                && catcherTarget.CatchContext != null
                && player.CanStruggleFromCaught)
            {
                CurrentCommand = CallCommand.Struggle;
                return;
            }

            if (memberType == MemberType.Anling)
            {
                // These prompts appear only while Cody has left.
                if (CodyService.HasLeave)
                {
                    if (!foundCody.Value)
                    {
                        var levelId = LevelService.GetCurrentLevelId();
                        // In these two levels no CallCody prompt is offered even when Cody has not
                        // been found.
                        if (levelId != "AnLing_House_L1" && levelId != "AnLing_House_L2")
                        {
                            CurrentCommand = CallCommand.CallCody;
                            return;
                        }
                    }
                    else if (codyAnlingDistance.Value >= helpCodyDistanceLimit)
                    {
                        CurrentCommand = CallCommand.HelpCody;
                        return;
                    }
                }

                // Interrupting madness needs the CanInterruptMad buff and an HP cost (symptom
                // config value times current Hp) with a magnitude of at least 1. For example, a
                // value of 0.1 with 5 Hp costs 0.5 and shows nothing, while 20 Hp costs 2 and
                // shows the prompt.
                var anling = CharacterService.GetMainPlayer() as IAnling;
                var mad = anling != null && anling.IsMad;
                if (mad &&
                    player.GetBuff("CanInterruptMad") is var modifier &&
                    modifier != null &&
                    Mathf.Abs(AnlingService.GetSymptomConfigFloat(modifier.BuffSource, "打断发狂损失生命值百分比") *
                              player.GetAttributeValue("Hp")) >= 1)
                {
                    CurrentCommand = CallCommand.InterruptMad;
                    return;
                }
            }

            if (player is IPlayerControlledMainCharacter playerCharacter)
            {
                // The false variant is tried first; if only the true variant passes, the prompt
                // asks the player to lock on instead of attacking.
                if (playerCharacter.CanStalkingAssault(false))
                {
                    CurrentCommand = CallCommand.StalkingAttack;
                    return;
                }
                if (playerCharacter.CanStalkingAssault(true))
                {
                    CurrentCommand = CallCommand.NeedLockOn;
                    return;
                }
                // Offered only while a carousel is running and not already exiting.
                if (RotateCarouselBehaviour.RunningCarousel != null && !RotateCarouselBehaviour.RunningCarousel.Exiting)
                {
                    CurrentCommand = CallCommand.InterruptPlayCarousel;
                    return;
                }
            }

            CurrentCommand = CallCommand.None;
        }

        private void HelpPartner()
        {
            var player = CharacterService.GetMainPlayer();
            player.HelpPartner();
        }

        private void CallCody()
        {
            if (CharacterService.GetMainPlayer() is IMainPlayerAnling mainPlayerAnling)
            {
                mainPlayerAnling.CallPartner();
            }
        }
        
        private void CallAnling()
        {
        }

        /// <summary>
        /// Acts only if the main player is running a learnable command; that command's target
        /// object is offered to partner Cody, and the bubble talk starts only if Cody accepts.
        /// </summary>
        private void CallCodyStudy()
        {
            var main = CharacterService.GetMainPlayer();
            var command = main.CurrentCommand;
            if (command == null || !command.Running)
            {
                return;
            }

            if (!(command is ILearnableCommand))
            {
                return;
            }

            var item = command.TargetGameObject;
            if (!(CharacterService.GetPartnerPlayer() is IPartnerCody partnerCody))
            {
                return;
            }
            if (partnerCody.BeCallToStudy(item))
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.助手开始入场);
            }
        }

        /// <summary>
        /// Applies the current device immediately, because the listener only reports later changes.
        /// </summary>
        void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            InputService.RegisterInputDeviceChangeListener(this);
        }

        void OnDestroy()
        {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        /// <summary>
        /// Acts only on a change of visibility, so the show animation and highlight sound play once
        /// per appearance even though Update calls this every frame.
        /// </summary>
        void SetState(bool state)
        {
            if (interaction.activeSelf != state)
            {
                interaction.SetActive(state);
                if (state)
                {
                    _animator.Play("HUDanim_HUDCall");
                    SoundPlayer.PlayOneShot2D("event:/SFX/UI/MenuHighlight");
                }
            }
        }

        /// <summary>
        /// Commands without a case here, including None, produce an empty string. The Text
        /// component is assigned only when the string differs, to avoid rewriting it every frame.
        /// </summary>
        void SetText(CallCommand targetCommand)
        {
            var text = string.Empty;
            switch (targetCommand)
            {
                case CallCommand.HelpCody:
                    text = Language.GetTheTranslation(key_HelpCody);
                    break;
                case CallCommand.HelpAnling:
                    text = Language.GetTheTranslation("Interact_Help_Anling");
                    break;
                case CallCommand.CallCody:
                    text = Language.GetTheTranslation("Interact_CallCody");
                    break;
                case CallCommand.CallCodyHelpAnling:
                    text = Language.GetTheTranslation("Interact_Cody_Help");
                    break;
                case CallCommand.CallCodyStudy:
                    // The term comes from the interaction description table before translation,
                    // unlike the direct keys above.
                    text = LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_CallCodyLearn"));
                    break;
                case CallCommand.Struggle:
                    text = LanguageService.GetTranslation("UI_Button_Struggle");
                    break;
                case CallCommand.InterruptMad:
                    text = LanguageService.GetTranslation("Interact_Interrupt_Madness");
                    break;
                case CallCommand.CallCodyHelp:
                    // Uses the assist id stored by the last CheckCanCallCodyHelp pass.
                    text = LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm(_assistInteractId));
                    break;
                case CallCommand.AppeaseAnling:
                    // The comfort text is a format string whose placeholder receives the
                    // translated partner title.
                    text = string.Format(LanguageService.GetTranslation("Interact_Comfort_Partner"),
                                         LanguageService.GetTranslation("PartnerTitle_Anling"));
                    break;
                case CallCommand.StalkingAttack:
                    text = LanguageService.GetTranslation("Interact_SneakAttack");
                    break;
                case CallCommand.NeedLockOn:
                    text = LanguageService.GetTranslation("UI/DialogTutorial/LockTarget");
                    break;
                case CallCommand.CallCodyRescue:
                    text = LanguageService.GetTranslation("InteractData_NeedSaveLife");
                    break;
                case CallCommand.InterruptPlayCarousel:
                    text = LanguageService.GetTranslation("Interact_QuitPlaying");
                    break;
                case CallCommand.CallAnling:
                    text = LanguageService.GetTranslation("Interact_MineLift_Down");
                    break;
            }

            if (text_show.text != text)
                text_show.text = text;

            if (_cachedCommand != targetCommand)
            {
                _cachedCommand = targetCommand;
            }
        }

        /// <summary>
        /// Struggle uses a fixed X button sprite. CallCody and CallAnling show the call-partner
        /// binding and NeedLockOn the lock-on binding. Every other command shows the rescue
        /// binding, matching the button that OnRescueButton listens to. Bound sprites are resolved
        /// from the binding's display name for the current device.
        /// </summary>
        void SetIcon(CallCommand command)
        {
            if (command == CallCommand.Struggle)
            {
                icon.sprite = PlatformInputService.GetButtonSprite(ButtonDefine.X, false);
            }
            else if (command == CallCommand.CallCody || command == CallCommand.CallAnling)
            {
                var player = InputService.PlayerInput.MainPlayer;
                var name = InputService.GetActionButtonDisplayString(player.CallPartnerHelp, InputService.CurrentInputDevice);
                icon.sprite = InputService.GetButtonSpriteByName(name, InputService.CurrentInputDevice);
            }
            else if (command == CallCommand.NeedLockOn)
            {
                var player = InputService.PlayerInput.MainPlayer;
                var name = InputService.GetActionButtonDisplayString(player.TryLockOn, InputService.CurrentInputDevice);
                icon.sprite = InputService.GetButtonSpriteByName(name, InputService.CurrentInputDevice);
            }
            else
            {
                var player = InputService.PlayerInput.MainPlayer;
                var name = InputService.GetActionButtonDisplayString(player.Rescue, InputService.CurrentInputDevice);
                icon.sprite = InputService.GetButtonSpriteByName(name, InputService.CurrentInputDevice);
            }
        }

        /// <summary>
        /// Commands with no case here, such as Struggle and NeedLockOn, do nothing on this button.
        /// </summary>
        private void OnRescueButton()
        {
            switch (CurrentCommand)
            {
                case CallCommand.HelpCody:
                case CallCommand.HelpAnling:
                    HelpPartner();
                    break;
                case CallCommand.CallCodyStudy:
                    CallCodyStudy();
                    break;
                case CallCommand.InterruptMad:
                    InterruptMad();
                    break;
                case CallCommand.CallCodyHelp:
                    CallCodyHelp();
                    break;
                case CallCommand.AppeaseAnling:
                    AppeaseAnling();
                    break;
                case CallCommand.StalkingAttack:
                    SneakingAssault();
                    break;
                case CallCommand.CallCodyRescue:
                    OnCallCodyRescue();
                    break;
                case CallCommand.InterruptPlayCarousel:
                    OnInterruptPlayCarousel();
                    break;
            }
        }

        private void OnCallPartnerHelpButton()
        {
            switch (CurrentCommand)
            {
                case CallCommand.CallCody:
                    CallCody();
                    break;
                case CallCommand.CallAnling:
                    CallAnling();
                    break;
            }
        }

        /// <summary>
        /// Madness is re-checked at press time, because the prompt was chosen on an earlier tick.
        /// The HP cost is the config percent times Hp read after the interrupt. For example, 0.2
        /// with 50 Hp subtracts 10, leaving 40, and the same amount is reported through
        /// ShowReduceHpInform.
        /// </summary>
        private void InterruptMad()
        {
            if (CharacterService.GetMainPlayer() is IAnling anling && anling.IsMad)
            {
                var player = CharacterService.GetMainPlayer();
                anling.ForceInterruptMad();
                var buff = AnlingService.GetBuff("CanInterruptMad");
                var sourceKey = buff.BuffSource;
                var percent = AnlingService.GetSymptomConfigFloat(sourceKey, "打断发狂损失生命值百分比");
                var hp = player.GetAttributeValue("Hp");
                var delta = percent * hp;
                player.AddAttributeValue("Hp", -delta);
                var levelType = AnlingService.GetBuffSourceLevel(buff);
                AnlingService.ShowReduceHpInform(sourceKey, levelType, delta);
            }
        }

        private void AppeaseAnling()
        {
            if (CharacterService.GetMainPlayer() is IMainPlayerCody codyPlayer)
                codyPlayer.AppeaseAnling();
        }

        private void SneakingAssault()
        {
            if (CharacterService.GetMainPlayer() is IPlayerControlledMainCharacter player)
                player.SneakingAssault();
        }

        /// <summary>
        /// Asks partner Cody to come and rescue the main player; does nothing if the partner is not
        /// Cody.
        /// </summary>
        private void OnCallCodyRescue()
        {
            if (CharacterService.GetPartnerPlayer() is IPartnerCody cody)
            {
                cody.BeCallToRescue();
            }
        }

        /// <summary>
        /// Leaves the carousel the player is pushing.
        /// </summary>
        private void OnInterruptPlayCarousel()
        {
            if (CharacterService.GetMainPlayer() is IPlayerControlledMainCharacter player)
                player.ExitPushCarousel();
        }

        /// <summary>
        /// Called by InputService after a device switch; only the icon depends on the device.
        /// </summary>
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            SetIcon(CurrentCommand);
        }

        #region 锦囊学习提示
        private static bool CheckCanCallCodyStudy()
        {
            return CodyService.CheckCanCallCodyLearn();
        }
        #endregion

        /// <summary>
        /// Succeeds only when partner Cody has no assist target, the main player is running an
        /// assistable command flagged Assistable, and Cody has the ability for that kind of work.
        /// Command types, platform types and work types without a case here pass without an ability
        /// check. The outs start as null so that every failure returns nulls.
        /// </summary>
        private bool CheckCanCallCodyHelp(out string mainPlayerInteractId, out string assistInteractId)
        {
            mainPlayerInteractId = null;
            assistInteractId = null;

            var mainPlayer = CharacterService.GetMainPlayer();
            if (CharacterService.GetPartnerPlayer() is not IPartnerCody cody || cody.AssistTargetCommand != null)
            {
                return false;
            }
            var command = mainPlayer.CurrentCommand;
            if (command == null || !command.Running)
            {
                return false;
            }
            
            command = mainPlayer.CurrentCommand;
            if (command is not IAssistableCommand assistableCommand || !assistableCommand.Assistable)
            {
                return false;
            }

            switch (command)
            {
                case MainCharacterCraftCommand craftCommand:
                {
                    switch (craftCommand.PlatformType)
                    {
                        case CraftPlatformType.Tools:
                            if (!CodyService.CanAssistCraftTool) {return false;}
                            break;
                        case CraftPlatformType.Meds:
                            if (!CodyService.CanAssistCraftMedicine) {return false;}
                            break;
                        case CraftPlatformType.Foods:
                            if (!CodyService.CanAssistCook) { return false; }
                            break;
                    }
                
                    break;
                }
                case CookCommand cookCommand:
                {
                    // Water crafting is gated by the clean-water ability, and any other cooking by
                    // the cook ability.
                    if (ItemService.CheckIsWater(cookCommand.CraftingItemId))
                    {
                        if (!CodyService.CanAssistCleanWater) {return false;}
                    }
                    else
                    {
                        if (!CodyService.CanAssistCook) { return false; }
                    }
                
                    break;
                }
                case MainPlayerDisassembleCommand disassembleCommand:
                {
                    switch (disassembleCommand.CurrentWorkType)
                    {
                        case WorkType.Disassemble:
                            if (!CodyService.CanAssistDisassemble) {return false;}
                            break;
                        case WorkType.Mend:
                            if (!CodyService.CanAssistFixItem) {return false;}
                            break;
                        case WorkType.Enhance:
                            if (!CodyService.CanAssistEnhanceItem) {return false;}
                            break;
                    }
                
                    break;
                }
                case RepairCommand:
                {
                    if (!CodyService.CanAssistRepair) {return false;}
                    
                    break;
                }
                case Undying.Interaction.DowngradeCommand:
                {
                    if (!CodyService.CanAssistDowngrade) {return false;}
                    
                    break;
                }
                case RemoveFixCommand:
                {
                    if (!CodyService.CanAssistDemolition) {return false;}
                    
                    break;
                }
            }
            
            // The command id decides which assist label is shown, through GetAssistInteractId.
            mainPlayerInteractId = assistableCommand.CommandId;
            assistInteractId = GetAssistInteractId(mainPlayerInteractId);
            return true;
        }

        /// <summary>
        /// Three crafting platform ids map to the craft help label and the disassemble id to its
        /// own label. Every other id, for example a repair command's id, falls back to the fix help
        /// label.
        /// </summary>
        private string GetAssistInteractId(string mainPlayerInteractId)
        {
            var assistInteractId = string.Empty;
            switch (mainPlayerInteractId)
            {
                case "InteractData_Op_Plat_Tool":
                case "InteractData_Op_Plat_Food":
                case "InteractData_Op_Plat_Med":
                    assistInteractId = "InteractData_Craft_CodyHelp";
                    break;
                case "InteractData_Op_Plat_Disassemble":
                    assistInteractId = "InteractData_Disassemble_CodyHelp";
                    break;
                default:
                    assistInteractId = "InteractData_Fix_CodyHelp";
                    break;
            }

            return assistInteractId;
        }

        /// <summary>
        /// Re-checks at press time that the partner is Cody and the current command is assistable,
        /// then hands that running command to Cody.
        /// </summary>
        private void CallCodyHelp()
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            if (CharacterService.GetPartnerPlayer() is IPartnerCody cody && mainPlayer.CurrentCommand is IAssistableCommand assistableCommand)
            {
                cody.BeRequestAssist(assistableCommand);
            }
        }
    }
}
